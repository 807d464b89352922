/*
 * Shows modal dialogs on Android and returns the user's choice as a task. Yes/no, ok/cancel and
 * single-button alerts build an AlertDialog on the current top activity and await its
 * DismissEvent. When called off the UI thread they move to it first. Multi-button questions start
 * the translucent AlertAdapter activity instead. An Intent cannot carry a delegate, so the
 * callback waits in a static dictionary under an integer ticket; the ticket travels as an extra
 * and is redeemed when the activity is dismissed.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using CYTERIA.NavigationSystem;
using CaldaVio;
using CYTERIA;
using Android.Content;
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace CaldaVio.AL
{
	[Plugin]
	public class AlertService : IAlertService
	{
		public AlertService ()
		{
			// PreserveEventHandler never runs this lambda; it only puts a reference to
			// AlertDialog.DismissEvent in compiled code, the event GetEventAsync later looks up by
			// name.
			System.SystemExtensions.PreserveEventHandler<Android.App.AlertDialog>((a, b) => {
				a.DismissEvent += b;
			});
		}

		public AlertService (ICurrentTopActivityService topAct)
		{
			currTopAct = topAct;
		}

		/// <summary>
		/// Every dialog method reads Activity from this, so it must be set before any of them runs.
		/// </summary>
		public ICurrentTopActivityService currTopAct { get; set; }

		public bool IsUIThread ()
		{
			return Looper.MyLooper () == Looper.MainLooper;
		}

		public async Task<bool> AskYesNo (string title, string message, string buttonYes = null, string buttonNo = null)
		{
			if (IsUIThread ()) {
				return await AskYesNoUIThread (title, message, buttonYes, buttonNo);
			}

			// Off the UI thread, the dialog is posted to the top activity's UI thread and this
			// source carries the answer back.
			var tcs = new TaskCompletionSource<bool> ();
			currTopAct.Activity.RunOnUiThread (async () => {
				tcs.TrySetResult (await AskYesNoUIThread (title, message, buttonYes, buttonNo));
			});
			return await tcs.Task;
		}

		public async Task<bool> AskYesNoUIThread (string title, string message, string buttonYes = null, string buttonNo = null)
		{
			buttonYes = buttonYes ?? Catalog.L ("Yes");
			buttonNo = buttonNo ?? Catalog.L ("No");

			// Starts at 0; only the negative button changes it, to -1, so pressing No returns
			// false and pressing Yes returns true.
			var result = 0;
			var alert = new AlertDialog.Builder (currTopAct.Activity);
			alert.SetTitle (title);
			alert.SetMessage (message);
			alert.SetCancelable (false);
			alert.SetPositiveButton (buttonYes, (b, c) => result = 0);
			alert.SetNegativeButton (buttonNo, (b, c) => result = -1);

			await alert.Show ().GetEventAsync ("DismissEvent");

			return result == 0;
		}

		public async Task<bool> AskOkCancel (string title, string message)
		{
			return await AskYesNo (title, message, Catalog.L ("Ok"), Catalog.L ("Cancel"));
		}

		public async Task Alert (string title, string message, string button)
		{
			var result = 0;
			var alert = new AlertDialog.Builder (currTopAct.Activity);
			alert.SetTitle (title);
			alert.SetMessage (message);
			alert.SetCancelable (false);
			alert.SetPositiveButton (button, (b, c) => result = 0);

			await alert.Show ().GetEventAsync ("DismissEvent");
		}

		static Handler s_handler = new Handler ();
		static int s_callbackTicket = 0;

		static Dictionary<int,Action<int>> s_callbackStore = new Dictionary<int, Action<int>> ();

		/// <summary>
		/// Removing the entry before invoking means each ticket fires at most once; a second
		/// dismissal or an unknown ticket does nothing.
		/// </summary>
		static void callbackWithTicketAndIndex (int ticket, int idx)
		{
			if (s_callbackStore.ContainsKey (ticket)) {
				var cb = s_callbackStore [ticket];
				s_callbackStore.Remove (ticket);
				cb (idx);
			}
		}

		[Activity (Theme="@android:style/Theme.Translucent.NoTitleBar")]
		public class AlertAdapter : Activity
		{

			string[] buttons;

			static public void Launch (Context ctx, string title, string message, string cancel, string[] buttons, Action<int> callback)
			{
				var intent = new Intent (ctx, typeof(AlertAdapter));
				intent.PutExtra ("title", title);
				intent.PutExtra ("buttons", buttons);
				intent.PutExtra ("message", message);
				intent.PutExtra ("cancel", cancel);
				// Tickets count up from 0: the first launch stores its callback under 0, the next
				// under 1.
				int ticket = s_callbackTicket++;
				s_callbackStore [ticket] = callback;
				intent.PutExtra ("ticket", ticket);
				ctx.StartActivity (intent);
			}

			protected override void OnCreate (Bundle savedInstanceState)
			{
				base.OnCreate (savedInstanceState);

				var root = new FrameLayout (this);
				var view = LayoutInflater.Inflate (Resource.Layout.AlertDialog, root);
				var title = view.FindViewById<TextView> (Resource.Id.alertTitle);
				title.SetTextColor (Android.Graphics.Color.White);
				title.Text = Intent.GetStringExtra ("title");
				title.Typeface = Measures.GetTFSemiBold (this);
				var message = view.FindViewById<TextView> (Resource.Id.alertMessage);
				message.Text = Intent.GetStringExtra ("message");
				message.Visibility = string.IsNullOrEmpty (message.Text) ? ViewStates.Gone : ViewStates.Visible;
				var buttoncontainer = view.FindViewById<LinearLayout> (Resource.Id.alertButtonContainer);
				int i = 0;
				buttons = Intent.GetStringArrayExtra ("buttons");
				foreach (var button in buttons) {
					var newbutton = new Button (this);
					newbutton.Text = button;
					newbutton.Typeface = Measures.GetTFSemiBold (this);
					// The tag holds the button's position in the array, so the second button
					// reports 1 and cancel reports -1.
					newbutton.Tag = i++;
					newbutton.Click += (sender, e) => {
						dismissWithButtonIndex ((int)(sender as Button).Tag);
					};
					buttoncontainer.AddView (newbutton);
				}
				var cancelbutton = view.FindViewById<Button> (Resource.Id.alertCancelButton);
				cancelbutton.Text = Intent.GetStringExtra ("cancel") ?? Catalog.L ("Annulla");
				cancelbutton.Click += (sender, e) => {
					dismissWithButtonIndex (-1);
				};
				SetContentView (root);
			}

			public override void OnBackPressed ()
			{
				// Back cancels, as the cancel button does.
				dismissWithButtonIndex (-1);
			}

			void dismissWithButtonIndex (int idx)
			{
				// The callback is posted with a 1 ms delay and Finish is called at once, so the
				// caller gets the result after the activity has been asked to close.
				s_handler.PostDelayed (() => {
					callbackWithTicketAndIndex (Intent.GetIntExtra ("ticket", 0), idx);
				}, 1);
				Finish ();
			}
		}

		/// <summary>
		/// Resolves to the zero-based index of the chosen button, or -1 on cancel or back.
		/// </summary>
		public async Task<int> Ask (string title, string message, string cancel, params string[] buttons)
		{
			var root = currTopAct.Activity;
			var resultTask = new TaskCompletionSource<int> ();
			AlertAdapter.Launch (root, title, message, cancel, buttons, (bt) => resultTask.SetResult (bt));
			return await resultTask.Task;
		}
	}
}
