/*
 * Holds one package of a resource table: its resource specs keyed by ResID, its types keyed by
 * name, and one shared ResConfig per distinct flags key. Lookups by id return null when missing,
 * while lookups by type name throw UndefinedResObject. Registration goes through addResSpec and
 * addType, which report duplicates as AndrolibException. getValueFactory lazily makes one factory
 * bound to this package.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device.Android.Common.Apk.res.data;
using ZALRELIN.Device.Android.Common.Apk.res.data.value;
using ZALRELIN.Device.Android.Common.Apk.err;

namespace ZALRELIN.Device.Android.Common.Apk.res.data
{
    public class ResPackage
    {
        private ResTable mResTable;
        private int mId;
        private string mName;

        /// <summary>
        /// ResID compares only the numeric id, so separately built ResID objects with equal ids
        /// find the same spec.
        /// </summary>
        private Dictionary<ResID, ResResSpec> mResSpecs = new Dictionary<ResID, ResResSpec>();
        private Dictionary<ResConfigFlags, ResConfig> mConfigs = new Dictionary<ResConfigFlags, ResConfig>();
        private Dictionary<string, ResType> mTypes = new Dictionary<string, ResType>();

        private ResValueFactory mValueFactory;

        public ResPackage(ResTable resTable, int id, string name)
        {
            mResTable = resTable;
            mId = id;
            mName = name;
        }

        public bool hasResSpec(ResID resID)
        {
            return mResSpecs.ContainsKey(resID);
        }

        public ResResSpec getResSpec(ResID resID)
        {
            ResResSpec result;
            if (mResSpecs.ContainsKey(resID))
                result = mResSpecs[resID];
            else
                result = null;

            return result;
        }

        /// <summary>
        /// Repeat calls with the same flags key return the same ResConfig, so all resources in that
        /// configuration share one instance.
        /// </summary>
        public ResConfig getOrCreateConfig(ResConfigFlags flags)
        {
            ResConfig result;
            if (mConfigs.ContainsKey(flags))
                result = mConfigs[flags];
            else
            {
                result = new ResConfig(flags);
                mConfigs.Add(flags, result);
            }
            return result;
        }

        public ResType getType(string typeName)
        {
            ResType result;
            // A missing name and a name mapped to null both throw.
            if (!mTypes.TryGetValue(typeName, out result) || result == null)
                throw new UndefinedResObject("type: " + typeName);

            return result;
        }

        public ResTable getResTable()
        {
            return mResTable;
        }

        public int getId()
        {
            return mId;
        }

        public string Name
        {
            get { return mName; }
        }

        public void addResSpec(ResResSpec spec)
        {
            try
            {
                mResSpecs.Add(spec.getId(), spec);
            }
            catch (Exception)
            {
                // Dictionary.Add throws on a duplicate id. Any exception raised while adding,
                // including one from a null spec, is rethrown here without the original as its
                // cause.
                throw new AndrolibException("Multiple resource specs: " + spec);
            }
        }

        public void addType(ResType type)
        {
            try
            {
                mTypes.Add(type.Name, type);
            }
            catch (Exception)
            {
                throw new AndrolibException("Multiple types: " + type);
            }
        }

        public ResValueFactory getValueFactory()
        {
            if (mValueFactory == null)
            {
                // Created on first use and reused on every later call.
                mValueFactory = new ResValueFactory(this);
            }

            return mValueFactory;
        }
    }
}
