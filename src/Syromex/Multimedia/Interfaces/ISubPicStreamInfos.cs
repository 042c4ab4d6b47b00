/*
 * Holds ISubPicStreamInfo entries as a count-and-index list; GetCount returns its value directly,
 * while GetItem throws on a failing HRESULT.
 */
namespace Syromex.Multimedia.Interfaces
{
    using System.Runtime.InteropServices;
    using System.Security;

    [Guid("4291F08A-95C4-45c3-AF5B-1CC55A3F2CF7"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
    public interface ISubPicStreamInfos
    {
        [PreserveSig]
        int GetCount();
        [return: MarshalAs(UnmanagedType.Interface)]
        ISubPicStreamInfo GetItem(int index);
    }
}
