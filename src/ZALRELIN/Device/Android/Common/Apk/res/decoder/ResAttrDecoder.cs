using System;
using ZALRELIN.Device.Android.Common.Apk.res.data;
using ZALRELIN.Device.Android.Common.Apk.res.data.value;

namespace ZALRELIN.Device.Android.Common.Apk.res.decoder
{
    /// <summary>
    /// Writes compiled attribute values with the package's resources: a reference becomes the
    /// referred resource's name ("@drawable/icon").
    /// </summary>
    public class ResAttrDecoder
    {
        private ResPackage mCurrentPackage;

        public void setCurrentPackage(ResPackage currentPackage)
        {
            mCurrentPackage = currentPackage;
        }

        public ResPackage getCurrentPackage()
        {
            return mCurrentPackage;
        }

        /// <summary>
        /// The value as the package's resources name it, or null when the package has nothing
        /// for it (no package set, a kind of value it does not hold, or an unknown reference).
        /// </summary>
        public string decode(int type, int value, string rawValue, int attrResId)
        {
            if (mCurrentPackage == null)
            {
                return null;
            }
            ResScalarValue resValue = mCurrentPackage.getValueFactory().factory(type, value, rawValue);
            if (resValue == null)
            {
                return null;
            }
            ResReferenceValue reference = resValue as ResReferenceValue;
            if (reference != null && !reference.isNull() && reference.getReferent() == null)
            {
                return null;
            }
            return resValue.encodeAsResXmlAttr();
        }
    }
}
