using System.Windows.Forms;
using DORLAVIO.Common;
using DORLAVIO.Localization;
using DORLAVIO.Security;

namespace ZALRELIN.UI.Main
{
    internal delegate void MainEntryEventHandler(object sender, MainEntryEventArgs e);

    /// <summary>
    /// Top-level entries of the main screen.
    /// </summary>
    internal enum MainEntryType
    {
        Main, PhoneTrans, Backup, Restore, Eraser, BlackBerryNav
    }
}
