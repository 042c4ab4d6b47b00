/*
 * Keeps the list of apps with documents and persists it as a property list in a file under the
 * device transfer root. OnLoad rebuilds the list from that file, creating each app and its files.
 * It accepts changes so that loaded entries count as unchanged. OnSave writes the current apps and
 * their document records back to the same file and marks the list Synced.
 */
namespace ZALRELIN.Device.Android
{
	using System.IO;
	using ZALRELIN.Device.Android.Serialization;
	using ZALRELIN.Device.Backup;

	class AppDocumentList : ReadWriteSyncItemList<AppDocumentItem, IAppDocumentItem>, IAppDocumentList
	{
		AppDocumentManager owner;

		const string AppDocsListName = "AppDocuments.list";

		public AppDocumentList(AppDocumentManager owner)
		{
			this.owner = owner;
		}

		#region ReadWriteSyncItemList<AppDocumentItem> Members

		protected override bool OnLoad(AsyncTask task, object userState)
		{
			// The list is emptied first, so a missing or empty file leaves no apps while the load
			// still reports success.
			base.ListClear();

			AppDocumentContent apps =
				owner.Device.FileManager.LoadPList<AppDocumentContent>(AppDocsListFilePath);
			if (apps != null)
			{
				if (apps.Apps != null)
				{
					foreach (AppDocumentRecord appRecord in apps.Apps)
					{
						AppDocumentItem app = new AppDocumentItem(owner, appRecord);
						base.ListAdd(app);
						// The app is accepted before its files are added; each file is accepted
						// individually below.
						app.AcceptChanges();
						if (appRecord.Documents != null)
						{
							foreach (var f in appRecord.Documents)
							{
                                // Entries whose stored path no longer exists on the phone are
                                // dropped.
                                if(owner.Device.FileManager.Exists(f.Path))
                                {
                                    AppDocumentFile item = new AppDocumentFile(app, f);
                                    app.Documents.ListAdd(item);
                                    item.AcceptChanges();
                                }
							}
						}
					}
				}
			}

			return true;
		}

		protected override bool OnSave(AsyncTask task, object userState)
		{
			AppDocumentContent apps = new AppDocumentContent();

			// Changes are accepted before the records are gathered, so after the write the
			// in-memory entries count as unchanged.
			this.AcceptChanges();
			apps.Apps = GetRecords<AppDocumentRecord>();

			foreach (AppDocumentItem app in this)
			{
				AppDocumentRecord appRecord = app.Record;

				app.AcceptChanges();

				// Each app's current file records are attached to its record so they are written
				// together with the app.
				appRecord.Documents = app.Documents.GetRecords<AppDocumentFileRecord>();
			}
			owner.Device.FileManager.SavePList(AppDocsListFilePath, apps);
			syncState = SyncState.Synced;

			return true;
		}
		#endregion

		#region IAppDocumentList Members

		/// <summary>
		/// The root path is passed as null so that the item constructor derives it from the app id.
		/// </summary>
		public IAppDocumentItem Add(string appId, string appName, string sandboxName)
		{
			AppDocumentItem item = new AppDocumentItem(owner, appId, appName, sandboxName, null);
			base.Add(item);
			return item;
		}

		public AppDocumentList DocumentList
		{
			get { return this; }
		}

		#endregion

		/// <summary>
		/// Linear scan by exact AppId; returns the first match or null.
		/// </summary>
		public IAppDocumentItem Find(string appId)
		{
			foreach (var app in this)
			{
				if (app.AppId == appId) { return app; }
			}
			return null;
		}
		string AppDocsListFilePath
		{
			get
			{
				string rootPath = owner.Device.SDCardRootTransfer;
				return System.IO.UnixPath.Combine(rootPath, AppDocsListName);
			}
		}
	}
}
