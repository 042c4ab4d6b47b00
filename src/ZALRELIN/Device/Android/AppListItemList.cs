/*
 * Holds the list of installed apps and writes it as an XML file under the transfer root. OnSave
 * accepts changes and takes the records. If any exist, it writes an app element with one node
 * element per entry containing app-name, package-name and version children. OnLoad reads nothing
 * back: it empties the list and deletes the existing file.
 */
namespace ZALRELIN.Device.Android
{
	using System;
	using System.IO;
	using System.Xml;
	using ZALRELIN.Device.Android.Serialization;
	using ZALRELIN.Device.Backup;

	class AppListItemList : ReadWriteSyncItemList<AppListItem, IAppListItem>, IAppListItemList
	{
		private AppListManager owner;

		string AppListFileName = "AppList.list";

		public AppListItemList(AppListManager owner)
		{
			this.owner = owner;
		}

		#region IAppListItemList Members

		public IAppListItem Add(string id, string name, string version)
		{
			AppListItem item = new AppListItem(owner, id, name, version);
			base.Add(item);
			return item;
		}
		public IAppListItem Find(string id)
		{
			foreach (var item in this)
			{
				if (item.Id == id) { return item; }
			}

			return null;
		}

		protected override bool OnLoad(AsyncTask task, object userState)
		{
			base.Clear();

			// Removing the old file matters because OnSave returns early without writing when
			// there are no entries, which would otherwise leave the earlier list in place.
			if (File.Exists(AppListListFilePath))
			{
				File.Delete(AppListListFilePath);
			}
			return true;
		}

		protected override bool OnSave(AsyncTask task, object userState)
		{
			AppListContent apps = new AppListContent();

			this.AcceptChanges();
			apps.Apps = GetRecords<AppListItemRecord>();
			// With no records, nothing is written and no folder is created, yet the save still
			// reports success.
			if (apps.Apps == null || apps.Apps.Length == 0)
			{
				return true;
			}

			XmlDocument doc = new XmlDocument();
			XmlNode newChild = doc.CreateXmlDeclaration("1.0", "utf-8", null);
			doc.AppendChild(newChild);

			XmlElement parentNode = doc.CreateElement("app");
			foreach (AppListItemRecord app in apps.Apps)
			{
				XmlElement node = InserNode(app, doc);
				parentNode.AppendChild(node);
			}
			doc.AppendChild(parentNode);
			string path = AppListListFilePath;
			// The parent folder is created through the device file manager when missing, while
			// XmlDocument.Save and the File calls in OnLoad use System.IO on the same path.
			string folder = Path.GetDirectoryName(path);
			if (!owner.Device.FileManager.Exists(folder))
			{
				owner.Device.FileManager.CreateDirectory(folder);
			}
			doc.Save(path);

			this.AcceptChanges();
			return true;
		}

		/// <summary>
		/// Children are added in the order name, package id, version; for example, id a.b named B
		/// at 1.0 gives app-name B, package-name a.b, version 1.0.
		/// </summary>
		XmlElement InserNode(AppListItemRecord item, XmlDocument xmlDoc)
		{
			XmlElement node = xmlDoc.CreateElement("node");

			node.AppendChild(GetXmlNode(xmlDoc, "app-name", item.Name));
			node.AppendChild(GetXmlNode(xmlDoc, "package-name", item.Id));
			node.AppendChild(GetXmlNode(xmlDoc, "version", item.Version));

			return node;
		}
		XmlElement GetXmlNode(XmlDocument xmlDoc, string name, string value)
		{
			XmlElement node = xmlDoc.CreateElement(name);

			// Setting InnerText stores the value as text, so characters such as & or < are escaped
			// when the document is saved.
			node.InnerText = value;
			return node;
		}
		string AppListListFilePath
		{
			get
			{
				string rootPath = owner.Device.SDCardRootTransfer;
				return System.IO.UnixPath.Combine(rootPath, AppListFileName);
			}
		}
		#endregion

	}
}
