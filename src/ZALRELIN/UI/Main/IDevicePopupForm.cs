using System.Windows.Forms;
using ZALRELIN.Device;
using ZALRELIN.Device.Transfer;

namespace ZALRELIN.UI.Main
{
    /// <summary>
    /// Implemented by popup forms tied to a single mobile device.
    /// </summary>
    internal interface IDevicePopupForm
    {
        IMobileDevice Device { get; }


    }
}
