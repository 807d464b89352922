/*
 * Wraps a TinyIoC container behind a process-wide default instance and registers the wrapper
 * itself so it can be resolved. Type registrations are singletons and can also map every interface
 * of the concrete type to a factory that resolves that concrete type, so the interface and the
 * class share one instance. AutoInject fills settable, null, reference-type properties whose type
 * the container can resolve.
 */
using System;
using System.Linq;
using System.Linq.Expressions;


using System.Reflection;
using TinyIoC;

namespace CYTERIA.NavigationSystem
{
	public class Container
	{
		static readonly Container s_default = new Container();


		TinyIoCContainer _ioc = new TinyIoCContainer();

		public Container () {
			_ioc.Register<Container> (this);
		}
		public static Container Default {
			get{ return s_default; }
		}



		public void Register<T>(T service) where T : class {
			_ioc.Register<T> (service);
		}

		public void RegisterInstance(object service, bool registerAllInterfaces = true) {
			// The instance is registered under its runtime type, and its interfaces then forward
			// to that registration.
			_ioc.Register (service.GetType (), service);

			if (registerAllInterfaces) {
				var type = service.GetType ();
				type.GetInterfaces ().ToList ()
					.ForEach (if_of_t => {
						_ioc.Register (if_of_t, (c, p) => c.Resolve (type));
					});
			}
		}
		public void Register<T>(bool registerAllInterfaces = true) where T : class {
			_ioc.Register<T> ().AsSingleton ();

			if (registerAllInterfaces) {
				var type = typeof(T);
				type.GetInterfaces ().ToList ()
					.ForEach (if_of_t => {
						_ioc.Register (if_of_t, (c, p) => c.Resolve (type));
					});
			}
		}

		public void Register(Type type, bool registerAllInterfaces = true) {
			_ioc.Register (type).AsSingleton ();

			if( registerAllInterfaces ) {
				var t = type;
				t.GetInterfaces ().ToList ()
					.ForEach (if_of_t => {
						_ioc.Register (if_of_t, (c, p) => c.Resolve (t));
					});
			}
		}
		public void Register<TInterface, TResolve> () where TInterface : class where TResolve : class, TInterface {
			_ioc.Register<TInterface, TResolve> ().AsSingleton ();
		}

		public void Register (Type typeInterface, Type typeImplementation)
		{
			_ioc.Register (typeInterface, typeImplementation).AsSingleton ();
		}

		public void Register<T>( Func<T> factory ) where T : class {
			// The factory is wrapped without AsSingleton, unlike the type registrations above.
			_ioc.Register<T> ((c, n) => factory.Invoke ());
		}

		public T Resolve<T>( ) where T : class {
			return _ioc.Resolve<T> ();
		}

		public object Resolve( Type t ) {
			return _ioc.Resolve (t);
		}

		public bool IsRegistered<T>( ) where T : class {
			// FailUnregisteredAndNameNotFound makes this return false for types that were never
			// registered, instead of counting types TinyIoC could construct implicitly.
			return _ioc.CanResolve<T> (ResolveOptions.FailUnregisteredAndNameNotFound);
		}
		public bool IsRegistered( Type t ) {
			return _ioc.CanResolve (t, ResolveOptions.FailUnregisteredAndNameNotFound);
		}


		public void AutoInject (object input)
		{
			var properties = input.GetType().GetProperties().Where(property =>
				property.GetGetMethod() != null && property.GetSetMethod() != null && !property.PropertyType.IsValueType && IsRegistered(property.PropertyType)
			);                                                                 

			foreach (var prop in properties) {

				// Only null properties are filled, so values set earlier are kept; resolve
				// failures are swallowed and leave the property null.
				if (prop.GetValue (input, null) == null) {
					try {
						prop.SetValue (input, Resolve (prop.PropertyType), null);
					} catch {
						//do nothtin'
					}

				}
			}

		}

	}
}
