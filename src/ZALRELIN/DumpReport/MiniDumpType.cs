/*
 * Three dump detail levels, from none through tiny to normal.
 */
using System.Windows.Forms;
using DORLAVIO.Common;
using DORLAVIO.Localization;
using DORLAVIO.Security;
using System.Drawing.Imaging;

namespace ZALRELIN.DumpReport
{
	public enum MiniDumpType
	{
		None,
		Tiny,
		Normal
	}
}
