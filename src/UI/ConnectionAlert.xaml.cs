using System;
using System.Windows;
using System.Windows.Controls;

namespace IxbeTia.UI
{
    /// <summary>
    /// Laid over the main window while the server can't be reached
    /// </summary>
    public partial class ConnectionAlert : UserControl
    {
        public event EventHandler? RetryRequested;

        public ConnectionAlert()
        {
            InitializeComponent();
        }

        private void RetryButton_Click(object sender, RoutedEventArgs e)
        {
            RetryRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
