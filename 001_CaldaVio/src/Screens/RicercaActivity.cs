/*
 * Shows the search entry screen for the "/ricerca" route: a styled label, a text field and a
 * search button. Pressing the button passes the field's current text to Model.Search, which
 * navigates to the results route. OnDestroy disposes the three controls and clears the model
 * before calling the base teardown.
 */
namespace CaldaVio.Screens
{
	using System;
	using Android.App;
	using Android.Content;
	using Android.Graphics;
	using Android.OS;
	using Android.Runtime;
	using Android.Util;
	using Android.Views;
	using Android.Views.InputMethods;
	using Android.Widget;
	using CYTERIA;
	using CaldaVio.ViewModels;
	using CYTERIA.NavigationSystem;
	using Resource = CaldaVio.Resource;


	[Preserve(AllMembers = true)]
	[NSRoute("/ricerca", false)]
	[Activity(Label = "RicercaActivity")]
	public class RicercaActivity : BaseScreenActivityWithNavBar
	{
		private EditText txRic;
		private TextView lbRic;
		private Button btRic;

		public RicercaViewModel Model { get; set; }

		#region nav

		protected override void OnStart()
		{
			base.OnStart();
		}

		// Create the layout
		protected override View LoadView(Bundle bundle)
		{
			// this is the main container
			var frame = new FrameLayout(this);
			// The frame fills its parent in both directions.
			frame.LayoutParameters = new FrameLayout.LayoutParams(
				ViewGroup.LayoutParams.MatchParent,
				ViewGroup.LayoutParams.MatchParent);

			// we inflate the collection layout in it
			var content = LayoutInflater.Inflate(
				Resource.Layout.RicercaFilter, frame);

			lbRic = content.FindViewById<TextView>(Resource.Id.lbRic);
			lbRic.Text = Catalog.L("RicercaOfferteEventi").ToUpper();
			lbRic.SetTypeface(Measures.GetTFBold(BaseContext),TypefaceStyle.Normal);
			lbRic.SetTextSize(ComplexUnitType.Px,Resources.GetDimension(Resource.Dimension.tt_8));

			txRic = content.FindViewById<EditText>(Resource.Id.txRic);
			txRic.SetTextColor(Android.Graphics.Color.Black);
			// The keyboard's action key shows Done instead of inserting a new line.
			txRic.ImeOptions = ImeAction.Done;

			btRic = content.FindViewById<Button>(Resource.Id.btRic);
			btRic.Text = Catalog.L("CERCA").ToUpper();
			btRic.SetTypeface(Measures.GetTFSemiBold(BaseContext),TypefaceStyle.Normal);
			btRic.SetTextSize(ComplexUnitType.Px,Resources.GetDimension(Resource.Dimension.tt_8));
			// The text is read at click time, so an empty field still searches. Typing "pizza"
			// leads to "/Ricerca/Values/pizza".
			btRic.Click += delegate {
				Model.Search(txRic.Text);	
			};

			// Inflate with a root returns that root, so content is the frame built above.
			return content;
		}


		/// <summary>
		/// Each control is disposed only if LoadView assigned it.
		/// </summary>
		protected override void OnDestroy()
		{
			// release all our controls
			if(txRic!=null)
				txRic.Dispose();
			if(lbRic!=null)
				lbRic.Dispose();
			if(btRic!=null)
				btRic.Dispose();

			// release VM
			Model = null;

			// call base(must be done AFTER)
			base.OnDestroy();
		}
	}
		#endregion
}
