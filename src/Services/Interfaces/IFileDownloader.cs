using System;
using System.Threading;
using System.Threading.Tasks;

namespace IxbeTia.Services.Interfaces
{
    /// <summary>
    /// Interface for file download operations
    /// Responsible for downloading files from URLs to local storage
    /// </summary>
    public interface IFileDownloader
    {
        /// <summary>
        /// Event triggered when download progress changes
        /// </summary>
        event EventHandler<double> ProgressChanged;
        
        /// <summary>
        /// Downloads a file from the specified URL to the destination path
        /// </summary>
        /// <param name="url">URL of the file to download</param>
        /// <param name="destinationPath">Local path where the file should be saved</param>
        /// <param name="cancellationToken">Cancellation token to cancel the download</param>
        /// <returns>True if download was successful, false otherwise</returns>
        Task<bool> DownloadFileAsync(string url, string destinationPath, CancellationToken cancellationToken = default);
    }
}
