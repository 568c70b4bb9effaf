using System;

namespace IxbeTia.Services.Interfaces
{
    /// <summary>
    /// Interface for connection services
    /// Responsible for checking internet connection status
    /// </summary>
    public interface IConnectionService
    {
        /// <summary>
        /// Indicates whether there is an internet connection
        /// </summary>
        bool IsConnected { get; }
        
        /// <summary>
        /// Event triggered when connection status changes
        /// </summary>
        event EventHandler<bool> ConnectionStatusChanged;
        
        /// <summary>
        /// Manually checks the connection status
        /// </summary>
        void CheckConnection();
        
        /// <summary>
        /// Retries checking the connection
        /// </summary>
        void RetryConnection();
    }
}
