/*
 * Adds a media category to file media. Assign first runs the file-level copy and then takes
 * Category from any IMedia source. Category has no public setter, so it changes only through
 * Record.
 */
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
    abstract class Media<T> : FileMedia<T>
        where T : MediaRecord, new()
    {
        public Media()
        {
        }

        public Media(T record)
            : base(record)
        {

        }

        public Media(string fullName):base(fullName)
        {

        }


        #region IMobileAssignable members
        public override void Assign(object source)
        {
            base.Assign(source);

            IMedia media = source as IMedia;

            // IBaseMedia
            // IFileMedia
            // 所有基本属性 -> IMedia
            if (media != null)
            {
                // IMedia
                Record.Category = media.Category;
            }

        }
        #endregion


        #region IMedia 成员

        public MediaCategoryType Category
        {
            get { return Record.Category; }
        }

        #endregion

    }
}
