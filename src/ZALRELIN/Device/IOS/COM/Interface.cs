/*
 * Declares public enums whose explicit integer values name media tag fields, media categories and
 * header fields; the values are not contiguous, so each must be passed as declared.
 */
namespace ZALRELIN.Device.IOS.COM
{
	public enum CDBMediaTagType
	{
		Title = 1,
		Path = 2,
		Album = 3,
		Artist = 4,
		Genre = 5,
		MediaKind = 6,
		Cantor = 8,
		Composer = 12,
		Description = 18,
        AlbumArtist = 22
	}

    public enum CDBMediaCategoryType
    {
        Music = 1,
        Movie = 2,
        AudioPodcast = 4,
        VideoPodcast = 6,
        Audiobook = 8,
        AudioiTunesU = 0x200001,
        VideoiTunesU = 0x200002,
        MusicVideo = 32,
        TVShow = 64,
        HomeVideos = 1024,
    }

    public enum CDBMediaHeadSign
    {
		Id = 0,
		TrackNumber = 1,
		Year = 2,
		PlayCount = 3
    }


}
