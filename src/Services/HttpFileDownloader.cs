/*
 * Streams a file from a URL to disk chunk by chunk and reports progress through ProgressChanged.
 * Any failure, cancellation included, comes back as a false result instead of an exception.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IxbeTia.Services.Interfaces;

namespace IxbeTia.Services;

public class HttpFileDownloader : IFileDownloader
{
    private readonly HttpClient _httpClient = new HttpClient();

    /// <summary>
    /// The share downloaded, from 0 to 1; raised only when the server tells the file's length
    /// </summary>
    public event EventHandler<double>? ProgressChanged;

    public async Task<bool> DownloadFileAsync(string url, string destinationPath, CancellationToken cancellationToken = default)
    {
        try
        {
            // ResponseHeadersRead returns once the headers arrive, so the body is streamed rather
            // than held in memory whole. A failing status throws before any file is created.
            using var response = await _httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            response.EnsureSuccessStatusCode();
            long? totalBytes = response.Content.Headers.ContentLength;

            await using var source = await response.Content.ReadAsStreamAsync(cancellationToken);
            await using var destination = File.Create(destinationPath);
            var buffer = new byte[81920];
            long receivedBytes = 0;
            int read;
            while ((read = await source.ReadAsync(buffer, cancellationToken)) > 0)
            {
                await destination.WriteAsync(buffer.AsMemory(0, read), cancellationToken);
                receivedBytes += read;
                // A null length compares as false here, so no progress is raised. For example, a
                // 163840-byte file read in two full 81920-byte chunks raises 0.5 and then 1.0.
                if (totalBytes > 0)
                {
                    ProgressChanged?.Invoke(this, (double)receivedBytes / totalBytes.Value);
                }
            }

            return true;
        }
        catch (Exception ex)
        {
            // Failures and cancellation alike end the download with false.
            Console.WriteLine($"Error downloading {url}: {ex.Message}");
            return false;
        }
    }
}
