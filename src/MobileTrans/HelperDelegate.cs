/*
 * Receives a registration check result, possibly off the main thread, and hands it to the
 * application delegate on the main thread. Message stores the result and its text in two fields,
 * then queues _SendCheckResult, which reads those fields and calls RegistVerifyDidFinish.
 */
using System;

using MonoMac.Foundation;

using Product.Helper;

namespace MobileTrans
{
    public class HelperDelegate : CBSRegCheckerDelegate
    {
        CBSRegCheckResult checkResult;
        string checkTipString;

        public HelperDelegate()
        {

        }

        public override void Message(CBSRegCheckResult result, string message)
        {
            checkResult = result;
            if (message != null)
            {
                checkTipString = string.Copy(message);
            }
            else
            {
                // A null message becomes an empty string, so the delegate always gets a non-null
                // string.
                checkTipString = string.Empty;
            }

            // Dispatches without waiting, so the fields are read when the main thread runs the
            // selector; the NSNumber argument is ignored by the handler.
            this.PerformSelector(new MonoMac.ObjCRuntime.Selector("_SendCheckResult:"), MonoMac.Foundation.NSThread.MainThread, new NSNumber(1), false);
        }

        [Export("_SendCheckResult:")]
        void _SendCheckResult(NSNumber placeholder)
        {
            Console.WriteLine("registercheck" + checkResult + checkTipString);
            AppDelegate appDeleagate = (AppDelegate)MonoMac.AppKit.NSApplication.SharedApplication.Delegate;
            appDeleagate.RegistVerifyDidFinish(checkResult, checkTipString);
        }
    }
}
