using System;

namespace ZALRELIN.Device
{
	/// <summary>
	/// An item shown by its title.
	/// </summary>
	public interface ITitledObject
	{
		string Title { get; }
	}

	/// <summary>
	/// An item whose title can be changed (renaming it).
	/// </summary>
	public interface IRenamableTitledObject : ITitledObject
	{
		new string Title { get; set; }
	}

	/// <summary>
	/// An item with the times it was added and last changed.
	/// </summary>
	public interface ITimeObject
	{
		DateTime AddedTime { get; }

		DateTime ModifiedTime { get; }
	}
}
