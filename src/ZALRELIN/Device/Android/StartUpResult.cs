/*
 * Startup outcome codes; Succeed and FileNotFound are aliases sharing the values of Ok and
 * NotExist.
 */
using ZALRELIN.Common;
using ZALRELIN.Properties.Localization;
using ZALRELIN.Device;
using ZALRELIN.Device.Connection;
using System.Reflection;

namespace ZALRELIN.Device.Android
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
    public enum StartUpResult
    {
        Ok,
        Error,
        NotExist,
        Succeed = Ok,
        FileNotFound = NotExist
    }
}
