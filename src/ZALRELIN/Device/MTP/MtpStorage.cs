/*
 * Storage area object whose total and available space are fetched from PlatformAdapter on first
 * read and then cached, with zero meaning not fetched yet.
 */
using ZALRELIN.Utilities;
using ZALRELIN.Device.Platform;

namespace ZALRELIN.Device.MTP
{
    public class MtpStorage : MtpFileObject
    {
        //
        //成员
        private ulong mTotalSpace;
        private ulong mAvaiableSpace;

        public MtpStorage(MtpDevice device, MtpObject parent, string fullpath, string objectid)
            : base(device, parent, fullpath, objectid, MTP_File_Type.MTP_storage)
        {
        }

        public ulong TotalSpace
        {
            get
            {
                // A ulong cannot be negative, so this test means zero only; a storage that reports
                // zero total space is queried again on every read.
                if (mTotalSpace <= 0)
                {
                    mTotalSpace = PlatformAdapter.GetStorageToTalSpace(this);
                }
                return mTotalSpace;
            }
        }

        public ulong AvaiableSpace
        {
            get
            {
                if (mAvaiableSpace <= 0)
                {
                    mAvaiableSpace = PlatformAdapter.GetStorageAvaiableSpace(this);
                }
                return mAvaiableSpace;
            }
            set
            {
                // Clamping to 1 keeps a set value of zero from being taken as not fetched and
                // queried again by the getter.
                mAvaiableSpace = value;
                if (mAvaiableSpace <= 0)
                {
                    mAvaiableSpace = 1;
                }
            }
        }
    }
}
