/*
 * Holds the attributes of one playlist and provides IPlayListInfo through plain properties over
 * private fields. The constructor fills the id, title, description, creation time and the smart,
 * master, hidden and kind values. Everything else starts at its default and is set later through
 * setters. DistinguishedKind is the only property that translates its stored value, turning a raw
 * kind number into the enum.
 */
using System;
using ZALRELIN.Device.IOS.MobileDevice;
namespace ZALRELIN.Device.IOS.iPod
{
    class iPodPlayListInfo : ZALRELIN.Device.IOS.IPlayListInfo
    {
        //播放列表的id
        private long id;

        //playlist 的标题
        private string title;

        //playlist 描述
        private string description;

        //Create时间
        DateTime createdTime;

        //修改的时间
        DateTime modifiedTime;

        //是否是 smart播放列表；“我喜欢"的播放列表
        bool isSmart;

        //是否被隐藏
        bool isHidden;

        //第一个播放列表，所有文件的一个集合
        bool isMaster;

        //父播放列表的id
        long parentId;

        //是否是文件夹
        bool isFolder;

        //是否从数据库找到的标识
        bool isFromDB;

        //scriteria
        private byte[] smartce;

        /// <summary>
        ///是否是Podcast列表标识
        /// </summary>
        int distinguishedkind;

        /// <summary>
        /// Read and written only through StoreCloudId; the constructor does not set it, so it stays
        /// 0 until assigned.
        /// </summary>
        long storecloudId;

        /// <param name="id">唯一标识</param>       
        /// <param name="title">list title</param>
        /// <param name="description">list 介绍</param>
        /// <param name="createTime">创建时间</param>
        /// <param name="smart">是否是一个智能播放列表</param>
        public iPodPlayListInfo(long id,string title,string description,DateTime createTime,
            bool smart,bool isMaster,int distinguishedKind,bool hidden,bool smartgenius)
        {
            // ParentId, ModifiedTime, IsFolder, IsFromDB, StoreCloudId and SmartCriteria are not
            // set here and keep their defaults (0, DateTime.MinValue, false, null).
            this.id = id;
            this.title = title;
            this.description = description;

            this.createdTime = createTime;

            this.isSmart = smart;
            // Stored as the raw number; DistinguishedKind interprets it only when read.
            this.distinguishedkind = distinguishedKind;
            this.isHidden = hidden;
            this.isMaster = isMaster;
        }

        /// <summary>
        /// 唯一标识
        /// </summary>
        public long Id
        {
            // Id has a public setter, so the identity given to the constructor can be replaced
            // later.
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// 父playlist id
        /// </summary>
        public long ParentId
        {
            get { return parentId; }
            set { parentId = value; }
        }
        public long StoreCloudId
        {
            get
            {
                return storecloudId;
            }
            set
            {
                storecloudId = value;
            }
        }
        /// <summary>
        /// 播放列表标题
        /// </summary>
        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        /// <summary>
        /// 播放列表描述
        /// </summary>
        public string Description
        {
            get { return description; }
            set { description = value; }
        }
        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime
        {
            get { return createdTime; }
            set { createdTime = value; }
        }
        /// <summary>
        /// 更改时间
        /// </summary>
        public DateTime ModifiedTime
        {
            get { return modifiedTime; }
            set { modifiedTime = value; }
        }
        /// <summary>
        /// 是否是一个智能任务
        /// </summary>
        public bool Smart
        {
            get { return isSmart; }
            set { isSmart = value; }
        }
        /// <summary>
        /// 是否是隐藏
        /// </summary>
        public bool Hidden
        {
            get { return isHidden; }
            set { isHidden = value; }
        }
        /// <summary>
        /// 是否是文件夹
        /// </summary>
        public bool IsFolder
        {
            get { return isFolder; }
            set { isFolder = value; }
        }

        /// <summary>
        /// 排序方式
        /// </summary>
        public int NameOrder
        {
            get;
            set;
        }

        public DistinguishedKind DistinguishedKind
        {
            get 
            {
                // Raw kind 11 maps to Podcast and 34 to iTunesU; any other number, including the
                // default 0, reads as Common.
                DistinguishedKind type = DistinguishedKind.Common;
                switch (this.distinguishedkind)
                {
                    case 11:
                        {
                            type = DistinguishedKind.Podcast;
                            break;
                        }
                    case 34:
                        {
                            type = DistinguishedKind.iTunesU;
                            break;
                        }
                    default:
                        break;
                }
                return type;
            }
            set 
            {
                // The setter stores the enum's numeric value, so a later read gives Podcast or
                // iTunesU only when that value is 11 or 34, and every other value reads back as
                // Common.
                this.distinguishedkind = (int)value;
            }
        }
        public byte[] SmartCriteria
        {
            get
            {
                // Returns the same array instance that was assigned; no copy is made.
                return this.smartce;
            }
            set
            {
                this.smartce = value;
            }
        }

        public byte[] SmartInfo
        {
            get
            {
                // Always null; there is no backing field, unlike SmartCriteria, which returns
                // whatever array was assigned.
                return null;
            }
        }
        /// <summary>
        /// 支持的文件类型
        /// </summary>
        public int MediaKind
        {
            // Like NameOrder, PlayOrder, Shuffled and ShuffleItems, this automatic property keeps
            // its default (0 or false) until a caller sets it.
            get;
            set;
        }
        public bool IsFromDB
        {
            get
            {
                // False by default; the constructor never sets it.
                return this.isFromDB;
            }
            set
            {
                this.isFromDB = value;
            }
        }

        /// <summary>
        /// 是否是"资料库"播放列表标识
        /// </summary>
        public bool IsMaster
        {
            // Read-only: the master flag can be given only through the constructor.
            get { return this.isMaster; }
        }

        public int PlayOrder
        {
            get;
            set;
        }

        public bool Shuffled
        {
            get;
            set;
        }

        public bool ShuffleItems
        {
            get;
            set;
        }
    }
}
