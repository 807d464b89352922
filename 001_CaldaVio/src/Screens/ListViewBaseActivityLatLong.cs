/*
 * Extends a list screen with a filter bar for place ("dove"), date range ("quando") and ordering
 * by current location, all applied through the view model that getFilterableViewModel returns.
 * LoadView inflates the layout, wires the three bar buttons and adds a hidden no-results overlay.
 * The place and date panels are inflated on their first click and afterwards only shown or hidden.
 * Confirming or resetting a panel pushes the choice into the view model, hides the panel, recolors
 * the bar buttons and brings back the bottom bar, which opening a panel hides. LoadData fills a
 * list from a view model and shows the overlay when no items come back.
 */
namespace CaldaVio.Screens
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Android.App;
    using Android.Graphics;
    using Android.OS;
    using Android.Runtime;
    using Android.Views;
    using Android.Widget;
    using CYTERIA;
    using CYTERIA.Logging;
    using CYTERIA.NavigationSystem;
    using Resource = CaldaVio.Resource;
    using Color = Android.Graphics.Color;
    using CaldaVio.Screens;
    using CaldaVio.UI;
    using CaldaVio.ViewModels;
    using Android.Text;
    using Android.Views.InputMethods;

    /// <summary>
    /// Formato base di schermata (eccetto sistema logout para abandon). 
    /// 
    /// Formato del livello 2
    /// </summary>
    [Activity(Label = "ListViewBaseActivityLatLong")]
    public abstract class ListViewBaseActivityLatLong : ListViewBaseActivity
    {
        /// <summary>
        /// updateFilterBars paints each of these light blue while its filter is active in the view
        /// model.
        /// </summary>
        protected Button btDove, btQuando;
        protected ImageButton btAround;
        protected LinearLayout filterBar;
        /// <summary>
        /// Toggle for location ordering. It starts false and FilterGPS flips it on every press.
        /// </summary>
        bool btAroundClicked;
        
        //filtri
        protected FrameLayout filterQ, filterD;
        /// <summary>
        /// dpF is the frame holding the date picker and its OK button. daterTouch shows it and the
        /// OK handler hides it.
        /// </summary>
        protected LinearLayout dpF;
        /// <summary>
        /// These hold whichever buttons setReset and setVisualizza configured last, so once both
        /// panels have been opened they point at the buttons of the panel opened last.
        /// </summary>
        protected Button reset, visualizza;
        protected EditText dal, al;
        protected DatePicker dp;

        /// <summary>
        /// These stay null until a panel is first opened. The null checks in the click handlers
        /// rely on this so that each panel is inflated and its handlers are attached only once.
        /// </summary>
        protected View filterQView, filterDView;

        protected ListView locList;

        /// <summary>
        /// Entita del click prima di aprire il date picker
        /// </summary>
        EditText btSender;

        protected ListViewBaseActivityLatLong() : base()
        {
        }

        /// <summary>
        /// Returns null unless a subclass overrides it. The panel handlers, istanceLocator,
        /// setDefaultDate and cancelFilter call members on the result without checking for null;
        /// only updateFilterBars tolerates null.
        /// </summary>
        protected virtual IFilterableViewModel getFilterableViewModel()
        {
            return null;
        }

        protected override void OnStart()
        {
            base.OnStart();
        }

        /// <summary>
        /// Loads a view
        /// </summary>
        /// <param name="bundle">Persistent state</param>
        protected override View LoadView(Bundle bundle)
        {
            // The root frame receives the inflated layout first and the no-results overlay later,
            // so the overlay draws above the list.
            eg = new FrameLayout(this);
            LayoutInflater.Inflate(Resource.Layout.FilterableListView, eg);
            filterQ = eg.FindViewById<FrameLayout> (Resource.Id.filterQ);
            filterD = eg.FindViewById<FrameLayout> (Resource.Id.filterD);
            titolo = eg.FindViewById<TextView> (Resource.Id.labTitolo);
            titolo.SetBackgroundColor(Measures.GetColorGrigioBriciole(BaseContext));
            titolo.SetTypeface(Measures.GetTFRegular(BaseContext), TypefaceStyle.Normal);
            titolo.SetTextSize(Android.Util.ComplexUnitType.Px, Resources.GetDimension(Resource.Dimension.TextSizeNav));
            filterBar = eg.FindViewById<LinearLayout>(Resource.Id.filterbar);

            btDove = eg.FindViewById<Button>(Resource.Id.btDove);
            // Button labels come from Catalog and are upper-cased for the bar.
            btDove.Text = Catalog.L("DOVE").ToUpper();
            btDove.SetTypeface(Measures.GetTFSemiBold(BaseContext), TypefaceStyle.Normal);
            btDove.SetTextSize(Android.Util.ComplexUnitType.Px, Resources.GetDimension(Resource.Dimension.TextSizeFilterItem));
            btDove.Click += btDoveClick;

            btQuando = eg.FindViewById<Button>(Resource.Id.btQui);
            btQuando.Text = Catalog.L("QUANDO").ToUpper();
            btQuando.SetTypeface(Measures.GetTFSemiBold(BaseContext), TypefaceStyle.Normal);
            btQuando.SetTextSize(Android.Util.ComplexUnitType.Px, Resources.GetDimension(Resource.Dimension.TextSizeFilterItem));

            btQuando.Click += btQuandoClick;

            btAround = eg.FindViewById<ImageButton>(Resource.Id.btAround);
            btAround.Click += btAroundClick;

            // cellContainer is the list that receives the results.
            cellContainer = eg.FindViewById<ListView>(Resource.Id.cellListViewContainer);

            // This has to run after eg exists, because it adds its views to eg.
            InitNoResultsImage();

            return eg;
        }

        protected void btDoveClick(object sender, EventArgs args)
        {
            // Hides any no-results overlay so it cannot cover the panel being opened.
            NoResultsInvisible();

            if (filterDView == null)
            {
                filterDView = LayoutInflater.Inflate(Resource.Layout.FilterDove, filterD);
                istanceLocator();
            }
            filterD.Visibility = ViewStates.Visible;
            // The bottom bar stays hidden while a panel is open. showBottomBar restores it after
            // reset or show-results.
            FindViewById<LinearLayout>(Resource.Id.bottomBar).Visibility = ViewStates.Gone;
        }

        protected void btQuandoClick(object sender, EventArgs args)
        {
            NoResultsInvisible();

            if (filterQView == null)
            {
                filterQView = LayoutInflater.Inflate(Resource.Layout.FilterQuando, filterQ);
                istanceDater();
            }

            filterQ.Visibility = ViewStates.Visible;
            FindViewById<LinearLayout>(Resource.Id.bottomBar).Visibility = ViewStates.Gone;
        }

        protected async virtual void btAroundClick(object sender, EventArgs args)
        {
            await FilterGPS(sender);
        }

        /// <summary>
        /// The first press highlights the button and awaits ordering by location. The next press
        /// clears the highlight and stops the ordering. The result is always true. sender must be
        /// an ImageButton, because it is cast directly.
        /// </summary>
        protected async Task<bool> FilterGPS(object sender)
        {
            ImageButton btAround = (ImageButton)sender;
            btAroundClicked = !btAroundClicked;
            if (btAroundClicked)
            {
                btAround.SetBackgroundColor(Measures.GetColorAzzurro(BaseContext));
                await getFilterableViewModel().OrderByLocation();
            }
            else
            {
                btAround.SetBackgroundColor(Color.Transparent);
                getFilterableViewModel().StopOrderByLocation();
            }
            
            return true;
        }

        #region No results image
        protected void InitNoResultsImage()
        {
            _noResultImage = new ImageView(this);
            // The image fills the root frame, with 10 px side margins.
            FrameLayout.LayoutParams imgParams = new FrameLayout.LayoutParams(
                FrameLayout.LayoutParams.MatchParent,
                FrameLayout.LayoutParams.MatchParent)
            {
                LeftMargin = 10,
                RightMargin = 10
            };

            _noResultImage.SetImageResource(Resource.Drawable.nosearch);
            eg.AddView(_noResultImage, imgParams);

            FrameLayout.LayoutParams textParams = new FrameLayout.LayoutParams(
                FrameLayout.LayoutParams.MatchParent,
                FrameLayout.LayoutParams.MatchParent)
            {
                Gravity = GravityFlags.CenterHorizontal | GravityFlags.CenterVertical,
                TopMargin = -40,
                LeftMargin = 20,
                RightMargin = 20
            };

            _noResultText = new TextView(this);
            _noResultText.SetTypeface(Measures.GetTFBold(this), TypefaceStyle.Normal);
            _noResultText.SetTextSize(Android.Util.ComplexUnitType.Px, Resources.GetDimension(Resource.Dimension.TextSizeNoResult));
            _noResultText.SetTextColor(Color.White);

            _noResultText.Text = Catalog.L("NoResult").ToUpper();
            _noResultText.Gravity = GravityFlags.Center;
            eg.AddView(_noResultText, textParams);

            // Both views start invisible. LoadData and NoResultsVisible show them.
            _noResultImage.Visibility = ViewStates.Invisible;
            _noResultText.Visibility = ViewStates.Invisible;
        }

        /// <summary>
        /// Reload della UI dopo un intervento sui filtri
        /// </summary>
        void updateFilterBars()
        {
            // With a null model, the button colors are left as they are.
            IFilterableViewModel model = getFilterableViewModel();
            if (model != null)
            {
                if (model.FilterDoveActive)
                    btDove.SetBackgroundColor(Measures.GetColorAzzurro(BaseContext));
                else
                    btDove.SetBackgroundColor(Color.Transparent);

                if (model.FilterQuandoActive)
                    btQuando.SetBackgroundColor(Measures.GetColorAzzurro(BaseContext));
                else
                    btQuando.SetBackgroundColor(Color.Transparent);
            }
        }

        /// <summary>
        /// Imposta la cella per l'estrazione delle località
        /// </summary>
        void istanceLocator()
        {
            locList = FindViewById<ListView>(Resource.Id.locList);
            // OfType drops any entry that is not a CheckedItemModel, so only checkable items reach
            // the panel list.
            List<CheckedItemModel> ciTest = getFilterableViewModel().GetFilterDove().OfType<CheckedItemModel>().ToList();
            IEnumerable<ListItemModel> ci = ciTest.Cast<ListItemModel>();
            // A failure while filling the list is logged and swallowed, so the reset and
            // show-results buttons below are still wired.
            try
            {
                Container.Default.Resolve<ListItemsCellFactory>().FillWithSource(locList, ci);
            }
            catch (Exception e)
            {
                Log.Exception(this, e, e.Message.ToString());
            }

            setReset(Resource.Id.btResetQuiT);
            setVisualizza(Resource.Id.btVisualQuiT);
        }

        /// <summary>
        /// Imposta il pannello per il filtro su data
        /// </summary>
        void istanceDater()
        {
            dal = FindViewById<EditText>(Resource.Id.txtDal);
            dal.SetTypeface(Measures.GetTFBold(BaseContext), TypefaceStyle.Normal);
            dal.Touch += daterTouch;
            al = FindViewById<EditText>(Resource.Id.txtAl);
            al.SetTypeface(Measures.GetTFBold(BaseContext), TypefaceStyle.Normal);
            al.Touch += daterTouch;
            dp = FindViewById<DatePicker>(Resource.Id.datePicker);
            dpF = FindViewById<LinearLayout>(Resource.Id.dpFrame);
            Button btOkDate = FindViewById<Button>(Resource.Id.btOK);
            // The OK handler hides the picker frame and rewrites the field that opened it. The new
            // text is the localized label for that field's Tag, followed by the chosen date.
            btOkDate.Click += (object sender, EventArgs e) => {
                dpF.Visibility = ViewStates.Gone;
                if (btSender != null)
                {
                    btSender.Text = Catalog.L(btSender.Tag.ToString());
                    btSender.Text += convertDateToText(dp.DateTime);
                }
            };

            setReset(Resource.Id.btResetQ);
            setVisualizza(Resource.Id.btVisualizzaQ);
            // This must come last, because it writes into dal and al, which are assigned above.
            setDefaultDate();
        }

        void setReset(int id)
        {
            reset = FindViewById<Button>(id);
            reset.Text = Catalog.L("RESET").ToUpper();
            reset.SetTypeface(Measures.GetTFRegular(BaseContext), TypefaceStyle.Normal);
            reset.SetTextSize(Android.Util.ComplexUnitType.Px, Resources.GetDimension(Resource.Dimension.TextSizeNav));
            reset.Click += btResetClick;
        }

        void setVisualizza(int id)
        {
            visualizza = FindViewById<Button>(id);
            visualizza.Text = Catalog.L("VisualizzaRis").ToUpper();
            visualizza.SetTypeface(Measures.GetTFRegular(BaseContext), TypefaceStyle.Normal);
            visualizza.SetTextSize(Android.Util.ComplexUnitType.Px, Resources.GetDimension(Resource.Dimension.TextSizeNav));
            visualizza.Click += btVisualizzaClick;
        }

        /// <summary>
        /// Visualizzazione del date picker
        /// </summary>
        /// <param name="sender">
        /// Il sender del touch event
        /// </param>
        /// <param name="e"></param>
        void daterTouch(object sender, View.TouchEventArgs e)
        {
            // Acting only on the Up action opens the picker once per tap rather than on every
            // touch event of the gesture.
            if (e.Event.Action == MotionEventActions.Up)
            {
                EditText sende = (EditText)sender;
                dp.Visibility = ViewStates.Visible;
                // An empty field starts the picker on today. Otherwise the field text must be in
                // the form that parseDate reads.
                if (sende.Text == string.Empty)
                    dp.DateTime = DateTime.Today;
                else
                    dp.DateTime = parseDate(sende.Text);

                dpF.Visibility = ViewStates.Visible;
                // Remembered so that the OK button knows which field to write back to.
                btSender = sende;
            }
        }

        protected virtual void btVisualizzaClick(object sender, EventArgs e)
        {
            Button button = (Button)sender;
            // The pressed button's Tag selects the panel. An unmatched tag skips straight to
            // refreshing the bar and the bottom bar.
            switch (button.Tag.ToString())
            {
                #region case "visualQ"

                case "visualQ":
                    List<DateTime> dates = new List<DateTime>();

                    dates.Add(parseDate(dal.Text));
                    dates.Add(parseDate(al.Text));
                    
                    // NoDataList is set to false when the user applies a date range. cancelFilter
                    // sets it back to true.
                    Globals.NoDataList = false;
                    getFilterableViewModel().FiltraQuando(dates);
                    filterQ.Visibility = ViewStates.Gone;
                    break;
                #endregion

                #region case "visualD"
                case "visualD":
                    List<string> destinazioni = new List<string>();
                    // Each CheckedItemModel whose Checked is true adds its titolo. For example,
                    // with three places where the first and third are ticked, FiltraDove receives
                    // those two titles in list order.
                    for (int i = 0; i < getFilterableViewModel().GetFilterDove().Count(); i++)
                    {
                        if (((CheckedItemModel)getFilterableViewModel().GetFilterDove().ElementAt(i)).Checked)
                            destinazioni.Add(((CheckedItemModel)getFilterableViewModel().GetFilterDove().ElementAt(i)).titolo);
                    }
                    getFilterableViewModel().FiltraDove(destinazioni);
                    filterD.Visibility = ViewStates.Gone;
                    break;
                #endregion
            }
            updateFilterBars();
            showBottomBar();
        }

        protected virtual void btResetClick(object sender, EventArgs e)
        {
            Button button = (Button)sender;
            switch (button.Tag.ToString())
            {
                #region case "resetQ"

                case "resetQ":
                    // The date reset also hides the picker itself, not only the panel.
                    dp.Visibility = ViewStates.Invisible;
                    filterQ.Visibility = ViewStates.Gone;

                    cancelFilter(true);

                    break;

                #endregion


                #region case "resetD"

                case "resetD":
                    filterD.Visibility = ViewStates.Gone;
                    cancelFilter(false);

                    break;
                #endregion
            }

            updateFilterBars();
            showBottomBar();
        }

        /// <summary>
        /// The date reset replaces the range with today through the same day one year later, then
        /// refills the text fields from the model. The place reset passes null to FiltraDove.
        /// </summary>
        protected virtual void cancelFilter(bool isQuando)
        {
            if (isQuando)
            {
                List<DateTime> date = new List<DateTime>();
                date.Add(DateTime.Today);
                date.Add(DateTime.Today.AddYears(1));

                getFilterableViewModel().FiltraQuando(date);
                Globals.NoDataList = true;
                setDefaultDate();
            }
            else
            {
                getFilterableViewModel().FiltraDove(null);
            }
        }

        /// <summary>
        /// Imposta la data di default delle hover da e a
        /// </summary>
        void setDefaultDate()
        {
            // Reads the first two entries, so GetFilterQuando must return at least two dates: the
            // start first, then the end.
            DateTime l_da = getFilterableViewModel().GetFilterQuando().ElementAt(0);
            DateTime l_a = getFilterableViewModel().GetFilterQuando().ElementAt(1);
            dal.Text = Catalog.L("Dal") + convertDateToText(l_da);
            al.Text = Catalog.L("Al") + convertDateToText(l_a);
        }

        string convertDateToText(DateTime d)
        {
            // Day and month are not zero-padded, so day 5 of month 3 gives "5/3/" followed by the
            // year. The day, month, year order matches what parseDate reads.
            return d.Day.ToString() + "/" + d.Month.ToString() + "/" + d.Year.ToString();
        }

        protected DateTime parseDate(string data)
        {
            // Takes the text between the first and second colon and splits it on slashes into day,
            // month and year. A text with no colon, or with fewer than three slash parts, throws.
            // Reading a field back therefore depends on the label placed before the date
            // containing a colon.
            string[] giorno = data.Split(':')[1].Split('/');
            return new DateTime(Int32.Parse(giorno[2]), Int32.Parse(giorno[1]),
                        Int32.Parse(giorno[0]));
        }

        void showBottomBar ()
        {
            //perche` andava giu`
            FindViewById<LinearLayout>(Resource.Id.bottomBar).Visibility = ViewStates.Visible;
            // InitializeMenu is called each time the bottom bar is restored.
            InitializeMenu();
        }

        public void NoResultsVisible()
        {
            _noResultImage.Visibility = ViewStates.Visible;
            _noResultText.Visibility = ViewStates.Visible;
        }

        public void NoResultsInvisible()
        {
            _noResultImage.Visibility = ViewStates.Invisible;
            _noResultText.Visibility = ViewStates.Invisible;
        }
        #endregion
		#region Data loading
		public virtual async void LoadData(ListView target, BaseListViewModel Model)
		{
			// The method is async void, so callers cannot await its completion. The overlay and
			// the list update only after GetItems finishes.
			IEnumerable<ListItemModel> items = await Model.GetItems();
			// No items shows the overlay; any items hide it. The list is filled in both cases.
			if (items.ToList().Count == 0)
				NoResultsVisible();
			else
				NoResultsInvisible();

            // A failure while filling the list is logged and not rethrown, so updateFilterBars
            // still runs.
            try
            {
                Container.Default.Resolve<ListItemsCellFactory>().FillWithSource(target, items);
            }catch (Exception e)
            {
                Log.Exception(this, e, e.Message.ToString());
            }
            updateFilterBars();
        }
		#endregion
		/// <summary>
		/// Chiude il date picker e scrive la data scelta nel campo attivo
		/// </summary>
		void datePickerConfirmed(object sender, EventArgs e)
		{
			// Performs the same steps as the OK handler attached in istanceDater. It hides the
			// picker frame and writes the Tag label plus the picked date into the field that
			// opened the picker.
			dpF.Visibility = ViewStates.Gone;
			if (btSender != null)
			{
				btSender.Text = Catalog.L(btSender.Tag.ToString());
				btSender.Text += convertDateToText(dp.DateTime);
			}
		}
	}
}
