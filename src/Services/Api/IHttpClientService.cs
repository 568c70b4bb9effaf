using System.Net.Http;
using System.Threading.Tasks;

namespace IxbeTia.Services.Api
{
    /// <summary>
    /// Interface for a shared HTTP client that carries the authentication token
    /// </summary>
    public interface IHttpClientService
    {
        /// <summary>
        /// Sends a POST request with the given content
        /// </summary>
        Task<HttpResponseMessage> PostAsync(string url, HttpContent content);

        /// <summary>
        /// Sends a GET request
        /// </summary>
        Task<HttpResponseMessage> GetAsync(string url);

        /// <summary>
        /// Sends the token with every later request
        /// </summary>
        void SetAuthToken(string? token);

        /// <summary>
        /// Stops sending the token
        /// </summary>
        void ResetAuth();
    }
}
