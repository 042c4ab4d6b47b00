/*
 * Gives public access to the elevation-aware service start and stop in DriverInstallerUtils, and
 * reads a service's start type from the registry.
 */
using System;
using System.ServiceProcess;
using Microsoft.Win32;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Interop
{
    public static class ServiceHelper
    {
        public static IAsyncTask StartService(string serviceName, out bool stateChanged)
        {
            return DriverInstallerUtils.StartService(serviceName, out stateChanged);
        }

        public static IAsyncTask StopService(string serviceName, out bool stateChanged)
        {
            return DriverInstallerUtils.StopService(serviceName, out stateChanged);
        }

        public static ServiceStartType GetStartType(this ServiceController This)
        {
            return GetStartType(This.ServiceName);
        }

        public static ServiceStartType GetStartType(string serviceName)
        {
            try
            {
                // The Start value under the service's key in
                // HKLM\SYSTEM\CurrentControlSet\Services is read and unboxed into
                // ServiceStartType.
                using (RegistryKey serviceKey = Registry.LocalMachine.OpenSubKey(string.Format(@"SYSTEM\CurrentControlSet\Services\{0}", serviceName)))
                {
                    if (serviceKey != null)
                    {
                        object value = serviceKey.GetValue("Start");
                        if (value != null)
                        {
                            return (ServiceStartType)value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.Write("Get Service StartType Error: ", ex);
            }

            // Unknown is returned for a missing key or value, and for any exception, such as
            // denied registry access or a value that will not convert.
            return ServiceStartType.Unknown;
        }
    }
}
