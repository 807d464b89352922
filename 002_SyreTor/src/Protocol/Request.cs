/*
 * Carries a request's method, version and params as the JSON fields "method", "version" and
 * "params"; UriForRequest and LastModified are excluded from serialization.
 */
using System;
using Newtonsoft.Json;

namespace SyreTor.Protocol
{
	public class Request
	{
		public override String ToString ()
		{
			// The format skips index 0, so UriForRequest is not printed; doubled braces print as
			// literal braces.
			return String.Format ("{{ {2}, Version={1}, Params={3} }}", UriForRequest, Version, Method, Params);
		}

		[JsonIgnore]
		public string UriForRequest
		{
			get;
			set;
		}

		[JsonIgnore]
		public DateTime LastModified
		{
			get;
			set;
		}

		public Request ()
		{
			LastModified = DateTime.MinValue;
		}

		[JsonProperty ("version")]
		public string Version
		{
			get;
			set;
		}

		[JsonProperty ("method")]
		public string Method
		{
			get;
			set;
		}

		[JsonProperty("params")]
		public object Params
		{
			get;
			set;
		}
	}
}
