/*
 * Backs the info screen: it fills DF's schedaInfo display template with this object's properties,
 * such as GetText's localized InfoText, and returns an empty string when formatting fails.
 */
using CYTERIA;
using CYTERIA.NavigationSystem;
using CYTERIA.Logging;

using CaldaVio.DL;

namespace CaldaVio
{
	public class InfoViewModel : ViewModelWithMenu
	{
		public InfoViewModel () {
		}

		public DataFactory DF {get;set;}

		public string GetText {
			get {
				return Catalog.L ( "InfoText" ); 
			}
		}


		public string RenderHTMLPage() {

			string templateFile = "schedaInfo";

			try {
				return SmartFormat.Smart.Format (DF.GetDisplayTemplate(templateFile), this );
			} catch (System.Exception ex) {
				Log.Exception (this, ex, string.Empty);
			}

			return string.Empty;

		}




	}
}
