/*
 * Lists the categories of data a wipe can target, from notes to blank-data filling.
 */
using ZALRELIN;
using ZALRELIN.Helper;
using ZALRELIN.CleanWipe;

namespace ZALRELIN.Control.SE
{
    public enum WipeListItem
    {
        WipeNote,
        WipeApp,
        WipeMedia,
        WipePhoto,
        WipePersonalData,
        WipeDocument,
        WipeFillBlankData
    }
}
