/*
 * Installs, checks and launches a game from a folder the user chooses. That folder path is saved
 * to a JSON settings file in the roaming app-data folder. CheckGameInstallationAsync reads the
 * saved path, looks for the executable and version.txt, and compares the installed version with
 * the one the API reports. DownloadGameAsync saves the path, downloads a zip to a temporary file,
 * extracts it, and writes version.txt. LaunchGameAsync requires an installed game, no running
 * download and a logged-in user, and passes the stored email and token to the game as arguments.
 * Status changes are reported as text through GameStatusChanged.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using IxbeTia.Models;
using IxbeTia.Services.Interfaces;

namespace IxbeTia.Services;

public class GameManager : IGameManager
{
    private readonly IApiService _apiService;
    private readonly IFileDownloader _fileDownloader;
    private readonly IAuthService _authService;
    private readonly string _settingsPath;
    private string _gameInstallPath;
    private string _installedVersion;
    private string _latestVersion;
    /// <summary>
    /// Set for the whole of DownloadGameAsync. It rejects a second download and blocks launching
    /// until the first one finishes.
    /// </summary>
    private bool _downloadInProgress;

    public event Action? OnGameInstallationChecked;
    public bool IsGameInstalled { get; private set; }
    public string GameInstallPath => _gameInstallPath;
    public string InstalledVersion => _installedVersion;
    public string LatestVersion => _latestVersion;
    /// <summary>
    /// Versions are compared numerically, so "1.2.0" is older than "1.10.0" and the result is true.
    /// When either string does not parse, the fallback compares plain text: "1" throws because
    /// Version needs at least two parts, so "1" against "1.0" counts as an update.
    /// </summary>
    public bool IsUpdateAvailable
    {
        get
        {
            // No update is reported until both versions are known. An install without a
            // version.txt therefore never shows an update.
            if (string.IsNullOrEmpty(_installedVersion) || string.IsNullOrEmpty(_latestVersion))
            {
                return false;
            }

            try
            {
                var currentVersion = new Version(_installedVersion);
                var latestVersion = new Version(_latestVersion);
                return currentVersion.CompareTo(latestVersion) < 0;
            }
            catch (Exception ex) when (ex is FormatException or ArgumentException or OverflowException)
            {
                // A version that doesn't parse, such as "Unknown" when the server can't be reached,
                // takes a simple string comparison
                return _installedVersion != _latestVersion;
            }
        }
    }
    
    public event EventHandler<double> DownloadProgressChanged;
    public event EventHandler<string> GameStatusChanged;

    private readonly string _gameExeName = "IxmeRix.exe"; 
    private readonly string _versionFileName = "version.txt";

    public GameManager(IApiService apiService, IFileDownloader fileDownloader, IAuthService authService)
    {
        _apiService = apiService ?? throw new ArgumentNullException(nameof(apiService));
        _fileDownloader = fileDownloader ?? throw new ArgumentNullException(nameof(fileDownloader));
        
        var appDataFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "IxmeRix");
        
        _settingsPath = Path.Combine(appDataFolder, "settings.json");
        _authService = authService ?? throw new ArgumentNullException(nameof(authService));

        // The downloader's progress is re-raised with this manager as the sender, so subscribers
        // never need to reference the downloader itself.
        _fileDownloader.ProgressChanged += (sender, progress) => {
            DownloadProgressChanged?.Invoke(this, progress);
        };
    }
    
    /// <summary>
    /// Checks if the game is installed by verifying executable exists in the install path
    /// </summary>
    /// <returns>True if game is installed, false otherwise</returns>
    public async Task<bool> CheckGameInstallationAsync()
    {
        try
        {
            // The install path is reloaded from disk on every check, replacing any value kept in
            // memory.
            _gameInstallPath = await LoadGamePathAsync();
            
            // This branch returns without raising OnGameInstallationChecked, which fires only once
            // a saved path exists.
            if (string.IsNullOrEmpty(_gameInstallPath))
            {
                IsGameInstalled = false;
                GameStatusChanged?.Invoke(this, "Game not installed");

                return false;
            }

            var gameExePath = Path.Combine(_gameInstallPath, _gameExeName);
            // An install counts as present only if the executable exists. A folder holding nothing
            // but version.txt reports as not installed.
            IsGameInstalled = File.Exists(gameExePath);
            
            var versionFilePath = Path.Combine(_gameInstallPath, _versionFileName);
            if (File.Exists(versionFilePath))
            {
                // If version.txt is missing, _installedVersion keeps whatever value it had before.
                _installedVersion = await File.ReadAllTextAsync(versionFilePath);
            }
            
            // The latest version is fetched even when the game is missing. It becomes "Unknown"
            // when the API call fails.
            _latestVersion = await GetLatestVersionAsync();

            if (IsGameInstalled)
            {
                if (IsUpdateAvailable)
                {
                    GameStatusChanged?.Invoke(this, "Update available: " + _latestVersion);
                }
                else
                {
                    GameStatusChanged?.Invoke(this, "Game installed");
                }
            }
            else
            {
                GameStatusChanged?.Invoke(this, "Game not installed");
            }
            
            OnGameInstallationChecked?.Invoke();
            
            return IsGameInstalled;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error checking game installation: {ex.Message}");
            GameStatusChanged?.Invoke(this, "Error checking game installation");

            // On error, IsGameInstalled and the version fields may already hold partial results
            // from this check.
            return false;
        }
    }
    
    /// <summary>
    /// Gets information about the latest available game version from the API
    /// </summary>
    /// <returns>Latest version string</returns>
    public async Task<string> GetLatestVersionAsync()
    {
        try
        {            
            // Fetch game information from the API
            var gameInfo = await _apiService.FetchDataAsync<GameInfo>("game-info");
            // A null response or a null version both become "Unknown", which IsUpdateAvailable
            // then handles through its text comparison.
            return gameInfo?.Version ?? "Unknown";
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error getting latest game version: {ex.Message}");
            return "Unknown";
        }
    }
    
    /// <summary>
    /// Downloads the game files from API
    /// </summary>
    /// <param name="destinationPath">Path where game should be installed</param>
    /// <returns>True if download and installation succeeded</returns>
    public async Task<bool> DownloadGameAsync(string destinationPath)
    {
        // A concurrent call returns false at once without raising any status event.
        if (_downloadInProgress)
        {
            return false;
        }
        
        _downloadInProgress = true;
        
        try
        {
            _gameInstallPath = destinationPath;
            
            // The path is saved before downloading, so a later check looks in this folder even if
            // the download fails. SaveGamePathAsync never throws, so a failed save does not stop
            // the download.
            await SaveGamePathAsync(destinationPath);
            
            // Fetch game information from the API
            var gameInfo = await _apiService.FetchDataAsync<GameInfo>("game-info");

            if (gameInfo == null || string.IsNullOrEmpty(gameInfo.DownloadUrl))
            {
                GameStatusChanged?.Invoke(this, "Failed to get download URL");
                return false;
            }

            GameStatusChanged?.Invoke(this, "Downloading game...");

            // A GUID in the file name keeps separate downloads from sharing a temporary file.
            var tempZipPath = Path.Combine(
                Path.GetTempPath(),
                $"ixmerix_game_{Guid.NewGuid()}.zip");
            
            var downloadResult = await _fileDownloader.DownloadFileAsync(
                gameInfo.DownloadUrl,
                tempZipPath);
            
            if (!downloadResult)
            {
                GameStatusChanged?.Invoke(this, "Download failed. Check the logs for more details.");
                return false;
            }

            GameStatusChanged?.Invoke(this, "Extracting game files...");
            
            await Task.Run(() =>
            {
                try
                {
                    // The true argument overwrites existing files, so installing over an older
                    // version replaces its files in place.
                    System.IO.Compression.ZipFile.ExtractToDirectory(tempZipPath, destinationPath, true);
                }
                finally
                {
                    // The zip is deleted whether or not extraction succeeds. An error from
                    // extraction still reaches the catch blocks below.
                    File.Delete(tempZipPath);
                }
            });
            
            var versionFilePath = Path.Combine(destinationPath, _versionFileName);
            // version.txt is written after extraction, so it overrides any version.txt that came
            // inside the zip.
            await File.WriteAllTextAsync(versionFilePath, gameInfo.Version);
            
            _installedVersion = gameInfo.Version;
            IsGameInstalled = true;
            
            GameStatusChanged?.Invoke(this, "Game installed successfully");
            return true;
        }
        catch (HttpRequestException httpEx)
        {
            Console.WriteLine($"HTTP request error downloading game: {httpEx.Message}");
            GameStatusChanged?.Invoke(this, "Download error: " + httpEx.Message);

            return false;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error downloading game: {ex.Message}");
            GameStatusChanged?.Invoke(this, "Download error: " + ex.Message);

            return false;
        }
        finally
        {
            // The flag is cleared on every exit, including the early returns above.
            _downloadInProgress = false;
        }
    }
    
    /// <summary>
    /// Launches the game executable
    /// </summary>
    /// <returns>True if game was successfully launched</returns>
    public async Task<bool> LaunchGameAsync()
    {
        // The checks run in this order: installed, no download, not already running, logged in,
        // token present. Each one returns false on failure.
        if (!IsGameInstalled)
        {
            GameStatusChanged?.Invoke(this, "Game not installed");
            return false;
        }
            
        // Check if a download is in progress
        if (_downloadInProgress)
        {
            MessageBox.Show(
                "A download is currently in progress. Please wait for it to complete before launching the game.",
                "Download in Progress",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
            
            return false;
        }

        try
        {
            var existingGames = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(_gameExeName));
            
            // If the game is running, the user may close it, but the method returns false either
            // way, so launching takes a second call.
            if (existingGames.Length > 0)
            {
                var result = MessageBox.Show(
                    "The game is already running. Would you like to close it?",
                    "Game Running",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);
                
                if (result == MessageBoxResult.Yes)
                {
                    foreach (var process in existingGames)
                    {
                        try
                        {
                            process.Kill();
                            // The method waits for each killed process to exit, so a later launch
                            // does not find it still running.
                            process.WaitForExit();
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(
                                $"Failed to close the game: {ex.Message}",
                                "Error",
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
                        }
                    }
                }
                
                return false;
            }
            
            var gameExePath = Path.Combine(_gameInstallPath, _gameExeName);
            
            if (!_authService.IsLoggedIn)
            {
                MessageBox.Show(
                    "You need to be logged in to play the game",
                    "Login Required",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                
                return false;
            }
            
            // A null email is passed as an empty string so that the argument pairs keep their
            // positions.
            var userEmail = _authService.CurrentEmail;
            // The token is read from encrypted storage rather than from AuthService's memory, so
            // an empty result means the stored copy is gone.
            string authToken = await _authService.GetAuthTokenAsync();

            if (string.IsNullOrEmpty(authToken))
            {
                MessageBox.Show(
                    "Unable to retrieve authentication token. Please log in again.",
                    "Authentication Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                
                return false;
            }
            
            GameStatusChanged?.Invoke(this, "Launching game with user credentials");
            
            await Task.Run(() =>
            {
                using var process = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = gameExePath,
                        WorkingDirectory = _gameInstallPath, // Set working directory to game folder
                        ArgumentList = { "email", userEmail ?? string.Empty, "authToken", authToken } // Pass command line arguments
                    }
                };

                // The Process object is disposed right after Start. The game keeps running, and
                // this manager keeps no handle to it.
                process.Start();
            });
            
            GameStatusChanged?.Invoke(this, "Game launched");
            return true;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error launching game: {ex.Message}");
            GameStatusChanged?.Invoke(this, $"Launch error: {ex.Message}");
            return false;
        }
    }
    
    /// <summary>
    /// Saves the game installation path to persistent storage
    /// </summary>
    /// <param name="path">The game installation path to save</param>
    public async Task SaveGamePathAsync(string path)
    {
        try
        {
            // Ensure the directory exists
            var directory = Path.GetDirectoryName(_settingsPath);
            // The folder is created on first save, because the roaming app-data subfolder may not
            // exist yet.
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            
            // Create the settings object
            var settings = new SettingsModel { GamePath = path };
            
            // Serialize and save to file
            var options = new JsonSerializerOptions { WriteIndented = true };
            var json = JsonSerializer.Serialize(settings, options);
            
            await File.WriteAllTextAsync(_settingsPath, json);
        }
        catch (Exception ex)
        {
            // Log the error but don't throw - this is not critical functionality
            Console.WriteLine($"Error saving game path: {ex.Message}");
        }
    }

    /// <summary>
    /// Loads the game installation path from persistent storage
    /// </summary>
    /// <returns>The saved game installation path or null if not found</returns>
    public async Task<string?> LoadGamePathAsync()
    {
        try
        {            
            // Check if the settings file exists
            if (!File.Exists(_settingsPath))
            {
                return null;
            }
            
            // Read and deserialize the settings
            var json = await File.ReadAllTextAsync(_settingsPath);
            // A missing file, malformed JSON or a missing GamePath all lead to null, which the
            // installation check treats as not installed.
            var settings = JsonSerializer.Deserialize<SettingsModel>(json);
            
            return settings?.GamePath;
        }
        catch (Exception ex)
        {
            // Log the error but don't throw - return null instead
            Console.WriteLine($"Error loading game path: {ex.Message}");
            return null;
        }
    }
}
