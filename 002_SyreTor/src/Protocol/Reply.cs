/*
 * Holds one reply read through Json.NET: each public property binds a JSON key to a private
 * backing field, and ToString gives a one-line summary.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DM = System.Diagnostics;

namespace SyreTor.Protocol
{
    public class Reply
    {
        /// <summary>
        /// Hiding the fields makes the debugger show each value once, through its property.
        /// </summary>
        [DM.DebuggerBrowsable(DM.DebuggerBrowsableState.Never)]
        private string version;

        [DM.DebuggerBrowsable(DM.DebuggerBrowsableState.Never)]
        private string response;

        [DM.DebuggerBrowsable(DM.DebuggerBrowsableState.Never)]
        private JObject result;

        [DM.DebuggerBrowsable(DM.DebuggerBrowsableState.Never)]
        private string mode;

        [DM.DebuggerBrowsable(DM.DebuggerBrowsableState.Never)]
        private DateTime lastModified;

        /// <summary>
        /// Json.NET can build an instance with this constructor and then set properties.
        /// </summary>
        public Reply () { }
        /// <summary>
        /// Doubled braces print literal braces; Version is left out of the summary.
        /// </summary>
        public override string ToString ()
            => $"{{ { Response }, Result={ Result}, Mode={ Mode }, LastModified={ LastModified } }}";

        [JsonProperty("version")]
        public string Version { get { return version; } set { version = value; } }

        [JsonProperty("response")]
        public string Response { get { return response; } set { response = value; } }

        /// <summary>
        /// As a JObject, the result keeps any JSON object shape without a fixed type.
        /// </summary>
        [JsonProperty("result")]
        public JObject Result { get { return result; } set { result = value; } }

        [JsonProperty("mode")]
        public string Mode { get { return mode; } set { mode = value; } }

        /// <summary>
        /// The hyphenated key cannot be a C# name, so the attribute maps it.
        /// </summary>
        [JsonProperty("last-modified")]
        public DateTime LastModified { get { return lastModified; } set { lastModified = value; } }
    }
}
