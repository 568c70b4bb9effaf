using System.Windows.Media.Imaging;

namespace IxbeTia.Services.Interfaces
{
    /// <summary>
    /// Interface for image loading and processing
    /// Responsible for loading images from URLs or local files
    /// </summary>
    public interface IImageService
    {
        /// <summary>
        /// Loads an image from a URL or file path
        /// </summary>
        /// <param name="url">URL or file path of the image</param>
        /// <returns>BitmapImage that can be displayed in the UI</returns>
        BitmapImage LoadImage(string url);
    }
}
