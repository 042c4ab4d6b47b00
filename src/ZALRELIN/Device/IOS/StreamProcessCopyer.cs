/*
 * Copies one stream into another in fixed-size chunks while reporting whole-percent progress to an
 * IProgress and honouring its abort flag. Afterwards it can optionally fire the progress object's
 * completion and a callback. Neither stream is closed or disposed here, so the caller keeps
 * ownership of both.
 */
using System;
using System.IO;
using ZALRELIN.Device;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS
{
    internal class StreamProcessCopyer
    {
        #region Fields
        public const int DefaultBufferSize = 1024 * 1024;
        Stream srcStream;
        Stream destStream;
        IProgress progress;
        SyncCompletedHandler complete;
        int bufferSize;
        bool invokeComplete = true;
        #endregion

        #region Constructors
        public StreamProcessCopyer(Stream srcStream, Stream destStream, IProgress progress, SyncCompletedHandler complete, int bufferSize, bool invokeComplete)
        {
            if (srcStream == null)
                throw new ArgumentNullException("srcStream");
            if (destStream == null)
                throw new ArgumentNullException("destStream");
            if (progress == null)
                throw new ArgumentNullException("controller");
            if (bufferSize <= 0)
                throw new ArgumentNullException("bufferSize");

            this.srcStream = srcStream;
            this.destStream = destStream;
            this.progress = progress;
            this.complete = complete;
            this.bufferSize = bufferSize;
            this.invokeComplete = invokeComplete;
        }

        public StreamProcessCopyer(Stream srcStream, Stream destStream, IProgress progress, SyncCompletedHandler complete, int bufferSize)
            : this(srcStream, destStream, progress, complete, bufferSize, true)
        {
        }
        #endregion

        #region Public methods

        public void Excute()
        {
            // The result starts as Completed and is overwritten only by a cancel or a caught
            // exception, so it reflects this run alone.
            progress.SyncResult = SyncResult.Completed;
            progress.ErrorText = string.Empty;

            byte[] buffer = new byte[bufferSize];
            int count;
            int uiPercent = 0;
            long current = 0;
            try
            {
                long total = srcStream.Length;
                while ((count = srcStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    current += count;
                    // The abort flag is read under SyncRoot after a chunk is read but before it is
                    // written, so a cancelled copy stops without writing that chunk.
                    lock (progress.SyncRoot)
                    {
                        if (progress.UserAbort)
                        {
                            progress.SyncResult = SyncResult.Canceled;
                            break;
                        }
                    }

                    destStream.Write(buffer, 0, count);

                    // Percent is bytes read over srcStream.Length, capped at 100 and reported only
                    // when it rises. For example, 4 MB with the 1 MB default buffer reports 25,
                    // 50, 75 and then 100.
                    int percent = Math.Min((int)(current * 1.0 / total * 100), 100);
                    if (percent > uiPercent)
                    {
                        progress.OnProgress(percent);
                        uiPercent = percent;
                    }
                }
                destStream.Flush();
            }
            catch (Exception ex)
            {
                // Any exception from Length, a read, a write or the flush is logged and turned
                // into Failed with a fixed error text instead of being rethrown.
                Loger.WriteLine(string.Format("Stream Copy Exception:{0}", ex.Message), LogLevel.Error);
                progress.SyncResult = SyncResult.Failed;
                progress.ErrorText = "Read Stream or Write Error";
            }

            // With invokeComplete set, 100 percent and completion are reported even after a cancel
            // or failure, and the callback gets the final result and error text.
            if (invokeComplete)
            {
                progress.OnProgress(100);
                progress.FireComplete();
                if (complete != null)
                    complete(this, new SyncCompletedEventArgs(null, progress.SyncResult, 0, progress.ErrorText));
            }
        }
        #endregion
    }
}
