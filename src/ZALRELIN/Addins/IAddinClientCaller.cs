namespace ZALRELIN.Addins
{
	/// <summary>
	/// Starts another add-in of the tool kit on behalf of this client (the backup add-in from the
	/// connect page's guide link, for example).
	/// </summary>
	public interface IAddinClientCaller
	{
		/// <summary>
		/// Runs the add-in with the given id; exitCurrent asks for this client to close once the
		/// other one runs. False when the add-in could not be started.
		/// </summary>
		bool RunAddin(string addinId, bool exitCurrent);
	}
}
