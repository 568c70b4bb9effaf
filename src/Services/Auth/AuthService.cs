using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using IxbeTia.Configuration;
using IxbeTia.Models.User;
using IxbeTia.Security;
using IxbeTia.Services.Api;
using IxbeTia.Services.Interfaces;
using IxbeTia.Utils;

namespace IxbeTia.Services.Auth
{
    /// <summary>
    /// Service for handling authentication with the API
    /// </summary>
    public class AuthService : IAuthService
    {
        private readonly IHttpClientService _httpClientService;
        private readonly ISettingsService _settingsService;
        private readonly IProfileService _profileService;
        private string _authToken;
        private string _currentUser;

        /// <summary>
        /// Gets the current authentication token
        /// </summary>
        public string AuthToken => _authToken;

        /// <summary>
        /// Gets the current authenticated user
        /// </summary>
        public string CurrentUser => _currentUser;

        // IAuthService, over the fields above: this service knows the user by email only.
        public bool IsLoggedIn => IsAuthenticated();
        public string CurrentEmail => _currentUser;
        public string CurrentFirstName => _currentUser;
        public string CurrentLastName => null;
        public string CurrentImage => null;
        public int CurrentUserId => 0;
        public event EventHandler<bool> AuthenticationChanged;
        public Task<string> GetAuthTokenAsync() => Task.FromResult(_authToken);
        public Task<bool> LogoutAsync() { Logout(); return Task.FromResult(true); }

        /// <summary>
        /// Initializes a new instance of the AuthService class
        /// </summary>
        /// <param name="httpClientService">HTTP client service</param>
        /// <param name="settingsService">Settings service</param>
        /// <param name="profileService">profile service</param>
        public AuthService(IHttpClientService httpClientService, ISettingsService settingsService, IProfileService profileService)
        {
            _httpClientService = httpClientService ?? throw new ArgumentNullException(nameof(httpClientService));
            _settingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
            _profileService = profileService ?? throw new ArgumentNullException(nameof(profileService));
        }

        /// <summary>
        /// Authenticates the user with the API
        /// </summary>
        /// <param name="email">Email</param>
        /// <param name="password">Password</param>
        /// <returns>True if login was successful, otherwise false</returns>
        public async Task<bool> LoginAsync(string email, string password)
        {
            // Every failure, including a server-supplied message, becomes an exception caught at
            // the bottom, so callers only ever get true or false and the message goes to the
            // console.
            try
            {
                var loginUrl = "https://api.accounts.example/api/auth/login";
                
                var loginData = new
                {
                    email = email,
                    password = password,
                    machineId = HardwareIdentifier.GetMachineId(),
                    platform = "Windows",
                    deviceName = Environment.MachineName
                };
                
                var json = JsonSerializer.Serialize(loginData);
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                
                var response = await _httpClientService.PostAsync(loginUrl, content);
                
                if (!response.IsSuccessStatusCode)
                {
                    var errorContent = await response.Content.ReadAsStringAsync();
                    try
                    {
                        // A non-JSON error body lands in the JsonException branch, e.g.
                        // "Authentication failed: HTTP 503". The Exception thrown just below is
                        // not a JsonException, so it passes this catch and reaches the outer one.
                        var errorResponse = JsonSerializer.Deserialize<JsonElement>(errorContent);
                        var message = errorResponse.TryGetProperty("message", out var messageProperty) 
                            ? messageProperty.GetString() 
                            : "Authentication failed";
                            
                        throw new Exception(message);
                    }
                    catch (JsonException)
                    {
                        throw new Exception($"Authentication failed: HTTP {(int)response.StatusCode}");
                    }
                }
                
                var authResponse = await JsonHelper.DeserializeFromResponseAsync<JsonElement>(response);
                
                // A 2xx reply still fails unless "success" is present and true. A non-boolean
                // value makes GetBoolean throw, which also ends as false.
                bool success = authResponse.TryGetProperty("success", out var successProperty) && successProperty.GetBoolean();
                if (!success)
                {
                    var message = authResponse.TryGetProperty("message", out var messageProperty) 
                        ? messageProperty.GetString() 
                        : "Authentication failed";
                        
                    throw new Exception(message);
                }
                
                // Get the token from the new API response format
                if (!authResponse.TryGetProperty("data", out var dataProperty) || !dataProperty.TryGetProperty("token", out var tokenProperty))
                {
                    throw new Exception("Token not found in response");
                }
                
                // The token must be on the HTTP client before any later authenticated request. A
                // JSON null here yields a null token.
                _authToken = tokenProperty.GetString();
                _httpClientService.SetAuthToken(_authToken);
                
                // Store authentication details
                _currentUser = email;
                
                // Save credentials
                _settingsService.SecureCredentialsAllowed(true);
                // Persisted so CheckSavedTokenAsync can sign the user in on the next launch.
                _settingsService.SaveCredentials(email, _authToken);
                
                // Check for subscription messages
                if (dataProperty.TryGetProperty("subscription", out var subProperty))
                {
                    // A missing "daysLeft" counts as 0, which creates no profile. Only 1 to 7 days
                    // left creates one: 3 creates one, while 0 or 10 does not.
                    var daysLeft = subProperty.TryGetProperty("daysLeft", out var daysProperty) 
                        ? daysProperty.GetInt32() 
                        : 0;
                        
                    if (daysLeft <= 7)
                    {
                        // Without "login" in data the profile id falls back to "Default".
                        var id = dataProperty.TryGetProperty("login", out var idProperty)
                           ? idProperty.GetString()
                           : "Default";
                        if (daysLeft > 0)
                        {
                            await _profileService.CreateProfileAsync(id);
                        }
                    }
                }
                
                // An exception from CreateProfileAsync is also caught below, so login reports
                // false even though the token has already been stored and saved.
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Login error: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Logs out the user and clears credentials
        /// </summary>
        public void Logout()
        {
            // Clear authentication
            _authToken = null;
            _currentUser = null;
            
            // Reset the HTTP client
            _httpClientService.ResetAuth();
            
            // Clear saved credentials
            _settingsService.ClearSavedCredentials();
        }

        /// <summary>
        /// Checks if a user is authenticated
        /// </summary>
        /// <returns>True if authenticated, otherwise false</returns>
        public bool IsAuthenticated()
        {
            // Only checks that a token is held in memory. It is not verified with the server.
            return !string.IsNullOrEmpty(_authToken);
        }

        /// <summary>
        /// Checks if a saved token exists and is valid
        /// </summary>
        /// <returns>True if a saved token is available, otherwise false</returns>
        public async Task<bool> CheckSavedTokenAsync()
        {
            // Returns false on every failure. Errors before the validation request clear the
            // stored token (outer catch).
            try
            {
                // Try to get saved credentials
                var credentials = _settingsService.LoadCredentials();
                
                if (credentials.token == null || credentials.username == null)
                {
                    return false;
                }
                
                // Check if this is an email/password entry (no token) vs token-only entry
                if (credentials.token == "TOKEN_NOT_STORED_DUE_TO_SIZE")
                {
                    // This marker means an entry has a username but no usable token, so a manual
                    // sign-in is required.
                    return false; // Need to login with email/password
                }
                
                // For API keys, we'll perform basic validation locally before trying to use it
                // API key format: should be 32 characters and only alphanumeric
                if (credentials.token.Length != 32 || !System.Text.RegularExpressions.Regex.IsMatch(credentials.token, "^[a-zA-Z0-9]+$"))
                {
                    // Invalid API key format - delete token only
                    _settingsService.ClearToken();
                    // Only the token is removed and the username stays. A token passes only with
                    // exactly 32 ASCII letters or digits, so 31 or 33 characters, or any '-',
                    // fails.
                    return false;
                }
                
                // Set the auth token and current user
                _authToken = credentials.token;
                // Set before validating because GetAsync appends _authToken to the request.
                _currentUser = credentials.username;
                _httpClientService.SetAuthToken(_authToken);
                
                try
                {
                    // Verify the token by making a validation request
                    var apiResponse = await GetAsync<ApiResponse<object>>("/api/validate");
                    
                    // If API request fails or doesn't indicate success, the token is invalid
                    if (apiResponse == null || !apiResponse.Success)
                    {
                        // The server answered but did not confirm the token, so the saved token is
                        // discarded.
                        _settingsService.ClearToken();
                        return false;
                    }
                    
                    // Token is valid
                    return true;
                }
                catch
                {
                    // If validation fails, don't clear credentials immediately, just reset the token
                    _authToken = null;
                    // A thrown error (network failure or non-2xx status) clears only the in-memory
                    // state. The saved token survives and is retried on the next launch.
                    _currentUser = null;
                    _httpClientService.ResetAuth();
                    return false;
                }
            }
            catch
            {
                _settingsService.ClearToken();
                return false;
            }
        }

        /// <summary>
        /// Gets the current user from the API
        /// </summary>
        /// <returns>Current username or null if not logged in</returns>
        public async Task<string> GetCurrentUserAsync()
        {
            try
            {
                if (!IsAuthenticated())
                {
                    return null;
                }
                
                // On success the server's reply replaces _currentUser. On any failure null is
                // returned and the previous _currentUser is kept.
                var userData = await GetAsync<string>("/api/user");
                _currentUser = userData;
                
                return _currentUser;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Registers a new user account
        /// </summary>
        /// <param name="email">User's email address</param>
        /// <param name="password">User's password</param>
        /// <param name="fullName">User's full name</param>
        /// <param name="machineId">Hardware ID of the user's device</param>
        /// <param name="phoneNumber">User's phone number</param>
        /// <returns>True if registration was successful, otherwise false</returns>
        public async Task<bool> RegisterAsync(string email, string password, string fullName, string machineId,string phoneNumber  )
        {
            try
            {
                // Same response handling as LoginAsync, and a successful registration also signs
                // in and saves the token. machineId is sent exactly as the caller passes it.
                var registerUrl = "https://api.accounts.example/api/auth/register";
                
                var registerData = new
                {
                    email = email,
                    password = password,
                    fullName = fullName,
                    machineId = machineId,
                    phoneNumber = phoneNumber,
                    platform = "Windows"
                };
                
                var json = JsonSerializer.Serialize(registerData);
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                
                var response = await _httpClientService.PostAsync(registerUrl, content);
                
                if (!response.IsSuccessStatusCode)
                {
                    var errorContent = await response.Content.ReadAsStringAsync();
                    try
                    {
                        var errorResponse = JsonSerializer.Deserialize<JsonElement>(errorContent);
                        var message = errorResponse.TryGetProperty("message", out var messageProperty) 
                            ? messageProperty.GetString() 
                            : "Registration failed";
                            
                        throw new Exception(message);
                    }
                    catch (JsonException)
                    {
                        throw new Exception($"Registration failed: HTTP {(int)response.StatusCode}");
                    }
                }
                
                var registerResponse = await JsonHelper.DeserializeFromResponseAsync<JsonElement>(response);
                
                bool success = registerResponse.TryGetProperty("success", out var successProperty) && successProperty.GetBoolean();
                if (!success)
                {
                    var message = registerResponse.TryGetProperty("message", out var messageProperty) 
                        ? messageProperty.GetString() 
                        : "Registration failed";
                        
                    throw new Exception(message);
                }
                
                // Get the token from the new API response format
                if (!registerResponse.TryGetProperty("data", out var dataProperty) || !dataProperty.TryGetProperty("token", out var tokenProperty))
                {
                    throw new Exception("Token not found in response");
                }
                
                _authToken = tokenProperty.GetString();
                _httpClientService.SetAuthToken(_authToken);
                
                // Store authentication details
                _currentUser = email;
                
                // Save credentials 
                _settingsService.SecureCredentialsAllowed(true);
                _settingsService.SaveCredentials(email, _authToken);
                
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Registration error: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Makes a GET request to the specified endpoint
        /// </summary>
        private async Task<T> GetAsync<T>(string endpoint)
        {
            // Add API key if present
            if (!string.IsNullOrEmpty(_authToken))
            {
                // Keeps the query string valid: "/api/validate" becomes "/api/validate?api_key=…",
                // "/x?a=1" becomes "/x?a=1&api_key=…".
                string separator = endpoint.Contains("?") ? "&" : "?";
                endpoint = $"{endpoint}{separator}api_key={_authToken}";
            }
            
            var response = await _httpClientService.GetAsync(endpoint);
            
            if (!response.IsSuccessStatusCode)
            {
                // Non-2xx throws so callers handle it in their catch blocks instead of
                // deserializing an error body.
                throw new Exception($"API request failed: HTTP {(int)response.StatusCode}");
            }
            
            // Use the updated Helper to handle deserialization
            return await JsonHelper.DeserializeFromResponseAsync<T>(response);
        }
    }
} 
