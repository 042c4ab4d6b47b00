/*
 * Shows the trial prompt dialog, checks purchase status for feature identifiers, and resolves the
 * order-page URL to open. Both ShowTrialForm overloads share the static trialFormInstance, so a
 * call made while a prompt is open returns Cancel. Both act on the dialog result: Retry opens the
 * login or member form through WAF, and Yes resolves a URL with HasEditedCustomXML and opens it
 * with FileUtils.OpenUrl. Purchase checks combine WAF.CheckAuth with WAF.GetLicense, and feature
 * data comes from TrialLayoutLoader and CustomizeClient.
 */
using System;
using System.Windows.Forms;
using Syromex.AppFramework.Foundation;
using Syromex.AppFramework.Services;
using ZALRELIN.Configuration;
using ZALRELIN.Common;
using Syromex.CBS;
using DORLAVIO.Localization;
using SyroMex.DraveBexBackpMac;

namespace Syromex.Common.Register
{
    public class TrialHelper
    {
        /// <summary>
        /// Non-null only while ShowSheetDialog is running; any ShowTrialForm call made meanwhile
        /// gets Cancel at once.
        /// </summary>
        private static TrialTipForm trialFormInstance = null;

        public static DialogResult ShowTrialForm(IWin32Window owner, string guid, EventHandler buyHandler = null, TransferLimitedType limitedType = TransferLimitedType.None, int usedCount = 0)
        {
            //防止多个试用版提示窗口
            if (trialFormInstance != null)
            {
                return DialogResult.Cancel;
            }
            DialogResult result = DialogResult.None;

            using (TrialTipForm form = (trialFormInstance = new TrialTipForm(guid, limitedType, usedCount)))
            {
                result = form.ShowSheetDialog(owner);
                // Cleared before the result is handled, so a login or member form opened below
                // does not block a new prompt.
                trialFormInstance = null;
                if (result == DialogResult.Retry)
                {
                    // The login form opens when WAF.HasLogon is false, otherwise the member form.
                    // owner must be non-null here because its Handle is read.
                    if (!WAF.HasLogon)
                    {
                        WAF.ShowLoginForm(owner.Handle);
                    }
                    else
                    {
                        WAF.ShowMemberForm(owner.Handle);
                    }
                }
                else if (result == DialogResult.Yes)
                {
                    string url = string.Empty;
                    // The URL opens only when a custom order page is configured and the platform
                    // is not macOS; buyHandler still runs for every Yes, with a null sender.
                    if (HasEditedCustomXML(guid, ref url) && !OSUtils.IsMacOSX)
                    {
                        FileUtils.OpenUrl(url, false);
                    }

                    if (buyHandler != null)
                    {   
                        buyHandler(null, EventArgs.Empty);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Same flow as the overload above, except that the four button handlers go to the form's
        /// constructor and Yes runs no extra handler after opening the URL.
        /// </summary>
        public static DialogResult ShowTrialForm(IWin32Window owner, string guid, EventHandler buyClick, EventHandler trialClick, EventHandler registerClick, EventHandler cancelClick, TransferLimitedType limitedType = TransferLimitedType.None, int usedCount = 0)
        {
            //防止多个试用版提示窗口
            if (trialFormInstance != null)
            {
                return DialogResult.Cancel;
            }
            DialogResult result = DialogResult.None;

            using (TrialTipForm form = (trialFormInstance = new TrialTipForm(guid, buyClick, trialClick, registerClick, cancelClick, limitedType, usedCount)))
            {
                result = form.ShowSheetDialog(owner);
                trialFormInstance = null;

                if (result == DialogResult.Retry)
                {
                    if (!WAF.HasLogon)
                    {
                        WAF.ShowLoginForm(owner.Handle);
                    }
                    else
                    {
                        WAF.ShowMemberForm(owner.Handle);
                    }
                }
                else if (result == DialogResult.Yes)
                {
                    string url = string.Empty;
                    if (HasEditedCustomXML(guid, ref url) && !OSUtils.IsMacOSX)
                    {
                        FileUtils.OpenUrl(url, false);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// 检查是否有任一功能已注册
        /// </summary>
        public static bool IsPurcharsedDraveBex()
        {
            // Returns true at the first function in TrialLayoutLoader.FunctionList that has a
            // non-empty Guid and one of the four registered statuses; it returns false when none
            // qualifies or the list is empty.
            bool bPay = false;

            foreach (WafFunctionItem item in TrialLayoutLoader.FunctionList)
            {
                if (!String.IsNullOrEmpty(item.Guid))
                {
                    AuthorizationStatus status = WAF.CheckAuth(item.Guid);
                    bPay = status == AuthorizationStatus.Registered || status == AuthorizationStatus.RegisteredByEmailAndSN || status == AuthorizationStatus.RegisteredBySN || status == AuthorizationStatus.RegisteredByEmail;
                    if (bPay)
                        return bPay;
                }
            }

            return bPay;
        }

        public static string GetOrderPageById(string functionId)
        {
            string url = string.Empty;
            WafFunctionItem function = TrialLayoutLoader.GetFunctionById(functionId);
            if (function != null)
            {
                // The function's URL key goes through CustomizeClient.StringInfo, with
                // CustomizeClient.OrderPage used when that gives nothing. An unknown functionId
                // returns an empty string.
                url = CustomizeClient.StringInfo(function.URL);
                if (string.IsNullOrEmpty(url))
                {
                    url = CustomizeClient.OrderPage;
                }
            }
            return url;
        }

        /// <summary>
        /// Package identifiers compared against purchaseGuid in CheckWafAuth;
        /// iTunesRepairPackageName is also matched against urlKey in HasEditedCustomXML.
        /// </summary>
        readonly static string iOSFixSuitPackageName = "com.syromex.drfoneios.drfixios";
        readonly static string iOSDataRecoveryPackageName = "com.syromex.drfoneios.datarecovery";
        readonly static string iOSFixPackageName = "com.syromex.drfoneios.fixios";
        readonly static string iTunesRepairPackageName = "com.syromex.drfonewin.itunesrepair";

        internal static bool CheckWafAuth(string purchaseGuid, bool buySuit = false)
        {
            // A missing license overrides whatever CheckAuth returned, so a status counts only
            // when a license also exists.
            AuthorizationStatus status = new AuthorizationStatus();
            status = WAF.CheckAuth(purchaseGuid);
            if (WAF.GetLicense(purchaseGuid) == null)
            {
                status = AuthorizationStatus.None;
            }

            // Unlike IsPurcharsedDraveBex, this check does not count RegisteredByEmailAndSN.
            bool result = status == AuthorizationStatus.Registered || status == AuthorizationStatus.RegisteredBySN || status == AuthorizationStatus.RegisteredByEmail;

            //判断用户是否购买了Fix套装
            if (purchaseGuid == iOSDataRecoveryPackageName || purchaseGuid == iOSFixPackageName)
            {
                AuthorizationStatus iosfixStatus = new AuthorizationStatus();
                iosfixStatus = WAF.CheckAuth(iOSFixSuitPackageName);
                if (WAF.GetLicense(iOSFixSuitPackageName) == null)
                {
                    iosfixStatus = AuthorizationStatus.None;
                }

                bool iosfixResutl = iosfixStatus == AuthorizationStatus.Registered || iosfixStatus == AuthorizationStatus.RegisteredBySN || iosfixStatus == AuthorizationStatus.RegisteredByEmail;
                // For these two identifiers, the suite identifier is checked the same way and
                // either one being registered is enough; buySuit is ignored on this path.
                return result || iosfixResutl;
            }

            // With buySuit set, only Registered and RegisteredBySN count, so RegisteredByEmail
            // alone gives false.
            if (buySuit)
                return status == AuthorizationStatus.RegisteredBySN || status == AuthorizationStatus.Registered;
            else
                return result;
        }


        /// <summary>
        /// Identifiers compared against urlKey below to choose a fixed fallback URL; the first
        /// comparison is case-sensitive and the other two ignore case.
        /// </summary>
        private const string iosUnlockGuid = "com.syromex.drfonewin.iosunlock";
        private const string restoreSocialAPPGuid = "com.syromex.drfonewin.restoresocialapp";

        internal static bool HasEditedCustomXML(string urlKey, ref string url)
        {
            // The returned flag depends only on CustomizeClient.OrderPage being non-empty. When it
            // is empty, url is left exactly as passed in.
            bool result = (!string.IsNullOrEmpty(CustomizeClient.OrderPage));
            if (result)
            {
                if (!string.IsNullOrEmpty(urlKey))
                {
                    WafFunctionItem function = TrialLayoutLoader.GetFunctionById(urlKey);
                    if (function != null)
                    {
                        if (OSUtils.IsMacOSX)
                        {
                            // On macOS the function URL is not resolved; the id goes to
                            // DraveBexConKit.BuyClickedFuctionID, and url is left to the fallbacks
                            // below.
                            DraveBexConKit.BuyClickedFuctionID(urlKey, 0);
                        }
                        else
                        {
                            url = CustomizeClient.StringInfo(function.URL);
                        }
                    }
                }

                if (string.IsNullOrEmpty(url))
                {
                    // Reached only when no URL was found. Three identifiers map to fixed URLs, and
                    // any other key, including null, gets CustomizeClient.OrderPage.
                    if (!string.IsNullOrEmpty(urlKey) && urlKey.Equals(iosUnlockGuid))
                    {
                        url = "http://cbs.store.example/go.php?m=ck&pid=3360&num=7";
                        return result;
                    }
                    else if (!string.IsNullOrEmpty(urlKey) && urlKey.Equals(restoreSocialAPPGuid, StringComparison.InvariantCultureIgnoreCase))
                    {
                        url = "http://cbs.store.example/go.php?m=ck&pid=3360&num=8";
                        return result;
                    }
                    else if (!string.IsNullOrEmpty(urlKey) && urlKey.Equals(iTunesRepairPackageName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        url = "http://cbs.store.example/go.php?m=ck&pid=3360&num=9";
                        return result;
                    }

                    url = CustomizeClient.OrderPage;
                }
            }
            return result;
        }
    }
}
