using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Linq.Expressions;
using System.Reactive;
using System.Threading.Tasks;
using System.Reactive.Subjects;
using System.Threading;
using System.Reactive.Linq;

namespace CYTERIA.Rx
{
    /// <summary>
    /// binda bidirezionalmente proprietà di due oggetti
    /// </summary>
	public class BindableProperty<T> : BindableProperty
	{
		#region Private variables

        /// <summary>
        /// The collector. tiene riferimenti weak per gli eventi OnNext della proprietà
        /// </summary>
		ObserverCollector<T> _collector;

        /// <summary>
        /// The sync context. è possibile aggiungere il valore in binding sul thread/synchronization context desiderato
        /// </summary>
		TaskScheduler _synchContext;

        /// <summary>
        /// The binding. riconosce eventualmente binding simmetrici
        /// </summary>
		Binding<T> _binding;

        /// <summary>
        /// The converter. riconosce eventuali binding simmetrici
        /// </summary>
		IBindingPropertyConverter _converter;

        /// <summary>
        /// The weak object.
        /// </summary>
		WeakReference<object> _weakObject;

        /// <summary>
        /// The binded property.
        /// </summary>
		protected PropertyInfo _bindedProperty;

        /// <summary>
        /// The observing token. consente di gestire l'observable che serve a cambiare il valore della bindable.Value (ad esempio in caso di Observe di un observable.SelectMany)
        /// </summary>
		IDisposable observingToken = null;

        /// <summary>
        /// The asynch writing. flag per dire alle backstore di non considerare ancora buono il valore in read, qualora sia stato assegnato ed il writing asincrono non sia ancora avvenuto
        /// </summary>
		int _asyncWriting = 0;

        /// <summary>
        /// sono indipendenti dall'oggetto bindato, rimangono gli ultimi write del valore. View notificano in async un cambiamento e prima di avere l'effettiva assegnazione di interfaccia potrebbe arrivare già un'altro valore anche se la proprietà non è ancora cambiata
        /// </summary>
		T _backStore = default(T);
        #endregion
		#region Constructors & destrcutors

        /// <summary>
        /// Initializes a new instance of the <see cref="BindableProperty{T}"/> class.
        /// </summary>
        /// <param name="synchronizationContext">se non passato cerca di leggere il synccontext corrente</param>
        public BindableProperty(TaskScheduler synchronizationContext = null)
        {
            // An explicit scheduler wins. Otherwise the shared main scheduler is used, and the
            // fallbacks below apply only when that is null too.
            synchronizationContext = synchronizationContext ?? BindablePropertyContext.MainScheduler;
            if (synchronizationContext != null && synchronizationContext == BindablePropertyContext.MainScheduler)
            {
                Console.WriteLine("creata bindable con sync contex = mainscheduler");
            }
            // FromCurrentSynchronizationContext throws when there is no current context, so this
            // branch needs the check.
            if (synchronizationContext == null && SynchronizationContext.Current != null){
                synchronizationContext = TaskScheduler.FromCurrentSynchronizationContext();
                Console.WriteLine("creata bindable con sync contex = taskscheduler.FromCurrentSynchronizationContext");
            } else if (synchronizationContext == null){
                synchronizationContext = TaskScheduler.Default;
                Console.WriteLine("creata bindable con sync contex = default");
            }
            this._synchContext = synchronizationContext;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BindableProperty{T}"/> class.
        /// </summary>
        /// <param name="startValue">Start value.</param>
        /// <param name="synchronizationContext">Synchronization context.</param>
		public BindableProperty(T startValue, TaskScheduler synchronizationContext = null):this(synchronizationContext)
		{
			// The start value only seeds the backstore. Nothing is bound yet and no ValueChanged
			// is raised.
			_backStore = startValue;
		}

		/// <summary>
		/// Each call replaces the previous subscription, and null just stops observing. Values go
		/// through the Value setter, so consecutive equal values are dropped and writes run on the
		/// context.
		/// </summary>
		public void Observe(IObservable<T> observable)
		{
            // rimuove token precedente osservato
			if(observingToken != null){
				observingToken.Dispose();
			}
			observingToken = null;

            // sottoscrive all'observable ed assegna in sequenza i valori
            if (observable != null) {
				observingToken = observable.Subscribe(Observer.Create<T>(next =>{
					this.Value = next;
				}));
			}
		}


        #endregion

        #region Properties

        /// <summary>
        /// The AsObservable. converte questa BindableProperty in un observable
        /// </summary>
		public IObservable<T> AsObservable()
		{
			// The collector and its handler are created once and shared by all callers. Unbind
			// clears them, so the next call builds a new one.
			if (_collector == null) {
				_collector = new ObserverCollector<T>();

				this.ValueChanged += handleValueChangedToObserver;
			}

			return _collector;
		}

        /// <summary>
        /// Handles the value changed to observer.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
		void handleValueChangedToObserver(object sender, EventArgs e)
		{
			// se si è utilizzato il bind osservabile allora viene notificato il valore della presenter
			_collector.OnNext(this.Value);
		}
		#endregion

		#region Bind

        /// <summary>
        /// sfrutta il valore dell'istanza 
        /// </summary>
        /// <value>The value.</value>
		public T Value {
			get{
				// While a write is pending, reading the bound object would return the old value
				// and overwrite the backstore. So the getter returns the backstore unchanged. The
				// read waits for the context, so the returned value reflects the bound object.
				if (_asyncWriting == 0) {
					executeInContext(() => {
						readFromBindingObject();
					}, true);
				}
				return _backStore;
			}
			set{
				// Values equal by object.Equals are ignored: no write and no ValueChanged.
				if (!backStoreEqualsValue(value)) {
					_backStore = value;

					// This counts the pending writes before scheduling, so that getters running in
					// between skip the bound object until the last write has run.
					System.Threading.Interlocked.Increment (ref _asyncWriting);
					// mi assicuro che venga scritto dal thread di interfaccia
					executeInContext(()=>{
						// aggiorna se presente l'object bindato
						updateBindingObject();
						// The count drops before raising the event, so handlers reading Value read
						// from the bound object again once no write is pending.
						System.Threading.Interlocked.Decrement (ref _asyncWriting);
						raiseValueChanged();
					});
				}
			}
		}

        /// <summary>
        /// Applies the default triggers. Cerca se l'istanza dell'oggetto bindato è un INotifyPropertyChanged.
        /// </summary>
        void applyDefaultTriggers()
		{

			object bObject = null;

            // Only INotifyPropertyChanged targets push changes back on their own. Other targets
            // need the handler returned by Bind or calls to UpdateFromBinded.
            if ((bObject = bindedObject()) is INotifyPropertyChanged)
            {
                var inotify = bObject as INotifyPropertyChanged;
                inotify.PropertyChanged += HandlePropertyChanged;
            }
		}

        /// <summary>
        /// Removes the default triggers. stacca handler propertychanged
        /// </summary>
        void removeDefaultTriggers()
		{
			object bObject = null;
			if ((bObject = bindedObject()) is INotifyPropertyChanged)
			{
				var inotify = bObject as INotifyPropertyChanged;
				inotify.PropertyChanged -= HandlePropertyChanged;
			}
		}

        /// <summary>
        /// Bind(Expression<Func<object>>). associa al valore della BindableProperty istanza la indicata proprietà dell'oggetto specificato
        /// </summary>
        /// <returns>The bind.</returns>
        /// <param name="expression">Expression.</param>
        public EventHandler Bind(Expression<Func<T>> expression)
		{
			// Any previous target, observed stream and AsObservable collector are dropped first.
			Unbind();

			List<MemberInfo> members = new List<MemberInfo>();

			// parsing dell'espressione passata da .NET per ottenere il path corrente

			// ottiene la proprietà bindata
			var body = expression.Body as MemberExpression;
			// The expression must be a member access such as () => owner.Prop or () => a.b.Prop.
			// The loop collects the intermediate members from the property's owner back toward the
			// root.
			var pi = body?.Member;

			// ottiene l'id della proprietà ObservableObject
			while (body?.Expression is MemberExpression)
			{
				members.Add((body.Expression as MemberExpression).Member);
				// risale i membri della lambda
				body = body.Expression as MemberExpression;
			}

			if (expression.NodeType != ExpressionType.Lambda || body == null)
				throw new Exception("solo operatore { () => oggetto.property }");

			var ownerExpression = body.Expression as MemberExpression;
			// The chain must start at a constant, such as a closure object or this.
			if (ownerExpression == null && body.Expression is ConstantExpression)
			{
				ownerExpression = body;
			}

			var constant = ownerExpression.Expression as ConstantExpression;

			var constantValue = constant.Value;

			object res = constantValue;

            // ottiene l'oggetto bindato
            members.Reverse();
			foreach (var m in members)
			{
				if (m is FieldInfo)
				{
					res = (m as FieldInfo).GetValue(res);
				}
				else if (m is PropertyInfo)
				{
					res = (m as PropertyInfo).GetValue(res);
				}
			}

			var prop = pi as PropertyInfo;
			// The property type must be exactly T. A derived or nullable type is rejected.
			if (prop == null || prop.PropertyType != typeof(T))
			{
				throw new Exception(string.Format("Devi bindare su una proprietà di tipo {0}", typeof(T).Name));
			}

			// passa all'object bindato
			_weakObject = new WeakReference<object>(res);

			_binding = res as Binding<T>;
			_converter = res as IBindingPropertyConverter;
			_bindedProperty = prop;

			applyDefaultTriggers();

			// puliamo => assegnazione
			updateBindingObject();

            // The caller can attach this handler to any event of the target to refresh Value from
            // it.
            return new EventHandler(UpdateFromBindedEventHandler);
		}

        /// <summary>
        /// Handles the property changed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
		void HandlePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only the bound property's name triggers a refresh. A null or empty PropertyName does
			// not match.
			if (_bindedProperty != null
				&& _bindedProperty.Name == e.PropertyName)
			{
				UpdateFromBindedEventHandler(sender, e);
			}
		}

        /// <summary>
        /// Updates from binded.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
		void UpdateFromBindedEventHandler(object sender, EventArgs e)
		{
			UpdateFromBinded();
		}

        /// <summary>
        /// Bindeds the object.
        /// </summary>
        /// <returns>The object.</returns>
		protected object bindedObject()
		{
			object bo = null;
			if (_weakObject != null && _weakObject.TryGetTarget(out bo))
			{
				return bo;
			}
			return null;
		}

		/// <summary>
		/// Unbind this instance. resetta il bind rimuovendo ogni riferimento all'oggetto bindato.
		/// </summary>
		public override void Unbind()
		{
			if(_collector != null){
				// Current subscribers of AsObservable stop receiving values after this.
				this.ValueChanged -= handleValueChangedToObserver;
				_collector = null;
			}

			if(observingToken != null){
				observingToken.Dispose();
				observingToken = null;
			}

			// rimuove eventi precedentemente aggiunti
			removeDefaultTriggers();

			_weakObject = null;
			_bindedProperty = null;
			_binding = null;
			_converter = null;
		}

        /// <summary>
        /// Updates the binding object. aggiora oggetto in binding con il valore locale di questa istanza
        /// </summary>
		protected void updateBindingObject()
		{
			if (_weakObject != null)
			{
				var bo = bindedObject();
				if (bo != null)
				{
					// The target is compared first, so its setter, and any PropertyChanged it
					// raises, is not hit with an unchanged value.
					var v = _bindedProperty.GetValue(bo);

					if (!backStoreEqualsValue((T)v))
					{
						_bindedProperty.SetValue(bo, _backStore);
					}
				}
			}
		}

        /// <summary>
        /// Executes the in context.
        /// </summary>
        /// <param name="exec">Exec.</param>
		private void executeInContext(Action exec, bool wait = false)
		{
			// se siamo sul thread giusto allora eseguiamo subito
            if (BindablePropertyContext.ShouldExecuteInCurrentThread(_synchContext))
            {
                // siamo dal thread principale
                exec();
			}
			else {
				// Off the context, work is queued on _synchContext. Writes are fire-and-forget and
				// reads block until the scheduled work completes.
				var t = Task.Factory.StartNew(exec, CancellationToken.None, TaskCreationOptions.None, _synchContext);
                    if (wait)
                        t.Wait();
			}
		}

        /// <summary>
        /// Determines whether the  <see cref="T:CYTERIA.Rx.BindableProperty`1"/> backstore  is equals to the specified value.
        /// </summary>
        /// <param name="value">Value.</param>
        protected bool backStoreEqualsValue(T value)
        {
            // object.Equals handles nulls and uses T's own Equals override.
            return object.Equals(_backStore, value);
        }

        /// <summary>
        /// Reads from binding object.
        /// </summary>
		protected void readFromBindingObject(bool raiseEvent = false)
        {
			object bo = null;
			if((bo = bindedObject()) != null)
            {
				var v = _bindedProperty.GetValue(bo);

				// The backstore changes only on a real difference. The event is raised only when
				// asked, as UpdateFromBinded does and the Value getter does not.
				if (!backStoreEqualsValue((T)v))
				{
					_backStore = (T)v;
                    if (raiseEvent)
                    {
                        raiseValueChanged();
                    }
				}
			}
		}

		/// <summary>
		/// Updates from binded.
		/// </summary>
		public void UpdateFromBinded()
		{
			// se si è utilizzato il bind osservabile allora viene notificato il valore della presenter
			readFromBindingObject(true);
		}

        #endregion


		#region Funzionalità di supporto, shortcuts per gli operatori

        /// <summary>
        /// Gets the <see cref="BindableProperty{T}"/> in the specified value.
        /// </summary>
        /// <param name="value">value</param>
        public static implicit operator T(BindableProperty<T> value)
		{
			// Converting reads Value, so it may read the bound object and wait on the context.
			return value.Value;
		}

        /// <summary>
        /// Determines whether left is equals to the specified right.
        /// </summary>
        /// <param name="left">Left.</param>
        /// <param name="right">Right.</param>
        public static bool operator ==(BindableProperty<T> left, T right)
		{
			// This compares the current Value, not the instance.
			return object.Equals(left.Value, right);
		}

        /// <summary>
        /// Determines whether left is not equals to the specified right.
        /// </summary>
        /// <param name="left">Left.</param>
        /// <param name="right">Right.</param>
        public static bool operator !=(BindableProperty<T> left, T right)
		{
			return !object.Equals(left.Value, right);
		}

        /// <summary>
        /// Determines whether left is equals to the specified right.
        /// </summary>
        /// <param name="left">Left.</param>
        /// <param name="right">Right.</param>
        public static bool operator ==(T left, BindableProperty<T> right)
		{
			return object.Equals(right.Value, left);
		}

        /// <summary>
        /// Determines whether left is not equals to the specified right.
        /// </summary>
        /// <param name="left">Left.</param>
        /// <param name="right">Right.</param>
        public static bool operator !=(T left, BindableProperty<T> right)
		{
			return !object.Equals(right.Value, left);
		}

        /// <summary>
        /// Determines whether the specified <see cref="object"/> is equal to the current <see cref="BindableProperty{T}"/>.
        /// </summary>
        /// <param name="obj">Obj.</param>
        public override bool Equals(object obj)
		{
			// Equals and GetHashCode keep reference identity, unlike the == operators against T.
			return base.Equals(obj);
		}

        /// <summary>
        /// Serves as a hash function for a <see cref="BindableProperty{T}"/> object.
        /// </summary>
        public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		#endregion
	}
}
