/*
 * Sends a user feedback email through a native mail library, after fetching the SMTP settings from
 * a web endpoint. SendMailToCBS stores the message data in fields and starts an asynchronous
 * download with CheckUrl. The completion handler parses the XML reply into encoded host, user,
 * password and port fields. SendMail then decodes them, logs in, sets addresses, attachment,
 * subject and body, and sends. Every outcome that reaches SendMail, and any download or XML error,
 * is reported through SendEmailComplete with a success flag.
 */
using System;
using System.Runtime.InteropServices;
using System.Net;
using System.Text;
using System.IO;
using System.Xml;

namespace Syromex.Common.SupportCenter
{
    public class FeedBackToCBS
    {
        private const string dllPath = "VanMail.dll";

        //Matching the corresponding connected database fields and CBS display friendly effect
        private static string[] databaseSourcefield = new string[]
        {
            "client:contact", "client:error", " client:tips"
        };
        private static string[] cbsShowEffect = new string[]
        {
            "Contact from product", "Error from product", "Tips from product"
        };

        /// <summary>
        /// XOR key for AutoCode; each character is applied by its ASCII byte, cycling over the
        /// key's length.
        /// </summary>
        private static string key = "XOR_KEY_PLACEHOLDER";


        //Interactive feedback state define
        public enum FeedbackState
        {
            Feedback = 0,
            ProductError = 1,
            Tips = 2
        }

        //The format of email subject
        private const string formatSubject = "T#{0}#{1}#{2}#{3}";


        /// <summary>
        /// Backing delegate for SendEmailComplete; it stays null until a subscriber is added, so
        /// every invocation checks for null first.
        /// </summary>
        private SendEmailHandler sendEmailComplete;
        private WebClient webClient;

        /// <summary>
        /// The four connection fields arrive from ParseXml still encoded and are replaced in place
        /// by their decoded values in Login.
        /// </summary>
        private string hostName = string.Empty;
        private string userName = string.Empty;
        private string password = string.Empty;

        private string userMail = string.Empty;

        private string content = string.Empty;
        private string affixPath = string.Empty;
        private string cbsMail = string.Empty;

        private int pId = 0;
        private FeedbackState feedSate = FeedbackState.Feedback;

        private string port = string.Empty;

        private string urlPath = @"http://support.mailconfig.example/interface.php?m=smtpinfo";

        #region Delegate handle

        /// <summary>  
        /// Step of feedback delegate
        /// </summary>  
        /// <param name="success">state success</param>  
        /// <returns>void</returns>  
        public delegate void SendEmailHandler(bool success);

        /// <summary>  
        /// Step of feedback delegate
        /// </summary>  
        /// <param name="success">state success</param>  
        /// <returns>void</returns>  
        public event SendEmailHandler SendEmailComplete
        {
            add { sendEmailComplete += value; }
            remove { sendEmailComplete -= value; }
        }
        #endregion


        /// <summary>
        /// One WebClient serves all requests from this instance.
        /// </summary>
        public FeedBackToCBS()
        {
            webClient = new WebClient();
        }

        /// <summary>
        /// Strings cross to native code as BSTRs; a negative return is treated as a failed login.
        /// </summary>
        [DllImport("VanMail.dll", EntryPoint = "Login")]
        private extern static int Login([MarshalAs(UnmanagedType.BStr)] string mailServer,
                [MarshalAs(UnmanagedType.BStr)] string userName,
                [MarshalAs(UnmanagedType.BStr)] string password,
                    int nPort);

        /// <summary>  
        /// Login the mail server
        /// </summary>  
        /// <args>None</args>  
        /// <returns>Login success or fail</returns>  
        private bool Login()
        {
            // Without a host from the server reply there is nothing to connect to, so the login
            // fails before any decoding.
            if (String.IsNullOrEmpty(hostName))
            {
                return false;
            }

            hostName = AutoCode(hostName, true);
            userName = AutoCode(userName, true);
            password = AutoCode(password, true);
            port = AutoCode(port, true);

            int portNumber;
            // The port is only usable as a whole number once decoded; text that doesn't parse
            // makes the login fail without calling native code.
            if (!int.TryParse(port, out portNumber))
            {
                return false;
            }

            bool bLogin = true;

            if (Login(hostName, userName, password, portNumber) < 0)
            {
                bLogin = false;
            }
            return bLogin;
        }

        [DllImport("VanMail.dll", EntryPoint = "SetAddress")]
        private extern static void SetAddress([MarshalAs(UnmanagedType.BStr)] string userMail,
        [MarshalAs(UnmanagedType.BStr)] string cbsMail);

        [DllImport("VanMail.dll", EntryPoint = "RemoveAllAffix")]
        private extern static void RemoveAllAffix();

        [DllImport("VanMail.dll", EntryPoint = "AddAffixPath")]
        private extern static bool AddAffixPath([MarshalAs(UnmanagedType.BStr)] string affixPath);

        [DllImport("VanMail.dll", EntryPoint = "SetMail")]
        private extern static void SetMail([MarshalAs(UnmanagedType.BStr)] string subject,
            [MarshalAs(UnmanagedType.BStr)] string content);

        /// <summary>
        /// Negative return means the send failed.
        /// </summary>
        [DllImport("VanMail.dll", EntryPoint = "Send")]
        private extern static int Send();



        /// <summary>  
        /// Send the mail to CBS with the subject of ProductID and Feedback type, if affixPath == null  send mail without affix
        /// </summary>  
        /// <args>User email address , CBS email address , Product ID , Content of mail , Affix path for upload , Feedback type</args>  
        /// <returns>void</returns>  
        public void SendMailToCBS(string userMail, string cbsMail, int PID, string content, FeedbackState freebackState)
        {
            // Passes an empty attachment path, which makes SendMail skip the attachment step.
            this.SendMailToCBS(userMail, cbsMail, PID, content, string.Empty, freebackState);
        }

        /// <summary>  
        /// Send the mail to CBS with the subject of ProductID and Feedback type, if affixPath == null  send mail without affix
        /// </summary>  
        /// <args>User email address , CBS email address , Product ID , Content of mail , Affix path for upload , Feedback type</args>  
        /// <returns>void</returns>  
        public void SendMailToCBS(string userMail, string cbsMail, int PID, string content, string affixPath, FeedbackState feebackState)
        {
            this.userMail = userMail;
            this.cbsMail = cbsMail;
            this.pId = PID;
            this.content = content;
            this.affixPath = affixPath;
            this.feedSate = feebackState;

            // Only starts the settings download; the mail itself is sent later from the download
            // callback, so this returns before any result is known.
            this.CheckUrl(urlPath);
        }

        /// <summary>  
        /// Send the user feedback mail
        /// </summary>  
        /// <args>None</args>  
        /// <returns>void</returns>  
        private void SendMail()
        {
            bool success = true;

            if (!this.Login())
            {
                success = false;
            }

            if (success)
            {
                // Passes the decoded user name and the CBS address to the native library.
                SetAddress(this.userName, this.cbsMail);

                if (!string.IsNullOrEmpty(affixPath))
                {
                    // Clears attachments left in the native library by an earlier send before
                    // adding the new path.
                    RemoveAllAffix();
                    AddAffixPath(affixPath);
                }

                SetMail(GeneratedMailHeaders(this.userMail, this.pId, this.feedSate), this.content);

                if (Send() < 0)
                {
                    success = false;
                }
            }

            // Reached on both success and failure, so each call that gets this far reports exactly
            // once.
            if (sendEmailComplete != null)
            {
                sendEmailComplete(success);
            }
        }

        /// <summary>  
        /// 生成邮件标题
        /// </summary>  
        /// <args>用户Email , 产品ID , 反馈类型</args>  
        /// <returns>邮件标题</returns>  
        private static string GeneratedMailHeaders(string userMail, int PID, FeedbackState freebackState)
        {
            String strSrcField = string.Empty;
            String strDescribleField = string.Empty;

            // An enum value outside the three cases leaves both fields empty, giving a subject
            // such as "T#u#12##".
            switch (freebackState)
            {
                case FeedbackState.Feedback:
                    strSrcField = databaseSourcefield[0];
                    strDescribleField = cbsShowEffect[0];
                    break;
                case FeedbackState.ProductError:
                    strSrcField = databaseSourcefield[1];
                    strDescribleField = cbsShowEffect[1];
                    break;
                case FeedbackState.Tips:
                    strSrcField = databaseSourcefield[2];
                    strDescribleField = cbsShowEffect[2];
                    break;
            }

            // For userMail "u", PID 12 and Feedback the subject is "T#u#12#client:contact#Contact
            // from product".
            return string.Format(formatSubject, userMail, PID.ToString(), strSrcField, strDescribleField);
        }

        /// <summary>  
        /// Decode and encode string with the key
        /// </summary>  
        /// <args>Src Value , Decode or encode type</args>  
        /// <returns>Encode or decode of string</returns>  
        private string AutoCode(string value, bool decode)
        {
            string result = string.Empty;
            if (decode)
            {
                // Decoding reverses a Base64 variant that uses '*' in place of '+' and drops the
                // '=' padding.
                value = value.Replace("*", "+");

                // Restores the padding: a 10-character input leaves rest 2, so 4 - 2 = 2 '=' signs
                // are appended to make 12.
                int rest = value.Length % 4;
                if (rest != 0)
                {
                    rest = 4 - rest;

                    for (int i = 0; i < rest; i++)
                    {
                        value += "=";
                    }
                }
                byte[] bTemp;

                bTemp = System.Convert.FromBase64String(value);
                // The decoded bytes become text through the system default code page.
                value = System.Text.Encoding.Default.GetString(bTemp);
            }

            int nLenStr = value.Length;
            int nLenKey = key.Length;
            int nIndex = 0;

            System.Text.ASCIIEncoding sForByte = new System.Text.ASCIIEncoding();
            // Walks the text in blocks of the key's length; inner index n selects both the text
            // character at nIndex + n and key character n.
            while (nIndex < nLenStr)
            {
                for (int n = 0; n < nLenKey; n++)
                {
                    // Stops part-way through the last block when the text is not a multiple of the
                    // key length.
                    if (nIndex + n >= nLenStr)
                    {
                        break;
                    }
                    // ASCIIEncoding turns a character outside ASCII into '?', so only ASCII text
                    // XORs back to itself.
                    byte b = sForByte.GetBytes(value.Substring(nIndex + n, 1))[0];
                    byte bKey = sForByte.GetBytes(key.Substring(n, 1))[0];

                    int nResult = b ^ bKey;
                    result += ((char)nResult).ToString();
                }
                nIndex += nLenKey;
            }
            return result;
        }

        public void CheckUrl(string url)
        {
            Uri u = new Uri(url);
            webClient.Encoding = System.Text.Encoding.GetEncoding("UTF-8");
            // The handler is attached on each call to CheckUrl, not once in the constructor.
            webClient.DownloadStringCompleted += new DownloadStringCompletedEventHandler(webClient_DownloadStringCompleted);
            webClient.DownloadStringAsync(u);
        }

        private void webClient_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // A download error reports failure; if the client is still busy the handler returns
            // without raising SendEmailComplete.
            if (e.Error != null || webClient.IsBusy)
            {
                if (e.Error != null && sendEmailComplete != null)
                    sendEmailComplete(false);
                return;
            }
            OnDone(e.Result);
        }

        private void OnDone(string result)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, loading never fetches external DTDs or entities named in the
            // reply.
            xmlDoc.XmlResolver = null;
            // Removes at most one leading character, and only if it is not '<'; for example
            // "x<root>" becomes "<root>".
            result = System.Text.RegularExpressions.Regex.Replace(result, @"^[^<]", "");
            using (StringReader sr = new StringReader(result))
            {
                try
                {
                    xmlDoc.Load(sr);
                }
                catch (XmlException)
                {
                    // An unparsable reply reports failure and stops before any mail is attempted.
                    if (sendEmailComplete != null)
                        sendEmailComplete(false);
                    return;
                }
                XmlNode xmlNode = xmlDoc.DocumentElement;
                this.ParseXml(xmlNode);
            }

            // Runs even when the reply lacked some settings; Login then fails on an empty host or
            // an unparsable port.
            this.SendMail();
        }

        /// <summary>  
        /// Parse the xml by the info config by back server
        /// </summary>  
        /// <args>XM node of back server</args>  
        /// <returns>XM node of back server</returns>  
        public void ParseXml(XmlNode xmlNode)
        {
            // Only direct children of the root are read; unknown element names are ignored, and a
            // repeated name keeps its last value.
            foreach (XmlNode xn in xmlNode.ChildNodes)
            {
                switch (xn.Name)
                {
                    case "hostname":
                        hostName = xn.InnerText;
                        break;
                    case "username":
                        userName = xn.InnerText;
                        break;
                    case "password":
                        password = xn.InnerText;
                        break;
                    case "port":
                        port = xn.InnerText;
                        break;
                }
            }
        }
    }
}
