// Stand-in for MonoMac.Foundation.NSUserDefaults: the user's settings for the program, kept in an
// XML property list (<application data>/Preferences/<bundle identifier>.plist) that every change
// is written to.
using System;
using System.IO;
using PL = Claunia.PropertyList;

namespace MonoMac.Foundation
{
	public class NSUserDefaults : NSObject
	{
		private static readonly object standardLock = new object();
		private static NSUserDefaults standard;
		private readonly string file;
		private readonly PL.NSDictionary values;

		private NSUserDefaults(string file)
		{
			this.file = file;
			values = File.Exists(file) ? PL.PropertyListParser.Parse(file) as PL.NSDictionary : null;
			if (values == null)
				values = new PL.NSDictionary();
		}

		public static NSUserDefaults StandardUserDefaults
		{
			get
			{
				lock (standardLock)
				{
					if (standard == null)
					{
						string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Preferences");
						standard = new NSUserDefaults(Path.Combine(folder, NSBundle.MainBundle.BundleIdentifier + ".plist"));
					}
					return standard;
				}
			}
		}

		/// <summary>
		/// Writes out and drops the shared object; the next StandardUserDefaults reads the file
		/// again.
		/// </summary>
		public static void ResetStandardUserDefaults()
		{
			lock (standardLock)
			{
				if (standard != null)
					standard.Synchronize();
				standard = null;
			}
		}

		public string StringForKey(string defaultName)
		{
			lock (values)
			{
				PL.NSObject value;
				if (defaultName != null && values.TryGetValue(defaultName, out value))
				{
					PL.NSString str = value as PL.NSString;
					if (str != null)
						return str.Content;
					if (value is PL.NSNumber)
						return value.ToString();
				}
				return null;
			}
		}

		public NSData DataForKey(string defaultName)
		{
			lock (values)
			{
				PL.NSObject value;
				if (defaultName != null && values.TryGetValue(defaultName, out value))
				{
					PL.NSData data = value as PL.NSData;
					if (data != null)
						return new NSData(data.Bytes);
				}
				return null;
			}
		}

		public void SetString(string value, string defaultName)
		{
			if (defaultName == null)
				throw new ArgumentNullException("defaultName");
			lock (values)
			{
				if (value == null)
					values.Remove(defaultName);
				else
					values[defaultName] = new PL.NSString(value);
			}
			Synchronize();
		}

		public void RemoveObject(string defaultName)
		{
			if (defaultName == null)
				throw new ArgumentNullException("defaultName");
			lock (values)
			{
				values.Remove(defaultName);
			}
			Synchronize();
		}

		/// <summary>
		/// Writes the settings to their file; false when it can't be written.
		/// </summary>
		public bool Synchronize()
		{
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				string xml;
				lock (values)
				{
					xml = values.ToXmlPropertyList();
				}
				File.WriteAllText(file, xml);
				return true;
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
			{
				return false;
			}
		}
	}
}
