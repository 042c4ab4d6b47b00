/*
 * Lists the preferred driver sources Local, Remote and Cloud. Min and Max equal Local and Cloud,
 * which bounds the valid range to 0 through 2.
 */
using System.IO.Compression;

using ZALRELIN.Tasks;
using ZALRELIN.Common;
using ZALRELIN.Common.DeviceHelper;


namespace ZALRELIN.Device.Connection
{
    public enum PreferredDriverLocation
    {
        Local = 0,
        Remote = 1,
        Cloud = 2,

        Min = Local,
        Max = Cloud
    }
}
