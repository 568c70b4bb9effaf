using System;
using System.IO;
using System.Windows.Media.Imaging;
using IxbeTia.Services.Interfaces;

namespace IxbeTia.Services;

public class ImageService : IImageService
{
    /// <summary>
    /// A URL is downloaded by WPF in the background; a file path is read at once. Returns null when
    /// there is no image or it can't be loaded.
    /// </summary>
    public BitmapImage LoadImage(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            return null!;
        }

        try
        {
            var image = new BitmapImage();
            image.BeginInit();
            image.UriSource = File.Exists(url) ? new Uri(Path.GetFullPath(url)) : new Uri(url, UriKind.Absolute);
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            return image;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error loading image {url}: {ex.Message}");
            return null!;
        }
    }
}
