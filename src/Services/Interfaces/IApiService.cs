using System.Threading.Tasks;

namespace IxbeTia.Services.Interfaces
{
    /// <summary>
    /// Interface for API services that handle HTTP requests
    /// Responsible for fetching data from server endpoints
    /// </summary>
    public interface IApiService
    {
        /// <summary>
        /// Fetches data from the specified endpoint and deserializes it to objects of type T
        /// </summary>
        /// <typeparam name="T">The type to deserialize the response to</typeparam>
        /// <param name="endpoint">The API endpoint to fetch data from</param>
        /// <returns>Deserialized object of type T</returns>
        Task<T> FetchDataAsync<T>(string endpoint);
        
        /// <summary>
        /// Sets the authentication header for API requests
        /// </summary>
        /// <param name="token">Authentication token</param>
        void SetAuthHeader(string token);
        
        /// <summary>
        /// Clears the authentication header for API requests
        /// </summary>
        void ClearAuthHeader();
        
        /// <summary>
        /// Sends a POST request to the specified endpoint with a typed request object
        /// </summary>
        /// <typeparam name="TRequest">The type of the request object</typeparam>
        /// <typeparam name="TResponse">The type to deserialize the response to</typeparam>
        /// <param name="endpoint">The API endpoint to post data to</param>
        /// <param name="request">The typed request object to serialize as JSON and send</param>
        /// <returns>Deserialized object of type TResponse</returns>
        Task<TResponse> PostAsync<TRequest, TResponse>(string endpoint, TRequest request);
        
        /// <summary>
        /// Performs a GET request to the specified endpoint and deserializes the response
        /// </summary>
        /// <typeparam name="TResponse">The type to deserialize the response to</typeparam>
        /// <param name="endpoint">The API endpoint to fetch data from</param>
        /// <returns>Deserialized object of type TResponse</returns>
        Task<TResponse> GetAsync<TResponse>(string endpoint);
    }
}
