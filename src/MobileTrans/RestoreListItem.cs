/*
 * Builds the rows of a restore list: each RestoreListItem wraps one backup file and its device. It
 * derives a display name trimmed according to the backup kind, and a short age string from the
 * file's creation time. DateTimeComparer orders rows by that same creation time, so sorting puts
 * the latest backup first.
 */
using System;
using MonoMac.Foundation;
using MonoMac.AppKit;
using ZALRELIN.Device;
using MobileTrans.UI;
using System.Drawing;
using System.Resources;
using System.Globalization;
using IOSDevice;
using System.Collections.Generic;
using System.IO;
using RegisterMgr;
using System.Runtime.InteropServices;
using System.Linq;
namespace MobileTrans
{
	class DateTimeComparer : IComparer<RestoreListItem>
	{
		public DateTimeComparer ()
		{
		}
		
		public int Compare (RestoreListItem x, RestoreListItem y)
		{
			// Comparing y to x instead of x to y reverses the usual order, so a row created later
			// sorts earlier.
			return y.BackupFileInfo.CreationTime.CompareTo (x.BackupFileInfo.CreationTime);
		}
	}
	
    public class RestoreListItem : IListItem
    {
        IBackupFileInfo backupFileInfo;
        IMobileDevice device;
        #region Constructors

        Color defaultColor = Color.FromArgb(119, 119, 119);
		public string backupName;
		public string backupTime;
        
        public RestoreListItem()
        {
			
        }
		
		
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="file">IBackupFileInfo</param>
        public RestoreListItem(IBackupFileInfo file,BackupFileType fileType)
            : this()
        {
            switch(fileType)
            {
                // The last underscore, the nine characters before it and everything after are cut
                // off. For "Abc123456789_x" the underscore is at 12 and 12 - 9 = 3, giving "Abc".
                // A cut that would leave nothing falls back to the name without extension; an
                // unlisted file type leaves backupName null.
                case BackupFileType.SyroMex:
				if(file.Name.Contains("_")&&file.Name.LastIndexOf('_')-9>0){
					backupName = file.Name.Substring(0, file.Name.LastIndexOf('_')-9);
				}else{
					backupName = System.IO.Path.GetFileNameWithoutExtension(file.Name);
				}
				break;
				
                case BackupFileType.BlackBerry:
                backupName = System.IO.Path.GetFileNameWithoutExtension(file.Name);
                break;
				
                case BackupFileType.iTunesBackup:
                // return it directly
                backupName = file.Name;
                break;
            }

            // Must be assigned before GetTimeString runs, which reads CreationTime from this
            // field.
            backupFileInfo = file;
            device = file.Device;
            
            bool bResult = DeviceConnectionHelper.Connect (device.Connection);

            backupTime = GetTimeString(file.FilePath);
        }

		/// <summary>
		/// A backup from today shows its time in the current culture's long time pattern. One up to
		/// 30 whole days old shows the day count alone, with a count of zero raised to 1 (made late
		/// yesterday, viewed two hours later). Older or future-dated backups show the short date.
		/// </summary>
		private string GetTimeString(string path)
		{
			string result = string.Empty;
			CultureInfo culture = CultureInfo.CurrentCulture;
			
			
			DateTime time = backupFileInfo.CreationTime;
			
			if (time.Date == DateTime.Now.Date)
			{
				result = time.ToString(culture.DateTimeFormat.LongTimePattern);
			}
			else
			{
				int days = (DateTime.Now - time).Days;
				if (days <= 30)
				{
					if (days == 0)
					{
						days = 1;
					}
					if (days > 0)
					{
						result = days.ToString();
					}
					else
					{
						result = time.ToString(culture.DateTimeFormat.ShortDatePattern);
					}
				}
				else
				{
					result = time.ToString(culture.DateTimeFormat.ShortDatePattern);
				}
			}
			return result;
		}
		
		
        public IMobileDevice Device {
            get { return device; }
        }

        public IBackupFileInfo BackupFileInfo {
            get { return backupFileInfo; }
        }
		
        #endregion
    }
}
