/*
 * Turns property dictionaries of USB descriptor data into read-only objects for one interface
 * (USBInterfaceDescInfo) and one device (USBDeviceDescInfo). Each constructor reads every key once
 * into typed fields, and the properties only return those fields. USBInterfaceDescInfo.ClassGuid
 * is the one computed value: it derives a device interface class from the class, subclass,
 * protocol and endpoint count. USBDeviceDescInfo also takes ownership of a SafeHandle, which it
 * closes on Dispose and then reports as null. The endpoint and interface lists start empty and are
 * handed out as the same live list on every call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ZALRELIN.Serialization;
using ZALRELIN.Device;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Interop
{
	/// <summary>
	/// Interface descriptor built from a property dictionary. Missing keys default to 0 or an empty
	/// string, and a null dictionary leaves every field at its default.
	/// </summary>
	internal class USBInterfaceDescInfo : IUSBInterfaceDescInfo
	{
        /// <summary>
        /// Each value is copied into a field at construction. Later changes to the dictionary do
        /// not reach these properties.
        /// </summary>
        public USBInterfaceDescInfo(NSDictionary properties)
        {
            if (properties != null)
            {
                this.clientClass = properties.TryGetString("IOUserClientClass", string.Empty);
                this.interfaceName = properties.TryGetString("USB Interface Name", string.Empty);
                // Descriptor fields are one byte wide, so the casts truncate; a stored 0x1FF would
                // become 0xFF.
                this.iinterface = (byte)properties.TryGetValue("iInterface", 0);
                this.alternateSetting = (byte)properties.TryGetValue("bAlternateSetting", 0);
                this.interfaceNumber = (byte)properties.TryGetValue("bInterfaceNumber", 0);
                this.interfaceClass = (byte)properties.TryGetValue("bInterfaceClass", 0);
                this.interfaceSubClass = (byte)properties.TryGetValue("bInterfaceSubClass", 0);
                this.interfaceProtocol = (byte)properties.TryGetValue("bInterfaceProtocol", 0);
                this.numEndpoints = (byte)properties.TryGetValue("bNumEndpoints", 0);

                // locationID is kept as a full int without a byte cast, so none of its bits are
                // lost.
                this.locationID = properties.TryGetValue("locationID", 0);
            }
        }

        #region IUSBInterfaceDescInfo Members
        /// <summary>
        /// Every byte field is widened to int on the way out, so these numeric properties always
        /// lie between 0 and 255.
        /// </summary>
        public int Number
        {
            get { return this.interfaceNumber; }
        }

        public int AlternateSetting
        {
            get { return this.alternateSetting; }
        }

        public int NumEndpoints
        {
            get { return this.numEndpoints; }
        }

        public int InterfaceClass
        {
            get { return this.interfaceClass; }
        }

        public int InterfaceSubClass
        {
            get { return this.interfaceSubClass; }
        }

        public int InterfaceProtocol
        {
            get { return this.interfaceProtocol; }
        }

        public int iInterface
        {
            get { return this.iinterface; }
        }

        public string InterfaceName
        {
            get { return this.interfaceName; }
        }

        public int LocationID
        {
            get { return this.locationID; }
        }

        public string ClientClass
        {
            get { return this.clientClass; }
        }

        /// <summary>
        /// The same list instance is returned on each call. Anything added through it is seen by
        /// every holder of this object.
        /// </summary>
        public System.Collections.Generic.ICollection<IUSBEndpointDescInfo> Endpoints
        {
            get { return this.endPoints; }
        }

        /// <summary>
        /// Maps class, subclass and protocol to a device interface class. Unmatched combinations
        /// give Guid.Empty.
        /// </summary>
        public Guid ClassGuid
        {
            // The result is computed from the stored fields on every read. Example: class 0xFF,
            // subclass 0x42, protocol 0x01 with 2 endpoints gives AndroidUSBClassId. The same
            // triple with 3 endpoints falls through with Guid.Empty.
            get
            {
                Guid classGuid = Guid.Empty;
                switch (this.interfaceClass)
                {
                    // Still imaging
                    case 0x06:
                        // Only subclass 0x01 with protocol 0x01 maps here. Class 0x06 with any
                        // other pair stays Guid.Empty.
                        if (this.interfaceSubClass == 0x01 &&
                            this.interfaceProtocol == 0x01)
                        {
                            classGuid = DeviceClassGuids.GUID_DEVINTERCLASS_WPD;
                        }
                        break;
                    // Hub
                    case 0x09:
                        // Subclass, protocol and endpoint count are not checked for hubs. Every
                        // class 0x09 interface gets the hub GUID.
                        classGuid = DeviceClassGuids.UsbHubClassId;
                        break;
                    // Vendor specific
                    case 0xFF:
                        if (this.interfaceSubClass == 0x42 &&
                            this.interfaceProtocol == 0x01)
                        {
                            // The Android and iOS matches also need exactly two endpoints. An
                            // interface with a matching triple but another endpoint count gets no
                            // GUID.
                            if (this.numEndpoints == 2)
                            {
                                classGuid = DeviceClassGuids.AndroidUSBClassId;
                            }
                        }
                        else if (this.interfaceSubClass == 0xFE &&
                                 this.interfaceProtocol == 0x02)
                        {
                            if (this.numEndpoints == 2)
                            {
                                classGuid = DeviceClassGuids.IOSUSBInterfaceId;
                            }
                        }
                        else if (this.interfaceSubClass == 0xFF &&
                                 this.interfaceProtocol == 0x00)
                        {
                            // Unlike the two vendor matches above, this one does not check the
                            // endpoint count.
                            classGuid = DeviceClassGuids.GUID_DEVINTERCLASS_WPD;
                        }
                        break;
                    // Any other class, for example 0x08, returns Guid.Empty.
                    default:
                        break;
                }

                return classGuid;
            }
        }
        #endregion

        byte descriptorType;
        /// <summary>
        /// These descriptor values are set only by the constructor and nothing else writes them. A
        /// null dictionary therefore leaves them all at 0.
        /// </summary>
        byte interfaceNumber;
        byte alternateSetting;
        byte numEndpoints;
        byte interfaceClass;
        byte interfaceSubClass;
        byte interfaceProtocol;
        byte iinterface;
        string interfaceName;
        string clientClass;
        int locationID;
        /// <summary>
        /// Created with the object, so Endpoints is never null, even when the constructor got no
        /// dictionary.
        /// </summary>
        IList<IUSBEndpointDescInfo> endPoints = new List<IUSBEndpointDescInfo>();
    }

    /// <summary>
    /// Device descriptor built from a property dictionary. It owns the SafeHandle and closes it on
    /// Dispose.
    /// </summary>
    class USBDeviceDescInfo : IUSBDeviceDescInfo, IDisposable
	{
        /// <summary>
        /// The handle, path, name and className are stored even when properties is null. From here
        /// on this object owns the handle and closes it in Dispose.
        /// </summary>
        public USBDeviceDescInfo(System.Runtime.InteropServices.SafeHandle handle, string path, string name, string className, NSDictionary properties)
        {
            this.handle = handle;

            this.id = path;

            this.name = name;

            this.className = className;

            if (properties != null)
            {
                this.locationID = properties.TryGetValue("locationID", 0);

                this.manufacturer = properties.TryGetString("USB Vendor Name");
                this.product = properties.TryGetString("USB Product Name");
                this.serialNumber = properties.TryGetString("USB Serial Number");
                this.iManufacturer = (byte)properties.TryGetValue("iManufacturer", 0);
                this.iProduct = (byte)properties.TryGetValue("iProduct", 0);
                this.iSerialNumber = (byte)properties.TryGetValue("iSerialNumber", 0);

                // idProduct and idVendor are stored as full ints with no byte cast.
                this.idProduct = properties.TryGetValue("idProduct", 0);
                this.idVendor = properties.TryGetValue("idVendor", 0);

                this.deviceClass = (byte)properties.TryGetValue("bDeviceClass", 0);
                this.deviceSubClass = (byte)properties.TryGetValue("bDeviceSubClass", 0);
                this.deviceProtocol = (byte)properties.TryGetValue("bDeviceProtocol", 0);

                // -1 marks an absent port or address. When there is no port, the USB address
                // stands in for it, and -1 remains if both are missing.
                this.portNum = properties.TryGetValue("PortNum", -1);
                this.address = properties.TryGetValue("USB Address", -1);

                // Example: with no PortNum and a USB Address of 3, portNum becomes 3. A PortNum of
                // 2 stays 2 whatever the address is. This reads the PortNum property, which
                // returns the field just assigned.
                if (this.PortNum < 0)
                {
                    this.portNum = this.address;
                }

                this.clientClass = properties.TryGetValue("IOUserClientClass", string.Empty);
                // The number is cast to the enum unchecked, so a value with no matching member
                // passes through as is. A missing key gives the enum's zero value.
                this.speed = (USBConnectionSpeed)properties.TryGetValue("Device Speed", 0);
                this.bcdDevice = properties.TryGetValue("bcdDevice", 0);
                // bcdUSB is a two-byte field, so both bytes are kept; 0x0200 stays 0x0200.
                this.bcdUSB = (ushort)properties.TryGetValue("bcdUSB", 0);
                this.maxPacketSize0 = (byte)properties.TryGetValue("bMaxPacketSize0", 0);
                this.numConfigurations = (byte)properties.TryGetValue("bNumConfigurations", 0);

                // Stays null when the key is missing or holds no dictionary under that lookup.
                this.plugInTypes = properties.TryGetValue("IOCFPlugInTypes", null as NSDictionary);

                this.supportsIPhoneOS = properties.TryGetValue("SupportsIPhoneOS", false);
                this.builtIn = properties.TryGetValue("Built-In", false);
                // Only the text "yes", in any case, counts as non-removable.
                this.nonRemovable = string.Equals(properties.TryGetValue("non-removable", string.Empty), "yes", StringComparison.OrdinalIgnoreCase);
            }
        }

        #region IDisposable Members
        /// <summary>
        /// disposing is not read, so Dispose() and any other caller get the same behaviour.
        /// </summary>
        void Dispose(bool disposing)
        {
            // The field is cleared before closing, so a repeated Dispose finds null and does
            // nothing.
            System.Runtime.InteropServices.SafeHandle handle = this.handle;

            if (handle != null)
            {
                this.handle = null;
                // Use close() instead of dispose() to force CloseHandle() to be invoked.
                handle.Close();
            }
        }

        /// <summary>
        /// After this call Handle returns null. A reference obtained earlier still points to the
        /// now closed handle.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region IUSBDeviceDescInfo Members
        public string Id
        {
            get { return this.id; }
        }

        public string Name
        {
            get { return this.name; }
        }

        /// <summary>
        /// Hands out the owned handle itself, not a copy, and gives null once the object has been
        /// disposed.
        /// </summary>
        public System.Runtime.InteropServices.SafeHandle Handle
        {
            get
            {
                return this.handle;
            }
        }

        public string Manufacturer
        {
            get { return this.manufacturer; }
        }

        public string Product
        {
            get { return this.product; }
        }

        public string SerialNumber
        {
            get { return this.serialNumber; }
        }

        public int BCDUSB
        {
            get { return this.bcdUSB; }
        }

        public int DeviceClass
        {
            get { return this.deviceClass; }
        }

        public int DeviceSubClass
        {
            get { return this.deviceSubClass; }
        }

        public int DeviceProtocol
        {
            get { return this.deviceProtocol; }
        }

        public int MaxPacketSize0
        {
            get { return this.maxPacketSize0; }
        }

        public int IdVendor
        {
            get { return this.idVendor; }
        }

        public int IdProduct
        {
            get { return this.idProduct; }
        }

        public int BCDDevice
        {
            get { return this.bcdDevice; }
        }

        public int IManufacturer
        {
            get { return this.iManufacturer; }
        }

        public int IProduct
        {
            get { return this.iProduct; }
        }

        public int ISerialNumber
        {
            get { return this.iSerialNumber; }
        }

        public int NumConfigurations
        {
            get { return this.numConfigurations; }
        }

        public int LocationID
        {
            get { return this.locationID; }
        }

        public int Address
        {
            get { return this.address; }
        }

        public int PortNum
        {
            get { return this.portNum; }
        }

        public bool DeviceIsHub
        {
            get { return this.deviceIsHub; }
        }

        public int NumberOfOpenPipes
        {
            get { return this.numberOfOpenPipes; }
        }

        public string ClientClass
        {
            get { return this.clientClass; }
        }

        public Guid ClassGuid
        {
            get { return this.classGuid; }
        }

        public USBConnectionStatus ConnectionStatus
        {
            get { return this.connectionStatus; }
        }

        public USBConnectionSpeed Speed
        {
            get { return this.speed; }
        }

        public bool SupportsIPhoneOS
        {
            get { return this.supportsIPhoneOS; }
        }

        public bool BuiltIn
        {
            get { return this.builtIn; }
        }

        public bool NonRemovable
        {
            get { return this.nonRemovable; }
        }

        /// <summary>
        /// Created with the object, so this is never null. It starts empty, and additions made
        /// through it are shared by every caller.
        /// </summary>
        public System.Collections.Generic.ICollection<IUSBInterfaceDescInfo> Interfaces
        {
            get { return this.interfaces; }
        }
        #endregion

        /// <summary>
        /// Cleared to null by Dispose, which is how a repeated Dispose knows the handle has already
        /// been closed.
        /// </summary>
        System.Runtime.InteropServices.SafeHandle handle;
        string id;
        string name;
        string manufacturer;
        string product;
        string serialNumber;
        ushort bcdUSB;
        byte deviceClass;
        byte deviceSubClass;
        byte deviceProtocol;
        byte maxPacketSize0;
        int idVendor;
        int idProduct;
        int bcdDevice;
        byte iManufacturer;
        byte iProduct;
        byte iSerialNumber;
        byte numConfigurations;
        int locationID;
        int address;
        int portNum;
        bool deviceIsHub;
        int numberOfOpenPipes;
        string className;
        string clientClass;
        Guid classGuid;
        USBConnectionStatus connectionStatus;
        USBConnectionSpeed speed;
        bool supportsIPhoneOS;
        bool builtIn;
        bool nonRemovable;
        Dictionary<string, object> plugInTypes;
        IList<IUSBInterfaceDescInfo> interfaces = new List<IUSBInterfaceDescInfo>();
    }
}
