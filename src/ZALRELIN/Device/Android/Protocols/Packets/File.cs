/*
 * Defines the file packets. FileQuery is the base for most path-based requests; each subclass
 * fixes the FileAction and adds its own fields, such as a port and length for transfers, a new
 * name, or an isdir flag. BindPortQuery chooses between the file and filestream namespaces.
 * MediaThumbnailQuery builds on FileStreamQuery. The response classes carry file properties,
 * directory listings, search hits, MD5 strings or transfer lengths. Fields with DefaultValue are
 * omitted from the XML when they hold that value.
 */
using System;
using ZALRELIN.Settings;
using System.Xml.Serialization;
using System.ComponentModel;
namespace ZALRELIN.Device.Android.Protocols.Packets
{
    /// <summary>
    /// Sends FileAction.updateid together with a path and the uid to assign to it.
    /// </summary>
    [Serializable]
    public class UpdateUIdQurey : IQQuery
    {
        public const string NameSpaceFile = AndroidQuery.file;
        public FileAction action;
        public int uid;
        public string path;
        public UpdateUIdQurey(int uid, string path)
            : base(AndroidQuery.file)
        {
            this.ns = NameSpaceFile;
            this.action = FileAction.updateid;
            this.path = path;
            this.uid = uid;
        }
    }
    
    [Serializable]
    public class FileQuery : IQQuery
    {
        public const string NameSpaceFile = AndroidQuery.file;
        public FileAction action;
        public string path;

        [DefaultValue(0)]
        public int haschild;
        [DefaultValue(FileSearchOption.none)]
        public FileSearchOption option;

        public FileQuery(FileAction action, string path)
            : base(AndroidQuery.file)
        {
            this.ns = NameSpaceFile;
            this.action = action;
            this.path = path;
        }

        /// <summary>
        /// This paging form passes pageSize to the base and, unlike the two-argument constructor,
        /// does not assign ns itself.
        /// </summary>
        public FileQuery(FileAction action, int pageSize, string path, bool hasChild, FileSearchOption option)
            : base(AndroidQuery.file, pageSize)
        {
            this.action = action;  
            this.path = path;
            // The flag travels as an int: true gives 1 and false gives 0. Because of
            // DefaultValue(0), a false flag is left out of the XML entirely, and option is
            // likewise omitted when it is none.
            this.haschild = hasChild ? 1 : 0;
            this.option = option;
        }  
    }

    [Serializable]
    public class FileSearchQuery : IQQuery
    {
        public const string NameSpaceFile = AndroidQuery.file;
        public FileAction action;
        public string path;

        public string searchvalue;

        public FileSearchQuery(FileAction action,string path, string key)
            : base(AndroidQuery.file)
        {
            ns = NameSpaceFile;
            this.action = action;
            this.path = path;
            searchvalue = key;
        }

        public FileSearchQuery(FileAction action, int pageSize, string path, string key)
            : base(AndroidQuery.file, pageSize)
        {
            this.action = action;
            this.path = path;
            searchvalue = key;
        }
    }

    /// <summary>
    /// Uses FileAction.write and adds the byte length and the port for the data transfer.
    /// </summary>
    [Serializable]
    public class SendFileQuery : FileQuery
    {
        public long length;
        public int port;
        public SendFileQuery(string path, long length, int port)
            : base(FileAction.write, path)
        {
            this.length = length;
            this.port = port;
        }

    }

    /// <summary>
    /// Both cancel queries send FileAction.terminate; operation tells which direction to stop. Only
    /// the send side includes a length.
    /// </summary>
    [Serializable]
    public class CancelSendQuery : FileQuery
    {

        public TransferWay operation;
        public long length;
        public CancelSendQuery(string path, long length)
            : base(FileAction.terminate, path)
        {
            operation = TransferWay.write;
            this.length = length;
        }
    }

    [Serializable]
    public class CancelReceiveQuery : FileQuery
    {
        public TransferWay operation;
        public CancelReceiveQuery(string path)
            : base(FileAction.terminate, path)
        {
            operation = TransferWay.read;
        }
    }

    [Serializable]
    public class RenameFileQuery : FileQuery
    {
        public string newname;

        public RenameFileQuery(string path, string newname)
            : base(FileAction.rename, path)
        {

            this.newname = newname;
        }
    }

    [Serializable]
    public class CopyFileQuery : IQQuery
    {
        public const string NameSpaceFile = AndroidQuery.file;
        public FileAction action;
        [XmlElement("file")]
        public FileNode file;


        /// <summary>
        /// No base constructor is named here, so the parameterless IQQuery constructor runs before
        /// ns is assigned.
        /// </summary>
        public CopyFileQuery(FileAction action, string srcPath,string destPath)
        {
            this.ns = NameSpaceFile;
            this.action = action;

            // file is a struct field, so its members can be assigned directly with no allocation;
            // it starts with null paths.
            file.srcpath = srcPath;
            file.destpath = destPath;
        }

         [Serializable]
        public struct FileNode
        {
            public string srcpath;
            public string destpath;
        }
    }

    [Serializable]
    public class QueryFileMd5Query : FileQuery
    {
        public QueryFileMd5Query(string path)
            : base(FileAction.md5, path)
        {
        }
    }

    [Serializable]
    public class CreateFileQuery : FileQuery
    {
        public bool isdir;

        /// <summary>
        /// Delegates to the three-argument constructor with FileAction.create.
        /// </summary>
        public CreateFileQuery(string path, bool isdir)
            :this(FileAction.create, path, isdir)
        {

        }

        public CreateFileQuery(FileAction action,  string path, bool isdir)
            : base(action, path)
        {
            this.isdir = isdir;
        }
    }

    [Serializable]
    public class ReceiveFileQuery : FileQuery
    {
        public int port;
        public ReceiveFileQuery(string path, int port)
            : base(FileAction.read, path)
        {
            this.port = port;
        }

    }

    [Serializable]
    public class BindPortQuery : IQQuery
    {
        public FileAction action;
        public int port;

        /// <summary>
        /// newStreamMode picks the namespace: true selects filestream and false selects file. The
        /// action is always bind.
        /// </summary>
        public BindPortQuery(int port ,bool newStreamMode)
        {
            if (newStreamMode)
            {
                this.ns = AndroidQuery.filestream;
            }
            else
            {
                this.ns = AndroidQuery.file;
            }
            this.action = FileAction.bind;
            this.port = port;
        }

        /// <summary>
        /// Same namespace choice as the constructor above, but the caller supplies the action
        /// instead of bind.
        /// </summary>
        public BindPortQuery(int port,FileAction action, bool newStreamMode)
        {
            if (newStreamMode)
            {
                this.ns = AndroidQuery.filestream;
            }
            else
            {
                this.ns = AndroidQuery.file;
            }
            this.action = action;
            this.port = port;
        }
    }

    [Serializable]
    public class BindPortResponse : IQResponse
    {
        public int port;
    }

    [Serializable]
    public class MediaThumbnailQuery : FileStreamQuery
    {
        public int mediaid; 
        public ThumbnailType mediatype;
        public int width;
        public int height;
        /// <summary>
        /// The base constructor sets action to read for FileStreamMode.read, and that is then
        /// overwritten with thumbnail. The requested width and height are sent as they are given.
        /// </summary>
        public MediaThumbnailQuery(int mediaId, string path, int port, ThumbnailType mediaType, int width, int height)
            :base(path, FileStreamMode.read, port,0)
        {
            this.action = FileAction.thumbnail;

            this.mediaid = mediaId;

            this.mediatype = mediaType;
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Identical to the overload above except that port is 0, which DefaultValue(0) drops from
        /// the XML.
        /// </summary>
        public MediaThumbnailQuery(int mediaId, string path, ThumbnailType mediaType, int width, int height)
            : base(path, FileStreamMode.read, 0,  0)
        {
            this.action = FileAction.thumbnail;

            this.mediaid = mediaId;

            this.mediatype = mediaType;
            this.width = width;
            this.height = height;
        }
    }

    [Serializable]
    public class FilePropResponse : IQResponse
    {
        [XmlElement("file")]
        public FilePropNode item;

        [Serializable]
        public class FilePropNode
        {
            public string name;
            public string path;
            public bool canread;
            public bool canwrite;
            public long length;
            public long addtime;
            public long lastmodified;
            public bool isexists;
            public bool isdir;

            public string shortcutpath;
        }

    }

    [Serializable]
    public class ReceiveFileResponse : IQResponse
    {
        public long length;
        public int port;


    }

    [Serializable]
    public class FileMd5Response : IQResponse
    {
        public string MD5;
    }

    [Serializable]
    public class CancelReveiveFileResponse : IQResponse
    {
        public long length;
    }

    [Serializable]
    public class CancelSendFileResponse : IQResponse
    {
    }

    [Serializable]
    public class FileResponse : IQResponse
    {
        [XmlElement("file")]
        public FileNode[] items;
        
        [Serializable]
        public struct FileNode
        {
            public string name;
            public long length;
            public long addtime;
            public long lastmodified;
            public bool isdir;
            public bool canread;
            public bool canwrite;
            public bool isexists;
            public bool haschild;

            public string shortcutpath;
        }
    }

    /// <summary>
    /// Search hits carry the full path and the isdir flag for each match.
    /// </summary>
    [Serializable]
    public class FileSearchResponse : IQResponse
    {
        [XmlElement("file")]
        public SearchFileNode[] items;

        [Serializable]
        public struct SearchFileNode
        {
          public bool isdir;
          public string path;
        }
    }
}
