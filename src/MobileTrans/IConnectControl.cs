/*
 * Contracts for a connection view holding a title, current page and device, raising change, load
 * and disconnect events; list items expose one device.
 */
using System;
using ZALRELIN.Device;

namespace MobileTrans
{
    interface IConnectControl
    {
        event EventHandler DeviceChanged;
        event EventHandler DeviceLoaded;
        event EventHandler DeviceDisConnected;
      
        string Title { get; set; }
        ConnectionPageType CurrentPage { get; set; }
        IMobileDevice Device { get; set; }

        void SwitchToAnotherDevice(IMobileDevice skipDevice1, IMobileDevice skipDevice2);

    }

    interface IListItem
    {
        IMobileDevice Device { get; }
    }
}
