using System.Reflection;
using System.Net.Sockets;
    using ZALRELIN.Device;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Android
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
    public enum AdbResponseStatus
    {
        /// <summary>
        /// OKAY is 0; the rest follow in order.
        /// </summary>
        OKAY = 0,
        Failure,
        /// <summary>
        /// <see href="http://code.google.com/android/reference/adb.html#service_stream">
        /// 分配给 Shell 重新启动你的端口转发设备之前，一个字符串的整合变成了
        /// 一个 4-byte 状态代码 (OKAY 或者 FAIL) 。 输出流将会被关闭。
        /// <see/>
        /// </summary>
        Cancelled,
        Read,
        ResponseInvalid,
        /// <summary>
        /// 接收响应时的错误
        /// </summary>
        ReadResponseError,
        CNXN,
        SYNC,
        WRTE
    }
}
