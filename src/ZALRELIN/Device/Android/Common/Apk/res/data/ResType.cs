/*
 * Names one resource type and maps spec names to ResResSpec within it. Looking up a missing name,
 * or one mapped to null, throws UndefinedResObject.
 */
using System.Collections.Generic;
using ZALRELIN.Device.Android.Common.Apk.err;

namespace ZALRELIN.Device.Android.Common.Apk.res.data
{
    public sealed class ResType
    {
        private string mName;

        private Dictionary<string, ResResSpec> mResSpecs = new Dictionary<string, ResResSpec>();

        public ResType(string name)
        {
            mName = name;
        }

        public string Name
        {
            get { return mName; }
        }

        public ResResSpec getResSpec(string name)
        {
            ResResSpec result;
            if (!mResSpecs.TryGetValue(name, out result) || result == null)
            {
                throw new UndefinedResObject(string.Format("resource spec: {0}/{1}", Name, name));
            }

            return result;
        }

        public void addResSpec(ResResSpec spec)
        {
            try
            {
                // A second spec whose name is already present is ignored and the first one kept.
                // The catch below is reached only when the dictionary call itself throws, as it
                // does for a null name.
                if (!mResSpecs.ContainsKey(spec.Name))
                {
                    mResSpecs.Add(spec.Name, spec);
                }
            }
            catch (System.Exception)
            {
                throw new AndrolibException(string.Format("Multiple res specs: {0}/{1}", Name, spec.Name));
            }
        }

        public override string ToString()
        {
            return mName;
        }
    }
}
