/*
 * Handler passing USB device info plus a flag marking arrival.
 */
namespace ZALRELIN.Device.Interop.Mac
{
    internal delegate void MacUsbChangedEventHandler(IUSBDeviceDescInfo usbInfo,bool isArrival);
}
