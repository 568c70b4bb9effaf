/*
 * Manages the signed-in user's session: it logs in and registers against the backend, keeps the
 * session details in memory, and saves them through a per-user encrypted store so a later run can
 * restore them. LoginAsync and CheckSavedTokenAsync are the only shown paths that set the
 * logged-in state. LogoutAsync is the only one that clears it. Each of these three methods also
 * sets or clears the API service's auth header. A successful login or restore raises
 * AuthenticationChanged with true, and a completed logout raises it with false. RegisterAsync only
 * creates an account and changes no session state.
 */
using System;
using System.Threading.Tasks;
using IxbeTia.Models;
using IxbeTia.Services.Interfaces;

namespace IxbeTia.Services
{
    public class AuthService : IAuthService
    {
        private readonly IApiService _apiService;
        /// <summary>
        /// Each AuthService creates its own store. The keys below become file names in that store,
        /// so they must match between the methods that write, read and remove them.
        /// </summary>
        private readonly SecureStorageService _secureStorage;
        /// <summary>
        /// In-memory copy of the token. GetAuthTokenAsync does not read this field; it reads the
        /// stored copy.
        /// </summary>
        private string _currentToken;
        private int _currentUserId;
        private string _currentEmail;
        private string _currentFirstName;
        private string _currentLastName;
        private string _currentImage;
        
        private bool _isLoggedIn;

        /// <summary>
        /// These key names are shared by login, logout and token validation. If a name is changed,
        /// values already saved under the old name will no longer be found.
        /// </summary>
        private const string AUTH_TOKEN_KEY = "auth_token";
        private const string EMAIL_KEY = "email";
        private const string USER_ID_KEY = "user_id";
        private const string USER_FIRSTNAME_KEY = "user_firstname";
        private const string USER_LASTNAME_KEY = "user_lastname";
        private const string USER_PHONE_KEY = "user_phone";
        private const string USERNAME_KEY = "username";

        /// <summary>
        /// Current authentication status
        /// </summary>
        public bool IsLoggedIn => _isLoggedIn;
        
        /// <summary>
        /// Email of the currently logged in user
        /// </summary>
        public string CurrentEmail => _currentEmail;
        
        /// <summary>
        /// First name of the currently logged in user
        /// </summary>
        public string CurrentFirstName => _currentFirstName;
        
        /// <summary>
        /// Last name of the currently logged in user
        /// </summary>
        public string CurrentLastName => _currentLastName;
        
        /// <summary>
        /// User ID of the currently logged in user
        /// </summary>
        public int CurrentUserId => _currentUserId;
        
        /// <summary>
        /// Profile image of the currently logged in user
        /// </summary>
        public string CurrentImage => _currentImage;
        
        /// <summary>
        /// Event raised when authentication status changes
        /// </summary>
        public event EventHandler<bool> AuthenticationChanged;

        /// <summary>
        /// Creates a new instance of AuthService
        /// </summary>
        /// <param name="apiService">The API service for communication with backend</param>
        public AuthService(IApiService apiService)
        {
            // The null check happens in the constructor, so no later call needs to guard against a
            // missing API service.
            _apiService = apiService ?? throw new ArgumentNullException(nameof(apiService));
            _secureStorage = new SecureStorageService();
        }
        
        /// <summary>
        /// Validates credentials and authenticates the user
        /// </summary>
        /// <param name="email">User's email</param>
        /// <param name="password">User's password</param>
        /// <returns>True if authentication succeeded, false otherwise</returns>
        public async Task<bool> LoginAsync(string email, string password)
        {
            try
            {
                var request = new LoginRequest
                {
                    email = email,
                    password = password
                };

                // Any exception from the post, including one caused by a network failure, is
                // caught below and turned into false.
                var response = await _apiService.PostAsync<LoginRequest, LoginResponse>("auth/login", request);

                // All three parts are required. For example, a response with a token but a null
                // user returns false and saves nothing.
                if (response != null && !string.IsNullOrEmpty(response.token) && response.user != null)
                {
                    // Store the authentication data
                    await _secureStorage.SaveAsync(AUTH_TOKEN_KEY, response.token);
                    // The email is saved exactly as the caller typed it, not as the server
                    // returned it.
                    await _secureStorage.SaveAsync(EMAIL_KEY, email);
                    
                    // Store user data
                    await _secureStorage.SaveAsync(USER_ID_KEY, response.user.id.ToString());
                    // The server's full_name is saved under the first-name key, and it is what
                    // CurrentFirstName exposes.
                    await _secureStorage.SaveAsync(USER_FIRSTNAME_KEY, response.user.full_name);
                    await _secureStorage.SaveAsync(USERNAME_KEY, response.user.username);
                    await _secureStorage.SaveAsync(USER_PHONE_KEY, response.user.phone);

                    // The in-memory fields are set only after every storage write succeeds. If a
                    // write throws, the method returns false with these fields unchanged, although
                    // earlier entries may already be saved.
                    _currentUserId = response.user.id;
                    _currentFirstName = response.user.full_name;
                    _currentEmail = email;
                    _currentToken = response.token;
                    _isLoggedIn = true;

                    // The header is set so that later API calls carry the new token.
                    _apiService.SetAuthHeader(_currentToken);
                    
                    // The event is raised after all state is set, so handlers already see
                    // IsLoggedIn as true.
                    OnAuthenticationChanged(true);
                    return true;
                }

                return false;
            }
            catch(Exception ex)
            {
                // Every failure, whether from the network, deserialization or storage, is reduced
                // to false with no detail kept.
                return false;
            }
        }

        /// <summary>
        /// Returns null when no token file exists or when it cannot be decrypted, because GetAsync
        /// catches its own errors.
        /// </summary>
        public async Task<string> GetAuthTokenAsync()
        {
            return await _secureStorage.GetAsync(AUTH_TOKEN_KEY);
        }


        /// <summary>
        /// Creates a new user account
        /// </summary>
        /// <param name="email">User's email</param>
        /// <param name="password">User's password</param>
        /// <param name="fullName">User's full name</param>
        /// <param name="username">User's username (optional)</param>
        /// <param name="phoneNumber">User's phone number (optional)</param>
        /// <returns>True if registration succeeded, false otherwise</returns>
        public async Task<bool> RegisterAsync(string email, string password, string fullName, string username, string phoneNumber)
        {
            try
            {
                System.Console.WriteLine("Attempting to register user with email: " + email);
                
                var request = new RegisterRequest
                {
                    email = email,
                    password = password,
                    full_name = fullName,
                    username = username,
                    phone = phoneNumber
                };
                
                // The password is left out of this log line. The other fields are printed as
                // given.
                System.Console.WriteLine($"Register request: email={email}, fullName={fullName}, username={username}, phone={phoneNumber}");

                var response = await _apiService.PostAsync<RegisterRequest, RegisterResponse>("auth/register", request);

                // Success is judged only by a non-empty id in the response. No session is started,
                // so the caller must still log in.
                if (response != null && !string.IsNullOrEmpty(response.id))
                {
                    System.Console.WriteLine("Registration successful for user with id: " + response.id);
                    return true;
                }

                System.Console.WriteLine("Registration failed: Invalid response data");
                return false;
            }
            catch (System.Net.Http.HttpRequestException httpEx)
            {
                // HTTP errors are caught separately only so that they get their own console
                // message. Both paths return false.
                System.Console.WriteLine($"Registration HTTP error: {httpEx.Message}");
                return false;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"Registration error: {ex.Message}");
                // The inner exception is printed because wrapped errors often carry the useful
                // detail there.
                if (ex.InnerException != null)
                {
                    System.Console.WriteLine($"Inner exception: {ex.InnerException.Message}");
                }
                return false;
            }
        }

        /// <summary>
        /// Logs out the current user
        /// </summary>
        /// <returns>True if logout succeeded, false otherwise</returns>
        public async Task<bool> LogoutAsync()
        {
            try
            {
                // Clear user data
                _currentToken = null;
                // In-memory state is cleared first. If a removal below throws, the method returns
                // false with the fields already cleared, the header still set and no event raised.
                _currentEmail = null;
                _currentFirstName = null;
                _currentLastName = null;
                _currentUserId = 0;
                _currentImage = null;
                _isLoggedIn = false;

                // Clear secure storage
                await _secureStorage.RemoveAsync(AUTH_TOKEN_KEY);
                // Every key is removed, including entries that a failed token validation leaves in
                // place.
                await _secureStorage.RemoveAsync(EMAIL_KEY);
                await _secureStorage.RemoveAsync(USER_ID_KEY);
                await _secureStorage.RemoveAsync(USER_FIRSTNAME_KEY);
                await _secureStorage.RemoveAsync(USER_LASTNAME_KEY);
                await _secureStorage.RemoveAsync(USER_PHONE_KEY);
                await _secureStorage.RemoveAsync(USERNAME_KEY);

                _apiService.ClearAuthHeader();

                // Listeners are told only after storage and the header are both cleared.
                OnAuthenticationChanged(false);

                return true;
            }
            catch(Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Restores a session from the stored email and token by asking the server to validate
        /// them. On success it rebuilds the in-memory user from storage without requiring a new
        /// login.
        /// </summary>
        public async Task<bool> CheckSavedTokenAsync()
        {
            try
            { 
                // Try to load saved credentials
                var email = await _secureStorage.GetAsync(EMAIL_KEY);
                var token = await _secureStorage.GetAsync(AUTH_TOKEN_KEY);

                // Both values are needed for the validation request. If either is missing, the
                // method returns false before any header is set.
                if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(token))
                {
                    return false;
                }

                // The header is set before validating so that the request carries the token. Each
                // failure path below clears it again.
                _apiService.SetAuthHeader(token);

                try
                {
                    var request = new TokenValidationRequest
                    {
                        email = email,
                        access_token = token
                    };

                    // The email and token are sent in the body as well as the header.
                    var response = await _apiService.PostAsync<TokenValidationRequest, TokenValidationResponse>("auth/validate/token", request);

                    if (response != null && response.IsValid)
                    {
                        // Token is valid - load user data
                        var userId = await _secureStorage.GetAsync(USER_ID_KEY);
                        // A missing id becomes 0. A non-numeric value makes int.Parse throw, which
                        // falls into the inner catch and clears the saved credentials.
                        _currentUserId = int.Parse(userId ?? "0");

                        var firstName = await _secureStorage.GetAsync(USER_FIRSTNAME_KEY);
                        // A missing stored name falls back to "User", so CurrentFirstName is not
                        // null after a restore.
                        _currentFirstName = firstName ?? "User";

                        _currentEmail = email;
                        _currentToken = token;
                        _isLoggedIn = true;
                        
                        OnAuthenticationChanged(true);
                        return true;
                    }
                    else
                    {
                        // Token is invalid - clear saved credentials
                        await _secureStorage.RemoveAsync(AUTH_TOKEN_KEY);
                        await _secureStorage.RemoveAsync(EMAIL_KEY);
                        _apiService.ClearAuthHeader();
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    // API error or network issue - clear saved credentials to be safe
                    await _secureStorage.RemoveAsync(AUTH_TOKEN_KEY);
                    // Network errors are handled the same way as a rejected token, so an offline
                    // start also discards the saved login.
                    await _secureStorage.RemoveAsync(EMAIL_KEY);
                    _apiService.ClearAuthHeader();
                    return false;
                }
            }
            catch(Exception ex)
            {
                // This catch is reached only if something throws outside the validation block,
                // such as SetAuthHeader, or if a removal inside the inner catch throws.
                return false;
            }
        }

        private void OnAuthenticationChanged(bool isAuthenticated)
        {
            // Handlers run synchronously on whichever thread completed the awaited work.
            AuthenticationChanged?.Invoke(this, isAuthenticated);
        }
    }
}
