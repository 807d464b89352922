/*
 * Drives a questionnaire loaded from a JSON bundle file chosen by the current language. Questions
 * are drawn at random, without repeats, from a pool of IDs that GetQuestionarioList refills.
 * Answer values build up in Valori, one slot per totalizer once Reset has run. GetResultID picks
 * the highest-scoring totalizer, and ValutaQuest stores its channel filter in Globals and opens
 * the offers list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using CYTERIA;
using CYTERIA.NavigationSystem;


namespace CaldaVio.ViewModels
{
	public class QuestionarioViewModel : ViewModel
	{
		private JObject _questionario;
		static private Random random = new Random (Environment.TickCount);
		public int[] Valori = new int[6];

		public QuestionarioViewModel ()
		{
		}

		public INavigationService Nav {
			get;
			set;
		}

		public IFileSystemService FS{ get; set; }
		public ILanguageManager Lang{ get; set; }

		protected override void concretization ()
		{
			base.concretization ();

			//carico il jsonQuestionario
			string fileQJson = string.Format("questionario_{0}.json",Lang.GetLangCode().ToLower());

			string strJsonF = string.Empty;
			strJsonF = FS.ReadTextFromBundle(fileQJson);
			// An empty or missing read falls back to the Italian file.
			if (string.IsNullOrEmpty (strJsonF)) {
				strJsonF = FS.ReadTextFromBundle("questionario_it.json");
			} 

			_questionario = JObject.Parse(strJsonF);
		}


		public class DomandaQuest{
			public int ID{ get; set; }
			public string Domanda{ get; set; }
			public string Risposta1{ get; set; }
			public int Valore1{ get; set; }
			public string Risposta2 { get; set; }
			public int Valore2{ get; set; }
			public string Risposta3 { get; set; }
			public int Valore3{ get; set; }
			public string Risposta4{ get; set; }
			public int Valore4{ get; set; }
		}

		public class Totalizzatore{
			public int ID{ get; set; }
			public string Titolo{ get; set; }
			public List<string> FiltroCanali{ get; set; }
		}

		public List<Totalizzatore> GetTotalizzatore(){
			List<Totalizzatore> totalizzatori = new List<Totalizzatore> ();

			totalizzatori.AddRange (_questionario ["totalizzatori"].ToObject<IEnumerable<Totalizzatore>> ());
			return totalizzatori;
		}
			

		List<int> questionsID = new List<int>();

		public int PeekAQuestionID(){
			// An empty pool is refilled from all questions, so once every ID has been drawn the
			// cycle starts again.
			if (questionsID.Count <= 0) {
				GetQuestionarioList ();
			}

			int tmp = random.Next (questionsID.Count);
			int qID = questionsID [tmp];
			// Removing the drawn entry keeps a question from repeating within one pass.
			questionsID.RemoveAt (tmp);

			return qID;
		}

		public void Reset(){
			GetQuestionarioList ();
			// Valori is resized to the totalizer count, replacing the initial six slots.
			Valori = new int[GetTotalizzatore ().Count()];
			for (int i = 0; i < Valori.Length; ++i)
				Valori [i] = 0;
		}

		public List<DomandaQuest> GetQuestionarioList(){
			List<DomandaQuest> questionario = new List<DomandaQuest>();

			questionario.AddRange (_questionario ["domande"].ToObject<IEnumerable<DomandaQuest>> ());

			questionsID.Clear ();
			questionsID.AddRange (questionario.Select (q => q.ID));

			return questionario;
		}

		public int GetResultID(){
			int maxInd = Valori.Max ();

			// IndexOf returns the first maximum, so ties go to the earliest totalizer: Valori {2,
			// 5, 5} picks index 1.
			int indxOfVarlorizzatoreVincente = Valori.ToList().IndexOf (maxInd);

			return GetTotalizzatore () [indxOfVarlorizzatoreVincente].ID;
		}

		public void ValutaQuest (){
			// Matches the winning ID. Date and location filters are cleared so only the channels
			// restrict the offers list.
			var totalizzatore = GetTotalizzatore ().Where (t => t.ID == GetResultID ()).FirstOrDefault ();
			if (totalizzatore != null) {
				Globals.FiltraDove = null;
				Globals.FiltraQuando = null;
				Globals.FiltraCanale = totalizzatore.FiltroCanali;
				Nav.NavigateTo ("/offerte-true");
			}
		}


	}
}
