/*
 * Represents one document file kept under an AppDocumentItem's root folder. When built from a
 * name, its Path is rebased onto the owner's RootPath, and a separately given remote path is kept
 * in the record. File operations use the owner's file manager.
 */
namespace ZALRELIN.Device.Android
{
	using ZALRELIN.Device.Android.Serialization;

	class AppDocumentFile : FileMedia<AppDocumentFileRecord>, IAppDocumentFile
	{
		private AppDocumentItem owner;

		#region Constructors

		public AppDocumentFile(AppDocumentItem owner, AppDocumentFileRecord record)
			: base(record)
		{
			this.owner = owner;
		}

		/// <summary>
		/// The fullName constructor runs first, so Path is already rebased before remotePath is
		/// stored.
		/// </summary>
		public AppDocumentFile(AppDocumentItem owner, string remotePath, string fullName)
			: this(owner, fullName)
		{
			Record.remotePath = remotePath;
		}

		public AppDocumentFile(AppDocumentItem owner, string fullName)
			: base(fullName)
		{
			this.owner = owner;
			if (!string.IsNullOrEmpty(fullName))
			{
				// Path is replaced by the owner's RootPath combined with the record's FileName, so
				// any other folder in the original path does not appear in Path.
				Record.Path = System.IO.UnixPath.Combine(owner.RootPath, Record.FileName);
			}
		}

		#endregion

		#region IAppDocumentFile Members

		public IAppDocumentItem Owner
		{
			get { return this.owner; }
		}
		#endregion

		public override FileManager FileManager
		{
			get { return this.owner.FileManager; }
		}
		public string RemotePath
		{
			get { return this.Record.remotePath; }
		}
	}
}
