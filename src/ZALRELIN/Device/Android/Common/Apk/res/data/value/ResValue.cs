/*
 * Empty common base type for every value a ResResource can hold.
 */
namespace ZALRELIN.Device.Android.Common.Apk.res.data.value
{
    public class ResValue
    {
    }
}
