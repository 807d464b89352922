using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace GaldeTix
{
	partial class JsonRequest
	{
		/// <summary>
		/// Posts each property of the JSON as its own form field; any failure yields null.
		/// </summary>
		public static JObject MakeRequestSplitted (string url, JObject data)
		{
			JObject jsonResponse = null;
			try {
				var fields = new NameValueCollection ();
				foreach (var p in data.Properties ())
					fields.Add (p.Name, p.Value.Type == JTokenType.String ? (string)p.Value : p.Value.ToString ());
				using (var web = new WebClient ()) {
					byte[] response = web.UploadValues (url, fields);
					jsonResponse = JObject.Parse (Encoding.UTF8.GetString (response));
				}
			} catch (Exception) {
			}
			return jsonResponse;
		}
	}
}
