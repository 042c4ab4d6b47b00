/*
 * Copies the ringtone assignments of one device's sound settings onto another's, as a content
 * transfer of type SoundSetting. Loading reports zero items, so this task adds no count or size.
 * Transfer does the work inside a transaction on the destination's sound setting manager. It
 * copies through Assign or property by property, then saves, and commits in its finally block.
 * Both content-manager properties return each device's Settings.SoundSetting, and the
 * remaining-time estimate is a fixed value.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using ZALRELIN.Multimedia;
using DORLAVIO.Localization;

namespace ZALRELIN.Device.Transfer
{
    /// <summary>
    /// SoundSetting transfer
    /// </summary>
    public class SoundSettingTransferTask : ContentTransferTask
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SoundSettingTransferTask"/> class.
        /// </summary>
        /// <param name="sourceDevice">Source device.</param>
        /// <param name="destDevice">Destination device.</param>
        /// <param name="transferItems">Transfer items.</param>
        /// <param name="options">Options.</param>
        /// <param name="completed">Completed.</param>
        /// <param name="userState">User state.</param>
        public SoundSettingTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, ICollection transferItems,
            TransferOptions options, SyncCompletedHandler completed, object userState)
            : base(sourceDevice, destDevice, transferItems, TransferContentType.SoundSetting, options,
            completed, userState)
        {
            // Sets the display name through ML.GetText, passing the key and the default text
            // shown.
            Name = ML.GetText("INF_BACKUP_SOUNDSETTING", "Sound Setting");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ZALRELIN.Device.Transfer.SoundSettingTransferTask"/> class.
        /// </summary>
        /// <param name="sourceDevice">Source device.</param>
        /// <param name="destDevice">Destination device.</param>
        /// <param name="options">Options.</param>
        /// <param name="completed">Completed.</param>
        /// <param name="userState">User state.</param>
        public SoundSettingTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, TransferOptions options,
            SyncCompletedHandler completed, object userState)
            : this(sourceDevice, destDevice, null, options, completed, userState) { }

        /// <summary>
        /// Zeroes both figures before the base handler runs, so the base class reports a count of 0
        /// and a size of 0 for this load.
        /// </summary>
        protected override void OnLoadContent(object sender, SyncCompletedEventArgs e)
        {
            // Sounds may be device or country specific, so no need to copy
            contentCount = 0;
            contentSize = 0;

            base.OnLoadContent(sender, e);
        }

        /// <summary>
        /// Do transfer work
        /// </summary>
        /// <returns>true means succeeded</returns>
        protected override bool Transfer()
        {
            bool result = true;
            // Marks the task as started before any device work, so listeners see Start even when
            // the checks below skip the copy.
            this.Step = ContentTransferStep.Start;

            ISoundSetting destManager = destDevice.Settings.SoundSetting;
            // Read before the transaction begins, so the later save check uses the capabilities
            // the destination had at the start; a destination without sound settings saves none.
            var writerSupportsSyncMethod = destManager == null ? MobileSyncMethods.None : destManager.SupportSyncMethods;

            // Begins a transaction on the destination manager. The finally block commits it in
            // every case and folds its result into the return value.
            var transaction = this.BeginTransaction(destManager);
            try
            {
                // Both devices must report the HaveSoundSetting capability. If either lacks it
                // nothing is copied, but the save check and the commit below still run.
                if (DeviceConnectionHelper.IsCompatible(sourceDevice, DeviceCapacitabilities.HaveSoundSetting) &&
                    DeviceConnectionHelper.IsCompatible(destDevice, DeviceCapacitabilities.HaveSoundSetting))
                {
                    ISoundSetting sourceSounds = sourceDevice.Settings.SoundSetting;
                    // The source must have the Read bit set, so a source with only Write skips the
                    // copy.
                    if (sourceSounds != null && (sourceSounds.SyncSupports & MobileSyncSupports.Read) == MobileSyncSupports.Read)
                    {
                        ISoundSetting destSounds = destDevice.Settings.SoundSetting;
                        // The destination must have the Write bit, tested the same way as the
                        // source's Read bit.
                        if (destSounds != null &&
                            (destSounds.SyncSupports & MobileSyncSupports.Write) == MobileSyncSupports.Write)
                        {
                            // Prefers a whole-object Assign when the destination implements
                            // IMobileAssignable; otherwise it falls back to copying the ten
                            // ringtone properties one by one.
                            IMobileAssignable assignable = destSounds as IMobileAssignable;
                            if (assignable != null)
                            {
                                assignable.Assign(sourceSounds);
                            }
                            else
                            {
                                destSounds.CallRingtone = sourceSounds.CallRingtone;
                                destSounds.SmsRingtone = sourceSounds.SmsRingtone;
                                destSounds.NewmailRingtone = sourceSounds.NewmailRingtone;
                                destSounds.VoicemailRingtone = sourceSounds.VoicemailRingtone;
                                destSounds.SentMailRingtone = sourceSounds.SentMailRingtone;
                                destSounds.SentTweetRingtone = sourceSounds.SentTweetRingtone;
                                destSounds.CalendarAlartRingtone = sourceSounds.CalendarAlartRingtone;
                                destSounds.ReminderAlertRingtone = sourceSounds.ReminderAlertRingtone;
                                destSounds.FacebookPostRingtone = sourceSounds.FacebookPostRingtone;
                                destSounds.AirDropRingtone = sourceSounds.AirDropRingtone;
                            }
                            // Save may return no task. When it returns one, ExecuteTask runs it
                            // with weight 0, its success is ANDed into result, and curTask is
                            // cleared afterwards.
                            curTask = destSounds.Save();
                            if (curTask != null)
                            {
                                result &= ExecuteTask(curTask, 0d);
                                curTask = null;
                            }
                        }
                    }
                }

                // A second save of the whole manager needs three things: not cancelled, no
                // transaction, and SaveItem support without SaveList. For example, SaveItem alone
                // masks to SaveItem and saves, while SaveItem|SaveList masks to both and is
                // skipped.
                if (!IsCancelled && (!inTransaction && (writerSupportsSyncMethod &
                    (MobileSyncMethods.SaveItem | MobileSyncMethods.SaveList)) == MobileSyncMethods.SaveItem))
                {
                    curTask = destManager.Save();
                    if (curTask != null)
                    {
                        result &= ExecuteTask(curTask, 0d);
                        curTask = null;
                    }
                    // Child completion is reported only on this save path, with the combined
                    // result.
                    FireChildTasksCompleted(result);
                }
            }
            finally
            {
                // Commit runs even after an exception, and a failed commit turns the whole result
                // false.
                result &= Commit(transaction, 0d);
            }

            return result;
        }

        /// <summary>
        /// Gets the source content manager.
        /// </summary>
        public override IMobileResManager SourceContentManager
        {
            get
            {
                return sourceDevice.Settings.SoundSetting;
            }
        }

        /// <summary>
        /// Gets the dest content manager.
        /// </summary>
        public override IMobileResManager DestContentManager
        {
            get
            {
                return destDevice.Settings.SoundSetting;
            }
        }

        /// <summary>
        /// Returns a constant ten seconds, however many settings exist and however far the transfer
        /// has got.
        /// </summary>
        public override TimeSpan EstimatingRemainingTime()
        {
            return TimeSpan.FromSeconds(10);
        }
    }
}
