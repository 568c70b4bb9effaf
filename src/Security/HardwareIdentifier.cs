using System;
using System.Security.Cryptography;
using System.Text;

namespace IxbeTia.Security
{
    /// <summary>
    /// Identifies the machine the launcher runs on
    /// </summary>
    public static class HardwareIdentifier
    {
        /// <summary>
        /// A stable id of this machine: the SHA-256 hash of its name, in hex
        /// </summary>
        public static string GetMachineId()
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName)));
        }
    }
}
