/*
 * Runs a five-question quiz on one screen by swapping three layouts in and out of a single frame:
 * a start page, a question page and a result page. QuestionarioState drives the flow: 0 shows the
 * start page, 1 to 5 show a question, and any value above 5 shows the result and sets the state
 * back to 0. The start button wires the four answer buttons and calls AdvanceQuestion. Each answer
 * then adds one to a tally in the view model and advances again, and the result page asks the
 * model for the outcome ID. Questions and result entries are loaded into static fields when the
 * screen is created.
 */
namespace CaldaVio
{
    using CYTERIA.NavigationSystem;
    using Android.App;
    using Android.OS;
    using Android.Widget;
    using Android.Views;
    using System;
    using System.Collections.Generic;
    using Android.Graphics;
    using System.Linq;
    using CaldaVio.Screens;
    using Android.Content.PM;

    [Activity(Label = "QuestionarioActivity")]
    [NSRoute(@"/questionario")]
    public class QuestionarioBaseActivity : BaseScreenActivityWithNavBar
    {
        Button risp1;
        Button risp2;
        Button risp3;
        Button risp4;
        TextView lbDomanda;
        FrameLayout questFrame;

        /// <summary>
        /// ID of the question on screen; it is -1 once the quiz is past its last question.
        /// </summary>
        public int QuestionID;

        /// <summary>
        /// Questions keyed by their ID. The field is static, so all instances share it, and it is
        /// replaced each time a screen is created.
        /// </summary>
        public static Dictionary<int, CaldaVio.ViewModels.QuestionarioViewModel.DomandaQuest> elemQuest;
        public static List<CaldaVio.ViewModels.QuestionarioViewModel.Totalizzatore> totalizzatore;
        public int QuestionarioState { get; set; }

        public CaldaVio.ViewModels.QuestionarioViewModel Model { get; set; }

        /// <summary>
        /// The screen's views.
        /// </summary>
        View View { get { return Window.DecorView; } }

        protected override View LoadView(Bundle bundle)
        { 
            // The content is a FrameLayout holding CommonScreenContentQuest; its signUpView frame
            // is where the quiz pages are swapped later.
            var view = new FrameLayout(this); 
            LayoutInflater.Inflate(Resource.Layout.CommonScreenContentQuest, view);
            return view;
        }

        protected override void OnCreateAndInjected(Bundle bundle)
        {
            base.OnCreateAndInjected(bundle);
            questFrame = View.FindViewById<FrameLayout>(Resource.Id.signUpView);
            // The quiz opens on the start page. The question and result pages later replace it
            // inside this frame.
            var questView = LayoutInflater.Inflate(Resource.Layout.QuestionarioStart, questFrame);

            var btPreq = View.FindViewById<Button>(Resource.Id.quest_start_button);

            btPreq.Click += btPreqClicked;

            totalizzatore = Model.GetTotalizzatore();
            // Keying by ID lets the answer handlers look up the values of the current question;
            // duplicate IDs would make ToDictionary throw.
            elemQuest = Model.GetQuestionarioList().ToDictionary(question => question.ID);
            // The state is still 0 here, so this call only fills the start page header.
            ShowQuestionario(QuestionID);

        }

        protected override void OnStart()
        {
            base.OnStart();
        }

        protected void btPreqClicked(object sender, EventArgs args)
        {
            // Each round counts its answers from zero.
            Model.Reset();
            // Clears the start page so that the question page is the only child of the frame.
            questFrame.RemoveAllViews();
            var questView = LayoutInflater.Inflate(Resource.Layout.QuestionarioQuest, questFrame);

            lbDomanda = FindViewById<TextView>(Resource.Id.quest_question_text);
            lbDomanda.SetTypeface(Measures.GetTFBold(this.BaseContext), TypefaceStyle.Normal);
            lbDomanda.SetTextSize(Android.Util.ComplexUnitType.Px, this.Resources.GetDimension(Resource.Dimension.questDimMall));
            lbDomanda.SetTextColor(Color.Gray);
            risp1 = FindViewById<Button>(Resource.Id.quest_answer_1_button);
            risp1.SetTypeface(Measures.GetTFSemiBold(this.BaseContext), TypefaceStyle.Normal);
            // The handler reads elemQuest[QuestionID] when it is clicked, not when it is attached,
            // so it always scores the question currently shown.
            risp1.Click += delegate(object senders, EventArgs e)
            {
                AdvanceQuestion(elemQuest[QuestionID].Valore1);
            };

            risp1.SetTextSize(Android.Util.ComplexUnitType.Px, this.Resources.GetDimension(Resource.Dimension.questDimMall));
            risp2 = FindViewById<Button>(Resource.Id.quest_answer_2_button);
            risp2.SetTypeface(Measures.GetTFSemiBold(this.BaseContext), TypefaceStyle.Normal);
            risp2.Click += delegate(object senders, EventArgs e)
            {
                AdvanceQuestion(elemQuest[QuestionID].Valore2); ;
            }; 

            risp2.SetTextSize(Android.Util.ComplexUnitType.Px, this.Resources.GetDimension(Resource.Dimension.questDimMall));
            risp3 = FindViewById<Button>(Resource.Id.quest_answer_3_button);
            risp3.Click += delegate(object senders, EventArgs e)
            {
                AdvanceQuestion(elemQuest[QuestionID].Valore3);
            }; 
            risp3.SetTypeface(Measures.GetTFSemiBold(this.BaseContext), TypefaceStyle.Normal);

            risp3.SetTextSize(Android.Util.ComplexUnitType.Px, this.Resources.GetDimension(Resource.Dimension.questDimMall));
            risp4 = FindViewById<Button>(Resource.Id.quest_answer_4_button);
            risp4.Click += delegate(object senders, EventArgs e)
            {
                AdvanceQuestion(elemQuest[QuestionID].Valore4);
            }; 
            risp4.SetTypeface(Measures.GetTFSemiBold(this.BaseContext), TypefaceStyle.Normal);
            risp4.SetTextSize(Android.Util.ComplexUnitType.Px, this.Resources.GetDimension(Resource.Dimension.questDimMall));

            // The -1 records no answer. It only moves the state from 0 to 1 and picks the first
            // question.
            AdvanceQuestion(-1);

        }

        protected void AdvanceQuestion(int lastResponse = -1)
        {
            // Each ValoreN is a 1-based index into Model.Valori: an answer whose value is 3 adds
            // one to Valori[2].
            if(lastResponse >= 0 && QuestionarioState <= 5)
                Model.Valori[lastResponse-1] += 1;                                  
            
            // Trace of the last step: the fifth answer arrives with the state at 5 and is counted.
            // The state becomes 6, QuestionID becomes -1 and ShowQuestionario draws the result.
            QuestionarioState += 1;
            if (QuestionarioState <= 5 && QuestionarioState > 0)
                QuestionID = Model.PeekAQuestionID();
            else
                QuestionID = -1;
            this.ShowQuestionario(QuestionID);

        }

        public void ShowQuestionario(int questionID)
        {
            // Only the header text is set on the start page; the start button was already wired in
            // OnCreateAndInjected.
            if (QuestionarioState == 0)
            {
                var titlehead = this.FindViewById<TextView>(Resource.Id.quest_head_title_text);
                titlehead.Text = CYTERIA.Catalog.L("5Domande").ToUpper();
                titlehead.SetTypeface(Measures.GetTFSemiBold(this.BaseContext), TypefaceStyle.Normal);
                titlehead.SetTextSize(Android.Util.ComplexUnitType.Px, this.Resources.GetDimension(Resource.Dimension.questDimLarge));
            } else if (QuestionarioState <= 5) {
                // The texts come from the question the model picked and are shown in upper case.
                this.lbDomanda.Text = elemQuest[questionID].Domanda.ToUpper(); ;
                this.risp1.Text = elemQuest[questionID].Risposta1.ToUpper();
                this.risp2.Text = elemQuest[questionID].Risposta2.ToUpper();
                this.risp3.Text = elemQuest[questionID].Risposta3.ToUpper();
                this.risp4.Text = elemQuest[questionID].Risposta4.ToUpper();
            } else {
                questFrame.RemoveAllViews();
                var questView = LayoutInflater.Inflate(Resource.Layout.QuestionarioResult, questFrame);

                // The totalizzatore entry with this ID supplies the result title, so the model
                // must return an ID that is present in that list.
                int resID = Model.GetResultID();
                var imgResult = this.FindViewById<ImageButton>(Resource.Id.quest_result_image1);
                var cerca = this.FindViewById<Button>(Resource.Id.quest_scopri_button);
                cerca.Text = CYTERIA.Catalog.L("SCOPRI");
                cerca.SetTypeface(Measures.GetTFSemiBold(this.BaseContext), TypefaceStyle.Normal);
                cerca.SetTextSize(Android.Util.ComplexUnitType.Px, this.Resources.GetDimension(Resource.Dimension.questDimLarge));
                var htitle = this.FindViewById<TextView>(Resource.Id.quest_result_text1);
                htitle.Text = CYTERIA.Catalog.L("QuizResult").ToUpper();
                htitle.SetTypeface(Measures.GetTFRegular(this.BaseContext), TypefaceStyle.Normal);
                htitle.SetTextSize(Android.Util.ComplexUnitType.Px, this.Resources.GetDimension(Resource.Dimension.questDimMall));
                   
                var h1 = this.FindViewById<TextView>(Resource.Id.quest_result_text2);
                h1.Text = totalizzatore.Where(t => t.ID == resID).FirstOrDefault().Titolo.ToUpper();
                h1.SetTypeface(Measures.GetTFRegular(this.BaseContext), TypefaceStyle.Normal);
                h1.SetTextSize(Android.Util.ComplexUnitType.Px, this.Resources.GetDimension(Resource.Dimension.questDimMall));

                // For resID 3 the name becomes result_3.png, then result_3 after the extension is
                // removed and the text is lowercased. That name is looked up as a drawable in this
                // package, and GetIdentifier returns 0 when no such drawable exists.
                string name = String.Format("result_{0}.png", resID);
                  
                int imageResource = Resources.GetIdentifier(name.Replace(".png", string.Empty).ToLower(), "drawable", imgResult.Context.PackageName);
                imgResult.SetImageResource(imageResource);

                // The image and the button both lead to the model's evaluation.
                imgResult.Click += delegate(object sender, EventArgs e)
                {
                    ValutaQuest();
                };
                cerca.Click += delegate(object sender, EventArgs e)
                {
                    ValutaQuest();
                };
                // With the state back at 0, a later AdvanceQuestion(-1) starts a new round at
                // question 1.
                QuestionarioState = 0;
            }


        }

        public void ValutaQuest()
        {
            Model.ValutaQuest();
        }

        protected override void OnDestroy()
        {
            // Drops the view model reference before the base teardown; the static question data
            // stays in place.
            Model = null;
            base.OnDestroy();
        }
    }
}
