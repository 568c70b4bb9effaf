using System;
using System.Threading.Tasks;

namespace IxbeTia.Services.Interfaces
{
    /// <summary>
    /// Interface for game management
    /// Responsible for game installation, updates, and launching
    /// </summary>
    public interface IGameManager
    {
        /// <summary>
        /// Indicates whether the game is installed
        /// </summary>
        bool IsGameInstalled { get; }
        
        /// <summary>
        /// Path to the game installation directory
        /// </summary>
        string GameInstallPath { get; }
        
        /// <summary>
        /// Current installed game version
        /// </summary>
        string InstalledVersion { get; }
        
        /// <summary>
        /// Latest available game version
        /// </summary>
        string LatestVersion { get; }
        
        /// <summary>
        /// Indicates if an update is available
        /// </summary>
        bool IsUpdateAvailable { get; }
        
        /// <summary>
        /// Event triggered when download progress changes
        /// </summary>
        event EventHandler<double> DownloadProgressChanged;
        
        /// <summary>
        /// Event triggered when game status changes
        /// </summary>
        event EventHandler<string> GameStatusChanged;
        
        /// <summary>
        /// Event triggered when game is installed or update is checked
        /// </summary>
        event Action OnGameInstallationChecked;
        
        /// <summary>
        /// Checks if the game is installed and updates the status
        /// </summary>
        /// <returns>True if installed, false otherwise</returns>
        Task<bool> CheckGameInstallationAsync();
        
        /// <summary>
        /// Gets the latest available game version from the server
        /// </summary>
        /// <returns>Latest version string</returns>
        Task<string> GetLatestVersionAsync();
        
        /// <summary>
        /// Downloads and installs the game
        /// </summary>
        /// <param name="destinationPath">Path where the game should be installed</param>
        /// <returns>True if installation was successful</returns>
        Task<bool> DownloadGameAsync(string destinationPath);
        
        /// <summary>
        /// Launches the game
        /// </summary>
        /// <returns>True if the game was launched successfully</returns>
        Task<bool> LaunchGameAsync();
        
        /// <summary>
        /// Saves the game installation path for future use
        /// </summary>
        /// <param name="path">Installation path</param>
        Task SaveGamePathAsync(string path);
        
        /// <summary>
        /// Loads the saved game installation path
        /// </summary>
        /// <returns>Saved installation path</returns>
        Task<string> LoadGamePathAsync();
    }
}
