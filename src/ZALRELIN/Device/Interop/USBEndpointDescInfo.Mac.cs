/*
 * Read-only holder for one USB endpoint descriptor's fields, exposed through IUSBEndpointDescInfo
 * as getters over private fields.
 */
using System;

namespace ZALRELIN.Device.Interop {
    /// <summary>
    /// Each property returns its backing field unchanged, with no conversion or check, and
    /// Direction and Type are stored, not derived from Address or Attributes.
    /// </summary>
    class USBEndpointDescInfo :IUSBEndpointDescInfo{
        private int descriptorType;
        private int address;
        private USBEndpointDirection direction;
        private USBEndpointType type;
        private int attributes;
        private int maxPacketSize;
        private int interval;

        public int DescriptorType {
            get { return descriptorType; }
        }
        public int Address {
            get { return address; }
        }
        public USBEndpointDirection Direction {
            get { return direction; }
        }
        public USBEndpointType Type {
            get { return type; }
        }
        public int Attributes {
            get { return attributes; }
        }
        public int MaxPacketSize {
            get { return maxPacketSize; }
        }
        public int Interval {
            get { return interval; }
        }

    }
}
