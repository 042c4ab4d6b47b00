/*
 * Exposes the device connection hub across a remoting boundary. Every property, method and event
 * accessor forwards directly to ConnectionHub, so this object holds no state of its own. Callers
 * in another application domain can read connections, start scans, subscribe to hub events and
 * pass window device-change messages through this one proxy object.
 */
namespace ZALRELIN.Device.Management
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.Remoting.Lifetime;
    
    public class ConnectionHubService : MarshalByRefObject, IDeviceConnectionHub, IDeviceConnectionHubEvents
    {
        /// <summary>
        /// Returning null gives the remoting object an infinite lease, so a client's proxy is not
        /// disconnected when the default lease runs out.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public IDeviceConnectionCollect Connections
        {
            get
            {
                return ConnectionHub.Devices;
            }
        }

        /// <summary>
        /// Reads and writes the hub's value directly; the setter has no check of its own.
        /// </summary>
        public IDeviceConnection CurrentConnection
        {
            get
            {
                return ConnectionHub.CurrentConnection;
            }
            set
            {
                ConnectionHub.CurrentConnection = value;
            }
        }

        public bool Loaded
        {
            get
            {
                return ConnectionHub.Loaded;
            }
        }

        public IAsyncTask Scan(bool rescan, SyncCompletedHandler completed, object userState)
        {
            return ConnectionHub.Scan(rescan, completed, userState);
        }

        public IAsyncTask WirelessScan(SyncCompletedHandler completed, object userState)
        {
            return ConnectionHub.WirelessScan(completed, userState);
        }

        /// <summary>
        /// Each event's accessors forward the subscription, so handlers are stored on ConnectionHub
        /// itself. A remote subscriber stays attached until it is removed through the matching
        /// remove accessor.
        /// </summary>
        public event EventHandler CurrentConnectionChanged
        {
            add
            {
                ConnectionHub.CurrentConnectionChanged += value;
            }
            remove
            {
                ConnectionHub.CurrentConnectionChanged -= value;
            }
        }

        public event DeviceConnectionChangedEventHandler ConnectionInserted
        {
            add
            {
                ConnectionHub.ConnectionInserted += value;
            }
            remove
            {
                ConnectionHub.ConnectionInserted -= value;
            }
        }

        public event DeviceConnectionChangedEventHandler ConnectionRemoved
        {
            add
            {
                ConnectionHub.ConnectionRemoved += value;
            }
            remove
            {
                ConnectionHub.ConnectionRemoved -= value;
            }
        }

        public event DeviceConnectionChangedEventHandler ConnectionDisposed
        {
            add
            {
                ConnectionHub.ConnectionDisposed += value;
            }
            remove
            {
                ConnectionHub.ConnectionDisposed -= value;
            }
        }

        public event UnsupportDeviceEventHandler UnsupportDeviceInserted
        {
            add
            {
                ConnectionHub.UnsupportDeviceInserted += value;
            }
            remove
            {
                ConnectionHub.UnsupportDeviceInserted -= value;
            }
        }

        public event UnsupportDeviceEventHandler UnsupportDeviceRemoved
        {
            add
            {
                ConnectionHub.UnsupportDeviceRemoved += value;
            }
            remove
            {
                ConnectionHub.UnsupportDeviceRemoved -= value;
            }
        }

        /// <summary>
        /// Passes the recipient window handle to the hub unchanged and returns the hub's result.
        /// WmDeviceChange is the companion entry point that forwards a window message and its
        /// wParam and lParam to the hub.
        /// </summary>
        public bool RegisterUSBDevicesNotify(HandleRef hRecipient)
        {
            return ConnectionHub.RegisterUSBDevicesNotify(hRecipient);
        }

        public void WmDeviceChange(int Msg, IntPtr WParam, IntPtr LParam)
        {
            ConnectionHub.WmDeviceChange(Msg, WParam, LParam);
        }
    }
}
