/*
 * Builds requests for the file stream namespace. The three FileStreamMode constructors map the
 * mode to the matching FileAction: read to read, create to create and write to write. The
 * FileAction constructor sets the action directly and leaves fileMode at its default.
 * RENVATECFileStreamQuery adds a mediaid and sends no path or port.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
namespace ZALRELIN.Device.Android.Protocols.Packets
{
    [Serializable]
    public class FileStreamQuery : IQQuery
    {
        internal const string filestreamns = AndroidQuery.filestream;
        
        public FileStreamMode fileMode;

        public FileAction action;

        /// <summary>
        /// port and length use DefaultValue(0), so zero values are left out of the serialized
        /// query.
        /// </summary>
        [DefaultValue(0)]
        public int port;

        public string path;
        [DefaultValue(0)]
        public long length;

        public FileStreamQuery(string path, FileStreamMode fileMode, int port, long length)
            : base(FileStreamQuery.filestreamns)
        {
            // Any mode outside read, create and write leaves action at the enum's default value.
            switch (fileMode)
            {
                case FileStreamMode.read:
                    this.action = FileAction.read;
                    break;
                case FileStreamMode.create:
                    this.action = FileAction.create;
                    break;
                case FileStreamMode.write:
                    this.action = FileAction.write;
                    break;
            }
           
            this.fileMode = fileMode;
            this.path = path;
            this.port = port;
            this.length = length;
        }

        /// <summary>
        /// This overload assigns no port, so port stays 0 and is omitted from the XML.
        /// </summary>
        public FileStreamQuery(string path, FileStreamMode fileMode, long length)
            :base(FileStreamQuery.filestreamns)
        {
            switch (fileMode)
            {
                case FileStreamMode.read:
                    this.action = FileAction.read;
                    break;
                case FileStreamMode.create:
                    this.action = FileAction.create;
                    break;
                case FileStreamMode.write:
                    this.action = FileAction.write;
                    break;
            }

           
            this.path = path;
            
            this.length = length;
            this.fileMode = fileMode;
        }

        /// <summary>
        /// Only the mode and the action are set here; path remains null and port and length remain
        /// 0.
        /// </summary>
        public FileStreamQuery(FileStreamMode fileMode)
            : base(FileStreamQuery.filestreamns)
        {
            switch (fileMode)
            {
                case FileStreamMode.read:
                    this.action = FileAction.read;
                    break;
                case FileStreamMode.create:
                    this.action = FileAction.create;
                    break;
                case FileStreamMode.write:
                    this.action = FileAction.write;
                    break;
            }
            this.fileMode = fileMode;
        }

        /// <summary>
        /// fileMode is never assigned here, so it keeps its default value no matter which action is
        /// given.
        /// </summary>
        public FileStreamQuery(string path, FileAction fileAction, int port, long length)
            : base(FileStreamQuery.filestreamns)
        {
            this.action = fileAction;
            this.path = path;
            this.port = port;
            this.length = length;
        }
    }

    /// <summary>
    /// Identifies the target by mediaid instead of a path: path is null and port is 0, and length
    /// is 0 unless the second constructor supplies one.
    /// </summary>
    [Serializable]
    public class RENVATECFileStreamQuery : FileStreamQuery
    {
        public int mediaid;
        public RENVATECFileStreamQuery(int mediaId, FileAction fileAction)
            : base(null, fileAction, 0, 0)
        {
            this.mediaid = mediaId;
        }
        public RENVATECFileStreamQuery(FileAction fileAction, long length, int mediaId)
            : base(null, fileAction, 0, length)
        {
            this.mediaid = mediaId;
        }
    }
}
