using System.Text;

namespace System.IO
{
	/// <summary>
	/// Path operations on device paths, which use '/' whatever the host. Both '/' and '\' are read as
	/// separators (device paths built on Windows may hold either); joined paths use '/'.
	/// </summary>
	public static class UnixPath
	{
		public const char DirectorySeparatorChar = '/';
		public const char AltDirectorySeparatorChar = '\\';

		static bool IsSeparator(char c)
		{
			return c == DirectorySeparatorChar || c == AltDirectorySeparatorChar;
		}

		static int LastSeparator(string path)
		{
			return path.LastIndexOfAny(new char[] { DirectorySeparatorChar, AltDirectorySeparatorChar });
		}

		static bool IsRooted(string path)
		{
			return path.Length > 0 && IsSeparator(path[0]) || PathUtils.HasDrive(path);
		}

		/// <summary>
		/// Joins the parts with '/'. Empty parts are skipped; a rooted part starts the path over, as
		/// <see cref="Path.Combine(string[])"/> does.
		/// </summary>
		public static string Combine(params string[] paths)
		{
			if (paths == null)
				throw new ArgumentNullException("paths");
			StringBuilder sb = new StringBuilder();
			foreach (string part in paths)
			{
				if (part == null)
					throw new ArgumentNullException("paths");
				if (part.Length == 0)
					continue;
				if (IsRooted(part))
				{
					sb.Length = 0;
				}
				else if (sb.Length > 0 && !IsSeparator(sb[sb.Length - 1]))
				{
					sb.Append(DirectorySeparatorChar);
				}
				sb.Append(part);
			}
			return sb.ToString();
		}

		/// <summary>The part after the last separator; null for null.</summary>
		public static string GetFileName(string path)
		{
			if (path == null)
				return null;
			return path.Substring(LastSeparator(path) + 1);
		}

		/// <summary>
		/// The part before the last separator: "" for a bare name, "/" for an item in the root, null
		/// for null or the root itself.
		/// </summary>
		public static string GetDirectoryName(string path)
		{
			if (path == null)
				return null;
			string root = GetPathRoot(path);
			if (path.Length == root.Length && root.Length > 0)
				return null;
			int index = LastSeparator(path);
			if (index < 0)
				return string.Empty;
			if (index < root.Length)
				return root;
			// Runs of separators before the name belong to no directory name.
			while (index > root.Length && IsSeparator(path[index - 1]))
				index--;
			return path.Substring(0, index);
		}

		/// <summary>The extension with its dot, e.g. ".jpg"; "" when the name has none; null for null.</summary>
		public static string GetExtension(string path)
		{
			if (path == null)
				return null;
			int dot = path.LastIndexOf('.');
			if (dot <= LastSeparator(path) || dot == path.Length - 1)
				return string.Empty;
			return path.Substring(dot);
		}

		/// <summary>The extension without its dot, e.g. "jpg"; "" when the name has none; null for null.</summary>
		public static string GetExtensionWithoutDot(string path)
		{
			string extension = GetExtension(path);
			if (string.IsNullOrEmpty(extension))
				return extension;
			return extension.Substring(1);
		}

		public static string GetFileNameWithoutExtension(string path)
		{
			string name = GetFileName(path);
			if (name == null)
				return null;
			int dot = name.LastIndexOf('.');
			return dot < 0 ? name : name.Substring(0, dot);
		}

		/// <summary>
		/// Replaces the extension; the new one may be given with or without its dot; null or "" drops
		/// the extension.
		/// </summary>
		public static string ChangeExtension(string path, string extension)
		{
			if (path == null)
				return null;
			string ext = GetExtension(path);
			string stem = path.Substring(0, path.Length - ext.Length);
			if (ext.Length == 0 && stem.EndsWith(".", StringComparison.Ordinal))
				stem = stem.Substring(0, stem.Length - 1);
			return CombineExtension(stem, extension);
		}

		/// <summary>Appends the extension (with or without its dot) to the name; an empty one leaves the name.</summary>
		public static string CombineExtension(string fileName, string extension)
		{
			return PathUtils.CombineExtension(fileName, extension);
		}

		/// <summary>"/" (or "\") for rooted paths, "C:\" or "C:" for drive paths, "" for relative ones.</summary>
		public static string GetPathRoot(string path)
		{
			if (path == null)
				return null;
			if (PathUtils.HasDrive(path))
				return path.Length > 2 && IsSeparator(path[2]) ? path.Substring(0, 3) : path.Substring(0, 2);
			if (path.Length > 0 && IsSeparator(path[0]))
				return path.Substring(0, 1);
			return string.Empty;
		}

		/// <summary>Turns every '\' into '/'.</summary>
		public static string ReplaceDirectorySeparatorChars(string path)
		{
			if (path == null)
				return null;
			return path.Replace(AltDirectorySeparatorChar, DirectorySeparatorChar);
		}

		/// <summary>Replaces the characters a file name can't hold (separators included) by '_'.</summary>
		public static string ReplaceFileNameInvalidChars(string fileName)
		{
			return PathUtils.ReplaceInvalidChars(fileName, '_', false);
		}

		/// <summary>Replaces the characters a file name can't hold (separators included) by <paramref name="newChar"/>.</summary>
		public static string ReplaceFileNameInvalidChars(string fileName, char newChar)
		{
			return PathUtils.ReplaceInvalidChars(fileName, newChar, false);
		}


		/// <summary>Replaces the characters a path can't hold by <paramref name="newChar"/>, keeping separators and a drive colon.</summary>
		public static string ReplacePathInvalidChars(string path, char newChar)
		{
			return PathUtils.ReplaceInvalidChars(path, newChar, true);
		}
	}
}
