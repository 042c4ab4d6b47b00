/*
 * Carries the current and proposed IMobileDevice to handlers before a device change; the devices
 * are fixed at construction and read-only, while CanChange starts true and handlers may set it.
 */
using System;

using ZALRELIN.Device;

namespace ZALRELIN.UI.Connection {
  internal class DeviceChangingEventArgs : EventArgs {
    IMobileDevice oldDevice;
    IMobileDevice newDevice;

    /// <param name="oldDevice"> </param>
    /// <param name="newDevice"> </param>
    public DeviceChangingEventArgs(IMobileDevice oldDevice, IMobileDevice newDevice) {
      this.oldDevice = oldDevice;
      this.newDevice = newDevice;
      this.CanChange = true;
    }
    #region Properties

    public IMobileDevice OldDevice { get { return oldDevice; } }

    public IMobileDevice NewDevice { get { return newDevice; } }

    public bool CanChange { get; set; }
    #endregion
  }
}
