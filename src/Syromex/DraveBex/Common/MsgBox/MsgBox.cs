/*
 * Builds the message form for a button type, shows it modally over an owner window, and keeps a
 * static list of forms so other code can close all of them, or only those whose Tag is 99.
 */
using System.Collections.Generic;

using System.Windows.Forms;

using DORLAVIO.Ctrls;
using DORLAVIO.Forms;

namespace Syromex.DraveBex.Common.MsgBox
{
    public static class MsgBox
    {
        static List<GHostForm> messageFormList = new List<GHostForm>();

        /// <summary>
        /// Uses an empty caption and the default button texts; any type not listed falls back to a
        /// single OK button.
        /// </summary>
        public static DialogResult Show(IWin32Window owner, string message, MsgBoxType type, MessageBoxIcon icon)
        {
            GHostForm form;
            switch (type)
            {
                case MsgBoxType.OkCancel:
                    form = new OKCancelMessageForm(message, icon);
                    break;
                case MsgBoxType.OK:
                    form = new OkMessageForm(message, icon);
                    break;
                case MsgBoxType.YesNo:
                    form = new YesNoMessageForm(message, icon);
                    break;
                case MsgBoxType.YesNoCacel:
                    form = new YesNoCancelMessageForm(message, icon);
                    break;
                default:
                    form = new OkMessageForm(message, icon);
                    break;
            }
            return Show(owner, form);
        }
        public static DialogResult Show(IWin32Window owner, GHostForm box)
        {
            try
            {
                // An owner that is null, has no handle, or throws when Handle is read is replaced
                // by Form.ActiveForm, which may itself be null.
                if (owner == null || owner.Handle == System.IntPtr.Zero)
                {
                    owner = Form.ActiveForm;
                }
            }
            catch
            {
                owner = Form.ActiveForm;
            }
            // The form is listed before ShowDialog blocks, so CloseAll or CloseRecoveryBox can
            // close it while it is open; the using block disposes it when ShowDialog returns.
            using (box)
            {
                messageFormList.Add(box);
                return box.ShowDialog(owner);
            }
        }

        public static void AddInstanceForm(GHostForm form)
        {
            // Adds a form shown by other code only once, even if registered repeatedly.
            if (!messageFormList.Contains(form))
            {
                messageFormList.Add(form);
            }
        }

        public static void CloseRecoveryBox()
        {
            // Walks backwards so removals do not shift entries not yet visited. A form whose Close
            // throws stays in the list.
            for (int i = messageFormList.Count - 1; i >= 0; i--)
            {
                GHostForm currForm = messageFormList[i];
                if (currForm != null && currForm.Tag != null && (int)currForm.Tag == 99)
                {
                    try
                    {
                        currForm.Opacity = 0;
                        currForm.Close();
                    }
                    catch
                    {
                        continue;
                    }
                    messageFormList.Remove(currForm);
                }
            }
        }

        public static void CloseAll()
        {
            foreach (GHostForm form in messageFormList)
            {
                if (form != null)
                {
                    try
                    {
                        form.Opacity = 0;
                        form.Close();
                    }
                    catch { }
                }
            }

            // The list is emptied even if some closes failed.
            messageFormList.Clear();
        }





    }
}
