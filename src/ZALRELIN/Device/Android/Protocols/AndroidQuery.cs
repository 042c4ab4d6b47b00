namespace ZALRELIN.Device.Android.Protocols
{
    /// <summary>
    /// The namespaces (the "ns" attribute of a query) of the phone-side program's requests that
    /// the packets name through constants.
    /// </summary>
    internal static class AndroidQuery
    {
        public const string contact = "contact";
        public const string contactgroup = "contactgroup";
        public const string file = "file";
        public const string filestream = "filestream";
    }
}
