/*
 * Shows modal prompts on Android and exposes each one as an awaitable task. The yes/no, ok/cancel
 * and single-button prompts build an AlertDialog on the activity from currTopAct, record the
 * tapped button in a local, and read it once the task awaited for the dialog's DismissEvent
 * completes. Ask instead starts the nested translucent AlertAdapter activity. It passes that
 * activity a callback through a static ticket table and completes a TaskCompletionSource when the
 * activity reports the chosen index. Every prompt needs currTopAct, and Ask also needs the static
 * resource IDs assigned beforehand.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CYTERIA.NavigationSystem;
using Android.App;
using Android.Runtime;
using System.Collections.Generic;
using Android.Content;
using Android.Widget;
using Android.Graphics;

namespace CYTERIA.AL
{
    public class AlertService : IAlertService
    {
        /// <summary>
        /// These IDs are read only in AlertAdapter.OnCreate to inflate the layout and find the
        /// title, button row and cancel button, so they have to hold the app's real resource IDs
        /// before Ask is called.
        /// </summary>
        public static int ResourceLayoutAlertLayout { get; set; } = 0;
        public static int ResourceIdTitoloAlert { get; set; } = 0;
        public static int ResourceIdBtnLayout { get; set; } = 0;
        public static int ResourceIdAnnullaBtn { get; set; } = 0;

        /// <summary>
        /// Every prompt method dereferences currTopAct.Activity, so this must be set, either
        /// through the second constructor or afterwards through this property.
        /// </summary>
        public ICurrentTopActivityService currTopAct { get; set; }

        /// <summary>
        /// This constructor leaves currTopAct unset.
        /// </summary>
        public AlertService()
        {
            SystemExtensions.PreserveEventHandler<AlertDialog>((s, e) => s.DismissEvent += e);
        }

        public AlertService(ICurrentTopActivityService topAct)
        {
            this.currTopAct = topAct;
        }

        /// <summary>
        /// Show Alert with Yes and No buttons.
        /// </summary>
        public async Task<bool> AskYesNo(string title, string message, string buttonYes = null, string buttonNo = null)
        {
            bool retVal;
            AlertDialog.Builder alert;
            // The default 0 means "yes", so the method answers true unless the negative handler
            // ran.
            int result = 0;

            if (buttonYes == null)
            {
                buttonYes = Catalog.L("Yes");
            }

            if (buttonNo == null)
            {
                buttonNo = Catalog.L("No");
            }

            alert = new AlertDialog.Builder(this.currTopAct.Activity);
            alert.SetTitle(title);
            alert.SetMessage(message);
            // With cancelable off, back or an outside tap does not close the dialog, so only the
            // buttons can dismiss it and set result.
            alert.SetCancelable(false);

            alert.SetPositiveButton(buttonYes, (c, e) => 
            {
                result = 0;
            });

            // For example, tapping No sets result to -1, so the comparison below gives false.
            alert.SetNegativeButton(buttonNo, (c, e) => 
            {
                result = -1;
            });

            // result is read only after this await, so the click handler has already run by the
            // time the dialog is dismissed.
            await alert.Show().GetEventAsync("DismissEvent");

            retVal = (result == 0);

            return retVal;

        }

        /// <summary>
        /// Show Alert with Ok and Cancel buttons.
        /// </summary>
        public async Task<bool> AskOkCancel(string title, string message)
        {
            Boolean retVal;

            // Same dialog as AskYesNo with different labels, so Ok maps to true and Cancel to
            // false.
            retVal = await this.AskYesNo(title, message, Catalog.L("Ok"), Catalog.L("Cancel"));

            return retVal;

        }


        /// <summary>
        /// Show Alert with only one Ok Button
        /// </summary>
        public async Task Alert(string title, string message, string button)
        {
            int result = 0;
            AlertDialog.Builder alert = new AlertDialog.Builder(this.currTopAct.Activity);
            alert.SetTitle(title);
            alert.SetMessage(message);
            alert.SetCancelable(false);
            alert.SetPositiveButton(button, (c, e) => 
            {
                result = 0;
            });

            // Completes once the dialog is dismissed and returns no value, because there is only
            // one possible answer.
            await alert.Show().GetEventAsync("DismissEvent");

        }

        /// <summary>
        /// Show Alert with a button for item in the first parameter
        /// </summary>
        /// <returns>the selected index</returns>
        public async Task<int> Ask(string title, string message, string cancel, params string[] buttons)
        {
            // The activity is used here only as the Context that starts AlertAdapter.
            var activity = this.currTopAct.Activity;

            // Create our own activity that we launch.

            // A C# Closure...
            var resultTask = new System.Threading.Tasks.TaskCompletionSource<int>();
            // The callback receives a button's index, or -1 for cancel and back, and that value
            // becomes the awaited result.
            AlertAdapter.Launch(activity, title, buttons, bt => resultTask.SetResult(bt));
            var result = await resultTask.Task;

            return result;

        }

        [Activity(Theme = "@android:style/Theme.Translucent.NoTitleBar")]
        public class AlertAdapter : Activity
        {
            /// <summary>
            /// Used to delay the callback by 1 ms after Finish, so the result is delivered after
            /// the dialog activity closes.
            /// </summary>
            static Android.OS.Handler s_handler = new Android.OS.Handler();
            /// <summary>
            /// Incremented once for each Launch, so every pending prompt gets its own key in
            /// s_callbackStore.
            /// </summary>
            static int s_callbackTicket = 0;
            /// <summary>
            /// Callbacks are held statically because an Intent cannot carry a delegate; only the
            /// integer ticket travels with it.
            /// </summary>
            static System.Collections.Generic.Dictionary<int, Action<int>> s_callbackStore = new Dictionary<int, Action<int>>();
            string[] buttons;

            static void callbackWithTicketAndIndex(int ticket, int idx)
            {
                if (s_callbackStore.ContainsKey(ticket))
                {
                    var callback = s_callbackStore[ticket];
                    // The entry is removed before it is invoked, so a second dismissal for the
                    // same ticket finds nothing and the TaskCompletionSource is completed only
                    // once.
                    s_callbackStore.Remove(ticket);
                    callback.Invoke(idx);
                }
            }

            public static void Launch(Context ctx, string title, string[] buttons, Action<int> callback)
            {
                var intent = new Intent(ctx, typeof(AlertService.AlertAdapter));
                intent.PutExtra("title", title);
                intent.PutExtra("buttons", buttons);
                intent.PutExtra("title", title);
                // Post-increment, so the first prompt gets ticket 0, the next 1, and so on.
                var ticket = s_callbackTicket++;
                s_callbackStore[ticket] = callback;
                intent.PutExtra("ticket", ticket);
                ctx.StartActivity(intent);
            }

            protected override void OnCreate(Android.OS.Bundle savedInstanceState)
            {

                base.OnCreate(savedInstanceState);

                var frameLayout = new FrameLayout(this);
                // The layout is inflated into a new FrameLayout, which becomes the content view at
                // the end of OnCreate.
                var view = LayoutInflater.Inflate(AlertService.ResourceLayoutAlertLayout, frameLayout);

                TextView titolo = view.FindViewById<TextView>(AlertService.ResourceIdTitoloAlert);
                titolo.SetTextColor(Android.Graphics.Color.White);
                titolo.Text = Intent.GetStringExtra("title");
                titolo.Typeface = Typeface.DefaultBold;

                LinearLayout layoutBtn = view.FindViewById<LinearLayout>(AlertService.ResourceIdBtnLayout);

                int c = 0;

                buttons = Intent.GetStringArrayExtra("buttons");
                foreach (var bt in buttons)
                {
                    var alertBtn = new Button(this);
                    alertBtn.Text = bt;
                    alertBtn.Typeface = Typeface.DefaultBold;
                    // The tag stores the button's position in the array, so with buttons
                    // {"A","B"}, tapping "B" reports 1.
                    alertBtn.Tag = new Java.Lang.Integer(c++);
                    alertBtn.Click += (sender, e) => {
                        dismissWithButtonIndex(((sender as Button).Tag as Java.Lang.Integer).IntValue());
                    };

                    layoutBtn.AddView(alertBtn);
                }

                Button annulla = view.FindViewById<Button>(AlertService.ResourceIdAnnullaBtn);
                annulla.Text = "Annulla";
                // Cancel, like back, answers -1.
                annulla.Click += (sender, e) => {
                
                    dismissWithButtonIndex(-1);
                
                };

                SetContentView(frameLayout);
            }

            public override void OnBackPressed()
            {
                // Back is handled the same way as cancel and answers -1.
                dismissWithButtonIndex(-1);
            }

            void dismissWithButtonIndex(int idx)
            {

                // Hack because the calling activity is about to resume, and we can't launch an activity
                // until it returns to OnResume.
                s_handler.PostDelayed(() => callbackWithTicketAndIndex(Intent.GetIntExtra("ticket", 0), idx), 1);
                // Finish runs right away, while the callback stays queued on the handler until the
                // 1 ms delay has passed.
                Finish();

            }

        }

    }
}
