/*
 * Writes session packets and action messages to System.Diagnostics.Trace. Sent and received
 * packets appear only at verbose log level, with an "S: " or "R: " prefix, and are cut to a length
 * limit. Error and info lines are always written in full with an "E: " or "I: " prefix.
 */
using System;
using System.Diagnostics;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Common;
using ZALRELIN.Configuration;

namespace ZALRELIN.Device.Android
{
    static class AndroidLoger
    {
        private static readonly bool fullLog = false;
        /// <summary>
        /// Packet bodies longer than this many characters are truncated, unless the limit is 0.
        /// </summary>
        private static int C_MaxLen = 1024 * 1;
        /// <summary>
        /// When the session-log setting is on, the limit becomes 0, which the length checks treat
        /// as no limit.
        /// </summary>
        static AndroidLoger()
        {
            fullLog = ZALRELIN.Configuration.BaseConfig.Instance.Logger.SessionLog;
            if (fullLog)
            {
                C_MaxLen = 0;
            }
        }

        public static void PacketLog(String value, PacketDirection dir)
        {
            // AutoFlush is turned off so the prefix, body and newline are written together, and
            // then it is restored to the caller's setting.
            bool flush = Trace.AutoFlush;
            Trace.AutoFlush = false;
            String p = String.Empty;
            switch (dir)
            {
                case PacketDirection.Send:
                    if (Loger.Contain(LogLevel.V))
                    {
                        Trace.Write("S: ");
                        if (value.Length > C_MaxLen && C_MaxLen > 0)
                        {
                            p = value.Substring(0, C_MaxLen);
                        }
                        else { p = value; }
                        Trace.Write(p);
                        Trace.Write(Environment.NewLine);
                    }
                    break;
                case PacketDirection.Recv:
                    if (Loger.Contain(LogLevel.V))
                    {
                        Trace.Write("R: ");
                        if (value.Length > C_MaxLen && C_MaxLen > 0)
                        {
                            p = value.Substring(0, C_MaxLen);
                        }
                        else { p = value; }
                        Trace.Write(p);
                        Trace.Write(Environment.NewLine);
                    }
                    break;
                case PacketDirection.Error:
                    Trace.WriteLine("E: " + value);
                    break;
                case PacketDirection.Info:
                    Trace.WriteLine("I: " + value);
                    break;
            }
            Trace.AutoFlush = flush;
        }

        public static void ActionLog(String value)
        {
            Trace.WriteLine(value);
        }       
    }
}
