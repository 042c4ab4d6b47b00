// Stand-in for an Android phone + adb server: the phone's shell, for the commands the program
// runs through adb (getprop, pm, am, dumpsys package, df, rm, mkdir, ls, cat, mv, chmod).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace AndroidPhone
{
	/// <summary>
	/// Runs one shell command line on the phone and gives its output, as the phone's toybox
	/// commands print it.
	/// </summary>
	internal sealed class Shell
	{
		private readonly Phone phone;

		public Shell(Phone phone)
		{
			this.phone = phone;
		}

		public string Run(string commandLine)
		{
			List<string> args = Split(commandLine);
			if (args.Count == 0)
			{
				return string.Empty;
			}
			string command = args[0];
			args.RemoveAt(0);
			switch (command)
			{
				case "getprop":
					return GetProp(args);
				case "pm":
					return PackageManager(args);
				case "am":
					return ActivityManager(args);
				case "dumpsys":
					return DumpSys(args);
				case "df":
					return DiskFree(args);
				case "rm":
					return Remove(args);
				case "mkdir":
					return MakeDirectory(args);
				case "ls":
					return List(args);
				case "cat":
					return Cat(args);
				case "mv":
					return Move(args);
				case "chmod":
					return ChangeMode(args);
				case "settings":
					return Settings(args);
				case "content":
					return Content(args);
				case "echo":
					return string.Join(" ", args) + "\n";
				default:
					return string.Format("/system/bin/sh: {0}: not found\n", command);
			}
		}

		/// <summary>
		/// Splits a command line into words as the shell does: blanks separate words, single
		/// quotes keep everything, double quotes keep everything but a backslash before $, `, "
		/// or \.
		/// </summary>
		internal static List<string> Split(string line)
		{
			List<string> words = new List<string>();
			StringBuilder word = null;
			char quote = '\0';
			for (int i = 0; i < line.Length; i++)
			{
				char c = line[i];
				if (quote == '\'')
				{
					if (c == '\'')
					{
						quote = '\0';
					}
					else
					{
						word.Append(c);
					}
					continue;
				}
				if (quote == '"')
				{
					if (c == '"')
					{
						quote = '\0';
					}
					else if (c == '\\' && i + 1 < line.Length && "$`\"\\".IndexOf(line[i + 1]) >= 0)
					{
						word.Append(line[++i]);
					}
					else
					{
						word.Append(c);
					}
					continue;
				}
				if (char.IsWhiteSpace(c))
				{
					if (word != null)
					{
						words.Add(word.ToString());
						word = null;
					}
					continue;
				}
				if (word == null)
				{
					word = new StringBuilder();
				}
				if (c == '\'' || c == '"')
				{
					quote = c;
				}
				else if (c == '\\' && i + 1 < line.Length)
				{
					word.Append(line[++i]);
				}
				else
				{
					word.Append(c);
				}
			}
			if (word != null)
			{
				words.Add(word.ToString());
			}
			return words;
		}

		private static List<string> Options(List<string> args, out string flags)
		{
			StringBuilder sb = new StringBuilder();
			List<string> rest = new List<string>();
			foreach (string arg in args)
			{
				if (arg.Length > 1 && arg[0] == '-')
				{
					sb.Append(arg.Substring(1));
				}
				else
				{
					rest.Add(arg);
				}
			}
			flags = sb.ToString();
			return rest;
		}

		#region getprop

		private string GetProp(List<string> args)
		{
			if (args.Count > 0)
			{
				return phone.GetProp(args[0]) + "\n";
			}
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, string> pair in phone.GetProps())
			{
				sb.AppendFormat("[{0}]: [{1}]\n", pair.Key, pair.Value);
			}
			return sb.ToString();
		}

		#endregion

		#region pm

		private string PackageManager(List<string> args)
		{
			if (args.Count == 0)
			{
				return "usage: pm path [--user USER_ID] PACKAGE\n       pm list packages [-f] [-s] [-3]\n       pm install [-r] [-d] [-f] [-s] PATH\n       pm uninstall [-k] PACKAGE\n";
			}
			string verb = args[0];
			args.RemoveAt(0);
			string flags;
			List<string> rest = Options(args, out flags);
			switch (verb)
			{
				case "path":
					{
						Package package = rest.Count > 0 ? phone.GetPackage(rest[0]) : null;
						return package == null ? string.Empty : "package:" + package.ApkPath + "\n";
					}
				case "list":
					{
						if (rest.Count == 0 || rest[0] != "packages")
						{
							return "Error: unknown list type '" + (rest.Count > 0 ? rest[0] : string.Empty) + "'\n";
						}
						StringBuilder sb = new StringBuilder();
						foreach (Package package in phone.GetPackages())
						{
							if ((flags.IndexOf('3') >= 0 && package.IsSystem) || (flags.IndexOf('s') >= 0 && !package.IsSystem))
							{
								continue;
							}
							sb.Append("package:");
							if (flags.IndexOf('f') >= 0)
							{
								sb.Append(package.ApkPath).Append('=');
							}
							sb.Append(package.Name).Append('\n');
						}
						return sb.ToString();
					}
				case "install":
					return Install(rest, flags);
				case "uninstall":
					if (rest.Count == 0)
					{
						return "Error: package name not specified\n";
					}
					return phone.Uninstall(rest[0]) ? "Success\n" : "Failure [DELETE_FAILED_INTERNAL_ERROR]\n";
				default:
					return string.Format("Error: unknown command '{0}'\n", verb);
			}
		}

		/// <summary>
		/// Installs the APK file at the path: its manifest gives the package and version.
		/// Replacing an installed package needs -r, a lower version needs -d.
		/// </summary>
		private string Install(List<string> rest, string flags)
		{
			if (rest.Count == 0)
			{
				return "Error: no package specified\n";
			}
			string path = rest[rest.Count - 1];
			byte[] data = phone.Files.ReadAll(path);
			if (data == null)
			{
				return string.Format("Failure [INSTALL_FAILED_INVALID_URI]\n");
			}
			string packageName, versionName;
			int versionCode;
			if (!Apk.TryReadManifest(data, out packageName, out versionName, out versionCode))
			{
				return string.Format("Failure [INSTALL_PARSE_FAILED_NOT_APK: Failed to parse {0}]\n", path);
			}
			Package installed = phone.GetPackage(packageName);
			if (installed != null)
			{
				if (flags.IndexOf('r') < 0)
				{
					return string.Format("Failure [INSTALL_FAILED_ALREADY_EXISTS: Attempt to re-install {0} without first uninstalling.]\n", packageName);
				}
				if (installed.VersionCode > versionCode && flags.IndexOf('d') < 0)
				{
					return "Failure [INSTALL_FAILED_VERSION_DOWNGRADE]\n";
				}
			}
			if (phone.DataFree < data.LongLength)
			{
				return "Failure [INSTALL_FAILED_INSUFFICIENT_STORAGE]\n";
			}
			phone.ForceStop(packageName);
			phone.Install(packageName, versionName, versionCode, data);
			return "Success\n";
		}

		#endregion

		#region am

		private string ActivityManager(List<string> args)
		{
			if (args.Count == 0)
			{
				return "usage: am [subcommand] [options]\n";
			}
			string verb = args[0];
			string action = null, component = null;
			for (int i = 1; i < args.Count - 1; i++)
			{
				if (args[i] == "-a")
				{
					action = args[++i];
				}
				else if (args[i] == "-n")
				{
					component = args[++i];
				}
			}
			string intent = action != null ? "act=" + action : "cmp=" + component;
			switch (verb)
			{
				case "start":
					if (phone.StartActivity(action, component))
					{
						return string.Format("Starting: Intent {{ {0} }}\n", intent);
					}
					if (component != null)
					{
						return string.Format("Starting: Intent {{ {0} }}\nError type 3\nError: Activity class {{{1}}} does not exist.\n", intent, component);
					}
					return string.Format("Starting: Intent {{ {0} }}\nError: Activity not started, unable to resolve Intent {{ {0} flg=0x10000000 }}\n", intent);
				case "startservice":
					if (phone.HasService(action))
					{
						return string.Format("Starting service: Intent {{ {0} }}\n", intent);
					}
					return string.Format("Starting service: Intent {{ {0} }}\nError: Not found; no service started.\n", intent);
				case "force-stop":
					if (args.Count > 1)
					{
						phone.ForceStop(args[args.Count - 1]);
					}
					return string.Empty;
				default:
					return string.Format("Error: Unknown command: {0}\n", verb);
			}
		}

		#endregion

		#region dumpsys

		private string DumpSys(List<string> args)
		{
			if (args.Count == 0 || args[0] != "package")
			{
				return string.Empty;
			}
			StringBuilder sb = new StringBuilder();
			sb.Append("Packages:\n");
			foreach (Package package in phone.GetPackages())
			{
				if (args.Count > 1 && package.Name != args[1])
				{
					continue;
				}
				string id = ((uint)package.Name.GetHashCode()).ToString("x7", CultureInfo.InvariantCulture);
				sb.AppendFormat("  Package [{0}] ({1}):\n", package.Name, id);
				sb.AppendFormat("    pkg=Package{{{0} {1}}}\n", id, package.Name);
				sb.AppendFormat("    codePath={0}\n", FileSystem.GetParent(package.ApkPath));
				sb.AppendFormat("    versionCode={0} minSdk=16 targetSdk={1}\n", package.VersionCode, phone.GetProp("ro.build.version.sdk"));
				sb.AppendFormat("    versionName={0}\n", package.VersionName);
				sb.AppendFormat("    flags=[ {0}HAS_CODE ALLOW_CLEAR_USER_DATA ]\n", package.IsSystem ? "SYSTEM " : string.Empty);
			}
			return sb.ToString();
		}

		#endregion

		#region settings

		/// <summary>
		/// settings get|put system|secure|global NAME [VALUE].
		/// </summary>
		private string Settings(List<string> args)
		{
			if (args.Count >= 3 && args[0] == "get")
			{
				return (phone.GetSetting(args[2]) ?? "null") + "\n";
			}
			if (args.Count >= 4 && args[0] == "put")
			{
				phone.SetSetting(args[2], args[3]);
				return string.Empty;
			}
			return "usage:  settings [--user <USER_ID> | current] get namespace key\n        settings [--user <USER_ID> | current] put namespace key value\n";
		}

		#endregion

		#region content

		/// <summary>
		/// content query --uri URI: the rows of the contacts, messages, call log and calendar
		/// providers, as "Row: n column=value, ...".
		/// </summary>
		private string Content(List<string> args)
		{
			int uriIndex = args.IndexOf("--uri");
			if (args.Count == 0 || args[0] != "query" || uriIndex < 0 || uriIndex + 1 >= args.Count)
			{
				return "usage: adb shell content query --uri <URI> [--user <USER_ID>] [--projection <PROJECTION>] [--where <WHERE>] [--sort <SORT_ORDER>]\n";
			}
			string uri = args[uriIndex + 1];
			List<List<KeyValuePair<string, string>>> rows;
			switch (uri)
			{
				case "content://com.android.contacts/raw_contacts":
					rows = phone.Contents.Rows("contact", "_id", "#id", "contact_id", "contactid", "display_name", "name", "account_name", "accountname", "account_type", "accounttype", "version", "version");
					break;
				case "content://sms":
					rows = phone.Contents.Rows("sms", "_id", "#id", "thread_id", "threadid", "address", "number", "date", "time", "read", "read", "type", "type", "body", "content");
					break;
				case "content://mms":
					rows = phone.Contents.Rows("mms", "_id", "#id", "thread_id", "threadid", "date", "time", "msg_box", "type");
					break;
				case "content://mms/part":
					rows = phone.Contents.Rows("part", "_id", "id", "mid", "mid", "ct", "ct", "name", "name", "_data", "data", "text", "text");
					break;
				case "content://call_log/calls":
					rows = phone.Contents.Rows("calllog", "_id", "#id", "number", "number", "name", "name", "date", "time", "duration", "duration", "type", "type");
					break;
				case "content://com.android.calendar/events":
					rows = phone.Contents.Rows("event", "_id", "#id", "calendar_id", "calendarid", "title", "name", "dtstart", "starttime", "dtend", "endtime");
					break;
				default:
					return string.Format("Error while accessing provider:{0}\njava.lang.IllegalArgumentException: Unknown URI {1}\n", uri.Replace("content://", string.Empty).Split('/')[0], uri);
			}
			if (rows.Count == 0)
			{
				return "No result found.\n";
			}
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < rows.Count; i++)
			{
				sb.AppendFormat("Row: {0} ", i);
				for (int c = 0; c < rows[i].Count; c++)
				{
					sb.AppendFormat("{0}{1}={2}", c > 0 ? ", " : string.Empty, rows[i][c].Key, rows[i][c].Value);
				}
				sb.Append('\n');
			}
			return sb.ToString();
		}

		#endregion

		#region files

		/// <summary>
		/// Sizes in 1K blocks, one line per file system named, as toybox df prints them.
		/// </summary>
		private string DiskFree(List<string> args)
		{
			StringBuilder sb = new StringBuilder("Filesystem      1K-blocks    Used Available Use% Mounted on\n");
			if (args.Count == 0)
			{
				args = new List<string> { "/data", FileSystem.SdCard };
			}
			foreach (string arg in args)
			{
				string path = FileSystem.Normalize(arg);
				long size, free;
				string device, mount;
				if (path == FileSystem.SdCard || path.StartsWith(FileSystem.SdCard + "/", StringComparison.Ordinal))
				{
					size = phone.SdCardSize;
					free = phone.SdCardFree;
					device = "/data/media";
					mount = "/storage/emulated";
				}
				else
				{
					size = phone.DataSize;
					free = phone.DataFree;
					device = "/dev/block/dm-0";
					mount = "/data";
				}
				if (phone.Files.Stat(path) == null)
				{
					return string.Format("df: {0}: No such file or directory\n", arg);
				}
				long used = size - free;
				sb.AppendFormat(CultureInfo.InvariantCulture, "{0,-15} {1,9} {2,7} {3,9} {4,3}% {5}\n", device, size / 1024, used / 1024, free / 1024,
					size > 0 ? (used * 100 + size - 1) / size : 0, mount);
			}
			return sb.ToString();
		}

		private string Remove(List<string> args)
		{
			string flags;
			List<string> paths = Options(args, out flags);
			bool force = flags.IndexOf('f') >= 0;
			bool recursive = flags.IndexOf('r') >= 0 || flags.IndexOf('R') >= 0;
			StringBuilder sb = new StringBuilder();
			foreach (string pattern in paths)
			{
				foreach (string path in Expand(pattern))
				{
					FileSystem.Entry entry = phone.Files.Stat(path);
					if (entry == null)
					{
						if (!force)
						{
							sb.AppendFormat("rm: {0}: No such file or directory\n", path);
						}
						continue;
					}
					if (entry.IsDir && !recursive)
					{
						sb.AppendFormat("rm: {0}: is a directory\n", path);
						continue;
					}
					if (!IsWritable(entry.Path) || !phone.Files.Delete(path, true))
					{
						sb.AppendFormat("rm: {0}: Permission denied\n", path);
					}
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// A path whose last part ends with '*' names the entries of its directory that begin with
		/// what comes before the '*'; other paths stand for themselves.
		/// </summary>
		private IEnumerable<string> Expand(string pattern)
		{
			if (!pattern.EndsWith("*", StringComparison.Ordinal))
			{
				yield return pattern;
				yield break;
			}
			string dir = FileSystem.GetParent(FileSystem.Normalize(pattern.Substring(0, pattern.Length - 1) + "x"));
			string prefix = FileSystem.GetName(pattern.Substring(0, pattern.Length - 1) + "x");
			prefix = prefix.Substring(0, prefix.Length - 1);
			List<FileSystem.Entry> entries = phone.Files.List(dir);
			if (entries == null || entries.Count == 0)
			{
				yield return pattern;
				yield break;
			}
			foreach (FileSystem.Entry entry in entries)
			{
				if (entry.Name.StartsWith(prefix, StringComparison.Ordinal))
				{
					yield return entry.Path;
				}
			}
		}

		/// <summary>
		/// The shell user may write below /sdcard and /data/local/tmp only.
		/// </summary>
		private static bool IsWritable(string path)
		{
			path = FileSystem.Normalize(path);
			return path.StartsWith(FileSystem.SdCard + "/", StringComparison.Ordinal) || path.StartsWith("/data/local/tmp/", StringComparison.Ordinal);
		}

		private string MakeDirectory(List<string> args)
		{
			string flags;
			List<string> paths = Options(args, out flags);
			StringBuilder sb = new StringBuilder();
			foreach (string path in paths)
			{
				FileSystem.Entry entry = phone.Files.Stat(path);
				if (entry != null)
				{
					if (flags.IndexOf('p') < 0 || !entry.IsDir)
					{
						sb.AppendFormat("mkdir: '{0}': File exists\n", path);
					}
					continue;
				}
				if (!IsWritable(path + "/"))
				{
					sb.AppendFormat("mkdir: '{0}': Permission denied\n", path);
					continue;
				}
				if (flags.IndexOf('p') < 0 && phone.Files.Stat(FileSystem.GetParent(FileSystem.Normalize(path))) == null)
				{
					sb.AppendFormat("mkdir: '{0}': No such file or directory\n", path);
					continue;
				}
				phone.Files.MakeDirectories(path, DateTime.UtcNow);
			}
			return sb.ToString();
		}

		private string List(List<string> args)
		{
			string flags;
			List<string> paths = Options(args, out flags);
			if (paths.Count == 0)
			{
				paths.Add("/");
			}
			bool longForm = flags.IndexOf('l') >= 0;
			StringBuilder sb = new StringBuilder();
			foreach (string path in paths)
			{
				FileSystem.Entry entry = phone.Files.Stat(path);
				if (entry == null)
				{
					sb.AppendFormat("ls: {0}: No such file or directory\n", path);
					continue;
				}
				List<FileSystem.Entry> entries = entry.IsDir ? phone.Files.List(path) : new List<FileSystem.Entry> { entry };
				if (longForm && entry.IsDir)
				{
					sb.AppendFormat("total {0}\n", entries.Count);
				}
				foreach (FileSystem.Entry e in entries)
				{
					if (longForm)
					{
						sb.AppendFormat(CultureInfo.InvariantCulture, "{0} 1 root sdcard_rw {1,8} {2:yyyy-MM-dd HH:mm} {3}\n",
							e.IsDir ? "drwxrwx--x" : "-rw-rw----", e.Length, e.Mtime, entry.IsDir ? e.Name : e.Path);
					}
					else
					{
						sb.Append(entry.IsDir ? e.Name : e.Path).Append('\n');
					}
				}
			}
			return sb.ToString();
		}

		private string Cat(List<string> args)
		{
			StringBuilder sb = new StringBuilder();
			foreach (string path in args)
			{
				byte[] data = phone.Files.ReadAll(path);
				if (data == null)
				{
					sb.AppendFormat("cat: {0}: No such file or directory\n", path);
				}
				else
				{
					sb.Append(Encoding.UTF8.GetString(data));
				}
			}
			return sb.ToString();
		}

		private string Move(List<string> args)
		{
			string flags;
			List<string> paths = Options(args, out flags);
			if (paths.Count != 2)
			{
				return "usage: mv [-fin] FROM... TO\n";
			}
			string from = paths[0], to = paths[1];
			FileSystem.Entry target = phone.Files.Stat(to);
			if (target != null && target.IsDir)
			{
				to = target.Path + "/" + FileSystem.GetName(FileSystem.Normalize(from));
			}
			if (phone.Files.Stat(from) == null)
			{
				return string.Format("mv: {0}: No such file or directory\n", from);
			}
			if (!IsWritable(from) || !IsWritable(to))
			{
				return string.Format("mv: {0}: Permission denied\n", to);
			}
			if (phone.Files.Stat(to) != null)
			{
				phone.Files.Delete(to, false);
			}
			phone.Files.Move(from, to);
			return string.Empty;
		}

		private string ChangeMode(List<string> args)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 1; i < args.Count; i++)
			{
				FileSystem.Entry entry = phone.Files.Stat(args[i]);
				if (entry == null)
				{
					sb.AppendFormat("chmod: {0}: No such file or directory\n", args[i]);
				}
				else if (!IsWritable(entry.Path))
				{
					sb.AppendFormat("chmod: {0}: Operation not permitted\n", args[i]);
				}
			}
			return sb.ToString();
		}

		#endregion
	}
}
