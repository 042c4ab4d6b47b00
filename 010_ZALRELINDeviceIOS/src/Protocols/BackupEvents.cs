namespace ZALRELIN.Device.IOS.Protocols;

using ZALRELIN.Device.IOS.Device;

/// <summary>
/// Raised when a device is connected.
/// </summary>
public delegate void DeviceArriveEventHandler(object sender, DeviceArriveEventArgs e);
