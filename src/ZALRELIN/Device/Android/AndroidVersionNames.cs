namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// Names other parts of the code give to Android versions, as AndroidVersionCode values (which
    /// tell versions apart no finer than these names need; 4.3 is JellyBean).
    /// </summary>
    internal static class AndroidVersion
    {
        public const AndroidVersionCode V44 = AndroidVersionCode.KitKat;
        public const AndroidVersionCode ANDROID_50_LOLLIPOP = AndroidVersionCode.Lollipop;
    }

    internal static class AperatorVersionCode
    {
        public const AndroidVersionCode JellyBean_MR2 = AndroidVersionCode.JellyBean;
    }

    internal static class ZALRELINAndroidVer
    {
        public const AndroidVersionCode JELLYBEAN = AndroidVersionCode.JellyBean;
    }
}
