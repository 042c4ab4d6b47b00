/*
 * Run modes a client reports through IAddinClient2.RunMode.
 */
namespace ZALRELIN.Addins
{
	public enum AddinRunMode
	{
		Auto,
		Embed,
		Modal,
		Process,
		NativeOnly
	}
}
