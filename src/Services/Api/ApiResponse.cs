namespace IxbeTia.Services.Api
{
    /// <summary>
    /// Envelope of an API reply whose payload is of type T
    /// </summary>
    public class ApiResponse<T>
    {
        /// <summary>
        /// Whether the server carried out the request
        /// </summary>
        public bool Success { get; set; }
    }
}
