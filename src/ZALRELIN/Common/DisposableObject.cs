using System;

namespace ZALRELIN.Common
{
	/// <summary>
	/// Dispose pattern base: <see cref="Dispose()"/> calls Dispose(true) and skips the finalizer, the
	/// finalizer calls Dispose(false); subclasses override Dispose(bool).
	/// </summary>
	public abstract class DisposableObject : IDisposable
	{
		~DisposableObject()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}

	/// <summary>
	/// The same dispose pattern for objects handed across remoting (the converter process).
	/// </summary>
	public abstract class DisposableMarshalByRefObject : MarshalByRefObject, IDisposable
	{
		~DisposableMarshalByRefObject()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
