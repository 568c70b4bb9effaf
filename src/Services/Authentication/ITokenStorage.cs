using System.Threading.Tasks;

namespace IxbeTia.Services.Authentication
{
    /// <summary>
    /// Interface for keeping the authentication token between starts
    /// </summary>
    public interface ITokenStorage
    {
        /// <summary>
        /// Saves the token of the given user
        /// </summary>
        /// <returns>True if saved successfully</returns>
        Task<bool> SaveTokenAsync(string username, string token);

        /// <summary>
        /// Loads the saved user and token; empty strings when none is saved
        /// </summary>
        Task<(string username, string token)> LoadTokenAsync();

        /// <summary>
        /// Removes the saved token
        /// </summary>
        /// <returns>True if cleared successfully</returns>
        Task<bool> ClearTokenAsync();
    }
}
