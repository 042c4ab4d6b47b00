/*
 * Describes one app whose documents are kept in a folder on the device, together with its own
 * AppDocumentFileList. Items built from a saved record use the stored fields as they are. Items
 * built from an app id fill a missing sandbox name with the id. They fill a missing root path with
 * the device transfer root, an AppDocuments folder and a per-app folder name. File access goes
 * through the owning manager's device file manager.
 */
namespace ZALRELIN.Device.Android
{
	using ZALRELIN.Device.Android.Protocols;
	using ZALRELIN.Device.Android.Serialization;

	using System.Collections.Generic;
	using ZALRELIN.Common;

	class AppDocumentItem : FileMedia<AppDocumentRecord>, IAppDocumentItem
	{
		private AppDocumentManager owner;
		private AppDocumentFileList list;

		/// <summary>
		/// Maps known app ids to the folder name used under AppDocuments; several ids can share one
		/// folder, and lookups are case-sensitive with the default string comparer.
		/// </summary>
		Dictionary<string, string> AppId2SaveName = new Dictionary<string, string>() {
            {"com.tencent.xin","Wechat"},
            {"com.tencent.mqq","QQ"},
            {"com.microsoft.Office","MicrosoftOffice"},
            {"com.microsoft.Office.Excel","MicrosoftOffice"},
            {"com.microsoft.Office.Powerpoint","MicrosoftOffice"},
            {"com.microsoft.Office.Word","MicrosoftOffice"},
            {"com.kingsoft.www.office","WPSOffice"},
            {"com.kingsoft.www.office.wpsoffice","WPSOffice"}
        };
		/// <summary>
		/// This constructor skips InitRootPath, so root path and sandbox name are used exactly as
		/// loaded.
		/// </summary>
		public AppDocumentItem(AppDocumentManager owner, AppDocumentRecord record)
			: base(record)
		{
			this.owner = owner;
			this.list = new AppDocumentFileList(this);
		}

		public AppDocumentItem(AppDocumentManager owner, string appId,
			string appName, string sandBoxName, string rootPath)
		{
			this.owner = owner;
			this.list = new AppDocumentFileList(this);
			Record.AppId = appId;
			Record.AppName = appName;
			Record.SandBoxName = sandBoxName;
			Record.RootPath = rootPath;
			// Must run after the record is filled, because InitRootPath reads AppId, SandBoxName
			// and RootPath from it.
			InitRootPath();
		}

		/// <summary>
		/// Example: an unmapped id x.y with no root path logs an error and gets transfer root,
		/// AppDocuments, x.y as its root.
		/// </summary>
		private void InitRootPath()
		{
			if (string.IsNullOrEmpty(this.SandBoxName))
			{
				this.SandBoxName = this.AppId;
			}
			if (string.IsNullOrEmpty(this.RootPath))
			{

				string saveName = string.Empty;
				// On a miss TryGetValue sets saveName to null, which the next check treats like an
				// empty name.
				AppId2SaveName.TryGetValue(AppId, out saveName);

				if (string.IsNullOrEmpty(saveName))
				{
					Loger.Error(string.Format("<Android_Doc> {0} not find name ", AppId));
					saveName = AppId;
				}
				Record.RootPath = System.IO.UnixPath.Combine(owner.Device.SDCardRootTransfer, "AppDocuments", saveName);
			}
		}

		#region IAppDocumentItem Members

		public string AppId
		{
			get { return this.Record.AppId; }
		}

		public string AppName
		{
			get { return this.Record.AppName; }
		}

		public string SandBoxName
		{
			get { return this.Record.SandBoxName; }
			set { this.Record.SandBoxName = value; }
		}

		public string RootPath
		{
			get { return this.Record.RootPath; }
		}

		IAppDocumentFileList IAppDocumentItem.Documents
		{
			get { return this.list; }
		}
		#endregion
		public AppDocumentFileList Documents
		{
			get { return this.list; }
		}
		public override FileManager FileManager
		{
			get { return this.owner.Device.FileManager; }
		}
	}
}
