/*
 * A user control that lays out three device-connection troubleshooting hints from its designer
 * file, replaces the unlock-screen hint text when loaded, and raises a BackClick event through
 * DoBack.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DORLAVIO.Ctrls;
using DORLAVIO.Localization;

namespace ZALRELIN.UI.Connection
{
    [ToolboxItem(true)]
    partial class NoDeviceDetectedPage : GUserControl
    {

        public NoDeviceDetectedPage()
        {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Looked up by key, with the designer's English wording passed as the second argument.
            lbUnlockIOS.Text = ML.GetText("TGS_Unlock_IOS", "Unlock the device screen and connect the device again.");
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            DoBack(this, e);
        }

        public void DoBack(object obj, EventArgs e)
        {
            // Copying the delegate first means a subscriber removed between the check and the call
            // cannot cause a null invocation.
            EventHandler handler = this.BackClick;
            if (handler != null)
                handler(this, e);
        }
        public event EventHandler BackClick;
    }
}
