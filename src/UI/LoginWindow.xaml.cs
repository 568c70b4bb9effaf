using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using IxbeTia.Configuration;
using IxbeTia.Services.Interfaces;

namespace IxbeTia.UI
{
    public partial class LoginWindow : Window
    {
        private readonly IAuthService _authService;
        /// <summary>
        /// Completed at most once through TrySetResult, so the first outcome wins and later results
        /// are ignored.
        /// </summary>
        private TaskCompletionSource<bool> _loginCompletionSource;

        public LoginWindow(IAuthService authService)
        {
            InitializeComponent();

            _authService = authService ?? throw new ArgumentNullException(nameof(authService));
            _loginCompletionSource = new TaskCompletionSource<bool>();
            // Closing the window any other way than a sign-in counts as cancelled.
            Closed += (s, e) => _loginCompletionSource.TrySetResult(false);

            // Set up window dragging
            MouseDown += (s, e) =>
            {
                // The window has no title bar, so any left-button drag moves it. DragMove must
                // only run while the left button is pressed.
                if (e.ChangedButton == MouseButton.Left)
                    DragMove();
            };

            // Focus the username textbox when the window loads
            Loaded += (s, e) => 
            {
                UsernameTextBox.Focus();
            };

            // Try auto-login with saved token when window loads
            Loaded += async (s, e) =>
            {
                // Show loading overlay while trying to auto-login
                LoadingOverlay.Visibility = Visibility.Visible;
                
                try
                {
                    // Check if user has a saved token
                    bool autoLoginSuccessful = await _authService.CheckSavedTokenAsync();
                    
                    if (autoLoginSuccessful)
                    {
                        // If auto-login is successful, close the window and return true
                        _loginCompletionSource.TrySetResult(true);
                        // The result is set before closing, so whoever awaits GetLoginResultAsync
                        // sees true.
                        this.Close();
                        return;
                    }
                }
                catch (Exception)
                {
                    // If auto-login fails, just continue with manual login
                }
                
                // Hide loading overlay and continue with manual login
                LoadingOverlay.Visibility = Visibility.Collapsed;
            };
            
            // Allow Enter key to trigger login or registration
            PreviewKeyDown += (s, e) => 
            {
                // The IsEnabled checks stop Enter from starting a second request while
                // SetFormEnabled(false) is in effect.
                if (e.Key == Key.Enter)
                {
                    if (LoginPanel.Visibility == Visibility.Visible && LoginButton.IsEnabled)
                    {
                        LoginButton_Click(s, e);
                    }
                    else if (RegisterPanel.Visibility == Visibility.Visible && RegisterButton.IsEnabled)
                    {
                        RegisterButton_Click(s, e);
                    }
                }
            };
        }

        /// <summary>
        /// On success only the result is completed, and the form stays disabled behind the overlay.
        /// The password is never trimmed.
        /// </summary>
        private async void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            // Get the username and password
            string username = UsernameTextBox.Text?.Trim();
            string password = PasswordBox.Password;
            
            // Validate inputs
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                ShowError("Please enter both email and password.", false);
                return;
            }
            
            // Check if it's a valid email
            if (!IsValidEmail(username))
            {
                ShowError("Please enter a valid email address.", false);
                return;
            }
            
            // Disable login button and show loading state
            SetFormEnabled(false);
            LoadingText.Text = "Logging in...";
            LoadingOverlay.Visibility = Visibility.Visible;
            
            // Try login with email and password
            try
            {
                bool loginSuccessful = await _authService.LoginAsync(username, password);
                
                if (loginSuccessful)
                {
                    _loginCompletionSource.TrySetResult(true);
                }
                else
                {
                    // LoginAsync reports every failure as false, so network errors also show this
                    // credentials message.
                    ShowError("Invalid email or password. Please try again.", false);
                    SetFormEnabled(true);
                    LoadingOverlay.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                ShowError($"Login failed: {ex.Message}", false);
                SetFormEnabled(true);
                LoadingOverlay.Visibility = Visibility.Collapsed;
            }
        }

        private void SwitchToRegisterMode_Click(object sender, RoutedEventArgs e)
        {
            // Hide login panel and show register panel
            LoginPanel.Visibility = Visibility.Collapsed;
            RegisterPanel.Visibility = Visibility.Visible;
            
            // Auto-populate the email field in register panel with what was entered in login panel
            if (!string.IsNullOrEmpty(UsernameTextBox.Text) && IsValidEmail(UsernameTextBox.Text))
            {
                EmailTextBox.Text = UsernameTextBox.Text;
            }
            
            // Focus the first name textbox
            FirstNameTextBox.Focus();
        }

        private void BackToLoginMode_Click(object sender, RoutedEventArgs e)
        {
            // Hide register panel and show login panel
            RegisterPanel.Visibility = Visibility.Collapsed;
            LoginPanel.Visibility = Visibility.Visible;
            
            // Auto-populate the username field with what was entered in register panel
            if (!string.IsNullOrEmpty(EmailTextBox.Text))
            {
                // Copied back as typed, without validation.
                UsernameTextBox.Text = EmailTextBox.Text;
            }
            
            // Focus the username textbox
            UsernameTextBox.Focus();
        }

        private async void RegisterButton_Click(object sender, RoutedEventArgs e)
        {
            // Get user inputs
            string fullName = FirstNameTextBox.Text?.Trim() + " " + LastNameTextBox.Text?.Trim();
            string email = EmailTextBox.Text?.Trim();
            string password = RegisterPasswordBox.Password;
            string confirmPassword = ConfirmPasswordBox.Password;
            string phoneNumber = PhoneNumberTextBox.Text?.Trim();
            string username = email.Split('@')[0]; // Use email prefix as username

            // Validate inputs
            if (string.IsNullOrWhiteSpace(fullName) || string.IsNullOrEmpty(email) || 
                string.IsNullOrEmpty(password) || string.IsNullOrEmpty(confirmPassword) ||
                string.IsNullOrEmpty(phoneNumber))
            {
                ShowError("Please fill in all fields to register.", true);
                return;
            }
            
            // Checks run in order (empty fields, mismatch, email format, phone format), and only the
            // first failure is shown.
            if (password != confirmPassword)
            {
                ShowError("Passwords do not match.", true);
                return;
            }
            
            if (!IsValidEmail(email))
            {
                ShowError("Please enter a valid email address.", true);
                return;
            }

            if (!IsValidPhoneNumber(phoneNumber))
            {
                ShowError("Please enter a valid phone number.", true);
                return;
            }
            
            // Strip formatting characters from the phone number
            string cleanedPhone = phoneNumber.Replace("-", "").Replace("(", "").Replace(")", "").Replace(" ", "").Replace("+", "");
            
            // Disable register button and show loading state
            SetFormEnabled(false);
            LoadingText.Text = "Creating account...";
            LoadingOverlay.Visibility = Visibility.Visible;
            
            try
            {
                // Try to register a new account
                bool registrationSuccessful = await _authService.RegisterAsync(email, password, fullName, username, cleanedPhone);
                
                if (registrationSuccessful)
                {
                    // Notify user of successful registration
                    RegisterPanel.Visibility = Visibility.Collapsed;
                    LoginPanel.Visibility = Visibility.Visible;
                    UsernameTextBox.Text = email;
                    // Prefilled so Log in or Enter submits the same credentials. RegisterAsync has
                    // already saved a token by this point.
                    PasswordBox.Password = password;
                    
                    // Show success message
                    ShowError("Registration successful! You can now log in.", false, true);
                }
                else
                {
                    // Registration failures are also reported as false, so this message covers
                    // network errors too.
                    ShowError("Registration failed. Email may already be in use.", true);
                }
            }
            catch (Exception ex)
            {
                ShowError($"Registration failed: {ex.Message}", true);
            }
            finally
            {
                // Re-enable form and hide loading state
                SetFormEnabled(true);
                LoadingOverlay.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Validates that a string is a valid phone number format.
        /// Accepts numbers with or without dashes, parentheses, spaces, or a country code.
        /// </summary>
        /// <param name="phoneNumber">Phone number to validate</param>
        /// <returns>True if phone number is valid</returns>
        private bool IsValidPhoneNumber(string phoneNumber)
        {
            // Simple regex to match common phone formats:
            // +1-123-456-7890, (123) 456-7890, 123-456-7890, 1234567890
            string pattern = @"^(\+\d{1,3}[-\s]?)?\(?\d{3}\)?[-\s]?\d{3}[-\s]?\d{4}$";
            return System.Text.RegularExpressions.Regex.IsMatch(phoneNumber, pattern);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // If a result was already set, TrySetResult keeps it, so closing after success does
            // not turn it into false.
            _loginCompletionSource.TrySetResult(false);
            Close();
        }

        private void ForgotPassword_Click(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Open the password reset page in the default browser
            Process.Start(new ProcessStartInfo
            {
                FileName = "https://accounts.example/forgot-password",
                UseShellExecute = true
            });
            e.Handled = true;
        }

        /// <summary>
        /// Also shows success messages. Background uses alpha 48 and border alpha 80 over opaque
        /// text, green (46,204,113) for success and red (229,62,62) for errors.
        /// </summary>
        private void ShowError(string message, bool isRegisterPanel, bool isSuccess = false)
        {
            if (isRegisterPanel)
            {
                RegisterErrorTextBlock.Text = message;
                RegisterErrorBorder.Background = isSuccess
                    ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(48, 46, 204, 113))
                    : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(48, 229, 62, 62));
                
                RegisterErrorBorder.BorderBrush = isSuccess
                    ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(80, 46, 204, 113))
                    : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(80, 229, 62, 62));
                
                RegisterErrorTextBlock.Foreground = isSuccess
                    ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(46, 204, 113))
                    : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(229, 62, 62));
                
                RegisterErrorBorder.Visibility = Visibility.Visible;
            }
            else
            {
                ErrorTextBlock.Text = message;
                ErrorBorder.Background = isSuccess
                    ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(48, 46, 204, 113))
                    : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(48, 229, 62, 62));
                
                ErrorBorder.BorderBrush = isSuccess
                    ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(80, 46, 204, 113))
                    : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(80, 229, 62, 62));
                
                ErrorTextBlock.Foreground = isSuccess
                    ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(46, 204, 113))
                    : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(229, 62, 62));
                
                ErrorBorder.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Covers both panels, because the Enter handler relies on these IsEnabled flags to block
        /// duplicate requests.
        /// </summary>
        private void SetFormEnabled(bool enabled)
        {
            // Login panel
            UsernameTextBox.IsEnabled = enabled;
            PasswordBox.IsEnabled = enabled;
            RememberMeCheckbox.IsEnabled = enabled;
            LoginButton.IsEnabled = enabled;
            SwitchToRegisterButton.IsEnabled = enabled;
            
            // Register panel
            FirstNameTextBox.IsEnabled = enabled;
            LastNameTextBox.IsEnabled = enabled;
            EmailTextBox.IsEnabled = enabled;
            PhoneNumberTextBox.IsEnabled = enabled;
            RegisterPasswordBox.IsEnabled = enabled;
            ConfirmPasswordBox.IsEnabled = enabled;
            RegisterButton.IsEnabled = enabled;
            BackToLoginButton.IsEnabled = enabled;
        }
        
        private bool IsValidEmail(string email)
        {
            // Simple email validation regex
            string pattern = @"^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$";
            return System.Text.RegularExpressions.Regex.IsMatch(email, pattern);
        }

        public Task<bool> GetLoginResultAsync()
        {
            // Completes with true after auto-login or a successful login, and with false when
            // closed with the X button.
            return _loginCompletionSource.Task;
        }

        private void UsernameTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
        }
    }
} 
