/*
 * Describes one app's document store on the backup device: its app id, name and sandbox folder
 * name, the root path derived from them, and the list of its files. The folder is named after the
 * sandbox name, not the app id. InitRootPath generates a name when none is given, so every item
 * gets its own folder. Assign merges the non-empty identity fields of another item and then
 * recomputes the root path.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
    internal class AppDocumentItem : ThumbnailMedia<AppDocumentRecord>, IAppDocumentItem
    {
        /// <summary>
        /// Folder under the card root that holds each app's sandbox folder;
        /// AppDocumentFileList.AddFile uses the same literal.
        /// </summary>
        const string appDocsFolder = "AppDocuments";
        readonly AppDocumentManager owner;
        readonly AppDocumentFileList docs;

        /// <summary>
        /// Items loaded from a record keep the RootPath stored in it; only new or assigned items
        /// recompute it.
        /// </summary>
        public AppDocumentItem(AppDocumentManager owner, AppDocumentRecord record)
            : base(record)
        {
            this.owner = owner;
            docs = new AppDocumentFileList(this);
        }

        public AppDocumentItem(AppDocumentManager owner,string appId, string appName,string sandboxName)
        {
            this.owner = owner;
            docs = new AppDocumentFileList(this);

            Record.AppId = appId;
            Record.AppName = appName;
            Record.SandBoxName = sandboxName;

            InitRootPath();
        }

        /// <summary>
        /// With no sandbox name, a new GUID in "N" format (32 hex digits, no hyphens) becomes the
        /// sandbox, so RootPath is the card root, then "AppDocuments", then that GUID.
        /// </summary>
        private void InitRootPath()
        {
            string sandbox = SandBoxName;
            if (string.IsNullOrEmpty(sandbox))
            {
                // The generated name is written back into the record, so it is saved and reused on
                // the next load.
                sandbox = Record.SandBoxName = Guid.NewGuid().ToString("N");
            }

            Record.RootPath = UnixPath.Combine(owner.Device.StorageInfos.Card.RootPath, appDocsFolder, sandbox);
        }

        /// <summary>
        /// Null or empty values from source leave the existing values in place, so a partial source
        /// keeps this item's identity. InitRootPath runs afterwards so the path follows any new
        /// sandbox name.
        /// </summary>
        public override void Assign(object source)
        {
            base.Assign(source);
            IAppDocumentItem doc= source as IAppDocumentItem;
            if(doc!=null)
            {
                string value = doc.AppId;
                if (!string.IsNullOrEmpty(value))
                {
                    Record.AppId = value;
                }

                value = doc.AppName;
                if (!string.IsNullOrEmpty(value))
                {
                    Record.AppName = value;
                }

                value = doc.SandBoxName;
                if (!string.IsNullOrEmpty(value))
                {
                    Record.SandBoxName = value;
                }

                InitRootPath();
            }
        }

        public AppDocumentManager Owner { get { return owner; } }

        public override FileManager FileManager { get { return owner.Device.FileManager; } }

        public string AppId
        {
            get { return Record.AppId; }
        }

        public string AppName
        {
            get { return Record.AppName; }
        }

        /// <summary>
        /// 映射到设备上的沙盒名
        /// </summary>
        /// <remarks>
        /// 在系统中，不直接使用应用的BundleID作为数据存放位置的分组，
        /// 这样，当有多个不同的应用BundleID相同时，不至于产生数据覆盖。
        /// 映射列表由AppDocumentList维护，并保存为设备的说明文件
        /// </remarks>
        public string SandBoxName
        {
            get { return Record.SandBoxName; }
        }

        /// <summary>
        /// 相对于设备上的数据存放根路径
        /// </summary>
        public string RootPath
        {
            get { return Record.RootPath; }
        }


        IAppDocumentFileList IAppDocumentItem.Documents
        {
            get { return docs; }
        }

        /// <summary>
        /// Both accessors return the same list object; AppDocumentList reads it when saving and
        /// fills it when loading.
        /// </summary>
        public AppDocumentFileList Documents { get { return docs; } }
    }
}
