/*
 * Base for single-valued resources that keep a type label and optional raw text.
 */
namespace ZALRELIN.Device.Android.Common.Apk.res.data.value
{
    public abstract class ResScalarValue : ResValue
    {
        protected string mType;
        protected string mRawValue;

        protected abstract string encodeAsResXml();

        protected internal ResScalarValue(string type, string rawValue)
        {
            mType = type;
            mRawValue = rawValue;
        }
        /// <summary>
        /// Raw text takes precedence, and the subclass encoding is used only when mRawValue is
        /// null.
        /// </summary>
        public string encodeAsResXmlAttr()
        {
            if (mRawValue != null)
            {
                return mRawValue;
            }

            return encodeAsResXml();
        }
    }
}
