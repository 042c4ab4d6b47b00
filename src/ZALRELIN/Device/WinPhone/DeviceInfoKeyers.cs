namespace ZALRELIN.Device.WinPhone
{
    /// <summary>
    /// The keys of the device info dictionary; each is the name of the property it stands for.
    /// </summary>
    internal static class DeviceInfoKeyers
    {
        public const string DisplayName = "DisplayName";
        public const string CustomName = "CustomName";
        public const string Alias = "Alias";
        public const string Manufacturer = "Manufacturer";
    }
}
