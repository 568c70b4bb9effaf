/*
 * Tracks whether the backend can be reached by making a test request in the background, and raises
 * ConnectionStatusChanged only when the status actually flips. CheckConnection returns at once.
 * The result arrives later through the IsConnected setter, which runs inside the background task.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using IxbeTia.Services.Interfaces;

namespace IxbeTia.Services;

public class ConnectionService : IConnectionService
{
    private readonly IApiService _apiService;
    /// <summary>
    /// This flag stops overlapping checks. It is cleared in the finally block, whatever the outcome
    /// of the request.
    /// </summary>
    private bool _isChecking = false;
    
    public bool IsConnected 
    { 
        get => _isConnected;
        // Because the setter compares before it raises the event, repeated results with the same
        // value stay silent.
        private set
        {
            if (_isConnected != value)
            {
                _isConnected = value;
                ConnectionStatusChanged?.Invoke(this, _isConnected);
            }
        }
    }
    
    public event EventHandler<bool>? ConnectionStatusChanged;
    
    /// <summary>
    /// The status starts as true, so a first successful check raises nothing and only a failure
    /// produces an event.
    /// </summary>
    private bool _isConnected = true;
    
    public ConnectionService(IApiService apiService)
    {
        _apiService = apiService ?? throw new ArgumentNullException(nameof(apiService));
    }
    
    public void CheckConnection()
    {
        if (_isChecking)
        {
            return; // Avoid multiple simultaneous checks
        }
        
        _isChecking = true;
        
        // Run connection check in background
        Task.Run(async () =>
        {
            try
            {
                // Try to fetch a simple endpoint that should always work
                await _apiService.FetchDataAsync<object>("news");
                IsConnected = true;
            }
            catch (HttpRequestException)
            {
                // Network connection error
                IsConnected = false;
            }
            catch (TaskCanceledException)
            {
                // Request timed out
                IsConnected = false;
            }
            catch (Exception)
            {
                // Any other exception
                IsConnected = false;
            }
            finally
            {
                _isChecking = false;
            }
        });
    }
    
    public void RetryConnection()
    {
        // Shares the in-progress guard, so a retry during a running check does nothing.
        CheckConnection();
    }
}
