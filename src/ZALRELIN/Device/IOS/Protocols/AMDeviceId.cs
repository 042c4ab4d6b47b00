using System;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// A device as the multiplexer service lists it (its id, product id, serial number and
    /// location), with the pairing state the host keeps for it: the pair record, the host id and
    /// the system BUID that lockdown sessions are started with.
    /// </summary>
    public class AMDeviceId : IDisposable
    {
        private readonly int id;
        private readonly ushort productId;
        private readonly string psn;
        private readonly int locationId;
        private string udid;
        private string hostId;
        private PairRecordData pairRecord;
        private bool pairRecordLoaded;
        private bool needSendEscrowBag;
        private readonly object syncObject = new object();

        private static string systemBuid;
        private static readonly object buidSyncObject = new object();

        public AMDeviceId(int deviceId, ushort productId, string serialNumber, int locationId)
        {
            this.id = deviceId;
            this.productId = productId;
            // The serial number the multiplexer reports is the device's UDID.
            this.psn = (serialNumber ?? string.Empty).TrimEnd('\0');
            this.udid = this.psn;
            this.locationId = locationId;
        }

        public void Dispose()
        {
            lock (this.syncObject)
            {
                this.pairRecord = null;
                this.pairRecordLoaded = false;
            }
        }

        /// <summary>
        /// The multiplexer's id of the device, used to connect to its ports.
        /// </summary>
        public int Id
        {
            get { return this.id; }
        }

        /// <summary>
        /// The serial number the multiplexer reports; pair records are kept under it.
        /// </summary>
        public string PSN
        {
            get { return this.psn; }
        }

        public string UDID
        {
            get { return this.udid; }
            set { this.udid = string.IsNullOrEmpty(value) ? this.psn : value; }
        }

        /// <summary>
        /// The pair record of this device: read once from the host's store, then the one made by
        /// the last pairing. Null when the device was never paired with this host.
        /// </summary>
        public PairRecordData PairRecord
        {
            get
            {
                lock (this.syncObject)
                {
                    if (!this.pairRecordLoaded)
                    {
                        this.pairRecordLoaded = true;
                        this.pairRecord = UserPref.ReadPairRecord(this.psn);
                    }
                    return this.pairRecord;
                }
            }
            set
            {
                lock (this.syncObject)
                {
                    this.pairRecordLoaded = true;
                    this.pairRecord = value;
                }
            }
        }

        /// <summary>
        /// Whether a usable pair record is at hand.
        /// </summary>
        public bool HavePairedRecord
        {
            get
            {
                PairRecordData record = this.PairRecord;
                return record != null && record.CheckValidate();
            }
        }

        /// <summary>
        /// Whether the device accepted the pair record (a Pair or ValidatePair succeeded).
        /// </summary>
        public bool HasPaired
        {
            get
            {
                PairRecordData record = this.PairRecord;
                return record != null && record.HasPaired;
            }
        }

        /// <summary>
        /// The host id sessions are started with: the pair record's, or one made for a new
        /// pairing.
        /// </summary>
        public string HostID
        {
            get
            {
                PairRecordData record = this.PairRecord;
                if (record != null && !string.IsNullOrEmpty(record.HostID))
                {
                    return record.HostID;
                }
                lock (this.syncObject)
                {
                    if (string.IsNullOrEmpty(this.hostId))
                    {
                        this.hostId = GuidHelper.ToUUIDString(Guid.NewGuid());
                    }
                    return this.hostId;
                }
            }
        }

        /// <summary>
        /// The host's system BUID: the multiplexer's or the stored one, else a new one that is
        /// stored. The device's own untrusted BUID replaces it when pairing.
        /// </summary>
        public string SystemBuid
        {
            get
            {
                lock (buidSyncObject)
                {
                    if (string.IsNullOrEmpty(systemBuid))
                    {
                        string buid;
                        if (!UserPref.ReadSystemBuid(out buid) || string.IsNullOrEmpty(buid))
                        {
                            buid = UserPref.GenerateSystemBuid();
                            UserPref.SaveSystemBuid(buid);
                        }
                        systemBuid = buid;
                    }
                    return systemBuid;
                }
            }
            set
            {
                lock (buidSyncObject)
                {
                    systemBuid = value;
                }
            }
        }

        /// <summary>
        /// Whether services that need it are started with the escrow bag (set from the OS
        /// version).
        /// </summary>
        public bool NeedSendEscrowBag
        {
            get { return this.needSendEscrowBag; }
            set { this.needSendEscrowBag = value; }
        }

        /// <summary>
        /// A started lockdown session; the caller disposes it. Throws SessionStartException when
        /// the session cannot be started.
        /// </summary>
        public Session NewSession
        {
            get
            {
                Session session = new Session(this);
                LockdownErrorCode code;
                try
                {
                    code = session.Start();
                }
                catch
                {
                    session.Dispose();
                    throw;
                }
                if (code != LockdownErrorCode.Success)
                {
                    session.Dispose();
                    throw new SessionStartException(string.Format("Could not start session with {0}, Error Code = {1}",
                        StringUtils.AndroidTrimLength(this.psn, 4, true), LockdownClient.StringFromErrorCode(code)), (int)code);
                }
                return session;
            }
        }

        /// <summary>
        /// The escrow bag was refused: it is dropped and the record marked for a new Pair, which
        /// brings a new bag.
        /// </summary>
        public void InvalidEscrowBag()
        {
            PairRecordData record = this.PairRecord;
            if (record != null)
            {
                record.EscrowBag = null;
                record.HasPaired = false;
            }
        }

        /// <summary>
        /// The device does not know the host id: the record made with it is dropped and a new id
        /// is made for the next pairing.
        /// </summary>
        public void InvalidHostID()
        {
            lock (this.syncObject)
            {
                this.hostId = null;
                this.pairRecord = null;
                this.pairRecordLoaded = true;
            }
        }

        /// <summary>
        /// The record could not be used (SSL or session failure): it is marked invalid, so the
        /// next Pair makes a new one.
        /// </summary>
        public void InvalidPairRecord()
        {
            PairRecordData record = this.PairRecord;
            if (record != null)
            {
                record.Invalid();
            }
        }

        internal void OnPaired()
        {
            PairRecordData record = this.PairRecord;
            if (record != null)
            {
                record.HasPaired = true;
            }
            EventHandler handler = this.Paired;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        internal void OnUnPaired()
        {
            this.PairRecord = null;
            EventHandler handler = this.UnPaired;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public event EventHandler Paired;

        public event EventHandler UnPaired;

        public override string ToString()
        {
            return string.Format("{0} ({1})", this.psn, this.id);
        }
    }
}
