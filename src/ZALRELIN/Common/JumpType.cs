/*
 * Lists the page or action targets a jump can go to.
 */
namespace ZALRELIN.Common
{
    public enum JumpType
    {
        OrderPage, NoDataPage, AppdataPage, RootDevicesPage, DownloadDriver
    }
}
