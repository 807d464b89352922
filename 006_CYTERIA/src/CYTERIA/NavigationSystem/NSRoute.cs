using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Android.App;

namespace CYTERIA.NavigationSystem
{
	/// <summary>
	/// Marks what can navigate: its extensions read the route table.
	/// </summary>
	public interface INavigator
	{
	}

	/// <summary>
	/// Marks a screen or route object whose models receive commands.
	/// </summary>
	public interface IView
	{
	}

	/// <summary>
	/// A route a view answers: "{Name}" or "(?&lt;Name&gt;...)" capture values for the model's
	/// properties of that name; with unescapeValues the captured values are URL-unescaped first.
	/// AliasOf sends the route on to another route.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class NSRouteAttribute : Attribute
	{
		public NSRouteAttribute(string pattern, bool unescapeValues = false)
		{
			Pattern = pattern;
			UnescapeValues = unescapeValues;
		}

		public string Pattern { get; private set; }
		public bool UnescapeValues { get; private set; }
		public string AliasOf { get; set; }

		internal Regex Regex
		{
			get { return _regex ?? (_regex = new Regex("^" + Regex.Replace(Pattern, @"\{(\w+)\}", "(?<$1>[^/]+)") + "$")); }
		}
		Regex _regex;
	}

	public static class NSRoutes
	{
		static readonly List<Tuple<NSRouteAttribute, Type>> s_routes = new List<Tuple<NSRouteAttribute, Type>>();

		/// <summary>
		/// Adds the routes of the assembly's view types to the route table.
		/// </summary>
		public static void RegisterAssemblyViewTypes(this Assembly assembly)
		{
			lock (s_routes)
				foreach (var type in assembly.GetTypes())
					foreach (NSRouteAttribute route in type.GetCustomAttributes(typeof(NSRouteAttribute), false))
						if (!s_routes.Any(r => r.Item1.Pattern == route.Pattern))
							s_routes.Add(Tuple.Create(route, type));
		}

		/// <summary>
		/// The view type and the values of a route, following aliases; null when no view answers it.
		/// </summary>
		static Tuple<Type, Dictionary<string, string>> match(string route)
		{
			for (int hops = 0; route != null && hops < 8; hops++) {
				Tuple<NSRouteAttribute, Type> found = null;
				Match m = null;
				lock (s_routes)
					foreach (var r in s_routes) {
						m = r.Item1.Regex.Match(route);
						if (m.Success) {
							found = r;
							break;
						}
					}
				if (found == null)
					return null;
				if (!string.IsNullOrEmpty(found.Item1.AliasOf)) {
					route = found.Item1.AliasOf;
					continue;
				}
				var values = found.Item1.Regex.GetGroupNames().Where(g => !char.IsDigit(g[0]))
					.ToDictionary(g => g, g => found.Item1.UnescapeValues ? Uri.UnescapeDataString(m.Groups[g].Value) : m.Groups[g].Value);
				return Tuple.Create(found.Item2, values);
			}
			return null;
		}

		public static Type GetTypeForRoute(this INavigator navigator, string route)
		{
			var m = match(route);
			return m == null ? null : m.Item1;
		}

		public static bool CanHandleRoute(this INavigator navigator, string route)
		{
			return match(route) != null;
		}

		/// <summary>
		/// Makes the object that answers a route which is no activity, and injects it as a screen.
		/// </summary>
		public static object CreateObjectForRoute(this INavigator navigator, string route)
		{
			var m = match(route);
			if (m == null)
				return null;
			var view = Container.Default.Resolve(m.Item1);
			Container.Default.AutoInject(view);
			inject(view, route, m.Item2);
			return view;
		}

		/// <summary>
		/// Creates the screen's models (its IViewModel properties, the hidden ones of its base classes
		/// too), injects their services, fills them with the route's values, sets the Route, concretizes
		/// them, then tells the screen.
		/// </summary>
		public static void InjectModel(this Activity view, string route)
		{
			var m = match(route);
			inject(view, route, m == null ? new Dictionary<string, string>() : m.Item2);
		}

		static void inject(object view, string route, Dictionary<string, string> values)
		{
			setRoute(view, route);
			var created = new Dictionary<string, object>();
			for (var t = view.GetType(); t != null && t != typeof(object); t = t.BaseType) {
				foreach (var prop in t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)) {
					if (!typeof(IViewModel).IsAssignableFrom(prop.PropertyType) || !prop.CanWrite || prop.GetIndexParameters().Length > 0)
						continue;
					object model;
					if (!created.TryGetValue(prop.Name, out model) || !prop.PropertyType.IsInstanceOfType(model)) {
						model = Container.Default.Resolve(prop.PropertyType);
						Container.Default.AutoInject(model);
						setValues(model, values);
						setRoute(model, route);
						created[prop.Name] = model;
						((IViewModel)model).Concretize();
					}
					prop.SetValue(view, model, null);
				}
			}
			var listener = view as IModelLoadedListener;
			if (listener != null)
				listener.ModelsLoaded();
		}

		static void setRoute(object target, string route)
		{
			var p = target.GetType().GetProperty("Route", typeof(string));
			if (p != null && p.CanWrite)
				p.SetValue(target, route, null);
		}

		static void setValues(object model, Dictionary<string, string> values)
		{
			foreach (var kv in values) {
				var p = model.GetType().GetProperty(kv.Key);
				if (p != null && p.CanWrite)
					p.SetValue(model, TypeDescriptor.GetConverter(p.PropertyType).ConvertFromInvariantString(kv.Value), null);
			}
		}

		static IEnumerable<object> models(IView view)
		{
			return view.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.Where(p => typeof(IViewModel).IsAssignableFrom(p.PropertyType) && p.CanRead && p.GetIndexParameters().Length == 0)
				.Select(p => p.GetValue(view, null)).Where(m => m != null).Distinct();
		}

		/// <summary>
		/// Calls the method of that name on each model of the view.
		/// </summary>
		public static void DispatchCommand(this IView view, string command)
		{
			foreach (var model in models(view).ToList())
				model.Dispatch(command);
		}

		/// <summary>
		/// Calls the method of that name taking a T on the view's models; false when none has it.
		/// </summary>
		public static bool DispatchToModel<T>(this IView view, string method, T argument)
		{
			var handled = false;
			foreach (var model in models(view).ToList())
				handled |= model.Dispatch(method, argument);
			return handled;
		}
	}
}
