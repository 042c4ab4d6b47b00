using ZALRELIN.Device;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// 定义 Android 特定的连接方法
    /// </summary>
    public interface IAndroidDeviceConnection : IDeviceConnection
    {
        /// <summary>
        /// 是否支持使用 ADB
        /// </summary>
        bool IsSupportADB { get; }
        /// <summary>
        /// 是否为本地连接
        /// </summary>
        bool IsLocalConnection { get; }
        /// <summary>
        /// 转发指定的端口到当前连接的设备
        /// </summary>
        /// <param name="task"></param>
        /// <param name="localPort"></param>
        /// <param name="remotePort"></param>
        /// <returns></returns>
        bool Forward(IAsyncTaskExecution task, ref int localPort, int remotePort);
        /// <summary>
        /// 取消转发
        /// </summary>
        /// <param name="task"></param>
        /// <param name="localPort"></param>
        /// <returns></returns>
        bool UnForward(IAsyncTaskExecution task, int localPort);
    }
}
