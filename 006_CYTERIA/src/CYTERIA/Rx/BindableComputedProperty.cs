using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace CYTERIA.Rx
{
    /// <summary>
    /// Classe che permette di incapsulare delle espressioni composte da valori bindable.
    /// verrà segnalato il cambiamento della proprietà ogniqualvolta una delle proprietà interne cambia valore
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class BindableComputedProperty<T> : BindableProperty
    {
        #region Members

        private T _backStore = default(T);
        private Func<T> _predicate = null;
        private TaskScheduler _synchContext;
        protected object _bindedObject;
        protected PropertyInfo _bindedProperty;
        private ObserverCollector<T> _collector;

        #endregion Members

        #region Constructor

        /// <summary>
        /// costruttore della proprietà. passare l'espressione da monitorare, composta da proprietà bindable
        /// </summary>
        public BindableComputedProperty(Expression<Func<T>> expressionToBind,TaskScheduler synchronizationContext = null)
        {

            _predicate = expressionToBind.Compile();
            // With no scheduler passed, the scheduler of the current synchronization context is
            // captured, so the constructor must run on a thread that has one; otherwise this
            // throws.
            _synchContext = synchronizationContext ?? TaskScheduler.FromCurrentSynchronizationContext();
            // Subscribes to every bindable property reachable in the expression tree; the
            // instances are read once here, so a property later replaced by another instance is
            // not followed.
            checkExpression(expressionToBind);
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// restituisce il valore della proprietà
        /// </summary>
        public T Value
        {
            get
            {
                // Evaluation runs on the captured scheduler and blocks until it finishes, so
                // reading Value from another thread waits for the UI thread; reading it from a
                // task that the UI thread is waiting on would deadlock.
                executeInContext(() =>
                {
                    _backStore = _predicate();
                },true);
                return _backStore;
            }
        }

        #endregion Properties

        #region Methods


        /// <summary>
        /// esegue un'azione nello stesso taskScheduler passato al
        /// costruttore della BindableProperty
        /// </summary>
        /// <param name="exec">azione da eseguire</param>
        /// <param name="wait">se true la thread attende l'esecuzione dell'azione</param>
        private void executeInContext(Action exec,bool wait=false)
        {
            // Runs inline when already on the target scheduler, which avoids queuing a task that
            // would wait on itself.
            if (TaskScheduler.Current == _synchContext)
                exec();
            else
            {
                var task = Task.Factory.StartNew(exec, System.Threading.CancellationToken.None, TaskCreationOptions.None, _synchContext);
                if (wait) task.Wait();
            }
        }

        /// <summary>
        /// restituisce il valore della proprietà rappresentata dall'espressione
        /// </summary>
        private object getValue(MemberExpression member)
        {
            // The member is boxed to object so that one Func<object> lambda can read a property of
            // any type.
            var objectMember = Expression.Convert(member, typeof(object));
            var getterLambda = Expression.Lambda<Func<object>>(objectMember);
            // A fresh delegate is compiled on every call; this is only hit while the expression is
            // being walked in the constructor.
            var getter = getterLambda.Compile();
            return getter();
        }


        /// <summary>
        /// scatenata quando il valore della bindableProperty bindata viene modificato
        /// </summary>
        protected void triggerValueModificationFromBindable(object sender, EventArgs ea)
        {
            // The change is announced, and a bound framework property gets the new value.
            raiseValueChanged();
            if (_bindedObject != null)
            {
                executeInContext(() =>
                {
                    _backStore = _predicate();
                    updateBindingObject();
                });
            }
        }

        /// <summary>
        /// check dell'espressione binding, metodo ricorsivo cerca tutte le bindable properties presenti 
        /// all'interon dell'espressione
        /// </summary>
        protected void checkExpression(Expression expr)
        {
            // A null node is allowed because BinaryExpression.Conversion and
            // MethodCallExpression.Object are null in the common cases (a static call, no
            // conversion).
            if (expr != null)
            {
                //se l'espressione è una member expression
                if (expr is MemberExpression)
                {
                    MemberExpression me = (expr as MemberExpression);
                    var propInfo = me.Member as PropertyInfo;
                    var fieldInfo = me.Member as FieldInfo;
                    //se la proprietà (o il campo, come una variabile catturata) è una bindableProperty
                    if ((propInfo != null && propInfo.PropertyType.IsSubclassOf(typeof(BindableProperty))) ||
                        (fieldInfo != null && fieldInfo.FieldType.IsSubclassOf(typeof(BindableProperty))))
                    {
                        var prop = getValue(me) as BindableProperty;
                        //si risottoscrive all'evento di modifica del valore
                        if (prop != null)
                        {
                            prop.ValueChanged += triggerValueModificationFromBindable;
                        }
                    }
                    // The instance part, such as model.Prop in model.Prop.Value, is visited too.
                    checkExpression(me.Expression);
                }

                if (expr is LambdaExpression)
                {
                    LambdaExpression lmb = (expr as LambdaExpression);
                    lmb.Parameters.ToList().ForEach(p => checkExpression(p));
                    checkExpression(lmb.Body);
                }

                if (expr is BinaryExpression)
                {
                    checkExpression((expr as BinaryExpression).Right);
                    checkExpression((expr as BinaryExpression).Left);
                    checkExpression((expr as BinaryExpression).Conversion);
                }

                if (expr is UnaryExpression)
                {
                    checkExpression((expr as UnaryExpression).Operand);
                }

                if (expr is MethodCallExpression)
                {
                    // Child nodes of kinds not listed here (conditional, new, member-init) are not
                    // visited, so bindables inside them raise no change.
                    checkExpression((expr as MethodCallExpression).Object);
                    (expr as MethodCallExpression).Arguments.ToList().ForEach(p => checkExpression(p));
                }
            }
        }

        /// <summary>
        /// effettua il binding con una proprietà del framework
        /// </summary>
        public void Bind(Expression<Func<T>> predicate)
        {
            //prendo la catena di oggetti
            var member = (predicate.Body as MemberExpression);
            // Only a plain member access is accepted, e.g. () => view.Text; a method call or a
            // conversion is rejected.
            if (predicate.NodeType != ExpressionType.Lambda || member == null)
                throw new Exception(@"solo operatore { () => oggetto.property }");

            // For () => this.view.Text the parent is the field node 'view' over a captured closure
            // constant; for () => obj.Text the member sits directly on the constant.
            var parentMember = member.Expression as MemberExpression;
            if (parentMember == null)
            {
                if (member.Expression is ConstantExpression)
                {
                    parentMember = member;
                }
            }

            // Assumes the parent node sits on a constant; a deeper chain such as a.b.c.Text makes
            // constExpr null here.
            var constExpr = parentMember.Expression as ConstantExpression;
            object parentObject = constExpr.Value;


            //istanzio il parent
            object parent;
            var field = parentMember.Member as FieldInfo;
            if (field != null)
            {
                // The closure field holds the real target object; otherwise the constant itself is
                // the target.
                parent = field.GetValue(parentObject);
            }
            else
                parent = parentObject;

            var tempProp = member.Member as PropertyInfo;
            // Types must match exactly; a derived or nullable type is rejected.
            if (tempProp.PropertyType != typeof(T))
                throw new Exception($@"Devi bindare su una proprietà di tipo {typeof(T).Name}");


            _bindedObject = parent;
            _bindedProperty = tempProp;


            // Pushes the computed value at once.
            _backStore = Value;
            updateBindingObject();
        }

        /// <summary>
        /// aggiorna il valore sull'oggetto associato
        /// </summary>
        protected void updateBindingObject()
        {
            if (_bindedObject != null)
            {
                var objectValue = (T)_bindedProperty.GetValue(_bindedObject);
                // Writes only when the value differs, so no change notification goes back into the
                // UI object for an unchanged value.
                if (!backStoreEqualsValue(objectValue))
                {
                    _bindedProperty.SetValue(_bindedObject, _backStore);
                }
            }
        }

        /// <summary>
        /// restituisce la proprietà come observable
        /// </summary>
        /// <returns></returns>
        public IObservable<T> AsObservable()
        {
            if (_collector == null)
            {
                _collector = new ObserverCollector<T>();
                // Subscribes only once, however many times AsObservable is called; Unbind removes
                // the subscription.
                this.ValueChanged += handleValueChangedToObserver;
            }
            return _collector;
        }


        /// <summary>
        /// chiamata quando il valore della proprietà cambia
        /// </summary>
        private void handleValueChangedToObserver(object sender, EventArgs e)
        {
            // Each change sends a value; the sequence stays open for later changes.
            _collector.OnNext(this.Value);
        }

        /// <summary>
        /// sgancia il binding dall'oggetto passato
        /// </summary>
        public override void Unbind()
        {
            if (_collector != null)
            {
                // Subscriptions made by checkExpression to the inner bindables are kept; only the
                // observable link and the target are dropped.
                this.ValueChanged -= handleValueChangedToObserver;
                _collector = null;
            }

            _bindedObject = null;
            _bindedProperty = null;
        }

        /// <summary>
        /// Check of the property has been changed or not
        /// </summary>
        /// <returns></returns>
        protected bool backStoreEqualsValue(T value)
        {
            // object.Equals handles null on both sides and boxes value types.
            return object.Equals(_backStore, value);
        }



        #endregion Methods

        #region Operators

        /// <summary>
        /// trasformazione implicita da bindableProperty a tipo embeddato (nascondo la proeprtà 
        /// Value in ogni look-up)
        /// </summary>
        public static implicit operator T(BindableComputedProperty<T> value)
        {
            // Throws NullReferenceException when the property is null.
            return value.Value;
        }

        #endregion Operators

    }
}
