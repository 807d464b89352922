/*
 * When Init is called, it loads the telephone, mail and url of the one service that DF returns for
 * ID; ID and DF must be set before that call.
 */
using System;

using CYTERIA.NavigationSystem;

using CaldaVio.Models;
using CaldaVio.DL;

namespace CaldaVio.ViewModels
{
	public class ServiziLinkViewModel : ViewModel
	{
		public ServiziLinkViewModel ()
		{

		}

		public DataFactory DF {get;set;}

		public string ID {get;set;}
		public string mail {get;set;}
		public string telefono {get;set;}
		public string url {get;set;}

		public void Init() {
			Servizi s = DF.GetServizio(ID);
			telefono = s.servizi_telefono;
			System.Console.WriteLine( string.Format("telefono {0}",telefono) );

			url = s.servizi_url.StartsWith("www.") ? (string.Format("http://{0}",s.servizi_url)) : s.servizi_url;

			mail = s.servizi_mail;
			System.Console.WriteLine( string.Format("mail {0}",mail) );
		}



	}
}
