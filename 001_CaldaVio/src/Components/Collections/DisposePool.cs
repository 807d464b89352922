using System;
using System.Collections.Generic;
using System.Linq;

namespace Components.Collections
{
	/// <summary>
	/// Dispose pool.
	/// </summary>
	public class DisposePool : Components.Utilities.Disposable
	{
		/// <summary>
		/// A HashSet, so registering the same object twice disposes it only once.
		/// </summary>
		private HashSet<IDisposable> disposables;
	
		/// <summary>
		/// Initializes a new instance of the <see cref="Components.Collections.DisposePool"/> class.
		/// </summary>
		public DisposePool()
		{
			disposables = new HashSet<IDisposable>();
		}

		/// <summary>
		/// Register the specified disposable.
		/// </summary>
		/// <param name="disposable">Disposable.</param>
		public void Register (IDisposable disposable)
		{
			disposables.Add (disposable);
		}

		protected override void Dispose (bool disposing)
		{
			base.Dispose (disposing);
			if (disposables != null) {
				// Iterates over a copy so the set is not enumerated while members are being
				// disposed.
				disposables.ToList ().ForEach(d=>d.Dispose());
				disposables.Clear ();
				// Nulled so a second dispose skips the loop; Register after this would throw.
				disposables = null;
			}
		}

		public HashSet<IDisposable> GetInternalList ()
		{
			return disposables;
		}
	}
}
