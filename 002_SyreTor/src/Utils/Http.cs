using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace SyreTor.Utils
{
    public static class Http
    {
        /// <summary>
        /// Http simple response. A simple wrapper around a string response
        /// and mostly useful when programming HTTP REST clients
        /// </summary>
        public class HttpSimpleResponse
        {
            /// <summary>
            /// Gets or sets the body.
            /// </summary>
            /// <value>The body.</value>
            public string Body { get; set; }

            /// <summary>
            /// Gets or sets the last modified.
            /// </summary>
            /// <value>The last modified.</value>
            public DateTime LastModified { get; set; }

            /// <summary>
            /// Gets or sets the status.
            /// </summary>
            /// <value>The status.</value>
            public int Status { get; set; }
        }

        /// <summary>
        /// Sends a request to the specified URL, using the specified method and content.
        /// This method can tell the server that we're willing to accept a compressed stream.
        /// This is a blocking call.
        /// </summary>
        /// <param name="uri">URI to access.</param>
        /// <param name="method">GET or POST.</param>
        /// <param name="contentType">Content type.</param>
        /// <param name="body">Body data</param>
        /// <param name="ifModifiedSince">Last Modified time</param>
        /// <param name="allowCompression">Allow compression? (GZIP or DEFLATE)</param>
        public static HttpSimpleResponse SendRequest(string uri, string method, string contentType, string body, DateTime ifModifiedSince, bool allowCompression = true)
        {
            // Forwards with no extra headers.
            return SendRequest(uri, method, contentType, body, null, ifModifiedSince, allowCompression);
        }

        /// <summary>
        /// Wrapper around the most complicated and async HttpClient
        /// </summary>
        /// <returns>The response async.</returns>
        /// <param name="http">Http.</param>
        /// <param name="url">URL.</param>
        /// <param name="method">Method.</param>
        /// <param name="postData">Post data.</param>
        private static async Task<HttpSimpleResponse> getResponseAsync(HttpClient http, string url,string method, string postData, string contentType)
            {
                try
                {
                    // Any method other than "GET" is sent as POST.
                    if (method == "GET") //POST only if not GET
                    {
                        // GET
                        HttpResponseMessage getResponse = await http.GetAsync(url);
                        // The original content is wrapped so that ReadAsStringAsync reads the
                        // decompressed stream.
                        if (getResponse.Content.Headers.ContentEncoding.Contains("gzip") ||
                            getResponse.Content.Headers.ContentEncoding.Contains("deflate"))
                        {
                            getResponse.Content = new CompressedHttpContent(getResponse.Content);
                        }

                        HttpSimpleResponse response = new HttpSimpleResponse
                        {
                            Body = await getResponse.Content.ReadAsStringAsync(),
                            Status = (int)getResponse.StatusCode
                        };

                        return response;
                    }
                    else
                    {
                        //POST
                        StringContent content = new StringContent(postData);
                        // Content-Type is a header of the content, not of the request.
                        if (!String.IsNullOrEmpty(contentType))
                        {
                            content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
                        }
                        HttpResponseMessage postResponse = await http.PostAsync(url, content);
                        if (postResponse.Content.Headers.ContentEncoding.Contains("gzip") ||
                            postResponse.Content.Headers.ContentEncoding.Contains("deflate"))
                        {
                            postResponse.Content = new CompressedHttpContent(postResponse.Content);
                        }
                        var POSTBody = await postResponse.Content.ReadAsStringAsync();
                        HttpSimpleResponse response = new HttpSimpleResponse { Body = POSTBody, Status = (int)postResponse.StatusCode };

                        return response;
                    }
                }
                catch (Exception)
                {
                    return new HttpSimpleResponse { Status = 400 };
                }
            }

        /// <summary>
        /// Sends the request.
        /// </summary>
        /// <returns>The request.</returns>
        /// <param name="uri">URI.</param>
        /// <param name="method">Method.</param>
        /// <param name="contentType">Content type.</param>
        /// <param name="body">Body.</param>
        /// <param name="headers">Headers.</param>
        /// <param name="ifModifiedSince">If modified since.</param>
        /// <param name="allowCompression">Allow compression.</param>
        public static HttpSimpleResponse SendRequest(string uri, string method, string contentType, string body, System.Collections.Generic.Dictionary<string,string> headers, DateTime ifModifiedSince, bool allowCompression = true)
        {
            // LastModified is never filled in, so it keeps DateTime's default value; the
            // ifModifiedSince argument is likewise not sent.
            HttpSimpleResponse response = new HttpSimpleResponse { Body = null };
			// A new HttpClient is created per request and disposed once the wait below returns.
			using (HttpClient http = new HttpClient())
			{
				// no-cache asks intermediaries not to serve a cached copy.
				http.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue { NoCache = true };
				if (allowCompression)
				{
                    http.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));
                    http.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("deflate"));
				}
				if (headers != null)
				{
					foreach (var header in headers)
					{
						http.DefaultRequestHeaders.TryAddWithoutValidation(header.Key, header.Value);
					}
				}


                // Execute the async method off the caller's context and wait for response
                Task.Run(() => getResponseAsync(http, uri, method, body, contentType))
                    .ContinueWith(t =>
                {
                    response.Body = t.Result.Body;
                    response.Status = t.Result.Status;

                }).Wait();
			}

            // Return
            return response;
        }

            /// <summary>
            /// Compressed http content.
            /// This uses the existing content to be compressed
            /// </summary>
            private sealed class CompressedHttpContent : HttpContent
            {
                HttpContent _content;

                public CompressedHttpContent(HttpContent content)
                {
                    _content = content;
                }

                /// <summary>
                /// Picks the decompressor from the wrapped content's Content-Encoding; gzip is
                /// checked before deflate if both are listed.
                /// </summary>
                async Task<System.IO.Stream> CreateDeflateStream()
                {
                    System.IO.Stream decompression = null;
                    var s = await _content.ReadAsStreamAsync();
                    if (_content.Headers.ContentEncoding.Contains("gzip"))
                    {
                        decompression = new System.IO.Compression.GZipStream(s, System.IO.Compression.CompressionMode.Decompress);
                    }
                    else if (_content.Headers.ContentEncoding.Contains("deflate"))
                    {
                        decompression = new System.IO.Compression.DeflateStream(s, System.IO.Compression.CompressionMode.Decompress);
                    }
                    else
                    {
                        throw new NotSupportedException("Compression type not supported or stream isn't compressed");
                    }
                    return decompression;
                }

                protected override System.Threading.Tasks.Task<System.IO.Stream> CreateContentReadStreamAsync()
                {
                    return this.CreateDeflateStream();
                }

                protected override async System.Threading.Tasks.Task SerializeToStreamAsync(System.IO.Stream stream,
                    TransportContext context)
                {
                    using (var i = await this.CreateDeflateStream())
                    {
                        i.CopyTo(stream);
                    }
                }

                protected override void Dispose(bool disposing)
                {
                    _content.Dispose();
                }

                protected override bool TryComputeLength(out long length)
                {
                    // Length is reported as unknown because the decompressed size cannot be known
                    // before reading.
                    length = 0;
                    return false;
                }
            }
    }
}
