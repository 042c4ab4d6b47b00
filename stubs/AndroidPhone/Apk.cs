// Stand-in for an Android phone + adb server: reads an APK's package name and version, as the
// phone's package manager does on install.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace AndroidPhone
{
	/// <summary>
	/// An APK is a zip with a compiled (binary XML) AndroidManifest.xml; its first element,
	/// manifest, carries the package, versionCode and versionName attributes.
	/// </summary>
	internal static class Apk
	{
		private const int StringPoolType = 0x0001;
		private const int XmlType = 0x0003;
		private const int StartElementType = 0x0102;
		private const int Utf8Flag = 0x100;
		private const int TypeString = 0x03;
		private const int TypeIntDec = 0x10;
		private const int TypeIntHex = 0x11;

		public static bool TryReadManifest(byte[] apk, out string packageName, out string versionName, out int versionCode)
		{
			packageName = versionName = null;
			versionCode = 0;
			byte[] manifest;
			try
			{
				using (ZipArchive zip = new ZipArchive(new MemoryStream(apk), ZipArchiveMode.Read))
				{
					ZipArchiveEntry entry = zip.GetEntry("AndroidManifest.xml");
					if (entry == null)
					{
						return false;
					}
					using (Stream s = entry.Open())
					{
						MemoryStream ms = new MemoryStream();
						s.CopyTo(ms);
						manifest = ms.ToArray();
					}
				}
				return ReadManifest(manifest, out packageName, out versionName, out versionCode) && !string.IsNullOrEmpty(packageName);
			}
			catch (InvalidDataException)
			{
				return false;
			}
			catch (ArgumentException)
			{
				return false;
			}
			catch (IndexOutOfRangeException)
			{
				return false;
			}
		}

		/// <summary>
		/// Walks the binary XML's chunks: the string pool, then the start elements until the
		/// manifest element.
		/// </summary>
		private static bool ReadManifest(byte[] xml, out string packageName, out string versionName, out int versionCode)
		{
			packageName = versionName = null;
			versionCode = 0;
			if (xml.Length < 8 || BitConverter.ToUInt16(xml, 0) != XmlType)
			{
				return false;
			}
			string[] strings = null;
			int offset = BitConverter.ToUInt16(xml, 2);
			while (offset + 8 <= xml.Length)
			{
				int type = BitConverter.ToUInt16(xml, offset);
				int headerSize = BitConverter.ToUInt16(xml, offset + 2);
				int size = BitConverter.ToInt32(xml, offset + 4);
				if (size < 8)
				{
					return false;
				}
				if (type == StringPoolType)
				{
					strings = ReadStringPool(xml, offset);
				}
				else if (type == StartElementType && strings != null)
				{
					// header (16: chunk header, line, comment), then ns, name, attributeStart,
					// attributeSize, attributeCount...
					int body = offset + headerSize;
					int name = BitConverter.ToInt32(xml, body + 4);
					int attributeStart = BitConverter.ToUInt16(xml, body + 8);
					int attributeSize = BitConverter.ToUInt16(xml, body + 10);
					int attributeCount = BitConverter.ToUInt16(xml, body + 12);
					if (Lookup(strings, name) == "manifest")
					{
						for (int i = 0; i < attributeCount; i++)
						{
							int a = body + attributeStart + i * attributeSize;
							string attributeName = Lookup(strings, BitConverter.ToInt32(xml, a + 4));
							int raw = BitConverter.ToInt32(xml, a + 8);
							int dataType = xml[a + 15];
							int data = BitConverter.ToInt32(xml, a + 16);
							string text = raw >= 0 ? Lookup(strings, raw) : (dataType == TypeString ? Lookup(strings, data) : null);
							switch (attributeName)
							{
								case "package":
									packageName = text;
									break;
								case "versionName":
									versionName = text;
									break;
								case "versionCode":
									if (dataType == TypeIntDec || dataType == TypeIntHex)
									{
										versionCode = data;
									}
									else if (text != null)
									{
										int.TryParse(text, out versionCode);
									}
									break;
							}
						}
						return true;
					}
				}
				offset += size;
			}
			return false;
		}

		private static string Lookup(string[] strings, int index)
		{
			return index >= 0 && index < strings.Length ? strings[index] : null;
		}

		private static string[] ReadStringPool(byte[] xml, int chunk)
		{
			int headerSize = BitConverter.ToUInt16(xml, chunk + 2);
			int count = BitConverter.ToInt32(xml, chunk + 8);
			int flags = BitConverter.ToInt32(xml, chunk + 16);
			int stringsStart = BitConverter.ToInt32(xml, chunk + 20);
			bool utf8 = (flags & Utf8Flag) != 0;
			string[] result = new string[count];
			for (int i = 0; i < count; i++)
			{
				int p = chunk + stringsStart + BitConverter.ToInt32(xml, chunk + headerSize + i * 4);
				if (utf8)
				{
					// characters, then bytes, each one or two bytes long, then the bytes.
					p += (xml[p] & 0x80) != 0 ? 2 : 1;
					int byteCount = xml[p];
					if ((byteCount & 0x80) != 0)
					{
						byteCount = ((byteCount & 0x7F) << 8) | xml[p + 1];
						p += 2;
					}
					else
					{
						p += 1;
					}
					result[i] = Encoding.UTF8.GetString(xml, p, byteCount);
				}
				else
				{
					int charCount = BitConverter.ToUInt16(xml, p);
					if ((charCount & 0x8000) != 0)
					{
						charCount = ((charCount & 0x7FFF) << 16) | BitConverter.ToUInt16(xml, p + 2);
						p += 4;
					}
					else
					{
						p += 2;
					}
					result[i] = Encoding.Unicode.GetString(xml, p, charCount * 2);
				}
			}
			return result;
		}
	}
}
