using System;

namespace ZALRELIN.Device.IOS.COM
{
    /// <summary>
    /// Makes the components behind the player-database interfaces: the managed iTunes database
    /// (iTunesCDB) and artwork database (IArtWork). The shuffle list (iTunesSD) has no component
    /// here; asking for it throws NotSupportedException, which its callers take as a failed read
    /// or write.
    /// </summary>
    internal static class IOSFactory
    {
        public static object CreateObject(Type interfaceType)
        {
            if (interfaceType == null)
                throw new ArgumentNullException("interfaceType");
            if (interfaceType == typeof(iTunesCDB))
            {
                return new ManagediTunesCDB();
            }
            if (interfaceType == typeof(IArtWork))
            {
                return new ManagedArtworkDB();
            }
            throw new NotSupportedException("No component implements " + interfaceType.Name + ".");
        }
    }
}
