/*
 * Lists IProgramInfo entries through GetCount and GetItem; GetItem throws on a failing HRESULT
 * instead of returning a code.
 */
namespace Syromex.Multimedia.Interfaces
{
    using System.Runtime.InteropServices;
    using System.Security;

    [Guid("E04C85FD-D887-4716-8D7A-D18A17CE60EC"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
    public interface IProgramInfos
    {
        [PreserveSig]
        int GetCount();
        [return: MarshalAs(UnmanagedType.Interface)]
        IProgramInfo GetItem(int index);
    }
}
