/*
 * Owns the command session to an Android device, the file-transfer sessions opened beside it, and
 * the ADB port forwards they need. Connecting picks a local command port, forwards it to the
 * daemon's remote port, starts the session and waits up to 20 s for it to begin. Each
 * New...FileSession property obtains a file port (the URI and plain sessions share one bind,
 * RENVATEC has its own, the app-data port is fixed), forwards it over ADB when available, and
 * records the session so CloseTransferSessions can disconnect it. A command-session disconnect
 * unbinds the shared file port, and Dispose removes the recorded ADB forwards when ADB is in use.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device.Protocols;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android;
using System.Net.Sockets;
using System.Diagnostics;
using ZALRELIN.Device;
using ZALRELIN.Configuration;

namespace ZALRELIN.Device.Android
{
    class SessionManager : IDisposable
    {
        public const int DefaultTimeout = AndroidDevice.DefaultTimeout;
        IAndroidDeviceConnection connection;

        Session session;

        /// <summary>
        /// Stays 0 until chosen in the constructor or at connect; a nonzero value makes Dispose
        /// remove its forward.
        /// </summary>
        int commandLocalPort;
        /// <summary>
        /// Passed to the file-port bind requests; the URI session always asks for non-stream mode
        /// instead.
        /// </summary>
        internal bool supportStreamMode = true;

        int commandRemotePort;

        int fileLocalPort;

        string usbDeviceSN;
        /// <summary>
        /// Remote file port the device bound for the plain and URI sessions; 0 means none is bound.
        /// </summary>
        int bindPort;

        List<FileTransferSession> transSessions;

        /// <summary>
        /// Remote RENVATEC port, with mmsfileLocalPort as its local end.
        /// </summary>
        int renvatecBindPort;

        int mmsfileLocalPort;

        int appdataBindPort;

        int appdataLocalPort;

        /// <summary>
        /// Set only when ADB is in use, so forwards are removed at most once.
        /// </summary>
        bool isDisposed;

        public SessionManager(IAndroidDeviceConnection connection)
        {
            this.connection = connection;

            // Over Wi-Fi with MGA the local port comes from the MGA config and the remote port
            // stays 0; otherwise the remote port comes from the daemon config and the local port
            // is chosen at connect time.
            if (!connection.IsSupportADB && BaseConfig.Instance.Drivers.WiFiUseMGA)
            {
                commandLocalPort = DaemonConfig.MGA.ListenPort;
            }
            else
            {
                commandRemotePort = DaemonConfig.Current.ListenPort;
            }
            session = new Session();
            session.PacketLog += AndroidLoger.PacketLog;
            session.BeginSession += new EventHandler(session_BeginSession);
            session.EndSession += new EventHandler(session_EndSession);
            session.DisConnected += new EventHandler(Session_DisConnected);
            session.ReplacePort += new ReplacePortHandler(session_ReplacePort);
            transSessions = new List<FileTransferSession>();
        }

        ~SessionManager()
        {
            // With false, the session and transfer sessions are not touched, but ADB forwards are
            // still removed.
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                CloseTransferSessions();
                session.Dispose();
            }
            if (!isDisposed && connection.IsSupportADB)
            {
                isDisposed = true;
                try
                {
                    if (commandLocalPort != 0)
                    {
                        AdbHelper.UnForward(null, commandLocalPort, usbDeviceSN);
                    }
                    if (fileLocalPort != 0)
                    {
                        AdbHelper.UnForward(null, fileLocalPort, usbDeviceSN);
                    }
                    // The RENVATEC forward is removed only when an RENVATEC bind was recorded.
                    if (renvatecBindPort != 0)
                    {
                        AdbHelper.UnForward(null, mmsfileLocalPort, usbDeviceSN);
                    }
                    if (appdataLocalPort != 0)
                    {
                        AdbHelper.UnForward(null, appdataLocalPort, usbDeviceSN);
                    }
                }
                catch (ObjectDisposedException) { }
                catch (System.IO.IOException) 
                { }
                catch (System.Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("UnForward error: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns true without doing anything when a connected session already exists. Forward may
        /// change commandLocalPort through ref, and the session is initialised with the resulting
        /// port. Any failure, including a session that does not start within 20 s, disconnects
        /// before returning false.
        /// </summary>
        bool ConnectCommandChannel(IAsyncTaskExecution parentTask, string address, DeviceConnectionMode mode, string deviceSN)
        {
            bool ret = true;
            if (!Session.InSession || !session.IsConnected)
            {
                usbDeviceSN = deviceSN;
                if (commandLocalPort == 0)
                {
                    if (!connection.IsSupportADB && BaseConfig.Instance.Drivers.WiFiUseMGA)
                    {
                        commandLocalPort = DaemonConfig.MGA.ListenPort;
                    }
                    else
                    {
                        commandLocalPort = AndroidConfiger.StartupPort;
                    }
                }

                bool isSuccess = connection.Forward(parentTask, ref commandLocalPort, commandRemotePort);
                ret = isSuccess;
                if (isSuccess)
                {
                    Session.DeviceSN = deviceSN;
                    Session.Init(address, commandLocalPort);
                    Session.StartSession(mode, 0);
                    ret = session.WaitSessionStart(1000 * 20);
                }
            }
            if (!ret)
            {
                Session.DisConnect();
            }
            return ret;
        }

        public void CancelConnect()
        {
            session.CancelConnect();
        }

        public bool ConnectWifiCommandChannel(IAsyncTaskExecution parentTask, string address)
        {
            return ConnectCommandChannel(parentTask, address, DeviceConnectionMode.WiFi, null);
        }

        public bool ConnectUsbCommandChannel(IAsyncTaskExecution parentTask, string deviceSN)
        {
            // USB goes to the loopback address because the PC-side local port is forwarded to the
            // device.
            return ConnectCommandChannel(parentTask, "127.0.0.1", DeviceConnectionMode.USB, deviceSN);
        }

        public void CloseCommandSession()
        {
            CloseTransferSessions();
            // A live session is killed; one that never started is only disconnected.
            if (session.InSession)
            {
                session.KillSession();
            }
            else
            {
                session.DisConnect();
            }
        }

        public void CloseTransferSessions()
        {
            // Iterates a snapshot, so changes to transSessions during DisConnect do not break the
            // loop.
            foreach (FileTransferSession item in transSessions.ToArray())
            {
                item.DisConnect();
            }
            transSessions.Clear();
        }

        public void RemoveTransferSession(FileTransferSession ses)
        {
            transSessions.Remove(ses);
        }

        public Session Session
        {
            get
            {
                return session;
            }
        }

        public int CommandPort
        {
            get
            {
                return commandLocalPort;
            }
        }

        public FileTransferSession NewRENVATECFileSession
        {
            get
            {
                FileTransferSession sess = new FileTransferSession();
                sess.PacketLog += AndroidLoger.PacketLog;
                sess.ReplacePort += new ReplacePortHandler(session_ReplacePort);

                // Channels sit beside the command port, with the file channel at +1 and RENVATEC at +2;
                // a local command port of 5000 gives 5001 and 5002 before any forward changes
                // them.
                int newRemotePort = commandRemotePort + 2;
                int NewFileLocalPort = commandLocalPort + 2;
                RENVATECBindFilePort(session, NewFileLocalPort, newRemotePort);
                // Init uses the stored ports rather than the requested ones because the bind reply
                // or forward may replace them; after a bind timeout they keep whatever values they
                // had before.
                sess.Init(session, mmsfileLocalPort, renvatecBindPort);
                transSessions.Add(sess);
                return sess;
            }
        }

        public FileTransferSession NewUriFileSession
        {
            get
            {
                FileTransferSession sess = new FileTransferSession();
                sess.PacketLog += AndroidLoger.PacketLog;
                sess.ReplacePort += new ReplacePortHandler(session_ReplacePort);

                int newRemotePort = commandRemotePort + 1;
                int NewFileLocalPort = commandLocalPort + 1;
                // Same ports as NewFileSession but with stream mode off; since BindFilePort
                // rebinds only when the remote port differs, a second call reuses the earlier bind
                // in whichever mode it was made.
                BindFilePort(session, NewFileLocalPort, newRemotePort, true);
                sess.Init(session, fileLocalPort, bindPort);
                transSessions.Add(sess);
                return sess;
            }
        }

        public FileTransferSession NewAppDataFileSession
        {
            get
            {
                FileTransferSession sess = new FileTransferSession();
                sess.PacketLog += AndroidLoger.PacketLog;
                sess.ReplacePort += new ReplacePortHandler(session_ReplacePort);

                // Fixed on both ends rather than derived from the command port.
                int newRemotePort = 7869;
                int NewFileLocalPort = 7869;  
                AppDataBindFilePort(session, NewFileLocalPort, newRemotePort);
                sess.Init(session, appdataLocalPort, appdataBindPort);
                transSessions.Add(sess);
                return sess;
            }
        }

        public FileTransferSession NewFileSession
        {
            get
            {
                FileTransferSession sess = new FileTransferSession();
                sess.PacketLog += AndroidLoger.PacketLog;
                sess.ReplacePort += new ReplacePortHandler(session_ReplacePort);

                int newRemotePort = commandRemotePort + 1;
                int NewFileLocalPort = commandLocalPort + 1;
                BindFilePort(session, NewFileLocalPort, newRemotePort);
                sess.Init(session, fileLocalPort, bindPort);
                transSessions.Add(sess);
                return sess;
            }
        }

        /// <summary>
        /// Sends no request to the device: it records the port and forwards it when ADB is present.
        /// Repeated calls with the same port do nothing, and the result is true whenever a nonzero
        /// port is recorded.
        /// </summary>
        bool AppDataBindFilePort(Session ownerSession, int newFileLocalPort, int newRemotePort)
        {
            if (appdataBindPort != newRemotePort)
            {
                appdataBindPort = newRemotePort;
                if (connection.IsSupportADB)
                {
                    AdbHelper.Forward(null, ref newFileLocalPort, appdataBindPort, usbDeviceSN);
                }
                appdataLocalPort = newFileLocalPort;
            }
            return appdataBindPort != 0;
        }

        /// <summary>
        /// renvatecBindPort is cleared before the request so a port set by OnBindRENVATECFilePort can be told
        /// apart from none, and a reply without a port falls back to the requested one. After a 30
        /// s timeout nothing is forwarded, and the method returns false unless a reply set a port.
        /// </summary>
        bool RENVATECBindFilePort(Session ownerSession, int newFileLocalPort, int newRemotePort)
        {
            if (renvatecBindPort != newRemotePort)
            {
                renvatecBindPort = 0;
                IIQAsyncResult task = FileOperator.RENVATECBindFilePort(ownerSession, newRemotePort,
                    supportStreamMode, OnBindRENVATECFilePort);
                if (task.WaitDone(1000 * 30))
                {
                    if (renvatecBindPort == 0)
                    {
                        renvatecBindPort = newRemotePort;
                    }
                    if (connection.IsSupportADB)
                    {
                        // Forward may substitute another local port through ref, and that value is
                        // what mmsfileLocalPort keeps.
                        AdbHelper.Forward(null, ref newFileLocalPort, renvatecBindPort, usbDeviceSN);
                    }
                    mmsfileLocalPort = newFileLocalPort;
                }
            }
            return renvatecBindPort != 0;
        }

        /// <summary>
        /// Binding a different remote port first unbinds the old one. If the device answers within
        /// 30 s, a nonzero port in the reply wins over the requested one. Without ADB the local
        /// port equals the bound remote port, so a reply of 5001 gives fileLocalPort 5001. On
        /// timeout bindPort stays 0 and false is returned.
        /// </summary>
        bool BindFilePort(Session ownerSession, int newFileLocalPort, int newRemotePort,  bool isUriMode = false)
        {
            if (bindPort != newRemotePort)
            {
                if (bindPort != 0)
                {
                    UnBindFilePort(ownerSession);
                }
                bindPort = 0;
                IIQAsyncResult task = FileOperator.BindFilePort(ownerSession, newRemotePort,
                    !isUriMode && supportStreamMode, OnBindFilePort);
                if (task.WaitDone(1000 * 30))
                {
                    if (bindPort == 0)
                    {
                        bindPort = newRemotePort;
                    }

                    if (connection.IsSupportADB)
                    {
                        AdbHelper.Forward(null, ref newFileLocalPort, bindPort, usbDeviceSN);
                        fileLocalPort = newFileLocalPort;
                    }
                    else
                    {
                        fileLocalPort = bindPort;
                    }
                }
            }
            return bindPort != 0;
        }

        void OnBindFilePort(Object sender, ZALRELIN.Device.Android.Protocols.Packets.IQResponseEventArgs e)
        {
            if (e.State == ZALRELIN.Device.Android.Protocols.Packets.IQResponseType.response)
            {
                ZALRELIN.Device.Android.Protocols.Packets.BindPortResponse response =
                    e.GetResponse<ZALRELIN.Device.Android.Protocols.Packets.BindPortResponse>();

                int port = response.port;
                // A reply port of 0 leaves bindPort at 0, so BindFilePort falls back to the
                // requested port.
                if (port != 0)
                {
                    bindPort = port;
                }
            }
        }

        void OnBindRENVATECFilePort(Object sender, ZALRELIN.Device.Android.Protocols.Packets.IQResponseEventArgs e)
        {
            if (e.State == ZALRELIN.Device.Android.Protocols.Packets.IQResponseType.response)
            {
                ZALRELIN.Device.Android.Protocols.Packets.BindPortResponse response =
                    e.GetResponse<ZALRELIN.Device.Android.Protocols.Packets.BindPortResponse>();

                int port = response.port;
                if (port != 0)
                {
                    renvatecBindPort = port;
                }
            }
        }

        /// <summary>
        /// Sends the unbind only while bound and connected, waits up to 20 s before cancelling, and
        /// removes the ADB forward whatever the reply. bindPort is reset to 0 on every path, so the
        /// next bind always sends a fresh request.
        /// </summary>
        bool UnBindFilePort(Session ownerSession)
        {
            bool ret = false;
            if (bindPort != 0 && ownerSession.IsConnected)
            {
                IAsyncTask task = FileOperator.UnBindFilePort(ownerSession, bindPort, supportStreamMode, null);
                if (!task.WaitDone(1000 * 20))
                {
                    task.Cancel();
                }

                if (connection.IsSupportADB)
                {
                    AdbHelper.UnForward(null, fileLocalPort, usbDeviceSN);
                }
                bindPort = 0;
                ret = true;
            }
            bindPort = 0;
            return ret;
        }

        void session_ReplacePort(object sender, int newPort)
        {
            if (connection.IsSupportADB)
            {
                // Forwards the port the session switched to, so the new connection is reachable
                // over ADB.
                AdbHelper.Forward(null, newPort, usbDeviceSN);
            }
        }

        void session_BeginSession(object sender, EventArgs e)
        {
            AndroidLoger.ActionLog("command channel connected!");
        }

        void session_EndSession(object sender, EventArgs e)
        {
            AndroidLoger.ActionLog("command channel disconnected!");
        }

        void Session_DisConnected(object sender, EventArgs e)
        {
            // When the session already reports not connected, no unbind is sent and only bindPort
            // is reset.
            UnBindFilePort(session);
        }

        public DeviceConnectionMode DeviceConnectMode
        {
            get
            {
                return connection.Mode;
            }
        }
    }
}
