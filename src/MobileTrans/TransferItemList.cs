/*
 * Gathers per-category transfer statistics for one mobile device through eight statistics items:
 * contacts, SMS, calendar, call log, apps, photos, music and video. Each item's itemLoaded is
 * re-raised as itemLoadedFinish, carrying the category and its count. LoadStatisticsInfo checks
 * that the device is online, then loads every item in turn on a background task serialized by a
 * lock on this object; LoadMusicStatisticsInfo reloads only music. Check marks are set per
 * category, and iTunes database errors reported by the music and video items become alerts on the
 * main thread.
 */
using System;
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;
using MonoMac.AppKit;
using ZALRELIN.Device;
using MobileTrans.UI;
using MobileTrans;
using System.Threading;
using System.ComponentModel;
using System.Threading.Tasks;
using ZALRELIN.Device.Database;
using ZALRELIN.Device.Multimedia;
using System.Resources;
using ZALRELIN.Device.Calendar;

namespace MobileTrans
{
    /// <summary>
    /// Carries the list and device typed as object, so handlers must cast them back. Count is the
    /// item's TotalCount read when the event was raised.
    /// </summary>
    public class TransferItemInfoLoadFinishEventArgs:EventArgs
    {
        private object transferItemList;
        private object device;
        private TransferContent kTransferContent_Type;
        private int count;
        public TransferItemInfoLoadFinishEventArgs(object itemList,object mobileDevice,TransferContent type,int totalCount)
        {
            this.transferItemList = itemList;
            this.device = mobileDevice;
            this.kTransferContent_Type = type;
            this.count = totalCount;
        }

        public object TransferItemList
        {
            get
            {
                return this.transferItemList;
            }
        }

        public object Device
        {
            get
            {
                return this.device;
            }
        }

        public TransferContent KTransferContent_Type
        {
            get
            {
                return this.kTransferContent_Type;
            }
        }

        public int Count
        {
            get
            {
                return this.count;
            }
        }

    }


    public class TransferItemList :NSObject
    {
        #region Fileds
        // device
        ZALRELIN.Device.IMobileDevice device;
        /// <summary>
        /// One statistics item per content kind, all created from the constructor, so each is
        /// non-null once construction returns.
        /// </summary>
        ContactStatisticsItem stContact;
        SmsStatisticsItem stSMS;
        CalllogStatisticsItem stCallLog;
        AppStatisticsItem stApp;
        PhotoStatisticsItem stPhoto;
        MusicStatisticsItem stMusic;
        VideoStatisticsItem stVideo;
        CalendarStatisticsItem stCalendar;
        bool isLoaded;
        bool isChecking;

        NSAlert currAlert;

        public Transface transUI;
        #endregion
        /// <summary>
        /// Raised once for each item's itemLoaded with this list as sender; subscribers tell
        /// categories apart by KTransferContent_Type.
        /// </summary>
        public event EventHandler itemLoadedFinish;
        #region Construction

        public TransferItemList(ZALRELIN.Device.IMobileDevice mobileDevice,Transface ptransUI)
        {
            isLoaded = false;
            this.device = mobileDevice;
            this.transUI = ptransUI;
            // Runs after transUI is assigned because every statistics item is built with it.
            InitStatControls ();
        }
        private void InitStatControls()
        {
            stContact = new ContactStatisticsItem (transUI);
            stSMS = new SmsStatisticsItem (transUI);
            stCallLog = new CalllogStatisticsItem (transUI);
            stApp = new AppStatisticsItem (transUI);
            stPhoto = new PhotoStatisticsItem (transUI);
            stMusic = new MusicStatisticsItem (transUI);
            stVideo = new VideoStatisticsItem (transUI);
            stCalendar = new CalendarStatisticsItem (transUI);
            

            // The eight handlers differ only in item and content kind; each reads TotalCount at
            // the moment its item reports loading.
            stVideo.itemLoaded += delegate(object sender, EventArgs e) {
                EventArgs arg=new TransferItemInfoLoadFinishEventArgs(this,device,TransferContent.KTransferContent_Video,stVideo.TotalCount);
                if(itemLoadedFinish!=null)
                {
                    itemLoadedFinish(this,arg);
                }
            };
            stContact.itemLoaded += delegate(object sender, EventArgs e) {
                EventArgs arg=new TransferItemInfoLoadFinishEventArgs(this,device,TransferContent.KTransferContent_Contact,stContact.TotalCount);
                if(itemLoadedFinish!=null)
                {
                    itemLoadedFinish(this,arg);
                }
            };
            stCalendar.itemLoaded += delegate(object sender, EventArgs e) {
                EventArgs arg=new TransferItemInfoLoadFinishEventArgs(this,device,TransferContent.KTransferContent_Calendar,stCalendar.TotalCount);
                if(itemLoadedFinish!=null)
                {
                    itemLoadedFinish(this,arg);
                }
            };
            stSMS.itemLoaded += delegate(object sender, EventArgs e) {
                EventArgs arg=new TransferItemInfoLoadFinishEventArgs(this,device,TransferContent.KTransferContent_SMS,stSMS.TotalCount);
                if(itemLoadedFinish!=null)
                {
                    itemLoadedFinish(this,arg);
                }
            };
            stCallLog.itemLoaded += delegate(object sender, EventArgs e) {
                EventArgs arg=new TransferItemInfoLoadFinishEventArgs(this,device,TransferContent.KTransferContent_CallLog,stCallLog.TotalCount);
                if(itemLoadedFinish!=null)
                {
                    itemLoadedFinish(this,arg);
                }
            };
            stApp.itemLoaded += delegate(object sender, EventArgs e) {
                EventArgs arg=new TransferItemInfoLoadFinishEventArgs(this,device,TransferContent.KTransferContent_App,stApp.TotalCount);
                if(itemLoadedFinish!=null)
                {
                    itemLoadedFinish(this,arg);
                }
            };
            stPhoto.itemLoaded += delegate(object sender, EventArgs e) {
                EventArgs arg=new TransferItemInfoLoadFinishEventArgs(this,device,TransferContent.KTransferContent_Photo,stPhoto.TotalCount);
                if(itemLoadedFinish!=null)
                {
                    itemLoadedFinish(this,arg);
                }
            };
            stMusic.itemLoaded += delegate(object sender, EventArgs e) {
                
                EventArgs arg=new TransferItemInfoLoadFinishEventArgs(this,device,TransferContent.KTransferContent_Music,stMusic.TotalCount);
                if(itemLoadedFinish!=null)
                {
                    itemLoadedFinish(this,arg);
                }
            };
            
            // Only the music and video items report iTunes database errors, and both share one
            // handler.
            stMusic.dbErrored+=new iTunesDBErrorHandler(OniTunesDBError);
            stVideo.dbErrored+=new iTunesDBErrorHandler(OniTunesDBError);
        }
        #endregion

        #region Public Functions


        #region modify
        /// <summary>
        /// Returns at once without raising any event when there is no device or it is offline.
        /// Otherwise it queues the load and returns without waiting, so results arrive only through
        /// itemLoadedFinish. forceReload is passed unchanged to each item's LoadStat.
        /// </summary>
        public void LoadStatisticsInfo(bool forceReload)
        {
            Console.WriteLine("Begin LoadStatisticsInfo {0}",Thread.CurrentThread.ManagedThreadId.ToString());
            // The pool covers only this thread's work up to queuing the task; the task body runs
            // later on a pool thread.
            using(NSAutoreleasePool pool=new NSAutoreleasePool())//释放内存
            {
                IMobileDevice mobileDevice = device;
                if (mobileDevice == null || !mobileDevice.Connection.IsOnline)
                {
                    return;
                }
                // The started task is not kept, so no caller can wait on it.
                TaskFactory factory = new TaskFactory();
                factory.StartNew(delegate
                {
                    Console.WriteLine("end  LoadStatisticsInfo {0}",Thread.CurrentThread.ManagedThreadId.ToString());
                    // One pass at a time: a pass started meanwhile finds the items loading and
                    // the device's managers made, so it neither loads them twice nor makes others.
                    lock (this)
                        LoadAllStat(mobileDevice,forceReload);
              
                });
            }
        }

        /// <summary>
        /// Loads in a fixed order that differs from field order: contacts, SMS, calendar, call log,
        /// apps, photos, music, video. An exception from one LoadStat ends the pass, leaving later
        /// items unloaded.
        /// </summary>
        private void LoadAllStat(IMobileDevice mobileDevice,bool forceReload)
        {
            Console.WriteLine("LoadAllStat ...  begin");
            this.stContact.LoadStat (mobileDevice,forceReload);
            this.stSMS.LoadStat (mobileDevice,forceReload);
            this.stCalendar.LoadStat (mobileDevice,forceReload);
            this.stCallLog.LoadStat (mobileDevice,forceReload);
            this.stApp.LoadStat (mobileDevice,forceReload);
            this.stPhoto.LoadStat (mobileDevice,forceReload);
            this.stMusic.LoadStat (mobileDevice,forceReload);
            this.stVideo.LoadStat (mobileDevice,forceReload);
            Console.WriteLine("LoadAllStat ...  end");
        }
        #endregion 

        /// <summary>
        /// Uses the same online guard but loads only music. It does not take the lock held by
        /// LoadStatisticsInfo, so it can run during a full pass.
        /// </summary>
        public void LoadMusicStatisticsInfo(bool forceReload)
        {
            using(NSAutoreleasePool pool=new NSAutoreleasePool())//释放内存
            {
                IMobileDevice mobileDevice = this.device;
                if (mobileDevice == null || !mobileDevice.Connection.IsOnline)
                {
                    return;
                }
                TaskFactory factory = new TaskFactory();
                factory.StartNew(delegate
                {
                    this.stMusic.LoadStat (mobileDevice,forceReload);
                });
            }
        }

        #region Helpers
        /// <summary>
        /// Prefixes the name with a state flag. "0" means not loaded or no items, "1" loaded with
        /// items but unchecked, and "2" loaded, non-empty and checked. A checked "Contact" item
        /// holding 5 entries gives "2Contact".
        /// </summary>
        string CBSDataCollectCheckStatue(string name, TransferStatisticsItem item)
        {
            string flag = (item.IsLoaded && (item.TotalCount > 0)) ? (item.SaveChecked ? "2" : "1") : "0";
            return string.Format("{0}{1}", flag, name);
        }
       
        #endregion



        /// <summary>
        /// Resets every item but leaves the device, the Transface and all event subscriptions in
        /// place.
        /// </summary>
        public void Reset()
        {
            stApp.Reset ();
            stContact.Reset ();
            stCalendar.Reset ();
            stSMS.Reset ();
            stCallLog.Reset ();
            stPhoto.Reset ();
            stMusic.Reset ();
            stVideo.Reset ();
        }

        /// <summary>
        /// Maps each content kind to its item's SaveChecked; a kind not listed here is ignored
        /// without error.
        /// </summary>
        public void SetTransferContentChecked(TransferContent content,bool bChecked)
        {
            if(content==TransferContent.KTransferContent_Contact)
            {
                stContact.SaveChecked=bChecked;
            }
            else if (content == TransferContent.KTransferContent_Calendar)
            {
                stCalendar.SaveChecked=bChecked;
            }
            else if(content==TransferContent.KTransferContent_SMS)
            {
                stSMS.SaveChecked=bChecked;
            }
            else if(content==TransferContent.KTransferContent_CallLog)
            {
                stCallLog.SaveChecked=bChecked;
            }
            else if(content==TransferContent.KTransferContent_App)
            {
                stApp.SaveChecked=bChecked;
            }
            else if(content==TransferContent.KTransferContent_Photo)
            {
                stPhoto.SaveChecked=bChecked;
            }
            else if(content==TransferContent.KTransferContent_Music)
            {
                stMusic.SaveChecked=bChecked;
            }
            else if(content==TransferContent.KTransferContent_Video)
            {
                stVideo.SaveChecked=bChecked;
            }
            
        }
        #endregion

        #region Properties

        public ZALRELIN.Device.IMobileDevice Device {
            get { return device; }
        }

        /// <summary>
        /// True only when all eight items are loaded; a single item still loading makes it false.
        /// </summary>
        public bool IsLoaded
        {
            get{
                return stContact.IsLoaded
                    &&stCalendar.IsLoaded
                    &&stSMS.IsLoaded
                    &&stCallLog.IsLoaded
                    &&stApp.IsLoaded
                    &&stPhoto.IsLoaded
                    &&stMusic.IsLoaded
                    &&stVideo.IsLoaded;
            }
        }

        public ContactStatisticsItem StContact {
            get { return stContact; }
        }

        public CalendarStatisticsItem StCalendar {
            get { return stCalendar; }
        }

        public SmsStatisticsItem StSMS {
            get { return stSMS; }
        }

        public CalllogStatisticsItem StCallLog {
            get { return stCallLog; }
        }

        public AppStatisticsItem StApp {
            get { return stApp; }
        }

        public PhotoStatisticsItem StPhoto {
            get { return stPhoto; }
        }

        public MusicStatisticsItem StMusic {
            get { return stMusic; }
        }

        public VideoStatisticsItem StVideo {
            get { return stVideo; }
        }

        /// <summary>
        /// Hidden from designers and property browsers. True only for loaded, checked contacts with
        /// at least one entry.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public bool CanCopyContacts
        {
            get { return stContact.IsLoaded && stContact.SaveChecked && stContact.TotalCount > 0; }
        }

        #endregion

        #region NFC

        private delegate int EncryiTunesBackupFlagMethod();


        /// <summary>
        /// dbErrored can be raised from a load running on a background task, and the alert is
        /// AppKit UI, so display is moved to the main thread.
        /// </summary>
        private void OniTunesDBError (object sender, iTunesDBErrorEventArgs e)
        {
            InvokeOnMainThread (delegate() {
                ShowiTunesDBError(sender, e);
            });
        }
        private void ShowiTunesDBError (object sender, iTunesDBErrorEventArgs e)
        {
            int result = 0;
            // Read before the error code is tested, so DestDevice and its DeviceInfo must be set
            // even when no alert follows.
            string deviceName = e.DestDevice.DeviceInfo.DisplayName;
            int logtype = e.ErrorCode;
            bool bShow = e.ShowErrorForm;
            currAlert=null;

            // Each test needs both bits of its mask. Lock is tested first, so a code like 0x10003
            // shows only the lock alert, and a code lacking the shared 0x10000 bit shows nothing.
            if ((logtype & 0x10001) == 0x10001)
            {
                if(bShow)
                    result = transUI.CommonAlertWithString(TransferAlertID.dbLock, deviceName);
            }
            else if ((logtype & 0x10002) == 0x10002)
            {
                if (bShow)
                    result = transUI.CommonAlertWithString(TransferAlertID.dbMissing,deviceName);
            }

            // When ShowErrorForm is false or neither mask matched, result stays 0 and iTunes is
            // not launched.
            if (result == 1)
            {
                NSWorkspace.SharedWorkspace.LaunchApplication("iTunes");
            }

            currAlert=null;
        }
        #endregion
    }
}
