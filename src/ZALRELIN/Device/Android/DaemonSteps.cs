namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// The steps the helper app's update reports, as the task steps the connection pages show.
    /// </summary>
    internal enum Steps
    {
        DaemonInstalling = TaskStep.InstallFile,
        NeedAllowUnknownSource = TaskStep.NeedAllowPCInstall,
        ConfirmInstallDaemon = TaskStep.ConfirmInstall,
    }
}
