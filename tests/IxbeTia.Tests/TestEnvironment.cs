using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Xunit;

// The tests point the program at its server and its files through environment variables.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxbeTia.Tests;

/// <summary>
/// Each test gets its own home for the program's files and its own stand-in server, which
/// IXBETIA_API_URL points at.
/// </summary>
public abstract class TestEnvironment : IAsyncLifetime
{
    protected readonly string Home = Directory.CreateTempSubdirectory("ixbetia-").FullName;
    protected string ApiUrl = "";
    private WebApplication? _server;

    public async Task InitializeAsync()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Home, "data"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, "config"));
        (_server, ApiUrl) = await StartServerAsync("http://127.0.0.1:0");
        Environment.SetEnvironmentVariable("IXBETIA_API_URL", ApiUrl);
    }

    public async Task DisposeAsync()
    {
        await _server!.DisposeAsync();
        Directory.Delete(Home, true);
    }

    /// <returns>The running server and its API address</returns>
    protected static async Task<(WebApplication server, string apiUrl)> StartServerAsync(string url)
    {
        var server = ApiServer.Build(["--urls", url, "--Logging:LogLevel:Default", "Warning"]);
        await server.StartAsync();
        return (server, server.Urls.First() + "/api/");
    }

    /// <summary>
    /// A loopback address where nothing listens
    /// </summary>
    protected static string UnreachableUrl()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return $"http://127.0.0.1:{port}";
    }
}
