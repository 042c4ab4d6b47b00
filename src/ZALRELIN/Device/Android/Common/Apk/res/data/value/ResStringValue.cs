/*
 * String value whose text is kept as the raw value, with the type label string by default.
 */
using System;

namespace ZALRELIN.Device.Android.Common.Apk.res.data.value
{

    public class ResStringValue : ResScalarValue
    {
        public ResStringValue(string _value)
            : this(_value, "string")
        {
        }

        public ResStringValue(string value, string type)
            : base(type, value)
        {
        }

        protected override string encodeAsResXml()
        {
            // Because of this, encodeAsResXmlAttr throws for a ResStringValue built with null
            // text.
            throw new NotSupportedException();
        }

        public override string ToString()
        {
            return mRawValue;
        }
    }
}
