namespace Syromex.Common.SupportCenter
{
	/// <summary>
	/// Delegate signature for click events, carrying the sender and an EventItemInfoArgs payload.
	/// </summary>
	public delegate void ClickHandle(object sender, EventItemInfoArgs e);
}
