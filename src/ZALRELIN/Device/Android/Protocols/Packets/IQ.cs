using System;
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets {
    /// <summary>
    /// XML text is the member name, get or set.
    /// </summary>
    [Serializable]
    public enum IQPacketType {
        [System.Reflection.Obfuscation()]
        get, 
        [System.Reflection.Obfuscation()]
        set
    }
    
    /// <summary>
    /// Each capitalized member is an alias of its lowercase one, so there are only four values, 0
    /// to 3. ToString and XML may produce either name for a shared value.
    /// </summary>
    public enum IQResponseType {
        [System.Reflection.Obfuscation()]
        error, 
        [System.Reflection.Obfuscation()]
        response, 
        [System.Reflection.Obfuscation()]
        cancelled, 
        [System.Reflection.Obfuscation()]
        timeout,
        [System.Reflection.Obfuscation()]
        Error = error, 
        [System.Reflection.Obfuscation()]
        Response = response, 
        [System.Reflection.Obfuscation()]
        Cancelled = cancelled, 
        [System.Reflection.Obfuscation()]
        Timeout = timeout
    }
    public delegate void IQResponseEventHandler(object sender, IQResponseEventArgs args);

}
