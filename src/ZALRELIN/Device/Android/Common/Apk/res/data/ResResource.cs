/*
 * Binds one value to the configuration it applies to and to its owning spec. Constructing one does
 * not register it; ResResSpec.addResource stores it under the config's flags.
 */
using ZALRELIN.Device.Android.Common.Apk.res.data.value;

namespace ZALRELIN.Device.Android.Common.Apk.res.data
{
    public class ResResource
    {
        private ResConfig mConfig;
        private ResResSpec mResSpec;
        private ResValue mValue;

        public ResResource(ResConfig config, ResResSpec spec, ResValue _value)
        {
            mConfig = config;
            mResSpec = spec;
            mValue = _value;
        }

        public ResConfig getConfig()
        {
            return mConfig;
        }

        public ResResSpec getResSpec()
        {
            return mResSpec;
        }

        public ResValue Value
        {
            get { return mValue; }
        }
    }
}
