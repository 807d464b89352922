// Replacement for the sync server: poll and pull-revision of protocol 0.2 for the buckets in the content
// folder (one JSON file a bucket, key -> document). Revisions and hashes are computed from the content,
// read again at each request, so an edit of the file is a new revision.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Text.Json.Nodes;

namespace Server
{
	public class Buckets
	{
		readonly string _contentDir;
		/// <summary>Per bucket, the contents seen so far: revision N is entry N-1.</summary>
		readonly Dictionary<string, List<(string hash, JsonObject docs)>> _history = new Dictionary<string, List<(string, JsonObject)>> ();

		public Buckets (string contentDir) { _contentDir = contentDir; }

		/// <summary>In static mode the client is told to use bodyless GETs.</summary>
		public bool Static { get; set; }

		/// <summary>Reads the bucket's content again; returns its current revision and history.</summary>
		List<(string hash, JsonObject docs)> current (string bucket)
		{
			var file = Path.Combine (_contentDir, bucket + ".json");
			if (!File.Exists (file))
				return null;
			var text = File.ReadAllText (file);
			var hash = Convert.ToHexString (SHA1.HashData (Encoding.UTF8.GetBytes (text))).ToLowerInvariant ();
			lock (_history) {
				if (!_history.TryGetValue (bucket, out var h))
					_history [bucket] = h = new List<(string, JsonObject)> ();
				if (h.Count == 0 || h [^1].hash != hash)
					h.Add ((hash, JsonNode.Parse (text).AsObject ()));
				return h.ToList ();
			}
		}

		static JsonObject reply (string response, JsonObject result, string mode = null)
		{
			var r = new JsonObject { ["version"] = "0.2", ["response"] = response, ["result"] = result };
			if (mode != null)
				r ["mode"] = mode;
			return r;
		}

		/// <summary>Answers a request: body is the JSON request (empty for a GET); revisionInPath is the revision a static pull URL names.</summary>
		public JsonObject Handle (string bucket, string body, int? revisionInPath, string baseUrl, string serverUrl)
		{
			var request = string.IsNullOrWhiteSpace (body) ? null : JsonNode.Parse (body).AsObject ();
			var pars = request? ["params"] as JsonObject;
			bucket = bucket ?? (string)pars? ["bucket"];
			var history = bucket == null ? null : current (bucket);
			if (history == null)
				return reply ("error", new JsonObject { ["message"] = "unknown bucket " + bucket });
			var method = (string)request? ["method"] ?? (revisionInPath == null ? "poll" : "pull-revision");
			var revision = pars? ["db-revision"] != null ? (int)pars ["db-revision"] : revisionInPath ?? 0;
			var hash = (string)pars? ["db-revision-hash"] ?? "";
			var bucketUrl = baseUrl.TrimEnd ('/') + "/" + bucket;
			if (method == "poll") {
				var updates = new JsonArray ();
				if (request == null) {
					// A bodyless poll cannot tell the client's revision: every revision gets its pull URL.
					for (int r = 0; r < history.Count; r++)
						updates.Add (new JsonObject { ["db-revision"] = r, ["apply"] = bucketUrl + "/" + r });
				} else if (revision != history.Count || hash != history [^1].hash)
					updates.Add (new JsonObject { ["db-revision"] = revision, ["apply"] = bucketUrl + "/" + revision });
				return reply ("poll-rep", new JsonObject { ["bucket"] = bucket, ["db-revision"] = history.Count, ["updates"] = updates }, Static ? "static" : null);
			}
			if (method != "pull-revision")
				return reply ("error", new JsonObject { ["message"] = "unknown method " + method });
			var now = history [^1];
			var ops = new JsonArray ();
			if (revision == 0) {
				ops.Add (new JsonObject { ["op"] = "clear" });
				foreach (var kv in now.docs)
					ops.Add (set (kv.Key, kv.Value, serverUrl));
			} else if (revision <= history.Count && (hash == "" || hash == history [revision - 1].hash)) {
				var before = history [revision - 1].docs;
				foreach (var kv in now.docs)
					if (!before.ContainsKey (kv.Key) || !JsonNode.DeepEquals (before [kv.Key], kv.Value))
						ops.Add (set (kv.Key, kv.Value, serverUrl));
				foreach (var key in before.Select (kv => kv.Key).Where (k => !now.docs.ContainsKey (k)))
					ops.Add (new JsonObject { ["op"] = "delete", ["key"] = key });
			} else
				return reply ("pull-error", new JsonObject { ["bucket"] = bucket, ["errortype"] = "unmantained-revision", ["db-revision"] = revision });
			return reply ("pull-rep", new JsonObject {
				["bucket"] = bucket,
				["db-revision"] = revision,
				["db-apply-revision"] = history.Count,
				["db-apply-revision-hash"] = now.hash,
				["apply"] = ops
			});
		}

		static readonly System.Text.Json.JsonSerializerOptions s_relaxed = new System.Text.Json.JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		/// <summary>A set operation; in the document "$SERVER" becomes this server's address, and "$TODAY+N" the date N days from today.</summary>
		static JsonObject set (string key, JsonNode doc, string serverUrl)
		{
			var text = Regex.Replace (doc.ToJsonString (s_relaxed).Replace ("$SERVER", serverUrl), @"\$TODAY([+-]\d+)?",
				m => DateTime.Today.AddDays (m.Groups [1].Success ? int.Parse (m.Groups [1].Value) : 0).ToString ("yyyy-MM-dd'T'HH:mm:ss"));
			return new JsonObject { ["op"] = "set", ["key"] = key, ["doc"] = JsonNode.Parse (text) };
		}
	}
}
