/*
 * Reads Android system properties by running getprop over the ADB transport. With a property name,
 * the whole reply becomes PropValue and is also stored under that name in PropValues. Without one,
 * every printed property is parsed into PropValues. ParseResponse runs only after earlier output
 * has been cleared and the reply has been read successfully.
 */
using System.Collections.Generic;
using ZALRELIN.Device.Android;


namespace ZALRELIN.Device.Android
{
    class ADBGetShellPropTask : ADBTransportTask
    {
        string propName;
        string propValue;
        Dictionary<string, string> propValues;

        public ADBGetShellPropTask(string deviceSn, string propName, SyncCompletedHandler completed, object userState)
            : base(deviceSn, completed, userState)
        {
            this.propName = propName;
            this.propValues = new Dictionary<string, string>();
        }

        protected override bool OnWork(object workUserState)
        {
            bool result = false;
            if (transport.Connect(this, true, true))
            {
                OnStepChanged(0.1);
                string cmd = "shell:getprop";
                if (!string.IsNullOrEmpty(propName))
                {
                    // The name is escaped before it is appended, giving a request like
                    // "shell:getprop <escaped name>".
                    cmd +=  " " + ADBTransportTask.ShellPathEscape(propName);
                }
                if (transport.SendRequest(cmd))
                {
                    OnStepChanged(0.1);
                    transport.ClearOutput();
                    result = transport.ReadAndDump(OnNewOutputLine);
                    OnStepChanged(0.8);
                    if (result)
                    {
                        ParseResponse();
                    }
                }
                transport.Close();
            }
            return result;
        }

        private void ParseResponse()
        {
            if (!string.IsNullOrEmpty(propName))
            {
                propValue = Output;
                propValues.Add(propName, propValue);
            }
            else
            {
                var output = Output;
                if (!string.IsNullOrEmpty(output))
                {
                    // Lines are split on '\n' only, so each one may keep a trailing '\r', which
                    // the TrimEnd below removes.
                    var lines = output.Split(new char[]{'\n'}, System.StringSplitOptions.RemoveEmptyEntries);
                    foreach (var line in lines)
                    {
                        // A line "[ro.build.version.sdk]: [33]" splits into
                        // "[ro.build.version.sdk" and "33]", which the trims turn into name and
                        // value. A line with no separator, or with more than one, gives a part
                        // count other than 2 and is skipped.
                        var pair = line.Split(new string[] { "]: [" }, System.StringSplitOptions.None);
                        if (pair.Length == 2)
                        {
                            string name = pair[0].TrimStart(new char[] { '[' });
                            string val = pair[1].TrimEnd(new char[] { '\r', ']' });
                            // Entries with empty names or values are dropped, and for a repeated
                            // name the first value is kept.
                            if (!string.IsNullOrEmpty(name)
                                 && !string.IsNullOrEmpty(val)
                                 && !propValues.ContainsKey(name))
                            {
                                propValues.Add(name, val);
                            }
                        }
                    }
                }
            }
        }

        public string PropValue
        {
            get
            {
                return propValue;
            }
        }

        public IDictionary<string, string> PropValues
        {
            get
            {
                return propValues;
            }
        }
    }
}
