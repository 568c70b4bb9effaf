using System;

namespace IxbeTia.Configuration
{
    /// <summary>
    /// Where the launcher finds its back-end API
    /// </summary>
    public static class ApiSettings
    {
        /// <summary>
        /// Base address of the API: the IXBETIA_API_URL environment variable, else the public server.
        /// It ends with '/', so endpoints such as "auth/login" resolve under it.
        /// </summary>
        public static string BaseUrl =>
            Environment.GetEnvironmentVariable("IXBETIA_API_URL") ?? "https://api.accounts.example/api/";
    }
}
