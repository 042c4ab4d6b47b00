namespace ZALRELIN.Device.WinPhone
{
    /// <summary>
    /// A device whose contacts are read from a cloud account with an access token; the program
    /// sets the token once the user has signed in.
    /// </summary>
    public interface IOneDriveToken
    {
        string Token { get; set; }
    }
}
