/*
 * Holds the document files of one AppDocumentItem and adds new ones under names that do not
 * collide with files already listed. On Android, AddFile keeps the caller's name as the remote
 * path and Find matches on that remote path. Elsewhere, both work on the item's Path under the
 * owner's RootPath.
 */
namespace ZALRELIN.Device.Android
{
	using System;
	using ZALRELIN.Device.Android.Serialization;
	using System.IO;
	using ZALRELIN.Common;

	class AppDocumentFileList : DataItemList<AppDocumentFile, IAppDocumentFile>, IAppDocumentFileList
	{
		private AppDocumentItem owner;

		#region Constructor

		public AppDocumentFileList(AppDocumentItem owner)
		{
			this.owner = owner;
		}

		#endregion

		#region IAppDocumentFileList Members

		/// <summary>
		/// On Android the first argument becomes the remote path and the de-duplicated name is
		/// passed as fullName; elsewhere only the de-duplicated name is used.
		/// </summary>
		public IAppDocumentFile AddFile(string fileName)
		{
			AppDocumentFile item;
			if (OSUtils.IsAndroid)
			{
				item = new AppDocumentFile(this.owner, fileName, this.GetUnduplicatedPath(fileName));
			}
			else
			{
				item = new AppDocumentFile(this.owner, GetUnduplicatedPath(fileName));
			}
			this.Add(item);
			return item;
		}

		#endregion

		#region private

		/// <summary>
		/// Tries the plain file name under RootPath first, then title(0)ext, title(1)ext and so on
		/// until no listed item has that path. Example: with a.txt and a(0).txt present, a.txt
		/// yields a(1).txt. The result keeps the input's directory with the chosen name, and the
		/// file constructor later rebases it onto RootPath.
		/// </summary>
		private string GetUnduplicatedPath(string filePath)
		{
			string fileName = System.IO.UnixPath.GetFileName(filePath);
			string title = System.IO.UnixPath.GetFileNameWithoutExtension(filePath);
			string extension = System.IO.UnixPath.GetExtension(filePath);

			string dstPath = System.IO.UnixPath.Combine(owner.RootPath, fileName);
			int i = 0;
			while (this.FindByPath(dstPath) != null)
			{
				fileName = title + "(" + i.ToString() + ")" + extension;
				dstPath = System.IO.UnixPath.Combine(owner.RootPath, fileName);
				++i;
			}

			// dir + new file name
			return System.IO.UnixPath.Combine(System.IO.UnixPath.GetDirectoryName(filePath), fileName);
		}

		/// <summary>
		/// Linear scan with ordinal, case-sensitive comparison of Path; returns null when nothing
		/// matches.
		/// </summary>
		private IAppDocumentFile FindByPath(string path)
		{
			foreach (IAppDocumentFile item in this)
			{
				if (string.Equals(item.Path, path))
				{
					return item;
				}
			}
			return null;
		}

		#endregion

        /// <summary>
        /// On Android a match needs exactly the remote path given to AddFile or loaded from the
        /// stored record.
        /// </summary>
        public IAppDocumentFile Find(string path)
        {
            if (OSUtils.IsAndroid)
            {
                foreach (AppDocumentFile item in this)
                {
                    if (string.Equals(item.Record.remotePath, path))
                    {
                        return item;
                    }
                }
                return null;
            }
            else
            {
                return FindByPath(path);
            }
        }
	}
}
