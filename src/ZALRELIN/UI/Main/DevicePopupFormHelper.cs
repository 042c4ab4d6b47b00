/*
 * Closes open popup windows that implement IDevicePopupForm, either all of them or only those
 * bound to one device.
 */
using System.Windows.Forms;

namespace ZALRELIN.UI.Main
{
    internal static class DevicePopupFormHelper
    {   
        public static void CloseAll(ZALRELIN.Device.IMobileDevice device)
        {
            // Closing a form removes it from Application.OpenForms, so the loop walks an ArrayList
            // copy to avoid changing the collection while enumerating it.
            foreach (System.Windows.Forms.Form frm in new System.Collections.ArrayList(System.Windows.Forms.Application.OpenForms))
            {
                IDevicePopupForm form = frm as IDevicePopupForm;

                // Device is matched by reference equality, since an interface type has no
                // overloaded ==.
                if(form != null && form.Device == device)
                {
                    frm.Close();
                }
            }
        }

        public static void CloseAll()
        {
            foreach (System.Windows.Forms.Form frm in new System.Collections.ArrayList(System.Windows.Forms.Application.OpenForms))
            {
                if (frm is IDevicePopupForm)
                {
                    frm.Close();
                }
            }
        }
    }
}
