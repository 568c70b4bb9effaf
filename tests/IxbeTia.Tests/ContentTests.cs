using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using IxbeTia.Extensions;
using IxbeTia.Services;
using IxbeTia.ViewModels;
using Xunit;

namespace IxbeTia.Tests;

public class ContentTests : TestEnvironment
{
    /// <summary>
    /// Reads one top-level array from content.json and returns each item's title in file order, for
    /// comparison with the feed.
    /// </summary>
    private static string[] DataFileTitles(string section)
    {
        var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "content.json")))!;
        return data[section]!.AsArray().Select(item => (string)item!["title"]!).ToArray();
    }

    [Fact]
    public async Task Feeds_hold_the_data_files_items()
    {
        var content = new ContentProvider(new ApiService());

        var news = await content.GetNewsItemsAsync();
        var updates = await content.GetUpdatesAsync();
        var community = await content.GetCommunityItemsAsync();
        var gameInfo = await content.GetGameInfoAsync();

        // Assert.Equal on sequences checks count and order, so each feed must keep the file's item
        // order.
        Assert.Equal(DataFileTitles("news"), news.Select(item => item.Title));
        Assert.Equal(DataFileTitles("updates"), updates.Select(item => item.Title));
        Assert.Equal(DataFileTitles("community"), community.Select(item => item.Title));
        Assert.All(updates, update => Assert.NotNull(update.Date));
        // Image addresses must begin with the test server's API address.
        Assert.All(news, item => Assert.StartsWith(ApiUrl, item.ImageUrl));
        Assert.Equal("IxmeRix", gameInfo.Title);
        Assert.StartsWith(ApiUrl, gameInfo.DownloadUrl);
    }

    [Fact]
    public async Task Feeds_are_empty_when_the_server_cannot_be_reached()
    {
        // The variable is changed before ApiService is created, so this provider is built against
        // an address with no server.
        Environment.SetEnvironmentVariable("IXBETIA_API_URL", UnreachableUrl() + "/api/");
        var content = new ContentProvider(new ApiService());

        Assert.Empty(await content.GetNewsItemsAsync());
        Assert.Empty(await content.GetUpdatesAsync());
        Assert.Empty(await content.GetCommunityItemsAsync());
        // With no server, the list feeds come back empty, while game info comes back null.
        Assert.Null(await content.GetGameInfoAsync());
    }

    [Fact]
    public void Card_dates_read_friendly_and_fall_back()
    {
        Assert.Equal("Nov. 30 2026", ((DateTime?)new DateTime(2026, 11, 30)).ToUserFriendlyDate());
        // Null and whitespace-only input both give "N/A", while text that does not parse as a date
        // is returned unchanged.
        Assert.Equal("N/A", ((DateTime?)null).ToUserFriendlyDate());
        Assert.Equal("Dec. 1 2026", "2026-12-01".ToUserFriendlyDate());
        Assert.Equal("N/A", " ".ToUserFriendlyDate());
        Assert.Equal("next week", "next week".ToUserFriendlyDate());
    }

    [Fact]
    public async Task Connection_check_reports_a_lost_and_a_restored_connection()
    {
        string url = UnreachableUrl();
        Environment.SetEnvironmentVariable("IXBETIA_API_URL", url + "/api/");
        var connection = new ConnectionService(new ApiService());
        // Events are queued here so the test can wait for each one with TryTake, which gives false
        // if nothing arrives within 10 seconds.
        var states = new BlockingCollection<bool>();
        connection.ConnectionStatusChanged += (s, isConnected) => states.Add(isConnected);

        connection.CheckConnection();
        Assert.True(states.TryTake(out bool first, TimeSpan.FromSeconds(10)));
        Assert.False(first);

        // The server starts on the address that was unreachable, so the retry now finds a
        // listener; "await using" stops it when the test ends.
        var (server, _) = await StartServerAsync(url);
        await using var _server = server;
        connection.RetryConnection();
        Assert.True(states.TryTake(out bool second, TimeSpan.FromSeconds(10)));
        Assert.True(second);
    }
}
