/*
 * Sends JSON by HTTP POST through WebClient and parses each reply as a UTF-8 JObject, with any
 * exception turning into a null result. The generic wrappers serialize an object with
 * JObject.FromObject and map the reply to T, returning default(T) when it is null.
 */
using System;
using System.Net;
using Newtonsoft.Json.Linq;
using System.Collections.Specialized;
using System.Text;

namespace GaldeTix
{
	partial class JsonRequest
	{
		public JsonRequest ()
		{
		}

		public static JObject MakeRequest (string url, JObject data)
		{
			JObject jsonResponse = null;
			try {
				using (var web = new WebClient()) {
					// Sends the JSON text as the raw UTF-8 request body, with no form encoding.
					byte[] response = web.UploadData (url, "POST", System.Text.Encoding.UTF8.GetBytes (data.ToString ()));
					jsonResponse = JObject.Parse (Encoding.UTF8.GetString (response));
				}
			} catch (Exception){
				
			}
			return jsonResponse;
		}

		public static JObject MakeRequestBoxed(string url, JObject data, string asPostValue)
		{
			JObject jsonResponse = null;
			try {
				using (var web = new WebClient()) {
					// Sends the JSON instead as a single form field whose name is asPostValue.
					byte[] response = web.UploadValues(url, new NameValueCollection{
						{ asPostValue, data.ToString() }
					});
					jsonResponse = JObject.Parse (Encoding.UTF8.GetString (response));
				}
			} catch (Exception){
			}
			return jsonResponse;
		}

		public static T MakeRequestSplitted<T> (string url, object data) where T : new ()
		{
			var jsonResponse = MakeRequestSplitted (url, JObject.FromObject (data));
			if (jsonResponse != null) {
				return jsonResponse.ToObject<T> ();
			}
			return default(T);
		}

		public static T MakeRequest<T> (string url, object data) where T : new ()
		{
			var jsonResponse = MakeRequest (url, JObject.FromObject (data));
			if (jsonResponse != null) {
				return jsonResponse.ToObject<T> ();
			}
			return default(T);
		}

		public static string combineUrl(string uri1, string uri2)
		{
			// Trims every slash at the seam so exactly one joins the parts: "api/" and "/json"
			// give "api/json".
			uri1 = uri1.TrimEnd('/');
			uri2 = uri2.TrimStart('/');
			return string.Format("{0}/{1}", uri1, uri2);
		}

		public static T MakeServiceStackJsonRequest<T> (string baseUrl, object data) where T : new ()
		{

			// For a PublicKeyRequest this targets the trimmed baseUrl plus
			// "/json/syncreply/PublicKeyRequest".
			var url = combineUrl (baseUrl, "json/syncreply/" + data.GetType().Name);
			return MakeRequest<T> (url, data);
		}
	}
}
