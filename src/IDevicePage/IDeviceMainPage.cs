/*
 * Contract for a device page: its control, connecting by a string, and log generation.
 */
using System.Windows.Forms;
using DORLAVIO.Ctrls;
using ZALRELIN.Device;
using DORLAVIO.Localization;

namespace IDevicePage
{
    public interface IDeviceMainPage
    {
        GUserControl Page { get; }
        void DoConnect(string psn);
        void DoLogGenerate();
    }
}
