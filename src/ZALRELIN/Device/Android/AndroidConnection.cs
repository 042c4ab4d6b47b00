/*
 * Turns adb-style command lines into requests to the adb server and runs them over the transport
 * inherited from ADBTransportTask, alongside separate tasks for pushing, pulling, renaming and
 * deleting device files. ADBCmdRequestTask.OnWork first calls ParseCmd, which maps the first token
 * to a request string and a CmdType, then hands off to one handler per type; most handlers
 * connect, send, read the reply and close. ParseCmd must run before any handler because it fills
 * the args and hasResponseMsg fields that the handlers read. Push, pull and install commands are
 * delegated to their own tasks through ExecuteTask. ADBFileSyncTask holds the sync protocol's
 * headers and four-byte IDs; the push and pull tasks send "sync:", require OKAY, then exchange
 * STAT, SEND or RECV, DATA and DONE records.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Helper;
using ZALRELIN.Tasks;

namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// Runs one adb-style command given as a single string such as "forward tcp:1 tcp:2", scoped to
    /// DeviceSn when that is non-empty.
    /// </summary>
    internal class ADBCmdRequestTask : ADBTransportTask, IAsyncReadLineTask
    {
        /// <summary>
        /// Chooses which handler OnWork calls; Unknown matches no case there, so an unrecognised or
        /// empty command returns false.
        /// </summary>
        private enum CmdType
        {
            Unknown = 0,
            Host = 1,
            StatusWindow = 2,
            Service = 3,
            FileSync = 4,
            AppInstall = 5,
            RetryAuth = 6,
            Reconnect = 7,
            HostStart = 8,
            HostKill = 9,
            Connect = 0xA
        }

        /// <summary>
        /// The raw command text; GetHostCmd() with no argument reuses it whole.
        /// </summary>
        private string cmd;
        /// <summary>
        /// Tokens from the last ParseCmd call; the file sync and install handlers read paths and
        /// options from here rather than from realCmd.
        /// </summary>
        private string[] args;

        public ADBCmdRequestTask(string deviceSn, string cmd, SyncCompletedHandler completed, object userState)
            : base(deviceSn, completed, userState)
        {
            this.cmd = cmd;
        }

        /// <summary>
        /// Splits on spaces, dropping empty tokens, and lower-cases only the first token for
        /// matching. Returns false only for fork-server, where the server launch happens here and
        /// its outcome is written to result; otherwise returns true, even for unknown or empty
        /// input, which leaves realCmd empty and cmdType Unknown. cmd must not be null, or Split
        /// throws NullReferenceException.
        /// </summary>
        private bool ParseCmd(string cmd, out string realCmd, out CmdType cmdType, ref bool result)
        {
            cmdType = CmdType.Unknown;
            realCmd = string.Empty;

            string[] pars = cmd.Split(new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            // Stored before the switch so that the push, pull and install handlers can re-parse
            // the same tokens later.
            args = pars;

            if (pars.Length > 0)
            {
                string name = pars[0].ToLower();

                switch (name)
                {
                    // Each case also sets hasResponseMsg, which the handlers pass to
                    // transport.ReadResponse; only the install case leaves it as it was.
                    case "version":
                        realCmd = "host:version";
                        cmdType = CmdType.Host;
                        this.hasResponseMsg = false;
                        break;
                    case "devices":
                        realCmd = "host:devices";
                        cmdType = CmdType.Host;
                        this.hasResponseMsg = true;
                        break;
                    // Example: with serial "S1" this becomes "host-serial:S1:wait-for-any"; with
                    // no serial it becomes "host:wait-for-any".
                    case "wait-for-device":
                        this.hasResponseMsg = true;
                        cmdType = CmdType.Host;
                        realCmd = GetHostCmd("wait-for-any");
                        break;
                    // HandleStatusWindow rebuilds this same get-state request on every poll, so
                    // the value set here is overwritten.
                    case "status-window":
                        this.hasResponseMsg = true;
                        cmdType = CmdType.StatusWindow;
                        realCmd = GetHostCmd("get-state");
                        break;
                    // Uses the whole raw command, so "get-state" with serial "S1" becomes
                    // "host-serial:S1:get-state".
                    case "get-state":
                        this.hasResponseMsg = true;
                        cmdType = CmdType.Host;
                        realCmd = GetHostCmd();
                        break;
                    case "retry-auth":
                        this.hasResponseMsg = false;
                        cmdType = CmdType.RetryAuth;
                        // Always uses the plain "host:" form; with an empty DeviceSn this gives
                        // "host:retry-auth:".
                        realCmd = string.Format("host:retry-auth:{0}", DeviceSn);
                        break;
                    case "reconnect":
                        this.hasResponseMsg = false;
                        cmdType = CmdType.Reconnect;
                        // Example: "reconnect device" becomes GetHostCmd("reconnect-device"); any
                        // tokens after the second are ignored.
                        if (pars.Length > 1)
                        {
                            realCmd = GetHostCmd(string.Format("reconnect-{0}", pars[1]));
                        }
                        else
                        {
                            realCmd = GetHostCmd("reconnect");
                        }
                        break;
                    case "fork-server":
                        this.hasResponseMsg = false;
                        cmdType = CmdType.Host;
                        // The server is started right here, and returning false makes OnWork skip
                        // dispatch and return this result unchanged.
                        result = ADBTransport.LaunchServer(this);
                        return false;
                    case "start-server":
                        realCmd = "host:start-server";
                        cmdType = CmdType.HostStart;
                        this.hasResponseMsg = false;
                        break;
                    case "kill-server":
                        realCmd = "host:kill";
                        cmdType = CmdType.HostKill;
                        this.hasResponseMsg = false;
                        break;
                    // GetForwardCmd prefixes reverse requests with "reverse:" and forward requests
                    // with the host or host-serial form.
                    case "forward":
                    case "reverse":
                        cmdType = CmdType.Host;
                        this.hasResponseMsg = true;
                        // Indexes pars[1][0], so at least one argument is required. The "--remove"
                        // branch also reads pars[2], "--no-rebind" reads pars[2] and pars[3], the plain branch reads
                        // pars[1] and pars[2]; fewer tokens throw IndexOutOfRangeException. An
                        // unrecognised dash option leaves realCmd empty.
                        if (pars.Length > 1 && pars[1][0] == '-')
                        {
                            switch (pars[1].ToLower())
                            {
                                case "--list":
                                    // Example: "reverse --list" becomes "reverse:list-forward".
                                    realCmd = GetForwardCmd(name, "list-forward");
                                    break;
                                case "--remove":
                                    // Example: "forward --remove tcp:1" with no serial becomes
                                    // "host:killforward:tcp:1".
                                    realCmd = string.Format("{0}:{1}", GetForwardCmd(name, "killforward"), pars[2]);
                                    break;
                                case "--remove-all":
                                    realCmd = GetForwardCmd(name, "killforward-all");
                                    break;
                                case "--no-rebind":
                                    // Example: "forward --no-rebind tcp:1 tcp:2" becomes
                                    // "host-serial:<sn>:forward:norebind:tcp:1;tcp:2".
                                    realCmd = string.Format("{0}:{1};{2}", GetForwardCmd(name, "forward:norebind"), pars[2], pars[3]);
                                    break;
                            }
                        }
                        else
                        {
                            // Example: "forward tcp:1 tcp:2" with no serial becomes
                            // "host:forward:tcp:1;tcp:2", and "reverse tcp:1 tcp:2" becomes
                            // "reverse:forward:tcp:1;tcp:2".
                            realCmd = string.Format("{0}:{1};{2}", GetForwardCmd(name, "forward"), pars[1], pars[2]);
                        }
                        break;
                    case "shell":
                        this.hasResponseMsg = true;
                        cmdType = CmdType.Service;
                        // Example: "shell ls -l /" becomes "shell:ls -l /".
                        realCmd = GetServiceCmd("shell", pars);
                        break;
                    case "reboot-bootloader":
                        // This is a separate token from "reboot", so the reboot case below never
                        // sees it.
                        realCmd = "reboot:bootloader";
                        cmdType = CmdType.Service;
                        this.hasResponseMsg = true;
                        break;
                    case "reboot-recovery":
                        realCmd = "reboot:recovery";
                        cmdType = CmdType.Service;
                        this.hasResponseMsg = true;
                        break;
                    case "reboot":
                    case "remount":
                    case "tcpip":
                    case "usb":
                    case "root":
                    case "unroot":
                    case "disable-verity":
                    case "enable-verity":
                        cmdType = CmdType.Service;
                        // Example: "tcpip 5555" becomes "tcpip:5555" and "root" becomes "root:";
                        // tokens after the second are dropped.
                        realCmd = string.Format("{0}:", name);
                        if (pars.Length > 1)
                        {
                            realCmd += pars[1];
                        }
                        this.hasResponseMsg = true;
                        break;
                    case "push":
                    case "pull":
                        cmdType = CmdType.FileSync;
                        this.hasResponseMsg = true;
                        // HandleFileSyncCmd takes its paths and flags from args; the sync session
                        // itself is opened by the push or pull task.
                        realCmd = "sync:";
                        break;
                    case "install":
                        cmdType = CmdType.AppInstall;
                        // HandleAppInstallCmd gets the package path and options from args through
                        // ADBInstallTask.ParseCmdArgs.
                        realCmd = "";
                        break;
                    case "uninstall":
                        cmdType = CmdType.Service;
                        // The command name stays in the text, so "uninstall com.example.app"
                        // becomes "shell:pm uninstall com.example.app".
                        realCmd = GetShellPMCmd(pars);
                        this.hasResponseMsg = true;
                        break;
                    case "disconnect":
                        cmdType = CmdType.Host;
                        // Not scoped to a serial: "disconnect" alone becomes "host:disconnect:",
                        // and any second token is appended.
                        realCmd = string.Format("host:{0}:", name);
                        if (pars.Length > 1)
                        {
                            realCmd += pars[1];
                        }
                        this.hasResponseMsg = true;
                        break;
                    case "connect":
                        cmdType = CmdType.Connect;
                        // Same form as disconnect, but HandleConnectCmd also checks the reply text
                        // before it reports success.
                        realCmd = string.Format("host:{0}:", name);
                        if (pars.Length > 1)
                        {
                            realCmd += pars[1];
                        }
                        this.hasResponseMsg = true;
                        break;
                    default:
                        // cmdType stays Unknown and realCmd stays empty, so OnWork returns false
                        // for this command.
                        Loger.WriteLine(string.Format("Unknown adb command {0}.", cmd), LogLevel.Error);
                        break;
                }
            }

            return true;
        }
        /// <summary>
        /// The result is false if parsing yields Unknown or the task was cancelled or completed
        /// before dispatch; otherwise it is the handler's return value.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            bool result = false;

            string realCmd;
            CmdType cmdType;
            if (ParseCmd(cmd, out realCmd, out cmdType, ref result))
            {
                // Checked after parsing, so a task cancelled during fork-server still returns the
                // launch result.
                if (!this.IsCancelled && !this.IsCompleted)
                {
                    switch (cmdType)
                    {
                        case CmdType.Host:
                            result = HandleNormalCmd(realCmd);
                            break;
                        case CmdType.StatusWindow:
                            result = HandleStatusWindow(realCmd);
                            break;
                        case CmdType.Service:
                            result = HandleServiceCmd(realCmd);
                            break;
                        case CmdType.FileSync:
                            result = HandleFileSyncCmd(realCmd);
                            break;
                        case CmdType.AppInstall:
                            result = HandleAppInstallCmd(realCmd);
                            break;
                        case CmdType.RetryAuth:
                        // Reconnect shares the retry-auth handler, so a failed reconnect also
                        // kills and restarts the server.
                        case CmdType.Reconnect:
                            result = HandleRetryAuthCmd(realCmd);
                            break;
                        case CmdType.HostStart:
                            result = HandleHostStartCmd(realCmd);
                            break;
                        case CmdType.HostKill:
                            result = HandleHostKillCmd(realCmd);
                            break;
                        case CmdType.Connect:
                            result = HandleConnectCmd(realCmd);
                            break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Sends one host request and succeeds only on an OKAY status; the response message is
        /// emitted as output lines either way.
        /// </summary>
        private bool HandleNormalCmd(string realCmd)
        {
            bool result = false;

            // The third argument is true only when realCmd does not start with "host", ignoring
            // case; "host-serial:..." counts as starting with "host", while "reverse:..." does
            // not.
            if (this.transport.Connect(this, true, (!realCmd.StartsWith("host", StringComparison.OrdinalIgnoreCase))))
            {
                if (string.Equals(realCmd, "host:start-server", StringComparison.OrdinalIgnoreCase))
                {
                    result = true;
                }
                else
                {
                    if (this.transport.SendRequest(realCmd))
                    {
                        AdbResponse response = this.transport.ReadResponse(this.hasResponseMsg, true);
                        // Runs before the status check, so the message of a failing reply still
                        // reaches the output.
                        ParseResponse(response);
                        result = response.Status == AdbResponseStatus.OKAY;
                    }
                }
                // Runs whenever Connect succeeded, whatever the send or read returned.
                this.transport.Close();
            }

            return result;
        }
        /// <summary>
        /// Success only means that a connection could be opened and closed again; no request is
        /// sent and realCmd is not read.
        /// </summary>
        private bool HandleHostStartCmd(string realCmd)
        {
            bool result = false;

            if (this.transport.Connect(this, true, false))
            {
                result = true;
                this.transport.Close();
            }
            return result;
        }
        /// <summary>
        /// realCmd is not read; the transport sends its own kill requests.
        /// </summary>
        private bool HandleHostKillCmd(string realCmd)
        {
            return this.transport.SendHostKillRequests();
        }
        /// <summary>
        /// Like HandleNormalCmd, but also accepts a "success" message, and on failure tries to
        /// recover by killing the server and starting it again.
        /// </summary>
        private bool HandleRetryAuthCmd(string realCmd)
        {
            bool result = false;

            if (this.transport.Connect(this, true, (!realCmd.StartsWith("host", StringComparison.OrdinalIgnoreCase))))
            {
                if (string.Equals(realCmd, "host:start-server", StringComparison.OrdinalIgnoreCase))
                {
                    result = true;
                }
                else
                {
                    if (this.transport.SendRequest(realCmd))
                    {
                        AdbResponse response = this.transport.ReadResponse(this.hasResponseMsg, true);
                        ParseResponse(response);
                        // Example: a reply whose status is not OKAY but whose message is "Success"
                        // still counts as success.
                        result = response.Status == AdbResponseStatus.OKAY || string.Equals(response.Message, "success", StringComparison.OrdinalIgnoreCase);
                    }
                }
                this.transport.Close();
            }
            // Start is attempted only after a successful kill; if the kill fails, the result stays
            // false.
            if (!result)
            {
                if (HandleHostKillCmd("host:kill"))
                {
                    result = this.HandleHostStartCmd("host:start-server");
                }
            }

            return result;
        }
        /// <summary>
        /// Streams the service's output through ReadAndDump, which supplies the result, so shell
        /// output appears line by line as it arrives.
        /// </summary>
        private bool HandleServiceCmd(string realCmd)
        {
            bool result = false;

            if (this.transport.Connect(this, true, (!realCmd.StartsWith("host", StringComparison.OrdinalIgnoreCase))))
            {
                if (this.transport.SendRequest(realCmd))
                {
                    result = this.transport.ReadAndDump(OnNewOutputLine);
                }
                this.transport.Close();
            }
            else
            {
                // When the connection fails, the transport's last response message, if any, is
                // still shown to the user.
                if (this.transport.Response != null && !string.IsNullOrEmpty(this.transport.Response.Message))
                {
                    OnNewOutputLine(this.transport.Response.Message);
                }
            }

            return result;
        }
        /// <summary>
        /// The two paths keep the command's order. For "pull /sdcard/a.txt out.txt", localPath
        /// holds "/sdcard/a.txt" and is passed into ADBPullFileTask's remotePath position; for
        /// push, the first token is the local source.
        /// </summary>
        private bool HandleFileSyncCmd(string realCmd)
        {
            bool result = false;

            string localPath, remotePath;
            bool ispull, showProgress, copy_attrs;
            ADBFileSyncTask.parse_push_pull_args(args, out localPath, out remotePath, out ispull, out showProgress, out copy_attrs);

            // Both paths are required, so "push a.txt" returns false without contacting the
            // device.
            if (!string.IsNullOrEmpty(localPath) && !string.IsNullOrEmpty(remotePath))
            {
                if (ispull)
                {
                    // The child task gets no completion handler or user state; ExecuteTask's
                    // return value becomes this command's result.
                    result = ExecuteTask(new ADBPullFileTask(this.DeviceSn, localPath, remotePath, copy_attrs, null, null));
                }
                else
                {
                    result = ExecuteTask(new ADBPushFileTask(this.DeviceSn, localPath, remotePath, copy_attrs, null, null));
                }
            }
            return result;
        }
        /// <summary>
        /// Installs the package named in args; if no package path is found, the result is false and
        /// no task runs.
        /// </summary>
        private bool HandleAppInstallCmd(string realCmd)
        {
            bool result = false;

            string packagePath;
            AndroidAppInstallMedia appInstallLocation;
            AndroidAppInstallOptions installOption;
            ADBInstallTask.ParseCmdArgs(this.args, out packagePath, out appInstallLocation, out installOption);

            if (!string.IsNullOrEmpty(packagePath))
            {
                result = ExecuteTask(new ADBInstallTask(this.DeviceSn, new FileProvider(packagePath), appInstallLocation, installOption, null, null));
            }
            return result;
        }
        /// <summary>
        /// Succeeds only on an OKAY status whose message starts with "connected to" or "already
        /// connected to", ignoring case; for example, OKAY with "failed to connect ..." returns
        /// false.
        /// </summary>
        private bool HandleConnectCmd(string realCmd)
        {
            bool result = false;

            if (this.transport.Connect(this, true, (!realCmd.StartsWith("host", StringComparison.OrdinalIgnoreCase))))
            {
                if (this.transport.SendRequest(realCmd))
                {
                    AdbResponse response = this.transport.ReadResponse(this.hasResponseMsg, true);
                    ParseResponse(response);
                    result = response.Status == AdbResponseStatus.OKAY && response.Message != null && (response.Message.StartsWith("connected to", StringComparison.OrdinalIgnoreCase) || response.Message.StartsWith("already connected to", StringComparison.OrdinalIgnoreCase));
                }
                this.transport.Close();
            }
            return result;
        }
        /// <summary>
        /// Polls the device state about every 250 ms and prints each change as "State:
        /// &lt;text&gt;". The loop ends on cancellation or completion, when Connect fails, or after
        /// 3 minutes with no change, because the stopwatch restarts on each change. Returns
        /// IsSuccess, which this method sets only on an OKAY status.
        /// </summary>
        private bool HandleStatusWindow(string realCmd)
        {
            bool result = true;
            string oldState = string.Empty;
            bool unauthorized = false;
            bool needKill = true;

            NeedOutput = false;
            Stopwatch sw = Stopwatch.StartNew();
            while (!this.IsCancelled && !this.IsCompleted && sw.Elapsed.TotalMinutes <= 3)
            {
                this.transport.ClearOutput();

                realCmd = GetHostCmd("get-state");
                // On the first pass the second argument is true; from then on it is false, because
                // result is cleared just below and never set back to true.
                if (!this.transport.Connect(this, result, (!realCmd.StartsWith("host", StringComparison.OrdinalIgnoreCase))))
                {
                    break;
                }

                result = false;

                if (this.transport.SendRequest(realCmd))
                {
                    AdbResponse response = this.transport.ReadResponse(this.hasResponseMsg, false);
                    switch (response.Status)
                    {
                        case AdbResponseStatus.OKAY:
                            IsSuccess = true;
                            break;
                        // The first time one of these statuses arrives, all adb processes are
                        // killed and the poll restarts at once; continue skips the 250 ms sleep.
                        // Later occurrences fall through to the state text.
                        case AdbResponseStatus.CNXN:
                        case AdbResponseStatus.SYNC:
                        case AdbResponseStatus.WRTE:
                            if (needKill)
                            {
                                needKill = false;
                                AdbHelper.KillAllAdbs(this);
                                continue;
                            }
                            break;
                    }

                    string text = response.Message;
                    bool isUnknown = string.Equals(text, "unknown", StringComparison.OrdinalIgnoreCase);
                    bool isOffline = string.Equals(text, "offline", StringComparison.OrdinalIgnoreCase);
                    // For "unknown" or "offline", the text is replaced by
                    // AdbHelper.GetDeviceStateStr for this serial.
                    if (isUnknown || isOffline)
                    {
                        text = AdbHelper.GetDeviceStateStr(this, DeviceSn);
                    }
                    // Only the first non-empty line is kept; for example, "device\n" becomes
                    // "device".
                    var lines = (text ?? string.Empty).Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    if (lines.Length > 0)
                    {
                        text = lines[0];
                    }
                    if (!string.Equals(text, oldState))
                    {
                        sw = Stopwatch.StartNew();
                        // The first "unauthorized" is held back without updating oldState, so it
                        // is printed only if the next poll still differs from oldState; a short
                        // flash of unauthorized is therefore not shown.
                        if (!unauthorized && text == "unauthorized")
                        {
                            unauthorized = true;
                        }
                        else
                        {
                            oldState = text;
                            if (string.IsNullOrEmpty(text))
                            {
                                // Only the printed text becomes "unknown"; oldState keeps the
                                // empty string, so a further empty reply prints nothing.
                                text = "unknown";
                            }
                            string state = string.Format("State: {0}", text);
                            OnNewOutputLine(state);
                        }
                    }
                }
                Sleep(250);
            }

            return IsSuccess;
        }
        /// <summary>
        /// Joins all tokens, including the command name, after "shell:pm ", separated by single
        /// spaces.
        /// </summary>
        private string GetShellPMCmd(string[] args)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("shell:pm");
            sb.Append(' ');
            for (int i = 0; i < args.Length; i++)
            {
                sb.Append(args[i]);
                if (i < args.Length - 1)
                {
                    sb.Append(' ');
                }
            }

            return sb.ToString();
        }
        /// <summary>
        /// Example: ["shell", "ls", "-l"] gives "shell:ls -l". ["shell", "ls"] gives "shell:ls "
        /// with a trailing space. A bare ["shell"] throws IndexOutOfRangeException on args[1].
        /// </summary>
        private string GetServiceCmd(string prefix, string[] args)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0}:{1}", prefix, args[1]);
            sb.Append(' ');
            for (int i = 2; i < args.Length; i++)
            {
                sb.Append(args[i]);
                if (i < args.Length - 1)
                {
                    sb.Append(' ');
                }
            }
            return sb.ToString();
        }
        private string GetHostCmd()
        {
            return GetHostCmd(this.cmd);
        }
        /// <summary>
        /// Example: with serial "S1", "devices" becomes "host-serial:S1:devices"; with an empty or
        /// null serial it becomes "host:devices".
        /// </summary>
        private string GetHostCmd(string cmd)
        {
            string serial = DeviceSn;
            if (!string.IsNullOrEmpty(serial))
            {
                return string.Format("host-serial:{0}:{1}", serial, cmd);
            }
            else
            {
                return "host:" + cmd;
            }
        }
        /// <summary>
        /// The comparison is case-sensitive, which works because ParseCmd has already lower-cased
        /// the name.
        /// </summary>
        private string GetForwardCmd(string name, string cmd)
        {
            if (string.Equals(name, "reverse", StringComparison.Ordinal))
            {
                return "reverse:" + cmd;
            }
            return GetHostCmd(cmd);
        }
        /// <summary>
        /// Set in ParseCmd for each command and passed to transport.ReadResponse by the handlers.
        /// </summary>
        private bool hasResponseMsg;
        /// <summary>
        /// Splits the message into lines and emits each one, stopping early once CanContinue turns
        /// false; an empty or null message emits nothing.
        /// </summary>
        private void ParseResponse(AdbResponse response)
        {
            if (!string.IsNullOrEmpty(response.Message))
            {
                using (StringReader reader = new StringReader(response.Message))
                {
                    string line;
                    while (this.CanContinue && ((line = reader.ReadLine()) != null))
                    {
                        OnNewOutputLine(line);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shared base for the push and pull tasks: fixed-size headers, packed four-character IDs, and
    /// STAT and QUIT helpers that write to the transport of a session already switched to "sync:".
    /// </summary>
    internal class ADBFileSyncTask : ADBTransportTask
    {
        /// <summary>
        /// Request that switches an open connection into sync mode; the push and pull tasks require
        /// an OKAY reply to it before sending any sync record.
        /// </summary>
        protected const string syncCmd = "sync:";

        /// <summary>
        /// These values are the POSIX octal constants written in hex, so S_IFDIR here is 0x4000,
        /// which is octal 040000. Tests against a raw stat mode use
        /// these values as they stand.
        /// </summary>
        [Flags]
        protected enum st_mode : uint
        {
            S_NONE = 0x0,
            S_IFMT = 0xF000,        /* type of file */
            S_IFSOCK = 0xC000,      /* named socket */
            S_IFLNK = 0xA000,       /* symbolic link */
            S_IFREG = 0x8000,       /* regular file */
            S_IFBLK = 0x6000,       /* block device */
            S_IFDIR = 0x4000,       /* directory */
            S_IFCHR = 0x2000,       /* character device */
            S_IFIFO = 0x1000,       /* fifo */
            S_ISUID = 0x0800,       /* set UID bit */
            S_ISGID = 0x0400,       /* set GID bit */
            S_ISVTX = 0x0200,       /* sticky bit */
            S_IRWXU = 0x01C0,      /* RWX mask for owner */
            S_IRUSR = 0x0100,      /* R for owner */
            S_IWUSR = 0x0080,      /* W for owner */
            S_IXUSR = 0x0040,      /* X for owner */
            S_IRWXG = 0x0038,      /* RWX mask for group */
            S_IRGRP = 0x0020,      /* R for group */
            S_IWGRP = 0x0010,      /* W for group */
            S_IXGRP = 0x0008,      /* X for group */
            S_IRWXO = 0x0007,      /* RWX mask for other */
            S_IROTH = 0x0004,      /* R for other */
            S_IWOTH = 0x0002,      /* W for other */
            S_IXOTH = 0x0001
        }

        /// <summary>
        /// Header written before a path; namelen is the UTF-8 byte count of the path, not its
        /// character count.
        /// </summary>
        protected struct syncreq
        {
            public int id;
            public int namelen;
        }

        /// <summary>
        /// Header of a DATA record, where size is the payload length, or of DONE, where push reuses
        /// size for the file timestamp.
        /// </summary>
        protected struct syncdata
        {
            public int id;
            public int size;
        }

        protected struct syncdent
        {
            public int id;
            public uint mode;
            public uint size;
            public uint time;
            public int namelen;
        }

        /// <summary>
        /// Reply to STAT. id must equal ID_STAT for success; pull reads size for progress, and push
        /// reads mode to detect a directory.
        /// </summary>
        protected struct syncstat
        {
            public int id;
            public uint mode;
            public uint size;
            public uint time;
        }

        /// <summary>
        /// Final reply to a push; for FAIL, msglen is converted with NetworkToHostOrder before it
        /// is used as the length of the text that follows.
        /// </summary>
        protected struct syncstatus
        {
            public int id;
            public int msglen;
        }

        /// <summary>
        /// Each ID packs four ASCII characters with the first in the low byte, so ID_STAT is
        /// 0x54415453 ('S' = 0x53, 'T' = 0x54, 'A' = 0x41).
        /// </summary>
        protected static readonly int ID_STAT = MKID('S', 'T', 'A', 'T');
        protected static readonly int ID_LIST = MKID('L', 'I', 'S', 'T');
        protected static readonly int ID_ULNK = MKID('U', 'L', 'N', 'K');
        protected static readonly int ID_SEND = MKID('S', 'E', 'N', 'D');
        protected static readonly int ID_RECV = MKID('R', 'E', 'C', 'V');
        protected static readonly int ID_DENT = MKID('D', 'E', 'N', 'T');
        protected static readonly int ID_DONE = MKID('D', 'O', 'N', 'E');
        protected static readonly int ID_DATA = MKID('D', 'A', 'T', 'A');
        protected static readonly int ID_OKAY = MKID('O', 'K', 'A', 'Y');
        protected static readonly int ID_FAIL = MKID('F', 'A', 'I', 'L');
        protected static readonly int ID_QUIT = MKID('Q', 'U', 'I', 'T');

        public ADBFileSyncTask(string deviceSn, SyncCompletedHandler completed, object userState)
            : base(deviceSn, completed, userState)
        {

        }

        /// <summary>
        /// Sends a STAT header and then the path, flushes, and reads one syncstat. Returns true
        /// only if the reply's id is ID_STAT; an empty path sends nothing and returns a zeroed
        /// stat.
        /// </summary>
        protected bool sync_readstat(string remotepath, out syncstat stat)
        {
            if (!string.IsNullOrEmpty(remotepath))
            {
                syncreq req;

                req = new syncreq();
                // namelen counts bytes: "/sdcard/é" is 9 characters but 10 UTF-8 bytes.
                byte[] path = Encoding.UTF8.GetBytes(remotepath);
                int len = path.Length;
                req.id = ID_STAT;
                req.namelen = len;
                transport.writex(req);
                transport.writex(path, 0, len);
                transport.Flush();
                if (transport.readx(out stat))
                {
                    return stat.id == ID_STAT;
                }
            }
            else
            {
                stat = new syncstat();
            }
            return false;
        }

        /// <summary>
        /// When stat succeeds, mode holds the stat mode and the method returns true; otherwise
        /// mode is S_NONE and the method returns false.
        /// </summary>
        protected bool sync_readmode(string remotepath, out st_mode mode)
        {
            syncstat stat;
            mode = st_mode.S_NONE;
            if (!string.IsNullOrEmpty(remotepath) && sync_readstat(remotepath, out stat))
            {
                mode = (st_mode)stat.mode;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes a QUIT header with namelen 0 and no path bytes after it.
        /// </summary>
        protected void SyncQuit()
        {
            syncreq req;

            req = new syncreq();
            req.id = ID_QUIT;
            req.namelen = 0;
            transport.writex(req);
        }

        /// <summary>
        /// args[0] must exist and selects pull when it equals "pull", ignoring case. "-p" and "-a"
        /// may appear anywhere. The first two other tokens become path1 and path2; for example,
        /// "pull -a /sdcard/x.txt out" gives path1 "/sdcard/x.txt", path2 "out" and copy_attrs
        /// true.
        /// </summary>
        internal static void parse_push_pull_args(string[] args, out string path1, out string path2, out bool ispull, out bool showProgress, out bool copy_attrs)
        {
            showProgress = false;
            copy_attrs = false;
            path1 = null;
            path2 = null;
            ispull = string.Equals(args[0], "pull", StringComparison.OrdinalIgnoreCase);
            int i = 0;
            for (int x = 1; x < args.Length; x++)
            {
                string arg = args[x];
                if (string.Equals(arg, "-p", StringComparison.OrdinalIgnoreCase))
                {
                    showProgress = true;
                }
                else if (string.Equals(arg, "-a", StringComparison.OrdinalIgnoreCase))
                {
                    copy_attrs = true;
                }
                else
                {
                    // A third or later path token is counted but dropped.
                    if (i == 0)
                    {
                        path1 = args[x];
                    }
                    else if (i == 1)
                    {
                        path2 = args[x];
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// Each char is cast to byte, which keeps only its low 8 bits, so only ASCII IDs pack as
        /// expected.
        /// </summary>
        private static int MKID(char a, char b, char c, char d)
        {
            return (byte)a | ((byte)b << 8) | ((byte)c << 16) | ((byte)d << 24);
        }

        /// <summary>
        /// Same little-endian packing as the char overload, taking bytes directly.
        /// </summary>
        private static int MKID(byte a, byte b, byte c, byte d)
        {
            return a | (b << 8) | (c << 16) | (d << 24);
        }
    }

    /// <summary>
    /// Uploads one local file or provider stream to a remote path over a sync session.
    /// </summary>
    internal class ADBPushFileTask : ADBFileSyncTask
    {
        private IFileProvider source;
        private string remotePath;
        private bool copy_attrs;

        /// <summary>
        /// Wraps the local path in a FileProvider.
        /// </summary>
        public ADBPushFileTask(string deviceSn, string locaPath, string remotePath, bool copy_attrs, SyncCompletedHandler completed, object userState)
            : base(deviceSn, completed, userState)
        {
            FileProvider prov = new FileProvider(locaPath);
            this.source = prov;
            this.remotePath = remotePath;
        }

        public ADBPushFileTask(string deviceSn, IFileProvider source, string remotePath, bool copy_attrs, SyncCompletedHandler completed, object userState)
            : base(deviceSn, completed, userState)
        {
            this.source = source;
            this.remotePath = remotePath;
            this.copy_attrs = copy_attrs;
        }

        /// <summary>
        /// Opens a connection, switches it to sync mode, and pushes only if the switch is answered
        /// with OKAY; the connection is closed whenever Connect succeeded.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            bool result = false;
            if (this.transport.Connect(this, true, true))
            {
                if (this.transport.SendRequest(ADBFileSyncTask.syncCmd))
                {
                    AdbResponse response = this.transport.ReadResponse(false, true);
                    if (response.Status == AdbResponseStatus.OKAY)
                    {
                        result = PushSync();
                    }
                }
                this.transport.Close();
            }
            return result;
        }

        /// <summary>
        /// A missing source sends QUIT and fails. If the remote mode has the directory bit, the
        /// local file name is appended to the remote path, and a source with no name throws
        /// ArgumentException. Otherwise the path is used as given.
        /// </summary>
        protected bool PushSync()
        {
            if (!source.Exists)
            {
                SyncQuit();
                return false;
            }
            // The S_IFREG initial value is always overwritten: sync_readmode sets mode to S_NONE
            // when stat fails, so the path is then used as given.
            st_mode mode = st_mode.S_IFREG;
            string rpath = remotePath;
            sync_readmode(rpath, out mode);
            if ((mode & st_mode.S_IFDIR) == st_mode.S_IFDIR)
            {
                string name = IFileProviderHelper.GetFileName(source);
                if (string.IsNullOrEmpty(name))
                {
                    throw new ArgumentException("no filename.");
                }
                rpath = System.IO.UnixPath.Combine(remotePath, name);
            }
            return SendFile(source, rpath);
        }

        /// <summary>
        /// Sends SEND with the path and mode, streams the file in DATA records of up to 64 KiB,
        /// then sends DONE with a timestamp and reads one status. The transfer rate is logged
        /// whether or not the push succeeded.
        /// </summary>
        private bool SendFile(IFileProvider source, string remotePath)
        {
            Stopwatch sw = Stopwatch.StartNew();

            syncreq req;
            req = new syncreq();
            req.id = ID_SEND;
            Byte[] pathBytes = Encoding.UTF8.GetBytes(remotePath);
            // The path is followed by ",<mode>" in decimal. The mode is computed from 0x8000 |
            // 0x1FF (octal 0100000 | 0777) and is the same for every file.
            Byte[] bitsBytes = Encoding.UTF8.GetBytes(string.Format(",{0}", 0x8000 | 0x1FF));
            // Example: the path "/sdcard/a" is 9 bytes and ",33279" is 6, so namelen is 15.
            req.namelen = pathBytes.Length + bitsBytes.Length;
            transport.writex(req);
            transport.writex(pathBytes, 0, pathBytes.Length);
            transport.writex(bitsBytes, 0, bitsBytes.Length);

            bool result;
            Byte[] buffer = new byte[64 * 1024];
            Int64 sum = 0;

            using (var fileStream = source.OpenRead(FileOptions.SequentialScan))
            {
                int count;
                // The provider's length is used unless the opened stream reports its own, in which
                // case the stream's length wins.
                long totalLen = source.Length;
                try { totalLen = fileStream.Length; }
                catch (Exception) { }

                int lastProgress = 0;

                syncdata data;
                data = new syncdata();
                data.id = ID_DATA;

                result = true;
                // Cancellation is checked before each read, so a cancelled push stops after at
                // most one more chunk.
                while (!IsCancelled && (count = fileStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    data.size = count;
                    if (transport.writex(data) && transport.writex(buffer, 0, count))
                    {
                        sum += count;
                        int progress = (int)((double)sum / totalLen * 100);
                        // Progress is reported on every chunk while lastProgress is 0, and after
                        // that only on a jump of at least 2 points: from 10, a value of 11 is
                        // skipped and 12 is reported.
                        if (lastProgress == 0 || progress > lastProgress + 1)
                        {
                            lastProgress = progress;
                            OnProgress(progress);
                        }
                    }
                    else
                    {
                        result = false;
                        break;
                    }
                }

                // A cancelled or failed write leaves result false, so DONE is never sent.
                result &= !IsCancelled;
            }

            if (result)
            {
                syncdata data;
                data = new syncdata();
                data.id = ID_DONE;
                DateTime time;
                IFileSystemInfo fi = source as IFileSystemInfo;
                if (fi != null)
                {
                    time = fi.LastWriteTime;
                }
                else
                {
                    time = DateTime.Now;
                }
                // The DONE size field carries the source's last write time converted by
                // DateTimeUtils.ToEpoch, or the current time for a source that is not an
                // IFileSystemInfo.
                data.size = (int)DateTimeUtils.ToEpoch(time);
                transport.writex(data);
                transport.Flush();
                syncstatus status;
                transport.readx(out status);
                // Only an OKAY status counts as success; for FAIL, up to 256 bytes of message are
                // read into ErrorText.
                result = status.id == ID_OKAY;
                if (status.id == ID_FAIL)
                {
                    int len = BitUtils.NetworkToHostOrder(status.msglen);
                    if (len > 256)
                        len = 256;
                    len = transport.Read(buffer, 0, len);
                    this.ErrorText = Encoding.UTF8.GetString(buffer, 0, len);
                }
            }

            sw.Stop();
            // Example: 1,048,576 bytes in 2 s logs "512 KB/s (1048576 bytes in 2s)".
            double bps = 0;
            double seconds = sw.Elapsed.TotalSeconds;
            if (seconds > 0)
            {
                bps = sum / seconds;
            }
            Loger.WriteLine(string.Format("{0:0.#} KB/s ({1} bytes in {2:0.###}s)", bps / 1024, sum, seconds), LogLevel.Normal);
            return result;
        }
    }

    /// <summary>
    /// Downloads one remote file into an IFileConsumer over a sync session.
    /// </summary>
    internal class ADBPullFileTask : ADBFileSyncTask
    {
        public ADBPullFileTask(string deviceSn, string remotePath, string localPath, bool copy_attrs, SyncCompletedHandler completed, object userState)
            : base(deviceSn, completed, userState)
        {
            this.storage = new FileConsumer(localPath);
            this.remotePath = remotePath;
            this.copy_attrs = copy_attrs;
        }

        public ADBPullFileTask(string deviceSn, string remotePath, IFileConsumer storage, bool copy_attrs, SyncCompletedHandler completed, object userState)
            : base(deviceSn, completed, userState)
        {
            this.storage = storage;
            this.remotePath = remotePath;
            this.copy_attrs = copy_attrs;
        }

        /// <summary>
        /// Same connect, "sync:" and OKAY sequence as the push task, then RecvFile; the connection
        /// is closed whenever Connect succeeded.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            bool result = false;
            if (this.transport.Connect(this, true, true))
            {
                if (this.transport.SendRequest(ADBFileSyncTask.syncCmd))
                {
                    AdbResponse response = this.transport.ReadResponse(false, true);
                    if (response.Status == AdbResponseStatus.OKAY)
                    {
                        result = RecvFile();
                    }
                }
                this.transport.Close();
            }
            return result;
        }

        /// <summary>
        /// Stats first to learn the size for progress; if stat fails, no RECV is sent. The local
        /// file is created when the first DATA arrives, or at DONE for a pull of zero bytes.
        /// </summary>
        private bool RecvFile()
        {
            bool result = false;
            long totalLen = 0;
            syncstat stat;
            if (sync_readstat(remotePath, out stat))
            {
                totalLen = stat.size;
            }
            else
            {
                return false;
            }

            // RECV is written without a flush; the first transport.readx below waits for the
            // device's reply.
            syncreq req;
            req = new syncreq();
            byte[] pathBytes = Encoding.UTF8.GetBytes(remotePath);
            int len = pathBytes.Length;
            req.id = ID_RECV;
            req.namelen = len;
            transport.writex(req);
            transport.writex(pathBytes, 0, len);

            Stopwatch sw = Stopwatch.StartNew();
            long sum = 0;
            Stream localStream = null;

            int lastProgress = 0;

            try
            {
                byte[] buffer = new byte[64 * 1024];
                syncdata data;
                // Reads one header at a time: DONE ends with success, DATA carries the next chunk,
                // and any other ID, or a failed read, ends with failure.
                while (!IsCancelled && transport.readx(out data))
                {
                    if (data.id == ID_DONE)
                    {
                        if (localStream == null)
                        {
                            localStream = storage.Create(FileOptions.SequentialScan);
                        }
                        result = true;
                        break;
                    }
                    else if (data.id == ID_DATA)
                    {
                        if (localStream == null)
                        {
                            localStream = storage.Create(FileOptions.SequentialScan);
                        }
                        len = data.size;
                        // A size below 0 or above 64 KiB stops the transfer with result still
                        // false, so the partial file is deleted.
                        if (len < 0 || len > buffer.Length)
                        {
                            break;
                        }
                        // The whole payload must arrive; a short read counts as failure.
                        int count = transport.FixSizeReceive(buffer, 0, len);
                        if (count != len)
                        {
                            break;
                        }
                        localStream.Write(buffer, 0, count);
                        sum += count;
                        // Progress is skipped when stat reported a size of 0, and otherwise
                        // follows the same 2-point throttle as push.
                        if (totalLen > 0)
                        {
                            int progress = (int)((double)sum / totalLen * 100);
                            if (lastProgress == 0 || progress > lastProgress + 1)
                            {
                                lastProgress = progress;
                                OnProgress(progress);
                            }
                        }
                    }
                    else
                    {
                        result = false;
                        break;
                    }
                }
            }
            finally
            {
                if (localStream != null)
                {
                    localStream.Dispose();
                }
                // Covers cancellation too, because result becomes true only at DONE; an error
                // during deletion is logged and not rethrown.
                if (!result)
                {
                    try
                    {
                        storage.Delete();
                    }
                    catch (Exception ex)
                    {
                        Loger.Write("Pull file failure, Delete file Error: ", ex);
                    }
                }
            }

            sw.Stop();

            // Speed is logged only for successful pulls of at least 64 KiB.
            if (result && sum >= 64 * 1024)
            {
                double speed = 0;
                double seconds = sw.Elapsed.TotalSeconds;
                if (seconds > 0)
                {
                    speed = sum / seconds;
                }
                // Example: 2 MiB in 1 s logs a speed of 2 MB/S.
                Loger.WriteLine(string.Format("Pull file {0} bytes, speed {1:###.##} MB/S!", sum, speed / (1024 * 1024)), LogLevel.Verbos);
            }

            return result;
        }

        private IFileConsumer storage;
        private string remotePath;
        private bool copy_attrs;
    }

    /// <summary>
    /// Renames a remote file inside its own directory with a shell rename command, forwarding the
    /// command's output lines.
    /// </summary>
    internal class ADBRenameFileTask : ADBTransportTask
    {
        private string oldName, newName;

        public ADBRenameFileTask(string deviceSn, string oldName, string newName, SyncCompletedHandler completed, object userState)
            : base(deviceSn, completed, userState)
        {
            this.oldName = oldName;
            this.newName = newName;
        }

        protected override bool OnWork(object workUserState)
        {
            // Only the file name of newName is used: old "/sdcard/a/x.txt" with new "/other/y.txt"
            // gives "/sdcard/a/y.txt". Both paths pass through ShellPathEscape before they go into
            // the command.
            string newPath = ShellPathEscape(System.IO.UnixPath.Combine(System.IO.UnixPath.GetDirectoryName(this.oldName), System.IO.UnixPath.GetFileName(this.newName)));
            string oldPath = ShellPathEscape(this.oldName);

            return Rename(string.Format("shell:rename {0} {1}", oldPath, newPath));
        }

        /// <summary>
        /// Connects with false as the second argument, unlike the command handlers, which pass
        /// true; the result comes from ReadAndDump.
        /// </summary>
        private bool Rename(string cmd)
        {
            bool result = false;

            if (this.transport.Connect(this, false, true))
            {
                if (this.transport.SendRequest(cmd))
                {
                    result = this.transport.ReadAndDump(OnNewOutputLine);
                }
                this.transport.Close();
            }

            return result;
        }
    }

    /// <summary>
    /// Deletes a remote path with a shell rm command and forwards its output lines.
    /// </summary>
    internal class ADBDeleteFileTask : ADBTransportTask
    {
        private string remotePath;
        private bool isdir;

        /// <summary>
        /// Chains to the main constructor with isdir false, so the path is removed with "rm -f".
        /// </summary>
        public ADBDeleteFileTask(string deviceSn, string remotePath, SyncCompletedHandler completed, object userState)
            : this(deviceSn, remotePath, false, completed, userState)
        {

        }

        public ADBDeleteFileTask(string deviceSn, string remotePath, bool isdir, SyncCompletedHandler completed, object userState)
            : base(deviceSn, completed, userState)
        {
            this.remotePath = remotePath;
            this.isdir = isdir;
        }

        protected override bool OnWork(object workUserState)
        {
            return DeleteRemoteFile(ShellPathEscape(this.remotePath));
        }

        private bool DeleteRemoteFile(string remotePath)
        {
            bool result = false;

            // Directories need "-r"; "-f" in both forms keeps rm from prompting or failing on a
            // missing path.
            if (isdir)
            {
                result = Delete(string.Format("shell:rm -rf {0}", remotePath));
            }
            else
            {
                result = Delete(string.Format("shell:rm -f {0}", remotePath));
            }

            return result;
        }

        /// <summary>
        /// Same connect, send and dump sequence as the rename task; false if Connect or SendRequest
        /// fails.
        /// </summary>
        private bool Delete(string cmd)
        {
            bool result = false;

            if (this.transport.Connect(this, false, true))
            {
                if (this.transport.SendRequest(cmd))
                {
                    result = this.transport.ReadAndDump(OnNewOutputLine);
                }
                this.transport.Close();
            }

            return result;
        }
    }
}
