/*
 * Discovers and watches macOS USB devices through IOKit. DevNodeInfoEnumerable walks a native
 * IOKit iterator and, when given a device class GUID, keeps only entries whose interface class,
 * subclass, protocol and endpoint count match that GUID. MacNativeMethods and its vtable layouts
 * expose the IOKit and plug-in calls, and IOStringTMarshaler passes strings as fixed-size UTF-8
 * buffers. MacUsbNotifier registers first-match and terminate notifications on a thread-pool run
 * loop and caches one description per registry path, plus a map from native handle to path.
 * Disconnects are reported only for handles that a connect or lookup stored in both maps first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

using ZALRELIN.IO;
using ZALRELIN.Serialization;
using ZALRELIN.Utilities;
using ZALRELIN.Utilities.Interop;

namespace ZALRELIN.Device.Interop.Mac
{
	#region UsbInterop

	/// <summary>
	/// Yields node info for IOKit iterator entries. Every enumerator shares the one iterator
	/// handle, and disposing an enumerator closes it, so each instance is meant to be enumerated
	/// once.
	/// </summary>
	internal class DevNodeInfoEnumerable : IEnumerable<IEnumDevNodeInfo>
	{
		private IOIteratorHandle handle;
		/// <summary>
		/// Guid.Empty turns filtering off, so MoveNext returns every entry.
		/// </summary>
		private Guid classGuid;

		public DevNodeInfoEnumerable(IOIteratorHandle handle): this(handle, Guid.Empty)
		{}

		public DevNodeInfoEnumerable(IOIteratorHandle handle, Guid classGuid)
		{
			this.handle = handle;
			this.classGuid = classGuid;}

		public IEnumerator<IEnumDevNodeInfo> GetEnumerator()
		{
			return new Enumerator(handle, classGuid);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return new Enumerator(handle, classGuid);
		}

		private class Enumerator: IEnumerator<IEnumDevNodeInfo>
		{
			IOIteratorHandle nodeItor;
			/// <summary>
			/// Holds the entry from the last MoveNext. It is closed before the next fetch and on
			/// Dispose.
			/// </summary>
			IOObjectHandle current;
			Guid classGuid;
			public Enumerator(IOIteratorHandle handle, Guid classGuid)
			{
				this.nodeItor = handle;
				this.classGuid = classGuid;
			}

			/// <summary>
			/// Closes the shared iterator as well as the current entry. Later enumeration of the
			/// same DevNodeInfoEnumerable sees an invalid handle and yields nothing.
			/// </summary>
			public void Dispose()
			{
				current.SafeClose();
				nodeItor.SafeClose();
			}

			object IEnumerator.Current
			{
				get { return Current; }
			}

			/// <summary>
			/// Builds a new EnumDevNodeInfo on every read, looking up the node id again from the
			/// current entry. Status is always None.
			/// </summary>
			public IEnumDevNodeInfo Current
			{
				get
				{
					string nodeId = DeviceHelper.GetDeviceNodeId(current);
					return new EnumDevNodeInfo(current, nodeId, classGuid, DevNodeStatus.None);
				}
			}

			/// <summary>
			/// Closes the previous entry, then advances. With no class GUID it takes the next entry
			/// as is. Otherwise it keeps fetching until an entry's interface triple matches the
			/// GUID's rule or the iterator returns an invalid handle. The result is false once the
			/// iterator is invalid or exhausted.
			/// </summary>
			public bool MoveNext()
			{
				current.SafeClose();
				if (nodeItor.IsValid())
				{
					if(classGuid == Guid.Empty)
						current = MacNativeMethods.IOIteratorNext(nodeItor);
					else
						do
						{
							current = MacNativeMethods.IOIteratorNext(nodeItor);
							var interfaceInfo = DeviceHelper.GetDeviceNodeInterfaceInfo(current);
							// In a do-while, continue jumps to the while test, so an entry without
							// interface info is skipped as long as a valid handle was returned.
							if (interfaceInfo == null) continue;

							// The WPD GUID accepts either of two class/subclass/protocol triples
							// and does not check the endpoint count.
							if(classGuid == DeviceClassGuids.GUID_DEVINTERCLASS_WPD)
							{
								if(interfaceInfo.InterfaceClass == 6 && interfaceInfo.InterfaceSubClass == 1 && interfaceInfo.InterfaceProtocol == 1)
									break;//Still-Imaging (PTP)
								if(interfaceInfo.InterfaceClass == 255 && interfaceInfo.InterfaceSubClass == 255 && interfaceInfo.InterfaceProtocol == 0)
									break;
							}
							else if(classGuid == DeviceClassGuids.AndroidUSBClassId || classGuid == DeviceClassGuids.AndroidWinUSBClassId)
							{
								// Both Android GUIDs use the same rule: exactly two endpoints and
								// the triple 255/66/1. For example, an interface with that triple
								// but three endpoints is skipped.
								if(interfaceInfo.NumEndpoints == 2 && interfaceInfo.InterfaceClass == 255 && interfaceInfo.InterfaceSubClass == 66 && interfaceInfo.InterfaceProtocol == 1)
									break;
							}
							else if(classGuid == DeviceClassGuids.IOSUSBInterfaceId)
							{
								if(interfaceInfo.NumEndpoints == 2 && interfaceInfo.InterfaceClass == 255 && interfaceInfo.InterfaceSubClass == 254 && interfaceInfo.InterfaceProtocol == 2)
									break;//MobileDevice
							}
							else if(classGuid == DeviceClassGuids.IOSUSBClassId)
							{
								if(interfaceInfo.NumEndpoints == 2 && interfaceInfo.InterfaceClass == 8 && interfaceInfo.InterfaceSubClass == 6 && interfaceInfo.InterfaceProtocol == 80)
									break;
							}
							else if(classGuid == DeviceClassGuids.UsbHubClassId && interfaceInfo.InterfaceClass == 9)
								break;
						}while (current.IsValid());
				}
				return current.IsValid();
			}

			/// <summary>
			/// Rewinds the native iterator only. The stale current entry is closed by the next
			/// MoveNext.
			/// </summary>
			public void Reset()
			{
				MacNativeMethods.IOIteratorReset(nodeItor);
			}
		}
	}

	static class IOKitDefines
	{
		public const string SystemDll = "/usr/lib/libSystem.dylib";
		public const string IOKitDll = "/System/Library/Frameworks/IOKit.framework/IOKit";
		/// <summary>
		/// A zero allocator is passed to IORegistryEntryCreateCFProperties to select the default
		/// CoreFoundation allocator.
		/// </summary>
		public static readonly IntPtr kCFAllocatorDefault = IntPtr.Zero;
		public static string kIOUSBDeviceClassName = "IOUSBDevice";
		public static string kIOUSBInterfaceClassName = "IOUSBInterface";
		public static string kIOServicePlane = "IOService";
		public static string kIOUSBPlane = "IOUSB";
	}

	/// <summary>
	/// P/Invoke declarations and memory layouts for IOKit, the plug-in interfaces and Mach port
	/// calls used in this file.
	/// </summary>
	static class MacNativeMethods
	{
		public static readonly ZALRELIN.Apple.CoreFoundation.CFUUID kIOUSBDeviceUserClientTypeID;
		public static readonly ZALRELIN.Apple.CoreFoundation.CFUUID kIOCFPlugInInterfaceID;
		public static readonly ZALRELIN.Apple.CoreFoundation.CFUUID kIOUSBDeviceInterfaceID;
		/// <summary>
		/// Builds the three plug-in type and interface UUID constants once, from their literal byte
		/// values, when the class is first used.
		/// </summary>
		static MacNativeMethods()
		{
			kIOUSBDeviceUserClientTypeID = ZALRELIN.Apple.CoreFoundation.CFUUID.GetConstantUUID(0x9d, 0xc7, 0xb7, 0x80, 0x9e, 0xc0, 0x11, 0xd4, 0xa5, 0x4f, 0x00, 0x0a, 0x27, 0x05, 0x28, 0x61);
			kIOCFPlugInInterfaceID = ZALRELIN.Apple.CoreFoundation.CFUUID.GetConstantUUID(0xC2, 0x44, 0xe8, 0x58, 0x10, 0x9c, 0x11, 0xD4, 0x91, 0xD4, 0x00, 0x50, 0xE4, 0xC6, 0x42, 0x6F);
			kIOUSBDeviceInterfaceID = ZALRELIN.Apple.CoreFoundation.CFUUID.GetConstantUUID(0x5c, 0x81, 0x87, 0xd0, 0x9e, 0xf3, 0x11, 0xD4, 0x8b, 0x45, 0x00, 0x0a, 0x27, 0x05, 0x28, 0x61);
		}

		public enum IORequestProbeOptions: uint
		{
			None = 0,
			FrameBufferUser = 0x00000001
		}
		/// <summary>
		/// Flag values, so a service state can combine several bits.
		/// </summary>
		[Flags]
		public enum IOServiceState : ulong
		{
			None = 0x0,
			Inactive = 0x00000001,
			Registered = 0x00000002,
			Matched = 0x00000004,
			FirstPublish = 0x00000008,
			FirstMatch = 0x00000010
		}
		/// <summary>
		/// Wait timeout passed by ref to IOServiceWaitQuiet.
		/// </summary>
		public struct mach_timespec_t
		{
			public int tv_sec;  /* seconds */
			public int tv_nsec; /* nanoseconds */
		}
		/// <summary>
		/// Pack = 1 keeps fields at their declared order with no padding. The struct is passed by
		/// ref to the DeviceRequest vtable slot.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct IOUSBDevRequest
		{
			public byte bmRequestType;
			public byte bRequest;
			public ushort wValue;
			public ushort wIndex;
			public ushort wLength;
			public System.IntPtr pData;
			public uint wLenDone;
		}
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct IOUSBFindInterfaceRequest
		{
			public ushort    bInterfaceClass;
			public ushort    bInterfaceSubClass;
			public ushort    bInterfaceProtocol;
			public ushort    bAlternateSetting;
		}
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public class IOUSBConfigurationDescriptor
		{
			public byte		bLength;
			public byte		bDescriptorType;
			public ushort	wTotalLength;
			public byte		bNumInterfaces;
			public byte		bConfigurationValue;
			public byte		iConfiguration;
			public byte		bmAttributes;
			public byte		MaxPower;
		}
		/// <summary>
		/// Mirrors the head of a native COM-style vtable: a reserved pointer, then QueryInterface,
		/// AddRef and Release. The delegate fields are marshaled from the native function pointers,
		/// and derived classes append their slots after these.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public class IUnknownVtbl
		{
			public IntPtr _reserved;
			public IUnknownQueryInterface QueryInterface;
			public IUnknownAddRef AddRef;
			public IUnknownRelease Release;
			public delegate int IUnknownQueryInterface(IntPtr thisPointer, ZALRELIN.Apple.CoreFoundation.CFUUIDBytes iid, out IntPtr ppv);
			public delegate int IUnknownAddRef(IntPtr thisPointer);
			public delegate int IUnknownRelease(IntPtr thisPointer);
		}
		[StructLayout(LayoutKind.Sequential)]
		public class IOCFPlugInInterfaceVtbl : IUnknownVtbl
		{
			public UInt16 version;
			public UInt16 revision;
			public IOCPlugInProbe Probe;
			public IOCPlugInStart Start;
			public IOCPlugInStop Stop;
			public delegate kern_return_t IOCPlugInProbe(IntPtr thisPointer, IntPtr propertyTable, IOObjectHandle service, out Int32 order);
			public delegate kern_return_t IOCPlugInStart(IntPtr thisPointer, IntPtr propertyTable, IOObjectHandle service);
			public delegate kern_return_t IOCPlugInStop(IntPtr thisPointer);
		}
		/// <summary>
		/// Native plug-in object whose first word points to its vtable. Marshaling pvtbl into
		/// IOCFPlugInInterfaceVtbl gives the callable slots.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public class IOCFPlugInInterfaceStruct
		{
			public IntPtr pvtbl;
		}
		/// <summary>
		/// Slots this code does not call are kept as IntPtr placeholders so that USBDeviceOpen,
		/// ResetDevice and DeviceRequest land at their native offsets. Removing or reordering any
		/// field shifts every later slot.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public class IOUSBDeviceInterfaceVtbl : IUnknownVtbl
		{
			IntPtr CreateDeviceAsyncEventSource;
			IntPtr GetDeviceAsyncEventSource;
			IntPtr CreateDeviceAsyncPort;
			IntPtr GetDeviceAsyncPort;
			public IOUSBDeviceMethod USBDeviceOpen;
			public IOUSBDeviceMethod USBDeviceClose;
			IntPtr GetDeviceClass;
			IntPtr GetDeviceSubClass;
			IntPtr GetDeviceProtocol;
			IntPtr GetDeviceVendor;
			IntPtr GetDeviceProduct;
			IntPtr GetDeviceReleaseNumber;
			IntPtr GetDeviceAddress;
			IntPtr GetDeviceBusPowerAvailable;
			IntPtr GetDeviceSpeed;
			IntPtr GetNumberOfConfigurations;
			IntPtr GetLocationID;
			IntPtr GetConfigurationDescriptorPtr;
			IntPtr GetConfiguration;
			IntPtr SetConfiguration;
			IntPtr GetBusFrameNumber;
			public IOUSBDeviceMethod ResetDevice;
			public IOUSBDeviceDeviceRequest DeviceRequest;
			IntPtr DeviceRequestAsync;
			IntPtr CreateInterfaceIterator;
			public delegate kern_return_t IOUSBDeviceMethod(IntPtr This);
			public delegate kern_return_t IOUSBDeviceDeviceRequest(IntPtr This, ref IOUSBDevRequest req);
		}
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public class IOUSBDeviceInterfaceStruct
		{
			public IntPtr pvtbl;
		}
		public delegate void IOAsyncCallback1(IntPtr refcon, kern_return_t result, IntPtr arg0);
		[DllImport(IOKitDefines.IOKitDll)]
		public static extern kern_return_t IOMasterPort(int bootstrapPort, out IntPtr masterPort);

		[DllImport(IOKitDefines.IOKitDll)]
		public static extern IntPtr IOServiceMatching([MarshalAs(UnmanagedType.LPStr)]string name);
		[DllImport(IOKitDefines.IOKitDll)]
		public static extern kern_return_t IOServiceRequestProbe(IOObjectHandle service, IORequestProbeOptions options);
		[DllImport(IOKitDefines.IOKitDll)]
		public static extern kern_return_t IOServiceWaitQuiet(IOObjectHandle service, ref mach_timespec_t waitTime);

		[DllImport(IOKitDefines.IOKitDll)]
		public static extern IOObjectHandle IONotificationPortCreate(IntPtr masterPort);
		[DllImport(IOKitDefines.IOKitDll)]
		public static extern void IONotificationPortDestroy(IOObjectHandle notify);
		[DllImport(IOKitDefines.IOKitDll)]
		public static extern IntPtr IONotificationPortGetRunLoopSource(IOObjectHandle notify);

		[DllImport(IOKitDefines.IOKitDll)]
		public static extern kern_return_t IOServiceAddMatchingNotification(IOObjectHandle notifyPort, string notificationType, IntPtr matching, IOServiceMatchingCallback callback, IntPtr refCon, out IntPtr notification);

		[DllImport(IOKitDefines.IOKitDll)]
		public static extern kern_return_t IOObjectRelease(IntPtr io_object);

		[DllImport(IOKitDefines.IOKitDll)]
		public static extern kern_return_t IOObjectRetain(IntPtr io_object);
		[DllImport(IOKitDefines.IOKitDll)]
		public static extern int IOObjectGetRetainCount(IntPtr io_object);

		[DllImport(IOKitDefines.IOKitDll)]
		public static extern IOObjectHandle IOIteratorNext(IOIteratorHandle iterator);
		[DllImport(IOKitDefines.IOKitDll)]
		public static extern void IOIteratorReset(IOIteratorHandle iterator);

		/// <summary>
		/// The custom marshaler converts the returned CoreFoundation dictionary into an
		/// NSDictionary. It is resolved by the assembly-qualified type name in the attribute.
		/// </summary>
		[DllImport(IOKitDefines.IOKitDll)]
		public static extern kern_return_t IORegistryEntryCreateCFProperties(IOObjectHandle entry,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "ZALRELIN.Apple.CoreFoundation.CFDictionaryMarshaler, CoreFoundation, Version=3.0.0.0, Culture=neutral, PublicKeyToken=a0a98582c8d3e9fb") ]out NSDictionary properties, IntPtr allocator, uint options);

		[DllImport(IOKitDefines.IOKitDll)]
		public static extern kern_return_t IORegistryEntryGetChildIterator(IOObjectHandle entry, string plane, out IntPtr iterator);
		[DllImport(IOKitDefines.IOKitDll)]
		public static extern IOObjectHandle IORegistryEntryFromPath(IntPtr masterPort, [MarshalAs(UnmanagedType.LPStr)]string path);
		[DllImport(IOKitDefines.IOKitDll)]
		public static extern kern_return_t IORegistryEntryGetName(IOObjectHandle entry, [Out] StringBuilder name);
		[DllImport(IOKitDefines.IOKitDll)]
		public static extern kern_return_t IOObjectGetClass(IOObjectHandle entry, [Out] StringBuilder className);
		[DllImport(IOKitDefines.IOKitDll)]
		public static extern kern_return_t IOServiceGetState(IOObjectHandle service, out IOServiceState state);
		[DllImport(IOKitDefines.IOKitDll)]
		public static extern kern_return_t IORegistryEntryGetParentEntry(IOObjectHandle entry, string plane, out IOObjectHandle parent);
		[DllImport(IOKitDefines.IOKitDll)]
		public static extern IOObjectHandle IORegistryGetRootEntry(IntPtr masterPort);
		[DllImport(IOKitDefines.IOKitDll)]
		public static extern kern_return_t IORegistryEntryGetPath(IOObjectHandle entry, string plane, [Out]StringBuilder path);
		[DllImport(IOKitDefines.IOKitDll)]
		public static extern bool IOObjectConformsTo(IOObjectHandle io_object, string className);

		/// <summary>
		/// The returned iterator is the kind of handle DevNodeInfoEnumerable walks.
		/// </summary>
		[DllImport(IOKitDefines.IOKitDll)]
		public static extern kern_return_t IOServiceGetMatchingServices(IntPtr masterPort, IntPtr matching, out IOIteratorHandle existing);

		/// <summary>
		/// pluginType and interfaceType are CFUUID pointers, such as the constants built in the
		/// static constructor. theScore reports the plug-in's match score.
		/// </summary>
		[DllImport(IOKitDefines.IOKitDll)]
		public static extern kern_return_t IOCreatePlugInInterfaceForService(IOObjectHandle service, 
			IntPtr pluginType,
			IntPtr interfaceType,
			out IntPtr theInterface,
			out Int32 theScore);
		[DllImport(IOKitDefines.IOKitDll)]
		public static extern kern_return_t IODestroyPlugInInterface(IntPtr theInterface);

		/// <summary>
		/// Used by DoListen to release the master port once notifications are registered.
		/// </summary>
		[DllImport(IOKitDefines.SystemDll)]
		public static extern kern_return_t mach_port_deallocate(IntPtr task, IntPtr name);
		[DllImport(IOKitDefines.SystemDll)]
		public static extern IntPtr mach_task_self();
	}
	#endregion
	#region Marshalers

	/// <summary>
	/// Custom marshaler that sends a string or StringBuilder to native code as a null-terminated
	/// UTF-8 buffer and reads native strings back as ANSI.
	/// </summary>
	[System.Reflection.Obfuscation(ApplyToMembers = false)]
	public sealed class IOStringTMarshaler: ICustomMarshaler
	{
		/// <summary>
		/// Upper limit on encoded bytes written. The buffer gets 8 extra bytes so the terminator
		/// always fits after the payload.
		/// </summary>
		const int StringLength = 512;
		static IOStringTMarshaler instance;

		public IOStringTMarshaler(string cookie)
		{}
		public IntPtr MarshalManagedToNative(object managedObj)
		{
			IntPtr nativeData = Marshal.AllocCoTaskMem(StringLength + 8);
			// Zeroing the first byte makes null, empty or unrecognized objects arrive as an empty
			// C string.
			Marshal.WriteByte(nativeData, 0, 0);
			string value = managedObj as string;
			StringBuilder b = managedObj as StringBuilder;
			if(b != null)
				value = b.ToString();
			if(!string.IsNullOrEmpty(value))
			{
				// For example, "abc" encodes to 3 bytes, so bytes 0 to 2 hold the text and byte 3
				// gets the terminator.
				int byteCount = Math.Min(Encoding.UTF8.GetByteCount(value), StringLength);

				unsafe
				{
					fixed (char* p = value)
					{
						Encoding.UTF8.GetBytes(p, value.Length, (byte*)nativeData, byteCount);
					}
				}
				Marshal.WriteByte(nativeData, byteCount, 0);
			}
			return nativeData;
		}

		public object MarshalNativeToManaged(IntPtr pNativeData)
		{
			if(pNativeData != IntPtr.Zero)
				return Marshal.PtrToStringAnsi(pNativeData);
			return null;
		}

		/// <summary>
		/// Frees the CoTaskMem buffer allocated in MarshalManagedToNative. A zero pointer is
		/// ignored.
		/// </summary>
		public void CleanUpNativeData(IntPtr pNativeData)
		{
			if(pNativeData != IntPtr.Zero)
				Marshal.FreeCoTaskMem(pNativeData);
		}

		public void CleanUpManagedData(object managedObj)
		{
		}

		public int GetNativeDataSize()
		{
			return StringLength;
		}

		/// <summary>
		/// Called by the runtime to obtain the marshaler. It lazily creates one shared instance
		/// without locking and ignores the cookie.
		/// </summary>
		[System.Reflection.Obfuscation]
		public static ICustomMarshaler GetInstance(string cookie)
		{
			if(instance == null)
				instance = new IOStringTMarshaler(cookie);
			return instance;
		}
	}
	#endregion
	#region USB Notify

	/// <summary>
	/// Static USB arrival and removal monitor with a device cache shared by callbacks and lookups.
	/// </summary>
	static class MacUsbNotifier
	{
		/// <summary>
		/// Guards only the start and stop state. The caches are read and written without it, from
		/// both the run-loop thread and callers.
		/// </summary>
		private static readonly object syncObect = new object();
		public static event MacUsbChangedEventHandler UsbChanged;
		private static IOObjectHandle notifyPortHandle = null;
		private static IntPtr runloop = IntPtr.Zero;
		private static bool listening = false;
		/// <summary>
		/// Holding the callbacks in static fields keeps the delegates reachable while native code
		/// holds their function pointers.
		/// </summary>
		private static IOServiceMatchingCallback firstMatchCallback = null;
		private static IOServiceMatchingCallback terminateCallback = null;
		/// <summary>
		/// Optional callback invoked with an EnumDevNodeInfo on each arrival or removal, in
		/// addition to UsbChanged.
		/// </summary>
		private static USBDeviceArrivalNotification notification = null;

		private static Dictionary<string, IUSBDeviceDescInfo> devices = new Dictionary<string, IUSBDeviceDescInfo>();
		private static Dictionary<IntPtr, string> deviceHandleMap = new Dictionary<IntPtr, string>();

		/// <summary>
		/// A null argument keeps any previously stored callback. The method returns false off macOS
		/// and true otherwise, even if already listening. listening is set under the lock before
		/// queueing, so a second call cannot start a second worker. StopMonitor first tears down
		/// any leftover port.
		/// </summary>
		public static bool StartMonitor(USBDeviceArrivalNotification notif)
		{
			if(notif != null)
				notification = notif;
			// IOKit is macOS's; elsewhere there is nothing to listen to.
			if(!ZALRELIN.Common.OSUtils.IsMacOSX)
				return false;
			lock(syncObect)
			{
				if(!listening)
				{
					StopMonitor();
					listening = true;
					ThreadPool.QueueUserWorkItem(StartMonitorWorker);
				}
			}

			return true;
		}
		/// <summary>
		/// Runs on a pool thread. After DoListen registers the notifications, CFRunLoopRun blocks
		/// this thread and delivers the callbacks on it until StopMonitor stops the run loop.
		/// </summary>
		private static void StartMonitorWorker(Object state)
		{
			DoListen();
			ZALRELIN.Apple.CoreFoundation.CFLibrary.CFRunLoopRun();
		}

		public static void StopMonitor()
		{
			lock(syncObect)
			{
				if(notifyPortHandle.IsValid())
				{
					IntPtr rls = MacNativeMethods.IONotificationPortGetRunLoopSource(notifyPortHandle);
					if(rls != IntPtr.Zero)
						ZALRELIN.Apple.CoreFoundation.CFLibrary.CFRunLoopRemoveSource(runloop, rls, "kCFRunLoopDefaultMode");
					MacNativeMethods.IONotificationPortDestroy(notifyPortHandle);
					notifyPortHandle = null;
					ZALRELIN.Apple.CoreFoundation.CFLibrary.CFRunLoopStop(runloop);
				}
				listening = false;
			}
		}
		/// <summary>
		/// Creates the notification port, attaches its source to this thread's run loop, then
		/// registers first-match and terminate notifications for USB device objects.
		/// </summary>
		private static void DoListen()
		{
			kern_return_t kernRet = kern_return_t.SUCCESS;
			IntPtr masterPort;
			MacNativeMethods.IOMasterPort(0, out masterPort);
			if(kernRet == kern_return_t.SUCCESS && masterPort != IntPtr.Zero)
			{
				try
				{
					notifyPortHandle = MacNativeMethods.IONotificationPortCreate(masterPort);
					if(notifyPortHandle.IsValid())
					{
						listening = true;
						IntPtr runLoopSource = MacNativeMethods.IONotificationPortGetRunLoopSource(notifyPortHandle);
						if(runLoopSource != IntPtr.Zero)
						{
							// Stored so StopMonitor, running on another thread, can remove the
							// source from this loop and stop it.
							runloop = ZALRELIN.Apple.CoreFoundation.CFLibrary.CFRunLoopGetCurrent();
							ZALRELIN.Apple.CoreFoundation.CFLibrary.CFRunLoopAddSource(runloop, runLoopSource, "kCFRunLoopDefaultMode");

							firstMatchCallback = DeviceConnectCallback;
							IntPtr notification;
							IntPtr matchingDictionary = MacNativeMethods.IOServiceMatching(IOKitDefines.kIOUSBDeviceClassName);
							if(matchingDictionary != IntPtr.Zero)
							{
								kernRet = MacNativeMethods.IOServiceAddMatchingNotification(notifyPortHandle, "IOServiceFirstMatch", matchingDictionary, firstMatchCallback, IntPtr.Zero, out notification);
								if(notification != IntPtr.Zero)
								{
									// Draining the first-match iterator reports devices already
									// present, and IOKit delivers further notifications only after
									// the iterator has been emptied.
									DeviceConnectCallback(IntPtr.Zero, notification);
								}

								terminateCallback = DeviceDisconnectCallback;

								matchingDictionary = MacNativeMethods.IOServiceMatching(IOKitDefines.kIOUSBDeviceClassName);
								IntPtr ioTerminateNotification;
								kernRet = MacNativeMethods.IOServiceAddMatchingNotification(notifyPortHandle, "IOServiceTerminate", matchingDictionary, terminateCallback, IntPtr.Zero, out ioTerminateNotification);

								if(ioTerminateNotification != IntPtr.Zero)
								{
									// The terminate iterator is drained without using its entries,
									// only to arm the notification.
									using (var devs = new IOIteratorEnumerable(ioTerminateNotification, false).GetEnumerator())
									{
										while (devs.MoveNext())
										{
											var dev = devs.Current;
										}
									}
								}
							}
						}
					}
				}
				finally
				{
					// Clears listening if no port was created, and always releases the master
					// port.
					if(!notifyPortHandle.IsValid())
						listening = false;
					MacNativeMethods.mach_port_deallocate(MacNativeMethods.mach_task_self(), masterPort);
				}
			}
			else
			{
				listening = false;
				Console.WriteLine("ERR: Couldn't create a master IOKit Port({0}).", kernRet);
			}
		}

		/// <summary>
		/// Returns the handle owned by the cached description, or null when the path cannot be
		/// resolved.
		/// </summary>
		public static IOObjectHandle GetDeviceHandle(string path)
		{
			var desc = GetDeviceDescInfo(path);
			if(desc != null)
				return (IOObjectHandle)desc.Handle;
			return null;
		}

		/// <summary>
		/// Checks the cache by registry path first. On a miss it resolves the path to a node handle
		/// and builds a description, which also adds it to the cache.
		/// </summary>
		public static IUSBDeviceDescInfo GetDeviceDescInfo(string path)
		{
			IUSBDeviceDescInfo descInfo;
			if(!devices.TryGetValue(path, out descInfo))
			{
				var nodeHandle = DeviceHelper.GetDeviceNodeInst(path);
				if(nodeHandle != null)
					descInfo = GetDeviceDescInfo(nodeHandle);
			}
			return descInfo;
		}

		/// <summary>
		/// Reads the entry's properties, service-plane path, name and class, and attaches one
		/// interface description for each child. Returns null if the handle is invalid, properties
		/// cannot be read or the path is empty.
		/// </summary>
		public static IUSBDeviceDescInfo GetDeviceDescInfo(IOObjectHandle handle)
		{
			NSDictionary properties;
			if(handle.IsValid() && MacNativeMethods.IORegistryEntryCreateCFProperties(handle, out properties, IOKitDefines.kCFAllocatorDefault, 0) == kern_return_t.SUCCESS)
			{
				StringBuilder path = new StringBuilder(512);
				MacNativeMethods.IORegistryEntryGetPath(handle, IOKitDefines.kIOServicePlane, path);
				string deviceId = path.ToString();

				StringBuilder nameBuffer = new StringBuilder(512/2);
				MacNativeMethods.IORegistryEntryGetName(handle, nameBuffer);
				StringBuilder classBuffer = new StringBuilder(512/2);
				MacNativeMethods.IOObjectGetClass(handle, classBuffer);

				// Wraps the same native object as an owning handle and adds a reference, so the
				// description keeps its own reference apart from the caller's handle.
				IOObjectHandle ownedHandle = new ZALRELIN.Device.Interop.Mac.IOObjectHandle(handle.DangerousGetHandle(), true);
				ownedHandle.AddRef();

				var info = new USBDeviceDescInfo(ownedHandle, deviceId, nameBuffer.ToString(), classBuffer.ToString(), properties);

				IntPtr iterator;
				// Only children whose properties load and that conform to the USB interface class
				// become interface entries. Other children are ignored.
				if(MacNativeMethods.IORegistryEntryGetChildIterator(handle, IOKitDefines.kIOServicePlane, out iterator) == kern_return_t.SUCCESS)
				{
					var ioHandles = new IOIteratorEnumerable(iterator, false);
					foreach (var h in ioHandles)
					{
						NSDictionary p;
						var hr = MacNativeMethods.IORegistryEntryCreateCFProperties(h, out p, IOKitDefines.kCFAllocatorDefault, 0);
						if(hr == kern_return_t.SUCCESS && MacNativeMethods.IOObjectConformsTo(h, IOKitDefines.kIOUSBInterfaceClassName))
						{
							var ifDesc = new USBInterfaceDescInfo(p);
							info.Interfaces.Add(ifDesc);
						}
					}
				}

				// Only descriptions with a non-empty path are cached and returned. The catch
				// swallows any failure from the map writes and still returns the description.
				if(!string.IsNullOrEmpty(deviceId))
				{
					try
					{
						devices[deviceId] = info;
						// Keyed by the native handle value so DeviceDisconnectCallback can map a
						// terminated object back to its path.
						deviceHandleMap[handle.DangerousGetHandle()] = info.Id;
					}
					catch {}
					return info;
				}
			}
			return null;
		}
		/// <summary>
		/// Each new device is described and cached before listeners hear of it. Entries whose
		/// description comes back null are not reported.
		/// </summary>
		private static void DeviceConnectCallback(IntPtr refcon, IntPtr iterator)
		{
			foreach(var h in new IOIteratorEnumerable(iterator, false))
			{
				var info = GetDeviceDescInfo(h);
				if(info != null)
					OnDeviceArrival(info);
			}
		}
		/// <summary>
		/// A terminated object is reported only if its handle value was mapped on connect. The
		/// description is disposed after the handlers run, so listeners must not keep it. Both
		/// cache entries are then removed.
		/// </summary>
		private static void DeviceDisconnectCallback(IntPtr refcon, IntPtr iterator)
		{
			foreach(var h in new IOIteratorEnumerable(iterator, false))
			{
				IntPtr hnd = h.DangerousGetHandle();
				string devId;
				if(deviceHandleMap.TryGetValue(hnd, out devId))
				{
					var info = GetDeviceDescInfo(devId);
					if(info != null)
					{
						OnDeviceRemoved(info);
						((IDisposable)info).Dispose();
						devices.Remove(devId);
					}
					deviceHandleMap.Remove(hnd);
				}
			}
		}

		private static void OnDeviceArrival(IUSBDeviceDescInfo usbInfo)
		{
			OnUsbChanged(usbInfo, true);
		}

		private static void OnDeviceRemoved(IUSBDeviceDescInfo usbInfo)
		{
			OnUsbChanged(usbInfo, false);
		}

		/// <summary>
		/// Copies the event to a local before invoking it, so a concurrent unsubscribe cannot null
		/// it between the check and the call. The stored callback receives a new node info built
		/// from the description's handle, id and class GUID.
		/// </summary>
		private static void OnUsbChanged(IUSBDeviceDescInfo info, bool isArrival)
		{
			var handler = UsbChanged;
			if(handler != null)
				handler(info, isArrival);
			if(notification != null)
				notification(new EnumDevNodeInfo(info.Handle, info.Id, info.ClassGuid, DevNodeStatus.None), isArrival);
		}
	}
	#endregion
}
