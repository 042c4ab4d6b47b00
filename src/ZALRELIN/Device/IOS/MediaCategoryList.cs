/*
 * Builds, once at construction, a read-only list of the media categories that the device's media
 * database reports as supported, each with a localized title and a sequential id. The constructor
 * tests each database category flag in a fixed order and maps it to the matching category type. It
 * numbers the results from zero in that order, so a category's id is also its index in the list.
 * Lookup, counting, copying and enumeration all pass straight through to the inner list, which
 * nothing changes after construction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZALRELIN.Device;
using DORLAVIO.Localization;
namespace ZALRELIN.Device.IOS
{
  internal class MediaCategoryList : IMediaCategoryList
  {
    IOSMediaManager mediaMgr;
    List<IMediaCategory> categorys = new List<IMediaCategory>();
    public MediaCategoryList(IOSMediaManager mediaMgr)
    {
      this.mediaMgr = mediaMgr;
      // The order of the checks below sets the list order and so the ids: for a database
      // supporting only Music and Podcast, Music gets id 0 and Podcast id 1.
      List<MediaCategoryType> ls = new List<MediaCategoryType>();
      // A category counts as supported only when every bit of its flag is set in support;
      // unsupported categories are left out, and Movie maps to Video and TVShow to Show.
      MediaDBCategoryType support = mediaMgr.MediaDB.GetSupportCategory();
      if ((support & MediaDBCategoryType.Music) == MediaDBCategoryType.Music)
        ls.Add(MediaCategoryType.Music);
      if ((support & MediaDBCategoryType.Movie) == MediaDBCategoryType.Movie)
        ls.Add(MediaCategoryType.Video);
      if ((support & MediaDBCategoryType.Podcast) == MediaDBCategoryType.Podcast)
        ls.Add(MediaCategoryType.Podcast);
      if ((support & MediaDBCategoryType.iTunesU) == MediaDBCategoryType.iTunesU)
        ls.Add(MediaCategoryType.ITunesU);
      if ((support & MediaDBCategoryType.TVShow) == MediaDBCategoryType.TVShow)
        ls.Add(MediaCategoryType.Show);
      if ((support & MediaDBCategoryType.MusicVideo) == MediaDBCategoryType.MusicVideo)
        ls.Add(MediaCategoryType.MusicVideo);
      if ((support & MediaDBCategoryType.Audiobook) == MediaDBCategoryType.Audiobook)
        ls.Add(MediaCategoryType.AudioBook);
      if ((support & MediaDBCategoryType.HomeVideos) == MediaDBCategoryType.HomeVideos)
        ls.Add(MediaCategoryType.HomeVideos);
      // Ids come from the position in ls, not from the enum value, so they run without gaps from 0
      // to Count-1 and match the indexer.
      int id = 0;
      foreach (MediaCategoryType category in ls)
      {
        categorys.Add(new MediaCategory(id++, LocalizationCategoryTitle(category), category));
      }
    }


    /// <summary>
    /// Maps a category to a localization key and an English fallback, then asks ML.GetText for the
    /// text. A category with no case in the switch keeps an empty key and gets String.Empty with no
    /// lookup.
    /// </summary>
    private string LocalizationCategoryTitle(MediaCategoryType category)
    {
      string ret = String.Empty;
      string textKey = String.Empty;
      string defText = string.Empty;
      switch (category)
      {
        case MediaCategoryType.Music:
          textKey = "INF_MusicCategory";
          defText = ("Music");
          break;
        case MediaCategoryType.Video:
          textKey = "INF_MovieCategory";
          defText = ("Movie");
          break;
        case MediaCategoryType.Podcast:
          textKey = "INF_PodcastCategory";
          defText = ("Podcast");
          break;
        case MediaCategoryType.AudioBook:
          textKey = "INF_AudioBookCategory";
          defText = ("AudioBook");
          break;
        case MediaCategoryType.ITunesU:
          textKey = "INF_iTunesUCategory";
          defText = "iTunesU";
          break;
        case MediaCategoryType.MusicVideo:
          textKey = "INF_MusicVideoCategory";
          defText = "MusicVideo";
          break;
        case MediaCategoryType.Show:
          textKey = "INF_TVShowCategory";
          defText = "TVShow";
          break;
        case MediaCategoryType.HomeVideos:
          textKey = "INF_HomeVideosCategory";
          defText = "HomeVideos";
          break;
      }

      if (!String.IsNullOrEmpty(textKey))
      {
        ret = ML.GetText(textKey, defText);
      }
      return ret;
    }
    #region IMediaCategoryList 成员

    public bool Contains(IMediaCategory value)
    {
      return categorys.Contains(value);
    }

    /// <summary>
    /// The index equals the id given to the category in the constructor; an index outside
    /// 0..Count-1 throws as List&lt;T&gt; does.
    /// </summary>
    public IMediaCategory this[int index]
    {
      get { return categorys[index]; }
    }

    #endregion

    #region ICollection 成员

    /// <summary>
    /// Goes through the non-generic ICollection.CopyTo of the inner list, so the target must be a
    /// one-dimensional array with room from index onward.
    /// </summary>
    public void CopyTo(Array array, int index)
    {
      ((ICollection)categorys).CopyTo(array, index);
    }

    public int Count
    {
      get { return categorys.Count; }
    }

    public bool IsSynchronized
    {
      get { return true; }
    }

    /// <summary>
    /// The inner list itself serves as the lock object.
    /// </summary>
    public object SyncRoot
    {
      get { return categorys; }
    }

    #endregion


    #region IEnumerable 成员

    public IEnumerator GetEnumerator()
    {
      return categorys.GetEnumerator();
    }

    #endregion
  }
}
