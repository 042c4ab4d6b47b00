/*
 * Provides IOKit interop pieces for macOS. A custom marshaler copies a managed string as a
 * null-terminated UTF-8 buffer into co-task memory and reads one back as a string. Safe handle
 * types wrap IOKit objects and release them with IOObjectRelease. An enumerable walks an IOKit
 * iterator with IOIteratorNext, closing each yielded object before it fetches the next. Whether
 * closing the enumerator also closes the iterator depends on the owned flag given at construction.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using ZALRELIN.Device;
using ZALRELIN.Serialization;
using Microsoft.Win32.SafeHandles;
using ZALRELIN.Common;
using CoreFoundation;

#pragma warning disable 1591
namespace ZALRELIN.Device.Interop.Mac
{
    [global::System.Reflection.Obfuscation(ApplyToMembers=false)]
    public sealed class IONameTMarshaler : ICustomMarshaler
    {
        public IONameTMarshaler(string cookie) { }

        public unsafe IntPtr MarshalManagedToNative(object managedObj)
        {
            // 264 bytes are allocated, room for 256 string bytes and a terminator. The first byte
            // is zeroed so that null, empty or unsupported input gives an empty C string.
            IntPtr ptr = Marshal.AllocCoTaskMem(264);
            Marshal.WriteByte(ptr, 0, 0);
            string str = managedObj as string;
            // Both string and StringBuilder are accepted. Any other type leaves str null, and only
            // the zero byte is written.
            StringBuilder builder = managedObj as StringBuilder;
            if (builder != null)
            {
                str = builder.ToString();
            }
            if (!string.IsNullOrEmpty(str))
            {
                // byteCount is the UTF-8 length limited to StringLength. For "abc" it is 3, so
                // three bytes are written and the terminator goes at offset 3.
                int byteCount = Math.Min(System.Text.Encoding.UTF8.GetByteCount(str), StringLength);

                // Pinning the string lets the pointer overload of GetBytes encode straight into
                // the native buffer without a managed copy.
                fixed (char* chars = str)
                {
                    System.Text.Encoding.UTF8.GetBytes(chars, str.Length, (byte*)ptr, byteCount);
                }

                Marshal.WriteByte(ptr, byteCount, 0);
            }

            return ptr;
        }

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            // The text is read up to the first zero byte, and a null pointer gives null rather
            // than an empty string.
            return pNativeData != IntPtr.Zero ? Marshal.PtrToStringAnsi(pNativeData) : null;
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
            if (pNativeData != IntPtr.Zero)
            {
                // This must match the AllocCoTaskMem call in MarshalManagedToNative.
                Marshal.FreeCoTaskMem(pNativeData);
            }
        }

        public void CleanUpManagedData(object managedObj)
        {
        }

        public int GetNativeDataSize()
        {
            // This reports 256, not the 264 bytes that are actually allocated.
            return StringLength;
        }

        const int StringLength = 256;

        /// <summary>
        /// A single shared instance is created on the first GetInstance call. The constructor
        /// ignores its cookie.
        /// </summary>
        static IONameTMarshaler instance;

        [global::System.Reflection.Obfuscation]
        public static ICustomMarshaler GetInstance(string cookie)
        {
            if (instance == null)
                instance = new IONameTMarshaler(cookie);

            return instance;
        }
    }

    /// <summary>
    /// A handle of zero or -1 counts as invalid. When the handle is owned, closing it calls
    /// IOObjectRelease, and success means the call returned SUCCESS. AddRef adds one more IOKit
    /// reference, which this class never releases by itself.
    /// </summary>
    class IOObjectHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        IOObjectHandle() : base(false) { }

        public IOObjectHandle(IntPtr preexistingHandle, bool ownsHandle) : base(ownsHandle)
        {
            this.SetHandle(preexistingHandle);
        }

        public void AddRef()
        {
            MacNativeMethods.IOObjectRetain(this.handle);
        }

        protected override bool ReleaseHandle()
        {
            return MacNativeMethods.IOObjectRelease(this.handle) == kern_return_t.SUCCESS;
        }
    }

    class IOIteratorHandle : IOObjectHandle
    {
        IOIteratorHandle() : base(IntPtr.Zero, false) { }

        public IOIteratorHandle(IntPtr handle, bool ownsHandle) : base(handle, ownsHandle) { }
    }

    /// <summary>
    /// Every enumerator created here shares the same iterator handle, so they share its position.
    /// The single-argument constructor treats the handle as owned, so disposing an enumerator
    /// closes the iterator.
    /// </summary>
    class IOIteratorEnumerable : IEnumerable<IOObjectHandle>, IEnumerable<SafeHandle>
    {
        IOIteratorHandle handle;
        bool ownedHandle;
        public IOIteratorEnumerable(IOIteratorHandle handle) : this(handle, true) { }

        public IOIteratorEnumerable(IntPtr handle, bool ownedHandle) : this(new IOIteratorHandle(handle, ownedHandle), ownedHandle) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="IOIteratorEnumerable"/> class.
        /// </summary>
        /// <param name="handle">The handle.</param>
        /// <param name="ownedHandle">if set to <c>true</c> [owned handle].</param>
        public IOIteratorEnumerable(IOIteratorHandle handle, bool ownedHandle)
        {
            this.handle = handle;
            this.ownedHandle = ownedHandle;
        }

        #region IEnumerable<IOObjectHandle> Members

        public IEnumerator<IOObjectHandle> GetEnumerator()
        {
            return new Enumerator(this.handle, this.ownedHandle);
        }

        #endregion

        #region IEnumerable<SafeHandle> Members

        IEnumerator<SafeHandle> IEnumerable<SafeHandle>.GetEnumerator()
        {
            return new Enumerator(this.handle, this.ownedHandle);
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return new Enumerator(this.handle, this.ownedHandle);
        }

        #endregion

        /// <summary>
        /// Each MoveNext and Dispose closes the previously yielded object, so a handle taken from
        /// Current must not be used after the next step.
        /// </summary>
        class Enumerator : IEnumerator<IOObjectHandle>, IEnumerator<SafeHandle>
        {
            IOIteratorHandle nodeItor;
            IOObjectHandle current;
            bool ownedHandle;

            public Enumerator(IOIteratorHandle handle, bool ownedHandle)
            {
                this.nodeItor = handle;
                this.ownedHandle = ownedHandle;
            }

            #region IEnumerator<IOObjectHandle> Members
            /// <summary>
            /// The iterator itself is closed only when this enumerable was built as its owner.
            /// </summary>
            public void Dispose()
            {
                current.SafeClose();

                if (ownedHandle)
                {
                    nodeItor.SafeClose();
                }
            }

            object System.Collections.IEnumerator.Current
            {
                get { return Current; }
            }

            IOObjectHandle IEnumerator<IOObjectHandle>.Current
            {
                get { return current; }
            }

            SafeHandle IEnumerator<SafeHandle>.Current
            {
                get { return current; }
            }

            public SafeHandle Current
            {
                get
                {
                    return current;
                }
            }

            /// <summary>
            /// Once the iterator runs out, IOIteratorNext yields a zero object, which is invalid,
            /// so enumeration ends with false.
            /// </summary>
            public bool MoveNext()
            {
                current.SafeClose();

                if (nodeItor.IsValid())
                {
                    current = MacNativeMethods.IOIteratorNext(nodeItor);
                }
                return current.IsValid();
            }

            /// <summary>
            /// Only the native iterator is rewound. The current object stays until the next
            /// MoveNext closes it.
            /// </summary>
            public void Reset()
            {
                MacNativeMethods.IOIteratorReset(nodeItor);
            }
            #endregion
        }
    }
}
