/*
 * Counts outstanding keep-alive handles. Begin increments the count and returns a handle whose
 * disposal decrements it once.
 */
using ZALRELIN.Device;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Android
{
	internal class KeepAliveManager : IMobileKeepAliveManager
	{
		private int keepCount;

        public KeepAliveManager(AndroidDevice device)
        {
        }

		#region IKeepAliveManager Members

		public IMobileKeepAlive Begin()
		{
			keepCount++;
			return new KeepAlive(this);
		}

		public bool InKeepAliveMode
		{
			// Returns true only while a keep-alive is outstanding.
			get { return keepCount > 0; }
		}

		#endregion

		class KeepAlive : DisposableObject, IMobileKeepAlive
		{
			private KeepAliveManager owner;
			private bool isDisposed;
			public KeepAlive(KeepAliveManager owner)
			{
				this.owner = owner;
			}

			protected override void Dispose(bool disposing)
			{
				// The flag makes repeated Dispose calls decrement the shared count only once.
				if (!isDisposed)
				{
					isDisposed = true;
					owner.keepCount--;
				}
				base.Dispose(disposing);
			}
		}
	}
}
