using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using ZALRELIN.Common;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A task that reads lines (of a process, a stream or a socket) and reports each one through
    /// NewOutputLine. The lines read make up Output.
    /// </summary>
    public class AsyncReadLineTask : AsyncTask, IAsyncReadLineTask
    {
        private readonly StringBuilder output = new StringBuilder();

        public event AsyncTaskReadLineEventHandler NewOutputLine;

        public AsyncReadLineTask()
        {
        }

        public AsyncReadLineTask(SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
        }

        /// <summary>
        /// All lines read so far, each ended by a new line.
        /// </summary>
        public string Output
        {
            get
            {
                lock (this.output)
                {
                    return this.output.ToString();
                }
            }
        }

        /// <summary>
        /// Whether the lines read are kept in Output (true unless set otherwise); a task that
        /// reads for a long time can report its lines through NewOutputLine only.
        /// </summary>
        public bool NeedOutput { get; set; } = true;

        /// <summary>
        /// Takes one line read: keeps it in Output (when NeedOutput) and raises NewOutputLine.
        /// </summary>
        protected virtual void OnNewOutputLine(string line)
        {
            if (this.NeedOutput)
            {
                lock (this.output)
                {
                    this.output.AppendLine(line);
                }
            }
            AsyncTaskReadLineEventHandler handler = this.NewOutputLine;
            if (handler != null)
                handler(this, new AsyncTaskReadLineEventArgs(this, line));
        }
    }

    /// <summary>
    /// How long an AsyncProcessTask waits for its process.
    /// </summary>
    public enum ExecuteWait
    {
        /// <summary>Start the process and complete at once.</summary>
        None = 0,
        /// <summary>Wait for the process to end; any exit code succeeds.</summary>
        KeepWait = 1,
        /// <summary>Wait for the process to end; only exit code 0 succeeds.</summary>
        ExitCode = 2,
    }

    /// <summary>
    /// Runs a process and reads its standard output line by line. Its Result is the output; the
    /// error output becomes ErrorText. Cancel kills the process. A line handler may complete the
    /// task early (FireCompleted), and the process is then left running.
    /// </summary>
    public class AsyncProcessTask : AsyncReadLineTask
    {
        private ProcessStartInfo startInfo;
        private ExecuteWait wait;
        private Process process;
        private Process leftProcess;
        private int exitCode;
        private readonly StringBuilder errorOutput = new StringBuilder();

        public AsyncProcessTask(ProcessStartInfo startInfo)
            : this(startInfo, ExecuteWait.KeepWait, null, null)
        {
        }

        public AsyncProcessTask(ProcessStartInfo startInfo, SyncCompletedHandler completed, object userState)
            : this(startInfo, ExecuteWait.KeepWait, completed, userState)
        {
        }

        public AsyncProcessTask(ProcessStartInfo startInfo, ExecuteWait wait, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            if (startInfo == null)
                throw new ArgumentNullException("startInfo");
            this.startInfo = startInfo;
            this.wait = wait;
        }

        public ProcessStartInfo StartInfo
        {
            get { return this.startInfo; }
        }

        public int ExitCode
        {
            get { return this.exitCode; }
        }

        public override object Result
        {
            get { return base.Result ?? Output; }
            set { base.Result = value; }
        }

        protected override bool OnWork(object workUserState)
        {
            this.startInfo.UseShellExecute = false;
            if (this.wait != ExecuteWait.None)
            {
                this.startInfo.RedirectStandardOutput = true;
                this.startInfo.RedirectStandardError = true;
            }
            Process p = new Process();
            p.StartInfo = this.startInfo;
            if (this.wait != ExecuteWait.None)
            {
                p.ErrorDataReceived += OnErrorData;
            }
            try
            {
                if (!p.Start())
                    return false;
            }
            catch (Exception ex)
            {
                Loger.Error(ex);
                ErrorText = ex.Message;
                p.Dispose();
                return false;
            }
            this.process = p;
            if (this.wait == ExecuteWait.None)
                return true;
            try
            {
                p.BeginErrorReadLine();
                string line;
                while ((line = p.StandardOutput.ReadLine()) != null)
                {
                    OnNewOutputLine(line);
                    if (IsCompleted)
                        return IsSuccess;
                    if (IsCancelled)
                        break;
                }
                if (IsCancelled)
                {
                    KillProcess(p);
                    return false;
                }
                p.WaitForExit();
                this.exitCode = p.ExitCode;
                lock (this.errorOutput)
                {
                    if (this.errorOutput.Length > 0)
                        ErrorText = this.errorOutput.ToString().TrimEnd();
                }
                if (this.wait == ExecuteWait.ExitCode)
                    return this.exitCode == 0;
                return true;
            }
            finally
            {
                this.process = null;
                if (!IsCompleted || p.HasExited)
                    p.Dispose();
                else
                    this.leftProcess = p;
            }
        }

        private void OnErrorData(object sender, DataReceivedEventArgs e)
        {
            if (e.Data == null)
                return;
            lock (this.errorOutput)
            {
                this.errorOutput.AppendLine(e.Data);
            }
        }

        /// <summary>
        /// Ends the process a line handler left running when it completed the task early: killed
        /// when kill is set, released in any case.
        /// </summary>
        public void CloseProcess(bool kill)
        {
            Process p = this.leftProcess;
            this.leftProcess = null;
            if (p == null)
                return;
            if (kill)
                KillProcess(p);
            p.Dispose();
        }

        protected override void OnCancel()
        {
            Process p = this.process;
            if (p != null)
                KillProcess(p);
            base.OnCancel();
        }

        private static void KillProcess(Process p)
        {
            try
            {
                if (!p.HasExited)
                    p.Kill();
            }
            catch (Exception ex)
            {
                Loger.Error(ex);
            }
        }
    }
}
