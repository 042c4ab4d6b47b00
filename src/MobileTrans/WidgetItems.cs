/*
 * Defines a platform recommendation enum and one statistics item per category: calendar, call
 * logs, apps, photos, music and video. Each item names its capability flag and manager. LoadStat
 * runs the base load, then LoadSourceStat, and when that returns false it marks the item Loaded
 * and raises OnFinishedLoad itself. OnStatLoad sets TotalCount from the item's own device, calls
 * the base, logs the count and raises OnFinishedLoad. ReacquireTotalCount recounts only once the
 * item has reached Loaded, and the music and video items forward iOS media database error codes.
 */
using System;

using ZALRELIN.Device;
using System.ComponentModel;

using MobileTrans;

namespace MobileTrans
{
    public enum RecommendType
    {
        None,
        Android,
        iOS
    }

    #region  Calendar
    public class CalendarStatisticsItem : TransferStatisticsItem
    {
        public CalendarStatisticsItem(MobileTrans.UI.Transface ptransUI)
            : base(ptransUI)
        {
            Title = "Calendar";
        }

        public override DeviceCapacitabilities ItemCapacity
        {
            get { return DeviceCapacitabilities.IsSupportCalendar; }
        }

        /// <summary>
        /// The device's CalendarManager itself serves as the manager, and it is null until a device
        /// is set.
        /// </summary>
        public override IMobileReadSync ItemManager
        {
            get
            {
                if (device != null)
                    return device.CalendarManager;
                return null;
            }
        }

        #region Override Methods

        /// <summary>
        /// sourceDevice must be non-null, since its CalendarManager is read directly. Without a
        /// calendar manager the item finishes at once as Loaded and keeps whatever TotalCount it
        /// already holds.
        /// </summary>
        public override void LoadStat(IMobileDevice sourceDevice, bool forceReload)
        {
            base.LoadStat(sourceDevice, forceReload);

            if (sourceDevice.CalendarManager != null)
            {
                // A false result means the item finishes here. On true, nothing finishes at this
                // point, and OnStatLoad is the path that ends with OnFinishedLoad.
                if (!LoadSourceStat(forceReload))
                {
                    ItemUpdateState = UpdateState.Loaded;
                    OnFinishedLoad();
                }
            }
            else
            {
                ItemUpdateState = UpdateState.Loaded;
                OnFinishedLoad();
            }
        }

        protected override void OnStatLoad(IMobileReadSync sourceManager)
        {
            try
            {
                // The item's own device takes precedence, and sourceManager is read only when no
                // device is set. If the device has no calendar manager or no events list,
                // TotalCount stays unchanged.
                if (this.device != null)
                {
                    if (this.device.CalendarManager != null && this.device.CalendarManager.Events != null)
                    {
                        TotalCount = (this.device.CalendarManager.Events).Count;
                    }
                }
                else
                {
                    if (sourceManager != null)
                    {
                        // If sourceManager is not an ICalendarManager, the as-cast yields null and
                        // the dereference throws, which the catch turns into a count of zero.
                        TotalCount = (sourceManager as ICalendarManager).Events.Count;
                    }
                }
            }
            catch
            {
                TotalCount = 0;
            }

            // TotalCount is settled before the base call and before OnFinishedLoad, so anything
            // triggered by the finish sees the new count.
            base.OnStatLoad(sourceManager);
            Console.WriteLine("OnStatLoad Calendar count {0} {1}", TotalCount, "+++++");
            OnFinishedLoad();

        }
                
        #endregion
    }
    #endregion

    #region CallLog
    public class CalllogStatisticsItem : TransferStatisticsItem
    {
        public CalllogStatisticsItem(MobileTrans.UI.Transface ptransUI)
            : base(ptransUI)
        {
            Title = "Call logs";
        }

        public override DeviceCapacitabilities ItemCapacity
        {
            get { return DeviceCapacitabilities.IsSupportCallInfo; }
        }

        public override IMobileReadSync ItemManager
        {
            get
            {
                // Returns the CallLog collection, not the call manager, and returns null when
                // either the device or its CallManager is missing.
                if (device != null && device.CallManager != null)
                    return device.CallManager.CallLog;
                return null;
            }
        }

        #region Override Methods

        public override void LoadStat(IMobileDevice sourceDevice, bool forceReload)
        {
            base.LoadStat(sourceDevice, forceReload);

            // Only the presence of a call manager on the source is checked; without one the item
            // finishes immediately as Loaded.
            if (sourceDevice.CallManager != null)
            {
                if (!LoadSourceStat(forceReload))
                {
                    ItemUpdateState = UpdateState.Loaded;
                    OnFinishedLoad();
                }
            }
            else
            {
                ItemUpdateState = UpdateState.Loaded;
                OnFinishedLoad();
            }
        }

        protected override void OnStatLoad(IMobileReadSync sourceManager)
        {
            // With no device or call manager, TotalCount keeps its previous value instead of being
            // reset.
            if (device != null && device.CallManager != null)
            {
                TotalCount = device.CallManager.CallLog.Count;
            }

            base.OnStatLoad(sourceManager);
            Console.WriteLine("OnStatLoad Call count {0} {1}", TotalCount, "+++++");
            OnFinishedLoad();

        }

        public override void ReacquireTotalCount()
        {
            if (device != null && device.CallManager != null)
            {
                // Recounting is skipped before or during a load, so the count changes here only
                // after a completed load.
                if (ItemUpdateState == UpdateState.Loaded)
                {
                    TotalCount = device.CallManager.CallLog.Count;
                }
            }
        }
        

        #endregion
    }
    #endregion

    #region App
    public class AppStatisticsItem : TransferStatisticsItem
    {
        
        public AppStatisticsItem(MobileTrans.UI.Transface ptransUI)
            : base(ptransUI)
        {
            Title = "Apps";
        }


        #region Override Properties
        public override DeviceCapacitabilities ItemCapacity
        {
            get { return DeviceCapacitabilities.IsSupportApp; }
        }

        public override IMobileReadSync ItemManager
        {
            get
            {
                // The manager is the Applications collection, the same one GetUserAppsCount walks.
                if (device != null && device.AppManager != null)
                    return device.AppManager.Applications;
                return null;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Dereferences device and AppManager unchecked, so callers test both first.
        /// </summary>
        private void GetUserAppsCount()
        {
            int mCount = 0;
            // Example: 10 applications, of which 3 are system apps and 2 others carry the
            // IsAppleApp flag, give TotalCount 5. An app that is both is skipped only once.
            foreach (IDeviceAppItem app in device.AppManager.Applications)
            {
                // System App - include Apple App
                if ((app.IsSystem)
                    || ((app.AppAttributes & DeviceAppAttributes.IsAppleApp) ==
                    DeviceAppAttributes.IsAppleApp))
                    continue;

                mCount++;
            }

            TotalCount = mCount;
        }
        #endregion

        #region Override Methods
        public override void LoadStat(IMobileDevice sourceDevice, bool forceReload)
        {
            base.LoadStat(sourceDevice, forceReload);

            // Two conditions must both hold: the source device has an app manager, and this item's
            // device's app manager reports SyncTo. The mask test ignores every other capability
            // bit. If either fails, the item finishes at once as Loaded.
            if (sourceDevice.AppManager != null && (device.AppManager.GetCapacitabilities() & MediaCapacitabilities.SyncTo) == MediaCapacitabilities.SyncTo)
            {
                if (!LoadSourceStat(forceReload))
                {
                    ItemUpdateState = UpdateState.Loaded;
                    OnFinishedLoad();
                }
            }
            else
            {
                ItemUpdateState = UpdateState.Loaded;
                OnFinishedLoad();
            }
        }

        protected override void OnStatLoad(IMobileReadSync sourceManager)
        {
            // Uses the same SyncTo test as LoadStat, so a device without SyncTo leaves TotalCount
            // unchanged.
            if (device != null && device.AppManager != null && (device.AppManager.GetCapacitabilities() & MediaCapacitabilities.SyncTo) == MediaCapacitabilities.SyncTo) 
                GetUserAppsCount();

            base.OnStatLoad(sourceManager);
            Console.WriteLine("OnStatLoad Apps count {0} {1}", TotalCount, "+++++");
            OnFinishedLoad();
        }

        public override void ReacquireTotalCount()
        {
            // Unlike OnStatLoad, this path does not test SyncTo before recounting.
            if (device != null && device.AppManager != null)
            {
                if (ItemUpdateState == UpdateState.Loaded)
                {
                    GetUserAppsCount();
                }
            }
        }
        #endregion
    }
    #endregion

    #region Photo
    public class PhotoStatisticsItem : TransferStatisticsItem
    {
        /// <summary>
        /// Holds the last error code handed to OnCheckMediaDBD; it is 0 until that handler runs.
        /// </summary>
        int iOSPhotoDBError = 0;

        public PhotoStatisticsItem(MobileTrans.UI.Transface ptransUI)
            : base(ptransUI)
        {
            Title = "Photos";
        }


        #region Override Properties
        public override DeviceCapacitabilities ItemCapacity
        {
            get { return DeviceCapacitabilities.IsSupportPhoto; }
        }

        public override IMobileReadSync ItemManager
        {
            get
            {
                if (device != null)
                    return device.PhotoManager;
                return null;
            }
        }
        #endregion

        #region Override Methods
        /// <summary>
        /// No manager check comes before LoadSourceStat, so every photo load goes through it.
        /// </summary>
        public override void LoadStat(IMobileDevice sourceDevice, bool forceReload)
        {
            base.LoadStat(sourceDevice, forceReload);

            if (!LoadSourceStat(forceReload))
            {
                ItemUpdateState = UpdateState.Loaded;
                OnFinishedLoad();
            }
        }

        protected override void OnStatLoad(IMobileReadSync sourceManager)
        {
            // CountPhotos dereferences device and PhotoManager without checks, so both must be set
            // when this runs.
            TotalCount = CountPhotos();

            base.OnStatLoad(sourceManager);
            Console.WriteLine("OnStatLoad Photo count {0} {1}", TotalCount , "+++++");
            OnFinishedLoad();
        }

        /// <summary>
        /// Uses an event-handler signature rather than overriding the base OnCheckMediaDBD, and
        /// only records the error code.
        /// </summary>
        protected void OnCheckMediaDBD(object sender, SyncCompletedEventArgs e)
        {
            iOSPhotoDBError = e.ErrorCode;
        }

        /// <summary>
        /// Counts the photos outside the Recommended and ScreenShots folders. Only items whose
        /// state is Added or Normal are counted, so items in any other state do not add to the total.
        /// </summary>
        private int CountPhotos()
        {
            int photoCount = 0;
            // Example: an ordinary folder with 4 Normal items and 1 item in another state, plus a
            // ScreenShots folder with 3 items, yields 4.
            foreach (IPhotoFolder folder in device.PhotoManager.Folders)
            {
                if (folder.Category == MediaFolderCategory.Recommended || folder.Category == MediaFolderCategory.ScreenShots)
                    continue;

                foreach (IPhoto photoItem in folder.Items)
                {
                    DataItemState itemState = photoItem.ItemState;
                    if (itemState == DataItemState.Added || itemState == DataItemState.Normal)
                    {
                        photoCount++;
                    }
                }
            }
            return photoCount;
        }

        /// <summary>
        /// The reload applies the same folder and state filters used in OnStatLoad.
        /// </summary>
        public override void ReacquireTotalCount()
        {
            if (device != null && device.PhotoManager != null)
            {
                if (ItemUpdateState == UpdateState.Loaded)
                {
                    TotalCount = CountPhotos();
                }
            }
        }
        #endregion

    }
    #endregion

    #region Music
    public class MusicStatisticsItem : TransferStatisticsItem
    {
        
        public MusicStatisticsItem(MobileTrans.UI.Transface ptransUI)
            : base(ptransUI)
        {
            Title = "Musics";
        }
    
        #region Override Properties
        public override DeviceCapacitabilities ItemCapacity
        {
            get { return DeviceCapacitabilities.IsSupportMusic; }
        }

        public override IMobileReadSync ItemManager
        {
            get
            {
                // Returns the device's MusicManager, which is null until a device is set.
                if (device != null)
                    return device.MusicManager;
                return null;
            }
        }

        public override void LoadStat(IMobileDevice sourceDevice, bool forceReload)
        {
            base.LoadStat(sourceDevice, forceReload);

            // No manager check here; whether a load starts is left to LoadSourceStat.
            if (!LoadSourceStat(forceReload))
            {
                ItemUpdateState = UpdateState.Loaded;
                OnFinishedLoad();
            }
        }

        protected override void OnStatLoad(IMobileReadSync sourceManager)
        {
            if (device != null)
            {
                // Only device is checked, so MusicManager and its Musics collection must be
                // present.
                TotalCount  = device.MusicManager.Musics.Count;
            }

            base.OnStatLoad(sourceManager);
            Console.WriteLine("OnStatLoad Music count {0} {1}", TotalCount, "+++++");
            OnFinishedLoad();
        }

        protected override void OnCheckMediaDBD(IMobileReadSync sourceManager, SyncCompletedEventArgs e)
        {
            base.OnCheckMediaDBD(sourceManager, e);

            // The base handler always runs first. The error code is stored and checked only on
            // iOS, where true marks the music check and the video item passes false.
            if (device.DeviceInfo.OSPlatform == MobilePlatformID.iOS)
            {
                iOSMediaDBError = e.ErrorCode;
                CheckMediaDBDrror(device, true);
            }
        }

        public override void ReacquireTotalCount()
        {
            if (device != null && device.MusicManager != null)
            {
                if (ItemUpdateState == UpdateState.Loaded)
                {
                    TotalCount = device.MusicManager.Musics.Count;
                }
            }
        }
        #endregion
    }
    #endregion

    #region Video
    public class VideoStatisticsItem : TransferStatisticsItem
    {
        public VideoStatisticsItem(MobileTrans.UI.Transface ptransUI)
            : base(ptransUI)
        {
            Title = "Videos";
        }

        #region Override Properties
        public override DeviceCapacitabilities ItemCapacity
        {
            get { return DeviceCapacitabilities.IsSupportVideo; }
        }

        public override IMobileReadSync ItemManager
        {
            get
            {
                if (device != null)
                    return device.VideoManager;
                return null;
            }
        }
        #endregion

        #region Override Methods
        public override void LoadStat(IMobileDevice sourceDevice, bool forceReload)
        {
            base.LoadStat(sourceDevice, forceReload);

            if (!LoadSourceStat(forceReload))
            {
                ItemUpdateState = UpdateState.Loaded;
                OnFinishedLoad();
            }
        }

        protected override void OnStatLoad(IMobileReadSync sourceManager)
        {
            // There are no null checks here, so device and its VideoManager must both be set. The
            // count comes from VideoCount, not from a collection.
            TotalCount = device.VideoManager.VideoCount;

            base.OnStatLoad(sourceManager);
            Console.WriteLine("OnStatLoad Video count {0} {1}", TotalCount, "+++++");
            OnFinishedLoad();
        }

        protected override void OnCheckMediaDBD(IMobileReadSync sourceManager, SyncCompletedEventArgs e)
        {
            base.OnCheckMediaDBD(sourceManager, e);


            // Same iOS-only error handling as the music item, except that CheckMediaDBDrror
            // receives false.
            if (device.DeviceInfo.OSPlatform == MobilePlatformID.iOS)
            {
                iOSMediaDBError = e.ErrorCode;
                CheckMediaDBDrror(device, false);
            }
        }

        public override void ReacquireTotalCount()
        {
            if (device != null && device.VideoManager != null)
            {
                if (ItemUpdateState == UpdateState.Loaded)
                {
                    TotalCount = device.VideoManager.VideoCount;
                }
            }
        }
        #endregion
    }
    #endregion
}
