/*
 * Tests GameManager's download, install, installation check and version comparison, plus
 * HttpFileDownloader's result for a failing address. Every manager is built from a fresh
 * ApiService and installs into a Games folder under the test's temporary home. Some tests install
 * with one manager and check with a second, so the check must find the game without the first
 * manager's state. The offline test installs first and only then points the API address at a port
 * with no server.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using IxbeTia.Services;
using IxbeTia.Services.Interfaces;
using Xunit;

namespace IxbeTia.Tests;

public class GameTests : TestEnvironment
{
    /// <summary>
    /// One ApiService instance is shared by GameManager and AuthService.
    /// </summary>
    private static GameManager NewGameManager(IApiService api) =>
        new GameManager(api, new HttpFileDownloader(), new AuthService(api));

    private string GameFolder => Path.Combine(Home, "Games", "IxmeRix");

    [Fact]
    public async Task Install_downloads_and_extracts_the_game()
    {
        var game = NewGameManager(new ApiService());
        double lastProgress = 0;
        // Only the most recent progress value is kept; a finished install must end by reporting 1.
        game.DownloadProgressChanged += (s, progress) => lastProgress = progress;

        Assert.True(await game.DownloadGameAsync(GameFolder));

        Assert.True(File.Exists(Path.Combine(GameFolder, "IxmeRix.exe")));
        Assert.Equal("1.2.0", File.ReadAllText(Path.Combine(GameFolder, "version.txt")));
        Assert.True(game.IsGameInstalled);
        Assert.Equal(1, lastProgress);
    }

    [Fact]
    public async Task Download_from_a_failing_url_gives_false()
    {
        var downloader = new HttpFileDownloader();

        // A failing address must give false instead of throwing.
        Assert.False(await downloader.DownloadFileAsync(ApiUrl + "game/missing", Path.Combine(Home, "missing.zip")));
    }

    [Fact]
    public async Task Installation_check_finds_the_saved_game_and_compares_versions()
    {
        await NewGameManager(new ApiService()).DownloadGameAsync(GameFolder);
        var game = NewGameManager(new ApiService());
        string? status = null;
        game.GameStatusChanged += (s, text) => status = text;

        Assert.True(await game.CheckGameInstallationAsync());
        Assert.Equal(GameFolder, game.GameInstallPath);
        Assert.False(game.IsUpdateAvailable);
        Assert.Equal("Game installed", status);

        // An installed version of 1.1.4 is below the latest 1.2.0, so the same check now reports
        // an update and names the latest version.
        File.WriteAllText(Path.Combine(GameFolder, "version.txt"), "1.1.4");
        Assert.True(await game.CheckGameInstallationAsync());
        Assert.True(game.IsUpdateAvailable);
        Assert.Equal("Update available: 1.2.0", status);
    }

    [Fact]
    public async Task Installation_check_offline_keeps_the_installed_game()
    {
        await NewGameManager(new ApiService()).DownloadGameAsync(GameFolder);
        // The install above ran against the working server, so only the check that follows runs
        // offline.
        Environment.SetEnvironmentVariable("IXBETIA_API_URL", UnreachableUrl() + "/api/");
        var game = NewGameManager(new ApiService());
        string? status = null;
        game.GameStatusChanged += (s, text) => status = text;

        Assert.True(await game.CheckGameInstallationAsync());

        // "Unknown" doesn't parse as a version, so it is compared as text.
        Assert.Equal("Unknown", game.LatestVersion);
        // "Unknown" differs from the installed "1.2.0", so an update is still reported.
        Assert.True(game.IsUpdateAvailable);
        Assert.Equal("Update available: Unknown", status);
    }
}
