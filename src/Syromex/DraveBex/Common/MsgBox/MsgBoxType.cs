/*
 * Button combinations a message box can offer, from OK/Cancel to Yes/No/Cancel.
 */
using System.Windows.Forms;

namespace Syromex.DraveBex.Common.MsgBox
{
	public enum MsgBoxType
	{
		OkCancel,
		OK,
		YesNo,
		YesNoCacel
	}
}
