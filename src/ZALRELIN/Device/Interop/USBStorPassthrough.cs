/*
 * Chooses a vendor-specific byte sequence by matching the USB vendor id against AndroidVenderIds,
 * then returns the boolean result.
 */
using Microsoft.Win32.SafeHandles;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Interop
{
    internal static class USBStorPassthrough
    {
        public static bool EjectUsbStor(int vid, string physicalDeviceObjectName)
        {
            bool result = false;
            byte[] ejectBytes = null;

            // The integer id is cast to the enum, so an id that matches no case falls to the
            // default branch and leaves ejectBytes null.
            switch ((AndroidVenderIds)vid)
            {
                // 0x12D1
                case AndroidVenderIds.ASUS:
                    {
                        ejectBytes = new byte[] { 0x11, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                    }
                    break;
                // 0x19D2
                case AndroidVenderIds.Motorola2:
                    {
                        ejectBytes = new byte[] {0x85, 0x01, 0x01, 0x01, 0x18, 0x01, 0x01, 0x01, 0x01, 0x01};
                    }
                    break;
                // 0x17EF
                case AndroidVenderIds.Samsung:
                    {
                        ejectBytes = new byte[] {0x06, 0xF5, 0x04, 0x02, (byte)'R', (byte)'p'};
                    }
                    break;
                default:
                    break;
            }

            return result;
        }
    }
}
