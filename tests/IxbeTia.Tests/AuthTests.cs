/*
 * Tests sign-in end to end with AuthService and ApiService against the configured API server. They
 * cover registering an email once, signing in only with the right password, restoring the sign-in
 * from the saved token on the next start, dropping it when the server rejects it or can't be
 * reached, and logging out. The last test drives the other AuthService, in Services.Auth, with
 * fake HTTP, settings and profile services, so it needs no server.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using IxbeTia.Configuration;
using IxbeTia.Services;
using IxbeTia.Services.Api;
using IxbeTia.Services.Interfaces;
using Xunit;

namespace IxbeTia.Tests;

public class AuthTests : TestEnvironment
{
    private const string Email = "ada@example.com";
    private const string Password = "analytical-engine";

    /// <summary>
    /// Registration's result is ignored, since callers only need a signed-in service.
    /// </summary>
    private static async Task<AuthService> SignedInAsync()
    {
        var auth = new AuthService(new ApiService());
        await auth.RegisterAsync(Email, Password, "Ada Lovelace", "ada", "5551234567");
        Assert.True(await auth.LoginAsync(Email, Password));
        return auth;
    }

    [Fact]
    public async Task Register_accepts_a_new_email_once()
    {
        var auth = new AuthService(new ApiService());

        Assert.True(await auth.RegisterAsync(Email, Password, "Ada Lovelace", "ada", "5551234567"));
        // Only the email decides here: a second registration with a different name, password and
        // phone must fail.
        Assert.False(await auth.RegisterAsync(Email, "other", "Ada Byron", "ada", "5550000000"));
    }

    [Fact]
    public async Task Sign_in_saves_the_token_and_user_only_for_the_right_password()
    {
        var auth = new AuthService(new ApiService());
        await auth.RegisterAsync(Email, Password, "Ada Lovelace", "ada", "5551234567");

        Assert.False(await auth.LoginAsync(Email, "wrong"));
        Assert.False(auth.IsLoggedIn);
        Assert.Null(await auth.GetAuthTokenAsync());

        Assert.True(await auth.LoginAsync(Email, Password));
        Assert.True(auth.IsLoggedIn);
        // CurrentFirstName holds the full name given at registration.
        Assert.Equal("Ada Lovelace", auth.CurrentFirstName);
        Assert.NotEmpty(await auth.GetAuthTokenAsync());
    }

    [Fact]
    public async Task Next_start_signs_in_with_the_saved_token()
    {
        var first = await SignedInAsync();

        // A fresh service with a fresh ApiService plays the next start, so it can succeed only
        // from what the first one saved.
        var next = new AuthService(new ApiService());

        Assert.True(await next.CheckSavedTokenAsync());
        Assert.True(next.IsLoggedIn);
        Assert.Equal(first.CurrentUserId, next.CurrentUserId);
        Assert.Equal("Ada Lovelace", next.CurrentFirstName);
        Assert.Equal(Email, next.CurrentEmail);
    }

    [Fact]
    public async Task Next_start_removes_a_saved_token_the_server_rejects()
    {
        await SignedInAsync();
        // A restarted server knows none of the tokens it issued before.
        var (restarted, apiUrl) = await StartServerAsync("http://127.0.0.1:0");
        await using var _ = restarted;
        Environment.SetEnvironmentVariable("IXBETIA_API_URL", apiUrl);

        var next = new AuthService(new ApiService());

        Assert.False(await next.CheckSavedTokenAsync());
        Assert.False(next.IsLoggedIn);
        Assert.Null(await next.GetAuthTokenAsync());
    }

    [Fact]
    public async Task Next_start_without_the_server_removes_the_saved_token()
    {
        await SignedInAsync();
        // The trailing /api/ keeps relative endpoints such as auth/login resolving under the API
        // path.
        Environment.SetEnvironmentVariable("IXBETIA_API_URL", UnreachableUrl() + "/api/");

        var next = new AuthService(new ApiService());

        Assert.False(await next.CheckSavedTokenAsync());
        Assert.Null(await next.GetAuthTokenAsync());
    }

    [Fact]
    public async Task Logout_leaves_no_saved_sign_in()
    {
        var auth = await SignedInAsync();

        Assert.True(await auth.LogoutAsync());

        Assert.False(auth.IsLoggedIn);
        Assert.Null(await auth.GetAuthTokenAsync());
        // A new service must find nothing to restore.
        Assert.False(await new AuthService(new ApiService()).CheckSavedTokenAsync());
    }

    [Fact]
    public async Task Api_key_service_logout_drops_the_token_it_held()
    {
        var auth = new Services.Auth.AuthService(new TokenReply(), new NoSettings(), new NoProfiles());
        Assert.True(await auth.LoginAsync(Email, Password));

        auth.Logout();

        Assert.False(auth.IsAuthenticated());
        Assert.Null(auth.AuthToken);
    }

    private sealed class TokenReply : IHttpClientService
    {
        /// <summary>
        /// Every POST gets the same success envelope with a token in data, whatever its URL or
        /// body, which is all the login needs.
        /// </summary>
        public Task<HttpResponseMessage> PostAsync(string url, HttpContent content) =>
            Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("{\"success\":true,\"data\":{\"token\":\"t0k3n\"}}") });
        /// <summary>
        /// Any GET throws, so the test passes only if the login completes with a POST alone.
        /// </summary>
        public Task<HttpResponseMessage> GetAsync(string url) => throw new NotSupportedException();
        public void SetAuthToken(string? token) { }
        public void ResetAuth() { }
    }

    private sealed class NoSettings : ISettingsService
    {
        public void SecureCredentialsAllowed(bool allowed) { }
        public void SaveCredentials(string username, string token) { }
        public (string? username, string? token) LoadCredentials() => (null, null);
        public void ClearSavedCredentials() { }
        public void ClearToken() { }
    }

    private sealed class NoProfiles : IProfileService
    {
        public Task CreateProfileAsync(string? id) => Task.CompletedTask;
    }
}
