/*
 * Wraps one ResConfigFlags set and treats it as the default configuration when its qualifier
 * string is empty. ResPackage caches one ResConfig per flags key.
 */
namespace ZALRELIN.Device.Android.Common.Apk.res.data
{
    public class ResConfig
    {
        private ResConfigFlags mFlags;

        public ResConfig(ResConfigFlags flags)
        {
            mFlags = flags;
        }

        public ResConfigFlags getFlags()
        {
            return mFlags;
        }

        public bool isDefault()
        {
            return mFlags.getQualifiers().Equals(string.Empty);
        }

        public override string ToString()
        {
            return mFlags.ToString();
        }
    }
}
