/*
 * Runs the launcher's main window. On load it fills the header and the three card panels from the
 * content provider, then asks the game manager whether the game is installed and shows the
 * matching buttons. Install, Update and Play hand off to the game manager, whose status and
 * progress events are brought back onto the UI thread. Settings opens a single overlay popup, and
 * closing it refreshes the game state; Log out restarts the program once the saved sign-in is
 * gone.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using IxbeTia.Services.Interfaces;
using IxbeTia.UI.Interfaces;
using IxbeTia.ViewModels.Interfaces;

namespace IxbeTia.UI
{
    /// <summary>
    /// The launcher's main window. Its Content is RootGrid, over which App lays the connection alert.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly IAuthService _authService;
        private readonly IGameManager _gameManager;
        private readonly IContentProvider _contentProvider;
        private readonly ICardFactory _cardFactory;
        private SettingsPopup? _settingsPopup;

        public MainWindow(IAuthService authService, IGameManager gameManager, IContentProvider contentProvider, ICardFactory cardFactory)
        {
            // Must run first, because named controls such as UserNameText exist only after it.
            InitializeComponent();

            _authService = authService ?? throw new ArgumentNullException(nameof(authService));
            _gameManager = gameManager ?? throw new ArgumentNullException(nameof(gameManager));
            _contentProvider = contentProvider ?? throw new ArgumentNullException(nameof(contentProvider));
            _cardFactory = cardFactory ?? throw new ArgumentNullException(nameof(cardFactory));

            UserNameText.Text = _authService.CurrentFirstName;
            // Dispatcher.Invoke moves each update onto the UI thread, since the game manager's
            // events may be raised from another thread. A progress of 0.37 shows as 37 on the bar.
            _gameManager.GameStatusChanged += (s, status) => Dispatcher.Invoke(() => GameStatusText.Text = status);
            _gameManager.DownloadProgressChanged += (s, progress) => Dispatcher.Invoke(() => DownloadProgressBar.Value = progress * 100);
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The provider answers null and empty lists when the server can't be reached.
            var gameInfo = await _contentProvider.GetGameInfoAsync();
            if (gameInfo != null)
            {
                GameTitleText.Text = gameInfo.Title;
                GameDescriptionText.Text = gameInfo.Description;
            }

            foreach (var item in await _contentProvider.GetNewsItemsAsync())
            {
                NewsPanel.Children.Add(_cardFactory.CreateNewsCard(item));
            }

            foreach (var update in await _contentProvider.GetUpdatesAsync())
            {
                UpdatesPanel.Children.Add(_cardFactory.CreateUpdateCard(update));
            }

            foreach (var item in await _contentProvider.GetCommunityItemsAsync())
            {
                CommunityPanel.Children.Add(_cardFactory.CreateCommunityCard(item));
            }

            // Runs after the feeds, so the buttons take their state only after all feeds have
            // loaded.
            await RefreshGameStateAsync();
        }

        private async Task RefreshGameStateAsync()
        {
            await _gameManager.CheckGameInstallationAsync();
            UpdateGameButtons();
        }

        private void UpdateGameButtons()
        {
            // When the game is not installed, only Install shows. When it is installed, Play
            // shows, and Update also shows if the game manager reports one available.
            InstallButton.Visibility = _gameManager.IsGameInstalled ? Visibility.Collapsed : Visibility.Visible;
            PlayButton.Visibility = _gameManager.IsGameInstalled ? Visibility.Visible : Visibility.Collapsed;
            UpdateButton.Visibility = _gameManager.IsGameInstalled && _gameManager.IsUpdateAvailable ? Visibility.Visible : Visibility.Collapsed;
        }

        private async void InstallButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFolderDialog
            {
                Title = "Select Game Installation Folder"
            };

            // ShowDialog returns a nullable bool, so comparing with true treats both a cancelled
            // and an undecided dialog as no choice.
            if (dialog.ShowDialog() == true)
            {
                await DownloadGameAsync(dialog.FolderName);
            }
        }

        private async void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            // An update downloads into the folder the game already sits in.
            await DownloadGameAsync(_gameManager.GameInstallPath);
        }

        private async Task DownloadGameAsync(string destinationPath)
        {
            // All three buttons stay disabled for the whole download, so no second install, update
            // or launch can start alongside it. The bar is reset so an earlier run's value does
            // not show.
            InstallButton.IsEnabled = UpdateButton.IsEnabled = PlayButton.IsEnabled = false;
            DownloadProgressBar.Value = 0;
            DownloadProgressBar.Visibility = Visibility.Visible;

            await _gameManager.DownloadGameAsync(destinationPath);

            DownloadProgressBar.Visibility = Visibility.Collapsed;
            InstallButton.IsEnabled = UpdateButton.IsEnabled = PlayButton.IsEnabled = true;
            // Visibility comes from the game manager's current flags; no new installation check is
            // made here.
            UpdateGameButtons();
        }

        private async void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            await _gameManager.LaunchGameAsync();
        }

        private void AccountButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show($"{_authService.CurrentFirstName}\n{_authService.CurrentEmail}", "Account",
                MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // Only one popup can be open at a time; this field stays set until the popup's OnClose
            // runs.
            if (_settingsPopup != null)
            {
                return;
            }

            var popup = new SettingsPopup(_gameManager)
            {
                Background = Brushes.White,
                Width = 420,
                Padding = new Thickness(16),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            // Spanning every row and raising the z-order lays the popup over the whole window
            // rather than over one row.
            Grid.SetRowSpan(popup, RootGrid.RowDefinitions.Count);
            Panel.SetZIndex(popup, 1000);

            // A move or an uninstall shows in the game panel at once.
            popup.OperationCompleted += async (s, args) => await RefreshGameStateAsync();
            popup.OnClose += async (s, args) =>
            {
                RootGrid.Children.Remove(popup);
                // Cleared so the next Settings click can open a new popup.
                _settingsPopup = null;
                await RefreshGameStateAsync();
            };

            _settingsPopup = popup;
            RootGrid.Children.Add(popup);
        }

        private async void LogoutButton_Click(object sender, RoutedEventArgs e)
        {
            // On failure the user stays signed in this window, and nothing restarts.
            if (!await _authService.LogoutAsync())
            {
                MessageBox.Show("The saved sign-in could not be removed.", "Log out", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // A new instance finds no saved sign-in, so App.OnStartup shows the login window.
            Process.Start(Environment.ProcessPath!);
            Application.Current.Shutdown();
        }
    }
}
