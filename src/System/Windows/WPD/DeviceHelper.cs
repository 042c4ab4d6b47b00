/*
 * Wraps a Windows Portable Devices connection. WpdDevice opens a device by its PnP id, passing
 * client information values, and keeps the content interface. WpdObject addresses one object on
 * that device by object id. The device's descriptive properties are read through a WpdObject for
 * the root object "DEVICE", created on first use. WpdObject reads and writes single properties
 * through one-key collections, deletes itself, creates child folders and lists its children,
 * giving each child a slash-joined FullPath. Most WpdObject members catch device errors and return
 * null, false or a partial result instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace System.Windows.WPD
{
	/// <summary>
	/// Holds one opened device connection. The constructor does the opening, and every WpdObject
	/// made for this device takes its properties interface from the shared Content.
	/// </summary>
	public class WpdDevice
	{
		private IPortableDevice device;
		private IPortableDeviceContent content;
		/// <summary>
		/// Created on first use of RootObject and then reused, so all the descriptive properties
		/// below go through the same object.
		/// </summary>
		private WpdObject rootObject;

		private string deviceId;
		/// <summary>
		/// Kept exactly as passed in; DeviceId is derived from it in the constructor.
		/// </summary>
		private string pnpDeviceId;

		public WpdDevice(IPortableDeviceManager devMgr, string pnpDeviceId)
		{
			this.pnpDeviceId = pnpDeviceId;

			// These client values identify this application to the device driver; they are all set
			// before Open receives them.
			IPortableDeviceValues values = (IPortableDeviceValues)new PortableDeviceValues();
			values.SetStringValue(ref PortableDeviceKeys.WPD_CLIENT_NAME, Syromex.Forms.SimpleApplication.ProductName);
			Version appVer = new Version(Syromex.Forms.SimpleApplication.ProductVersion);
			values.SetUnsignedIntegerValue(ref PortableDeviceKeys.WPD_CLIENT_MAJOR_VERSION, (uint)appVer.Major);
			values.SetUnsignedIntegerValue(ref PortableDeviceKeys.WPD_CLIENT_MINOR_VERSION, (uint)appVer.Minor);
			values.SetUnsignedIntegerValue(ref PortableDeviceKeys.WPD_CLIENT_REVISION, (uint)appVer.Revision);
			values.SetUnsignedIntegerValue(ref PortableDeviceKeys.WPD_CLIENT_SECURITY_QUALITY_OF_SERVICE, 0x00020000);
			device = (IPortableDevice)new PortableDevice();
			device.Open(pnpDeviceId, values);
			// DeviceId is set only for ids that start with the \\?\ device-path prefix; for any
			// other id it stays null.
			if ((!string.IsNullOrEmpty(pnpDeviceId)) && pnpDeviceId.StartsWith("\\\\?\\"))
			{
				// Removes the four-character prefix and the last 39 characters, then turns each
				// '#' into '\'. An id shorter than 43 characters makes Substring throw out of the
				// constructor.
				deviceId = pnpDeviceId.Substring("\\\\?\\".Length, pnpDeviceId.Length - 39 - "\\\\?\\".Length).Replace('#', '\\');
			}

			// Fetched once from the opened device and shared with every WpdObject through the
			// Content property.
			content = device.Content();


		}

		public string Manufacturer
		{
			get
			{
				// Manufacturer, Model, SerialNumber and FirmwareVersion each forward to
				// RootObject, so every read is a fresh property request to the device; a failed
				// read returns null.
				return RootObject.Manufacturer;
			}
		}

		public string FriendlyName
		{
			get
			{
				return RootObject.FriendlyName;
			}
			set
			{
				// Writing goes through WpdObject.SetStringValue, which discards errors, so a
				// rejected change is not reported here.
				RootObject.FriendlyName = value;
			}
		}

		public string Model
		{
			get
			{
				return RootObject.Model;
			}
		}

		public string SerialNumber
		{
			get
			{
				return RootObject.SerialNumber;
			}
		}

		public string FirmwareVersion
		{
			get
			{
				return RootObject.FirmwareVersion;
			}
		}

		public IPortableDevice Device
		{
			get
			{
				return device;
			}
		}

		public IPortableDeviceContent Content
		{
			get
			{
				return content;
			}
		}


		public WpdObject RootObject
		{
			get
			{
				if (rootObject == null)
				{
					// "DEVICE" is the fixed WPD object id of the device root.
					rootObject = new WpdObject(this, "DEVICE");
				}

				return rootObject;
			}
		}


		public string PNPDeviceId
		{
			get
			{
				return pnpDeviceId;
			}
		}

		public string DeviceId
		{
			get
			{
				return deviceId;
			}
		}
	}

	/// <summary>
	/// Refers to one object by its id only. No property value is cached, so every getter asks the
	/// device again.
	/// </summary>
	public class WpdObject
	{
		private WpdDevice device;
		private IPortableDeviceProperties properties;
		private string objectId;

		public WpdObject(WpdDevice device, string objectId)
		{
			this.objectId = objectId;
			this.device = device;
			// Taken once per instance from the device's shared content and used by every property
			// read and write below.
			this.properties = device.Content.Properties;
		}

		/// <summary>
		/// Reads the current value set for this one key, changes that key in the returned set and
		/// sends the set back. Nothing is written when the read returns null, and any exception is
		/// discarded.
		/// </summary>
		public void SetStringValue(tagpropertykey key, string value)
		{
			try
			{
				IPortableDeviceKeyCollection keys = (IPortableDeviceKeyCollection)new PortableDeviceKeyCollection();
				keys.Add(ref key);
				IPortableDeviceValues vals = properties.GetValues(objectId, keys);
				if (vals != null)
				{
					vals.SetStringValue(ref key, value);
					properties.SetValues(objectId, vals);
				}
			}
			catch (Exception) { }
		}


		/// <summary>
		/// Returns the raw PropVariant value. It returns null when the read or the conversion
		/// throws, including when GetValues returns null and the chained call fails.
		/// </summary>
		public object GetValue(tagpropertykey key)
		{
			try
			{
				IPortableDeviceKeyCollection keys = (IPortableDeviceKeyCollection)new PortableDeviceKeyCollection();
				keys.Add(ref key);
				PropVariant pv = properties.GetValues(objectId, keys).GetValue(ref key);
				return pv.Value;
			}
			catch (Exception)
			{
				return null;
			}

		}

		/// <summary>
		/// Returns null when the key cannot be read, so a missing property and a failed call look
		/// the same to callers.
		/// </summary>
		public string GetStringValue(tagpropertykey key)
		{
			string result = null;
			try
			{
				IPortableDeviceKeyCollection keys = (IPortableDeviceKeyCollection)new PortableDeviceKeyCollection();
				keys.Add(ref key);
				IPortableDeviceValues vals = properties.GetValues(objectId, keys);
				if (vals != null)
				{
					vals.GetStringValue(ref key, out result);
				}
			}
			catch (Exception) { }
			return result;
		}

		public bool GetBoolValue(tagpropertykey key)
		{
			// The out value is an int and only 0 maps to false, so a failed or missing read also
			// yields false.
			int result = 0;
			try
			{

				IPortableDeviceKeyCollection keys = (IPortableDeviceKeyCollection)new PortableDeviceKeyCollection();
				keys.Add(ref key);
				IPortableDeviceValues vals = properties.GetValues(objectId, keys);
				if (vals != null)
				{
					vals.GetBoolValue(ref key, out result);
				}
			}
			catch (Exception) { }
			return result != 0;
		}


		/// <summary>
		/// 删除Windows便携设备对象
		/// </summary>
		public bool Delete()
		{

			try
			{

				// The delete call takes a collection of ids; this one holds only this object's id,
				// wrapped as a PropVariant.
				IPortableDevicePropVariantCollection objectIDs = (IPortableDevicePropVariantCollection)new PortableDevicePropVariantCollection();
				PropVariant pv = PropVariant.FromObject(objectId);
				objectIDs.Add(ref pv);
				// NO_RECURSION asks the device to delete only this object, not its children.
				device.Content.Delete(DELETE_OBJECT_OPTIONS.NO_RECURSION, objectIDs);
			}
			catch (Exception) { return false; }
			// This returns true only when the delete call did not throw.
			return true;
		}

		/// <summary>
		/// 在设备上指定文件夹内创建文件夹
		/// </summary>
		/// <param name="folderName">新设备文件夹名</param>
		public bool CreateFolderOnDevice(string folderName, out string newFolerID)
		{
			// result becomes true only after the create call returns; newFolerID stays empty on
			// any failure.
			bool result = false;
			newFolerID = string.Empty;
			string newItemId = "";
			try
			{
				newFolerID = string.Empty;

				IPortableDeviceKeyCollection keys = (IPortableDeviceKeyCollection)new PortableDeviceKeyCollection();
				// An empty key collection is read from the root object only to get a values
				// container; the new folder's properties are set on it before the create call.
				IPortableDeviceValues values = properties.GetValues("DEVICE", keys);
				// The parent is this object, so the folder is created directly under it.
				values.SetStringValue(ref PortableDeviceKeys.WPD_OBJECT_PARENT_ID, objectId);//父文件夹ID
				values.SetStringValue(ref PortableDeviceKeys.WPD_OBJECT_NAME, folderName);//新文件夹的名称
				values.SetStringValue(ref PortableDeviceKeys.WPD_OBJECT_ORIGINAL_FILE_NAME, folderName);
				values.SetGuidValue(ref PortableDeviceKeys.WPD_OBJECT_CONTENT_TYPE, ref DeviceGuids.WPD_CONTENT_TYPE_FOLDER);
				// A folder has no data stream, so it is created from properties only.
				values.SetGuidValue(ref PortableDeviceKeys.WPD_OBJECT_FORMAT, ref DeviceGuids.WPD_OBJECT_FORMAT_PROPERTIES_ONLY);
				device.Content.CreateObjectWithPropertiesOnly(values, ref newItemId);
				newFolerID = newItemId;
				result = true;
			}
			catch (Exception ex)
			{
				// Failures are only traced; callers see false and an empty id.
				Trace.WriteLine(ex.Message);
			}
			return result;

		}

		/// <summary>
		/// 对象是否可删除
		/// </summary>
		public bool CanDelete
		{
			get
			{
				// A failed or absent read gives false, so an unreadable object reports that it
				// cannot be deleted.
				return this.GetBoolValue(PortableDeviceKeys.WPD_OBJECT_CAN_DELETE);
			}
		}

		/// <summary>
		/// 对象的ID
		/// </summary>
		public string Id
		{
			get
			{
				return this.GetStringValue(PortableDeviceKeys.WPD_OBJECT_ID);
			}
		}

		/// <summary>
		/// 父对象的ID
		/// </summary>
		public string ParentId
		{
			get
			{
				return this.GetStringValue(PortableDeviceKeys.WPD_OBJECT_PARENT_ID);
			}
		}

		/// <summary>
		/// 对象持久唯一ID
		/// </summary>
		public string UniqueId
		{
			get
			{
				return this.GetStringValue(PortableDeviceKeys.WPD_OBJECT_PERSISTENT_UNIQUE_ID);
			}
		}

		/// <summary>
		/// 设备的友好名称
		/// </summary>
		public string FriendlyName
		{
			get
			{
				return this.GetStringValue(PortableDeviceKeys.WPD_DEVICE_FRIENDLY_NAME);
			}
			set
			{
				this.SetStringValue(PortableDeviceKeys.WPD_DEVICE_FRIENDLY_NAME, value);
			}
		}

		/// <summary>
		/// 设备的生产商
		/// </summary>
		public string Manufacturer
		{
			get
			{
				return this.GetStringValue(PortableDeviceKeys.WPD_DEVICE_MANUFACTURER);
			}

		}

		/// <summary>
		/// 设备型号
		/// </summary>
		public string Model
		{
			get
			{
				return this.GetStringValue(PortableDeviceKeys.WPD_DEVICE_MODEL);
			}

		}

		/// <summary>
		/// 设备序列号
		/// </summary>
		public string SerialNumber
		{
			get
			{
				return this.GetStringValue(PortableDeviceKeys.WPD_DEVICE_SERIAL_NUMBER);
			}

		}

		/// <summary>
		/// 设备固件版本
		/// </summary>
		public string FirmwareVersion
		{
			get
			{
				return this.GetStringValue(PortableDeviceKeys.WPD_DEVICE_FIRMWARE_VERSION);
			}

		}

		/// <summary>
		/// 对象名称（除设备以外的所有设备或对象）
		/// </summary>
		public string Name
		{
			get
			{
				return this.GetStringValue(PortableDeviceKeys.WPD_OBJECT_NAME);
			}
		}

		/// <summary>
		/// 文件名
		/// </summary>
		public string OriginalFileName
		{
			get
			{
				return this.GetStringValue(PortableDeviceKeys.WPD_OBJECT_ORIGINAL_FILE_NAME);

			}
		}

		public IPortableDeviceProperties Properties
		{
			get
			{
				return this.properties;
			}
		}


		public WpdDevice Device
		{
			get
			{
				return this.device;
			}
		}

		public string ObjectId
		{
			get
			{
				return this.objectId;
			}
		}

		/// <summary>
		/// Set only by the Childrens getter on the objects it creates. On the root object and on
		/// objects built directly it stays null.
		/// </summary>
		public string FullPath { get; private set; }


		public IList<WpdObject> Childrens
		{
			get
			{

				// A new list is built on each access, so each read of Childrens enumerates the
				// device again.
				List<WpdObject> childs = new List<WpdObject>();

				try
				{
					// Lists only the direct children of this object, with zero flags and no
					// filter.
					IEnumPortableDeviceObjectIDs objenum = device.Content.EnumObjects(0, objectId, null);

					UInt32 number = 0;


					do
					{
						// Ids arrive in batches of at most ten native string pointers; the loop
						// ends when Next returns zero.
						IntPtr[] objids = new IntPtr[10];
						unsafe
						{
							fixed (IntPtr* pobjids = objids)
							{
								// The array is pinned so the enumerator can write pointers into
								// it; Next returns how many entries it filled.
								number = objenum.Next((UInt32)objids.Length, new IntPtr(pobjids));
							}
						}


						if (number > 0)
						{
							for (int i = 0; i < number; i++)
							{

								IntPtr ptr = objids[i];
								// The id string is copied out before its native memory is freed,
								// and each pointer is freed exactly once.
								string id = Marshal.PtrToStringUni(ptr);
								Marshal.FreeCoTaskMem(ptr);
								WpdObject obj = new WpdObject(this.device, id);
								// Children of an object with no FullPath, such as the root, get
								// just their original file name, or "/" when that name is null.
								obj.FullPath = obj.OriginalFileName ?? "/";
								if (!string.IsNullOrEmpty(FullPath))
								{
									// With a parent path, the name is appended and doubled slashes
									// are collapsed: parent "/" and child "DCIM" give "//DCIM",
									// which becomes "/DCIM".
									obj.FullPath = string.Format("{0}/{1}", FullPath, obj.OriginalFileName).Replace("//", "/");
								}
								childs.Add(obj);

							}
						}

					} while (number > 0);
				}
				catch (Exception) { }

				// When an exception stops the enumeration, the children gathered before it are
				// still returned.
				return childs;
			}
		}
	}



}
