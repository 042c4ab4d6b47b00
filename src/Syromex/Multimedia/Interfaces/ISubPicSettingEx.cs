/*
 * Adds a display position with line alignment, an item count and an encoding check to the
 * sub-picture settings.
 */
namespace Syromex.Multimedia.Interfaces
{
    using System.Runtime.InteropServices;
    using System.Security;

    [Guid("80FC170F-9CC7-458A-9789-722EB3347F81"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
    public interface ISubPicSettingEx
    {
        void SetShowPos(int nXCoordinate, int nYCoordinate, SUBPCI_LINES_ALIGN subpicLinesAn);
        /// <summary>
        /// Without PreserveSig, a native failure here is thrown as an exception.
        /// </summary>
        void GetShowPos(out int pXCoordinate, out int pYCoordinate);
        [PreserveSig]
        int GetSubPicItemNum();
        [PreserveSig]
        int GetIsRightTextEncoding();
    }
}
