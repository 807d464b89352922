// Replacement for the push server's device registration (AndroidDeviceRegistration): it checks the
// SecureKey against the keys it holds for the app id, keeps each device's token and language, and
// prints each registration.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Server
{
	public class Push
	{
		/// <summary>App id → (public key, private key).</summary>
		readonly Dictionary<string, (string pub, string priv)> _keys = new Dictionary<string, (string, string)> ();
		/// <summary>Device token → language.</summary>
		public Dictionary<string, string> Devices { get; } = new Dictionary<string, string> ();

		public Push (string keysFile)
		{
			foreach (var kv in JsonNode.Parse (File.ReadAllText (keysFile)).AsObject ())
				_keys [kv.Key] = ((string)kv.Value ["PublicKey"], (string)kv.Value ["PrivateKey"]);
		}

		static string hmac (string signature, string secret) =>
			Convert.ToHexString (new HMACSHA1 (Encoding.ASCII.GetBytes (secret)).ComputeHash (Encoding.ASCII.GetBytes (signature))).ToLowerInvariant ();

		public JsonObject Register (string body)
		{
			var r = JsonNode.Parse (body).AsObject ();
			string appId = (string)r ["AppID"], token = (string)r ["DeviceToken"], old = (string)r ["OldDeviceToken"], lang = (string)r ["LanguageCode"];
			if (appId == null || !_keys.TryGetValue (appId, out var k) || (string)r ["SecureKey"] != hmac (k.pub, k.priv))
				return new JsonObject { ["Success"] = false, ["Error"] = "invalid SecureKey for " + appId };
			if (string.IsNullOrEmpty (token))
				return new JsonObject { ["Success"] = false, ["Error"] = "no DeviceToken" };
			bool updated;
			lock (Devices) {
				updated = Devices.ContainsKey (token) || (!string.IsNullOrEmpty (old) && Devices.Remove (old));
				Devices [token] = lang;
			}
			Console.WriteLine ("registration {0} {1} {2}{3}", appId, token, lang, updated ? " (updated)" : "");
			return new JsonObject { ["Success"] = true, ["Error"] = null, ["DeviceToken"] = token, ["LanguageCode"] = lang, ["Updated"] = updated };
		}
	}
}
