namespace ZALRELIN.Device.IOS.Protocols.ATCCommands;

using System.Reflection;

internal class AirCommand<T> where T : Params
{
    /// <summary>
    /// Name of remote command.
    /// </summary>
    [Obfuscation()]
    public string Command;

    /// <summary>
    /// Parameters for remote command.
    /// </summary>
    [Obfuscation()]
    public T Params;

    /// <summary>
    /// Session ID. must be unique for app.
    /// </summary>
    [Obfuscation()]
    public int Session;
}
