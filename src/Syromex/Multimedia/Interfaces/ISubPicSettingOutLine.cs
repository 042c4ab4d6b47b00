/*
 * Switches sub-picture outlining on or off and sets its width and color; each setter throws on
 * failure, while each getter returns its value directly.
 */
namespace Syromex.Multimedia.Interfaces
{
    using System.Runtime.InteropServices;
    using System.Security;

    [Guid("B2D4C405-77DF-4bb2-A69D-5C3AB7D5D4A8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
    public interface ISubPicSettingOutLine
    {
        void SetIsUseOutLine(int nIsUseOutLine);
        [PreserveSig]
        int GetIsUseOutLine();
        void SetOutLineWidth(int nOutLineWidth);
        [PreserveSig]
        int GetOutLineWidth();
        void SetOutLineColor(int crOutLineColor);
        [PreserveSig]
        int GetOutLineColor();
    }
}
