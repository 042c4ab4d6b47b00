/*
 * Entry point for app documents on a backup device: it owns the AppDocumentList and states what
 * the media layer may do with it. Loading the manager runs the list's own load task inside the
 * current task. The capability flags allow opening, putting and managing, and the extension list
 * accepts any extension.
 */
using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
    internal class AppDocumentManager : BaseMobileReadSync, IAppDocumentManager
    {

        BackupDevice device;
        AppDocumentList documents;

        public AppDocumentManager(BackupDevice device)
        {
            this.device = device;
            documents = new AppDocumentList(this);
        }

        protected override bool OnLoad(AsyncTask task, object userState)
        {
            // Runs the list's load task as a subtask, and the bool that ExecuteTask returns
            // becomes this load's result.
            return task.ExecuteTask(documents.GetLoadTask(null, null), 1);
        }



        public BackupDevice Device { get { return device; } }

        IAppDocumentList IAppDocumentManager.Apps
        {
            get { return documents; }
        }

        public AppDocumentList Apps { get { return documents; } }

        #region --扩展方法--  

        /// <summary>
        /// "*" is the only entry, so no narrower extension set is declared.
        /// </summary>
        private static string[] supportFileExtensions = new string[] { "*" };

        public string[] SupportFileExtensions { get { return supportFileExtensions; } }

        /// <summary>
        /// No encoding parameters are offered for app documents.
        /// </summary>
        public IEncodeParams EncodeParams { get { return null; } }

        public MediaCapacitability Capacitabilities
        {
            get { return MediaCapacitability.Open
                | MediaCapacitability.Put 
                | MediaCapacitability.Manage; }
        }

        #endregion --扩展方法--

    }
}
