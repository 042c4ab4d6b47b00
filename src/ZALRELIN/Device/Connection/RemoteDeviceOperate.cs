/*
 * Exchanges USB device identity with a remote HTTP service. GetDeviceFromRemote posts a node's
 * vendor and product ids and descriptor strings, then turns the JSON reply into a
 * USBDeviceBaseInfo. ReportConnectSuccessDevice queues a background report of a connected device.
 * Both paths go through PostData, which sends a form-encoded POST, returns the body only on HTTP
 * 200, and logs and returns null on any caught exception. Lookups are capped at the 3-second
 * timeout, while reports keep the request's default timeout and run on the thread pool, so the
 * caller never waits for them.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZALRELIN.Common;
using ZALRELIN.Device.Interop;

namespace ZALRELIN.Device.Connection
{
    public static class RemoteDeviceOperate
    {
        private const string ReportUrl = "http://devices.example/api/report_device";
        private const string FindDeviceUrl = "http://devices.example/api/find_device";
        /// <summary>
        /// Seconds, not milliseconds: PostData multiplies by 1000 because HttpWebRequest.Timeout
        /// takes milliseconds, giving 3000.
        /// </summary>
        private const int timeout = 3;

        public static void ReportConnectSuccessDevice(IUSBDeviceBaseInfo deviceInfo)
        {
            if (deviceInfo == null)
                return;
            IDeviceNodeInfo node = deviceInfo.DeviceNode;
            // The VID/PID check runs on the caller's thread before anything is queued, so nodes
            // with a zero or negative id never reach the worker.
            if (node.VID <= 0 || node.PID <= 0)
                return;

            // The caller returns at once and the text returned by the post is discarded; failures
            // only show up in the log.
            ThreadPool.QueueUserWorkItem(new WaitCallback(ReportWorker), deviceInfo);
        }

        public static USBDeviceBaseInfo GetDeviceFromRemote(DeviceNodeInfo nodeInfo)
        {
            // Ids become four lowercase hex digits, e.g. VID 0x12AB gives "12ab". The body starts
            // with '&', so it opens with an empty pair before vid.
            string postData = string.Format("&vid={0}&pid={1}&manufacturer={2}&product={3}",
                nodeInfo.VID.ToString("x4"),
                nodeInfo.PID.ToString("x4"),
                Common.HttpHelper.UrlEncode(nodeInfo.Manufacturer),
                Common.HttpHelper.UrlEncode(nodeInfo.Product));

            // Passing true sets the 3-second timeout and makes PostData log failures as lookup
            // errors rather than report errors.
            string respons = PostData(FindDeviceUrl, postData, true);

            if (!string.IsNullOrEmpty(respons))
            {
                JsonSerializerSettings jsSetting = new JsonSerializerSettings();
                jsSetting.DateTimeZoneHandling = DateTimeZoneHandling.Local;
                jsSetting.DateFormatHandling = DateFormatHandling.IsoDateFormat;
                // DateParseHandling.None keeps date-like strings as plain strings, so the ToString
                // calls below return the text exactly as sent.
                jsSetting.DateParseHandling = DateParseHandling.None;
                // A reply that is valid JSON but not an object, such as an array, becomes null
                // here. Malformed JSON is not caught in this method and reaches the caller as an
                // exception.
                JObject responsJson = JsonConvert.DeserializeObject(respons, jsSetting) as JObject;
                if (responsJson == null)
                    return null;

                // Only an "error" member that is itself an object counts as failure; an "error"
                // holding null or a string does not stop the parse.
                if (responsJson["error"] is JObject)
                    return null;

                JObject data = responsJson["data"] as JObject;
                if (data != null)
                {

                    // Every listed key must be present in "data". Brand is passed empty, isUnknown
                    // is false, and os_type goes through ToMobilePlatformID, so an unknown value
                    // becomes None.
                    return new USBDeviceBaseInfo(nodeInfo,
                                           data["common_name"].ToString(),
                                           data["manufacturer"].ToString(),
                                           string.Empty,
                                           data["model"].ToString(),
                                           ToMobilePlatformID(data["os_type"].ToString()),
                                           data["smallicon"].ToString(),
                                           data["largeicon"].ToString(),
                                           false);
                }
            }
            // Reached for an empty or null reply (non-200 status or a caught error) and for a
            // reply whose "data" is missing or not an object.
            return null;
        }

        private static MobilePlatformID ToMobilePlatformID(string osType)
        {
            try
            {
                // Parsing ignores case and accepts both names and numeric strings. A number that
                // matches no member still parses, which is why IsDefined follows; e.g. "android"
                // maps to Android, while an undefined "99" maps to None.
                MobilePlatformID platform = (MobilePlatformID)Enum.Parse(typeof(MobilePlatformID), osType, true);
                if(Enum.IsDefined(typeof(MobilePlatformID),platform))
                    return platform;
                return MobilePlatformID.None;
            }
            catch (Exception)
            {
                // Null, empty or unrecognised names make Enum.Parse throw; they all end up as None
                // instead of failing the lookup.
                return MobilePlatformID.None;
            }
        }

        #region Worker Method

        private static void ReportWorker(object state)
        {
            IUSBDeviceBaseInfo deviceInfo = (IUSBDeviceBaseInfo)state;
            // One report is sent per entry in OldIds. Ids from which both a VID and a PID cannot
            // be read are skipped, so a node with no old ids reports nothing.
            foreach (string id in deviceInfo.DeviceNode.OldIds)
            {
                string vid = DeviceHelper.GetVid(id).SafeToLower();
                string pid = DeviceHelper.GetPid(id).SafeToLower();
                if (!string.IsNullOrEmpty(vid) && !string.IsNullOrEmpty(pid))
                {
                    // The original descriptor strings are sent, not the display
                    // Manufacturer/Model, together with the detected model and platform.
                    DoReport(vid, pid, deviceInfo.OriginalManufacturer, deviceInfo.OriginalProduct, deviceInfo.Model, deviceInfo.OSPlatform);
                }
            }
        }

        private static string DoReport(string vid, string pid, string manufacturer, string product, string model, MobilePlatformID osplatform)
        {
            // Unlike the lookup, vid and pid arrive as text already cut from the id and
            // lowercased, so they are sent unencoded.
            string data = string.Format("&vid={0}&pid={1}&manufacturer={2}&product={3}&model={4}&os_type={5}",
                vid,
                pid,
                Common.HttpHelper.UrlEncode(manufacturer),
                Common.HttpHelper.UrlEncode(product),
                Common.HttpHelper.UrlEncode(model),
                Common.HttpHelper.UrlEncode(osplatform.ToString()));

            return PostData(ReportUrl, data, false);
        }

        /// <summary>
        /// withTimeout does double duty: it applies the 3-second limit and chooses which of the two
        /// error messages is logged.
        /// </summary>
        private static string PostData(string url, string data, bool withTimeout)
        {
            try
            {
                string respons = null;

                HttpWebRequest rest = (HttpWebRequest)HttpWebRequest.Create(url);
                rest.Method = "POST";
                rest.ContentType = "application/x-www-form-urlencoded";
                if (withTimeout)
                {
                    rest.Timeout = timeout * 1000;
                }
                // Disposing the writer closes the request stream, which must happen before
                // GetResponse sends the request.
                using (StreamWriter sw = new StreamWriter(rest.GetRequestStream(), Encoding.UTF8))
                {
                    sw.Write(data);
                    sw.Flush();
                }

                // GetResponse throws WebException for error status codes, so those land in the
                // catch. A success code other than 200 falls through and returns null.
                using (HttpWebResponse response = (HttpWebResponse)rest.GetResponse())
                {
                    HttpStatusCode code = response.StatusCode;
                    if (code == HttpStatusCode.OK)
                    {
                        using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                        {
                            respons = reader.ReadToEnd();
                        }
                    }
                }
                return respons;
            }
            catch (Exception ex)
            {
                // Only ex.Message is logged; the stack trace and inner exceptions are dropped.
                if (withTimeout)
                {
                    Loger.Error("Find Device From Remote Error: ", ex.Message);
                }
                else
                {
                    Loger.Error("Report Device To Remote Error: ", ex.Message);
                }
            }
            return null;
        }
        #endregion
    }
}
