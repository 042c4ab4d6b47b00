/*
 * Presents a Symbian phone as an IMobileDevice over a SymbianUSBConnection. The constructor hooks
 * the connection's final-connect event and creates the device info plus the contact, SMS, storage
 * and statistics helpers. When that event fires, OnFinalConnect keeps trying to open an SDK
 * session and load device info until the connection can be marked Connected. The file, video,
 * music and photo managers are created on demand and all share one FileManager instance. Features
 * the class does not provide either return null or throw, and disposing the device disposes the
 * connection once.
 */
using System;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Connection;

namespace ZALRELIN.Device.Symbian
{
	internal class SymbianDevice : IMobileDevice, IDisposable
	{
		#region Fields
		
		private SymbianUSBConnection connection;
		
		private bool isDisposed;
		
		private ContactManager contactManager;
		
		#endregion
		
		#region Constructors
		
		public SymbianDevice(SymbianUSBConnection connection)
		{
			this.connection = connection;
			
			// Removing the handler before adding it means this instance's handler is attached at
			// most once.
			connection.FinalConnection -= this.OnFinalConnect;
			connection.FinalConnection += this.OnFinalConnect;
			
			// OnFinalConnect reads this object's Id and PSN, so the handler depends on deviceInfo
			// being set here.
			deviceInfo = new SymbianDeviceInfo(this, connection.DeviceInfo);
			
			contactManager = new ContactManager(this);
			smsManager = new SMSManager(this);
			storageInfo = new StorageSpaceInfos(this);
			
			statistics = new Statistics(this);
		}
		
		[SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly")]
		~SymbianDevice()
		{
			// Disposes the connection here if Dispose was never called.
			if (!isDisposed)
			{
				this.Dispose();
			}
		}
		
		#endregion
		
		#region Methods

		public void Dispose()
		{
			if (!isDisposed)
			{
				// The flag is set before the connection is disposed, so repeated calls, including
				// the one from the finalizer, dispose it only once.
				isDisposed = true;
				
				connection.Dispose();
			}
		}
		
		/// <summary>
		/// Makes up to 30 attempts. Each attempt reports the StartSession step and, unless the task
		/// is cancelled, opens an SDK session with the device Id and PSN, then runs the device-info
		/// load as the LoadInfo step. The status becomes Connected and the loop ends only when that
		/// load succeeds; every other attempt is followed by exec.Sleep(3000). If all 30 attempts
		/// fail, this handler leaves e.Status as it found it.
		/// </summary>
		private void OnFinalConnect(object sender, DeviceConnectionEventArgs e)
		{
			IAsyncTaskExecution exec = e.Task;
			
			for (int i=0; i<30; i++)
			{
				exec.OnStepChanging("StartSession", TaskStep.Step60);
				
				// When the task is cancelled, the connect call is skipped, but the loop still
				// sleeps and goes on counting toward 30.
				if (!e.Task.IsCancelled)
				{
					if (connection.SDK.Connect(deviceInfo.Id, deviceInfo.PSN))
					{
						exec.OnStepChanged(80, 0.1);
						// Load is called with null arguments. exec runs the returned task, and its
						// boolean result decides whether the device counts as Connected.
						var task = deviceInfo.Load(null, null);
						if (exec.ExecuteTask(task, "LoadInfo", TaskStep.Step100, 0.2))
						{
							e.Status = DeviceConnectionStatus.Connected;
							break;
						}
					}
				}
				
				exec.Sleep(3000);
			}
		}

		#endregion

		#region IMobileDevice Members
		
		public IDeviceConnection Connection
		{
			get { return connection; }
		}

		public DeviceCapacitabilities Capacitabilities
		{
			get
			{
				// Lists five features; the managers outside this set below return null or throw.
				var cap = DeviceCapacitabilities.MusicManager
					| DeviceCapacitabilities.ContactManager
					| DeviceCapacitabilities.SmsManager
					| DeviceCapacitabilities.Statistics
					| DeviceCapacitabilities.StorageInfos;
				return cap;
			}
		}
		
		#region Mgr

		public ICallManager CallManager
		{
			get { return null; }
		}

		public IBlockedListManager BlockedListManager
		{
			get { return null; }
		}

		public IContactManager ContactManager
		{
			get { return contactManager; }
		}

		public Bitmap GetScreenshot()
		{
			return null;
		}

		public IAppManager AppManager
		{
			get { return null; }
		}
		
		public IDaemonManager DaemonManager
		{
			get { return null; }
		}

		#endregion
		#region Data
		
		private SymbianDeviceInfo deviceInfo;
		
		public SymbianDeviceInfo DeviceInfo
		{
			get { return deviceInfo; }
		}
		
		IDeviceInfo IMobileDevice.DeviceInfo
		{
			get { return deviceInfo; }
		}

		#region FileManager
		
		private FileManager fileManager;
		
		public IFileManager FileManager
		{
			// Created on first use and reused after that; the video, music and photo managers are
			// built on this same instance.
			get { return fileManager ?? (fileManager = new FileManager(this)); }
		}

		#endregion

		public bool IsStorageExists
		{
			// Storage counts as present only when card info exists and its Total is above zero, so
			// a card reporting Total 0 reads as absent.
			get { return StorageInfos.Card != null && StorageInfos.Card.Total > 0; }
		}

		#region Video
		
		public IVideoManager VideoManager
		{
			get
			{
				if (movieManager == null)
				{
					// The cast holds because the FileManager property only ever stores a
					// FileManager.
					movieManager = new MovieManager((FileManager)this.FileManager);
				}
				
				return movieManager;
			}
		}
		
		private MovieManager movieManager;

		#endregion

		#region MusicManager
		
		public IMusicManager MusicManager
		{
			get { return musicManager ?? (musicManager = new MusicManager(this.FileManager)); }
		}
		
		private MusicManager musicManager;

		#endregion
		
		#region PhotoManager
		
		private PhotoManager photoManager;
		
		public IPhotoManager PhotoManager
		{
			get { return photoManager ?? (photoManager = new PhotoManager((FileManager)this.FileManager)); }
		}

		public IMediaLibManager MediaManager
		{
			get { return null; }
		}

		#endregion

		public ISmsManager SmsManager
		{
			get { return smsManager; }
		}
		private SMSManager smsManager;
		
		private Statistics statistics;
		public IDataStatistics Statistics
		{
			get
			{
				// The constructor already creates statistics, so this branch runs only if the
				// field is null.
				if (statistics == null) {
					statistics = new Statistics(this);
				}
				return statistics;
			}
		}
		
		private StorageSpaceInfos storageInfo;
		public IStorageSpaceInfos StorageInfos
		{
			get {
				return storageInfo;
			}
		}

		public ICalendarManager CalendarManager
		{
			get { return null; }
		}

		public IDeviceSettings Settings 
		{ 
			get { return null; } 
		}
			
		/// <summary>
		/// Unlike the managers that return null, these accessors throw NotSupportedException when
		/// read.
		/// </summary>
		public IRingtoneManager RingtoneManager
		{
			get { throw new NotSupportedException(); }
		}
		
		public IBrowserMarkManager BrowserMarkManager
		{ 
			get { throw new NotSupportedException(); } 
		}
		
		public IBrowserHistoryManager BrowserHistoryManager
		{ 
			get { throw new NotSupportedException(); } 
		}
		
		public INotesManager NotesManager
		{ 
			get { throw new NotSupportedException(); } 
		}
		
		public IRecordingManager RecordingManager
		{ 
			get { throw new NotSupportedException(); } 
		}
		
		public IVoicemailManager VoicemailManager
		{ 
			get { throw new NotSupportedException(); } 
		}
		
		public IReminderManager ReminderManager
		{
			get { throw new NotSupportedException(); }
		}
		
		public IAppDocumentManager AppDocumentManager
		{
			get { throw new NotSupportedException(); }
		}
		
		public IWhatsappManager WhatsappManager
		{ 
			// These four accessors throw NotImplementedException rather than
			// NotSupportedException.
			get { throw new System.NotImplementedException(); } 
		}
		
		public IWeChatManager WeChatManager
		{
			get { throw new NotImplementedException(); }
		}
		
		public IAlarmClockManager AlarmManager
		{
			get { throw new NotImplementedException(); }
		}
		
		public IAppListManager AppListManager
		{
			get { throw new NotImplementedException(); }
		}
		#endregion


		#endregion
	}
}
