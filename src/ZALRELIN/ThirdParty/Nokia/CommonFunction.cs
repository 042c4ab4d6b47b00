using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.ThirdParty.Nokia
{
    /// <summary>
    /// Common functions of the connectivity library (ConnAPI.dll), initialized once before the
    /// other APIs are used.
    /// </summary>
    internal static class CommonFunction
    {
        private const string DllName = "ConnAPI.dll";

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CFAPI_Initialize(int iAPIVersion, IntPtr pParam);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CFAPI_Terminate(IntPtr pParam);
    }
}
