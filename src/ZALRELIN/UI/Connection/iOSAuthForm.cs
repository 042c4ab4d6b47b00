/*
 * Shows a non-blocking prompt while an iOS device connection waits for authentication or trust,
 * and closes it on request. A static instance field tracks the current window: the constructor
 * sets it, OnFormClosed clears it, and Show, CheckAuthPending and CloseCurrent read it. Show
 * closes any visible prompt first and queues the new one on the owner through BeginInvoke. Closing
 * with Cancel, the default result, cancels the device's pending connect, while CloseCurrent lets
 * callers close with another result.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using ZALRELIN.Device;
using ZALRELIN.UI.MessageBoxes;
using DORLAVIO.Ctrls;
using DORLAVIO.Localization;
using Syromex.DraveBex.Common.MsgBox;

namespace ZALRELIN.UI.Connection {
  /// <summary>
  /// This window is present when a connection with an iOS device doesn't pass the
  /// authentication. It disappears when the connection completes or the device is
  /// disconnected. Show only for the owner control.
  /// </summary>
  [DesignerCategory("Code")]
  internal class iOSAuthForm : MessageForm {
    IMobileDevice device;
    IGControl owner;

    private static iOSAuthForm instance;

    public static void Show(IGControl owner, IMobileDevice device, string messageText) {
      if (instance != null && instance.Visible) {
        // Closing clears instance (OnFormClosed) and disposes the window, so the new one is
        // queued on the owner.
        instance.Close();
        ((Control)owner).BeginInvoke(new MethodInvoker(delegate() {
          DoShow(owner, device, messageText);
        }));
      }
      else
        DoShow(owner, device, messageText);
    }

    private static void DoShow(IGControl owner, IMobileDevice device, string messageText) {
      // Nothing is shown for a null device or when the connection status is neither WaitingForAuth
      // nor WaitingForTrust.
      if (device != null) {
        if (device.Connection.Status == DeviceConnectionStatus.WaitingForAuth ||
          device.Connection.Status == DeviceConnectionStatus.WaitingForTrust) {
          var mb = new iOSAuthForm(device, messageText, ML.GetText("INF_Information", "Information"),
            MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
          mb.StartPosition = FormStartPosition.CenterParent;
          mb.owner = owner;
          // On Windows the form is shown modeless over the owner; elsewhere it is a sheet dialog,
          // and a Cancel result from it also cancels the connect here.
          if (ZALRELIN.Common.OSUtils.IsWindows)
            mb.Show(owner);
          else if (mb.ShowSheetDialog(owner) == System.Windows.Forms.DialogResult.Cancel)
            device.Connection.CancelConnect();
        }
      }
    }

    internal iOSAuthForm(IMobileDevice device, string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
      : base(message, caption, buttons, icon, MessageBoxDefaultButton.Button1) {
      InitializeComponent();
      HideButtons();
      this.device = device;
      this.AppearTransition.AnimateType = DORLAVIO.Forms.WindowAnimateType.Form;
      // Cancel is the default result, so closing the window without setting another one cancels
      // the connect in OnFormClosed.
      this.DialogResult = DialogResult.Cancel;
      instance = this;
    }

    public static bool CheckAuthPending(IMobileDevice device) {
      var w = instance;
      return w != null && w.Visible && w.device == device;
    }

    public static void CloseCurrent(IMobileDevice device, DialogResult result) {
      if (instance != null) {
        var w = instance;
        // Only the prompt for the given device is closed; a prompt for another device stays open.
        if (w == null || w.device == device) {
          w.DialogResult = result;
          w.Close();
        }
      }
    }

    protected override void OnShowWindow(DORLAVIO.Forms.ShowWindowEventArgs e) {
      if (e.Show && owner != null) {
        var rownerScreen = owner.RectangleToScreen(owner.ClientRectangle);
        var bounds = Bounds;
        // Centers on the owner's client area in screen coordinates: owner X 100, width 800 and
        // form width 485 give X = 100 + 315 / 2 = 257 with integer division.
        bounds.X = rownerScreen.X + (rownerScreen.Width - Bounds.Width) / 2;
        bounds.Y = rownerScreen.Y + (rownerScreen.Height - Bounds.Height) / 2;
        Bounds = bounds;
      }
      base.OnShowWindow(e);
    }

    protected override void OnFormClosed(FormClosedEventArgs e) {
      // Clears instance only while it still refers to this window, so a newer prompt is not
      // dropped.
      if (instance == this)
        instance = null;
      base.OnFormClosed(e);
      if (DialogResult == System.Windows.Forms.DialogResult.Cancel)
        device.Connection.CancelConnect();
    }

    private void linkHelp_LinkClicked(object sender, GLinkLabelLinkClickedEventArgs e) {
      using (var form = new ZALRELIN.UI.Main.FeedBackForm())
        form.ShowSheetDialog(this);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent() {
      this.SuspendLayout();
      // 
      // iOSAuthForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
      this.ClientSize = new System.Drawing.Size(485, 114);
      this.Name = "iOSAuthForm";
      this.ResumeLayout(false);

    }

    #endregion
  }
}
