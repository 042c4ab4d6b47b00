using System.ComponentModel;
using DORLAVIO.Drawing;
using DORLAVIO.Ctrls;
using ZALRELIN.Device;
using DORLAVIO.Localization;
using DORLAVIO.Common;
using System.Windows.Forms;

namespace ZALRELIN.UI.Main
{
	internal enum BackupFileType
	{
		None,
		/// <summary>
		/// Descriptions are localization keys or literal display names.
		/// </summary>
		[Description("INF_TransBackup")]
		SyroMex,
		[Description("iCloud")]
		iCloud,
		[Description("INF_iTunesBackup")]
		iTunesBackup,
		[Description("INF_KiesBackupFile")]
		Kies,
		[Description("INF_BlackBerryBackup")]
		BlackBerry,
		[Description("OneDrive")]
		WindowPhone,
		[Description("iTunesMusic")]
		iTunesMusic,
		[Description("MobileGo")]
		MobileGo
	}
}
