/*
 * Declares callback signatures for device-list changes and named device notifications; the first
 * carries no sender.
 */
namespace ZALRELIN.Device.IOS.Protocols;

using System.Net.Sockets;
using ZALRELIN.Common;
using ZALRELIN.Serialization;

public delegate void AMDeviceListChangeEventHandler(AMDeviceListChangeEventArgs e);

public delegate void AMDeviceNotificationEventHandler(object sender, string eventName);
