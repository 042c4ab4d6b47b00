/*
 * Downloads contacts from a Live REST endpoint using an access token and turns the JSON reply into
 * ContactRecord objects. LoadContent is the entry point: it needs a token, holds a lock while
 * downloading, and chooses the download by the name of the requested type. DownloadContactsInfo
 * builds the request URL, makeApiRequest fetches the raw bytes, and ParseContactInfo maps each
 * entry of the data array onto fixed phone, email and address slots. The token can be replaced
 * through UpdateAccessToken, and the next load uses the new one.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using System.Net;
using System.Text;
using ZALRELIN.Device.WinPhone.Serialization;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace ZALRELIN.Device.WinPhone
{
    class CloudServeManager
    {
        private WinPhoneBackupDevice device;
        /// <summary>
        /// The request URL is apiUrl, then contactsServe, then the escaped token, so contactsServe
        /// has to end with the access_token parameter name and '='.
        /// </summary>
        private static string apiUrl = "https://apis.live.net/v5.0/";
        private static string contactsServe = "me/contacts?access_token=";
        private string cloudServerToken = null;
        /// <summary>
        /// Lock object that lets only one LoadContent download run at a time for each instance.
        /// </summary>
        private object SyncObj = new object();
        public CloudServeManager(WinPhoneBackupDevice device, string sztoken)
        {           
            this.device = device;
            cloudServerToken = sztoken;
        }

        private ContactRecord[] DownloadContactsInfo()
        {
            // Stays null when no bytes come back; otherwise it holds the records parsed from the
            // UTF-8 text.
            ContactRecord[] Contactsresult = null;
            // The token is escaped before it is appended to the query string.
            byte[] Bcontents = makeApiRequest(apiUrl + contactsServe + Uri.EscapeDataString(cloudServerToken));
            if (Bcontents != null)
            {
                string Szcontents = Encoding.UTF8.GetString(Bcontents);
                Contactsresult = ParseContactInfo(Szcontents);
            }
            return Contactsresult;
        }

        public T[] LoadContent<T>() where T : class
        {
            T[] result = null;
            // Without a token nothing is requested and null is returned.
            if (null != cloudServerToken)
            {
                lock (SyncObj)
                {
                    // The switch compares the simple type name, so only a T named ContactRecord
                    // triggers a download; any other type yields null.
                    string TypeName = typeof(T).Name;
                    switch (TypeName)
                    {
                        case "ContactRecord":
                            // The as cast turns the ContactRecord[] into T[], and the result is
                            // non-null only when T is that same ContactRecord type.
                            result = DownloadContactsInfo() as T[];
                            break;
                    }
                }
            }
            return result;
        }

        #region
        private byte[] makeApiRequest(string requestUrl)
        {
            WebClient client = new WebClient();
            // DownloadData blocks until the full body has arrived and throws WebException when the
            // request fails; that exception propagates out of LoadContent.
            return client.DownloadData(new Uri(requestUrl));
        }
        #endregion

        private ContactRecord[] ParseContactInfo(string result)
        {
            JObject jObject = JObject.Parse(result);
            List<ContactRecord> cloudContactList = new List<ContactRecord>();

            // Each element of the reply's data array becomes one ContactRecord, in the same order.
            JArray jArray = (JArray)jObject["data"];
            for (int a = 0; a < jArray.Count; ++a)
            {
                ContactRecord contactInfo = new ContactRecord();
                JObject jchildObj = (JObject)jArray[a];
                contactInfo.FamilyName =(string) jchildObj["last_name"];
                contactInfo.GivenName = (string)jchildObj["first_name"];
                // The names are joined with no separator: first_name Ann and last_name Lee give
                // the FullName AnnLee. A missing part joins as an empty string.
                contactInfo.FullName = contactInfo.GivenName + contactInfo.FamilyName ;
                contactInfo.Favorited = (bool)jchildObj["is_favorite"];


                //电话信息
                int i = 0;
                // There are always three phone slots, in the order personal, business, mobile,
                // each with Primary 0, whether or not the contact has that number.
                contactInfo.PhoneNumbers = new ContactRecord.NormalPropertyRecord[3];
                contactInfo.PhoneNumbers[i] = new ContactRecord.NormalPropertyRecord();
                contactInfo.PhoneNumbers[i].Name = "personal";
                // If the "phones" object is absent, all three Values stay null.
                contactInfo.PhoneNumbers[i].Value = (string)jchildObj["phones"]?["personal"];
                contactInfo.PhoneNumbers[i].Primary = 0;
                ++i;
                contactInfo.PhoneNumbers[i] = new ContactRecord.NormalPropertyRecord();
                contactInfo.PhoneNumbers[i].Name = "business";
                contactInfo.PhoneNumbers[i].Value = (string)jchildObj["phones"]?["business"];
                contactInfo.PhoneNumbers[i].Primary = 0;
                ++i;
                contactInfo.PhoneNumbers[i] = new ContactRecord.NormalPropertyRecord();
                contactInfo.PhoneNumbers[i].Name = "mobile";
                contactInfo.PhoneNumbers[i].Value = (string)jchildObj["phones"]?["mobile"];
                contactInfo.PhoneNumbers[i].Primary = 0;
                ++i;

                //电子邮件
                i = 0;
                // There are four email slots, in the order account, personal, business, other.
                // LabelName and Name both carry the key, and a missing emails object leaves every
                // Value null.
                contactInfo.Emails = new ContactRecord.NormalPropertyRecord[4];
                contactInfo.Emails[i] = new ContactRecord.NormalPropertyRecord();
                contactInfo.Emails[i].LabelName = "account";
                contactInfo.Emails[i].Name = "account";
                contactInfo.Emails[i].Value = (string)jchildObj["emails"]?["account"];
                contactInfo.Emails[i].Primary = 0;
                ++i;
                contactInfo.Emails[i] = new ContactRecord.NormalPropertyRecord();
                contactInfo.Emails[i].LabelName = "personal";
                contactInfo.Emails[i].Name = "personal";
                contactInfo.Emails[i].Value = (string)jchildObj["emails"]?["personal"];
                contactInfo.Emails[i].Primary = 0;
                ++i;
                contactInfo.Emails[i] = new ContactRecord.NormalPropertyRecord();
                contactInfo.Emails[i].LabelName = "business";
                contactInfo.Emails[i].Name = "business";
                contactInfo.Emails[i].Value = (string)jchildObj["emails"]?["business"];
                contactInfo.Emails[i].Primary = 0;
                ++i;
                contactInfo.Emails[i] = new ContactRecord.NormalPropertyRecord();
                contactInfo.Emails[i].LabelName = "other";
                contactInfo.Emails[i].Name = "other";
                contactInfo.Emails[i].Value = (string)jchildObj["emails"]?["other"];
                contactInfo.Emails[i].Primary = 0;
                ++i;

                //地址信息
                i = 0;
                // Two address slots, personal then business; a missing address object leaves its
                // slot's parts null.
                contactInfo.Addresses = new ContactRecord.AddressPropertyRecord[2];
                contactInfo.Addresses[i] = new ContactRecord.AddressPropertyRecord();
                contactInfo.Addresses[i].LabelName = "personal";
                contactInfo.Addresses[i].Name = "personal";
                // The reply's region maps to Country and its state maps to Province.
                contactInfo.Addresses[i].Country = (string)jchildObj["addresses"]?["personal"]?["region"];
                contactInfo.Addresses[i].Province = (string)jchildObj["addresses"]?["personal"]?["state"];
                contactInfo.Addresses[i].City = (string)jchildObj["addresses"]?["personal"]?["city"];
                contactInfo.Addresses[i].Street = (string)jchildObj["addresses"]?["personal"]?["street"];
                contactInfo.Addresses[i].PostalCode = (string)jchildObj["addresses"]?["personal"]?["postal_code"];
                ++i;
                contactInfo.Addresses[i] = new ContactRecord.AddressPropertyRecord();
                contactInfo.Addresses[i].LabelName = "business";
                contactInfo.Addresses[i].Name = "business";
                contactInfo.Addresses[i].Country = (string)jchildObj["addresses"]?["business"]?["region"];
                contactInfo.Addresses[i].Province = (string)jchildObj["addresses"]?["business"]?["state"];
                contactInfo.Addresses[i].City = (string)jchildObj["addresses"]?["business"]?["city"];
                contactInfo.Addresses[i].Street = (string)jchildObj["addresses"]?["business"]?["street"];
                contactInfo.Addresses[i].PostalCode = (string)jchildObj["addresses"]?["business"]?["postal_code"];
                ++i;
                cloudContactList.Add(contactInfo);
            }
            // An empty data array yields an empty array, not null.
            return cloudContactList.ToArray();
        }

        public void UpdateAccessToken(string accessToken)
        {
            // Only replaces the stored token. Later LoadContent calls use the new one, and a null
            // token stops further downloads.
            cloudServerToken = accessToken;
        }
    }
}
