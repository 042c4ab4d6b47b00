/*
 * Declares the callback signature raised when a device arrives.
 */
namespace ZALRELIN.Device.IOS.Protocols;


public delegate void DeviceArriveEventHandler(object sender, DeviceArriveEventArgs e);
