/*
 * Identifies a resource by its 32-bit id, split into a package byte, a type byte and a 16-bit
 * entry. Equality and hashing use only the full id.
 */
namespace ZALRELIN.Device.Android.Common.Apk.res.data
{
    public class ResID
    {
        public int package_;
        public int type;
        public int entry;
        public int id;

        /// <summary>
        /// 0x7f020001 gives package 0x7f, type 0x02 and entry 0x0001. The &gt;&gt; shift is
        /// arithmetic, so a top byte of 0x80 or more yields a negative package.
        /// </summary>
        public ResID(int id)
            : this(id >> 24, (id >> 16) & 0xff, id & 0xffff, id)
        {
        }

        public ResID(int package_, int type, int entry, int id)
        {
            this.package_ = package_;
            this.type = type;
            this.entry = entry;
            this.id = id;
        }

        public override string ToString()
        {
            return string.Format("0x{0:x8}", id);
        }

        public override int GetHashCode()
        {
            // The result is 413 + id, which wraps on overflow in unchecked code.
            int hash = 7;
            hash = 59 * hash + this.id;
            return hash;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // Requires the exact same runtime type, so a subclass instance never equals a plain
            // ResID.
            if (base.GetType() != obj.GetType())
            {
                return false;
            }

            ResID item = (ResID)obj;
            if (this.id != item.id)
            {
                return false;
            }

            return true;
        }
    }
}
