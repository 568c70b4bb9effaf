using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace IxbeTia.Services.Authentication
{
    /// <summary>
    /// Implements secure file-based token storage with encryption
    /// </summary>
    public class FileTokenStorage : ITokenStorage
    {
        private readonly string _tokenFilePath;
        /// <summary>
        /// Must match between Encrypt and Decrypt. Changing it makes existing files decrypt to an
        /// empty token.
        /// </summary>
        private readonly byte[] _entropy = Encoding.UTF8.GetBytes("TOKEN_ENTROPY_PLACEHOLDER");

        // Token structure for serialization
        private class TokenData
        {
            public string Username { get; set; }
            public string EncryptedToken { get; set; }
            public DateTime SavedAt { get; set; }
            public string Machine { get; set; }
        }

        /// <summary>
        /// Initializes a new instance of the FileTokenStorage class
        /// </summary>
        /// <param name="tokenFilePath">Path to the token storage file</param>
        public FileTokenStorage(string tokenFilePath)
        {
            _tokenFilePath = tokenFilePath ?? throw new ArgumentNullException(nameof(tokenFilePath));
        }

        /// <summary>
        /// Saves the authentication token
        /// </summary>
        /// <param name="username">The username</param>
        /// <param name="token">The authentication token</param>
        /// <returns>True if saved successfully</returns>
        public Task<bool> SaveTokenAsync(string username, string token)
        {
            // An empty username saves nothing and leaves any existing file untouched.
            if (string.IsNullOrEmpty(username))
                return Task.FromResult(false);

            try
            {
                // Written as one line "Username|EncryptedToken|SavedAt". The username must not
                // contain '|', or the fields shift when loading.
                var tokenData = new TokenData
                {
                    Username = username,
                    EncryptedToken = string.IsNullOrEmpty(token) ? string.Empty : Encrypt(token),
                    SavedAt = DateTime.UtcNow,
                    Machine = Environment.MachineName
                };

                // Ensure directory exists
                Directory.CreateDirectory(Path.GetDirectoryName(_tokenFilePath));

                // Write token data as a delimited line
                File.WriteAllText(_tokenFilePath, $"{tokenData.Username}|{tokenData.EncryptedToken}|{tokenData.SavedAt:O}");
                return Task.FromResult(true);
            }
            catch (Exception)
            {
                return Task.FromResult(false);
            }
        }

        /// <summary>
        /// Loads the saved authentication token
        /// </summary>
        /// <returns>Tuple containing username and decrypted token</returns>
        public Task<(string username, string token)> LoadTokenAsync()
        {
            try
            {
                if (!File.Exists(_tokenFilePath))
                    return Task.FromResult((string.Empty, string.Empty));

                string tokenData = File.ReadAllText(_tokenFilePath);
                var parts = tokenData.Split('|');
                
                // Fewer than two fields counts as no saved token. Every "nothing saved" path
                // returns empty strings, never null.
                if (parts.Length < 2)
                    return Task.FromResult((string.Empty, string.Empty));

                string username = parts[0];
                string decryptedToken = string.Empty;
                
                if (!string.IsNullOrEmpty(parts[1]))
                    decryptedToken = Decrypt(parts[1]);
                
                return Task.FromResult((username, decryptedToken));
            }
            catch
            {
                return Task.FromResult((string.Empty, string.Empty));
            }
        }

        /// <summary>
        /// Clears the saved authentication token
        /// </summary>
        /// <returns>True if cleared successfully</returns>
        public Task<bool> ClearTokenAsync()
        {
            try
            {
                // A missing file still counts as cleared.
                if (File.Exists(_tokenFilePath))
                    File.Delete(_tokenFilePath);
                
                return Task.FromResult(true);
            }
            catch
            {
                return Task.FromResult(false);
            }
        }

        /// <summary>
        /// Encrypts a token using DPAPI
        /// </summary>
        private string Encrypt(string token)
        {
            // CurrentUser scope means only the same Windows user account can decrypt the token.
            byte[] encryptedBytes = ProtectedData.Protect(
                Encoding.UTF8.GetBytes(token),
                _entropy,
                DataProtectionScope.CurrentUser);

            // Base64 never contains '|', so the ciphertext cannot break the delimited line.
            return Convert.ToBase64String(encryptedBytes);
        }

        /// <summary>
        /// Decrypts a token using DPAPI
        /// </summary>
        private string Decrypt(string encryptedToken)
        {
            try
            {
                byte[] encryptedBytes = Convert.FromBase64String(encryptedToken);
                byte[] decryptedBytes = ProtectedData.Unprotect(
                    encryptedBytes,
                    _entropy,
                    DataProtectionScope.CurrentUser);

                return Encoding.UTF8.GetString(decryptedBytes);
            }
            catch
            {
                return string.Empty;
            }
        }
    }
} 
