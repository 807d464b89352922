using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Subjects;
using System.Reactive.Linq;

namespace CYTERIA.Rx
{
    /// <summary>
    /// classe base per le BindableProperties
    /// </summary>
    public abstract class BindableProperty : IDisposable
    {
        #region Events

        /// <summary>
        /// scatta quando il valore viene applicato alla proprietà bindata
        /// </summary>
        public event EventHandler ValueChanged;

        #endregion

        #region Constructors & destrcutors

        /// <summary>
        /// Initializes a new instance of the <see cref="BindableProperty"/> class.
        /// </summary>
        protected BindableProperty()
        {
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="BindableProperty"/> class.
        /// </summary>
        ~BindableProperty()
        {
            // The disposing flag is not checked below, so the finalizer runs the same Unbind and
            // handler cleanup as an explicit Dispose.
            Dispose(false);
        }
        #endregion

        #region Dispose methods

        private bool disposed = false;

        /// <summary>
        /// rimuove eventuali eventi legati al valore di questa BindableProperty
        /// </summary>
        public virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // This is set before cleanup, so a second Dispose call, or the finalizer after an
                // explicit Dispose, does nothing.
                disposed = true;
                // la classe deriveata precedentemente aveva aggiunto eventi per la Bind 
                //(ad esempio utile per riconoscere view diverse, stiamo supportando win, ios e android)
                Unbind();

                //mi assicuro poi che anche qualsiasi cosa ValueChanged sia rimosso
                if (ValueChanged != null)
                {
                    // Each handler is removed from a snapshot of the invocation list, so removing
                    // one does not disturb the loop. ValueChanged ends up null.
                    ValueChanged.GetInvocationList().ToList().ForEach((e) =>
                    {
                        ValueChanged -= (EventHandler)e;
                    });
                }
            }
        }

        /// <summary>
        /// rimuove eventuali eventi legati al valore di questa BindableProperty
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose there is nothing left for the finalizer to do.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// rimuove il bind dall'oggetto dell'istanza
        /// </summary>
        public abstract void Unbind();

        #endregion

        #region Eventhandlers

        /// <summary>
        /// Raises the value changed event.
        /// </summary>
        protected void raiseValueChanged()
        {
            // ValueChanged is null when nobody subscribes. The check skips raising in that case.
            if (ValueChanged != null)
                ValueChanged(this, new EventArgs());
        }
        #endregion
    }
}
