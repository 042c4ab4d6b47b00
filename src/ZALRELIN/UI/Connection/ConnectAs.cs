/*
 * Roles a connection control's device can take, plus the handler types for device-changing and
 * device-changed events.
 */
using System.Windows.Forms;
using System.IO.Ports;
using DORLAVIO.Ctrls;
using DORLAVIO.Common;
using DORLAVIO.Security;
using DORLAVIO.Localization;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Transfer;
using ZALRELIN.UI;
using IDevicePage;
using Microsoft.Win32;

namespace ZALRELIN.UI.Connection
{
    /// <summary>
    /// Unknown is first, so a default ConnectAs value is Unknown.
    /// </summary>
    internal enum ConnectAs
    {
        Unknown, Source, Dest, Erase
    }

    internal delegate void DeviceChangedEventHandler(object sender, DeviceChangedEventArgs e);

    internal delegate void DeviceChangingEventHandler(object sender, DeviceChangingEventArgs e);
}
