// Replacement for the TinyIoC container (not served by a registry): the members that
// CYTERIA.NavigationSystem.Container calls, written from that caller.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TinyIoC
{
	/// <summary>
	/// TinyIoC declares ResolveOptions as a class with static presets. Here it is an enum holding
	/// only the two values its caller uses.
	/// </summary>
	public enum ResolveOptions { Default, FailUnregisteredAndNameNotFound }

	public sealed class NamedParameterOverloads : Dictionary<string, object> { }

	public class TinyIoCResolutionException : Exception
	{
		public TinyIoCResolutionException (Type type, Exception inner = null) : base ("Unable to resolve type: " + type.FullName, inner) { }
	}

	public class TinyIoCContainer
	{
		public sealed class RegisterOptions
		{
			readonly Registration _reg;
			internal RegisterOptions (Registration reg) { _reg = reg; }

			/// <summary>One instance, made on the first resolve and shared after.</summary>
			public RegisterOptions AsSingleton ()
			{
				_reg.Singleton = true;
				return this;
			}
		}

		internal sealed class Registration
		{
			public Type Implementation;
			public object Instance;
			public Func<TinyIoCContainer, NamedParameterOverloads, object> Factory;
			public bool Singleton;
			public readonly object Lock = new object ();
		}

		readonly Dictionary<Type, Registration> _registrations = new Dictionary<Type, Registration> ();

		RegisterOptions add (Type type, Registration reg)
		{
			lock (_registrations)
				_registrations [type] = reg;
			return new RegisterOptions (reg);
		}

		public RegisterOptions Register<T> (T instance) where T : class => Register (typeof(T), instance);
		public RegisterOptions Register (Type type, object instance) => add (type, new Registration { Instance = instance });
		public RegisterOptions Register<T> () where T : class => Register (typeof(T));
		public RegisterOptions Register (Type type) => Register (type, type);
		public RegisterOptions Register<TInterface, TImpl> () where TInterface : class where TImpl : class, TInterface => Register (typeof(TInterface), typeof(TImpl));
		public RegisterOptions Register (Type type, Type implementation) => add (type, new Registration { Implementation = implementation });
		public RegisterOptions Register (Type type, Func<TinyIoCContainer, NamedParameterOverloads, object> factory) => add (type, new Registration { Factory = factory });
		public RegisterOptions Register<T> (Func<TinyIoCContainer, NamedParameterOverloads, T> factory) where T : class => Register (typeof(T), (c, p) => factory (c, p));

		public T Resolve<T> () where T : class => (T)Resolve (typeof(T));

		public object Resolve (Type type)
		{
			Registration reg;
			lock (_registrations)
				_registrations.TryGetValue (type, out reg);
			if (reg == null) {
				// Unregistered concrete classes are built on request, as TinyIoC does.
				if (type.IsAbstract || type.IsInterface || type.IsValueType || type == typeof(string))
					throw new TinyIoCResolutionException (type);
				return construct (type);
			}
			if (reg.Instance != null)
				return reg.Instance;
			if (reg.Factory != null)
				return reg.Factory (this, new NamedParameterOverloads ());
			if (!reg.Singleton)
				return construct (reg.Implementation);
			lock (reg.Lock)
				return reg.Instance ?? (reg.Instance = construct (reg.Implementation));
		}

		public bool CanResolve<T> (ResolveOptions options) where T : class => CanResolve (typeof(T), options);

		public bool CanResolve (Type type, ResolveOptions options)
		{
			lock (_registrations)
				if (_registrations.ContainsKey (type))
					return true;
			// Unlike TinyIoC, which for an unregistered concrete type also looks for a constructor
			// whose parameters it can resolve, this stub answers true for any type that is not
			// abstract or an interface without checking constructors. A later Resolve can
			// therefore still throw.
			return options != ResolveOptions.FailUnregisteredAndNameNotFound && !type.IsAbstract && !type.IsInterface;
		}

		/// <summary>Constructor injection: the public constructor with the most parameters that all resolve.</summary>
		object construct (Type type)
		{
			var ctors = type.GetConstructors ().OrderByDescending (c => c.GetParameters ().Length);
			foreach (var ctor in ctors) {
				var pars = ctor.GetParameters ();
				if (!pars.All (p => CanResolve (p.ParameterType, ResolveOptions.Default) && !p.ParameterType.IsValueType && p.ParameterType != typeof(string)))
					continue;
				try {
					return ctor.Invoke (pars.Select (p => Resolve (p.ParameterType)).ToArray ());
				} catch (TargetInvocationException e) {
					throw new TinyIoCResolutionException (type, e.InnerException);
				}
			}
			throw new TinyIoCResolutionException (type);
		}
	}
}
