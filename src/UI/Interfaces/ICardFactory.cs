using System.Windows;
using IxbeTia.Models;

namespace IxbeTia.UI.Interfaces
{
    /// <summary>
    /// Interface for creating UI cards based on content items
    /// Responsible for generating different types of content cards
    /// </summary>
    public interface ICardFactory
    {
        /// <summary>
        /// Creates a card for news items
        /// </summary>
        /// <param name="item">The news item</param>
        /// <returns>UI element representing the news card</returns>
        UIElement CreateNewsCard(NewsItem item);
        
        /// <summary>
        /// Creates a card for game updates
        /// </summary>
        /// <param name="update">The game update</param>
        /// <returns>UI element representing the update card</returns>
        UIElement CreateUpdateCard(GameUpdate update);
        
        /// <summary>
        /// Creates a card for community items
        /// </summary>
        /// <param name="item">The community item</param>
        /// <returns>UI element representing the community card</returns>
        UIElement CreateCommunityCard(CommunityItem item);
    }
}
