using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IxbeTia.Models;
using IxbeTia.Services.Interfaces;
using IxbeTia.ViewModels.Interfaces;

namespace IxbeTia.ViewModels;

/// <summary>
/// Supplies the main window's feeds and game info from the API. When the server can't be reached
/// the lists are empty and the game info is null; the connection alert tells the user.
/// </summary>
public class ContentProvider : IContentProvider
{
    private readonly IApiService _apiService;

    public ContentProvider(IApiService apiService)
    {
        _apiService = apiService ?? throw new ArgumentNullException(nameof(apiService));
    }

    public Task<List<NewsItem>> GetNewsItemsAsync() => GetOrDefaultAsync("news", new List<NewsItem>());

    public Task<List<GameUpdate>> GetUpdatesAsync() => GetOrDefaultAsync("updates", new List<GameUpdate>());

    public Task<List<CommunityItem>> GetCommunityItemsAsync() => GetOrDefaultAsync("community", new List<CommunityItem>());

    public Task<GameInfo> GetGameInfoAsync() => GetOrDefaultAsync<GameInfo>("game-info", null!);

    private async Task<T> GetOrDefaultAsync<T>(string endpoint, T fallback)
    {
        try
        {
            return await _apiService.GetAsync<T>(endpoint) ?? fallback;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error loading {endpoint}: {ex.Message}");
            return fallback;
        }
    }
}
