/*
 * Presents WeChat backup data as device list items. WeChatContactItem exposes a
 * WeChatContactRecord through contact properties, mostly by mapping each one directly to a record
 * field. WeChatAppDocDomain stands for one document area whose files live under the card root, in
 * AppDocuments and then the sandbox name. WeChatAppDocDomainList writes all domains, with their
 * file records, to one plist and rebuilds them from it on load. Each domain's
 * AppDocumentDomainFileList creates and finds AppDocumentDomainFile entries, which reach the
 * device's FileManager through their domain and its WeChatManager.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Data.Common;

using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device.Backup.WeChat;


namespace ZALRELIN.Device.Backup
{
    /// <summary>
    /// Apart from Id, holds no contact data of its own: every other property reads or writes a
    /// field of Record, often under another name; for example, Type maps to Record.LevelType and
    /// CertificationFlag maps to Record.Flag.
    /// </summary>
    class WeChatContactItem : DataItem<WeChatContactRecord>, IWeChatContactItem
    {
        WeChatManager wechatManager;
        internal WeChatContactItem(WeChatManager manager)
        {
            wechatManager = manager;
        }

        internal WeChatContactItem(WeChatManager manager, WeChatContactRecord record)
            : base(record)
        {
            wechatManager = manager;
        }

        /// <summary>
        /// Chains to the manager-only constructor, then passes each argument through the matching
        /// property setter, so every value lands in a Record field; for example, flag ends up in
        /// Record.Flag and contactlocal in Record.LocalContact.
        /// </summary>
        internal WeChatContactItem(WeChatManager manager, string wechatid, string userName,
            int type, int flag, string encodename,
            byte[] contactlocal, byte[] contactother, byte[] contactremark, byte[] headimage,
            byte[] profile, byte[] social, byte[] chatroom, byte[] brand) 
            : this(manager)
        {
            WeChatId = wechatid;
            UserName = userName;
            Type = type;
            CertificationFlag = flag;
            EncodeUserName = encodename;
            DBContactLocal = contactlocal;
            DBContactOther = contactother;
            DBContactRemark = contactremark;
            DBContactHeadImage = headimage;
            DBContactProfile = profile;
            DBContactSocial = social;
            DBContactChatRoom = chatroom;
            DBContactBrand = brand;
        }

        /// <summary>
        /// Copies the identity values and all raw byte fields from another contact item. A source
        /// that is not an IWeChatContactItem, null included, leaves this item unchanged. Read-only
        /// values such as Alias, Description and ContactHeadImage are not copied.
        /// </summary>
        public void Assign(object source)
        {
            IWeChatContactItem wcData = source as IWeChatContactItem;
            if (wcData != null)
            {
                // IWeChatContactItem extends IWeChatContactItemProperty, so this cast always holds.
                IWeChatContactItemProperty wcProps = (IWeChatContactItemProperty)wcData;
                WeChatId = wcData.WeChatId;
                UserName = wcData.UserName;
                Type = wcData.Type;
                CertificationFlag = wcData.CertificationFlag;
                EncodeUserName = wcData.EncodeUserName;
                DBContactLocal = wcProps.DBContactLocal;
                DBContactOther = wcProps.DBContactOther;
                DBContactRemark = wcProps.DBContactRemark;
                DBContactHeadImage = wcProps.DBContactHeadImage;
                DBContactProfile = wcProps.DBContactProfile;
                DBContactSocial = wcProps.DBContactSocial;
                DBContactChatRoom = wcProps.DBContactChatRoom;
                DBContactBrand = wcProps.DBContactBrand;
            }
        }

        protected override void OnItemChanged(DataItemAction action)
        {
            base.OnItemChanged(action);
        }

        /// <summary>
        /// An auto-property stored on the item rather than in Record, so it is not part of the
        /// record.
        /// </summary>
        public int Id
        {
            get;
            set;
        }

        #region IWeChatContactItem Members

        public string WeChatAccount
        {
            get { return Record.Name;}
        }

        public string Alias
        {
            get { return Record.Alias; }
        }

        public string Description
        {
            get { return Record.Description; }
        }

        /// <summary>
        /// Differs from Type only in case: this one returns the WechatContactType in Record.Type,
        /// while Type is the int in Record.LevelType.
        /// </summary>
        public WechatContactType type
        {
            get { return Record.Type; }
        }

        public string[] ContactHeadImage
        {
            get { return Record.WeChaTheadImages; }
        }

        public string WeChatId
        {
            get { return Record.WeChatid; }
            set { Record.WeChatid = value; }
        }

        public string UserName
        {
            get { return Record.UserName; }
            set { Record.UserName = value; }
        }

        public int Type
        {
            get { return Record.LevelType; }
            set { Record.LevelType = value; }
        }

        public int CertificationFlag
        {
            get { return Record.Flag; }
            set { Record.Flag = value; }
        }

        public string EncodeUserName
        {
            get { return Record.EncodeName; }
            set { Record.EncodeName = value; }
        }

        public byte[] DBContactLocal
        {
            get { return Record.LocalContact; }
            set { Record.LocalContact = value; }
        }

        public byte[] DBContactOther
        {
            get { return Record.OtherContact; }
            set { Record.OtherContact = value; }
        }

        public byte[] DBContactRemark
        {
            get { return Record.RemarkContact; }
            set { Record.RemarkContact = value; }
        }

        public byte[] DBContactHeadImage
        {
            get { return Record.ByHeadImage; }
            set { Record.ByHeadImage = value; }
        }

        public byte[] DBContactProfile
        {
            get { return Record.Profile; }
            set { Record.Profile = value; }
        }

        public byte[] DBContactSocial
        {
            get { return Record.Social; }
            set { Record.Social = value; }
        }

        public byte[] DBContactChatRoom
        {
            get { return Record.ChatRoom; }
            set { Record.ChatRoom = value; }
        }

        public byte[] DBContactBrand
        {
            get { return Record.Brand; }
            set { Record.Brand = value; }
        }

        /// <summary>
        /// Fixed at false for this class, whatever the record holds.
        /// </summary>
        public bool IsDeleted
        {
            get
            {
                return false;
            }
        }
        #endregion

        #region IMobileAssignable Members

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            return new DummyAsyncTask(false, completed, userState);
        }

        internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            return new MultiAsyncTask(null, null);
        }
        #endregion
    }
    
    class WeChatAppDocDomain : DataItem<WeChatAppDocumentRecord>, IAppDocumentDomain
    {
        /// <summary>
        /// Folder under the card root that holds each domain's sandbox folder;
        /// AppDocumentDomainFileList.AddFile repeats the same literal, so the two must change
        /// together.
        /// </summary>
        private const string appDocsFolder = "AppDocuments";
        
        private WeChatManager owner;
        private AppDocumentDomainFileList docs;
        private string domain;

        /// <summary>
        /// Rebuilds a domain from a stored record without calling InitRootPath, so the RootPath and
        /// SandBoxName saved in the record are kept unchanged.
        /// </summary>
        public WeChatAppDocDomain(WeChatManager owner, WeChatAppDocumentRecord record)
            : base(record)
        {
            this.owner = owner;
            docs = new AppDocumentDomainFileList(this);
        }

        /// <summary>
        /// Creates a new domain from its parts and then derives RootPath; a null or empty
        /// sandboxName gets a generated folder name there.
        /// </summary>
        public WeChatAppDocDomain(WeChatManager owner, string appId, string appName, string sandboxName, string domainname)
        {
            this.owner = owner;
            docs = new AppDocumentDomainFileList(this);

            Record.AppId = appId;
            Record.AppName = appName;
            Record.SandBoxName = sandboxName;
            // DomainName is also written to the record, so it is restored when the domain is
            // rebuilt from a stored record.
            DomainName = domainname;

            InitRootPath();
        }

        /// <summary>
        /// Sets RootPath to the card root joined with AppDocuments and the sandbox name; for
        /// sandbox docs the result is the card root, then AppDocuments, then docs. If SandBoxName
        /// is null or empty, a new GUID in N format (32 hex digits, no hyphens) is first stored as
        /// the sandbox name, so the domain still gets its own folder. It must run after SandBoxName
        /// is set.
        /// </summary>
        private void InitRootPath() {
            string folderName = SandBoxName;
            if (string.IsNullOrEmpty(folderName)) {
                folderName = Record.SandBoxName = Guid.NewGuid().ToString("N");
            }
            Record.RootPath = UnixPath.Combine(owner.Device.StorageInfos.Card.RootPath, appDocsFolder, folderName);
        }

        /// <summary>
        /// Takes AppId, AppName and SandBoxName from an IAppDocumentItem, keeping the current value
        /// wherever the source's is null or empty, and leaves DomainName untouched. RootPath is
        /// then recomputed, so a new sandbox name moves the root; if neither side has a sandbox
        /// name, a fresh GUID folder is used.
        /// </summary>
        public void Assign(object source)
        {
            IAppDocumentItem doc = source as IAppDocumentItem;
            if (doc != null)
            {
                string item = doc.AppId;
                if (!string.IsNullOrEmpty(item)) {
                    Record.AppId = item;
                }
                item = doc.AppName;
                if (!string.IsNullOrEmpty(item)) {
                    Record.AppName = item;
                }
                item = doc.SandBoxName;
                if (!string.IsNullOrEmpty(item)) {
                    Record.SandBoxName = item;
                }
                InitRootPath();
            }
        }

        public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            return null;
        }
        public IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
           return null;
        }

        #region IAppDocument Members
        public WeChatManager Owner
        {
            get
            {
                return owner;
            }
        }

        /// <summary>
        /// Kept in Record so that the name survives a save and a load.
        /// </summary>
        public string DomainName
        {
            get
            {
                return Record.DomainName;
            }
            set
            {
                domain = value;
                Record.DomainName = value;
            }
        }

        public FileManager FileManager
        {
            get
            {
                return owner.Device.FileManager;
            }
        }

        public string AppId
        {
            get
            {
                return Record.AppId;
            }
        }

        public string AppName
        {
            get
            {
                return Record.AppName;
            }
        }

        public string SandBoxName
        {
            get
            {
                return Record.SandBoxName;
            }
        }

        public string RootPath
        {
            get
            {
                return Record.RootPath;
            }
        }
        
        /// <summary>
        /// Both this interface member and the typed Documents property return the same list,
        /// created once in the constructor.
        /// </summary>
        IAppDocumentFileList IAppDocumentItem.Documents
        {
            get
            {
                return docs;
            }
        }
        public AppDocumentDomainFileList Documents
        {
            get
            {
                return docs;
            }
        }
        #endregion
    }
    /// <summary>
    /// Keeps every domain in the single plist named by AppDocsListName, written and read through
    /// the device FileManager; every domain created here uses WeChatAppId and WeChatAppName.
    /// </summary>
    class WeChatAppDocDomainList : ReadWriteSyncItemList<WeChatAppDocDomain, IAppDocumentDomain>, IAppDocumentDomainList
    {
        private static readonly string AppDocsListName = "WeChatAppDocuments.list";
        private static readonly string WeChatAppName = "WeChat";
        private static readonly string WeChatAppId = "com.tencent.xin";
        
        private WeChatManager owner;

        public WeChatAppDocDomainList(WeChatManager owner)
        {
            this.owner = owner;
        }

        #region IPersistanceDataItemList Members

        /// <summary>
        /// Accepts pending changes and collects the domain records, then completes each record in
        /// place. An empty DomainName takes the SandBoxName, and Documents is set to the records of
        /// that domain's files once they are accepted too. Only then is the plist written and the
        /// state set to Saved, and true is returned whenever SavePList returns without throwing.
        /// </summary>
        protected override bool OnSave(AsyncTask task, object userState)
        {
            WeChatAppDocumentContent listItem = new WeChatAppDocumentContent();
            AcceptChanges();
            listItem.Apps = GetRecords<WeChatAppDocumentRecord>();

            foreach (WeChatAppDocDomain doc in this)
            {
                WeChatAppDocumentRecord record = doc.Record;
                // A domain created with an empty name is saved under its sandbox name, so Find can
                // later match it by that value.
                if (string.IsNullOrEmpty(record.DomainName))
                    record.DomainName = record.SandBoxName;
                doc.AcceptChanges();
                record.Documents = doc.Documents.GetRecords<AppDocumentFileRecord>();
            }

            owner.Device.FileManager.SavePList(AppDocsListName, listItem);

            syncState = SyncState.Saved;
            return true;
        }

        /// <summary>
        /// Clears the list first, so a load replaces the contents rather than merging into them. A
        /// null plist result or a null Apps array leaves the list empty but still sets the state to
        /// Saved. Each domain and file is added with ListAdd and then accepted, so loaded entries
        /// start with no pending changes.
        /// </summary>
        protected override bool OnLoad(AsyncTask task, object userState)
        {
            ListClear();

            WeChatAppDocumentContent listItem = owner.Device.FileManager.LoadPList<WeChatAppDocumentContent>(AppDocsListName);

            if (listItem != null)
            {
                if (listItem.Apps != null)
                {
                    foreach (WeChatAppDocumentRecord rec in listItem.Apps)
                    {
                        WeChatAppDocDomain doc = new WeChatAppDocDomain(owner, rec);
                        ListAdd(doc);
                        doc.AcceptChanges();

                        if (rec.Documents != null)
                        {
                            foreach (AppDocumentFileRecord fileRec in rec.Documents)
                            {
                                AppDocumentDomainFile file = new AppDocumentDomainFile(doc, fileRec);
                                doc.Documents.ListAdd(file);
                                file.AcceptChanges();
                            }
                        }
                    }
                }
            }

            syncState = SyncState.Saved;
            return true;
        }
        /// <summary>
        /// Adds a domain, not a file: the given string serves as both sandbox folder and
        /// DomainName. Find is not consulted first, so adding the same non-empty name twice gives
        /// two domains sharing one folder, and Find returns the earlier one.
        /// </summary>
        public IAppDocumentDomain AddFile(string domain)
        {
            WeChatAppDocDomain doc = new WeChatAppDocDomain(owner, WeChatAppId, WeChatAppName, domain, domain);
            Add(doc);
            return doc;
        }
        /// <summary>
        /// Linear scan using ordinal, case-sensitive == on DomainName; returns the first match, or
        /// null if none matches.
        /// </summary>
        public IAppDocumentDomain Find(string domain)
        {
            foreach (IAppDocumentDomain doc in this)
            {
                if (doc.DomainName == domain)
                    return doc;
            }
            return null;
        }
        #endregion
    }

    class AppDocumentDomainFileList : DataItemList<AppDocumentDomainFile, IAppDocumentFile>, IAppDocumentFileList
    {
        private WeChatAppDocDomain owner;

        public AppDocumentDomainFileList(WeChatAppDocDomain owner)
        {
            this.owner = owner;
        }

        #region IAppDocumentFileList Members

        /// <summary>
        /// Replaces characters that UnixPath treats as invalid with an underscore, then builds the
        /// path from the current card root, AppDocuments and the owner's SandBoxName instead of
        /// reading the owner's RootPath. For sandbox docs and name a.txt this is the card root
        /// joined with AppDocuments, docs and a.txt. Existing entries are not checked first.
        /// </summary>
        public IAppDocumentFile AddFile(string fileName)
        {
            fileName = UnixPath.ReplacePathInvalidChars(fileName, '_');
            string fullName = UnixPath.Combine(owner.Owner.Device.StorageInfos.Card.RootPath, UnixPath.Combine("AppDocuments", owner.SandBoxName, fileName));
            AppDocumentDomainFile file = new AppDocumentDomainFile(owner, fullName);
            Add(file);
            return file;
        }

        /// <summary>
        /// Compares each file's Path ordinally and case-sensitively, and returns the first match or
        /// null.
        /// </summary>
        public IAppDocumentFile Find(string path)
        {
            foreach (IAppDocumentFile file in this)
            {
                if (string.Equals(file.Path, path))
                    return file;
            }
            return null;
        }
        #endregion
    }

    /// <summary>
    /// One document file tied to its domain. The fullName constructor is used for new files and the
    /// record constructor when loading from the plist; both keep the domain as owner, so
    /// FileManager can reach the device through it.
    /// </summary>
    class AppDocumentDomainFile : FileMedia<AppDocumentFileRecord>, IAppDocumentFile
    {
        private WeChatAppDocDomain owner;

        public AppDocumentDomainFile(WeChatAppDocDomain owner, string fullName)
            : base(fullName)
        {
            this.owner = owner;
        }
        public AppDocumentDomainFile(WeChatAppDocDomain owner, AppDocumentFileRecord record)
            : base(record)
        {
            this.owner = owner;
        }

        #region IAppDocumentFile Members
        
        IAppDocumentItem IAppDocumentFile.Owner
        {
            get
            {
                return owner;
            }
        }

        public WeChatAppDocDomain Owner
        {
            get
            {
                return owner;
            }
        }
        #endregion

        #region IFileMedia Members
        /// <summary>
        /// Resolved on every access through the owning domain's WeChatManager and its Device.
        /// </summary>
        public override FileManager FileManager
        {
            get
            {
                return owner.Owner.Device.FileManager;
            }
        }
        #endregion

        /// <summary>
        /// Returns the Path field of the underlying record.
        /// </summary>
        public string RemotePath
        {
            get { return Record.Path; }
        }
    }
}
