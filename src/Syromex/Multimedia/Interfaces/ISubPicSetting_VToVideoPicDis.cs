/*
 * Sets the sub-picture's distance to the video picture together with a SUBPCI_DISTANCE_MODE value;
 * a failing HRESULT throws.
 */
namespace Syromex.Multimedia.Interfaces
{
    using System.Runtime.InteropServices;

    [Guid("860C79AE-DC16-44dd-9757-7A7FEB2E2322"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
    public interface ISubPicSetting_VToVideoPicDis
    {
        void SetSubpicToVideoPicDis(int nToVideoPicDis, SUBPCI_DISTANCE_MODE eSubpicDistanceMode);
    }
}
