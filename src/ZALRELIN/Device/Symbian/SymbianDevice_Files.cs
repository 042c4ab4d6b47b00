/*
 * Exposes a Symbian device's file system through the CONAFileSystem native calls. FileManager
 * lists, checks, deletes, renames, copies, moves and creates entries; SymbianFileReader streams a
 * device file to a consumer block by block; SymbianFileStream presents one device file as a
 * Stream. Most FileManager operations open a short-lived handle with OpenFileSystem, split their
 * path with SymbianPath into folder and file parts, make one native call and close the handle in a
 * finally block. The constructor initializes the file-system API and Dispose, also run by the
 * finalizer, terminates it. Native results count as success when non-negative, and several methods
 * rethrow failures as an exception carrying the result code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using DORLAVIO.Localization;
using ZALRELIN.Common;
using System.Security.Authentication;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using ZALRELIN.Device;
using ZALRELIN.ThirdParty.Nokia;

namespace ZALRELIN.Device.Symbian
{
    /// <summary>
    /// 塞班的文件管理器
    /// </summary>
    class FileManager : IFileManager, IMobileResManager, IDisposable
    {
        /// <summary>
        /// Supplies the device serial (PSN) that every open of the file system is made against.
        /// </summary>
        private SymbianDevice device;
        /// <summary>
        /// Set to true in the constructor; while it is true, each find call passes flag 128 to
        /// CONAFindBegin.
        /// </summary>
        private bool useCache;

        /// <summary>
        /// Initialization failures only go to the trace output, so the manager is still constructed
        /// even when the API could not start.
        /// </summary>
        public FileManager(SymbianDevice device)
        {
            try
            {
                this.useCache = true;
                this.device = device;

                // The version reported by the API is handed straight back to FSAPI_Initialize.
                int version = CONAFileSystem.FSAPI_GetAPIVersion();

                int hr = CONAFileSystem.FSAPI_Initialize(version, IntPtr.Zero);
            }
            catch (System.Exception err)
            {
                System.Diagnostics.Trace.WriteLine(err.StackTrace);
            }
        }

        /// <summary>
        /// Ends the API session started in the constructor. Exceptions are traced, not rethrown,
        /// because this also runs from the finalizer.
        /// </summary>
        public void Dispose()
        {
            try
            {
                int hr = CONAFileSystem.FSAPI_Terminate(IntPtr.Zero);
            }
            catch (System.Exception err)
            {
                System.Diagnostics.Trace.WriteLine(err.StackTrace);
            }
        }

        ~FileManager()
        {
            Dispose();
        }

        /// <summary>
        /// Returns the handle that the native open writes out. Each caller pairs this with
        /// CloseFileSystem, normally in a finally block, and the handle lives only for that one
        /// operation.
        /// </summary>
        internal IntPtr OpenFileSystem()
        {
            // Open files system
            int connectionPref = 16;
            int filesHandle = 0;
            IntPtr ptr = IntPtr.Zero;
            int hr = CONAFileSystem.CONAOpenFS(device.Connection.DeviceInfo.PSN, ref connectionPref, out ptr, ref filesHandle);
            return ptr;
        }

        /// <summary>
        /// A zero handle counts as already closed and gives true; otherwise the result is true only
        /// when the native close returns 0.
        /// </summary>
        internal bool CloseFileSystem(IntPtr fsHandle)
        {
            if (fsHandle == IntPtr.Zero)
                return true;
            // Close files system
            return CONAFileSystem.CONACloseFS(fsHandle) == 0;
        }

        /// <summary>
        /// Always reports failure without contacting the device.
        /// </summary>
        public bool CopyFromDevice(string sourceOnDevice, System.IO.Stream dectinationOnPC, System.ComponentModel.ProgressChangedEventHandler progress)
        {
            return false;
        }

        /// <summary>
        /// Always reports failure without contacting the device.
        /// </summary>
        public bool CopyToDevice(Stream sourceStream, string dectinationOnDevice, ProgressChangedEventHandler progress)
        {
            return false;
        }

        /// <summary>
        /// Any exception, including one from parsing a path that has no backslash, becomes a false
        /// result. The handle is still closed.
        /// </summary>
        public bool Delete(string path)
        {
            IntPtr fsHanlde = OpenFileSystem();

            try
            {
                SymbianPath symPath = new SymbianPath(path);
                // The native call takes the file name and its containing folder separately, for
                // example "a.txt" and "C:\Data\".
                int hr = CONAFileSystem.CONADeleteFile(fsHanlde, symPath.File, symPath.Folder);
                return hr >= 0;
            }
            catch
            {
                return false;
            }
            finally
            {
                CloseFileSystem(fsHanlde);
            }
        }

        /// <summary>
        /// Only the file part of the destination is used, and the source folder is passed for both
        /// names. "C:\A\x.txt" to "C:\B\y.txt" therefore sends "x.txt", "y.txt" and "C:\A\".
        /// </summary>
        public bool Rename(string sourceFileName, string destFileName)
        {
            IntPtr fsHandle = OpenFileSystem();
            try
            {
                SymbianPath sourcePath = new SymbianPath(sourceFileName);
                SymbianPath destPath = new SymbianPath(destFileName);
                int hr = CONAFileSystem.CONARenameFile(fsHandle, sourcePath.File, destPath.File, sourcePath.Folder);
                return hr >= 0;
            }
            catch
            {
                return false;
            }
            finally
            {
                CloseFileSystem(fsHandle);
            }
        }

        /// <summary>
        /// The copy flag chooses between CONACopyFile and CONAMoveFile. Both take the source as
        /// name plus folder and the destination as a full path. Exceptions become false.
        /// </summary>
        public bool Move(string sourceFileName, string destFileName, bool copy)
        {
            IntPtr fsHandle = OpenFileSystem();

            try
            {
                int connectPref = 24;
                SymbianPath sourcePath = new SymbianPath(sourceFileName);
                SymbianPath destPath = new SymbianPath(destFileName);
                int hr;
                if (copy)
                {
                    hr = CONAFileSystem.CONACopyFile(fsHandle, connectPref, sourcePath.File, sourcePath.Folder, destPath.FullPath);
                }
                else
                {
                    hr = CONAFileSystem.CONAMoveFile(fsHandle, connectPref, sourcePath.File, sourcePath.Folder, destPath.FullPath);
                }
                return hr >= 0;
            }
            catch
            {
                return false;
            }
            finally
            {
                CloseFileSystem(fsHandle);
            }
        }

        /// <summary>
        /// Move runs to completion before this returns; its boolean result is then wrapped with the
        /// completion callback and user state.
        /// </summary>
        public IAsyncTask MoveFile(string srcFileName, string destFileName, bool copy, SyncCompletedHandler completed, object userState)
        {
            bool ret = Move(srcFileName, destFileName, copy);
            return new DummyAsyncTask(ret, completed, userState);
        }

        /// <summary>
        /// Returns 0 for folder paths and when the file information could not be read. Exceptions
        /// from GetFileInfoInner propagate.
        /// </summary>
        public long FileSize(string path)
        {
            FileInfo fileInfo = GetFileInfoInner(path);
            if (fileInfo != null)
            {
                return fileInfo.Length;
            }
            return 0;
        }

        /// <summary>
        /// The path must end with a backslash. "C:\Data\New\" creates folder "New" inside
        /// "C:\Data\". Any other path returns false without a native call.
        /// </summary>
        public bool CreateDirectory(string path)
        {
            IntPtr fsHandle = OpenFileSystem();
            int hr = 0;

            try
            {
                SymbianPath repoPath = new SymbianPath(path);
                if (repoPath.IsFolder)
                {
                    hr = CONAFileSystem.CONACreateFolder(fsHandle, repoPath.Foldername, repoPath.FolderPath);
                    return hr >= 0;
                }
                return false;
            }
            catch
            {
                // hr is still 0 when the failure happened before the native call, for example
                // while parsing the path.
                throw new NokiaPCSDKException(hr);
            }
            finally
            {
                CloseFileSystem(fsHandle);
            }
        }

        /// <summary>
        /// Deletes only the folder itself, passing 0 as the flag argument of CONADeleteFolder.
        /// Non-folder paths return false.
        /// </summary>
        public bool DeleteDirectory(string path)
        {
            IntPtr fsHandle = OpenFileSystem();
            int hr = 0;

            try
            {
                SymbianPath repoPath = new SymbianPath(path);
                if (repoPath.IsFolder)
                {
                    hr = CONAFileSystem.CONADeleteFolder(fsHandle, repoPath.Foldername, 0, repoPath.FolderPath);
                    return hr >= 0;
                }
                return false;
            }
            catch
            {
                throw new NokiaPCSDKException(hr);
            }
            finally
            {
                CloseFileSystem(fsHandle);
            }
        }

        /// <summary>
        /// Child folders are deleted first through recursive calls, and the first failure is
        /// returned at once. The folder itself is deleted last, with flag 1 when recursive is set.
        /// Each recursive call opens its own handle while this one stays open.
        /// </summary>
        public bool DeleteDirectory(string path, bool recursive)
        {
            IntPtr fsHandle = OpenFileSystem();
            int hr = 0;

            try
            {
                SymbianPath repoPath = new SymbianPath(path);
                if (repoPath.IsFolder)
                {
                    int recursiveFlag = 0;
                    if (recursive)
                    {
                        recursiveFlag = 1;
                    }

                    // Lists the children on the handle already open here rather than opening
                    // another one.
                    IDeviceFileInfo[] childFolders = this.GetDirectories(path, fsHandle);
                    for (int i = 0; i < childFolders.Length; i++)
                    {
                        // Builds the child path by appending the name and a backslash, so the
                        // incoming path must already end with a backslash. For example "C:\Data\"
                        // and "Pics" give "C:\Data\Pics\".
                        bool res = this.DeleteDirectory(path + childFolders[i].Name + "\\", recursive);
                        if (!res)
                        {
                            return res;
                        }
                    }
                        hr = CONAFileSystem.CONADeleteFolder(fsHandle, repoPath.Foldername, recursiveFlag, repoPath.FolderPath);
                        return hr >= 0;
              
                }
                return false;
            }
            catch
            {
                throw new NokiaPCSDKException(hr);
            }
            finally
            {
                CloseFileSystem(fsHandle);
            }
        }

        /// <summary>
        /// Folder paths are checked with CONAGetFolderInfo and file paths with CONAGetFileInfo. The
        /// native structure is freed only when the call returned 0. Unrecognized errors throw.
        /// </summary>
        public bool Exists(string path)
        {
            IntPtr fsHandle = OpenFileSystem();
            int hr = 0;

            try
            {
                SymbianPath symPath = new SymbianPath(path);
                hr = 0;
                if (symPath.IsFolder)
                {
                    CONAPI_FOLDER_CONTENT folder = new CONAPI_FOLDER_CONTENT();
                    folder.iSize = Marshal.SizeOf(typeof(CONAPI_FOLDER_CONTENT));
                    hr = CONAFileSystem.CONAGetFolderInfo(
                        fsHandle, 1,
                        null, symPath.Folder, ref folder, null);
                    if (hr == 0) CONAFileSystem.CONAFreeFolderContentStructure(ref folder);
                }
                else
                {
                    // Scratch memory for the file information. It is freed on every path through
                    // this branch.
                    IntPtr fileinfoPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(CONAPI_FILE_INFO)));
                    hr = CONAFileSystem.CONAGetFileInfo(fsHandle, symPath.File, fileinfoPtr, symPath.Folder);
                    if (hr == 0) CONAFileSystem.CONAFreeFileInfoStructure(fileinfoPtr);
                    Marshal.FreeCoTaskMem(fileinfoPtr);
                }

                // These two negative results are the ones this method maps to false. Other
                // negative results throw; that throw is caught below and rethrown as a new
                // exception with the same code.
                if (hr == -2143289340 || hr == -2142240763)
                {
                    return false;
                }
                else if (hr >= 0)
                {
                    return true;
                }
                else
                {
                    throw new NokiaPCSDKException(hr);
                }
            }
            catch
            {
                throw new NokiaPCSDKException(hr);
            }
            finally
            {
                CloseFileSystem(fsHandle);
            }
        }

        /// <summary>
        /// Returns null for folder paths and when the native lookup fails. A default structure is
        /// copied into the native buffer before the call, and it is read back afterwards. The
        /// native structure and the buffer are freed in both outcomes.
        /// </summary>
        public FileInfo GetFileInfoInner(string path)
        {
            IntPtr fsHandle = OpenFileSystem();
            int hr = 0;

            try
            {
                SymbianPath symPath = new SymbianPath(path);
                hr = 0;
                if (!symPath.IsFolder)
                {
                    CONAPI_FILE_INFO fileinfo;
                    IntPtr fileinfoPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(CONAPI_FILE_INFO)));
                    Marshal.StructureToPtr(new CONAPI_FILE_INFO(), fileinfoPtr, false);
                    hr = CONAFileSystem.CONAGetFileInfo(fsHandle, symPath.File, fileinfoPtr, symPath.Folder);
                    // The buffer is read back before hr is checked, but the copy is used only on
                    // success.
                    fileinfo = (CONAPI_FILE_INFO)Marshal.PtrToStructure(fileinfoPtr, typeof(CONAPI_FILE_INFO));
                    if (hr >= 0)
                    {
                        // The FileInfo is built before the native structure is freed, so it is
                        // filled while the native data is still valid.
                        FileInfo ret = new FileInfo(fileinfo, path);
                        CONAFileSystem.CONAFreeFileInfoStructure(fileinfoPtr);
                        Marshal.FreeCoTaskMem(fileinfoPtr);
                        return ret;
                    }
                    else
                    {
                        CONAFileSystem.CONAFreeFileInfoStructure(fileinfoPtr);
                    }
                    Marshal.FreeCoTaskMem(fileinfoPtr);
                }
                return null;
            }
            catch
            {
                throw new NokiaPCSDKException(hr);
            }
            finally
            {
                CloseFileSystem(fsHandle);
            }
        }

        public IDeviceFileInfo GetFileInfo(string path)
        {
            return GetFileInfoInner(path);
        }

        /// <summary>
        /// Opens and closes its own handle around the handle-taking overload. Any exception is only
        /// traced, and null is returned in that case.
        /// </summary>
        public IDeviceFileInfo[] GetFiles(string path)
        {
            IntPtr fsHandle = IntPtr.Zero;
            IDeviceFileInfo[] result = null;
            try
            {
                fsHandle = OpenFileSystem();
                result = GetFiles(path, fsHandle);
            }
            catch (Exception err)
            {
                System.Diagnostics.Trace.WriteLine(err.StackTrace);
            }
            finally
            {
                CloseFileSystem(fsHandle);
            }
            return result;
        }

        /// <summary>
        /// Same pattern as GetFiles: it returns null, rather than an empty array, when an exception
        /// was traced.
        /// </summary>
        public IDeviceFileInfo[] GetDirectories(string path)
        {
            IntPtr fsHandle = IntPtr.Zero;
            IDeviceFileInfo[] result = null;
            try
            {
                fsHandle = OpenFileSystem();
                result = GetDirectories(path, fsHandle);
            }
            catch (Exception err)
            {
                System.Diagnostics.Trace.WriteLine(err.StackTrace);
            }
            finally
            {
                CloseFileSystem(fsHandle);
            }
            return result;
        }

        /// <summary>
        /// The caller owns fsHanlde and must close it. The listing is empty when CONAFindBegin
        /// fails or the first lookup returns a negative result. Each found name is combined with
        /// path, and one shared buffer is reused for every entry. The buffer is freed and the
        /// finder ended in finally.
        /// </summary>
        public IDeviceFileInfo[] GetFiles(string path, IntPtr fsHanlde)
        {
            List<FileInfo> files = new List<FileInfo>();
            int flags = 0;
            IntPtr fileFinder = IntPtr.Zero;

            if (this.useCache)
                flags = 128;

            int hr = CONAFileSystem.CONAFindBegin(fsHanlde, flags, ref fileFinder, path);

            if (hr >= 0)
            {
                CONAPI_FILE_INFO fileInfo;
                IntPtr fileInfoPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(CONAPI_FILE_INFO)));
                hr = CONAFileSystem.CONAFindNextFile((int)fileFinder, fileInfoPtr);

                try
                {
                    // The code treats this result as the normal end of the listing. On the first
                    // lookup it means the folder has no files.
                    if (hr == -2144337920)
                    {
                        return files.ToArray();
                    }

                    if (hr < 0)
                        return files.ToArray();

                    fileInfo = (CONAPI_FILE_INFO)Marshal.PtrToStructure(fileInfoPtr, typeof(CONAPI_FILE_INFO));
                    while (hr >= 0)
                    {
                        string curFile = Utilities.PathCombile(path, fileInfo.pstrName);
                        FileInfo info = new FileInfo(fileInfo, curFile);
                        files.Add(info);
                        // The native strings in the buffer are released before the next
                        // CONAFindNextFile reuses it. A failed release throws.
                        hr = CONAFileSystem.CONAFreeFileInfoStructure(fileInfoPtr);
                        if (hr < 0)
                        {
                            throw new NokiaPCSDKException(hr);
                        }
                        hr = CONAFileSystem.CONAFindNextFile((int)fileFinder, fileInfoPtr);
                        // The structure is read before hr is checked; the copy is used only if the
                        // loop continues.
                        fileInfo = (CONAPI_FILE_INFO)Marshal.PtrToStructure(fileInfoPtr, typeof(CONAPI_FILE_INFO));
                        if (hr == -2144337920)
                        {
                            break;
                        }
                        // Past the first entry, any other negative result aborts the listing with
                        // an exception. The finally block still frees the buffer and ends the
                        // finder.
                        if (hr < 0)
                        {
                            throw new NokiaPCSDKException(hr);
                        }
                    }
                    
                }
                finally
                {
                    Marshal.FreeCoTaskMem(fileInfoPtr);
                    hr = CONAFileSystem.CONAFindEnd(fileFinder);
                }
            }

            return files.ToArray();
        }

        /// <summary>
        /// 在指定的路径下是否有子目录
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool GetHasChildFolder(string path)
        {
            List<FileInfo> files = new List<FileInfo>();
            int flags = 0;
            IntPtr fileFinder = IntPtr.Zero;
            IntPtr fsHandle = IntPtr.Zero;

            // Unlike the other listings, this method opens and closes its own handle directly
            // instead of using OpenFileSystem and CloseFileSystem.
            int connectionPref = 16;
            int filesHandle = 0;

            // 开启文件系统
            int hr = CONAFileSystem.CONAOpenFS(device.DeviceInfo.PSN, ref connectionPref, out fsHandle, ref filesHandle);

            if (this.useCache)
                flags = 128;

            // 开启文件查找器
            hr = CONAFileSystem.CONAFindBegin(fsHandle, flags, ref fileFinder, path);

            // A failed find start throws instead of returning false.
            if (hr < 0)
            {
                throw new NokiaPCSDKException(hr);
            }

            IntPtr folderInfoPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(CONAPI_FOLDER_INFO)));
            // Only the first folder entry is requested. The result is true exactly when that
            // single lookup returns 0.
            hr = CONAFileSystem.CONAFindNextFolder(fileFinder, folderInfoPtr);

            try
            {
                if (hr == 0)
                    return true;
            }
            finally
            {
                // 关闭文件查找器
                hr = CONAFileSystem.CONAFindEnd(fileFinder);

                // 关闭文件系统
                CONAFileSystem.CONACloseFS(fsHandle);

                // 释放指针所用的内存
                Marshal.FreeCoTaskMem(folderInfoPtr);
            }

            return false;
        }

        /// <summary>
        /// The caller owns fsHandle. The loop stops at the first negative result from
        /// CONAFindNextFolder, without an error, and returns what was collected. For each folder a
        /// second query with feature 2 decides whether the entry reports child content.
        /// </summary>
        public IDeviceFileInfo[] GetDirectories(string path, IntPtr fsHandle)
        {
            int flags = 0;
            IntPtr fileFinder = IntPtr.Zero;
            List<FileInfo> dirs = new List<FileInfo>();

            if (this.useCache)
                flags = 128;

            int hr = CONAFileSystem.CONAFindBegin(fsHandle, flags, ref fileFinder, path);

            if (hr >= 0)
            {
                CONAPI_FOLDER_INFO folderInfo;
                IntPtr folderInfoPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(CONAPI_FOLDER_INFO2)));
                IntPtr folderContentPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(CONAPI_FOLDER_CONTENT)));
                try
                {
                    while ((hr = CONAFileSystem.CONAFindNextFolder(fileFinder, folderInfoPtr)) >= 0)
                    {
                        folderInfo = (CONAPI_FOLDER_INFO)Marshal.PtrToStructure(folderInfoPtr, typeof(CONAPI_FOLDER_INFO));
                        string curPath = Utilities.PathCombile(path, folderInfo.pstrName);
                        int feature = 2;
                        // A fresh structure with only iSize set. If the content query fails, the
                        // count stays 0 and the entry is marked as having no subfolders.
                        CONAPI_FOLDER_CONTENT folderContent = new CONAPI_FOLDER_CONTENT();
                        folderContent.iSize = Marshal.SizeOf(typeof(CONAPI_FOLDER_CONTENT));
                        // Copies the structure, including iSize, into the reusable native buffer
                        // before each query.
                        Marshal.StructureToPtr(folderContent, folderContentPtr, false);
                        hr = CONAFileSystem.CONAGetFolderInfo(fsHandle, feature, null, curPath, folderContentPtr, null);
                        if (hr == 0)
                        {
                            // The count is copied into managed memory before the native content
                            // structure is released.
                            folderContent = (CONAPI_FOLDER_CONTENT)Marshal.PtrToStructure(folderContentPtr, typeof(CONAPI_FOLDER_CONTENT));
                            CONAFileSystem.CONAFreeFolderContentStructure(folderContentPtr);
                        }
                        // The last argument is true when the folder reports at least one
                        // subfolder, for example iNumberOfSubFolderContent = 2.
                        FileInfo info = new FileInfo(folderInfo, curPath, folderContent.iNumberOfSubFolderContent>0);
                        dirs.Add(info);
                        // Released before the next CONAFindNextFolder reuses the same buffer.
                        CONAFileSystem.CONAFreeFolderInfoStructure(folderInfoPtr);
                    }
                }
                finally
                {
                    Marshal.FreeCoTaskMem(folderContentPtr);
                    Marshal.FreeCoTaskMem(folderInfoPtr);
                    hr = CONAFileSystem.CONAFindEnd(fileFinder);
                }
            }
            return dirs.ToArray();
        }

        /// <summary>
        /// Files come first, then folders. Each listing opens its own handle. A null result from
        /// either listing makes AddRange throw ArgumentNullException.
        /// </summary>
        public IDeviceFileInfo[] GetFileAndDirectories(string path)
        {
            List<IDeviceFileInfo> infos = new List<IDeviceFileInfo>();

            infos.AddRange(this.GetFiles(path));
            infos.AddRange(this.GetDirectories(path));

            return infos.ToArray();
        }

        /// <summary>
        /// Only paths ending in a backslash can count as directories; for those, Exists also
        /// confirms the folder on the device. Exists may throw on unrecognized errors.
        /// </summary>
        public bool IsDirectory(string path)
        {
            SymbianPath repoPath = new SymbianPath(path);
            return repoPath.IsFolder && this.Exists(path);
        }

        public IAsyncTask PutFile(string deviceFile, IFileProvider sourceStream, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        #region IFileProvider Members

        /// <summary>
        /// Creates a reader with its own connection to the device by serial, calls Start on it and
        /// returns the reader as the task. OnWork below performs the transfer.
        /// </summary>
        public IAsyncTask GetFile(string deviceFile, IFileConsumer destStream, SyncCompletedHandler completed, object userState)
        {
            SymbianFileReader reader = new SymbianFileReader(device.DeviceInfo.PSN, deviceFile, destStream, completed, userState);
            reader.Start();
            return reader;
        }

        /// <summary>
        /// Opens a separate file-system handle for one download. OnWork writes the file into the
        /// consumer's stream through Callback, and disposing cancels the task and closes any handle
        /// still open.
        /// </summary>
        private sealed class SymbianFileReader : AsyncTask
        {
            string deviceSn;
            IFileConsumer storage;
            /// <summary>
            /// Set inside OnWork so that Callback, which the native reader invokes, can reach the
            /// open destination.
            /// </summary>
            Stream destStream;
            SymbianPath path;

            IntPtr handle;

            public SymbianFileReader(string deviceSn, string deviceFilePath, IFileConsumer storage, SyncCompletedHandler completed, object userState)
                : base(completed, userState)
            {
                this.deviceSn = deviceSn;
                this.storage = storage;
                this.path = new SymbianPath(deviceFilePath);
            }

            /// <summary>
            /// Zeroes the field after closing, so calls from both OnWork and Dispose close the
            /// handle once.
            /// </summary>
            void CloseHandle()
            {
                if (handle != IntPtr.Zero)
                {
                    CONAFileSystem.CONACloseFS(handle);
                    handle = IntPtr.Zero;
                }
            }


            protected override void Dispose(bool disposing)
            {
                this.Cancel();
                this.CloseHandle();
                base.Dispose(disposing);
            }

            /// <summary>
            /// Opens the file system, reads the file's information, creates the destination, sizes
            /// it and reads the file in blocks through Callback. It returns true only when the
            /// final native result is 0. If the open fails, nothing is allocated and the result is
            /// false.
            /// </summary>
            protected override bool OnWork(object workUserState)
            {
                int connectPref = 16;
                int deviceId = 0;

                int hr = CONAFileSystem.CONAOpenFS(deviceSn, ref connectPref, out handle, ref deviceId);
                if (hr == 0)
                {
                    IntPtr fileInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CONAPI_FILE_INFO)));
                    Marshal.StructureToPtr(new CONAPI_FILE_INFO(), fileInfoPtr, false);
                    hr = CONAFileSystem.CONAGetFileInfo(handle, path.File, fileInfoPtr, path.Folder);
                    if (hr == 0)
                    {
                        Stream destStream;
                        // The using block disposes the consumer's stream as soon as the block read
                        // returns, whether or not it succeeded.
                        using ((destStream = storage.Create(FileOptions.SequentialScan)))
                        {
                            this.destStream = destStream;
                            CONAPI_FILE_INFO fileInfo = (CONAPI_FILE_INFO)Marshal.PtrToStructure(
                                fileInfoPtr, typeof(CONAPI_FILE_INFO));

                            // Pre-sizing to the device file size gives Callback a fixed
                            // denominator, so progress reaches 100 when the last byte lands.
                            destStream.SetLength(fileInfo.iFileSize);

                            hr = CONAFileSystem.CONAReadFileInBlocks(
                                handle,
                                ref fileInfo,
                                100663296,
                                this.Callback,
                                0x1 << 16, path.Folder);
                        }
                    }
                    // Released whether or not CONAGetFileInfo succeeded, since the buffer is
                    // allocated before that call.
                    CONAFileSystem.CONAFreeFileInfoStructure(fileInfoPtr);
                    Marshal.FreeHGlobal(fileInfoPtr);
                }

                this.CloseHandle();

                return hr == 0;
            }

            /// <summary>
            /// Invoked by CONAReadFileInBlocks for each block. It copies iFileDataBlockLenght bytes
            /// from native memory into destStream one byte at a time. A write error or a
            /// cancellation returns KErrCancel to the native reader; otherwise it returns KErrNone.
            /// </summary>
            unsafe int Callback(
                int iFSFunction,
                ref int iState,
                int iSizeOfFileDataBlockBuffer,
                ref int iFileDataBlockLenght,
                IntPtr pFileDataBlock)
            {
                try
                {
                    byte* p = (byte*)pFileDataBlock;

                    for (int i = 0; i < iFileDataBlockLenght; i++)
                    {
                        destStream.WriteByte(*p++);
                    }

                    // Percent of the pre-sized destination written so far. For example, position
                    // 3000 of length 12000 gives 25. A zero-length file gets no progress report.
                    if (destStream.Length > 0)
                        this.OnProgress((int)(destStream.Position * 100 / destStream.Length));
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Symbian ReadFile Error:" + ex.Message);
                    return SystemErrorCode.KErrCancel;
                }

                // Cancellation is checked after the current block has been written, so at most one
                // more block lands after Cancel.
                if (IsCancelled)
                {
                    return SystemErrorCode.KErrCancel;
                }

                return SystemErrorCode.KErrNone;
            }
        }


        #endregion

        #region 其他成员

        /// <summary>
        /// DevicePath holds no state, so one static instance serves every manager.
        /// </summary>
        static DevicePath devicePath = new DevicePath();

        public SymbianDevice Device
        {
            get { return device; }
        }

        public IDevicePath Path
        {
            get { return devicePath; }
        }
        /// <summary>
        /// Paths on the device use backslash separators, and joining is done by
        /// Utilities.PathCombile.
        /// </summary>
        private class DevicePath : IDevicePath
        {
            #region IDevicePath Members


            public string Combine(string path1, string path2)
            {
                return Utilities.PathCombile(path1, path2);
            }

            public char DirectorySeparatorChar
            {
                get { return '\\'; }
            }

            #endregion
        }

        #endregion

        #region IMobileResManager Members

        /// <summary>
        /// Performs a native copy with feature 2. The second path goes through SymbianPath, so it
        /// must contain a backslash; FullPath then rebuilds it unchanged. Every failure, including
        /// a negative native result, surfaces as ArgumentException, and the handle is closed in
        /// finally.
        /// </summary>
        public void CopyFromDevice(string sourceOnDevice, string dectinationOnPC)
        {
            IntPtr ptr = IntPtr.Zero;
            try
            {
                int feature = 2;
                SymbianPath sourcePath = new SymbianPath(sourceOnDevice);
                SymbianPath destPath = new SymbianPath(dectinationOnPC);
                int connect = 16;
                int fileHandle = 0;
                int hr = CONAFileSystem.CONAOpenFS(device.DeviceInfo.PSN, ref connect, out ptr, ref fileHandle);
                hr = CONAFileSystem.CONACopyFile(ptr, feature, sourcePath.File, sourcePath.Folder, destPath.FullPath);
                if (hr < 0)
                    throw new NokiaPCSDKException(hr);
            }
            catch
            {
                throw new System.ArgumentException("读取异常！");
            }
            finally
            {
                CONAFileSystem.CONACloseFS(ptr);
            }
        }

        #endregion

        #region 更多文件操作

        /// <summary>
        /// Returns a FullBufferedStream wrapper only when RandomAccess is requested without
        /// WriteThrough. RandomAccess alone is wrapped; RandomAccess with WriteThrough, or no
        /// flags, returns the raw device stream.
        /// </summary>
        public Stream Open(string deviceFile, FileStreamAccess fileAccess, FileOptions options)
        {
            SymbianFileStream file = new SymbianFileStream(device.DeviceInfo.PSN, deviceFile, fileAccess);
            if ((options & FileOptions.RandomAccess) == FileOptions.RandomAccess
                && (options & FileOptions.WriteThrough) == 0)
            {
                return FullBufferedStream.Buffered(file);
            }
            return file;
        }

        #endregion

        #region 不支持的功能

        /// <summary>
        /// Search, thumbnails and hashing all throw NotSupportedException for this device type.
        /// </summary>
        public IAsyncTask Search(string path, string key, SyncCompletedHandler callback, SyncPageReadHandler pageCompleted, object userState)
        {
            throw new NotSupportedException();
        }


        public IAsyncTask GetThumbnail(IFileConsumer stream, string path, Size resolution, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        public string GetFileHash(string path, HashAlgorithmType algorithmType)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    /// <summary>
    /// Splits a backslash path. "C:\Data\Img\a.jpg" gives File "a.jpg", Folder "C:\Data\Img\",
    /// Foldername "Img" and FolderPath "C:\Data\". "C:\Data\Img\" gives the same parts with an
    /// empty File.
    /// </summary>
    class SymbianPath
    {
        /// <summary>
        /// Always ends with the last backslash of the input, so FileManager can pass it unchanged
        /// as a containing folder.
        /// </summary>
        public string Folder;
        public string FolderWithoutBackslash;
        public string File;
        public string Foldername;
        public string FolderPath;
        /// <summary>
        /// Every input must contain at least one backslash. Without one, LastIndexOf returns -1 and
        /// the Substring that builds FolderWithoutBackslash throws ArgumentOutOfRangeException.
        /// </summary>
        public SymbianPath(string FilePath)
        {
            File = FilePath.Substring(FilePath.LastIndexOf("\\") + 1);
            Folder = FilePath.Substring(0, FilePath.LastIndexOf("\\") + 1);

            FolderWithoutBackslash = FilePath.Substring(0, FilePath.LastIndexOf("\\"));
            Foldername = FolderWithoutBackslash.Substring(FolderWithoutBackslash.LastIndexOf("\\") + 1);
            FolderPath = FolderWithoutBackslash.Substring(0, FolderWithoutBackslash.LastIndexOf("\\") + 1);
        }

        /// <summary>
        /// Rejoins Folder and File, which reproduces the original input.
        /// </summary>
        public string FullPath
        {
            get { return Folder + File; }
        }

        /// <summary>
        /// True exactly when the path ends with a backslash; folder paths must be written that way.
        /// </summary>
        public bool IsFolder
        {
            get { return File.Length == 0; }
        }
    }

    /// <summary>
    /// Reads the whole device file into native memory in one call, then serves Read and Seek from
    /// that copy. Writes collect in a MemoryStream and go to the device in one CONAWriteFile during
    /// Flush or Dispose. Position and length are tracked locally.
    /// </summary>
    class SymbianFileStream : Stream
    {
        string deviceSn;
        string filePath;
        FileStreamAccess fileAccess;

        /// <summary>
        /// A zero handle makes CanRead, CanWrite and CanSeek all false.
        /// </summary>
        IntPtr handle;
        int deviceId;

        /// <summary>
        /// Native buffer holding the whole file, filled by CONAReadFile and released in Dispose.
        /// </summary>
        IntPtr fileData;

        /// <summary>
        /// Created on the first Write and seeded with the existing file contents.
        /// </summary>
        MemoryStream writeBufferStream;

        bool dataRead;
        bool dataWritn;
        /// <summary>
        /// Cleared by each Write and set by EndWrite, so an upload happens only when data has
        /// changed since the last one.
        /// </summary>
        bool flushed;

        long position;
        long length;

        CONAPI_FILE_INFO fileInfo;
        SymbianPath folder;


        /// <summary>
        /// Opens a handle and, for file paths, reads the file's information. If that lookup fails,
        /// the handle is closed unless access is WriteOnly, and write-only access keeps it. A
        /// folder path always closes the handle. Read-only streams load the data immediately.
        /// </summary>
        public SymbianFileStream(string deviceSn, string filePath,
            FileStreamAccess fileAccess)
        {
            this.deviceSn = deviceSn;
            this.filePath = filePath;
            this.fileAccess = fileAccess;

            int connectPref = 16;

            fileInfo = new CONAPI_FILE_INFO();
            fileInfo.pstrName = filePath;

            int hr = CONAFileSystem.CONAOpenFS(deviceSn, ref connectPref, out handle, ref deviceId);
            if (hr == 0)
            {
                folder = new SymbianPath(filePath);
                if (!folder.IsFolder)
                {
                    IntPtr fileInfoPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(CONAPI_FILE_INFO)));
                    Marshal.StructureToPtr(fileInfo, fileInfoPtr, false);
                    hr = CONAFileSystem.CONAGetFileInfo(handle, folder.File, fileInfoPtr, folder.Folder);
                    if (hr != 0 && fileAccess != FileStreamAccess.WriteOnly)
                    {
                        CONAFileSystem.CONACloseFS(handle);
                        handle = IntPtr.Zero;
                    }

                    // Read back even after a failed lookup, so length comes from whatever the
                    // buffer then holds.
                    fileInfo = (CONAPI_FILE_INFO)Marshal.PtrToStructure(fileInfoPtr, typeof(CONAPI_FILE_INFO));
                    CONAFileSystem.CONAFreeFileInfoStructure(fileInfoPtr);
                    Marshal.FreeCoTaskMem(fileInfoPtr);

                    length = fileInfo.iFileSize;

                    if (fileAccess == FileStreamAccess.ReadOnly)
                        BeginReadData();
                }
                else
                {
                    CONAFileSystem.CONACloseFS(handle);
                    handle = IntPtr.Zero;
                }
            }

        }

        /// <summary>
        /// Disposal does not stop at a failed upload; it finishes releasing everything first.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Buffered writes are sent first so they reach the device while the handle is still
            // open.
            bool saved = this.EndWrite();

            if (this.writeBufferStream != null)
                this.writeBufferStream.Close();

            if (fileData != IntPtr.Zero)
            {
                CONAFileSystem.CONAFreeFileDataMemory(fileData);
                fileData = IntPtr.Zero;
            }

            if (handle != IntPtr.Zero)
            {
                CONAFileSystem.CONACloseFS(handle);
                handle = IntPtr.Zero;
            }

            base.Dispose(disposing);

            // The exception is raised after all cleanup, so a failed upload still frees the native
            // memory and the handle.
            if (!saved)
                throw new IOException("Failed to write data to device");
        }

        /// <summary>
        /// A second Flush with no writes in between sends nothing, because EndWrite checks the
        /// flushed flag.
        /// </summary>
        public override void Flush()
        {
            if (!this.EndWrite())
                throw new IOException("Failed to write data to device");
        }

        /// <summary>
        /// Loads the file once and caches the outcome. dataRead ends up as the success of
        /// CONAReadFile, so a failed read is retried on the next call. It returns false when the
        /// stream cannot read.
        /// </summary>
        bool BeginReadData()
        {
            if (!dataRead && this.CanRead)
            {
                dataRead = true;

                int hr = CONAFileSystem.CONAReadFile(handle, ref fileInfo, out fileData, 0, folder.Folder);
                dataRead = hr == 0;

                return dataRead;
            }

            return dataRead;
        }

        /// <summary>
        /// Copies from the native buffer at the current position and clamps to the bytes left. With
        /// length 100, position 90 and count 20, it copies 10 bytes; at the end it returns 0. It
        /// returns -1 when the data could not be loaded.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (BeginReadData())
            {
                int len = count;
                if (position + count > length)
                {
                    len = (int)(length - position);
                }

                if (len > 0)
                {
                    // The native pointer is offset by the position to reach the bytes still
                    // unread.
                    Marshal.Copy(fileData + (int)position, buffer, offset, len);
                    position += len;
                }

                return len;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Starts the write buffer with capacity length. When the file already has content, that
        /// content is loaded and copied in so unwritten regions are kept.
        /// </summary>
        bool BeginWrite()
        {
            if (this.CanWrite)
            {
                writeBufferStream = new MemoryStream((int)length);
                // Existing content is copied in first so a partial write keeps the rest of the file.
                if (fileInfo.iFileSize > 0 && BeginReadData())
                {
                    byte[] existing = new byte[fileInfo.iFileSize];
                    Marshal.Copy(fileData, existing, 0, existing.Length);
                    writeBufferStream.Write(existing, 0, existing.Length);
                }
                dataWritn = true;
            }

            return false;
        }

        /// <summary>
        /// Sets the file size to the buffer's length and pins the buffer's underlying array for the
        /// native write. GetBuffer may return more bytes than Length, and iFileSize limits what is
        /// sent. It returns true when there is nothing to send.
        /// </summary>
        unsafe bool EndWrite()
        {
            // The flushed flag blocks a repeated upload until more data is written.
            if (dataWritn && !flushed)
            {
                flushed = true;

                this.fileInfo.iFileSize = (uint)writeBufferStream.Length;

                fixed (byte* p = writeBufferStream.GetBuffer())
                {
                    int hr = CONAFileSystem.CONAWriteFile(handle, ref fileInfo, new IntPtr(p), this.folder.Folder);
                    return hr == 0;
                }
            }

            return true;
        }

        /// <summary>
        /// Writes into the memory buffer at the local position; MemoryStream grows as needed.
        /// Nothing happens when the stream cannot write. The device sees the data only at Flush or
        /// Dispose.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            if (CanWrite)
            {
                if (writeBufferStream == null)
                    BeginWrite();

                writeBufferStream.Position = position;
                writeBufferStream.Write(buffer, offset, count);
                flushed = false;

                position += count;
            }
        }

        /// <summary>
        /// Negative targets clamp to 0. Targets past the end clamp only for streams that cannot
        /// write. With length 50, Seek(10, End) gives 50 when read-only and 60 when writable.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            if (!CanSeek)
            {
                throw new InvalidOperationException("This stream not support seek");
            }

            long newPos = position;
            switch (origin)
            {
                case SeekOrigin.Begin:
                    newPos = offset;
                    break;
                case SeekOrigin.Current:
                    newPos += offset;
                    break;
                case SeekOrigin.End:
                    newPos = length + offset;
                    break;
            }

            if (newPos < 0)
            {
                newPos = 0;
            }
            else if (newPos > length)
            {
                if (!CanWrite)
                    newPos = length;
            }

            position = newPos;

            return position;
        }

        /// <summary>
        /// Changes only the local length; neither the device file nor the write buffer is touched.
        /// </summary>
        public override void SetLength(long value)
        {
            length = value;
        }

        /// <summary>
        /// Requires a live handle and an access mode that includes reading.
        /// </summary>
        public override bool CanRead
        {
            get
            {
                return handle != IntPtr.Zero && 
                    (fileAccess == FileStreamAccess.ReadOnly || 
                   fileAccess == FileStreamAccess.ReadAndWrite);
            }
        }

        /// <summary>
        /// Requires a live handle and an access mode that includes writing.
        /// </summary>
        public override bool CanWrite
        {
            get
            {
                return handle != IntPtr.Zero &&
                    (fileAccess == FileStreamAccess.ReadAndWrite ||
                    fileAccess == FileStreamAccess.WriteOnly);
            }
        }

        public override bool CanSeek
        {
            get { return handle != IntPtr.Zero; }
        }

        public override long Position
        {
            get
            {
                return position;
            }
            // Setting the position goes through Seek, so the same clamping rules apply.
            set
            {
                this.Seek(value, SeekOrigin.Begin);
            }
        }

        public override long Length
        {
            get { return length; }
        }
    }
}
