/*
 * Shows search results for the route "/Ricerca/Values/(?<Search>.*)"; the capture group is named
 * like the view model's Search property. Two tabs, offers and events, write "offerte" or "eventi"
 * into Model.FavType, which is bound to FavouritesType. The setter updates the tab highlight and
 * reloads the list through LoadData, which delegates to the base list loading. The initial
 * highlight comes straight from the model's current type, which the view model picks when
 * concretized.
 */
namespace CaldaVio.Screens
{	
	using System.Linq.Expressions;
	using System;
	using Android.App;
	using Android.Content;
	using Android.OS;
	using Android.Runtime;
	using Android.Util;
	using Android.Views;
	using Android.Widget;
	using Android.Views.Animations;
	using Android.Graphics;
	using Android.Graphics.Drawables;
	using CaldaVio.ViewModels;
	using CYTERIA;
	using CYTERIA.NavigationSystem;
	using Resource = CaldaVio.Resource;
	using CYTERIA.Rx;


	[Preserve(AllMembers = true)]
	[NSRoute("/Ricerca/Values/(?<Search>.*)", false)]
	[Activity(Label = "RicercaValueActivity")]
	public class RicercaValueActivity : ListViewBaseActivity
	{
		private Button _btOfferte;
		private Button _btEventi;
		string favouritesType;

		public RicercaValuesViewModel Model { get; set; }


		// Create the layout
		protected override View LoadView(Bundle bundle)
		{
			eg = new FrameLayout(this);
			eg.LayoutParameters = new FrameLayout.LayoutParams(
				ViewGroup.LayoutParams.MatchParent,
				ViewGroup.LayoutParams.MatchParent);
			// Because a root is passed, content is the same view as the frame it was inflated
			// into.
			var content = LayoutInflater.Inflate(Resource.Layout.ListViewBase, eg);

			//--HEADER----
			cellContainer =  content.FindViewById<ListView>(Resource.Id.cell_container);

			titolo = content.FindViewById<TextView>(Resource.Id.lb_titolo);
			titolo.SetBackgroundColor(Measures.GetColorGrigioBriciole(BaseContext));
			titolo.SetTypeface (Measures.GetTFRegular (BaseContext), TypefaceStyle.Normal);
			titolo.Text = Catalog.L ("CERCA").ToUpper();
			//--HEADER----

			//--TABACTIF----

			_btOfferte = content.FindViewById<Button> (Resource.Id.btFavOfferte);
			_btOfferte.Text = Catalog.L("OFFERTE").ToUpper();
			_btOfferte.SetTypeface(Measures.GetTFSemiBold(BaseContext),TypefaceStyle.Normal);
			_btOfferte.SetTextSize(ComplexUnitType.Px,Resources.GetDimension(Resource.Dimension.tt_8));
			_btOfferte.Click += btClick;

			_btEventi = content.FindViewById<Button> (Resource.Id.btFavEventi);
			_btEventi.Text = Catalog.L("EVENTI").ToUpper();
			_btEventi.SetTypeface(Measures.GetTFSemiBold(BaseContext),TypefaceStyle.Normal);
			_btEventi.SetTextSize(ComplexUnitType.Px,Resources.GetDimension(Resource.Dimension.tt_8));
			_btEventi.Click += btClick;

			// The binding is set up only after both buttons exist, because the setter dereferences
			// them.
			Model.FavType.Bind (()=> FavouritesType);
			// No click is simulated on this screen, so the starting highlight is painted here from
			// the model's type.
			_btEventi.SetBackgroundColor(Model.FavType =="eventi"?Measures.GetColorAzzurro(BaseContext):CYTERIA.Color.Clear);
			_btOfferte.SetBackgroundColor(Model.FavType =="offerte"?Measures.GetColorAzzurro(BaseContext):CYTERIA.Color.Clear);

			//--TABACTIF----
			InitNoResultsImage ();

			return content;
		}

		public string FavouritesType {
			get {
				return favouritesType;
			}
			set {
				// An unchanged type does nothing, so re-tapping the active tab does not reload the
				// results.
				if (favouritesType != value) {
					favouritesType = value;
					_btEventi.SetBackgroundColor(favouritesType=="eventi"?Measures.GetColorAzzurro(BaseContext):CYTERIA.Color.Clear);
					_btOfferte.SetBackgroundColor(favouritesType=="offerte"?Measures.GetColorAzzurro(BaseContext):CYTERIA.Color.Clear);
					LoadData (cellContainer,Model);
				}
			}
		}

		/// <summary>
		/// One handler serves both tabs and tells them apart by sender reference.
		/// </summary>
		protected void btClick(object sender ,EventArgs args)
		{
			if(sender==_btOfferte) Model.FavType.Value = "offerte";
			if(sender==_btEventi) Model.FavType.Value = "eventi";
		}

		/// <summary>
		/// The cast throws InvalidCastException if any other BaseListViewModel is passed. The
		/// method contains no await, so the base call runs synchronously.
		/// </summary>
		public override async void LoadData(ListView target, BaseListViewModel Model)
		{
			var _Model = (RicercaValuesViewModel)Model;
			base.LoadData(target, _Model);

		}


		/// <summary>
		/// Each button is disposed only if LoadView assigned it.
		/// </summary>
		protected override void OnDestroy()
		{
			// release all our controls
			if(_btOfferte!=null) _btOfferte.Dispose();
			if(_btEventi!=null) _btEventi.Dispose();

			// release VM
			Model = null;

			// call base(must be done AFTER)
			base.OnDestroy();
		}
	}
}
