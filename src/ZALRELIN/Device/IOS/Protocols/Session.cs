/*
 * Owns one LockdownClient for a device id and manages its session. Start connects and then opens a
 * session with the id's host ID, and does nothing once the session is started. Service starts and
 * value reads and writes all forward to that client. Stop ends the session and closes the
 * connection but keeps the client, while Dispose also drops it, after which Client returns null.
 */
using System;
using ZALRELIN.Common;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Protocols
{
    public class Session : IDisposable
    {
        private AMDeviceId id;
        private LockdownClient lockdown;
        private bool started;

        /// <summary>
        /// Initialize instance of the Session class
        /// </summary>
        /// <param name="id">
        /// AMDeviceId
        /// </param>
        public Session(AMDeviceId id)
        {
            this.id = id; 
            this.lockdown = new LockdownClient(id); 
        }

        /// <summary>
        /// The destructor of Session
        /// </summary>
        ~Session()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stop();
                lockdown = null;
            }
        }

        /// <summary>
        /// Stop Session
        /// </summary>
        public void Stop()
        {
            // A local copy, so the check and both calls use one reference even if Dispose clears
            // the field meanwhile. The client stays assigned, so Start can connect it again later.
            var lockdown = this.lockdown;
            if (lockdown != null)
            {
                lockdown.StopSession();
                lockdown.Close();
            }
            this.started = false;
        }

        /// <summary>
        /// Start Session
        /// </summary>
        /// <returns>
        /// Error code, 0 is success.
        /// </returns>
        public LockdownErrorCode Start()
        {
            // This public start lets StartSession exceptions propagate.
            return StartInternal(false);
        }

        /// <summary>
        /// When already started, returns Success without touching the connection. A null id returns
        /// Undefined, and a failed AutoConnect returns its own code with no session started. Only
        /// StartSession is inside the try, and an exception there marks the pair record invalid and
        /// is rethrown unless handleException is true.
        /// </summary>
        internal LockdownErrorCode StartInternal(bool handleException)
        {
            LockdownErrorCode status = LockdownErrorCode.Undefined;
            if (this.started)
            {
                return LockdownErrorCode.Success;
            }
            if (!this.started && this.id != null)
            {
                status = lockdown.AutoConnect();
                if (status == LockdownErrorCode.Success)
                {
                    try
                    {
                        status = lockdown.StartSession(id.HostID);
                        if (status == LockdownErrorCode.Success)
                        {
                            this.started = true;
                        }
                    }
                    catch (Exception)
                    {
                        id.InvalidPairRecord();
                        if (!handleException)
                        {
                            throw;
                        }
                        // With handleException true, the session is stopped, the connection is
                        // reopened without a session, and InvalidPairRecord is returned instead of
                        // throwing.
                        Stop();
                        lockdown.AutoConnect();
                        return LockdownErrorCode.InvalidPairRecord;
                    }
                }
            }
            return status;
        }

        /// <summary>
        /// Star service
        /// </summary>
        /// <param name="serviceName">
        /// Name of service
        /// </param>
        /// <returns>
        /// Error code, 0 is success.
        /// </returns>
        public LockdownErrorCode StartService(string serviceName, bool sendEscrowBag, out AppleSocket service)
        {
            // The escrow bag is sent only when requested. Service keeps the returned socket after
            // disposing this session.
            return lockdown.StartServiceWithEscrowBag(serviceName, sendEscrowBag, out service);
        }

        internal NSPropertyList GetValues(string domain)
        {
            // Forwards an empty key for the given domain.
            return GetValues(domain, string.Empty);
        }

        internal NSPropertyList GetValues(string domain, string key)
        {
            return new NSPropertyList(lockdown.GetValue(domain, key));
        }

        internal NSDictionary GetDictValue(string domain)
        {
            return GetDictValue(domain, string.Empty);
        }

        /// <summary>
        /// Wraps the raw value for the domain and key in a property list and returns its dictionary
        /// content.
        /// </summary>
        internal NSDictionary GetDictValue(string domain, string key)
        {
            NSPropertyList props = GetValues(domain, key);
            if (props != null)
            {
                return props.ContentDict;
            }
            return null;
        }

        internal object GetValue(string domain, string key)
        {
            return lockdown.GetValue(domain, key);
        }

        internal LockdownErrorCode RemoveValue(string domain, string key)
        {
            return lockdown.RemoveValue(domain, key);
        }

        internal LockdownErrorCode SetValue(string domain, string key, string value)
        {
            return lockdown.SetValue(domain, key, value);
        }

        internal LockdownErrorCode SetValue(string domain, string key, int value)
        {
            return lockdown.SetValue(domain, key, value);
        }

        internal LockdownErrorCode SetValue(string domain, string key, double value)
        {
            return lockdown.SetValue(domain, key, value);
        }

        internal LockdownErrorCode SetValue(string domain, string key, bool value)
        {
            return lockdown.SetValue(domain, key, value);
        }

        internal LockdownErrorCode SetValue(string domain, string key, NSDictionary value)
        {
            return lockdown.SetValue(domain, key, value);
        }

        internal LockdownErrorCode SetValue(string domain, string key, NSArray value)
        {
            return lockdown.SetValue(domain, key, value);
        }

        internal LockdownErrorCode SetValue(string domain, string key, object value)
        {
            return lockdown.SetValue(domain, key, value);
        }
         
        /// <summary>
        /// Whether session is started.
        /// </summary>
        public bool Started
        {
            get { return started; }
        }

        /// <summary>
        /// Get lockdown, will be null if session have been stopped
        /// </summary>
        public LockdownClient Client
        {
            get { return lockdown; }
        }

    }
}
