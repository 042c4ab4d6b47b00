/*
 * Base class for the standard dispose pattern: Dispose() calls Dispose(true) and suppresses
 * finalization, the finalizer calls Dispose(false), and subclasses override Dispose(bool).
 */
namespace Syromex.Multimedia
{
    using System;

    public class DisposableObject : IDisposable
    {
        ~DisposableObject()
        {
            this.Dispose(false);
        }

        // Methods
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
