/*
 * Holds IStreamInfo entries as a count-and-index list and is returned by IProgramInfo's stream
 * getters; GetItem throws on failure.
 */
namespace Syromex.Multimedia.Interfaces
{
    using System.Runtime.InteropServices;
    using System.Security;

    [Guid("5DD650C8-40A3-4d0d-B460-0BA5804A1AAD"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
    public interface IStreamInfos
    {
        [PreserveSig]
        int GetCount();
        [return: MarshalAs(UnmanagedType.Interface)]
        IStreamInfo GetItem(int index);
    }
}
