/*
 * These tests run the CYTERIA.NavigationSystem route matching on its own, without the booted app.
 * RouteObject declares its routes with NSRoute attributes: a named placeholder, a bool
 * placeholder, an alias, and two regex routes whose Value group is unescaped in one case and not
 * in the other. The tests call the navigator extension methods on this, since RouteTests
 * implements INavigator. They check the created object's model values, the ModelsLoaded call and
 * command dispatch.
 */
using System;
using System.Collections.Generic;
using CYTERIA.NavigationSystem;
using Xunit;

namespace CaldaVio.Tests
{
	public class RouteModel : ViewModel
	{
		public int OffertaID { get; set; }
		public bool UseGlobals { get; set; }
		public string Route { get; set; }
		public List<string> Calls { get; } = new List<string> ();
		public void Appear () => Calls.Add ("Appear");
	}

	[NSRoute ("/rt/scheda/{OffertaID}")]
	[NSRoute ("/rt/lista-{UseGlobals}")]
	[NSRoute ("/rt/lista", AliasOf = "/rt/lista-true")]
	[NSRoute ("/rt/tel/(?<Value>.*)$", true)]
	[NSRoute ("/rt/raw/(?<Value>.*)", false)]
	public class RouteObject : IModelLoadedListener
	{
		public RouteModel Model { get; set; }
		public ModelValue<string> Value { get; set; }
		public bool Loaded { get; private set; }
		public void ModelsLoaded () => Loaded = true;
	}

	public class RouteTests : INavigator
	{
		public RouteTests ()
		{
			// xUnit builds a new RouteTests for every test, so the view types are registered
			// before each one.
			typeof(RouteTests).Assembly.RegisterAssemblyViewTypes ();
		}

		[Fact]
		public void NamedValuesFillTypedModelProperties ()
		{
			// The text "42" from {OffertaID} must arrive as the int 42. The model must also get
			// the full route, and the object must be told its models loaded.
			var o = (RouteObject)this.CreateObjectForRoute ("/rt/scheda/42");
			Assert.Equal (42, o.Model.OffertaID);
			Assert.Equal ("/rt/scheda/42", o.Model.Route);
			Assert.True (o.Loaded);
			Assert.True (((RouteObject)this.CreateObjectForRoute ("/rt/lista-true")).Model.UseGlobals);
		}

		[Fact]
		public void AliasLeadsToItsRoute ()
		{
			// The alias resolves to /rt/lista-true, so UseGlobals is true. GetTypeForRoute follows
			// the alias too.
			var o = (RouteObject)this.CreateObjectForRoute ("/rt/lista");
			Assert.True (o.Model.UseGlobals);
			Assert.Equal (typeof(RouteObject), this.GetTypeForRoute ("/rt/lista"));
		}

		[Fact]
		public void RegexGroupsFillModelValuesUnescapedOnlyWhenAsked ()
		{
			// The true route turns "0541%20123" into "0541 123". The false route keeps "a%20b/c"
			// as is, and its .* also takes the slash.
			Assert.Equal ("0541 123", ((RouteObject)this.CreateObjectForRoute ("/rt/tel/0541%20123")).Value.Value);
			Assert.Equal ("a%20b/c", ((RouteObject)this.CreateObjectForRoute ("/rt/raw/a%20b/c")).Value.Value);
		}

		[Fact]
		public void UnknownRouteHasNoHandler ()
		{
			Assert.False (this.CanHandleRoute ("/rt/nothing"));
			// An empty id after /rt/scheda/ matches no route.
			Assert.Null (this.GetTypeForRoute ("/rt/scheda/"));
			Assert.Null (this.CreateObjectForRoute ("/rt/nothing"));
		}

		[Fact]
		public void CommandsReachTheModels ()
		{
			var o = (RouteObject)this.CreateObjectForRoute ("/rt/scheda/1");
			var view = new ScreenWithModel { Model = o.Model };
			// DispatchCommand reaches the Appear method on the view's Model. DispatchToModel
			// returns false for a method the model lacks.
			view.DispatchCommand ("Appear");
			Assert.Equal (new[] { "Appear" }, o.Model.Calls);
			Assert.False (view.DispatchToModel ("Missing", "x"));
		}

		class ScreenWithModel : IView
		{
			public RouteModel Model { get; set; }
		}
	}
}
