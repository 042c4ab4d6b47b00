using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Syromex.Multimedia
{
	/// <summary>
	/// The system WM-format metadata editor (WMVCore).
	/// </summary>
	[Guid("96406BD9-2B2B-11d3-B36B-00C04F6108FF"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
	public interface IWMMetadataEditor
	{
		void Open([MarshalAs(UnmanagedType.LPWStr)] string pwszFilename);

		void Close();

		void Flush();
	}

	/// <summary>
	/// The attribute part of a WM-format header; the editor exposes it.
	/// </summary>
	[Guid("96406BDA-2B2B-11d3-B36B-00C04F6108FF"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
	public interface IWMHeaderInfo
	{
		void GetAttributeCount(ushort wStreamNum, out ushort pcAttributes);

		void GetAttributeByIndex(ushort wIndex, ref ushort pwStreamNum, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszName, ref ushort pcchNameLen, out AttrDataType pType, IntPtr pValue, ref ushort pcbLength);

		/// <summary>
		/// With pValue zero only the value's length is returned in pcbLength.
		/// </summary>
		void GetAttributeByName(ref ushort pwStreamNum, [MarshalAs(UnmanagedType.LPWStr)] string pszName, out AttrDataType pType, IntPtr pValue, ref ushort pcbLength);
	}

	/// <summary>
	/// The system WM-format synchronous reader.
	/// </summary>
	[Guid("9397F121-7705-4dc9-B049-98B698188414"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
	public interface IWMSyncReader
	{
	}
}

namespace Syromex.Multimedia.Utilities
{
	/// <summary>
	/// A picture attached to a media file, as the engine hands it over.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class ImageData
	{
	}

	/// <summary>
	/// Reads the header attributes of a WM-format (ASF) file (title, author, WM/AlbumTitle,
	/// WM/Picture, ...) through the system WM-format editor.
	/// </summary>
	public class WMMetaDataReader : IDisposable
	{
		/// <summary>
		/// ASF_E_NOTFOUND: the file has no such attribute.
		/// </summary>
		private const int ASF_E_NOTFOUND = unchecked((int)0xC00D07F0);

		private IWMMetadataEditor editor;
		private IWMHeaderInfo header;

		public WMMetaDataReader(string path)
		{
			int hr = WMFSDKFunctions.WMCreateEditor(out editor);
			if (hr != 0)
			{
				Marshal.ThrowExceptionForHR(hr);
			}
			editor.Open(path);
			header = (IWMHeaderInfo)editor;
		}

		public void Dispose()
		{
			IWMMetadataEditor tmp = editor;
			if (tmp != null)
			{
				editor = null;
				header = null;
				tmp.Close();
				Marshal.ReleaseComObject(tmp);
			}
		}

		/// <summary>
		/// Reads a file-level attribute into unmanaged memory that the caller frees; Zero when the
		/// file has no such attribute.
		/// </summary>
		private IntPtr ReadAttribute(string name, out AttrDataType type, out int length)
		{
			ushort stream = 0;
			ushort size = 0;
			type = AttrDataType.DWORD;
			length = 0;
			try
			{
				header.GetAttributeByName(ref stream, name, out type, IntPtr.Zero, ref size);
				if (size == 0)
				{
					return IntPtr.Zero;
				}
				IntPtr value = Marshal.AllocCoTaskMem(size);
				try
				{
					header.GetAttributeByName(ref stream, name, out type, value, ref size);
				}
				catch
				{
					Marshal.FreeCoTaskMem(value);
					throw;
				}
				length = size;
				return value;
			}
			catch (COMException ex)
			{
				if (ex.ErrorCode == ASF_E_NOTFOUND)
				{
					return IntPtr.Zero;
				}
				throw;
			}
		}

		/// <summary>
		/// The attribute as text (numbers in decimal), or null when the file has none or it is
		/// binary.
		/// </summary>
		public string GetFieldByName(string name)
		{
			AttrDataType type;
			int length;
			IntPtr value = ReadAttribute(name, out type, out length);
			if (value == IntPtr.Zero)
			{
				return null;
			}
			try
			{
				switch (type)
				{
					case AttrDataType.STRING:
						return Marshal.PtrToStringUni(value, length / 2).TrimEnd('\0');
					case AttrDataType.DWORD:
						return ((uint)Marshal.ReadInt32(value)).ToString();
					case AttrDataType.QWORD:
						return ((ulong)Marshal.ReadInt64(value)).ToString();
					case AttrDataType.WORD:
						return ((ushort)Marshal.ReadInt16(value)).ToString();
					case AttrDataType.BOOL:
						return (Marshal.ReadInt32(value) != 0).ToString();
					case AttrDataType.GUID:
						return ((Guid)Marshal.PtrToStructure(value, typeof(Guid))).ToString();
					default:
						return null;
				}
			}
			finally
			{
				Marshal.FreeCoTaskMem(value);
			}
		}

		/// <summary>
		/// A binary attribute's bytes, or null. For WM/Picture these are the picture's bytes and
		/// pictureName is its description; otherwise pictureName is null.
		/// </summary>
		public byte[] GetBinaryFieldName(string name, out string pictureName)
		{
			pictureName = null;
			AttrDataType type;
			int length;
			IntPtr value = ReadAttribute(name, out type, out length);
			if (value == IntPtr.Zero)
			{
				return null;
			}
			try
			{
				if (type != AttrDataType.BINARY)
				{
					return null;
				}
				if (string.Equals(name, "WM/Picture", StringComparison.Ordinal))
				{
					WM_PICTURE picture = (WM_PICTURE)Marshal.PtrToStructure(value, typeof(WM_PICTURE));
					pictureName = picture.pwszDescription != IntPtr.Zero ? Marshal.PtrToStringUni(picture.pwszDescription) : null;
					byte[] data = new byte[picture.dwDataLen];
					if (picture.dwDataLen > 0)
					{
						Marshal.Copy(picture.pbData, data, 0, data.Length);
					}
					return data;
				}
				byte[] bytes = new byte[length];
				Marshal.Copy(value, bytes, 0, length);
				return bytes;
			}
			finally
			{
				Marshal.FreeCoTaskMem(value);
			}
		}

		/// <summary>
		/// The layout of a WM/Picture value; its pointers point into the same value.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct WM_PICTURE
		{
			public IntPtr pwszMIMEType;
			public byte bPictureType;
			public IntPtr pwszDescription;
			public int dwDataLen;
			public IntPtr pbData;
		}
	}
}
