/*
 * Contract for a control that holds one device in a role (source, destination or erase) and
 * filters devices by platform. Its owner forwards device insertion and removal to it, asks it to
 * load statistics and to build a transfer task toward a destination device, and listens for
 * connect, change, load-finished and guide events.
 */
using System;
using DORLAVIO.Security;
using System.Windows.Forms;
using DORLAVIO.Common;
using DORLAVIO.Ctrls;
using DORLAVIO.Localization;
using ZALRELIN.UI;
using ZALRELIN.Device;
using ZALRELIN.Device.Transfer;

namespace ZALRELIN.UI.Connection
{
	internal interface IConnectControl
	{
		string Title { get; set; }

		IMobileDevice Device { get; set; }

		ConnectAs ConnectAs { get; set; }

		MobilePlatformID PlatformFilter { get; set; }

		IMobileDeviceTransferTask GetTransferTask(IMobileDevice destDevice, TransferContentType needTypes, TransferOptions options);

		IAsyncTask LoadStat(SyncLoadKind loadKind, TransferLoadContentMode loadContentMode);

		void OnDeviceInserted(IMobileDevice device);

		void OnDeviceRemoved(IMobileDevice device);

		event EventHandler DeviceConnected;

		event EventHandler DeviceDisConnected;

		event DeviceChangingEventHandler DeviceChanging;

		event DeviceChangedEventHandler DeviceChanged;

		event SyncCompletedHandler StatLoaded;

		event EventHandler DeviceGuide;
	}
}
