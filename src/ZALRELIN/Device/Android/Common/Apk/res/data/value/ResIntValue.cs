/*
 * Integer scalar value whose type label defaults to integer.
 */
using System;

namespace ZALRELIN.Device.Android.Common.Apk.res.data.value
{
    public class ResIntValue : ResScalarValue
    {
        protected int mValue;

        public ResIntValue(int _value, string rawValue)
            : this(_value, rawValue, "integer")
        {
        }

        public ResIntValue(int _value, string rawValue, string type)
            : base(type, rawValue)
        {
            mValue = _value;
        }

        public int Value
        {
            get { return mValue; }
        }

        protected override string encodeAsResXml()
        {
            // Used only when there is no raw text: value 42 with a null raw value encodes as 42.
            // When raw text is present, encodeAsResXmlAttr returns it instead.
            return Convert.ToString(mValue);
        }
    }
}
