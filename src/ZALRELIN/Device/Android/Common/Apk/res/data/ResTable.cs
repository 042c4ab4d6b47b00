/*
 * Registers packages by unique id and keeps the main ones in a list. getPackage throws
 * UndefinedResObject for an unknown id or one mapped to null.
 */
using System.Collections.Generic;
using ZALRELIN.Device.Android.Common.Apk.err;

namespace ZALRELIN.Device.Android.Common.Apk.res.data
{
    public class ResTable
    {
        private Dictionary<int, ResPackage> mPackagesById = new Dictionary<int, ResPackage>();
        private List<ResPackage> mMainPackages = new List<ResPackage>();

        public List<ResPackage> listMainPackages()
        {
            // Returns the internal list itself, so changes made by a caller alter the table.
            return mMainPackages;
        }

        public virtual ResPackage getPackage(int id)
        {
            ResPackage result;
            if (mPackagesById.TryGetValue(id, out result) && result != null)
            {
                return result;
            }

            throw new UndefinedResObject(string.Format("package: id={0:D}", id));
        }

        public void addPackage(ResPackage pkg, bool main)
        {
            int id = pkg.getId();
            if (mPackagesById.ContainsKey(id))
            {
                throw new AndrolibException("Multiple packages: id=" + id);
            }

            mPackagesById.Add(id, pkg);
            if (main)
            {
                mMainPackages.Add(pkg);
            }
            else
            {
                // Only main packages are supported. A non-main package is already recorded in
                // mPackagesById when this throws.
                throw new System.NotSupportedException();
            }
        }
    }
}
