/*
 * Base for IDisposable types: the virtual Dispose(bool) runs at most once, from Dispose() with
 * true or from the finalizer with false.
 */
using System;

namespace Components.Utilities
{
	/// <summary>
	/// IDisposable with protection
	/// </summary>
	public abstract class Disposable : IDisposable
	{
		private bool disposed;

		protected Disposable()
		{
		}

		public void Dispose()
		{
			manageDispose(true);
			GC.SuppressFinalize (this);
		}

		protected void manageDispose(bool disposing)
		{
			if (!disposed) {
				this.Dispose (disposing);
				disposed = true;
			}
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		~Disposable()
		{
			manageDispose (false);
		}
	}
}
