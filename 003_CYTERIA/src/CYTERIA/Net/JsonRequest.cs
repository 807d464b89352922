using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace CYTERIA.Net
{
    public static class JsonRequest
    {
        static readonly HttpClient s_client = new HttpClient();

        /// <summary>
        /// Sends the JSON body (none when data is null) with the given method and returns the
        /// response text; a failed status throws.
        /// </summary>
        public static async Task<string> RequestStringAsync(string url, JObject data, string method)
        {
            using (var request = new HttpRequestMessage(new HttpMethod(method), url))
            {
                if (data != null)
                    request.Content = new StringContent(data.ToString(), Encoding.UTF8, "application/json");
                using (var response = await s_client.SendAsync(request))
                {
                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsStringAsync();
                }
            }
        }
    }
}
