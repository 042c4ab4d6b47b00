/*
 * Creates a directory on an Android device by sending an escaped mkdir -p shell request over the
 * ADB transport and reading the reply to its end. OnWork escapes the path, CreateRemoteDirectory
 * decides whether to act, and CreateDirectory owns the connect, send, read and close sequence.
 */
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Device.Android;
using ZALRELIN.Resource;

namespace ZALRELIN.Device.Android
{
    class ADBCreateDirectoryTask : ADBTransportTask
    {
        private string remotePath;
        private bool isdir;

        /// <summary>
        /// Passes isdir as false, so a task built with this overload reports failure from OnWork
        /// without contacting the device.
        /// </summary>
        public ADBCreateDirectoryTask(string deviceSn, string remotePath, SyncCompletedHandler completed, object userState)
            : this(deviceSn, remotePath,false , completed, userState)
        {
        }

        public ADBCreateDirectoryTask(string deviceSn, string remotePath, bool isdir, SyncCompletedHandler completed, object userState)
            : base(deviceSn, completed, userState)
        {
            this.remotePath = remotePath;
            this.isdir = isdir;
        }

        protected override bool OnWork(object workUserState)
        {
            return CreateRemoteDirectory(ADBTransportTask.ShellPathEscape(remotePath));
        }

        private bool CreateRemoteDirectory(string remotePath)
        {
            bool result = false;
            if (isdir)
            {
                // The -p flag makes mkdir create missing parents and not fail when the directory
                // already exists.
                result = CreateDirectory(string.Format("shell:mkdir -p {0}", remotePath));
            }
            else
            {
                return false;
            }
            return result;
        }

        private bool CreateDirectory(string cmd)
        {
            bool result = false;
            if (transport.Connect(this, false, true))
            {
                if (transport.SendRequest(cmd))
                {
                    result = transport.ReadAndDump(OnNewOutputLine);
                }
                transport.Close();
            }
            return result;
        }
    }
}
