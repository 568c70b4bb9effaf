namespace IxbeTia.Services.Interfaces
{
    /// <summary>
    /// Interface for browser-related operations
    /// Responsible for opening URLs and browser interactions
    /// </summary>
    public interface IBrowserService
    {
        /// <summary>
        /// Opens the specified URL in the default browser
        /// </summary>
        /// <param name="url">URL to open</param>
        void OpenUrl(string url);
    }
}
