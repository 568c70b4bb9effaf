using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using IxbeTia.Services;
using IxbeTia.Services.Interfaces;
using IxbeTia.ViewModels;
using IxbeTia.ViewModels.Interfaces;
using IxbeTia.UI;
using IxbeTia.UI.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace IxbeTia
{
    /// <summary>
    /// Main application class
    /// </summary>
    public partial class App : Application
    {
        private readonly ServiceProvider _serviceProvider;
        private ConnectionAlert? _connectionAlert;
        private Grid? _rootGrid;
        private MainWindow? _mainWindow;
        private UIElement[]? _originalChildren;
        private Effect[]? _originalEffects;
        private object[]? _originalBackgrounds;

        /// <summary>
        /// Creates an instance of the App class
        /// </summary>
        public App()
        {
            var services = new ServiceCollection();
            ConfigureServices(services);
            _serviceProvider = services.BuildServiceProvider();
        }

        /// <summary>
        /// Configures services for dependency injection
        /// </summary>
        /// <param name="services">Collection of services</param>
        private void ConfigureServices(ServiceCollection services)
        {
            // Register services
            services.AddSingleton<IApiService, ApiService>();
            services.AddSingleton<IImageService, ImageService>();
            services.AddSingleton<IBrowserService, BrowserService>();
            services.AddSingleton<IConnectionService, ConnectionService>();
            services.AddSingleton<IFileDownloader, HttpFileDownloader>();
            services.AddSingleton<IGameManager, GameManager>();
            services.AddSingleton<IAuthService, AuthService>();

            // Register ViewModels
            services.AddSingleton<IContentProvider, ContentProvider>();

            services.AddTransient<ICardFactory, CardFactory>();

            // Register windows
            services.AddTransient<MainWindow>();
            services.AddTransient<LoginWindow>();
        }

        /// <summary>
        /// Processes application startup
        /// </summary>
        /// <param name="e">Startup event arguments</param>
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var authService = _serviceProvider.GetRequiredService<IAuthService>();

            // Check saved token
            bool isAuthenticated = await authService.CheckSavedTokenAsync();

            // If not authenticated, show login window
            if (!isAuthenticated)
            {
                var loginWindow = _serviceProvider.GetRequiredService<LoginWindow>();
                loginWindow.Show();

                // Wait for login result
                bool loginResult = await loginWindow.GetLoginResultAsync();

                // If login canceled, exit application
                if (!loginResult)
                {
                    // A canceled login ends the app without creating the main window.
                    Shutdown();
                    return;
                }

                // If login successful, show main window
                _mainWindow = _serviceProvider.GetRequiredService<MainWindow>();
                // Loaded is subscribed before Show so connection monitoring starts once the window
                // content exists.
                _mainWindow.Loaded += MainWindow_Loaded;
                MainWindow = _mainWindow;
                // The main window is shown before the login window closes, so one window is always
                // open and the default OnLastWindowClose shutdown mode does not end the app.
                _mainWindow.Show();

                // Close login window
                loginWindow.Close();
            }
            else
            {
                // If authenticated, immediately show main window
                _mainWindow = _serviceProvider.GetRequiredService<MainWindow>();
                _mainWindow.Loaded += MainWindow_Loaded;
                MainWindow = _mainWindow;
                _mainWindow.Show();
            }
        }

        /// <summary>
        /// Event handler for MainWindow Loaded event
        /// </summary>
        private void MainWindow_Loaded(object? sender, RoutedEventArgs e)
        {
            // Monitoring is set up only when the window content is a Grid; otherwise no alert is
            // ever shown.
            if (sender is MainWindow mainWindow)
            {
                // Retrieve reference to root Grid
                if (mainWindow.Content is Grid rootGrid)
                {
                    _rootGrid = rootGrid;

                    // Get connection service and check connection
                    var connectionService = _serviceProvider.GetRequiredService<IConnectionService>();
                    // Subscribing before CheckConnection ensures the result of the first check
                    // reaches the handler.
                    connectionService.ConnectionStatusChanged += ConnectionService_ConnectionStatusChanged;

                    // Initial connection status check
                    connectionService.CheckConnection();
                }
            }
        }

        /// <summary>
        /// Handles connection status change event
        /// </summary>
        private void ConnectionService_ConnectionStatusChanged(object? sender, bool isConnected)
        {
            // Update UI must be executed on UI thread
            Current.Dispatcher.Invoke(() =>
            {
                if (!isConnected)
                {
                    // Show warning bar if connection is lost
                    if (_connectionAlert == null)
                    {
                        _connectionAlert = new ConnectionAlert();
                        _connectionAlert.RetryRequested += ConnectionAlert_RetryRequested;

                        // If Loaded has not set the grid, the alert is created but never shown,
                        // and a later reconnect only detaches its handler.
                        if (_rootGrid != null)
                        {
                            // Apply blur effect to existing content
                            ApplyBlurToMainContent();

                            // Spanning every defined row and column lets the alert cover the whole
                            // grid; with no definitions the grid has a single implicit cell, so no
                            // span is set.
                            if (_rootGrid.RowDefinitions.Count > 0)
                            {
                                Grid.SetRowSpan(_connectionAlert, _rootGrid.RowDefinitions.Count);
                            }

                            if (_rootGrid.ColumnDefinitions.Count > 0)
                            {
                                Grid.SetColumnSpan(_connectionAlert, _rootGrid.ColumnDefinitions.Count);
                            }

                            _rootGrid.Children.Add(_connectionAlert);
                            // The high Z-index keeps the alert above the blurred children
                            // regardless of their own Z-index.
                            Panel.SetZIndex(_connectionAlert, 9999);
                        }
                    }
                }
                else
                {
                    // Remove warning bar if connection is restored
                    if (_connectionAlert != null)
                    {
                        // The handler is detached before the reference is dropped, so a discarded
                        // alert cannot trigger retries.
                        _connectionAlert.RetryRequested -= ConnectionAlert_RetryRequested;

                        if (_rootGrid != null)
                        {
                            // The alert is removed before restoring, so the count read in
                            // RestoreMainContent no longer includes it.
                            _rootGrid.Children.Remove(_connectionAlert);

                            // Restore original content
                            RestoreMainContent();
                        }

                        _connectionAlert = null;
                    }
                }
            });
        }

        /// <summary>
        /// Applies blur effect to main content
        /// </summary>
        private void ApplyBlurToMainContent()
        {
            if (_rootGrid == null) return;

            // Remember original content and effects
            int childCount = _rootGrid.Children.Count;
            // Both arrays are sized before the alert is added, so index i pairs each existing
            // child with its own previous effect, which RestoreMainContent relies on.
            _originalChildren = new UIElement[childCount];
            _originalEffects = new Effect[childCount];
            _originalBackgrounds = new object[childCount];

            // Apply blur to all elements
            for (int i = 0; i < childCount; i++)
            {
                var child = _rootGrid.Children[i];
                if (child != null)
                {
                    // Save original content and effect
                    _originalChildren[i] = child;
                    _originalEffects[i] = child.Effect;

                    // Apply blur effect
                    child.Effect = new BlurEffect
                    {
                        Radius = 5
                    };

                    // Add semi-transparent overlay to darken content
                    if (child is Panel panel)
                    {
                        // Alpha 100 of 255 is about 39% black. The previous local value is saved
                        // for RestoreMainContent.
                        _originalBackgrounds[i] = panel.ReadLocalValue(Panel.BackgroundProperty);
                        panel.Background = new SolidColorBrush(Color.FromArgb(100, 0, 0, 0));
                    }
                }
            }
        }

        /// <summary>
        /// Restores original content
        /// </summary>
        private void RestoreMainContent()
        {
            if (_rootGrid == null) return;

            // Restore effects for saved elements
            if (_originalChildren != null && _originalEffects != null)
            {
                for (int i = 0; i < _originalChildren.Length; i++)
                {
                    if (_originalChildren[i] != null)
                    {
                        // An element with no saved effect ends up with none, so the blur never
                        // survives a restore.
                        _originalChildren[i].Effect = null;
                        if (_originalEffects[i] != null)
                        {
                            _originalChildren[i].Effect = _originalEffects[i];
                        }

                        // Remove overlay, putting back the panel's own background
                        if (_originalChildren[i] is Panel panel)
                        {
                            if (_originalBackgrounds?[i] is { } background && background != DependencyProperty.UnsetValue)
                            {
                                panel.SetValue(Panel.BackgroundProperty, background);
                            }
                            else
                            {
                                panel.ClearValue(Panel.BackgroundProperty);
                            }
                        }
                    }
                }
            }

            // Remove effects from elements that might have been added
            int currentCount = _rootGrid.Children.Count;
            // Children added while the alert was shown sit after the saved ones and get their
            // effect and background cleared as well.
            for (int i = _originalChildren?.Length ?? 0; i < currentCount; i++)
            {
                var child = _rootGrid.Children[i];
                if (child != null && child != _connectionAlert)
                {
                    child.Effect = null;
                    if (child is Panel panel)
                    {
                        panel.ClearValue(Panel.BackgroundProperty);
                    }
                }
            }

            // Clear saved state
            _originalChildren = null;
            _originalEffects = null;
            _originalBackgrounds = null;
        }

        /// <summary>
        /// Handles Retry button click on warning bar
        /// </summary>
        private void ConnectionAlert_RetryRequested(object? sender, EventArgs e)
        {
            // Exceptions from RetryConnection are swallowed, so the alert stays up until a
            // connected status arrives.
            try
            {
                var connectionService = _serviceProvider.GetRequiredService<IConnectionService>();
                connectionService.RetryConnection();
            }
            catch (Exception)
            {
            }
        }
    }
}
