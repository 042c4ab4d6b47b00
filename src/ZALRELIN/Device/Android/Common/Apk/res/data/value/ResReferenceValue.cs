/*
 * Encodes an integer resource reference as resource XML text. A zero value, or an id not found in
 * this value's own package, yields "@null". Otherwise the text is "?" for theme references or "@",
 * then "+" for id specs with a default resource, then the spec's name.
 */
using ZALRELIN.Device.Android.Common.Apk.res.data;

namespace ZALRELIN.Device.Android.Common.Apk.res.data.value
{
    public class ResReferenceValue : ResIntValue
    {
        private ResPackage mPackage;
        private bool mTheme;

        public ResReferenceValue(ResPackage package_, int _value, string rawValue, bool theme)
            : base(_value, rawValue, "reference")
        {
            mPackage = package_;
            mTheme = theme;
        }

        protected override string encodeAsResXml()
        {
            if (isNull())
            {
                return "@null";
            }

            ResResSpec spec = getReferent();

            if (spec == null)
            {
                return "@null";
            }

            bool defaultPackage = spec.hasDefaultResource() && spec.getType().Name.Equals("id");

            // The package prefix is dropped when the spec belongs to mPackage. The type is dropped
            // only for theme attr references, so a same-package theme attr "colorPrimary" gives
            // "?colorPrimary".
            return (mTheme ? '?' : '@') + (defaultPackage ? "+" : "") +
                spec.getFullName(mPackage, mTheme && spec.getType().Name.Equals("attr"));
        }

        /// <summary>
        /// Looks only in this value's own package. Ids from another package return null.
        /// </summary>
        public ResResSpec getReferent()
        {
            return mPackage.getResSpec(new ResID(Value));
        }

        public virtual bool isNull()
        {
            return mValue == 0;
        }
    }
}
