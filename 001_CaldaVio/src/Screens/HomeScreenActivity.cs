/*
 * Runs the home screen as a short questionnaire whose steps replace one another inside the frame's
 * content host. The start step asks yes or no. Yes leads to a destination list and then a choice
 * between offers and events; no leads to an interests list. Both paths filter the model and end in
 * TestModel.ElaboraRisposta. Each step inflates a fresh layout, and the field item holds the list
 * currently shown so the Avanti handlers can read its checked entries. While resumed, the activity
 * also passes accelerometer shakes to TestModel.Shake and turns push notifications into alerts or
 * navigation.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Android.App;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Content;
using Android.Graphics;
using Android.Util;
using CYTERIA;
using CYTERIA.NavigationSystem;
using Newtonsoft.Json;
using Android.Runtime;
using System.Threading.Tasks;

using GaldeTix;
using CaldaVio.ViewModels;
using CaldaVio.UI;

namespace CaldaVio.Screens
{
	[Activity]
	[NSRoute("/home", false)]
	[NSRoute("/test", false)]
	[Preserve(AllMembers=true)]
	public class HomeScreenActivity : BaseScreenActivityWithNavBar, Android.Hardware.ISensorEventListener
	{
		#region Listener

		/// <summary>
		/// False until the first accelerometer sample arrives; that sample only seeds the last
		/// reading and time.
		/// </summary>
		private bool hasUpdated;
		private DateTime lastUpdate;

		private float last_x;
		private float last_y;
		private float last_z;

		/// <summary>
		/// Minimum gap, in milliseconds, between two shake evaluations; samples arriving sooner are
		/// ignored entirely.
		/// </summary>
		private const int ShakeDetectionTimeLapse = 250;
		/// <summary>
		/// Compared against the scaled rate of change computed in OnSensorChanged, not against a
		/// raw acceleration.
		/// </summary>
		private const double ShakeThreshold = 800;

		/// <summary>
		/// Holds the first answer to the start question, 0 for yes and 1 for no. A new one is made
		/// only in LoadView.
		/// </summary>
		private TaskCompletionSource<int> _answer;

		/// <summary>
		/// Each step overwrites these with its own buttons, so they refer to the step currently
		/// shown.
		/// </summary>
		Button _btnIndietro;
		Button _btnAvanti;


		/// <summary>
		/// Gates shake handling; it is true only between OnResume and OnPause.
		/// </summary>
		bool isHome = false;

		LinearLayout lbase;

		/// <summary>
		/// The frame's content host, where each wizard step replaces the previous one.
		/// </summary>
		ViewGroup _parent { get { return eg; } }

		Android.Hardware.SensorManager _sensorManager;
		Android.Hardware.Sensor _sensor;

		/// <summary>
		/// Gets or sets the model.
		/// </summary>
		/// <value>The model.</value>
		public HomeViewModel Model { get; set; }

		public TestViewModel TestModel { get; set; }


		/// <summary>
		/// Loads the view the that will be displayed in the screen.
		/// </summary>
		/// <returns>The view.</returns>
		protected override View LoadView(Bundle bundle)
		{
			_answer = new TaskCompletionSource<int>();

			lbase = new LinearLayout(this);

			return lbase;
		}

		/// <summary>
		/// Called when the activity is created and dependency injected
		/// </summary>
		/// <param name="bundle">Bundle.</param>
		protected override void OnCreateAndInjected(Bundle bundle)
		{
			base.OnCreateAndInjected(bundle);


			LoadStart();

		}

		/// <summary>
		/// Required by the sensor listener interface; accuracy changes are ignored.
		/// </summary>
		public void OnAccuracyChanged(Android.Hardware.Sensor sensor, [GeneratedEnum] Android.Hardware.SensorStatus accuracy)
		{
		}

		IDisposable notifToken;

		protected override void OnPause()
		{
			isHome = false;
			// Unregistering here and registering again in OnResume keeps the sensor off while the
			// screen is not in front.
			_sensorManager.UnregisterListener(this, _sensor);
			if (notifToken != null)
			{
				notifToken.Dispose();
				notifToken = null;
			}
			Android.Util.Log.Info("PUSH", "MainActivity : OnPause");
			base.OnPause();
		}

		protected override void OnResume()
		{
			base.OnResume();

			isHome = true;
			_sensorManager = GetSystemService(Android.Content.Context.SensorService) as Android.Hardware.SensorManager;
			_sensor = _sensorManager.GetDefaultSensor(Android.Hardware.SensorType.Accelerometer);
			// SensorDelay.Game delivers frequent samples, which the 250 ms gap in OnSensorChanged
			// thins out.
			_sensorManager.RegisterListener(this, _sensor, Android.Hardware.SensorDelay.Game);

			// Any leftover subscription is dropped first, so only one notification handler is
			// active at a time.
			if (notifToken != null)
			{
				notifToken.Dispose();
				notifToken = null;
			}

			Android.Util.Log.Info("PUSH", "MainActivity : OnResume");
			notifToken = CYTERIANotificationCenter.Default.On(onNotification);
		}

		IEnumerable<ListItemModel> item;

		/// <summary>
		/// Chooses its action by the notification extras. A link notification asks before opening a
		/// /home/link route, navto navigates at once, and anything else shows a plain alert.
		/// </summary>
		async void onNotification(CYTERIANotificationCenter.AndroidNotification notif)
		{
			Android.Util.Log.Info("PUSH", "MainActivity : onNotification");
			string desc = notif.Description;
			string ok = Catalog.L("Ok");
			string cancel = Catalog.L("Cancel");
			string close = Catalog.L("Close");
			string vis = Catalog.L("Visualizza");

			if (notif.Extras.ContainsKey("link"))
			{
				// A link notification without text shows the localized Visualizza text as its
				// message.
				if(string.IsNullOrEmpty(desc))
				{
					desc = vis;
				}
				if (await Container.Default.Resolve<IAlertService>().AskYesNo(notif.Alert, desc, ok, cancel))
				{
					// The route is built from the url extra, not the link extra; the link key only
					// selects this branch.
					Container.Default.Resolve<INavigationService>().NavigateTo("/home/link/" + notif.Extras["url"]);
				}
			}
			else if (notif.Extras.ContainsKey("navto"))
			{
				Container.Default.Resolve<INavigationService>().NavigateTo(notif.Extras["navto"]);
			}
			else
			{
				await Container.Default.Resolve<IAlertService>().Alert(notif.Alert, desc, close);
			}
		}

		public void OnSensorChanged(Android.Hardware.SensorEvent e)
		{
			if (isHome)
			{
				if (e.Sensor.Type == Android.Hardware.SensorType.Accelerometer)
				{
					float x = e.Values[0];
					float y = e.Values[1];
					float z = e.Values[2];

					DateTime curTime = System.DateTime.Now;
					if (!hasUpdated)
					{
						hasUpdated = true;
						lastUpdate = curTime;
						last_x = x;
						last_y = y;
						last_z = z;
					}
					else
					{
						if ((curTime - lastUpdate).TotalMilliseconds > ShakeDetectionTimeLapse)
						{
							float diffTime = (float)(curTime - lastUpdate).TotalMilliseconds;
							lastUpdate = curTime;
							float total = x + y + z - last_x - last_y - last_z;
							// Example: if the axis sum rises by 25 over 300 ms, speed is 25 / 300
							// * 10000, about 833. That is above 800 and counts as a shake. Because
							// the three axes are summed, changes of opposite sign on different
							// axes cancel out.
							float speed = Math.Abs(total) / diffTime * 10000;
							if (speed > ShakeThreshold)
							{
								TestModel.Shake();
							}
							// The reference reading moves only when an evaluation ran, so each
							// comparison spans at least 250 ms.
							last_x = x;
							last_y = y;
							last_z = z;

						}
					}

				}
			}

		}
		#endregion



		private void LoadStart()
		{

			// The start layout is inflated afresh each time, including after Indietro, so click
			// handlers go onto new buttons and never stack.
			lbase.RemoveAllViews();

			this.LayoutInflater.Inflate(Resource.Layout.TestMainLayout, lbase);

			TextView txt = lbase.FindViewById<TextView>(Resource.Id.TestMainLayout_tvCerca);
			txt.Text = Catalog.L("EsisteDestinazione").ToUpper();
			txt.SetTypeface(Measures.GetTFRegular(BaseContext), TypefaceStyle.Normal);
			txt.SetTextSize(ComplexUnitType.Px, Resources.GetDimension(Resource.Dimension.font_big_24));


			Button btnsi = lbase.FindViewById<Button>(Resource.Id.TestMainLayout_btnSi);
			btnsi.Text = Catalog.L("SI").ToUpper();
            btnsi.SetTypeface(Measures.GetTFBold(BaseContext), TypefaceStyle.Normal);
			btnsi.SetTextSize(ComplexUnitType.Px, Resources.GetDimension(Resource.Dimension.font_big_24));

			btnsi.Click += (object sender, EventArgs e) =>
			{
				// TrySetResult keeps the first answer; taps after returning via Indietro leave it
				// unchanged and do not throw.
				_answer.TrySetResult(0);
				TestModel.HoGiaSceltoLaDestinazione = true;
				LoadDove();
			};

			Button btnNo = lbase.FindViewById<Button>(Resource.Id.TestMainLayout_btnNo);
			btnNo.Text = Catalog.L("NO").ToUpper();
            btnNo.SetTypeface(Measures.GetTFBold(BaseContext), TypefaceStyle.Normal);
			btnNo.SetTextSize(ComplexUnitType.Px, Resources.GetDimension(Resource.Dimension.font_big_24));


			btnNo.Click += (object sender, EventArgs e) =>
			{
				_answer.TrySetResult(1);
				TestModel.HoGiaSceltoLaDestinazione = false;
				LoadInteressi();
			};

			_parent.RemoveAllViews();
			_parent.AddView(lbase);
		}


		private void LoadDove()
		{
			LinearLayout hbase = new LinearLayout(this);
			this.LayoutInflater.Inflate(Resource.Layout.TestDoveLayout, hbase);


			ListView tvTable = hbase.FindViewById<ListView>(Resource.Id.TestDoveLayout_lvDove);

			TextView tvTitolo = hbase.FindViewById<TextView>(Resource.Id.TestDoveLayout_tvTitolo);
			tvTitolo.Text = Catalog.L("DoveVai").ToUpper();
			tvTitolo.SetTypeface(Measures.GetTFRegular(BaseContext), TypefaceStyle.Normal);
			tvTitolo.SetTextSize(ComplexUnitType.Px, Resources.GetDimension(Resource.Dimension.font_big_24));

			_btnIndietro = hbase.FindViewById<Button>(Resource.Id.TestDoveLayout_btnIndietro);

            _btnIndietro.SetTypeface(Measures.GetTFRegular(BaseContext), TypefaceStyle.Normal);
            _btnIndietro.SetTextSize(ComplexUnitType.Px, Resources.GetDimension(Resource.Dimension.font_verysmall_18));
            _btnIndietro.Text = Catalog.L("INDIETRO").ToUpper();

			_btnIndietro.Click += (object sender, EventArgs e) =>
			{
				LoadStart();
			};


			_btnAvanti = hbase.FindViewById<Button>(Resource.Id.TestDoveLayout_btnAvanti);
			_btnAvanti.Text = Catalog.L("AVANTI").ToUpper();
            _btnAvanti.SetTextSize(ComplexUnitType.Px, Resources.GetDimension(Resource.Dimension.font_verysmall_18));
			_btnAvanti.SetTypeface(Measures.GetTFRegular(BaseContext), TypefaceStyle.Normal);
			_btnAvanti.Click += (object sender, EventArgs e) =>
			{
				// Only CheckedItemModel entries are considered, and the titles of the checked ones
				// become the destination filter. An empty selection still passes an empty list.
				var items = item.OfType<CheckedItemModel>().ToList();
				string[] selectedData = items
				  .Where(it => it.Checked)
				  .Select(it => it.titolo)
				  .ToArray();

				TestModel.FiltraDove(selectedData.ToList());
				LoadCanali();
			};

			// Fills the list and sets item before the step is shown, so Avanti reads this step's
			// data.
			LoadDataDove(tvTable);

			_parent.RemoveAllViews();
			_parent.AddView(hbase);


		}


		private void LoadCanali()
		{
			LinearLayout hbase = new LinearLayout(this);
			this.LayoutInflater.Inflate(Resource.Layout.TestCanaliLayout, hbase);

			TextView tvTitolo = hbase.FindViewById<TextView>(Resource.Id.TestCanaliLayout_tvTitolo);
			tvTitolo.Text = Catalog.L("VedereEventiOfferte").ToUpper();
			tvTitolo.SetTypeface(Measures.GetTFRegular(BaseContext), TypefaceStyle.Normal);
			tvTitolo.SetTextSize(ComplexUnitType.Px, Resources.GetDimension(Resource.Dimension.font_big_24));

			_btnIndietro = hbase.FindViewById<Button>(Resource.Id.TestCanaliLayout_btnIndietro);
			_btnIndietro.Text = Catalog.L("INDIETRO").ToUpper();
			_btnIndietro.SetTextSize(ComplexUnitType.Px, Resources.GetDimension(Resource.Dimension.font_verysmall_18));
			_btnIndietro.SetTypeface(Measures.GetTFSemiBold(BaseContext), TypefaceStyle.Normal);
			_btnIndietro.Click += (object sender, EventArgs e) =>
			{
				// Going back rebuilds the destination step and reloads its list from
				// TestModel.GetFilterDove.
				LoadDove();
			};

			Button btnOfferte = hbase.FindViewById<Button>(Resource.Id.TestCanaliLayout_btnOfferte);
			btnOfferte.Text = Catalog.L("OFFERTE").ToUpper();
			btnOfferte.SetTextSize(ComplexUnitType.Px, Resources.GetDimension(Resource.Dimension.font_verysmall_18));
			btnOfferte.SetTypeface(Measures.GetTFSemiBold(BaseContext), TypefaceStyle.Normal);
			btnOfferte.Click += (object sender, EventArgs e) =>
			{
				// Offers and events differ only in this flag before the answer is processed.
				TestModel.VoglioVedereEventi = false;
				TestModel.ElaboraRisposta();
			};

			Button btnEventi = hbase.FindViewById<Button>(Resource.Id.TestCanaliLayout_btnEventi);
			btnEventi.Text = Catalog.L("EVENTI").ToUpper();
			btnEventi.SetTextSize(ComplexUnitType.Px, Resources.GetDimension(Resource.Dimension.font_verysmall_18));
			btnEventi.SetTypeface(Measures.GetTFSemiBold(BaseContext), TypefaceStyle.Normal);
			btnEventi.Click += (object sender, EventArgs e) =>
			{
				TestModel.VoglioVedereEventi = true;
				TestModel.ElaboraRisposta();
			};

			_parent.RemoveAllViews();
			_parent.AddView(hbase);
		}


		public void LoadDataDove(ListView target)
		{
			// item is assigned before the fill, so it holds the new source even when filling
			// throws. The error is logged and the step is still shown.
			item = TestModel.GetFilterDove();
			try
			{
				Container.Default.Resolve<ListItemsCellFactory>().FillWithSource(target, item);
			}
			catch (Exception ex)
			{
				CYTERIA.Logging.Log.Exception(this, ex, ex.Message.ToString());
			}
		}


		public void LoadDataCosa(ListView target)
		{
			item = TestModel.GetFilterCanali();
			try
			{
				Container.Default.Resolve<ListItemsCellFactory>().FillWithSource(target, item);
			}
			catch (Exception ex)
			{
				CYTERIA.Logging.Log.Exception(this, ex, ex.Message.ToString());
			}
		}


		private void LoadInteressi()
		{

			LinearLayout hbase = new LinearLayout(this);
			// Reuses the destination layout and its ids, with a different title and the channel
			// list as data.
			this.LayoutInflater.Inflate(Resource.Layout.TestDoveLayout, hbase);


			ListView tvTable = hbase.FindViewById<ListView>(Resource.Id.TestDoveLayout_lvDove);
			TextView tvTitolo = hbase.FindViewById<TextView>(Resource.Id.TestDoveLayout_tvTitolo);

			tvTitolo.Text = Catalog.L("CosaFaresti").ToUpper();

			tvTitolo.SetTextSize(ComplexUnitType.Px, Resources.GetDimension(Resource.Dimension.font_verysmall_18));
			tvTitolo.SetTypeface (Measures.GetTFSemiBold (BaseContext), TypefaceStyle.Normal);

			_btnIndietro = hbase.FindViewById<Button>(Resource.Id.TestDoveLayout_btnIndietro);
			_btnIndietro.Text = Catalog.L("INDIETRO").ToUpper();
            _btnIndietro.SetTypeface(Measures.GetTFSemiBold(BaseContext), TypefaceStyle.Normal);
			_btnIndietro.SetTextSize(ComplexUnitType.Px, Resources.GetDimension(Resource.Dimension.font_verysmall_18));
            _btnIndietro.Click += (object sender, EventArgs e) =>
            {
                LoadStart();
            };

			_btnAvanti = hbase.FindViewById<Button>(Resource.Id.TestDoveLayout_btnAvanti);
            _btnAvanti.Text = Catalog.L("AVANTI").ToUpper();
			_btnAvanti.SetTypeface(Measures.GetTFSemiBold(BaseContext), TypefaceStyle.Normal);
			_btnAvanti.SetTextSize(ComplexUnitType.Px, Resources.GetDimension(Resource.Dimension.font_verysmall_18));
			_btnAvanti.Click += (object sender, EventArgs e) =>
				{
					var items = item.OfType<CheckedItemModel>().ToList();
					string[] selectedData = items
					  .Where(it => it.Checked)
					  .Select(it => it.titolo)
					  .ToArray();

                    // Unlike the yes path, this goes straight from the filter to ElaboraRisposta,
                    // without the offers-or-events step.
                    TestModel.FiltraCanali(selectedData.ToList());

                    TestModel.ElaboraRisposta();
				};

			LoadDataCosa(tvTable);

			_parent.RemoveAllViews();
			_parent.AddView(hbase);

			_parent.Invalidate();

		}


		protected override ViewStates homeVisibility
		{
			get
			{
				// Always returns Invisible as the home visibility used by the base screen.
				return ViewStates.Invisible;
			}
		}



		protected override void OnDestroy()
		{
			// Releases the models and the buttons of the last step shown; buttons of earlier steps
			// are not held in fields.
			Model = null;
			TestModel = null;

			_btnIndietro?.Dispose();
			_btnAvanti?.Dispose();

			base.OnDestroy();
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
	}
}
