/*
 * Makes sure the Android daemon on the device is at least as new as the copy in the common daemon
 * directory, installing it when a newer one is found. The constructor picks DaemonConfig.Current,
 * switching to the MGA config for connections without ADB when the WiFiUseMGA driver setting is
 * on. OnWork first runs DaemonFileUpdateTask to refresh the daemon file, then compares its version
 * code with the one DaemonManager reports from the device. Over ADB it uninstalls and reinstalls,
 * retrying once; otherwise it waits for the user to allow unknown sources, installs through the
 * app manager and waits for the install to complete.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Configuration;

namespace ZALRELIN.Device.Android
{
	/// <summary>
	/// from 3.1.0 ,when device is wifi connection. we need user mga instead of mgc python daemon.
	/// </summary>
	internal class CheckUpdateDaemonTask : AsyncTask
	{
		private DaemonManager daemonManager;
		private DaemonConfig config;

		public CheckUpdateDaemonTask(DaemonManager daemonManager, SyncCompletedHandler completed, object userState)
			: base(completed, userState)
		{
			this.daemonManager = daemonManager;
			this.config = DaemonConfig.Current;

			// Only connections without ADB can switch configs; ADB connections always keep
			// DaemonConfig.Current.
			if (!daemonManager.Device.Connection.IsSupportADB)
			{
				if (BaseConfig.Instance.Drivers.WiFiUseMGA)
				{
					config = DaemonConfig.MGA;
				}			
			}
		}

		protected override bool OnWork(object workUserState)
		{
			// A config whose needupdate entry is off skips the whole check and reports success.
			if (!config.NeedUpdate)
			{
				return true;
			}

			bool result = false;

			AndroidDevice device = daemonManager.Device;
			// Loads the device's daemon info first so VersionCode below reflects the installed
			// daemon.
			if (daemonManager.SyncState != SyncState.Loaded)
			{
				ExecuteTask(daemonManager.Load(null, null));
			}

			int oldVersionCode = daemonManager.VersionCode;			
			DaemonFileUpdateTask updatetask = new DaemonFileUpdateTask(config);
			// Installs only when the file update succeeded and the file's version code is strictly
			// greater, e.g. 310 over 305; an equal or lower code leaves result false.
			if (ExecuteTask(updatetask) && config.CommonVersion.VersionCode > oldVersionCode)
			{
				ZALRELIN.Common.Loger.WriteLine(String.Format("Current device daemon version: {0}, Found a new version: {1}", oldVersionCode, config.CommonVersion.VersionCode), ZALRELIN.Common.LogLevel.Normal);
                if (device.Connection.IsSupportADB)
                {
                    
					// isFirst marks that the single retry has been used: a failed install triggers
					// an uninstall with no options and a second install, and a second failure ends
					// the loop with result still false.
					bool isFirst = false;
                    // The existing daemon is removed before installing, and the result of this
                    // uninstall is not checked.
                    this.ExecuteTask(daemonManager.UnInstall(AppUninstallOptions.Standard, null, null));
                    while (true)
                    {
                        this.OnStepChanging("UpdateDaemon", Steps.DaemonInstalling);

                        AsyncTask installTask = daemonManager.GetInstallTask(config.CommonVersion.Path, AppInstallOptions.Default, daemonManager.OnInstallCompleted, null);
                        if (this.ExecuteTask(installTask))
                        {
                            return true;
                        }
                        else
                        {
                            if (isFirst)
                            {
                                break;
                            }
							AsyncTask uninstallTask = daemonManager.GetUnInstallTask(AppUninstallOptions.None, null, null);
							isFirst = true;
							if (!ExecuteTask(uninstallTask))
							{
								break;
							}
                        }
                    }
                }
                else
                {
                    // install daemon wifi version only work on android 4.0 or greater os. check if install source is allowed.
                    bool allow = false;
                    // Polls up to 20 times, 3 seconds apart (about one minute), while the task can
                    // continue; the step event is raised only when the connection is not already
                    // showing the install prompt.
                    for (int i = 0; i < 20 && CanContinue; i++)
                    {
                        allow = device.AppManager.IsAllowUnMarketInstall;
                        if (allow)
                        {
                            break;
                        }
                        else if (device.Connection.TipStatus != DeviceConnectionTipStatus.Prepare_InstallApp)
                        {
                            this.OnStepChanging("NeedAllowUnknownSource", Steps.NeedAllowUnknownSource);
                        }
                        Sleep(3000);
                    }
                    // Reads the setting once more after the loop, in case it was allowed during
                    // the last sleep.
                    if (allow || device.AppManager.IsAllowUnMarketInstall)
                    {
						this.OnStepChanging("UpdateDaemon", Steps.DaemonInstalling);
						AppItem itemObj = (AppItem)device.AppManager.Applications.Add(config.CommonVersion.Path);

						// If Put returns null the method falls through and returns false.
						IAsyncTask task = itemObj.Put(FileProvider.FromFile(config.CommonVersion.Path), AppInstallMedia.None, AppInstallOptions.Default, daemonManager.OnInstallCompleted, null);
						if (task != null)
						{
							result = WaitTaskDone(task);
							if (result)
							{
								int tick = Environment.TickCount;
								// if daemon is login, not return. if no sign-in. abort after 60s.
								while (!IsCancelled && Environment.TickCount - tick < 60000)
								{
									// Waits in 300 ms slices so cancellation, the confirm prompt
									// and a dropped session are rechecked between waits.
									result = itemObj.WaitCompleted(300);
									if (result)
									{
										break;
									}

									// if no done. check connect state. if no user login. accoding to mobile go logic. we need ask user confirm install dameon.
									if (device.Connection.TipStatus != DeviceConnectionTipStatus.Prepare_ConfirmInstallDaemon)
									{
										this.OnStepChanging("ConfirmInstallDaemon", Steps.ConfirmInstallDaemon);
									}

									// A lost session ends the wait as a failure instead of running
									// out the 60 seconds.
									if (!device.Session.IsConnected)
									{
										result = false;
										break;
									}
								}
							}
							return result;
						}                      
                    }
                }
			}
			return result;
		}
    }
}
