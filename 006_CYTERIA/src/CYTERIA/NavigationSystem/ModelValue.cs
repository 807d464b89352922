/*
 * Base view model whose Concretize runs an overridable hook, plus a generic subclass that holds a
 * single Value.
 */
namespace CYTERIA.NavigationSystem
{
	public class ViewModel : IViewModel {

		public ViewModel () {
		}

		public void Concretize() {
			concretization ();
		}
		protected virtual void concretization() {
		}
	}

	public class ModelValue<T> : ViewModel {

		public T Value { get; set; }

		public ModelValue () : base(){

		}
	}
}
