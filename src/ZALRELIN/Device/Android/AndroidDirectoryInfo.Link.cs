using System;
using ZALRELIN.Device.Android.Protocols;

namespace ZALRELIN.Device.Android
{
	partial class AndroidDirectoryInfo
	{
		/// <summary>
		/// Makes a link named name in this folder to target, with the device shell's ln over adb
		/// (the phone-side program has no request for it). Throws when the connection has no adb or
		/// the shell reports an error.
		/// </summary>
		public void MakeLink(string name, string target, FileSystemType fileType, FileLinkType linkType)
		{
			if (!this.owner.Device.Connection.IsSupportADB)
			{
				throw new NotSupportedException("Links are made over adb only.");
			}
			string linkPath = UnixPath.Combine(this.FullName, name);
			string cmd = string.Format("shell ln {0}{1} {2}",
				linkType == FileLinkType.Symbol ? "-s " : string.Empty,
				ADBTransportTask.ShellPathEscape(target),
				ADBTransportTask.ShellPathEscape(linkPath));
			string result;
			if (!AdbHelper.Execute(null, cmd, this.owner.Device.Connection.DeviceInfo.PSN, out result))
			{
				throw new MobileIOException(string.Format("Could not make link {0}: {1}", linkPath, result));
			}
		}
	}
}
