/*
 * Shows modal message dialogs built on MessageForm and keeps a static list of the ones currently
 * open so they can be closed from elsewhere. Every Show and ShowSheet overload fills in defaults
 * and ends in the eight-argument Show. That overload picks an owner, positions the form, sets an
 * optional OK button text, then opens it with ShowDialog or ShowSheetDialog. A form is added to
 * the list before it is shown and removed in a finally block once the dialog call returns or
 * throws. CloseCurrentMessageBox and CloseAll act only on the forms listed at the time they run.
 */
namespace ZALRELIN.UI.MessageBoxes
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using DORLAVIO.Localization;
    using Syromex.DraveBex.Common.MsgBox;

    public static class SkinMessageBox
    {
        /// <summary>
        /// Read and changed without any locking; the core Show overload adds each form before
        /// showing it and removes it afterwards, and CloseAll empties it.
        /// </summary>
        private static List<MessageForm> messageFormList = new List<MessageForm>();

        /// <summary>
        /// Error dialog with a single OK button and the Hand icon; it goes through the non-sheet
        /// path, like the plain Show overloads.
        /// </summary>
        public static DialogResult ShowError(IWin32Window owner, string message)
        {
            return Show(owner,
                message,
                ML.GetText("INF_Error", "Error"),
                MessageBoxButtons.OK,
                MessageBoxIcon.Hand);
        }

        /// <summary>
        /// With no owner, the core overload falls back to Form.ActiveForm, and if that is null too
        /// it centers the dialog on the screen. Example: Show("Saved") passes through the
        /// owner/message overload, gets OK and the Information icon, then Button1 as default
        /// button, showAsSheet false and an empty okText.
        /// </summary>
        public static DialogResult Show(string message)
        {
            return Show(null, message);
        }

        public static DialogResult Show(string message, string caption, MessageBoxButtons buttons)
        {
            return Show(null, message, caption, buttons);
        }

        public static DialogResult Show(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return Show(null, message, caption, buttons, icon);
        }

        public static DialogResult Show(IWin32Window owner, string message)
        {
            return Show(owner, message,
                ML.GetText("INF_Information", "Information"),
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }

        public static DialogResult Show(IWin32Window owner, string message, string caption,
            MessageBoxButtons buttons)
        {
            return Show(owner, message, caption, buttons,
                MessageBoxIcon.Information);
        }

        /// <summary>
        /// An empty okText, the default, leaves the form's own OK button text unchanged.
        /// </summary>
        public static DialogResult Show(IWin32Window owner, string message, string caption,
            MessageBoxButtons buttons, MessageBoxIcon icon, string okText = "")
        {
            return Show(owner, message, caption, buttons, icon, MessageBoxDefaultButton.Button1, okText);
        }

        /// <summary>
        /// Fixes showAsSheet to false, so the dialog opens through ShowDialog.
        /// </summary>
        public static DialogResult Show(IWin32Window owner, string message, string caption,
            MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, string okText = "")
        {
            return Show(owner, message, caption, buttons, icon, defaultButton, false, okText);
        }

        /// <summary>
        /// Takes the same arguments as ShowError and calls Show, so the dialog opens through
        /// ShowDialog.
        /// </summary>
        public static DialogResult ShowSheetError(IWin32Window owner, string message)
        {
            return Show(owner,
                message,
                ML.GetText("INF_Error", "Error"),
                MessageBoxButtons.OK,
                MessageBoxIcon.Hand);
        }

        /// <summary>
        /// The ShowSheet overloads that lack either an owner or an icon forward to Show, which ends
        /// with showAsSheet false; only the ShowSheet overloads taking both an owner and an icon
        /// pass showAsSheet true.
        /// </summary>
        public static DialogResult ShowSheet(string message)
        {
            return Show(null, message);
        }

        public static DialogResult ShowSheet(string message, string caption, MessageBoxButtons buttons)
        {
            return Show(null, message, caption, buttons);
        }

        public static DialogResult ShowSheet(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return Show(null, message, caption, buttons, icon);
        }

        public static DialogResult ShowSheet(IWin32Window owner, string message)
        {
            return Show(owner, message,
                ML.GetText("INF_Information", "Information"),
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }

        public static DialogResult ShowSheet(IWin32Window owner, string message, string caption,
            MessageBoxButtons buttons)
        {
            return Show(owner, message, caption, buttons,
                MessageBoxIcon.Information);
        }

        public static DialogResult ShowSheet(IWin32Window owner, string message, string caption,
            MessageBoxButtons buttons, MessageBoxIcon icon, string okText = "")
        {
            return ShowSheet(owner, message, caption, buttons, icon, MessageBoxDefaultButton.Button1, okText);
        }

        /// <summary>
        /// Sets showAsSheet to true, so the core overload calls ShowSheetDialog instead of
        /// ShowDialog.
        /// </summary>
        public static DialogResult ShowSheet(IWin32Window owner, string message, string caption,
            MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, string okText = "")
        {
            return Show(owner, message, caption, buttons, icon, defaultButton, true, okText);
        }

        public static DialogResult Show(IWin32Window owner, string message, string caption,
            MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, bool showAsSheet, string okText = "")
        {
            // A null owner, or one whose Handle is zero, is replaced by the active form; that can
            // itself be null when no form of the application is active.
            if (owner == null || owner.Handle == System.IntPtr.Zero)
            {
                owner = Form.ActiveForm;
            }

            // The using block disposes the form once the dialog call has returned, after the
            // finally block has taken it off the list.
            using (var messageForm = new MessageForm(message, caption, buttons, icon, defaultButton))
            {
                messageFormList.Add(messageForm);

                if (owner != null)
                {
                    // HandleRef keeps the owner object reachable while its handle is passed to the
                    // native checks.
                    var handleRef = new System.Runtime.InteropServices.HandleRef(owner, owner.Handle);
                    // When the owner is minimized or not visible, the dialog is centered on the
                    // screen rather than left at its default start position.
                    if (Win32NativeMethods.IsIconic(handleRef) || !Win32NativeMethods.IsWindowVisible(handleRef))
                    {
                        messageForm.StartPosition = FormStartPosition.CenterScreen;
                    }
                    var owenrtopform = owner as Form;
                    // Only an owner that is a Form can be checked for TopMost; other IWin32Window
                    // owners keep the default appear transition.
                    if (null != owenrtopform && owenrtopform.TopMost)
                    {
                        messageForm.AppearTransition.AnimateType = DORLAVIO.Forms.WindowAnimateType.SlideInNone;
                    }
                }
                else
                {
                    messageForm.StartPosition = FormStartPosition.CenterScreen;
                }

                if (!string.IsNullOrEmpty(okText))
                {
                    messageForm.OKButtonText = okText;
                }

                // The finally block removes the form from the list whichever way the dialog call
                // ends, including when it throws.
                try
                {
                    if (showAsSheet)
                    {
                        return messageForm.ShowSheetDialog(owner);
                    }

                    return messageForm.ShowDialog(owner);
                }
                finally
                {
                    messageFormList.Remove(messageForm);
                }
            }
        }

        /// <summary>
        /// Closes the first form in the list, the oldest one still listed, because forms are
        /// appended as they are shown; any newer dialogs stay open. An exception from Close is
        /// written to the trace output instead of propagating.
        /// </summary>
        public static void CloseCurrentMessageBox()
        {
            if (messageFormList.Count > 0)
            {
                try
                {
                    messageFormList[0].Close();
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine(e);
                }
            }
        }

        /// <summary>
        /// Closes every listed form, ignoring any exception from Close, then empties the list. The
        /// core overload's finally block still calls Remove for each form later, and that does
        /// nothing on a list already cleared.
        /// </summary>
        public static void CloseAll()
        {
            foreach (var item in messageFormList)
            {
                if (item != null)
                {
                    try
                    {
                        item.Close();
                    }
                    catch { }
                }
            }
            messageFormList.Clear();
        }
    }
}
