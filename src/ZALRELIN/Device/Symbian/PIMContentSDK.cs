/*
 * Wraps a native content-access session to a connected Symbian device for one data target, and
 * reads, writes and deletes its PIM items and folders. PIMContentSDK.Init opens the session from
 * the device serial and the target, registers a change callback, loads the root folder tree and
 * begins an outer operation; Cleanup undoes these steps. Reading runs TraverseFolder, then
 * TraverseSubFolder down the folder tree (recording PIMFolder entries and splitting a progress
 * weight), then TraverseFolderItems, which passes each item id to the overridable OnTraverseItem.
 * ContactSDK and MessageSDK override that hook to decode contacts or messages, and build the
 * native structures for writes. Writes and deletes nest inside a shared operation counter, so only
 * an EndOperation that brings the count to zero commits and closes the native operation.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Reflection;
using ZALRELIN.ThirdParty.Nokia;
using ZALRELIN.Device;
using ZALRELIN.Device.Symbian;

namespace ZALRELIN.Device.Symbian
{
    // PIM Content base class
    class PIMContentSDK : IDisposable
    {
        /// <summary>
        /// Progress handler set through ProgressChanged; TraverseFolderItems and OnProgress call it
        /// only when it is not null.
        /// </summary>
        ItemProgressChanged itemChanged;
        /// <summary>
        /// Handler for device-side item changes, set through ItemNotify; OnItemNotify calls it for
        /// the added, deleted, updated, moved and replaced reasons.
        /// </summary>
        CAItemNotify itemNotify;

        /// <summary>
        /// A targetType of 0 defers opening the session, which is how MessageSDK constructs before
        /// calling Init itself. Init would also return at once for 0, because the targetType field
        /// starts at 0.
        /// </summary>
        public PIMContentSDK(string deviceSn, int targetType)
        {
            this.deviceSn = deviceSn;
            this.folders = new List<PIMFolder>();
            // The delegate is kept in a field so it stays reachable for as long as native code may
            // hold it as a callback.
            pfNotify = new CANotifyCallback(CANotifyCallBack);
            if (targetType != 0) 
                Init(targetType);
        }

        #region Dispose
        //析构函数
        ~PIMContentSDK() { Dispose(false); }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Runs Cleanup whether it is reached from Dispose or from the finalizer; disposing is not
        /// consulted.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            Cleanup();
        }
        /// <summary>
        /// Acts only while a session is open. The steps run in reverse of Init: end the outer
        /// operation, unregister the callback, free the folder tree, then close the session.
        /// Setting caHandle to zero last makes a second call do nothing.
        /// </summary>
        private void Cleanup()
        {
            if (caHandle != IntPtr.Zero)
            {
                // EndOperation() commits, but only if this call brings the operation count to
                // zero; with nested operations still open it only decrements the count.
                EndOperation();
                UnRegisterNotify(caHandle);
                // Releases the native memory behind rootFolder's subfolder tree that
                // InitRootFolder filled in.
                int hr = DAContentAccess.CAFreeFolderInfoStructure(ref rootFolder);
                CloseCA(caHandle);
                pfNotify = null;
                caHandle = IntPtr.Zero;
            }
        }

        #endregion

        protected string deviceSn;
        /// <summary>
        /// IntPtr.Zero means no session; AddFolder, DeleteFolder, DeleteItem and BeginOperation
        /// check it before calling native code.
        /// </summary>
        protected IntPtr caHandle = IntPtr.Zero;
        /// <summary>
        /// 0 means no target has been opened yet; Init compares the requested target against this
        /// value to skip reopening.
        /// </summary>
        protected int targetType;
        /// <summary>
        /// TraverseSubFolder appends one entry for each subfolder it visits.
        /// </summary>
        List<PIMFolder> folders;
        /// <summary>
        /// Native folder tree for the target; pSubFolders points to an array of iSubFolderCount
        /// child structures, each holding its own children in the same layout.
        /// </summary>
        CA_FOLDER_INFO2 rootFolder;
        CANotifyCallback pfNotify;

        #region Init CA
        /// <summary>
        /// Asking for the target that is already open returns without any native call. Any other
        /// target first closes the current session through Cleanup, so switching from SMS to
        /// RENVATEC drops the SMS session before the new one opens. The order matters: the
        /// callback, the folder fetch and BeginOperation all need the caHandle returned by OpenCA.
        /// </summary>
        protected void Init(int targetType)
        {
            if (targetType == this.targetType)
                return;

            Cleanup();

            this.targetType = targetType;
            caHandle = OpenCA(deviceSn, targetType);
            // Recreated because Cleanup sets pfNotify to null when it unregisters.
            pfNotify = new CANotifyCallback(CANotifyCallBack);
            RegisterNotify(caHandle);
            InitRootFolder();
            // Writes straight into the operationHandle field and leaves operationCount at 1 when
            // it succeeds. Later Begin/End pairs in writes and deletes therefore nest inside it
            // and do not reach CACommitOperations until this outer level is ended by
            // CommitTransaction, RollbackTrasaction or Cleanup.
            BeginOperation(out operationHandle);
        }

        private IntPtr OpenCA(String deviceSn, Int32 targetType)
        {
            IntPtr caHandle;

            int ca_mode = 1;
            int hr = DAContentAccess.DAOpenCA(deviceSn, ref ca_mode, targetType, out caHandle);
            return caHandle;
        }
        private void CloseCA(IntPtr caHandle)
        {
            DAContentAccess.DACloseCA(caHandle);
        }
        /// <summary>
        /// Registration and unregistration use the same native call and differ only in the flag;
        /// both pass the same pfNotify delegate.
        /// </summary>
        private void RegisterNotify(IntPtr caHandle)
        {
            DAContentAccess.CARegisterNotifyCallback(caHandle, (int)CARegisterNotification.CA_NOTIFY_ITEM_UPDATES, pfNotify);
        }
        private void UnRegisterNotify(IntPtr caHandle)
        {
            DAContentAccess.CARegisterNotifyCallback(caHandle, (int)CARegisterNotification.CA_UNREGISTER_CALLBACK, pfNotify);
        }
        /// <summary>
        /// Casts the raw reason code to CAItemNotifyReason and does nothing when no handler is set.
        /// </summary>
        private void OnItemNotify(int iReason, CA_ITEM_ID pItemID)
        {
            if (itemNotify != null)
            {
                itemNotify((CAItemNotifyReason)iReason, pItemID);
            }
        }
        /// <summary>
        /// Called by the native library. The five item reasons are forwarded to ItemNotify;
        /// delivery status and connection loss are only traced, and the no-reason code is ignored.
        /// iParam is not read, and the return value is 0 in every case.
        /// </summary>
        private int CANotifyCallBack(
            IntPtr hCAHandle, //[in] handle for CA FileTransfer
            int iReason, //[in] notifying reason, CACallbackReason
            int iParam,
            ref CA_ITEM_ID pItemID // [in] the item id
            )
        {
            switch (iReason)
            {
                case (int)CACallbackReason.CA_REASON_ITEM_ADDED:
                    // Item with ID pItemID is added to the content store.  
                    System.Diagnostics.Trace.TraceInformation("CANotifyCallBack: CA_REASON_ITEM_ADDED");
                    OnItemNotify(iReason, pItemID);
                    break;
                case (int)CACallbackReason.CA_REASON_ITEM_DELETED:
                    // Item with ID pItemID is deleted from the content store.  
                    OnItemNotify(iReason, pItemID);
                    System.Diagnostics.Trace.TraceInformation("CANotifyCallBack: CA_REASON_ITEM_DELETED");
                    break;
                case (int)CACallbackReason.CA_REASON_ITEM_UPDATED:
                    // Item with ID pItemID is updated.  
                    OnItemNotify(iReason, pItemID);
                    System.Diagnostics.Trace.TraceInformation("CANotifyCallBack: CA_REASON_ITEM_UPDATED");
                    break;
                case (int)CACallbackReason.CA_REASON_ITEM_MOVED:
                    // Item with ID pItemID is moved.  
                    OnItemNotify(iReason, pItemID);
                    System.Diagnostics.Trace.TraceInformation("CANotifyCallBack: CA_REASON_ITEM_MOVED");
                    break;
                case (int)CACallbackReason.CA_REASON_ITEM_REPLACED:
                    // Item with ID pItemID is updated and replaced with  one or more items in the content store.
                    OnItemNotify(iReason, pItemID);
                    System.Diagnostics.Trace.TraceInformation("CANotifyCallBack: CA_REASON_ITEM_REPLACED");
                    break;
                case (int)CACallbackReason.CA_REASON_MSG_DELIVERY:
                    // SMS/RENVATEC delivery status callback. 
                    System.Diagnostics.Trace.TraceInformation("CANotifyCallBack: CA_REASON_MSG_DELIVERY");
                    break;
                case (int)CACallbackReason.CA_REASON_CONNECTION_LOST:
                    // The connection to the phone lost. 
                    System.Diagnostics.Trace.TraceInformation("CANotifyCallBack: CA_REASON_CONNECTION_LOST");
                    break;
                // No implement for now
                case (int)CACallbackReason.CA_REASON_NO_CALLBACK_REASON:
                    break;
            }
            return 0;
        }

        /**
        * Call this function to start CA Operation
        */
        protected bool BeginOperation(out IntPtr hOpraHandle)
        {
            bool IsBeginSuccess;
            if (operationCount == 0 && caHandle != IntPtr.Zero)
            {
                int hr = DAContentAccess.CABeginOperation(caHandle, (int)CAOperation.CA_NORMAL, out operationHandle);
                // A negative result counts as failure; zeroing the handle makes the success test
                // below return false.
                if (hr < 0) { operationHandle = IntPtr.Zero; }
            }
            IsBeginSuccess = (operationHandle != IntPtr.Zero);
            if(IsBeginSuccess){ operationCount += 1;}
            hOpraHandle = operationHandle;
            return IsBeginSuccess;
        }

        protected bool EndOperation()
        {
            return EndOperation(true);
        }

        /// <summary>
        /// Does nothing unless an operation handle exists. The count is decremented, and only when
        /// it reaches 0 is the operation committed (if requested), ended and its handle cleared,
        /// along with inTransaction. At count 2 this drops to 1 and returns true with no native
        /// call. False is returned only when CACommitOperations reports a negative result.
        /// </summary>
        protected bool EndOperation(bool commitOpers)
        {
            bool succ = true;
            if (operationHandle != IntPtr.Zero)
            {
                operationCount -= 1;
                if (operationCount == 0)
                {
                    inTransaction = false;
                    int hr = 0;
                    if (commitOpers)
                    {
                        // When commitOpers is false this call is skipped and the operation is only
                        // ended, which is the RollbackTrasaction path.
                        hr = DAContentAccess.CACommitOperations(operationHandle, IntPtr.Zero);
                    }
                    succ = hr >= 0;
                    hr = DAContentAccess.CAEndOperation(operationHandle);
                    operationHandle = IntPtr.Zero;
                }
            }
            return succ;
        }
        #endregion

        /// <summary>
        /// Depth of successful BeginOperation calls that have not yet been matched by EndOperation.
        /// </summary>
        private int operationCount;
        /// <summary>
        /// The one native operation shared by all nested callers; zero when none is open.
        /// </summary>
        private IntPtr operationHandle = IntPtr.Zero;

        /// <summary>
        /// Set by BeginTrasaction and cleared whenever EndOperation brings the count to zero,
        /// whichever method called it.
        /// </summary>
        private bool inTransaction = false;
        /// <summary>
        /// If an operation is already open, as after Init, this only sets the flag and returns true
        /// without raising the count, so a later CommitTransaction ends the level that Init took.
        /// Trace: after Init the count is 1; BeginTrasaction leaves it at 1; a write raises it to 2
        /// and back to 1; CommitTransaction brings it to 0, commits and clears the handle. Later
        /// writes then each begin and commit their own native operation. A new operation is begun
        /// here only when none is open, and the flag then reflects whether it began.
        /// </summary>
        public bool BeginTrasaction()
        {
            if (!inTransaction)
            {
                inTransaction = true;
                if (operationHandle == IntPtr.Zero)
                {
                    IntPtr handle;
                    inTransaction = BeginOperation(out handle);
                    return inTransaction;
                }
            }
            return true;
        }

        /// <summary>
        /// Takes one level off the count; CACommitOperations is skipped only if that level was the
        /// last one.
        /// </summary>
        public void RollbackTrasaction()
        {
            EndOperation(false);
        }

        /// <summary>
        /// Returns the commit result only if this call closes the last level; otherwise it returns
        /// true with nothing committed.
        /// </summary>
        public bool CommitTransaction()
        {
            return EndOperation(true);
        }

        private void MarkModified()
        {
        }

        /// <summary>
        /// Forwards a percentage to the ProgressChanged handler when one is set.
        /// </summary>
        protected void OnProgress(int percent)
        {
            if (itemChanged != null)
            {
                itemChanged(percent);
            }
        }

        #region Get Items
        private void InitRootFolder()
        {
            // The native structures carry their own size, so iSize must be set before the fetch
            // fills in the root folder and its nested subfolders.
            rootFolder.iSize = Marshal.SizeOf(rootFolder);
            int hr = DAContentAccess.CAGetFolderInfo(caHandle, ref rootFolder);
        }

        /// <summary>
        /// Needs an open session and a loaded root folder, which Init provides; folders and item
        /// reads accumulate as a side effect.
        /// </summary>
        public bool TraverseFolder(int processCurrent, int processWeight)
        {
            return this.TraverseSubFolder(rootFolder, processCurrent, processWeight);
        }

        /// <summary>
        /// Fetches the folder's item id list and retries once if the connection was reported lost;
        /// any other negative result returns false. It then walks the ids inside one nested
        /// operation, passing that operation's handle to OnTraverseItem for each item. An exception
        /// from one item is logged so the remaining items are still visited. The id list is freed
        /// afterwards, and true is returned once the list was fetched, whether or not the operation
        /// began.
        /// </summary>
        unsafe private bool TraverseFolderItems(CA_FOLDER_INFO2 folderInfo, int processCurrent, int processWeight)
        {
            int hr = 0;
            CA_ID_LIST IDList;
            IDList = new CA_ID_LIST();
            IDList.iSize = Marshal.SizeOf(IDList);
            hr = DAContentAccess.CAGetIDList(caHandle, folderInfo.iFolderId, 0, ref IDList);
            // Maybe this device need reboot, and the command is too fast
            if (hr == (int)CAErrorStatus.CAERR_CONNECTION_LOST)
            {
                // Waits 1000 ms before the single retry; a second failure falls through to the
                // error return below.
                AsyncTask.ThreadSleep(1000);
                hr = DAContentAccess.CAGetIDList(caHandle, folderInfo.iFolderId, 0, ref IDList);
            }
            if (hr < 0)
            {
                Trace.TraceError("{0} CAGetIDList, Error Code:0x{1:X}", MethodBase.GetCurrentMethod(), hr);
                return false;
            }

            IntPtr operationHandle;
            if (this.BeginOperation(out operationHandle))
            {
                int previousProgress = 0;
                // pUIDs points to iUIDCount contiguous CA_ITEM_ID structures; pItem is advanced at
                // the end of each pass.
                CA_ITEM_ID* pItem = (CA_ITEM_ID*)(IDList.pUIDs);
                for (int i = 0; i < IDList.iUIDCount; i++)
                {
                    CA_ITEM_ID item = *pItem;

                    try
                    {
                        this.OnTraverseItem(item, operationHandle);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("OnTraverseItem Item Error: " + ex.ToString());
                    }

                    if (itemChanged != null && (IDList.iUIDCount + processCurrent) != 0)
                    {
                        // Integer math, with the product taken before the division and the whole
                        // result halved. With 50 items, weight 100 and start 0, item 25 gives
                        // 25*100/50 = 50, then (50+0)/2 = 25. Only a value that differs from the
                        // last one reported reaches the handler, so each distinct step fires once
                        // per folder.
                        int progress = (i * processWeight/ IDList.iUIDCount + processCurrent) /2;
                        if (progress != previousProgress)
                        {
                            itemChanged(progress);
                            previousProgress = progress;
                        }
                    }

                    pItem++;
                }
                this.EndOperation();
            }

            hr = DAContentAccess.CAFreeIdListStructure(ref IDList);
            if (hr < 0)
            {
                Trace.TraceError("{0} CAFreeIdListStructure, Error Code:0x{1:X}", MethodBase.GetCurrentMethod(), hr);
            }

            return true;
        }
        /// <summary>
        /// Per-item hook; the base class does nothing. It runs inside the operation begun by
        /// TraverseFolderItems, and hOperHandle is that operation's handle for native reads.
        /// </summary>
        protected virtual void OnTraverseItem(CA_ITEM_ID UID, IntPtr hOperHandle)
        {
        }
        /// <summary>
        /// The folder's own items get weight/(subfolders+1), and the rest is split over the
        /// subfolders, each taking what is left divided by the number still to go, so remainders
        /// move to later folders. With weight 100 and 3 subfolders: own 25, rest 75, shares 25, 25,
        /// 25. With weight 10 and 2 subfolders: own 3, rest 7, shares 3 then 4. Subfolders are
        /// walked depth-first before this folder's items are read, and the return is true in every
        /// case.
        /// </summary>
        unsafe private bool TraverseSubFolder(CA_FOLDER_INFO2 folderInfo, int processCurrent, int processWeight)
        {
            int currentFolderProcessWeight = processWeight / (folderInfo.iSubFolderCount + 1);
            int subFolderProcess = processWeight - currentFolderProcessWeight;

            CA_FOLDER_INFO2* pSubFolder = (CA_FOLDER_INFO2*)(folderInfo.pSubFolders);
            for (int i = 0; i < folderInfo.iSubFolderCount; ++i)
            {
                int sWeight = 0;
                sWeight = subFolderProcess / (folderInfo.iSubFolderCount - i);
                subFolderProcess -= sWeight;

                CA_FOLDER_INFO2 subFolder = *pSubFolder;
                PIMFolder folder = new PIMFolder();
                folder.Name = Marshal.PtrToStringUni(subFolder.pstrName);
                folder.Id = subFolder.iFolderId;
                folder.ParentId = folderInfo.iFolderId;
                // Takes iOptions from the parent folderInfo being walked, not from the subfolder
                // itself.
                folder.AccessAuthority = folderInfo.iOptions;
                folders.Add(folder);

                this.TraverseSubFolder(subFolder, processCurrent, sWeight);
                // Moves the starting point past this subfolder's share so the next one's progress
                // continues from there.
                processCurrent += sWeight;
                ++pSubFolder;
            }
            // In SMS INBOX,OUTBOX folder, Root folder also has items
            if ((targetType != (int)ZALRELIN.Device.SymbianConstants.DataMsg.CA_TARGET_DATA_PIM_CONTACT) || folderInfo.iFolderId == 0)
            {
                // For the contact target only the root (id 0) is read; for every other target each
                // folder's items are read, root included.
                this.TraverseFolderItems(folderInfo, processCurrent, processWeight);
                processCurrent += currentFolderProcessWeight;
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Names the folder only by iFolderId, with no uid and a zero temporary id, and hands it to
        /// DeleteFolder(CA_ITEM_ID).
        /// </summary>
        protected bool DeleteFolder(PIMFolder folder)
        {
            CA_ITEM_ID ca_item;
            ca_item = new CA_ITEM_ID();
            ca_item.iSize = Marshal.SizeOf(ca_item);
            ca_item.iStatus = 0;
            ca_item.iFolderId = folder.Id;
            // i don't know where to set it, so set it to 0
            ca_item.iTemporaryID = 0;
            DeleteFolder(ca_item);
            return true;
        }

        /// <summary>
        /// Returns new folder id.
        /// </summary>
        protected int AddFolder(CA_ITEM_ID caItem, string folderName)
        {
            // Without an open session no folder is created and 0 is returned.
            if (caHandle == IntPtr.Zero)
                return 0;

            int hr;
            IntPtr operationHandle;
            if (this.BeginOperation(out operationHandle))
            {
                // A nonzero iTemporaryID renames that existing folder to folderName; zero creates
                // a new one.
                if (caItem.iTemporaryID != 0)
                    hr= DAContentAccess.CARenameFolder(operationHandle, ref caItem, folderName);
                else
                    hr = DAContentAccess.CACreateFolder(operationHandle, ref caItem, folderName);
                MarkModified();
                EndOperation();
            }
            // The folder tree is read again, so it holds the new folder, and the id is found by
            // matching folderName against each folder's full path in it; 0 when nothing matches.
            // This runs even when no operation could begin.
            DAContentAccess.CAFreeFolderInfoStructure(ref rootFolder);
            InitRootFolder();
            // caItem is a by-value copy, so this assignment only shapes the return value and does
            // not reach the caller's struct.
            caItem.iTemporaryID = ReverseGetNewFolderId(folderName);
            return caItem.iTemporaryID;
        }

        /// <summary>
        /// Builds a CA_ITEM_ID from the folder id, item id and uid bytes, copying the uid into COM
        /// task memory. With a null ItemUID, pbUid stays zero and iUidLen stays 0. The uid buffer
        /// is freed in finally, including when the delete throws.
        /// </summary>
        public bool DeleteItem(IPIMItem item)
        {
            CA_ITEM_ID caItem;
            caItem = new CA_ITEM_ID();
            caItem.iSize = Marshal.SizeOf(caItem);
            caItem.iStatus = 0;
            caItem.iFolderId = item.FolderId;
            caItem.iTemporaryID = item.ItemId;

            try
            {
                if (item.ItemUID != null)
                {
                    caItem.iUidLen = item.ItemUID.Length;
                    caItem.pbUid = Marshal.AllocCoTaskMem(caItem.iUidLen);
                    Marshal.Copy(item.ItemUID, 0, caItem.pbUid, caItem.iUidLen);
                }
                return DeleteItem(caItem);
            }
            finally
            {
                // The struct was passed by value to DeleteItem, so pbUid here is still the pointer
                // allocated above.
                if (caItem.pbUid != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(caItem.pbUid);
            }
        }

        /// <summary>
        /// Pre-order search: each subfolder's full path (pstrPath, not its name) is compared first,
        /// then its descendants, before the next sibling. The first match's id is returned, or 0 if
        /// none matches. The root folder itself is never compared.
        /// </summary>
        unsafe private int TraverseSubFolderGetNewFolderId(CA_FOLDER_INFO2 parentFolder, string newFolderPath)
        {
            int newFolderId = 0;
            CA_FOLDER_INFO2* pSubFolder = (CA_FOLDER_INFO2*)(parentFolder.pSubFolders);
            for (int i = 0; i < parentFolder.iSubFolderCount; ++i)
            {
                IntPtr pramNewFolderPath = (*pSubFolder).pstrPath;
                string strNewFolderPath = Marshal.PtrToStringUni(pramNewFolderPath);

                if (strNewFolderPath == newFolderPath)
                {
                    newFolderId = (*pSubFolder).iFolderId;
                    break;
                }

                newFolderId = TraverseSubFolderGetNewFolderId(*pSubFolder, newFolderPath);
                // A nonzero id found in a descendant ends the search; the pointer moves on only
                // when nothing was found.
                if (newFolderId != 0)
                    break;
                ++pSubFolder;
            }
            return newFolderId;
        }

        /// <summary>
        /// Searches the cached rootFolder, so the tree must have been refreshed first, as AddFolder
        /// does.
        /// </summary>
        private int ReverseGetNewFolderId(string newFolderPath)
        {
            int newFolderId = TraverseSubFolderGetNewFolderId(rootFolder, newFolderPath);
            return newFolderId;
        }

        #region Write
        /// <summary>
        /// Runs inside a nested operation and builds the item id with uid bytes in COM task memory,
        /// then passes the contact structure by reference. Success reflects only the write call.
        /// EndOperation runs in finally before the uid is freed, and false is returned if no
        /// operation could begin. CACommitOperations is called only when the count returns to 0.
        /// </summary>
        protected bool WriteItem(Contact item, CA_DATA_CONTACT itemData)
        {
            bool success = false;
            IntPtr operationHandle;
            if (this.BeginOperation(out operationHandle))
            {
                CA_ITEM_ID caItem;
                caItem = new CA_ITEM_ID();
                try
                {
                    caItem.iSize = Marshal.SizeOf(caItem);
                    caItem.iFolderId = item.FolderId;
                    caItem.iStatus = 0;
                    caItem.iTemporaryID = item.ItemId;
                    if (item.ItemUID != null)
                    {
                        caItem.iUidLen = item.ItemUID.Length;
                        caItem.pbUid = Marshal.AllocCoTaskMem(caItem.iUidLen);
                        Marshal.Copy(item.ItemUID, 0, caItem.pbUid, caItem.iUidLen);
                    }

                    int result = DAContentAccess.CAWriteItem(operationHandle, ref caItem, 0, 1, ref itemData);

                    this.MarkModified();
                    success = result >= 0;
                }
                finally
                {
                    this.EndOperation();
                    if (caItem.pbUid != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(caItem.pbUid);
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Generic variant: any marshalable structure, such as the CA_DATA_MSG or CA_RENVATEC_DATA
        /// built by WriteSMS and WriteRENVATEC, is copied into a COM task buffer sized by
        /// Marshal.SizeOf and passed as a pointer. Pointers inside that structure are copied as raw
        /// values, so the caller must keep their buffers alive until this returns.
        /// </summary>
        protected bool WriteItem(IPIMItem item, Object itemData)
        {
            bool success = false;
            int result = 0;
            IntPtr operationHandle;
            if (this.BeginOperation(out operationHandle))
            {
                IntPtr pData = Marshal.AllocCoTaskMem(Marshal.SizeOf(itemData));
                CA_ITEM_ID caItem;
                caItem = new CA_ITEM_ID();
                try
                {
                    // fDeleteOld is false because pData is freshly allocated and holds no earlier
                    // structure to release.
                    Marshal.StructureToPtr(itemData, pData, false);
                    caItem.iSize = Marshal.SizeOf(caItem);
                    caItem.iFolderId = item.FolderId;
                    caItem.iStatus = 0;
                    caItem.iTemporaryID = item.ItemId;
                    if (item.ItemUID != null)
                    {
                        caItem.iUidLen = item.ItemUID.Length;
                        caItem.pbUid = Marshal.AllocCoTaskMem(caItem.iUidLen);
                        Marshal.Copy(item.ItemUID, 0, caItem.pbUid, caItem.iUidLen);
                    }
                    result = DAContentAccess.CAWriteItem(operationHandle, ref caItem, 0, 1, pData);

                    this.MarkModified();
                    success = result >= 0;
                }
                finally
                {
                    this.EndOperation();
                    if (pData != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(pData);
                    }
                    if (caItem.pbUid != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(caItem.pbUid);
                    }
                }
            }
            return success;
        }
        #endregion

        #region Delete
        /// <summary>
        /// Returns false without a session. result starts as CAERR_FAILED, so if no operation can
        /// begin the method also returns false.
        /// </summary>
        protected bool DeleteFolder(CA_ITEM_ID caItem)
        {
            if (caHandle == IntPtr.Zero)
                return false;

            int result = (int)CAErrorStatus.CAERR_FAILED;
            IntPtr operationHandle;

            if (this.BeginOperation(out operationHandle))
            {
                result = DAContentAccess.CADeleteFolder(operationHandle, ref caItem);
                this.MarkModified();
                this.EndOperation();
            }
            return (result >= 0);
        }

        /// <summary>
        /// Same pattern as DeleteFolder: no session or no operation yields false; otherwise the
        /// native result decides.
        /// </summary>
        protected bool DeleteItem(CA_ITEM_ID caItem)
        {
            if (caHandle == IntPtr.Zero)
                return false;

            int result = (int)CAErrorStatus.CAERR_FAILED;
            IntPtr operationHandle;

            if (this.BeginOperation(out operationHandle))
            {
                result = DAContentAccess.CADeleteItem(operationHandle, ref caItem, 0);
                this.MarkModified();
                this.EndOperation();
            }
            return (result >= 0);
        }
        #endregion

        /// <summary>
        /// Sums the id-list sizes over the cached folder tree without reading any item, so it
        /// depends on the rootFolder loaded by Init.
        /// </summary>
        public int GetItemsCount()
        {
            int totalItemCount = 0;
            this.TraverseItemsCount(rootFolder, ref totalItemCount);
            return totalItemCount;
        }

        /// <summary>
        /// Children are counted before the folder itself; the pointer walk over pSubFolders matches
        /// TraverseSubFolder.
        /// </summary>
        unsafe private void TraverseItemsCount(CA_FOLDER_INFO2 folderInfo, ref int totalCount)
        {
            CA_FOLDER_INFO2* pSubFolder = (CA_FOLDER_INFO2*)(folderInfo.pSubFolders);
            for (int i = 0; i < folderInfo.iSubFolderCount; ++i)
            {
                CA_FOLDER_INFO2 subFolder = *pSubFolder;
                this.TraverseItemsCount(subFolder, ref totalCount);
                ++pSubFolder;
            }
            // For SMS and RENVATEC the root folder (id 0) is left out of the count. For other targets
            // every folder is counted.
            if ((targetType != (int)SymbianConstants.DataMsg.CA_TARGET_DATA_MSG_SMS
                && targetType != (int)SymbianConstants.DataMsg.CA_TARGET_DATA_MSG_RENVATEC)
                || folderInfo.iFolderId != 0)
            {
                this.TraverseSubItemsCount(folderInfo, ref totalCount);
            }
        }

        /// <summary>
        /// Fetches the id list only to read its count; a failed fetch adds nothing and there is no
        /// retry. The list is freed only when it was fetched.
        /// </summary>
        private void TraverseSubItemsCount(CA_FOLDER_INFO2 folderInfo, ref int totalCount)
        {
            int hr = 0;
            CA_ID_LIST IDList;
            IDList = new CA_ID_LIST();
            IDList.iSize = Marshal.SizeOf(IDList);
            hr = DAContentAccess.CAGetIDList(caHandle, folderInfo.iFolderId, 0, ref IDList);
            if (hr >= 0)
            {
                totalCount += IDList.iUIDCount;
                DAContentAccess.CAFreeIdListStructure(ref IDList);
            }
        }


        /// <summary>
        /// Returns the live list, not a copy, so later traversals keep appending to what callers
        /// hold.
        /// </summary>
        public List<PIMFolder> Folders
        {
            get { return folders; }
        }

        public ItemProgressChanged ProgressChanged
        {
            get { return itemChanged; }
            set { itemChanged = value; }
        }

        public CAItemNotify ItemNotify
        {
            get { return itemNotify; }
            set { itemNotify = value; }
        }

        /// <summary>
        /// Turns false whenever the operation count reaches zero, through Commit, Rollback, Cleanup
        /// or any nested EndOperation.
        /// </summary>
        public bool InTrasaction
        {
            get { return inTransaction; }
        }
    }

    /// <summary>
    /// Opens the contact target at construction, using the device's PSN, and collects contacts
    /// during LoadItems through OnTraverseItem.
    /// </summary>
    class ContactSDK : PIMContentSDK
    {
        public ContactSDK(ContactManager contactManager)
            : base(contactManager.Device.Connection.DeviceInfo.PSN, (int)ZALRELIN.Device.SymbianConstants.DataMsg.CA_TARGET_DATA_PIM_CONTACT)
        {
            this.contactManager = contactManager;
            device = contactManager.Device;
        }

        ContactManager contactManager;
        SymbianDevice device;
        private List<Contact> items;

        /// <summary>
        /// Points the items field at a fresh list for the duration of the traversal so
        /// OnTraverseItem can append to it, then sets the field back to null. OnTraverseItem
        /// therefore expects to run only inside this method. An exception is logged, and whatever
        /// was collected up to that point is returned.
        /// </summary>
        public List<Contact> LoadItems(int processCurrent, int processWeight)
        {
            List<Contact> items = new List<Contact>();
            try
            {
                this.items = items;
                Trace.WriteLine("Start get Contacts===============GetContacts()");
                this.TraverseFolder(processCurrent,processWeight);
                Trace.WriteLine("End get Contacts===============GetContacts()");
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Get Contacts Failed! Error:" + ex.Message + "; (add a return value is 0 by myself!)");
            }

            this.items = null;
            return items;
        }

        public bool ModifyContact(Contact contact)
        {
            bool success = WriteContact(contact);
            return success;
        }

        /// <summary>
        /// Differs from ModifyContact only by zeroing ItemId before the same write.
        /// </summary>
        public bool AddContact(Contact contact)
        {
            contact.ItemId = 0;
            return this.WriteContact(contact);
        }

        /// <summary>
        /// The native buffers built by GetCADataContact are freed in finally, after WriteItem
        /// returns or throws.
        /// </summary>
        private bool WriteContact(Contact contact)
        {
            CA_DATA_CONTACT itemData = contact.GetCADataContact();
            try
            {
                return this.WriteItem(contact, itemData);
            }
            finally
            {
                PCSuitFormat.FreeContactWriteBuffers(ref itemData);
            }
        }

        /// <summary>
        /// Reads one contact with the traversal's operation handle and wraps it in a Contact on
        /// success. The native item data is freed through the session handle whether or not the
        /// read succeeded.
        /// </summary>
        protected override void OnTraverseItem(CA_ITEM_ID UID, IntPtr hOperHandle)
        {
            int hr;
            CA_DATA_CONTACT _content;
            _content = new CA_DATA_CONTACT();
            _content.iSize = Marshal.SizeOf(_content);
            hr = DAContentAccess.CAReadItem(hOperHandle, ref UID, 0, 1, ref _content);
            if (hr >= 0)
            {
                Contact itemSmsImpl = new Contact(contactManager,_content, UID);
                items.Add(itemSmsImpl);
            }
            else
            {
                Trace.TraceError("{0} CAFreeItemData, Error Code:0x{1:X}", MethodBase.GetCurrentMethod(), hr);
            }
            hr = DAContentAccess.CAFreeItemData(caHandle, 1, ref _content);
            if (hr < 0)
            {
                Trace.TraceError("{0} CAFreeItemData, Error Code:0x{1:X}", MethodBase.GetCurrentMethod(), hr);
            }
        }
    }
    /// <summary>
    /// Messages target, either SMS or RENVATEC, chosen by Init. Loaded items collect in one list kept
    /// for the object's lifetime.
    /// </summary>
    class MessageSDK : PIMContentSDK
    {
        /// <summary>
        /// Passes target 0 so the base constructor opens nothing; Init(smsType) then opens the SMS
        /// or RENVATEC session.
        /// </summary>
        public MessageSDK(SMSManager smsManager, SmsType smsType)
            : base(smsManager.Device.Connection.DeviceInfo.PSN, 0)
        {
            this.smsManager = smsManager;
            items = new List<SmsItem>();
            this.Init(smsType);
        }

        /// <summary>
        /// The base closes the session first, then the list is cleared; a list returned earlier by
        /// LoadItems is the same object, so callers holding it see it emptied.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            this.items.Clear();
        }

        public void Init(SmsType smsType)
        {
            // An SmsType other than SMS or RENVATEC leaves target 0. On a fresh instance that equals
            // the unset targetType, so base.Init returns without opening a session.
            int target = 0;
            switch (smsType)
            {
                case SmsType.SMS:
                    target = (int)SymbianConstants.DataMsg.CA_TARGET_DATA_MSG_SMS;
                    break;
                case SmsType.RENVATEC:
                    target = (int)SymbianConstants.DataMsg.CA_TARGET_DATA_MSG_RENVATEC;
                    break;
            }
            // A type other than the current target closes the current session before opening the
            // new one.
            base.Init(target);
        }

        SMSManager smsManager;
        List<SmsItem> items;

        /// <summary>
        /// Each call appends to the same list and returns it, so results from earlier loads stay in
        /// it. An exception is logged and the list is returned as it stands.
        /// </summary>
        public List<SmsItem> LoadItems(int processCurrent, int processWeight)
        {
            try
            {
                Trace.WriteLine("Start get SMSes=================GetSMSes()");
                this.TraverseFolder(processCurrent, processWeight);
                Trace.WriteLine("End get SMSes=================GetSMSes()");
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Get SMS Failed! Error:" + ex.Message + "; (add a return value is 0 by myself!)");
            }
            return items;
        }

        /// <summary>
        /// SMS and RENVATEC items go to their own writers; any other type returns false with no
        /// device call. AddSMS below follows the same path after zeroing ItemId.
        /// </summary>
        public bool ModifySMS(SmsItem sms)
        {
            if (sms.SmsType == SmsType.SMS)
            {
                return WriteSMS(sms);
            }
            else if (sms.SmsType == SmsType.RENVATEC)
            {
                return WriteRENVATEC(sms);
            }
            else
            {
                return false;
            }
        }
        

        public bool AddSMS(SmsItem sms)
        {
            sms.ItemId = 0;
            if (sms.SmsType == SmsType.SMS)
            {
                return WriteSMS(sms);
            }
            else if (sms.SmsType == SmsType.RENVATEC)
            {
                return WriteRENVATEC(sms);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Builds a CA_DATA_MSG with text format and GSM 7-bit coding flags in iInfoField, a
        /// single-address buffer for the number, and the body as UTF-16. The status comes from Read
        /// and can be overridden by SendState; the type is always inbox. Native buffers are freed
        /// in finally, and any exception is rethrown as SymbianSetInfoToDeviceException carrying
        /// only the original message.
        /// </summary>
        private bool WriteSMS(SmsItem sms)
        {
            bool written = false;
            try
            {
                CA_DATA_MSG itemSMS;
                itemSMS = new CA_DATA_MSG();
                itemSMS.iSize = Marshal.SizeOf(itemSMS);
                CADataDefinitions.CA_SET_DATA_FORMAT(ref itemSMS.iInfoField, (uint)SymbianConstants.SMSConstants.CA_DATA_MSG_FORMAT_TEXT);
                CADataDefinitions.CA_SET_DATA_CODING(ref itemSMS.iInfoField, (uint)SymbianConstants.SMSConstants.CA_TEXTCODING_GSM7BIT);

                try
                {
                    if (!String.IsNullOrEmpty(sms.Number))
                    {
                        itemSMS.bAddressCount = 1;
                        itemSMS.pAddress = PCSuitFormat.GetSMSAddressBufferFromNumbers(new string[1] { sms.Number });
                    }
                    if (!String.IsNullOrEmpty(sms.Body))
                    {
                        // Length is in bytes at two per UTF-16 char, so "Hi" gives 4; the
                        // terminating null that StringToCoTaskMemUni adds is not counted.
                        itemSMS.iDataLength = sms.Body.Length * 2;
                        itemSMS.pbData = Marshal.StringToCoTaskMemUni(sms.Body);
                    }
                    else
                    {
                        itemSMS.iDataLength = 0;
                        itemSMS.pbData = IntPtr.Zero;
                    }

                    int status = 0;
                    if (sms.Read)
                    {
                        status = (int)SymbianConstants.SMSConstants.CA_DATA_MSG_STATUS_READ;
                    }
                    else
                    {
                        status = (int)SymbianConstants.SMSConstants.CA_DATA_MSG_STATUS_UNREAD;
                    }
                    // The message type stays inbox whatever the send state.
                    int type = (int)SymbianConstants.SMSConstants.CA_DATA_MSG_TYPE_INBOX;
                    // A listed send state replaces the read/unread status; any other state keeps
                    // it.
                    switch (sms.SendState)
                    {
                        case SmsSendState.Sent:
                            status = (int)SymbianConstants.SMSConstants.CA_DATA_MSG_STATUS_SENT;
                            break;
                        case SmsSendState.Waiting:
                            status = (int)SymbianConstants.SMSConstants.CA_DATA_MSG_STATUS_WAITING;
                            break;
                        case SmsSendState.Failed:
                            status = (int)SymbianConstants.SMSConstants.CA_DATA_MSG_STATUS_FAILED;
                            break;
                        case SmsSendState.Draft:
                            status = (int)SymbianConstants.SMSConstants.CA_DATA_MSG_STATUS_DRAFT;
                            break;
                    }
                    CADataDefinitions.CA_SET_MESSAGE_STATUS(ref itemSMS.iInfoField, status);
                    CADataDefinitions.CA_SET_MESSAGE_TYPE(ref itemSMS.iInfoField, type);
                    // DateTime.MinValue stands for an unset time and is replaced by the current
                    // date.
                    if (sms.Time == DateTime.MinValue)
                    {
                        PCSuitFormat.GetCurrentPIMDate(ref itemSMS.messageDate);
                    }
                    else
                    {
                        PCSuitFormat.ConvertDateTime2CADataDate(sms.Time, ref itemSMS.messageDate);
                    }

                    // The structure holds raw pbData and pAddress pointers, so those buffers are
                    // freed only after WriteItem has returned.
                    written = WriteItem(sms, itemSMS);
                }
                finally
                {
                    if (itemSMS.pbData != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(itemSMS.pbData);
                    }
                    if (itemSMS.pAddress != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(itemSMS.pAddress);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new SymbianSetInfoToDeviceException("Write SMS Failed! Error:" + ex.Message);
            }
            return written;
        }

        /// <summary>
        /// RENVATEC variant. The RENVATEC bytes go in unchanged, and the date is always the current time.
        /// </summary>
        private bool WriteRENVATEC(SmsItem sms)
        {
            bool written = false;
            try
            {
                CA_RENVATEC_DATA item;
                item = new CA_RENVATEC_DATA();
                item.iSize = Marshal.SizeOf(item);
                CADataDefinitions.CA_SET_DATA_FORMAT(ref item.iInfoField, (uint)SymbianConstants.SMSConstants.CA_DATA_MSG_FORMAT_TEXT);
                CADataDefinitions.CA_SET_DATA_CODING(ref item.iInfoField, (uint)SymbianConstants.SMSConstants.CA_TEXTCODING_GSM7BIT);
                // Same format and coding flags as SMS, with the message type fixed to RENVATEC.
                CADataDefinitions.CA_SET_MESSAGE_TYPE(ref item.iInfoField, (int)SymbianConstants.SMSConstants.CA_DATA_MSG_TYPE_RENVATEC);

                try
                {
                    if (!String.IsNullOrEmpty(sms.Number))
                    {
                        item.bAddressCount = 1;
                        item.pAddress = PCSuitFormat.GetSMSAddressBufferFromNumbers(new string[1] { sms.Number });
                    }
                    // Null or empty data leaves pbData zero and iDataLength 0.
                    if (sms.RENVATECData != null && sms.RENVATECData.Length > 0)
                    {
                        item.iDataLength = sms.RENVATECData.Length; 
                        item.pbData = Marshal.AllocCoTaskMem(item.iDataLength);
                        Marshal.Copy(sms.RENVATECData, 0, item.pbData, item.iDataLength);
                    }

                    // The status rules match WriteSMS: read/unread first, then a listed send state
                    // replaces it.
                    int status = 0;
                    if (sms.Read)
                    {
                        status = (int)SymbianConstants.SMSConstants.CA_DATA_MSG_STATUS_READ;
                    }
                    else
                    {
                        status = (int)SymbianConstants.SMSConstants.CA_DATA_MSG_STATUS_UNREAD;
                    }
                    switch (sms.SendState)
                    {
                        case SmsSendState.Sent:
                            status = (int)SymbianConstants.SMSConstants.CA_DATA_MSG_STATUS_SENT;
                            break;
                        case SmsSendState.Waiting:
                            status = (int)SymbianConstants.SMSConstants.CA_DATA_MSG_STATUS_WAITING;
                            break;
                        case SmsSendState.Failed:
                            status = (int)SymbianConstants.SMSConstants.CA_DATA_MSG_STATUS_FAILED;
                            break;
                        case SmsSendState.Draft:
                            status = (int)SymbianConstants.SMSConstants.CA_DATA_MSG_STATUS_DRAFT;
                            break;
                    }
                    CADataDefinitions.CA_SET_MESSAGE_STATUS(ref item.iInfoField, status);
                    PCSuitFormat.GetCurrentPIMDate(ref item.messageDate);

                    written = WriteItem(sms, item);
                }
                finally
                {
                    if (item.pbData != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(item.pbData);
                    }
                    if (item.pAddress != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(item.pAddress);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new SymbianSetInfoToDeviceException("Write RENVATEC Failed! Error:" + ex.Message);
            }
            return written;
        }

        /// <summary>
        /// Dispatches on the open target; items of any other target are ignored.
        /// </summary>
        protected override void OnTraverseItem(CA_ITEM_ID UID, IntPtr hOperHandle)
        {
            switch (this.targetType)
            {
                case (int)ZALRELIN.Device.SymbianConstants.DataMsg.CA_TARGET_DATA_MSG_SMS:
                    this.ReadSMS(UID, hOperHandle);
                    break;
                case (int)ZALRELIN.Device.SymbianConstants.DataMsg.CA_TARGET_DATA_MSG_RENVATEC:
                    this.ReadRENVATEC(UID, hOperHandle);
                    break;
            }
        }

        /// <summary>
        /// iSize is set on both the message and its nested date structure before the read. On
        /// success the message becomes an SmsItem appended to items. The native data is freed after
        /// every read, successful or not.
        /// </summary>
        private bool ReadSMS(CA_ITEM_ID UID, IntPtr hOperHandle)
        {
            CA_DATA_MSG sms;
            sms = new CA_DATA_MSG();
            sms.iSize = Marshal.SizeOf(sms);
            sms.messageDate.iSize = Marshal.SizeOf(sms.messageDate);
            int hr = DAContentAccess.CAReadItem(hOperHandle, ref UID, 0, 1, ref sms);
            bool success = hr >= 0;
            if (success)
            {
                SmsItem item = new SmsItem(sms, UID);
                items.Add(item);
            }

            // Free data
            hr = DAContentAccess.CAFreeItemData(caHandle, 1, ref sms);
            if (hr < 0)
            {
                Trace.TraceError("{0} CAFreeItemData, Error Code:0x{1:X}", MethodBase.GetCurrentMethod(), hr);
            }
            return success;
        }

        /// <summary>
        /// Same pattern as ReadSMS for CA_RENVATEC_DATA, with only the outer iSize set before the
        /// read.
        /// </summary>
        private bool ReadRENVATEC(CA_ITEM_ID UID, IntPtr hOperHandle)
        {
            CA_RENVATEC_DATA renvatec = new CA_RENVATEC_DATA();
            renvatec.iSize = Marshal.SizeOf(renvatec);
            int hr = DAContentAccess.CAReadItem(hOperHandle, ref UID, 0, 1, ref renvatec);
            bool success = hr >= 0;
            if (success)
            {
                SmsItem item = new SmsItem(renvatec, UID);
                items.Add(item);
            }

            // 释放数据
            hr = DAContentAccess.CAFreeItemData(caHandle, 1, ref renvatec);

            if (hr < 0)
            {
                Trace.TraceError("{0} CAFreeItemData, Error Code:0x{1:X}", MethodBase.GetCurrentMethod(), hr);
            }
            return success;
        }
    }
}
