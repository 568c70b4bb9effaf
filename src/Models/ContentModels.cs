using System;

namespace IxbeTia.Models
{
    /// <summary>
    /// A news card; its date is text as the server sends it
    /// </summary>
    public class NewsItem
    {
        public string? Title { get; set; }
        public string? Description { get; set; }
        public string? ImageUrl { get; set; }
        public string? Link { get; set; }
        public string? Date { get; set; }
    }

    /// <summary>
    /// An update card; its date may be missing
    /// </summary>
    public class GameUpdate
    {
        public string? Title { get; set; }
        public string? Description { get; set; }
        public string? ImageUrl { get; set; }
        public string? Link { get; set; }
        public DateTime? Date { get; set; }
    }

    /// <summary>
    /// A community card; its date is text as the server sends it
    /// </summary>
    public class CommunityItem
    {
        public string? Title { get; set; }
        public string? Description { get; set; }
        public string? ImageUrl { get; set; }
        public string? Link { get; set; }
        public string? Date { get; set; }
    }

    /// <summary>
    /// The game shown in the header, its latest version and where to download it
    /// </summary>
    public class GameInfo
    {
        public string? Title { get; set; }
        public string? Description { get; set; }
        public string? Version { get; set; }
        public string? DownloadUrl { get; set; }
    }
}
