/*
 * Collects disposables in a set and disposes all of them when the collection itself is disposed,
 * after which it holds nothing. Duplicates are stored once, so each registered object is disposed
 * a single time.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace CYTERIA.NavigationSystem
{
	
	public class NSDisposables : Components.Utilities.Disposable, IEnumerable<IDisposable>
	{
		
		#region IEnumerable

		public IEnumerator<IDisposable> GetEnumerator ()
		{
			return (IEnumerator<IDisposable>)disposables.GetEnumerator ();
		}

		IEnumerator IEnumerable.GetEnumerator ()
		{
			return (IEnumerator)disposables.GetEnumerator ();
		}

		#endregion


		HashSet<IDisposable> disposables;

		public NSDisposables () : base () {
			disposables = new HashSet<IDisposable>();
		}
		
		#region Life cycle
		public void Register(IDisposable disposable) {
			disposables.Add(disposable);
		}
		public void Add(IDisposable disposable) {
			Register(disposable);
		}
		public void AddRange(IEnumerable<IDisposable> disposables) {
			// The parameter shadows the field, and each item is added through Register.
			disposables.ToList().ForEach (Register);
		}

		protected override void Dispose (bool disposing)
		{
			base.Dispose (disposing);
			if (disposables != null) {
				// The set is copied to a list before disposing, then cleared and nulled, so a
				// second Dispose skips this block.
				disposables.ToList().ForEach(d=> {
					d.Dispose();
				});
				disposables.Clear ();
				disposables=null;
			}
		}

		#endregion

		#region helpers

		public HashSet<IDisposable> GetInternalList() {
			return disposables;
		}
		#endregion
	}
}
