/*
 * Declares the kinds a playlist reports through IPlayListInfo.DistinguishedKind, with
 * non-contiguous explicit values, and Capacitabilities, whose values are the single bits 1, 2 and
 * 4.
 */
using System;

namespace ZALRELIN.Device.IOS
{
    enum DistinguishedKind
    {
        Common = 0,
        Movie = 2,
        TVShow = 3,
        Book = 4,
        Music = 5,
        Tones = 6,
        Rent = 7,
        Podcast = 11,
        Genius = 26,
        iTunesU = 34,
        RecentAdd = 204,
        RecentPlay = 203,
        Favorite = 201,
        Classic = 206,
    }
    enum Capacitabilities
    {
        SDCard = 0x00000001,
        Memory = 0x00000002,
        Jailbreaked = 0x00000004
    }
}
