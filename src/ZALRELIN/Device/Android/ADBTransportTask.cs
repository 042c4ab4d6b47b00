/*
 * Serves as the base for asynchronous ADB tasks that talk to the ADB server through an
 * ADBTransport, one transport per task for a single device serial. Cancel and Dispose are passed
 * down to the transport, so cancelling closes its socket as well as stopping the task. ErrorText
 * and Result merge the transport's accumulated error output with the values the base task holds. A
 * static helper quotes paths for use in device shell commands.
 */
using System;
using System.Text;
using System.Net;

using ZALRELIN.Device;

namespace ZALRELIN.Device.Android
{
    class ADBTransportTask : AsyncReadLineTask, IADBTransportTask
    {
        /// <summary>
        /// Created in the constructor and owned by this task; Dispose(true) disposes it.
        /// </summary>
        protected ADBTransport transport;

        public ADBTransportTask(string deviceSn, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            transport = new ADBTransport(deviceSn);
        }

        public ADBTransportTask(string deviceSn, IPEndPoint host, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            // The host overload targets an ADB server at a given endpoint instead of the
            // transport's default loopback port.
            transport = new ADBTransport(deviceSn, host);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                transport.Dispose();
            }

            base.Dispose(disposing);
        }

        public override void Cancel()
        {
            // The transport is closed first so that a blocking socket read returns, and only then
            // is the base task cancelled.
            transport.Cancel();
            base.Cancel();
        }

        /// <summary>
        /// Without a single quote, the value is wrapped in single quotes. With one, it is wrapped
        /// in double quotes with $, \, ` and " escaped, e.g. it's$x becomes "it's\$x". Null or empty
        /// values come back unchanged.
        /// </summary>
        public static string ShellPathEscape(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // The extra 10 characters leave room for the two surrounding quotes and a few
                // backslash escapes without regrowing the buffer.
                StringBuilder result = new StringBuilder(value.Length + 10);
                // Inside single quotes a POSIX shell takes every character literally, so no
                // escaping is needed unless the value itself holds a single quote.
                if (!value.Contains("'"))
                {
                    result.Append('\'');
                    result.Append(value);
                    result.Append('\'');
                }
                else
                {
                    result.Append('\"');
                    for (int i = 0; i < value.Length; ++i)
                    {
                        switch (value[i])
                        {
                            case '$':
                            case '\\':
                            case '`':
                            case '\"':
                                result.Append('\\');
                                result.Append(value[i]);
                                break;
                            default:
                                result.Append(value[i]);
                                break;
                        }
                    }

                    result.Append('\"');
                }

                return result.ToString();
            }

            return value;
        }

        public string DeviceSn
        {
            // Reads and writes go to the transport, so changing the serial here changes which
            // device a later transport switch targets.
            get { return transport.DeviceSn; }
            set { transport.DeviceSn = value; }
        }

        public override string ErrorText
        {
            get
            {
                string error = base.ErrorText;
                string output = this.transport.Output;

                // Both parts are joined on separate lines. When one is empty only the other is
                // returned, which can be null or empty if neither was set.
                if (!string.IsNullOrEmpty(error) && !string.IsNullOrEmpty(output))
                {
                    return error + Environment.NewLine + output;
                }
                else if(!string.IsNullOrEmpty(error))
                {
                    return error;
                }
                else
                {
                    return output;
                }
            }

            set
            {
                base.ErrorText = value;
            }
        }

        public override object Result
        {
            get
            {
                // A result the task set explicitly takes priority, and in that case the transport
                // output is not appended.
                object result = base.UserResult;
                if (result != null)
                {
                    return result;
                }

                result = base.Result;

                string output = this.transport.Output;
                if (!string.IsNullOrEmpty(output))
                {
                    // The += on an object variable concatenates as strings, so the base result
                    // becomes text with the transport's error lines appended after a line break.
                    result += Environment.NewLine + output;
                }
                return result;
            }
        }
    }
}
