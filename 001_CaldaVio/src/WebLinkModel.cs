using System;
using CYTERIA.NavigationSystem;

namespace CaldaVio{
	public class WebLinkModel : ViewModel{
		public WebLinkModel ()
		{
		}

		public String Url { get; set; }

		protected override void concretization(){
			base.concretization ();
			this.Url = this.Url ?? string.Empty;
			if (!this.Url.Contains ("://"))
				this.Url = string.Format ("http://{0}", this.Url.Trim ());
		}

	}
}
