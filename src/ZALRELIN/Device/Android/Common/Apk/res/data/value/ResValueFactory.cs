/*
 * Builds value objects for one package, either from a numeric type code plus data or from a plain
 * string.
 */
using ZALRELIN.Device.Android.Common.Apk.err;
using ZALRELIN.Device.Android.Common.Apk.res.data;

namespace ZALRELIN.Device.Android.Common.Apk.res.data.value
{
    public class ResValueFactory
    {
        private ResPackage mPackage;

        public ResValueFactory(ResPackage pakage_)
        {
            mPackage = pakage_;
        }

        public ResScalarValue factory(int type, int _value, string rawValue)
        {
            switch (type)
            {
                case 0x01: // resource reference
                    return newReference(_value, rawValue);
                case 0x03: // string
                    return new ResStringValue(rawValue);
            }

            // Every code from 0x10 through 0x1f becomes a ResIntValue with the type label integer.
            // Any other code not matched above yields null.
            if (type >= 0x10 && type <= 0x1f) // integer
            {
                return new ResIntValue(_value, rawValue);
            }

            // unsupported.
            return null;
        }

        public virtual ResValue factory(string _value)
        {
            string fileIdent = "res/";
            // res/drawable/icon.png becomes a file value, while res/ alone or hello becomes a
            // string value. A null value throws at StartsWith.
            if (_value.StartsWith(fileIdent) && _value.Length > fileIdent.Length)
            {
                return new ResFileValue(_value);
            }

            return new ResStringValue(_value);
        }

        public ResReferenceValue newReference(int resID, string rawValue)
		{
            // Plain references are created with theme set to false.
            return newReference(resID, rawValue, false);
		}

        public ResReferenceValue newReference(int resID, string rawValue, bool theme)
        {
            // Each reference is bound to this factory's package.
            return new ResReferenceValue(mPackage, resID, rawValue, theme);
		}
    }
}
