/*
 * Registers an add-in with the base client under a fixed identifier and declares that it runs in
 * native-only mode. It supplies neither a main form nor a main control, returning null for both.
 */
using ZALRELIN.Forms;
using DORLAVIO.Localization;

namespace ZALRELIN.Addins
{
    public class AddinProgram : AddinClient
    {
        public AddinProgram()
            : base("com.syromex.drfonewin.clone")
        { }

        public override AddinRunMode RunMode
        {
            get
            {
                return AddinRunMode.NativeOnly;
            }
        }

        // Implementations;
        public override IAddinForm GetMainForm()
        {
            return null;
        }
        // Implementations;
        public override IAddinContainerControl GetMainControl()
        {
            return null;
        }
    }
}
