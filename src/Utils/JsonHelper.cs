using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace IxbeTia.Utils
{
    /// <summary>
    /// JSON helpers shared by the API clients
    /// </summary>
    public static class JsonHelper
    {
        /// <summary>
        /// camelCase names, read case-insensitively
        /// </summary>
        private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web);

        /// <summary>
        /// Reads the body of a response as JSON
        /// </summary>
        /// <typeparam name="T">The type to deserialize the body to</typeparam>
        /// <param name="response">The HTTP response</param>
        /// <returns>Deserialized object of type T</returns>
        public static async Task<T> DeserializeFromResponseAsync<T>(HttpResponseMessage response)
        {
            var stream = await response.Content.ReadAsStreamAsync();
            return (await JsonSerializer.DeserializeAsync<T>(stream, Options))!;
        }
    }
}
