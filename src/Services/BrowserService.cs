/*
 * Opens a URL through the shell so the system's default handler launches it, and reports a failure
 * in an error dialog instead of throwing.
 */
using System;
using System.Diagnostics;
using System.Windows;
using IxbeTia.Services.Interfaces;

namespace IxbeTia.Services;

public class BrowserService : IBrowserService
{
    public void OpenUrl(string url)
    {
        // A null or empty URL is ignored without any message.
        if (string.IsNullOrEmpty(url))
        {
            return;
        }
        
        try
        {
            // Launch the URL in the default browser
            var psi = new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            };
            
            // UseShellExecute is required here, because without it FileName would be treated as an
            // executable path rather than a URL.
            Process.Start(psi);
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Failed to open URL: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
