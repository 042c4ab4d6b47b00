/*
 * Carries the previous and new IMobileDevice of a device change to event handlers; both values are
 * set once at construction and exposed only through read-only properties.
 */
using System;

using ZALRELIN.Device;

namespace ZALRELIN.UI.Connection {
  class DeviceChangedEventArgs : EventArgs {
    IMobileDevice oldDevice;
    IMobileDevice newDevice;

    /// <param name="oldDevice"> </param>
    /// <param name="newDevice"> </param>
    public DeviceChangedEventArgs(IMobileDevice oldDevice, IMobileDevice newDevice) {
      this.oldDevice = oldDevice;
      this.newDevice = newDevice;
    }

    #region properties
    public IMobileDevice OldDevice { get { return oldDevice; } }

    public IMobileDevice NewDevice { get { return newDevice; } }
    #endregion
  }
}
