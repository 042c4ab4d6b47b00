/*
 * Holds a media category whose numeric id, display title and category type are fixed by the
 * constructor and exposed only through read-only properties.
 */
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS
{
  class MediaCategory : IMediaCategory
  {
    int id;
    string title;
    MediaCategoryType category;
    public MediaCategory(int id, string title,MediaCategoryType category)
    {
      this.id = id;
      this.title = title;
      this.category = category;
    }
    #region IMediaCategory 成员

    public string Title{get{return title;}}

    public MediaCategoryType CategoryType{get{return category;}}
    #endregion
    #region IIntIdKeyDataItem 成员

    public int Id { get { return id; } }

    #endregion
  }
}
