// Stand-in for MonoMac.Foundation.NSFileManager over the local file system.
using System.IO;

namespace MonoMac.Foundation
{
	public class NSFileManager : NSObject
	{
		private static readonly NSFileManager defaultManager = new NSFileManager();

		private NSFileManager()
		{
		}

		public static NSFileManager DefaultManager
		{
			get { return defaultManager; }
		}

		/// <summary>
		/// Whether a file or folder is at the path.
		/// </summary>
		public bool FileExists(string path)
		{
			return !string.IsNullOrEmpty(path) && (File.Exists(path) || Directory.Exists(path));
		}
	}
}
