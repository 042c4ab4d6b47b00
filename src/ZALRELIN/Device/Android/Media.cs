using System.IO;

using ZALRELIN.Device.Transfer;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Device.Android.Serialization;

namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// Media that the phone's media scanner indexes; uploads go through PutMediaFile so the scan
    /// result can be read back.
    /// </summary>
    internal abstract class Media<T> : FileMedia<T>
        where T : Android.Serialization.MediaRecord, new()
    {
        public Media()
        {
        }

        public Media(T record)
            : base(record)
        {
        }

        public Media(string fullName)
            : base(fullName)
        {
        }

        public override void Assign(object source)
        {
            base.Assign(source);

            IMedia file = source as IMedia;
            if (file != null)
            {
                Record.Category = file.Category;
            }
        }

        /// <summary>
        /// OnPutMediaFile runs before the caller's handler, so the record already holds the scanned
        /// values when the caller is notified.
        /// </summary>
        protected override IAsyncTask DoPut(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            return this.FileManager.PutMediaFile(LocalPath, source, new SyncCompletedHandler(this.OnPutMediaFile) + completed, userState);
        }

        protected virtual void OnPutMediaFile(object sender, SyncCompletedEventArgs e)
        {
            // Applies only to a successful upload of an item not already retrieved from the phone;
            // AcceptChanges runs even when no scan node came back.
            if (e.Result == SyncResult.Succeed && ItemState != DataItemState.Retrieved)
            {
                IQResponsePacket packet = e.Response as IQResponsePacket;
                if (packet != null)
                {
                    MediaScanResponse response = packet.GetResponse<MediaScanResponse>();
                    if (response != null && response.mediascanner != null)
                    {
                        this.Load(response.mediascanner);
                    }
                }

                AcceptChanges();
            }
        }

        /// <summary>
        /// Only non-empty or non-zero scan fields overwrite the record, so a partial scan keeps the
        /// local values. Extension is set straight on Record here, so FileName and MimeType are not
        /// changed.
        /// </summary>
        protected virtual void Load(MediaScanResponse.MediaNode node)
        {
            if (!string.IsNullOrEmpty(node.name))
            {
                Record.Title = node.name;
            }
            if (!string.IsNullOrEmpty(node.path))
            {
                Record.Path = node.path;
                Record.Extension = UnixPath.GetExtensionWithoutDot(node.path);
            }
            if (node.size != 0)
            {
                Record.Size = node.size;
            }
            if (node.addtime != 0)
            {
                Record.AddedTime = AndroidUtils.AutoUTCToDateTime(node.addtime);
            }
            if (node.lastmodified != 0)
            {
                Record.ModifiedTime = AndroidUtils.AutoUTCToDateTime(node.lastmodified);
            }
        }

        public MediaCategoryType Category
        {
            get { return Record.Category; }
        }

    }


}
