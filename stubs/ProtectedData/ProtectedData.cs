// Stand-in for Windows DPAPI, for running the launcher's services on Linux. Not the real DPAPI:
// data is sealed with AES-GCM under a random key kept in a per-user key file, mixed with the
// scope and the caller's entropy, so only the same user with the same entropy can unprotect it.
using System.IO;

namespace System.Security.Cryptography
{
    public enum DataProtectionScope
    {
        CurrentUser,
        LocalMachine
    }

    public static class ProtectedData
    {
        private const int NonceSize = 12;
        private const int TagSize = 16;

        public static byte[] Protect(byte[] userData, byte[]? optionalEntropy, DataProtectionScope scope)
        {
            byte[] nonce = RandomNumberGenerator.GetBytes(NonceSize);
            byte[] result = new byte[NonceSize + TagSize + userData.Length];
            using var aes = new AesGcm(DeriveKey(optionalEntropy, scope), TagSize);
            aes.Encrypt(nonce, userData, result.AsSpan(NonceSize + TagSize), result.AsSpan(NonceSize, TagSize));
            nonce.CopyTo(result, 0);
            return result;
        }

        /// <summary>
        /// Throws CryptographicException when the data was sealed for another user, scope or entropy,
        /// or was altered.
        /// </summary>
        public static byte[] Unprotect(byte[] encryptedData, byte[]? optionalEntropy, DataProtectionScope scope)
        {
            if (encryptedData.Length < NonceSize + TagSize)
            {
                throw new CryptographicException("The data is not protected data.");
            }

            byte[] result = new byte[encryptedData.Length - NonceSize - TagSize];
            using var aes = new AesGcm(DeriveKey(optionalEntropy, scope), TagSize);
            aes.Decrypt(encryptedData.AsSpan(0, NonceSize), encryptedData.AsSpan(NonceSize + TagSize),
                encryptedData.AsSpan(NonceSize, TagSize), result);
            return result;
        }

        private static byte[] DeriveKey(byte[]? entropy, DataProtectionScope scope)
        {
            byte[] context = [(byte)scope, .. entropy ?? []];
            return HMACSHA256.HashData(UserKey(), context);
        }

        /// <summary>
        /// The user's random key, made on first use in the user's local data folder
        /// </summary>
        private static byte[] UserKey()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                Environment.SpecialFolderOption.Create), "ProtectedData", "user.key");
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                File.WriteAllBytes(path, RandomNumberGenerator.GetBytes(32));
            }

            return File.ReadAllBytes(path);
        }
    }
}
