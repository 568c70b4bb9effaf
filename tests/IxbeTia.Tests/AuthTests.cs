using System;
using System.Threading.Tasks;
using IxbeTia.Services;
using Xunit;

namespace IxbeTia.Tests;

public class AuthTests : TestEnvironment
{
    private const string Email = "ada@example.com";
    private const string Password = "analytical-engine";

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
        Assert.Equal("Ada Lovelace", auth.CurrentFirstName);
        Assert.NotEmpty(await auth.GetAuthTokenAsync());
    }

    [Fact]
    public async Task Next_start_signs_in_with_the_saved_token()
    {
        var first = await SignedInAsync();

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
        Assert.False(await new AuthService(new ApiService()).CheckSavedTokenAsync());
    }
}
