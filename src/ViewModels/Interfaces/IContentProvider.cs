using System.Collections.Generic;
using System.Threading.Tasks;
using IxbeTia.Models;

namespace IxbeTia.ViewModels.Interfaces
{
    /// <summary>
    /// Interface for content providers that supply data to the UI
    /// </summary>
    public interface IContentProvider
    {
        /// <summary>
        /// Gets news items asynchronously
        /// </summary>
        /// <returns>List of news items</returns>
        Task<List<NewsItem>> GetNewsItemsAsync();
        
        /// <summary>
        /// Gets game updates asynchronously
        /// </summary>
        /// <returns>List of game updates</returns>
        Task<List<GameUpdate>> GetUpdatesAsync();
        
        /// <summary>
        /// Gets community items asynchronously
        /// </summary>
        /// <returns>List of community items</returns>
        Task<List<CommunityItem>> GetCommunityItemsAsync();
        
        /// <summary>
        /// Gets information about the game
        /// </summary>
        /// <returns>Game information</returns>
        Task<GameInfo> GetGameInfoAsync();
    }
}
