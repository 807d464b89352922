/*
 * A screen at "/request/info" where the user asks for information about an offer. LoadView
 * inflates the layout, keeps references to its views and gives them localized hints and fonts.
 * Initialize wires the handlers, and it depends on the views that LoadView assigned. Name, email,
 * phone and requests fields open the keyboard, the two date fields share one inline date picker,
 * and the adults, children and board fields open a choice list through Asker. sendMail checks
 * consent and the required fields, then builds an email intent from the entries and the static
 * offer text and address.
 */
using System;
using CYTERIA;
using CYTERIA.NavigationSystem;
using CaldaVio.Screens;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Webkit;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Text;
using Android.Graphics;
using Android.Util;

namespace CaldaVio.Screens
{
	[Android.Runtime.PreserveAttribute(AllMembers = true)][NSRoute ("/request/info")]
	[Activity]
	public class RequestInfoScreenActivity : BaseScreenActivityWithNavBar 
	{
		/// <summary>
		/// Static, so they hold whatever was last assigned across instances; sendMail puts
		/// offertaDesc at the top of the body and in the analytics view name, and uses offertaMail
		/// as the second recipient.
		/// </summary>
		public static string offertaDesc { get; set; }
		public static string offertaMail { get; set; }
		
		/// <summary>
		/// Asker reads the Tag of the adults, children and board fields to choose its list.
		/// </summary>
		private EditText _txNome, _txMail, _txTel, _txPartenza, _txArrivo, _txAdulti, _txB1, _txB2, _txB3, _txTratt,_ric;
		private DatePicker _dp;
		/// <summary>
		/// The picker is shown and hidden by switching the visibility of this container, never of
		/// _dp itself.
		/// </summary>
		private LinearLayout _dpF;
		private Button _btDone;
		private TextView _lbSwitch;
		private ToggleButton _toggle;
		private Button _send;
		private Button _btBack;
		/// <summary>
		/// Option lists rebuilt in LoadView; the array positions are what Asker returns as indexes.
		/// </summary>
		public static string[] trattamenti;
		public static string[] nAdulti;
		public static string[] etaBambini;
		
		private LinearLayout _layout;
		private View _view;
		/// <summary>
		/// The date field that last opened the picker; the Done button writes the chosen date into
		/// it.
		/// </summary>
		private TextView _btSender;
		
		#region lifecycle
		public RequestInfoScreenActivity() : base()
		{
		}
		
		public override bool ShowBottomBar {
			get {
				return false;
			}
		}
		
		protected override void OnStart ()
		{
			base.OnStart ();
		}
		
		/// <summary>
		/// Hides the keyboard and the picker so neither is still showing when the screen comes
		/// back.
		/// </summary>
		protected override void OnStop ()
		{
			base.OnStop ();
			DismissKeyboard ();
			DismissPicker ();
		}
		
		protected override void OnDestroy ()
		{
			DismissKeyboard ();
			DismissPicker ();
		
			if (_txNome != null) {
				_txNome.Dispose ();
			}
			if (_txMail != null) {
				_txMail.Dispose ();
			}
			if (_txTel != null) {
				_txTel.Dispose ();
			}
			if (_txPartenza != null) {
				_txPartenza.Dispose ();
			}
			
			if (_txArrivo != null) {
				_txArrivo.Dispose ();
			}
			if (_txAdulti != null) {
				_txAdulti.Dispose ();
			}
			if (_txB1 != null) {
				_txB1.Dispose ();
			}
			if (_txB2 != null) {
				_txB2.Dispose ();
			}
			if (_txB3 != null) {
				_txB3.Dispose ();
			}
			if (_txTratt != null) {
				_txTratt.Dispose ();
			}
			if (_ric != null) {
				_ric.Dispose ();
			}
			if (_dp != null) {
				_dp.Dispose ();
			}
			if (_dpF != null) {
				_dpF.Dispose ();
			}
			if (_btDone != null) {
				_btDone.Dispose ();
			}
			if (_toggle != null) {
				_toggle.Dispose ();
			}
			if (_txNome != null) {
				_send.Dispose ();
			}
			if (_txNome != null) {
				_btBack.Dispose ();
			}
			
			
			if (_layout != null) {
				_layout.Dispose ();
			}
			if (_view != null) {
				_view.Dispose ();
			}
			if (_btSender != null) {
				_btSender.Dispose ();
			}
			if (_lbSwitch != null) {
				_lbSwitch.Dispose ();
			}
			
			// Cleared when the screen closes, so that the next request screen cannot pick up this
			// offer's text or address if its caller does not set them; a recreated screen keeps them.
			if (IsFinishing) {
				offertaDesc = null;
				offertaMail = null;
			}
			base.OnDestroy ();
		}
		
		/// <summary>
		/// The base setup runs first, since Initialize uses _sponsor from the base class.
		/// </summary>
		protected override void OnCreateAndInjected (Bundle bundle)
		{
			base.OnCreateAndInjected (bundle);
			Initialize ();
		}
		#endregion lifecycle
		#region initialization
		private void Initialize ()
		{
			_sponsor.Visibility = ViewStates.Gone;
			// Touching the empty background closes both the keyboard and the picker.
			_layout.Touch += delegate(object sender, View.TouchEventArgs e) {
				if (e.Event.Action == MotionEventActions.Down) {
					DismissKeyboard ();
					DismissPicker ();
				}
			};
			
			
			_btDone.Click += delegate(object sender, EventArgs e) {
				DismissPicker ();
				// The date is written day/month/year without zero padding, so day 5 of month 3
				// gives "5/3/" followed by the year.
				_btSender.Text = _dp.DateTime.Day.ToString () + "/" + _dp.DateTime.Month.ToString () + "/" + _dp.DateTime.Year.ToString ();
			};
			
			// These fields open the keyboard on finger lift, through editTextClick.
			_txNome.Touch += new EventHandler<Android.Views.View.TouchEventArgs>(editTextClick);
			_txMail.Touch += new EventHandler<Android.Views.View.TouchEventArgs>(editTextClick);
			_txTel.Touch += new EventHandler<View.TouchEventArgs>(editTextClick);
			
			// Both date fields share the one picker; the title label tells the user which date is
			// being set.
			_txPartenza.Touch += delegate(object sender, View.TouchEventArgs e) {
				if (e.Event.Action == MotionEventActions.Up) {
					ShowPicker (sender as EditText, Catalog.L ("DataPartenza"));
				}
			};
			
			_txArrivo.Touch += delegate(object sender, View.TouchEventArgs e) {
				if (e.Event.Action == MotionEventActions.Up) {
					ShowPicker (sender as EditText, Catalog.L ("DataArrivo"));
				}
			};
    
			// All five share Asker, which picks its title and list from each field's Tag.
			_txAdulti.Touch += new EventHandler<Android.Views.View.TouchEventArgs>(Asker);	
			_txB1.Touch += new EventHandler<Android.Views.View.TouchEventArgs>(Asker);	
			_txB2.Touch += new EventHandler<Android.Views.View.TouchEventArgs>(Asker);	
			_txB3.Touch += new EventHandler<Android.Views.View.TouchEventArgs>(Asker);	
			_txTratt.Touch += new EventHandler<Android.Views.View.TouchEventArgs>(Asker);	
			
			_ric.Touch += new EventHandler<Android.Views.View.TouchEventArgs>(editTextClick);
			
			_send.Click += new EventHandler(sendMail);
			
			_btBack.Click += delegate(object sender, EventArgs e) {
				this.Finish ();
			};
		}
		
		protected override View LoadView(Bundle bundle) {
			
			FrameLayout mainHContainer = new FrameLayout (this);
			mainHContainer.LayoutParameters = new FrameLayout.LayoutParams (ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			
			// Because a root is passed, the layout is attached to mainHContainer and Inflate
			// returns that root, so _view is the FrameLayout and lookups run through it.
			_view = this.LayoutInflater.Inflate (Resource.Layout.RequestInfoScreen, mainHContainer);
			
			_layout = _view.FindViewById<LinearLayout> (Resource.Id.LlRequestInfo);
			// The order matters, because Asker writes trattamenti[n] using the index the dialog
			// returns.
			trattamenti = new string[]{Catalog.L ("PensioneCompleta"), Catalog.L ("MezzaPensione"), Catalog.L ("Pernattomanto")};
			nAdulti = new string[]{"1","2","3","4","5","6","7","8","9","10"};
			// The leading empty entry lets the user clear a child's age; choosing it writes an
			// empty string, and sendMail then leaves that child out of the mail.
			etaBambini = new string[]{string.Empty,"1","2","3","4","5","6","7","8","9","10","11","12"};
			
			_dpF = _view.FindViewById<LinearLayout> (Resource.Id.Lldata);
			_dp = _view.FindViewById<DatePicker> (Resource.Id.Dpdate);
			_btDone = _view.FindViewById<Button> (Resource.Id.BtDatePicker);
			
			// editText
			_txNome = _view.FindViewById<EditText> (Resource.Id.txtNome);
			// The asterisk marks the seven required fields, the same ones sendMail checks before
			// sending.
			_txNome.Hint = "*" + Catalog.L ("NomeCognome");
			_txNome.SetTypeface (Measures.GetTFRegular (this.BaseContext), TypefaceStyle.Normal);
			_txNome.SetTextSize (ComplexUnitType.Px, this.Resources.GetDimension (Resource.Dimension.EtTextSize));
			
			
			_txMail = _view.FindViewById<EditText> (Resource.Id.txtMil);
			_txMail.Hint = "*" + Catalog.L ("Email");
			_txMail.SetTypeface (Measures.GetTFRegular (this.BaseContext), TypefaceStyle.Normal);
			_txMail.SetTextSize (ComplexUnitType.Px, this.Resources.GetDimension (Resource.Dimension.EtTextSize));
			
			_txTel = _view.FindViewById<EditText> (Resource.Id.txtTel);
			_txTel.Hint = "*" + Catalog.L ("Telefono");
			_txTel.ImeOptions = ImeAction.Done;
			_txTel.SetTypeface (Measures.GetTFRegular (this.BaseContext), TypefaceStyle.Normal);
			_txTel.SetTextSize (ComplexUnitType.Px, this.Resources.GetDimension (Resource.Dimension.EtTextSize));
			
			_txPartenza = _view.FindViewById<EditText> (Resource.Id.txtPartenza);
			_txPartenza.Hint = "*" + Catalog.L ("DataPartenza");
			_txPartenza.SetTypeface (Measures.GetTFRegular (this.BaseContext), TypefaceStyle.Normal);
			_txPartenza.SetTextSize (ComplexUnitType.Px, this.Resources.GetDimension (Resource.Dimension.EtTextSize));
			
			_txArrivo = _view.FindViewById<EditText> (Resource.Id.txtArrivo);
			_txArrivo.Hint = "*" + Catalog.L ("DataArrivo");
			_txArrivo.SetTypeface (Measures.GetTFRegular (this.BaseContext), TypefaceStyle.Normal);
			_txArrivo.SetTextSize (ComplexUnitType.Px, this.Resources.GetDimension (Resource.Dimension.EtTextSize));
			
			_txAdulti = _view.FindViewById<EditText> (Resource.Id.txtAdulti);
			_txAdulti.Hint = "*" + Catalog.L ("NumeroAdulti");
			_txAdulti.SetTypeface (Measures.GetTFRegular (this.BaseContext), TypefaceStyle.Normal);
			_txAdulti.SetTextSize (ComplexUnitType.Px, this.Resources.GetDimension (Resource.Dimension.EtTextSize));
			
			_txB1 = _view.FindViewById<EditText> (Resource.Id.txtB1);
			_txB1.Hint = Catalog.L ("bimbo1");
			_txB1.SetTypeface (Measures.GetTFRegular (this.BaseContext), TypefaceStyle.Normal);
			_txB1.SetTextSize (ComplexUnitType.Px, this.Resources.GetDimension (Resource.Dimension.EtTextSize));
			
			_txB2 = _view.FindViewById<EditText> (Resource.Id.txtB2);
			_txB2.Hint = Catalog.L ("bimbo2");
			_txB2.SetTypeface (Measures.GetTFRegular (this.BaseContext), TypefaceStyle.Normal);
			_txB2.SetTextSize (ComplexUnitType.Px, this.Resources.GetDimension (Resource.Dimension.EtTextSize));
			
			_txB3 = _view.FindViewById<EditText> (Resource.Id.txtB3);
			_txB3.Hint = Catalog.L ("bimbo3");
			_txB3.SetTypeface (Measures.GetTFRegular (this.BaseContext), TypefaceStyle.Normal);
			_txB3.SetTextSize (ComplexUnitType.Px, this.Resources.GetDimension (Resource.Dimension.EtTextSize));
			
			_txTratt = _view.FindViewById<EditText> (Resource.Id.txtTratt);
			_txTratt.Hint = "*" + Catalog.L ("Trattamento");
			_txTratt.SetTypeface (Measures.GetTFRegular (this.BaseContext), TypefaceStyle.Normal);
			_txTratt.SetTextSize (ComplexUnitType.Px, this.Resources.GetDimension (Resource.Dimension.EtTextSize));
			
			_ric = _view.FindViewById<EditText> (Resource.Id.txtR);
			_ric.Hint = Catalog.L ("RichiesteP");
			_ric.SetTypeface (Measures.GetTFRegular (this.BaseContext), TypefaceStyle.Normal);
			_ric.SetTextSize (ComplexUnitType.Px, this.Resources.GetDimension (Resource.Dimension.EtTextSize));
			
			
			// Toggle
			_toggle = _view.FindViewById<ToggleButton> (Resource.Id.tToggle);
			_toggle.TextOff = Catalog.L ("NO");
			_toggle.TextOn = Catalog.L ("SI");
			// Consent starts off; sendMail refuses to send until the user turns it on.
			_toggle.Checked = false;
			_toggle.SetTypeface (Measures.GetTFRegular (this.BaseContext), TypefaceStyle.Normal);
			_toggle.SetTextSize (ComplexUnitType.Px, this.Resources.GetDimension (Resource.Dimension.EtTextSize));
			
			_lbSwitch = _view.FindViewById<TextView> (Resource.Id.tvSwitch);
			_lbSwitch.Text = Catalog.L ("TrattamentoDati");
			_lbSwitch.SetTypeface (Measures.GetTFRegular (this.BaseContext), TypefaceStyle.Normal);
			_lbSwitch.SetTextSize (ComplexUnitType.Px, this.Resources.GetDimension (Resource.Dimension.EtTextSize));
			
			// button
			_send = _view.FindViewById<Button> (Resource.Id.bInvia);
			_send.Text = Catalog.L ("INVIA").ToUpper ();
			_send.SetTypeface (Measures.GetTFRegular (this.BaseContext), TypefaceStyle.Normal);
			_send.SetTextSize (ComplexUnitType.Px, this.Resources.GetDimension (Resource.Dimension.EtTextSize));
			
			_btBack = _view.FindViewById<Button> (Resource.Id.BtBack);
			_btBack.Text = Catalog.L ("INDIETRO").ToUpper ();
			_btBack.SetTypeface (Measures.GetTFSemiBold (this.BaseContext), TypefaceStyle.Normal);
			
			return _view;
		}
		#endregion initialization
		
		/// <summary>
		/// The local variable shadows the _txNome field and holds whichever field was touched.
		/// </summary>
		protected void editTextClick (object sender, View.TouchEventArgs e) {
			if (e.Event.Action == MotionEventActions.Up) {
				EditText _txNome = sender as EditText;
				_txNome.RequestFocus ();
				ShowKeyboard (_txNome);
			}
		}
		
		/// <summary>
		/// async void because it is an event handler. The keyboard and picker are dismissed on
		/// every touch event, but the dialog opens only on finger lift.
		/// </summary>
		protected async void Asker (object sender, View.TouchEventArgs e)
		{
			DismissKeyboard ();
			DismissPicker ();
			if (e.Event.Action == MotionEventActions.Up) {
				
				EditText _txNome = sender as EditText;
				_txNome.RequestFocus ();
				string title = string.Empty;
				string[] ar = null;
				// Tag 1 is adults, 2 to 4 are the three children, and 5 is board.
				switch (int.Parse (_txNome.Tag.ToString ())) {
				case 1:
					title = Catalog.L ("NumeroAdulti");
					ar = nAdulti;
					break;
				case 2:
					title = Catalog.L ("bimbo1");
					ar = etaBambini;
					break;
				case 3:
					title = Catalog.L ("bimbo2");
					ar = etaBambini;
					break;
				case 4:
					title = Catalog.L ("bimbo3");
					ar = etaBambini;
					break;
				case 5:
					title = Catalog.L ("Trattamento");
					ar = trattamenti;
					break;
				default:
					title = string.Empty;
					break;
				}
				// n is the chosen index, and a negative value means cancel, which leaves the text
				// unchanged; choosing "3" from nAdulti gives n = 2, and ar[2] is "3".
				int n = await Container.Default.Resolve<IAlertService> ().Ask (title, string.Empty, Catalog.L ("Cancel"), ar);
				if (n >= 0) {
					_txNome.Text = ar [n];
				} 
			}
		}
	
		private void DismissKeyboard ()
		{
			InputMethodManager imm = (InputMethodManager)this.GetSystemService (Context.InputMethodService);
			imm.HideSoftInputFromWindow (_txTel.WindowToken, HideSoftInputFlags.None);
			imm.HideSoftInputFromWindow (_txMail.WindowToken, HideSoftInputFlags.None);
		}	
		
		private void ShowKeyboard (EditText tx)
		{
			DismissPicker ();
			InputMethodManager imm = (InputMethodManager)this.GetSystemService (Context.InputMethodService);
			imm.ShowSoftInput (tx, ShowFlags.Forced);
		}	
		
		/// <summary>
		/// Null-checked because OnStop and OnDestroy call it too.
		/// </summary>
		private void DismissPicker ()
		{
			if (_dpF != null) {
				_dpF.Visibility = ViewStates.Gone;
			}
			
		}
		
		/// <summary>
		/// Each opening resets the picker to today. The field's text changes only when Done is
		/// pressed.
		/// </summary>
		private void ShowPicker (EditText sender, string title)
		{
			DismissKeyboard ();
			sender.RequestFocus ();
			_dpF.Visibility = ViewStates.Visible;
			_dp.DateTime = DateTime.Today;
			_view.FindViewById<TextView> (Resource.Id.LbDataPicker).Text = title;
			_btSender = sender;
		}
		
		protected void sendMail (object sender, EventArgs args)
		{
			// The view is tracked on every press, including presses that fail the checks below.
			Container.Default.Resolve<IAnalyticsService>().TrackView("RICHIESTA INFORMAZIONI :: " + offertaDesc);

			// One error dialog is built up front; each failure branch sets only its own message.
			AlertDialog.Builder builder = new AlertDialog.Builder (this);
			AlertDialog alertDialog = builder.Create ();
			alertDialog.SetTitle (Catalog.L ("Errore"));
			alertDialog.SetIcon (Android.Resource.Drawable.IcDialogAlert);
			alertDialog.SetButton (Catalog.L ("Ok"), (s, ev) => {
				alertDialog.Dismiss ();
			});

			// Consent is checked first, so a press with consent off shows ErroreCampi2 even if the
			// fields are empty.
			if (_toggle.Checked) 
			{
				// These are the seven starred fields. The children and requests fields are
				// optional.
				if (_txNome.Text != string.Empty && _txMail.Text != string.Empty && _txTel.Text != string.Empty && _txArrivo.Text != string.Empty 
				    && _txPartenza.Text != string.Empty && _txAdulti.Text != string.Empty && _txTratt.Text != string.Empty) {

					Intent email = new Intent (Android.Content.Intent.ActionSend);
					// Recipients are a fixed mailbox plus offertaMail.
					email.PutExtra (Intent.ExtraEmail, new string[]{"offers@travel-offers.example",offertaMail});
					email.PutExtra (Intent.ExtraSubject, Catalog.L ("OggettoMail"));
					string strbody = offertaDesc + "\r\n\r\n" +
							    Catalog.L ("NomeCognome") +" " + _txNome.Text + "\r\n" +
						    Catalog.L ("Email") + " " + _txMail.Text + "\r\n" +
						    Catalog.L ("Telefono") + " " + _txTel.Text + "\r\n" +
						    Catalog.L ("DataArrivo") + " " + _txArrivo.Text + "\r\n" +
						    Catalog.L ("DataPartenza") + " " + _txPartenza.Text + "\r\n" +
						    Catalog.L ("NumeroAdulti") + " " + _txAdulti.Text + "\r\n";
					// A child line is added only when an age was picked.
					if (_txB1.Text != string.Empty) {
						strbody += Catalog.L ("bimbo1") + " " + _txB1.Text + "\r\n";
					}
					if (_txB2.Text != string.Empty) {
						strbody += Catalog.L ("bimbo2") + " " + _txB2.Text + "\r\n";
					}
					if (_txB3.Text != string.Empty) {
						strbody += Catalog.L ("bimbo3") + " " + _txB3.Text + "\r\n";
					}
					strbody += Catalog.L ("Trattamento") + " " + _txTratt.Text + "\r\n";
					// The requests line is skipped when the field is empty or still holds its hint
					// text.
					if (_ric.Text != string.Empty && _ric.Text != Catalog.L ("RichiesteP")) {
						strbody += Catalog.L ("Richieste") + " " + _ric.Text + "\r\n";
					}
					email.PutExtra (Intent.ExtraText, strbody);
					// The message/rfc822 type makes Android offer only apps that handle email.
					email.SetType ("message/rfc822");
					// If no app can take the intent, the exception is swallowed and nothing is
					// shown to the user.
					try {
						this.StartActivity (email);
					} catch (ActivityNotFoundException) {
					}
				} else {
					alertDialog.SetMessage (Catalog.L ("ErroreCampi1"));
					alertDialog.Show ();
					return;
				}
			} else {
				alertDialog.SetMessage (Catalog.L ("ErroreCampi2"));
				alertDialog.Show ();
				return;
			}

		}
	}
}
