using System.Collections;
using System.Collections.Generic;
using AssemblyLoader;

namespace ZALRELIN.Device.Transfer
{
    /// <summary>
    /// Sends only office and PDF documents, and only from a fixed list of apps.
    /// </summary>
    public class AppDocumentHWTransferTask : AppDocumentTransferTask
    {
        internal static string[] includeExtensions = new string[] { "pdf", "doc", "docx", "xls", "xlsx", "ppt", "pps", "pptx", "vsd", "vsdx"};
        internal static string[] supportAppId = new string[] { "com.tencent.xin", "com.tencent.mqq", "com.microsoft.Office", "com.kingsoft.www.office", "com.kingsoft.www.office.wpsoffice", "com.microsoft.Office.Excel", "com.microsoft.Office.Powerpoint", "com.microsoft.Office.Word" };

        Dictionary<string, int> includeExtensionDict = new Dictionary<string, int>();
        Dictionary<string, int> supportAppIdDict = new Dictionary<string, int>();

        public AppDocumentHWTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, ICollection transferApps, TransferContentType transferTypes, TransferOptions options, SyncCompletedHandler completed, object userState)
            : base(sourceDevice, destDevice, transferApps, transferTypes, options, completed, userState)
        {
            base.Name = DORLAVIO.Localization.ML.GetText("INF_TranferAppDocuments", "App Documents");

            {
                IAppDocumentCapacitability cap = sourceDevice.AppDocumentManager as IAppDocumentCapacitability;
                if (cap != null)
                {
                    // Limits what the source device reports to these extensions and to attachment
                    // and image media.
                    cap.SupportFileExtensions = includeExtensions;
                    cap.SupportMediaTypes = MediaType.Attachment | MediaType.Image;
                }
            }

            // Copied into dictionaries for direct lookup; the values are never read.
            foreach (string ex in includeExtensions)
            {
                includeExtensionDict[ex] = 1;
            }

            foreach (string appId in supportAppId)
            {
                supportAppIdDict[appId] = 1;
            }
        }

        public AppDocumentHWTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, ICollection transferApps, TransferOptions options, SyncCompletedHandler completed, object userState)
            : this(sourceDevice, destDevice, transferApps, TransferContentType.AppDocuments, options, completed, userState)
        {

        }

        public AppDocumentHWTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, TransferOptions options, SyncCompletedHandler completed, object userState)
            : this(sourceDevice, destDevice, null, TransferContentType.AppDocuments, options, completed, userState)
        {

        }

        protected override bool IsNeedTransferApp(IAppDocumentItem appItem)
        {
            // App ids must match exactly, including case.
            return supportAppIdDict.ContainsKey(appItem.AppId);
        }

        protected override bool IsNeedTransferFile(IAppDocumentFile docfile)
        {
            // Files are only sent when the AppDocuments content type is selected.
            if ((this.ContentType & TransferContentType.AppDocuments) == TransferContentType.AppDocuments)
            {
                // Extensions are lowered and have no dot; a null extension becomes empty and is
                // never matched.
                string ext = System.StringUtils.SafeToLower(docfile.Extension) ?? string.Empty;
                return includeExtensionDict.ContainsKey(ext);
            }
            return false;
        }

    }

}
