// Stand-in for DORLAVIO.Threading.AppMutex (one running copy of the program). It holds a lock on
// a file named after the mutex in the temporary folder, which works across processes on Windows
// and under Mono.
using System;
using System.IO;

namespace DORLAVIO.Threading
{
	public static class AppMutex
	{
		private static readonly object sync = new object();
		private static FileStream lockFile;

		/// <summary>
		/// Takes the named mutex. True when another running program already holds it (this one
		/// should then end); false when this program now holds it.
		/// </summary>
		public static bool Enter(string name)
		{
			lock (sync)
			{
				if (lockFile != null)
					return false;
				string path = Path.Combine(Path.GetTempPath(), MakeFileName(name) + ".lock");
				FileStream stream = null;
				try
				{
					stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
					stream.Lock(0, 1);
					lockFile = stream;
					return false;
				}
				catch (IOException)
				{
					if (stream != null)
						stream.Dispose();
					return true;
				}
			}
		}

		/// <summary>
		/// Lets the mutex go; calling it again does nothing.
		/// </summary>
		public static void Exit()
		{
			lock (sync)
			{
				if (lockFile == null)
					return;
				try
				{
					lockFile.Unlock(0, 1);
				}
				catch (IOException)
				{
				}
				lockFile.Dispose();
				lockFile = null;
			}
		}

		private static string MakeFileName(string name)
		{
			char[] chars = (name ?? "AppMutex").ToCharArray();
			char[] invalid = Path.GetInvalidFileNameChars();
			for (int i = 0; i < chars.Length; i++)
			{
				if (Array.IndexOf(invalid, chars[i]) >= 0)
					chars[i] = '_';
			}
			return new string(chars);
		}
	}
}
