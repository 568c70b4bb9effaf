namespace IxbeTia.Configuration
{
    /// <summary>
    /// Interface for the saved launcher settings, among them the saved sign-in
    /// </summary>
    public interface ISettingsService
    {
        /// <summary>
        /// Allows or forbids keeping the credentials in secure storage
        /// </summary>
        void SecureCredentialsAllowed(bool allowed);

        /// <summary>
        /// Saves the user's name and token for the next start
        /// </summary>
        void SaveCredentials(string username, string token);

        /// <summary>
        /// Loads the saved user's name and token; either is null when none is saved
        /// </summary>
        (string? username, string? token) LoadCredentials();

        /// <summary>
        /// Removes the saved user's name and token
        /// </summary>
        void ClearSavedCredentials();

        /// <summary>
        /// Removes the saved token only
        /// </summary>
        void ClearToken();
    }
}
