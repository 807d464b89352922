/*
 * Makes a view model that is also a bindable property context; Concretize runs the overridable
 * concretization hook, which by default does nothing.
 */
using Android.App;
using CYTERIA.Rx;
using System.Linq.Expressions;

namespace CYTERIA.NavigationSystem
{
    public class BindableViewModel : BindablePropertyContext,IViewModel
    {
        public BindableViewModel() : base()
        {
        }



        public void Concretize()
        {
            concretization();
        }

        protected virtual void concretization() { }


    }
}
