/*
 * Wraps a getter and setter delegate pair as one Value that raises PropertyChanged("Value") when a
 * write changes it. The delegates are held both strongly and weakly. Dispose drops the strong
 * references, after which reads fall back to default(T) and writes become no-ops once the
 * delegates are collected. The static Create overloads build instances from delegates,
 * weak-reference wrappers, or an object with accessors.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace CYTERIA.Rx
{
	public class Binding<T> :IDisposable, INotifyPropertyChanged
	{
		Func<T> _getReference;
		Action<T> _setReference;
		WeakReference<Func<T>> _weakGet;
		WeakReference<Action<T>> _weakSet;
		bool disposed = false;

		public Binding(Func<T> getPredicate, Action<T> setPredicate)
		{
			// The strong references keep the delegates alive until Dispose; the weak references
			// are what _get and _set actually read.
			_getReference = getPredicate;
			_setReference = setPredicate;

			_weakGet = new WeakReference<Func<T>>(getPredicate);
			_weakSet = new WeakReference<Action<T>>(setPredicate);
		}

		~Binding()
		{
			Dispose (false);
		}

		public virtual void Dispose(bool disposing) {
			if (!disposed) 
			{
				disposed = true;

				_getReference = null;
				_setReference = null;
			}
		}

		public void Dispose() {
			Dispose (true);
			//Tell the Garbage Collector not to call the finalizer
			GC.SuppressFinalize(this);
		}

		Func<T> _get
		{
			get
			{
				Func<T> result = null;

				// Once the delegate has been collected, reads return default(T) instead of
				// throwing.
				if(!_weakGet.TryGetTarget(out result))
				{
					result = () => { return default(T); };
				}

				return result;
			}
		}

		Action<T> _set
		{
			get
			{
				Action<T> result = null;

				if(!_weakSet.TryGetTarget(out result))
				{
					result = (T value) => {};
				}

				return result;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public void Raise()
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged (this, new PropertyChangedEventArgs ("Value"));
		}


		public T Value
		{
			get
			{
				return _get();
			}
			set
			{
				// Compares against the getter's current result: for example, writing 5 while the
				// getter returns 5 calls neither the setter nor Raise.
				if (!EqualityComparer<T>.Default.Equals(value, this.Value)) 
				{
					_set (value);
					this.Raise ();
				}
			}
		}

		public Binding<T> BindTo(BindableProperty<T> bindable)
		{
			// Hands bindable a lambda that reads this binding's Value, and returns this for
			// chaining.
			bindable.Bind (() => this.Value);
			return this;
		}


		#region Static Methods

		public static Binding<T> Create(Func<T> getPredicate, Action<T> setPredicate)
		{
			return new Binding<T> (getPredicate, setPredicate);
		}

		public static Binding<T> Create(WeakReferenceFunc<T> getPredicate, WeakReferenceAction<T> setPredicate)
		{
			return new Binding<T> (getPredicate.AsFunc(), setPredicate.AsAction());
		}

		public static Binding<T> Create<TObject>(
			TObject obj,			
			Func<TObject, T> getPredicate, 
			Action<TObject, T> setPredicate) where TObject : class
		{	
			return new ObjectBinding<TObject, T> (obj, getPredicate, setPredicate);
		}

		#endregion
	}
}
