using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace ZALRELIN.Common
{
	/// <summary>
	/// The computer's own network address.
	/// </summary>
	public static class IPHelper
	{
		/// <summary>The first IPv4 address of an interface that is up and not loopback; "" when there is none.</summary>
		public static string GetIPAddress()
		{
			try
			{
				foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
				{
					if (ni.OperationalStatus != OperationalStatus.Up || ni.NetworkInterfaceType == NetworkInterfaceType.Loopback)
						continue;
					foreach (UnicastIPAddressInformation address in ni.GetIPProperties().UnicastAddresses)
					{
						if (address.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(address.Address))
							return address.Address.ToString();
					}
				}
			}
			catch (Exception ex)
			{
				Loger.WriteLine("IPHelper.GetIPAddress: ", ex);
			}
			return string.Empty;
		}
	}
}
