using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace IxbeTia.Services;

/// <summary>
/// Provides secure local storage capabilities using Windows DPAPI encryption
/// </summary>
internal class SecureStorageService
{
    // Entropy for better encryption security
    private readonly string _entropy;
    
    /// <summary>
    /// Initializes a new instance of the SecureStorageService
    /// </summary>
    public SecureStorageService()
    {
        // Create a unique entropy value based on machine and user identity
        // This makes it harder for other processes/users to decrypt the data
        _entropy = Environment.MachineName + Environment.UserName;
    }
    
    /// <summary>
    /// Securely stores a string value for the specified key
    /// </summary>
    /// <param name="key">The key to store the value under</param>
    /// <param name="value">The value to store</param>
    public async Task SaveAsync(string key, string value)
    {
        await Task.Run(() =>
        {
            try
            {
                // Encrypt the value using Windows Data Protection API
                byte[] entropyBytes = Encoding.UTF8.GetBytes(_entropy);
                byte[] valueBytes = Encoding.UTF8.GetBytes(value);
                // CurrentUser scope: only the same Windows account can decrypt. A null value
                // throws in GetBytes, and SaveAsync rethrows it.
                byte[] encryptedBytes = ProtectedData.Protect(valueBytes, entropyBytes, DataProtectionScope.CurrentUser);
                
                var filePath = GetStoragePath(key);
                
                // Ensure directory exists
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                
                // Write encrypted data to file
                File.WriteAllBytes(filePath, encryptedBytes);
            }
            catch (Exception ex)
            {
                // Rethrown so callers see storage failures.
                throw;
            }
        });
    }

    /// <summary>
    /// Retrieves a securely stored value for the specified key
    /// </summary>
    /// <param name="key">The key to retrieve</param>
    /// <returns>The stored value or null if not found</returns>
    public async Task<string> GetAsync(string key)
    {
        return await Task.Run(() =>
        {
            try
            {
                var filePath = GetStoragePath(key);
                
                // A missing file and a failed decryption both give null. Callers cannot tell them
                // apart.
                if (!File.Exists(filePath))
                {
                    return null;
                }
                
                // Read encrypted data
                byte[] encryptedBytes = File.ReadAllBytes(filePath);
                
                // Decrypt using Windows Data Protection API
                byte[] entropyBytes = Encoding.UTF8.GetBytes(_entropy);
                // The entropy must match the value used when saving. After a machine or user
                // rename, decryption fails and null is returned.
                byte[] decryptedBytes = ProtectedData.Unprotect(encryptedBytes, entropyBytes, DataProtectionScope.CurrentUser);
                
                return Encoding.UTF8.GetString(decryptedBytes);
            }
            catch (Exception ex)
            {
                return null;
            }
        });
    }

    /// <summary>
    /// Removes a securely stored value for the specified key
    /// </summary>
    /// <param name="key">The key to remove</param>
    public async Task RemoveAsync(string key)
    {
        await Task.Run(() =>
        {
            try
            {
                var filePath = GetStoragePath(key);
                
                // Removing a key that was never saved does nothing.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        });
    }
    
    /// <summary>
    /// Gets the file path for storing a secure item
    /// </summary>
    private string GetStoragePath(string key)
    {
        // Store in LocalAppData/IxbeTia/SecureStorage directory
        var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        var storageDir = Path.Combine(localAppData, "IxbeTia", "SecureStorage");
        
        // The key is used as the file name, so "auth_token" becomes auth_token.dat.
        return Path.Combine(storageDir, $"{key}.dat");
    }
}
