namespace ZALRELIN.Device.IOS.COM
{
}
