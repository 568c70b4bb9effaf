/*
 * Shows the game's install path and versions from the injected IGameManager, and lets the user
 * pick a new path, move the installed files or uninstall the game. Move and uninstall run between
 * ShowProgress and HideProgress. These set the shared _isOperationInProgress flag that the buttons
 * check, and they drive a timed ellipsis and an animated progress bar. File work runs on Task.Run,
 * and UI updates are sent back through the Dispatcher. Results go out through OperationCompleted,
 * and OnClose asks the host to close the popup.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Win32;
using IxbeTia.Services.Interfaces;

namespace IxbeTia.UI
{
    public partial class SettingsPopup : UserControl
    {
        private readonly IGameManager _gameManager;
        /// <summary>
        /// ShowProgress sets this flag and HideProgress clears it. While it is true, the path, move
        /// and uninstall handlers return at once, and closing is refused with a warning.
        /// </summary>
        private bool _isOperationInProgress;
        /// <summary>
        /// Ticks every 300 ms, but only between ShowProgress and HideProgress.
        /// </summary>
        private DispatcherTimer _animationTimer;
        /// <summary>
        /// Cycles from 0 to 3 and is never reset, so a new operation's ellipsis picks up where the
        /// last one stopped.
        /// </summary>
        private int _animationDotCount;
        
        /// <summary>
        /// Raised from the close button when no operation is running, and after a successful
        /// uninstall.
        /// </summary>
        public event EventHandler OnClose;
        public event EventHandler<OperationCompletedEventArgs> OperationCompleted;

        /// <summary>
        /// The base text that each tick appends dots to. While it is empty, a tick leaves
        /// ProgressStatusText unchanged.
        /// </summary>
        private string _currentOperationStatus = "";

        public SettingsPopup(IGameManager gameManager)
        {
            InitializeComponent();
            
            _gameManager = gameManager ?? throw new ArgumentNullException(nameof(gameManager));
            
            // Configure animation timer for dot ellipsis
            _animationTimer = new DispatcherTimer();
            _animationTimer.Interval = TimeSpan.FromMilliseconds(300);
            _animationTimer.Tick += AnimationTimer_Tick;
        }
        
        private void AnimationTimer_Tick(object sender, EventArgs e)
        {
            // Ellipsis animation
            _animationDotCount = (_animationDotCount + 1) % 4;
            // The count steps 1, 2, 3, 0 on successive ticks, so the text shows one, two, three
            // and then no dots.
            string dots = new string('.', _animationDotCount);
            
            if (!string.IsNullOrEmpty(_currentOperationStatus))
            {
                ProgressStatusText.Text = _currentOperationStatus + dots;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateUI();
        }

        private void UpdateUI()
        {
            // The path and installed version are shown only when the manager reports the game as
            // installed. A null latest version is shown as "Unknown".
            InstallPathText.Text = _gameManager.IsGameInstalled ? _gameManager.GameInstallPath : "Not installed";
            InstalledVersionText.Text = _gameManager.IsGameInstalled ? _gameManager.InstalledVersion : "Not installed";
            LatestVersionText.Text = _gameManager.LatestVersion ?? "Unknown";
            
            // Only enable certain buttons if game is installed
            MoveGameButton.IsEnabled = _gameManager.IsGameInstalled;
            UninstallButton.IsEnabled = _gameManager.IsGameInstalled;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing is refused mid-operation so the popup cannot go away while files are being
            // copied or deleted in the background.
            if (_isOperationInProgress)
            {
                MessageBox.Show("An operation is in progress. Please wait for it to complete.", 
                    "Operation in Progress", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            
            OnClose?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// With no game installed, this only saves and shows the chosen folder, then checks whether
        /// that folder already holds the game. Otherwise the user chooses between moving the files
        /// or just repointing the saved path.
        /// </summary>
        private async void ChangePathButton_Click(object sender, RoutedEventArgs e)
        {
            if (_isOperationInProgress)
                return;
                
            // Open folder dialog
            var dialog = new OpenFolderDialog
            {
                Title = "Select Game Installation Folder"
            };
            
            if (dialog.ShowDialog() == true)
            {
                if (!_gameManager.IsGameInstalled)
                {
                    // No game installed, simply save the new path
                    await _gameManager.SaveGamePathAsync(dialog.FolderName);
                    InstallPathText.Text = dialog.FolderName;
                    if (await _gameManager.CheckGameInstallationAsync())
                    {
                        // The folder already holds the game, so the popup shows it as installed.
                        UpdateUI();
                    }
                    // Returning here skips the installation check at the end of the method, since
                    // this branch has already run its own.
                    return;
                }
                
                // Ask if user wants to move existing game files
                var result = MessageBox.Show(
                    "Do you want to move the existing game files to the new location?",
                    "Move Game Files",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);
                    
                if (result == MessageBoxResult.Yes)
                {
                    // MoveGameFiles saves the new path itself, and only after the copy succeeds.
                    await MoveGameFiles(_gameManager.GameInstallPath, dialog.FolderName);
                }
                else
                {
                    // Just update the path (user will need to manage files separately)
                    await _gameManager.SaveGamePathAsync(dialog.FolderName);
                    UpdateUI();
                }
            }
            // Also runs when the dialog was cancelled. Its result is not used here.
            await _gameManager.CheckGameInstallationAsync();
        }

        private async void MoveGameButton_Click(object sender, RoutedEventArgs e)
        {
            if (_isOperationInProgress || !_gameManager.IsGameInstalled)
                return;
                
            // Open folder dialog
            var dialog = new OpenFolderDialog
            {
                Title = "Select New Location for Game Files"
            };
            
            if (dialog.ShowDialog() == true)
            {
                await MoveGameFiles(_gameManager.GameInstallPath, dialog.FolderName);
            }
        }

        private async void UninstallButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is deleted unless the popup is idle, the game is installed and the user
            // answers Yes.
            if (_isOperationInProgress || !_gameManager.IsGameInstalled)
                return;
                
            var result = MessageBox.Show(
                "Are you sure you want to uninstall the game? This will delete all game files.",
                "Confirm Uninstall",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);
                
            if (result == MessageBoxResult.Yes)
            {
                await UninstallGame();
            }
        }

        /// <summary>
        /// Copies the installation, saves the new path, then deletes the source. Any exception ends
        /// in an error box and a failed OperationCompleted.
        /// </summary>
        private async Task MoveGameFiles(string sourcePath, string destinationPath)
        {
            try
            {
                ShowProgress("Moving game files");

                // A destination inside the install folder would be deleted with the source below.
                string sourceRoot = Path.TrimEndingDirectorySeparator(Path.GetFullPath(sourcePath)) + Path.DirectorySeparatorChar;
                // Both paths are made absolute and given one trailing separator before the prefix
                // test. So D:\Game2 is not taken as inside D:\Game, because the roots are D:\Game\
                // and D:\Game2\. A destination equal to the source is rejected, and the comparison
                // ignores case.
                string destinationRoot = Path.TrimEndingDirectorySeparator(Path.GetFullPath(destinationPath)) + Path.DirectorySeparatorChar;
                if (destinationRoot.StartsWith(sourceRoot, StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidOperationException("The new location cannot be inside the current game folder.");
                }
                
                // Create the destination folder if it doesn't exist
                if (!Directory.Exists(destinationPath))
                {
                    Directory.CreateDirectory(destinationPath);
                }
                
                // Count total files for progress tracking
                int totalFiles = Directory.GetFiles(sourcePath, "*", SearchOption.AllDirectories).Length;
                int filesMoved = 0;
                
                // Copy files to new location
                await Task.Run(() =>
                {
                    // Directories are created first so each File.Copy has its target folder. Each
                    // destination path is made by replacing the source path text with the
                    // destination path.
                    foreach (string dirPath in Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories))
                    {
                        Directory.CreateDirectory(dirPath.Replace(sourcePath, destinationPath));
                    }
                    
                    foreach (string filePath in Directory.GetFiles(sourcePath, "*", SearchOption.AllDirectories))
                    {
                        string destFile = filePath.Replace(sourcePath, destinationPath);
                        // Overwrite is on, so files already at the destination under the same
                        // relative path are replaced.
                        File.Copy(filePath, destFile, true);
                        
                        filesMoved++;
                        
                        // Update progress
                        double progress = (double)filesMoved / totalFiles;
                        // Controls can only be touched on the dispatcher thread. Invoke blocks
                        // this worker until the update is done.
                        Dispatcher.Invoke(() => UpdateProgress(progress));
                    }
                });
                
                // Update the game path in the game manager
                await _gameManager.SaveGamePathAsync(destinationPath);

                // Notify the user about the progress
                UpdateProgressStatus("Removing original files");
                
                // Delete the original files
                await Task.Run(() =>
                {
                    try
                    {
                        // A failed delete only warns. The move is still reported as successful,
                        // and the saved path already names the destination.
                        Directory.Delete(sourcePath, true);
                    }
                    catch (Exception ex)
                    {
                        Dispatcher.Invoke(() => 
                        {
                            MessageBox.Show($"Could not delete original files: {ex.Message}", 
                                "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        });
                    }
                });
                
                HideProgress();
                
                // Notify about successful operation
                OperationCompleted?.Invoke(this, new OperationCompletedEventArgs(
                    OperationType.Move, true, "Game files moved successfully"));

                UpdateUI();
            }
            catch (Exception ex)
            {
                // Errors raised before the delete step land here, so the source folder is left in
                // place.
                HideProgress();
                MessageBox.Show($"Error moving game files: {ex.Message}", 
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    
                OperationCompleted?.Invoke(this, new OperationCompletedEventArgs(
                    OperationType.Move, false, $"Error: {ex.Message}"));
            }

        }

        /// <summary>
        /// Deletes the whole install folder. On success it reports the result and then asks the
        /// host to close; on failure the popup stays open.
        /// </summary>
        private async Task UninstallGame()
        {
            try
            {
                ShowProgress("Uninstalling game");
                
                // First delete the game files
                string gamePath = _gameManager.GameInstallPath;

                // The path was read from the manager on the UI thread before this background
                // delete started.
                await Task.Run(() => 
                {
                    try
                    {
                        Directory.Delete(gamePath, true);
                    }
                    catch (Exception ex)
                    {
                        // On failure the user sees this warning first, then the outer error box
                        // for the same exception.
                        Dispatcher.Invoke(() => 
                        {
                            MessageBox.Show($"Could not delete all game files: {ex.Message}", 
                                "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        });
                        // Rethrown so the uninstall is reported as failed and the popup stays open.
                        throw;
                    }
                });

                HideProgress();
                
                OperationCompleted?.Invoke(this, new OperationCompletedEventArgs(
                    OperationType.Uninstall, true, "Game uninstalled successfully"));
                
                // Close popup
                OnClose?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                HideProgress();
                MessageBox.Show($"Error uninstalling game: {ex.Message}", 
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    
                OperationCompleted?.Invoke(this, new OperationCompletedEventArgs(
                    OperationType.Uninstall, false, $"Error: {ex.Message}"));
            }
        }

        private void ShowProgress(string operationStatus)
        {
            // Set first so that clicks arriving during the awaited work are turned away.
            _isOperationInProgress = true;
            
            // Disable all buttons
            ChangePathButton.IsEnabled = false;
            MoveGameButton.IsEnabled = false;
            UninstallButton.IsEnabled = false;
            
            // Show progress container
            ProgressContainer.Visibility = Visibility.Visible;
            ProgressContainer.Height = double.NaN; // Reset to auto-size
            ProgressContainer.MinHeight = 80; // Minimum height for the container
            
            // Store current operation status for animation
            _currentOperationStatus = operationStatus;
            
            // Start animation timer
            _animationTimer.Start();
            
            // Reset progress bar and elements; the held value of the last animation is removed first
            OperationProgressBar.BeginAnimation(ProgressBar.ValueProperty, null);
            OperationProgressBar.Value = 0;
            ProgressPercentText.Text = "0%";
        }

        /// <summary>
        /// Change-path is always re-enabled, but move and uninstall follow the manager's current
        /// installed flag.
        /// </summary>
        private void HideProgress()
        {
            _isOperationInProgress = false;
            
            // Stop animation
            _animationTimer.Stop();
            
            // Hide progress container
            ProgressContainer.Visibility = Visibility.Collapsed;
            
            // Re-enable relevant buttons
            ChangePathButton.IsEnabled = true;
            MoveGameButton.IsEnabled = _gameManager.IsGameInstalled;
            UninstallButton.IsEnabled = _gameManager.IsGameInstalled;
        }

        /// <summary>
        /// Animates from the bar's current value, which during an animation is the animated value,
        /// so quick successive files glide instead of jumping. Each call replaces the previous
        /// animation.
        /// </summary>
        private void UpdateProgress(double progress)
        {
            // Smoothly update progress using animation
            double currentValue = OperationProgressBar.Value;
            double targetValue = progress * 100;
            
            var animation = new DoubleAnimation
            {
                From = currentValue,
                To = targetValue,
                Duration = TimeSpan.FromMilliseconds(300),
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };
            
            OperationProgressBar.BeginAnimation(ProgressBar.ValueProperty, animation);
            
            // Update the percentage text
            double percentage = Math.Round(progress * 100, 1);
            // Rounded to one decimal. For example, 1 of 3 files shows 33.3%, while the bar's
            // target is 33.33….
            ProgressPercentText.Text = $"{percentage}%";
        }
        
        private void UpdateProgressStatus(string status)
        {
            // Only the base text changes; the next tick shows it with the current dot count.
            _currentOperationStatus = status;
        }
    }

    public enum OperationType
    {
        Move,
        Uninstall
    }

    /// <summary>
    /// Holds an immutable result of a move or uninstall, set once through the constructor.
    /// </summary>
    public class OperationCompletedEventArgs : EventArgs
    {
        public OperationType OperationType { get; }
        public bool Success { get; }
        public string Message { get; }

        public OperationCompletedEventArgs(OperationType operationType, bool success, string message)
        {
            OperationType = operationType;
            Success = success;
            Message = message;
        }
    }
}
