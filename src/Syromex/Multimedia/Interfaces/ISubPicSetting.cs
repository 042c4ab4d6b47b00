/*
 * Sets and reads how sub-pictures are drawn: area size, default-style use, font name, size, style
 * flags and color, shadow, halation, angle, top-left position and font code page. Most setters
 * keep PreserveSig and return a raw status code that the caller must check. GetFontName and
 * SetFontCodePage throw on a failing HRESULT instead.
 */
namespace Syromex.Multimedia.Interfaces
{
    using System.Runtime.InteropServices;
    using System.Security;

    [Guid("89D89E0A-02F1-47a1-8756-323A9098937E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
    public interface ISubPicSetting
    {
        [PreserveSig]
        int SetRect(int width, int height);
        /// <summary>
        /// width and height are out parameters, so they need no initial values.
        /// </summary>
        [PreserveSig]
        int GetRect(out int width, out int height);
        [PreserveSig]
        int SetUseDefaultStyle(int use);
        [PreserveSig]
        int GetUseDefaultStyle();
        [PreserveSig]
        int SetFontName([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.BSTRMarshaler, VirtualFS, Version=3.1.0.0, Culture=neutral, PublicKeyToken=a0a98582c8d3e9fb")] string fontName);
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.BSTRMarshaler, VirtualFS, Version=3.1.0.0, Culture=neutral, PublicKeyToken=a0a98582c8d3e9fb")]
        string GetFontName();
        [PreserveSig]
        int SetFontSize(int fontSize);
        [PreserveSig]
        int GetFontSize();
        [PreserveSig]
        int SetStyle(uint style);
        [PreserveSig]
        uint GetStyle();
        [PreserveSig]
        int SetFontColor(int fontColor);
        [PreserveSig]
        int GetFontColor();
        [PreserveSig]
        int SetUseShadow(int use);
        [PreserveSig]
        int GetUseShadow();
        [PreserveSig]
        int SetParamShadow(SHADOWPARAM paramShadow);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.LPStruct)]
        SHADOWPARAM GetParamShadow();
        [PreserveSig]
        int SetHalation(int value, uint color);
        [PreserveSig]
        int GetHalation(out int value, out uint color);
        [PreserveSig]
        int SetAngle(int angle);
        [PreserveSig]
        int GetAngle();
        [PreserveSig]
        int SetLeftTopPos(int xCoordinate, int yCoordinate);
        /// <summary>
        /// Unlike GetRect, this getter uses ref, so both coordinates must be initialized before the
        /// call and are marshaled in both directions.
        /// </summary>
        [PreserveSig]
        int GetLeftTopPos(ref int xCoordinate, ref int yCoordinate);
        /// <summary>
        /// The code page goes across as a narrow ANSI string, not through the BSTR marshaler.
        /// </summary>
        void SetFontCodePage([MarshalAs(UnmanagedType.LPStr)] string fontCodePage);
    }
}
