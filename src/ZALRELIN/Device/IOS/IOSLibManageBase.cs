using System;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Base of the managers of a device's media library. Reads run on the device's media read
    /// scheduler and writes on its media write transaction, so one library is never read and
    /// written at the same time; the transaction members let a transfer batch the writes.
    /// </summary>
    internal abstract class IOSLibManageBase : IDisposable
    {
        /// <summary>
        /// Number of writes a transfer commits in one batch.
        /// </summary>
        private const int DefaultBatchCount = 50;

        protected internal readonly PodDevice device;
        private bool disposed;

        protected IOSLibManageBase(PodDevice device)
        {
            if (device == null)
                throw new ArgumentNullException("device");
            this.device = device;
        }

        public PodDevice Device
        {
            get { return device; }
        }

        /// <summary>
        /// The media database of the device.
        /// </summary>
        public IMediaDB MediaDB
        {
            get { return device.BaseDevice == null ? null : device.BaseDevice.MediaDB; }
        }

        public IAsyncTaskScheduler ReadConn
        {
            get { return device.MediaReadConn; }
        }

        public Transaction WriteConn
        {
            get { return device.MediaWriteConn; }
        }

        #region IMobileTransaction

        public bool InTransaction
        {
            get { return WriteConn.InTransaction; }
        }

        public int BatchCount
        {
            get { return DefaultBatchCount; }
        }

        /// <summary>
        /// Writes queued from now on wait for Commit.
        /// </summary>
        public bool BeginTransaction()
        {
            WriteConn.Begin();
            return true;
        }

        /// <summary>
        /// Drops the writes queued since BeginTransaction.
        /// </summary>
        public void Rollback()
        {
            WriteConn.Rollback();
        }

        /// <summary>
        /// Runs the queued writes, batchCount at a time.
        /// </summary>
        public IAsyncTask Commit(int batchCount, SyncCompletedHandler completed, object userState)
        {
            return WriteConn.Commit(batchCount, completed, userState);
        }

        #endregion

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            if (disposing && WriteConn.InTransaction)
            {
                WriteConn.Rollback();
            }
        }
    }
}
