using System;
using System.Threading.Tasks;

namespace IxbeTia.Services.Interfaces
{
    /// <summary>
    /// Interface for authentication services
    /// Responsible for login, logout, and managing authentication state
    /// </summary>
    public interface IAuthService
    {
        /// <summary>
        /// Indicates whether the user is currently logged in
        /// </summary>
        bool IsLoggedIn { get; }
        
        /// <summary>
        /// The current user's email
        /// </summary>
        string CurrentEmail { get; }
        
        /// <summary>
        /// The current user's first name
        /// </summary>
        string CurrentFirstName { get; }
        
        /// <summary>
        /// The current user's last name
        /// </summary>
        string CurrentLastName { get; }
        
        /// <summary>
        /// The current user's image URL
        /// </summary>
        string CurrentImage { get; }
        
        /// <summary>
        /// The current user's ID
        /// </summary>
        int CurrentUserId { get; }
        
        /// <summary>
        /// Logs in a user with the provided credentials
        /// </summary>
        /// <param name="email">User's email</param>
        /// <param name="password">User's password</param>
        /// <returns>True if login was successful, false otherwise</returns>
        Task<bool> LoginAsync(string email, string password);
        
        /// <summary>
        /// Logs out the current user
        /// </summary>
        Task<bool> LogoutAsync();
        
        /// <summary>
        /// Checks if the user has a saved token and logs in automatically
        /// </summary>
        /// <returns>True if auto-login was successful, false otherwise</returns>
        Task<bool> CheckSavedTokenAsync();
        
        /// <summary>
        /// Event triggered when authentication state changes
        /// </summary>
        event EventHandler<bool> AuthenticationChanged;
        
        /// <summary>
        /// Registers a new user account.
        /// </summary>
        /// <param name="email">User's email</param>
        /// <param name="password">User's password</param>
        /// <param name="fullName">User's full name</param>
        /// <param name="username">User's username</param>
        /// <param name="phoneNumber">User's phone number</param>
        /// <returns>True if registration was successful</returns>
        Task<bool> RegisterAsync(string email, string password, string fullName, string username, string phoneNumber);
    
        /// <summary>
        /// Gets the authentication token for API requests
        /// </summary>
        /// <returns>The authentication token or empty string if not logged in</returns>
        Task<string> GetAuthTokenAsync();
    }
}
