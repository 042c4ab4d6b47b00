/*
 * Turns COM connection-point calls into an ordinary .NET LanguageChanged event. The constructor
 * looks up the connection point for IAddingHostEventHandlers on the given container, advises this
 * object as the sink and keeps the returned cookie. When the source calls OnLanguageChanged
 * through the sink interface, the call is forwarded to the public LanguageChanged event. Dispose
 * or the finalizer unadvises with that cookie and releases the connection point.
 */
namespace ZALRELIN.Addins
{
	using System;
	using System.Threading;
	using System.Runtime.InteropServices;
	using System.Runtime.InteropServices.ComTypes;

	internal class AddingHostEventEventProvider : IAddingHostEvents, IAddingHostEventHandlers, IDisposable
	{
		private int cookie;
		private IConnectionPoint connectionPoint;
		private IConnectionPointContainer connectionPointContainer;

		public AddingHostEventEventProvider(IConnectionPointContainer container)
		{
			this.connectionPointContainer = container;
			
			Guid riid = typeof(IAddingHostEventHandlers).GUID;
			
			connectionPointContainer.FindConnectionPoint(ref riid, out connectionPoint);
			// Advise runs only when a connection point came back; otherwise the field stays null
			// and Dispose has nothing to undo.
			if (connectionPoint != null)
			{
				connectionPoint.Advise(this, out cookie);
			}
		}
		
		~AddingHostEventEventProvider()
		{
			Dispose(false);
		}
		
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		private void Dispose(bool disposing)
		{
			Monitor.Enter(this);
			try
			{
				if (this.connectionPoint != null)
				{
					this.connectionPoint.Unadvise(cookie);
					Marshal.ReleaseComObject(this.connectionPoint);
					// Clearing the field means a second Dispose call, or the finalizer after one,
					// skips the unadvise.
					this.connectionPoint = null;
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		void IAddingHostEventHandlers.OnLanguageChanged(object sender, System.EventArgs e)
		{
			this.OnLanguageChanged(sender, e);
		}

		public event EventHandler LanguageChanged;
		protected void OnLanguageChanged(object sender, System.EventArgs e)
		{
			// Copying the delegate to a local first means a handler removed on another thread
			// cannot leave a null between the check and the call.
			EventHandler handler = LanguageChanged;
			if (handler != null)
			{
				handler(sender, e);
			}
		}
	}
}
