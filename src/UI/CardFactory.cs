/*
 * Turns news, update and community items into clickable WPF cards that share one layout. Each
 * public method only maps its item's fields onto CreateCard. CreateCard loads the image through
 * the image service, stacks image, title, date and description in a bordered panel, and ties a
 * left-button release to the browser service with the item's link.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using IxbeTia.Extensions;
using IxbeTia.Models;
using IxbeTia.Services.Interfaces;
using IxbeTia.UI.Interfaces;

namespace IxbeTia.UI
{
    /// <summary>
    /// Builds the main window's cards: image, title, date and description; a click opens the link
    /// </summary>
    public class CardFactory : ICardFactory
    {
        private readonly IImageService _imageService;
        private readonly IBrowserService _browserService;

        public CardFactory(IImageService imageService, IBrowserService browserService)
        {
            // Both services are checked here, so a missing one fails at construction rather than
            // when the first card is built or clicked.
            _imageService = imageService ?? throw new ArgumentNullException(nameof(imageService));
            _browserService = browserService ?? throw new ArgumentNullException(nameof(browserService));
        }

        public UIElement CreateNewsCard(NewsItem item) =>
            CreateCard(item.ImageUrl, item.Title, item.Date!.ToUserFriendlyDate(), item.Description, item.Link);

        /// <summary>
        /// An update's date is a nullable DateTime rather than text, so no null-forgiving operator
        /// is applied before it is formatted.
        /// </summary>
        public UIElement CreateUpdateCard(GameUpdate update) =>
            CreateCard(update.ImageUrl, update.Title, update.Date.ToUserFriendlyDate(), update.Description, update.Link);

        public UIElement CreateCommunityCard(CommunityItem item) =>
            CreateCard(item.ImageUrl, item.Title, item.Date!.ToUserFriendlyDate(), item.Description, item.Link);

        private UIElement CreateCard(string? imageUrl, string? title, string date, string? description, string? link)
        {
            var content = new StackPanel();
            // LoadImage returns null when the URL is empty or the image can't be loaded; the Image
            // is still added, just with no picture.
            content.Children.Add(new Image { Source = _imageService.LoadImage(imageUrl!), Height = 120, Stretch = Stretch.UniformToFill });
            content.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.Bold, FontSize = 15, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 2) });
            content.Children.Add(new TextBlock { Text = date, Foreground = Brushes.Gray, FontSize = 11 });
            content.Children.Add(new TextBlock { Text = description, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0) });

            var card = new Border
            {
                Child = content,
                Background = Brushes.White,
                BorderBrush = Brushes.LightGray,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(10),
                Margin = new Thickness(0, 0, 0, 10),
                Cursor = Cursors.Hand,
                ToolTip = link
            };
            // The handler captures this card's own link, so each card opens its own address, the
            // same one its tooltip shows.
            card.MouseLeftButtonUp += (s, e) => _browserService.OpenUrl(link!);
            return card;
        }
    }
}
