/*
 * A fixed dialog that hosts NoDeviceDetectedPage and an OK button set to DialogResult.OK.
 */
using System;
using System.Windows.Forms;
using DORLAVIO.Ctrls;
using DORLAVIO.Localization;

namespace ZALRELIN.UI.Connection
{
    partial class iOSConnectGuideForm : GHostForm
    {
        public iOSConnectGuideForm()
        {
            InitializeComponent();
        }

        protected override void OnLanguageChanged(EventArgs args)
        {
            // Looked up by key on each language change.
            btnOk.Text = ML.GetText("INF_OK");
            base.OnLanguageChanged(args);
        }
    }
}
