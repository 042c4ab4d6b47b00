using System.Text;

namespace System.IO
{
	/// <summary>
	/// Path operations on the computer's own paths, and the file-name rules shared with <see cref="UnixPath"/>.
	/// Names are cleaned to the strictest rules (those of Windows) so that a file made on one host can be
	/// copied to any other.
	/// </summary>
	public static class PathUtils
	{
		/// <summary>The characters no file name may hold: control characters and " * / : &lt; &gt; ? \ |.</summary>
		static bool IsInvalidFileNameChar(char c)
		{
			switch (c)
			{
				case '"':
				case '*':
				case '/':
				case ':':
				case '<':
				case '>':
				case '?':
				case '\\':
				case '|':
					return true;
				default:
					return c < ' ';
			}
		}

		/// <summary>True for "C:..." style paths.</summary>
		internal static bool HasDrive(string path)
		{
			return path != null && path.Length >= 2 && path[1] == ':'
				&& ((path[0] >= 'A' && path[0] <= 'Z') || (path[0] >= 'a' && path[0] <= 'z'));
		}

		/// <summary>
		/// Replaces each invalid character by <paramref name="newChar"/>. A path keeps its separators
		/// and the colon of a leading drive.
		/// </summary>
		internal static string ReplaceInvalidChars(string name, char newChar, bool isPath)
		{
			if (string.IsNullOrEmpty(name))
				return name;
			StringBuilder sb = new StringBuilder(name.Length);
			bool drive = isPath && HasDrive(name);
			for (int i = 0; i < name.Length; i++)
			{
				char c = name[i];
				bool keep = !IsInvalidFileNameChar(c)
					|| (isPath && (c == '/' || c == '\\'))
					|| (drive && i == 1);
				sb.Append(keep ? c : newChar);
			}
			return sb.ToString();
		}

		public static string Combine(params string[] paths)
		{
			return Path.Combine(paths);
		}

		/// <summary>Appends the extension (with or without its dot) to the name; an empty one leaves the name.</summary>
		public static string CombineExtension(string fileName, string extension)
		{
			if (string.IsNullOrEmpty(extension))
				return fileName;
			if (extension[0] == '.')
				return fileName + extension;
			return fileName + "." + extension;
		}

		/// <summary>The extension without its dot, e.g. "jpg"; "" when the name has none; null for null.</summary>
		public static string GetExtensionWithoutDot(string path)
		{
			string extension = Path.GetExtension(path);
			if (string.IsNullOrEmpty(extension))
				return extension;
			return extension.Substring(1);
		}

		/// <summary>True when the extension of <paramref name="fileName"/> is in the list (given without dots), case ignored.</summary>
		public static bool IsSupportFile(string[] extensions, string fileName)
		{
			if (extensions == null || string.IsNullOrEmpty(fileName))
				return false;
			string extension = UnixPath.GetExtensionWithoutDot(fileName);
			if (string.IsNullOrEmpty(extension))
				return false;
			foreach (string supported in extensions)
			{
				if (supported != null && string.Equals(supported.TrimStart('.'), extension, StringComparison.OrdinalIgnoreCase))
					return true;
			}
			return false;
		}

		/// <summary>True for a name that can't be a file name: empty, blank, "." or "..", or holding an invalid character.</summary>
		public static bool IsInvalidFileName(string fileName)
		{
			if (string.IsNullOrEmpty(fileName) || fileName.Trim().Length == 0 || fileName == "." || fileName == "..")
				return true;
			foreach (char c in fileName)
			{
				if (IsInvalidFileNameChar(c))
					return true;
			}
			return false;
		}

		/// <summary>Replaces the characters a file name can't hold (separators included) by '_'.</summary>
		public static string ReplaceFileNameInvalidChars(string fileName)
		{
			return ReplaceInvalidChars(fileName, '_', false);
		}

		public static string ReplaceFileNameInvalidChars(string fileName, char newChar)
		{
			return ReplaceInvalidChars(fileName, newChar, false);
		}

		public static string ReplacePathInvalidChars(string path, char newChar)
		{
			return ReplaceInvalidChars(path, newChar, true);
		}
	}
}
