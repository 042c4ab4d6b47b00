/*
 * Tracks one resource spec's identity and its variants, keeping at most one ResResource per
 * configuration flags key. getFullName builds names such as android:string/ok from the owning
 * package and type. addResource rejects or replaces a second variant stored under the same key.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device.Android.Common.Apk.err;

namespace ZALRELIN.Device.Android.Common.Apk.res.data
{
    // A specific defined resource, grouping multiple ResResources that are
    // different configurations of it.
    public class ResResSpec
    {
        private ResID mId;
        private string mName;
        private ResPackage mPackage;
        private ResType mType;

        /// <summary>
        /// Keyed by the flags object of each resource's ResConfig. ResPackage.getOrCreateConfig
        /// hands out one ResConfig per flags key.
        /// </summary>
        private Dictionary<ResConfigFlags, ResResource> mResources = new Dictionary<ResConfigFlags, ResResource>();

        public ResResSpec(ResID id, string name, ResPackage pkg, ResType type)
        {
            mId = id;
            mName = name;
            mPackage = pkg;
            mType = type;
        }

        /// <summary>
        /// Returns the live value view, which reflects later additions. Adding a resource during
        /// enumeration makes the enumerator throw.
        /// </summary>
        public Dictionary<ResConfigFlags, ResResource>.ValueCollection listResources()
        {
            return mResources.Values;
        }

        public bool hasDefaultResource()
        {
            return mResources.ContainsKey(new ResConfigFlags());
        }

        public string getFullName(ResPackage relativeToPackage, bool excludeType)
        {
            // Drops the package prefix when relativeToPackage equals this spec's package by
            // ResPackage.Equals.
            return getFullName(getPackage().Equals(relativeToPackage), excludeType);
        }

        public string getFullName(bool excludePackage, bool excludeType)
        {
            // With package name android, type string and name ok: (false, false) gives
            // android:string/ok, (false, true) gives android:ok, and (true, false) gives
            // string/ok.
            return (excludePackage ? "" : getPackage().Name + ":") +
                (excludeType ? "" : getType().Name + "/") + Name;
        }

        public ResID getId()
        {
            return mId;
        }

        public string Name
        {
            get { return mName; }
        }

        public ResPackage getPackage()
        {
            return mPackage;
        }

        public ResType getType()
        {
            return mType;
        }

        public void addResource(ResResource res)
        {
            addResource(res, false);
        }

        /// <summary>
        /// A duplicate flags key throws unless overwrite is true. In that case the new resource
        /// replaces the one already stored.
        /// </summary>
        public void addResource(ResResource res, bool overwrite)
        {
            // Throws if the resource has no ResConfig, before anything is stored.
            ResConfigFlags flags = res.getConfig().getFlags();
            try
            {
                mResources.Add(flags, res);
            }
            catch (Exception)
            {
                if (!overwrite)
                {
                    throw new AndrolibException(string.Format("Multiple resources: spec={0}, config={1}", this, flags));
                }
                mResources[flags] = res;
            }
        }

        public override string ToString()
        {
            // For example, this gives 0x7f020001 string/ok.
            return mId.ToString() + " " + mType.ToString() + "/" + mName;
        }
    }
}
