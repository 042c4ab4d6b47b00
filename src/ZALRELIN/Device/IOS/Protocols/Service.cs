/*
 * Base for a connection to one named device service. Starting opens a fresh Session from the
 * device id, asks it to start the service by name, and keeps the returned AppleSocket. Every send
 * and receive overload then forwards to that socket as a plist array, dictionary or list in a
 * given or binary format, or as raw bytes. Stop raises the Stoped event if the service had been
 * started, closes the socket and clears the started flag, and Dispose calls Stop. Derived classes
 * hook in through the virtual Start(session, …), OnStarted and OnStoped.
 */
using System;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// Base protocol for designing a class which communicate with iDevice.
    /// </summary>
    public class Service : IDisposable
    {
        /// <summary>
        /// A null id turns every start path into a no-op: the public Start returns false and the
        /// internal one reports DeviceDisconnected.
        /// </summary>
        protected readonly AMDeviceId id;
        /// <summary>
        /// Assigned only by a start, through its out parameter, and null until then, so the send
        /// and receive methods need a started service. Stop closes the socket but keeps the
        /// reference, while Dispose clears it.
        /// </summary>
        private AppleSocket socket;
        private string name;
        private bool started;
        /// <summary>
        /// Copied onto the socket at start, so changing WriteLog afterwards does not reach a socket
        /// that is already open.
        /// </summary>
        private bool writelog = false;

        /// <summary>
        /// Initialize instance of the class Service and bind to the instance service
        /// </summary>
        /// <param name="device">
        /// iDevice instance
        /// </param>
        /// <param name="name">
        /// Name of service.
        /// </param>
        public Service(AMDevice device, string name) : this(device.Id, name) { }

        public Service(AMDeviceId id, string name)
        {
            this.id = id;
            this.name = name; 
            // Debug-level logging turns socket logging on by default for each new service.
            if (Loger.Contain(LogLevel.Debug))
            {
                WriteLog = true; 
            }
        }

        /// <summary>
        /// Release the _hService resource.
        /// </summary>
        ~Service()
        {
            // Dispose(false) releases nothing, so the socket is closed only through Dispose or
            // Stop.
            Dispose(false);
        }

        /// <summary>
        /// Releases all resource used by this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resource.
        /// </summary>
        /// <param name="disposing">
        /// <b>true</b> to release both managed and unmanaged resource; <b>false</b> 
        /// to release unmanaged resource.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stop();
                this.socket = null;
            }
        }

        /// <summary>
        /// Override point for derived services. It starts only when the service is not already
        /// connected, and it throws ServiceStartException on failure because it asks StartInternal
        /// to throw. When the service is already started, it returns the stored flag.
        /// </summary>
        protected virtual bool Start(Session session, bool sendEscrowBag)
        {
            if (!this.Started && id != null)
            {
                return StartInternal(session, sendEscrowBag, true, true) == LockdownErrorCode.Success;
            }
            return this.started;
        }

        /// <summary>
        /// Core start step that asks the session to start the service and attaches the escrow bag
        /// when requested. A null id or session yields Undefined. On failure the message is logged
        /// as error or info and optionally thrown, and an EscrowFailure first marks the escrow bag
        /// as invalid on the id.
        /// </summary>
        private LockdownErrorCode StartInternal(Session session, bool sendEscrowBag, bool throwException, bool errorLog)
        {
            LockdownErrorCode status = LockdownErrorCode.Undefined;
            if (id != null && session != null)
            {
                status = session.StartService(this.name, sendEscrowBag, out this.socket);
                if (this.socket != null)
                {
                    // Set whenever a socket came back, before the status is examined.
                    this.socket.WriteLog = writelog;
                }
                if (status != LockdownErrorCode.Success)
                {
                    if (status == LockdownErrorCode.EscrowFailure)
                    {
                        id.InvalidEscrowBag();
                    }
                    string message = string.Format("Could not start Service '{0}', Error Code = {1}", this.name, LockdownClient.StringFromErrorCode(status));
                    if (errorLog)
                    {
                        Loger.Error(message);
                    }
                    else
                    {
                        Loger.Info(message);
                    }
                    if (throwException)
                    {
                        throw new ServiceStartException(message, this.name, (int)status);
                    }
                }
            }
            return status;
        }

        protected virtual void OnStarted()
        {
        }

        protected virtual void OnStoped()
        {
            // Copies the delegate before the null check so that a handler removed in between
            // cannot cause a null invocation.
            var func = Stoped;
            if (func != null)
            {
                func(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Variant for internal callers that opens its own session, which is disposed once the
        /// start returns. With throwExeception false, any exception becomes a logged
        /// InvalidPairRecord. This variant neither sets the started flag nor calls OnStarted.
        /// </summary>
        internal LockdownErrorCode StartInternal(bool sendEscrowBag, bool throwExeception, bool errorLog = true)
        {
            if (id != null)
            {
                try
                {
                    using (var session = id.NewSession)
                    {
                        return StartInternal(session, sendEscrowBag, throwExeception, errorLog);
                    }
                }
                catch (Exception ex)
                {
                    if (throwExeception)
                    {
                        throw;
                    }
                    Loger.Write(ex);
                    return LockdownErrorCode.InvalidPairRecord;
                }
            }
            return LockdownErrorCode.DeviceDisconnected;
        }

        private bool StartIt()
        {
            // The session only brokers the start and is disposed right after it, which stops its
            // lockdown session. The service socket obtained through it is kept and used
            // afterwards.
            using (var session = id.NewSession)
            {
                this.started = Start(session, false);
            }
            // OnStarted runs only after Start reported success.
            if (this.started)
            {
                OnStarted();
            }
            return this.started;
        }

        public bool Start()
        {
            // Checks Started rather than the raw flag, so a service whose socket has disconnected
            // is started again with a new socket.
            if (!this.Started && id != null)
            {
                StartIt();
            }
            return this.started;
        }

        public virtual void Stop()
        {
            // The event fires only for a started service, so a second Stop call does not raise it
            // again.
            if (this.started)
            {
                OnStoped();
            }
            // A local copy, so the null check and Close act on the same reference.
            var socket = this.socket;
            if (socket != null)
            {
                socket.Close();
            }
            this.started = false;
        }

        /// <summary>
        /// Send single integer to _hService
        /// </summary>
        /// <param name="value">
        /// Integer value to send.
        /// </param>
        /// <returns>
        /// Whether the value was sent.
        /// </returns>
        public bool Send(uint value)
        {
            return Socket.Send(value);
        }

        /// <summary>
        /// Receive data from _hService
        /// </summary>
        /// <param name="value">
        /// Received value.
        /// </param>
        /// <returns>
        /// Whether a value was received.
        /// </returns>
        public bool Receive(out uint value)
        {
            return Socket.Receive(out value, 0);
        }

        /// <summary>
        /// Send value in array with packet format to _hService
        /// </summary>
        /// <param name="format">
        /// Format of packet.
        /// </param>
        /// <param name="values">
        /// Values to send.
        /// </param>
        /// <returns>
        /// Whether the packet was sent.
        /// </returns>
        public bool SendArrayPacket(NSPropertyListFormat format, params object[] values)
        {
            // The values become one plist array that is sent in the given format.
            NSArray array = new NSArray(values);
            return SendPacket(array, format);
        }

        public bool SendPacket(NSArray array, NSPropertyListFormat format)
        {
            return Socket.SendPacket(array, format);
        }

        public bool SendPacket(NSDictionary dict, NSPropertyListFormat format)
        {
            return Socket.SendPacket(dict, format);
        }

        public bool SendPacket(NSPropertyList properyList, NSPropertyListFormat format)
        {
            return Socket.SendPacket(properyList, format);
        }

        public bool SendBinaryPacket(params object[] values)
        {
            NSArray array = new NSArray(values);
            return SendBinaryPacket(array);
        }

        public bool SendBinaryPacket(NSArray array)
        {
            return Socket.SendPacket(array, NSPropertyListFormat.Binary);
        }

        public bool SendBinaryPacket(NSDictionary dict)
        {
            return Socket.SendPacket(dict, NSPropertyListFormat.Binary);
        }

        public bool SendBinaryPacket(NSPropertyList properyList)
        {
            return Socket.SendPacket(properyList, NSPropertyListFormat.Binary);
        }

        public bool SendPacket(byte[] buffer)
        {
            return Socket.SendPacket(buffer, 0, buffer.Length);
        }

        public bool SendPacket(byte[] buffer, int offset, int count)
        {
            return Socket.SendPacket(buffer, offset, count);
        }

        public bool SendRawPacket(byte[] buffer, int timeout = 0)
        {
            return Socket.SendRawPacket(buffer, 0, buffer.Length, timeout);
        }

        public bool SendRawPacket(byte[] buffer, int offset, int count, int timeout = 0)
        {
            return Socket.SendRawPacket(buffer, offset, count, timeout);
        }

        public bool ReceivePacket(out byte[] buffer)
        {
            return Socket.ReceivePacket(out buffer, 0);
        }

        public int ReceivePacket(byte[] buffer, int offset, int count, out int remainder)
        {
            return Socket.ReceivePacket(buffer, offset, count, out remainder);
        }

        public bool ReceivePacket(out NSPropertyList plist)
        {
            return Socket.ReceivePacket(out plist, NSPropertyListFormat.Default, 0);
        }

        public bool ReceivePacket(out NSDictionary dict)
        {
            return Socket.ReceivePacket(out dict, NSPropertyListFormat.Default, 0);
        }

        public bool ReceivePacket(out NSArray array)
        {
            return Socket.ReceivePacket(out array, NSPropertyListFormat.Default, 0);
        }

        public bool ReceivePacket(out NSPropertyList props, NSPropertyListFormat format)
        {
            return Socket.ReceivePacket(out props, format, 0);
        }

        public bool ReceivePacket(out NSDictionary dict, NSPropertyListFormat format)
        {
            return Socket.ReceivePacket(out dict, format, 0);
        }

        public bool ReceivePacket(out NSArray array, NSPropertyListFormat format)
        {
            return Socket.ReceivePacket(out array, format, 0);
        }

        public bool ReceiveBinaryPacket(out NSPropertyList plist)
        {
            return ReceivePacket(out plist, NSPropertyListFormat.Binary);
        }

        public bool ReceiveBinaryPacket(out NSDictionary dict)
        {
            return ReceivePacket(out dict, NSPropertyListFormat.Binary);
        }

        public bool ReceiveBinaryPacket(out NSArray array)
        {
            return ReceivePacket(out array, NSPropertyListFormat.Binary);
        }

        /// <summary>
        /// Id of the device the service belongs to.
        /// </summary>
        public AMDeviceId Id
        {
            get { return this.id; }
        }

        public string Name
        {
            get { return this.name; }
        }

        /// <summary>
        /// Socket for _hService.
        /// </summary>
        public AppleSocket Socket
        {
            get { return this.socket; }
        }

        /// <summary>
        /// Stream for _hService.
        /// </summary>
        public Stream Stream
        {
            get { return this.socket.Stream; }
        }

        /// <summary>
        /// It indicate wether the service is started and connected.
        /// </summary>
        public bool Started
        {
            // Needs the flag, a socket and a live connection, so it turns false when the
            // connection drops, even without Stop.
            get { return this.started && this.socket != null && this.socket.Connected; }
            protected set { this.started = value; }
        }

        public bool WriteLog
        {
            get { return writelog; }
            set { writelog = value; }
        }

        public event EventHandler Stoped;

    }
}
