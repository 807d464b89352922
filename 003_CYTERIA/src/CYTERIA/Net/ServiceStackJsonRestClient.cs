/*
 * Sends DTOs as JSON to a web service and turns the JSON reply into a typed object. RequestAsync
 * does the work: it builds the target URL, serializes the DTO to a JObject, and passes URL, body
 * and verb to JsonRequest.RequestStringAsync. It then deserializes the returned string into
 * TResponse. Post, Put and Delete call RequestAsync with a fixed verb and syncReply true. Get
 * builds its URL from a route alone and sends no body.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace CYTERIA.Net
{
    public class ServiceStackJsonRestClient
    {
        public bool SyncReply { get; set; }
        public string ServiceUrl { get; set; }

        private JsonSerializer _defaultSerializer;

        public ServiceStackJsonRestClient(string serviceUrl)
        {
            ServiceUrl = serviceUrl;
            // Null values are included, so every null property of a DTO is sent as an explicit
            // JSON null rather than left out.
            _defaultSerializer = JsonSerializer.Create(new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Include
            });
        }

        protected string getFullUrl(string relativeUrl)
        {
            // Trimming both sides leaves exactly one slash at the join: a base ending in "/api/"
            // with route "/hello" gives ".../api/hello", and so does a base without the slash with
            // route "hello".
            var url = ServiceUrl.TrimEnd('/') + '/' + relativeUrl.TrimStart('/');
            return url;
        }

        public async Task<TResponse> RequestAsync<TResponse>(object dto, string method = "POST", string route = "", bool syncReply = true) where TResponse : new()
        {
            string url = "";
            if (!string.IsNullOrEmpty(route))
            {
                url = getFullUrl(route);
            }
            else
            {
                // With no route, the path comes from the DTO's runtime class name: a DTO of class
                // Hello with syncReply true gives "/json/syncreply/Hello", and with false gives
                // "/json/asynconeway/Hello".
                url = getFullUrl(string.Format("/json/{0}/{1}", syncReply ? "syncreply" : "asynconeway", dto.GetType().Name));
            }

            var data = JObject.FromObject(dto, _defaultSerializer);

            var sResponse = await JsonRequest.RequestStringAsync(url, data, method);
            // The response string is parsed on a thread-pool thread rather than on the caller's
            // continuation.
            var response = await Task.Run(() => JsonConvert.DeserializeObject<TResponse>(sResponse));
            return response;
        }
        public async Task<TResponse> Get<TResponse>(string route) where TResponse : new()
        {
            var url = getFullUrl(route);
            // A GET carries no request body, so null is passed in place of the serialized DTO.
            var sResponse = await JsonRequest.RequestStringAsync(url, null, "GET");
            var response = await Task.Run(() => JsonConvert.DeserializeObject<TResponse>(sResponse));
            return response;
        }
        public async Task<TResponse> Post<TResponse>(object dto, string route = "") where TResponse : new()
        {
            var response = await RequestAsync<TResponse>(dto, "POST", route, true);
            return response;
        }
        public async Task<TResponse> Delete<TResponse>(object dto, string route = "") where TResponse : new()
        {
            var response = await RequestAsync<TResponse>(dto, "DELETE", route, true);
            return response;
        }
        public async Task<TResponse> Put<TResponse>(object dto, string route = "") where TResponse : new()
        {
            var response = await RequestAsync<TResponse>(dto, "PUT", route, true);
            return response;
        }
    }
}
