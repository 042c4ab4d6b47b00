/*
 * Reads and writes two text settings in the application configuration's System section, each
 * stored as Base64 of the text's big-endian UTF-16 bytes. Both getters return an empty string when
 * the setting is null or empty. Only the device-info getter catches decoding errors. The setter
 * encodes the same way that getter decodes.
 */
using System;
using System.Text;
using ZALRELIN.Configuration;
using ZALRELIN.Configuration.MT;
using DORLAVIO.Configuration;

namespace MobileTrans
{
    public class LimitCommonUtil
    {
        private static int defRecoveryTransLimit = 5;
        private static string sRegistryPath = "\t\tSoftware\\Syromex\\MobileTrans\\";
        private static string businessLimitSub = "BusinessTimes";
        private static string personalLimitSub = "PersonalTimes";
        private static string deviceInfos = "DeviceInfos";
        public LimitCommonUtil()
		{
		}

        /// <summary>
        /// 获取在注册表中的商业邮箱
        /// </summary>
        public static String GetBusinessEmailFromRegedit()
        {
            string lBusinessEmail = string.Empty;
            // Example: the text "ab" is held as the bytes 00 61 00 62, stored as "AGEAYg==", and
            // decoding that value gives "ab" again.
            string businessEmailKey = ZALRELIN.Configuration.MT.ZalrelinConfig.AppConfig.System.BusinesslimitDeviceEmail;
            if (businessEmailKey != null && businessEmailKey != string.Empty)//不为空的话
            {                
                // With no try block here, a value that is not valid Base64 throws a
                // FormatException to the caller.
                byte[] outputb = Convert.FromBase64String(businessEmailKey);
                lBusinessEmail = Encoding.BigEndianUnicode.GetString(outputb);//防止被查到
            }

            return lBusinessEmail;
        }

        /// <summary>
        /// 获取在注册表中的设备信息
        /// </summary>
        public static String GetDeviceInfosFromRegedit()
        {
            string deviceInfosString = string.Empty;
            string deviceInfosKey = ZALRELIN.Configuration.MT.ZalrelinConfig.AppConfig.System.limitDeviceInfo;
            if (deviceInfosKey != null && deviceInfosKey != string.Empty)//不为空的话
            {
                // A malformed stored value is swallowed, and the empty string set above is
                // returned.
                try
                {
                    byte[] outputb = Convert.FromBase64String(deviceInfosKey);
                    deviceInfosString = Encoding.BigEndianUnicode.GetString(outputb);//防止被查到
                }
                catch (Exception)
                {
                    //base 64 string conver failed, may default vaule is not base64.
                }
            }
            return deviceInfosString;
        }

        /// <summary>
        /// 保存所有的设备信息
        /// </summary>
        public static void SetDeviceInfosFromRegedit(String devicesInfo)
        {
            // A null argument throws from GetBytes before anything is stored.
            ZALRELIN.Configuration.MT.ZalrelinConfig.AppConfig.System.limitDeviceInfo = Convert.ToBase64String(Encoding.BigEndianUnicode.GetBytes(devicesInfo));            
        }        


        public static Boolean CheckTransValidate()
        {
            Boolean res = false;

            return res;
        }



    }
}
