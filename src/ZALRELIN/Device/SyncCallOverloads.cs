using System;
using System.Collections.Generic;
using System.IO;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The shorter calls the macOS program makes on the device contracts (another version's
    /// overloads): each hands on to the full member with the missing handlers and user state as
    /// null.
    /// </summary>
    public static class SyncCallOverloads
    {
        #region Connections

        public static IAsyncTask BeginConnect(this IDeviceConnection connection, DeviceConnectionToStatus toStatus, IntPtr wndOwner)
        {
            return connection.BeginConnect(toStatus, wndOwner, ConnectionOptions.None, null, null);
        }

        public static IAsyncTask WaitReady(this IDeviceConnection connection, WaitReadyState expectState, ConnectionOptions options, SyncCompletedHandler completed, object userState)
        {
            return connection.WaitReady(expectState, IntPtr.Zero, options, completed, userState);
        }

        #endregion

        #region Reading, preparing, committing

        public static IAsyncTask Load(this IMobileReadSync sync, SyncCompletedHandler completed)
        {
            return sync.Load(completed, null);
        }

        public static IAsyncTask CheckSave(this IMobilePrepareSaveSync prepare, PurposeOfPrepareSave purpose, SyncCompletedHandler completed)
        {
            return prepare.CheckSave(purpose, completed, null);
        }

        public static IAsyncTask PrepareSave(this IMobilePrepareSaveSync prepare, PurposeOfPrepareSave purpose)
        {
            return prepare.PrepareSave(purpose, null, null);
        }

        /// <summary>
        /// Commits in batches of the transaction's own BatchCount.
        /// </summary>
        public static IAsyncTask Commit(this IMobileTransaction transaction)
        {
            return transaction.Commit(transaction.BatchCount, null, null);
        }

        public static IAsyncTask Commit(this IMobileTransaction transaction, SyncCompletedHandler completed)
        {
            return transaction.Commit(transaction.BatchCount, completed, null);
        }

        public static IAsyncTask Commit(this IMobileTransaction transaction, SyncCompletedHandler completed, object userState)
        {
            return transaction.Commit(transaction.BatchCount, completed, userState);
        }

        #endregion

        #region Saving whole content

        public static IAsyncTask Save(this IMobileWriteSync sync, SyncCompletedHandler completed)
        {
            return sync.Save(completed, null);
        }

        #endregion

        #region Saving one item

        public static IAsyncTask Save(this IMobileItemSync item)
        {
            return item.Save(null, null);
        }

        public static IAsyncTask Save(this IMobileItemSync item, SyncItemCompletedHandler completed)
        {
            return item.Save(completed, null);
        }

        public static IAsyncTask Put(this IDeviceAppItem app, IFileProvider source, AppInstallMedia installMedia, AppInstallOptions options, SyncCompletedHandler completed)
        {
            return app.Put(source, installMedia, options, completed, null);
        }

        #endregion

        #region Capabilities, contact properties, labels, files

        /// <summary>
        /// What the app manager can do; a manager that states no capabilities has none.
        /// </summary>
        public static MediaCapacitability GetCapacitabilities(this IAppManager manager)
        {
            IMediaCapacitability capacitability = manager as IMediaCapacitability;
            return capacitability == null ? default(MediaCapacitability) : capacitability.Capacitabilities;
        }

        /// <summary>
        /// Starts an edit of a contact field; EndEdit ends it (see DataItem.BeginEdit).
        /// </summary>
        public static void BeginEdit(this IContactProperty property)
        {
            As<IMobileDataItem>(property).BeginEdit();
        }

        public static void EndEdit(this IContactProperty property)
        {
            As<IMobileDataItem>(property).EndEdit();
        }

        /// <summary>
        /// The labels of one kind (phone, e-mail, address, ...), in list order.
        /// </summary>
        public static IContactPropertyLabel[] GetLabels(this IContactPropertyLabelList labels, PropertyLabelType type)
        {
            List<IContactPropertyLabel> result = new List<IContactPropertyLabel>();
            foreach (IContactPropertyLabel label in labels)
            {
                if (label != null && label.LabelType == type)
                {
                    result.Add(label);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Whether the photo manager takes the file as it is: its extension is one of
        /// SupportFileExtensions (without dots, any case); a manager that lists none takes all.
        /// </summary>
        public static bool IsSupportFile(this IPhotoManager manager, string fileName)
        {
            string[] extensions = manager.SupportFileExtensions;
            if (extensions == null || extensions.Length == 0)
            {
                return true;
            }
            string extension = Path.GetExtension(fileName ?? string.Empty).TrimStart('.');
            foreach (string supported in extensions)
            {
                if (string.Equals((supported ?? string.Empty).TrimStart('.'), extension, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Releases what the provider holds open (a provider that holds nothing has nothing to
        /// release).
        /// </summary>
        public static void Dispose(this IFileProvider provider)
        {
            IDisposable disposable = provider as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }

        #endregion

        private static T As<T>(object content) where T : class
        {
            T result = content as T;
            if (result == null)
            {
                throw new NotSupportedException(content.GetType().Name + " does not implement " + typeof(T).Name + ".");
            }
            return result;
        }
    }
}
