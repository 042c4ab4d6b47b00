/*
 * Base node of the MTP object tree: each object keeps its device, parent, absolute Unix-style
 * path, object id and type. Name, extension and folder path are derived from the stored path on
 * every read, and the child listing is fetched from PlatformAdapter. Objects created without an id
 * get a local numeric one from the device's counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRELIN.Utilities;
using ZALRELIN.Device.Platform;

namespace ZALRELIN.Device.MTP
{
    public class MtpObject
    {
        // 设备类型(MTP_FILE/MTP_STORAGE_FOLDER/MTP_FOLDER)
        protected MTP_File_Type mfile_type;

        /// <summary>实例所在的 MTP 设备句柄。</summary>
        protected MtpDevice device;
        /// <summary> 对象父对象。</summary>
        protected MtpObject parent;

        /// <summary> 对象内部的绝对路径。</summary>
        protected string fullpath;

        /// <summary>对象编码。</summary>
        protected string objectid = string.Empty;


        public MtpObject(MtpDevice device, MtpObject parent,
            string fullpath, string objectid, MTP_File_Type filetype)
        {
            this.device = device;
            this.parent = parent;
            if (this.parent != null)
            {
                // A path that does not contain the parent's path is treated as relative and joined
                // to it with UnixPath.Combine; for example, with parent "/Music", "a.mp3" is
                // joined, while "/Music/a.mp3" is kept as given.
                string path = this.parent.FullPath;
                if (!fullpath.Contains(path))
                {
                    this.fullpath = UnixPath.Combine(path, fullpath);
                }
                else
                {
                    this.fullpath = fullpath;
                }

            }
            else
            {
                this.fullpath = fullpath;
            }
            // A null or empty id is replaced by device.GetMtpId, so device must not be null in
            // that case or a NullReferenceException follows.
            if (string.IsNullOrEmpty(objectid))
            {
                this.objectid = device.GetMtpId();
            }
            else
            {
                this.objectid = objectid;
            }
            this.mfile_type = filetype;
        }

        /// <summary>
        /// Queries PlatformAdapter on every call; the result is not cached here.
        /// </summary>
        public List<MtpObject> GetChidrens()
        {
            return PlatformAdapter.GetMtpChidrens(this);
        }

        //
        // 属性
        //
        public string FullPath
        {
            get
            {
                return this.fullpath;
            }
        }

        public MtpDevice MTPDevice
        {
            get
            {
                return this.device;
            }

        }

        public MtpObject Parent
        {
            get
            {
                return this.parent;
            }
        }

        /// <summary>
        /// Computed from fullpath on each read, so it always follows the path fixed at
        /// construction.
        /// </summary>
        public string FolderPath
        {
            get
            {
                return UnixPath.GetDirectoryName(this.fullpath);
            }
        }

        public string ObjectID
        {
            get
            {
                return this.objectid;
            }

        }

        public string Name
        {
            get
            {
                return UnixPath.GetFileName(fullpath);
            }
        }

        public string Extension
        {
            get
            {
                return UnixPath.GetExtensionWithoutDot(fullpath);
            }
        }

        /// <summary>设置或检索对象类型。</summary>
        public MTP_File_Type FileType
        {
            get
            {
                return this.mfile_type;
            }
            set
            {
                this.mfile_type = value;
            }
        }
    }

}
