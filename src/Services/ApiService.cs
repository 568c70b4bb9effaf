/*
 * Sends JSON requests to the back end through one HttpClient whose base address is read from
 * ApiSettings.BaseUrl when the service is built, so a later change of the environment variable
 * needs a new instance. GET and POST replies are checked for a success status before their bodies
 * are read as JSON. The bearer header set by SetAuthHeader goes with every later request until
 * ClearAuthHeader.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Threading.Tasks;
using IxbeTia.Configuration;
using IxbeTia.Services.Interfaces;
using IxbeTia.Utils;

namespace IxbeTia.Services;

/// <summary>
/// Talks JSON to the back-end API at ApiSettings.BaseUrl. A reply whose status is not success
/// throws HttpRequestException.
/// </summary>
public class ApiService : IApiService
{
    private readonly HttpClient _httpClient;

    public ApiService()
    {
        _httpClient = new HttpClient { BaseAddress = new Uri(ApiSettings.BaseUrl) };
    }

    public Task<T> FetchDataAsync<T>(string endpoint)
    {
        return GetAsync<T>(endpoint);
    }

    public async Task<TResponse> GetAsync<TResponse>(string endpoint)
    {
        using var response = await _httpClient.GetAsync(endpoint);
        // Throws before the body is read, so an error reply such as a 401 never reaches
        // deserialization.
        response.EnsureSuccessStatusCode();
        return await JsonHelper.DeserializeFromResponseAsync<TResponse>(response);
    }

    public async Task<TResponse> PostAsync<TRequest, TResponse>(string endpoint, TRequest request)
    {
        using var response = await _httpClient.PostAsync(endpoint, JsonContent.Create(request));
        response.EnsureSuccessStatusCode();
        return await JsonHelper.DeserializeFromResponseAsync<TResponse>(response);
    }

    public void SetAuthHeader(string token)
    {
        _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
    }

    public void ClearAuthHeader()
    {
        _httpClient.DefaultRequestHeaders.Authorization = null;
    }
}
