/*
 * Delegate types for item-change and iTunes database error events, plus a three-stage update
 * state.
 */
namespace MobileTrans
{
    public delegate void StateChangedHandler(object sender, ItemChangedEventArgs e);

    public delegate void iTunesDBErrorHandler(object sender, iTunesDBErrorEventArgs e);

    public enum UpdateState
    {
        None,
        Loading ,
        Loaded
    }
}
