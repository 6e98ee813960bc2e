/*
 * Fetches license information as JSON from the "license" path appended to the ReceiveDataUrl
 * setting, using a client created from the factory. Any exception, including a 404 status or a
 * cancellation, is logged and turned into a null result.
 */
using System.Net.Http.Json;
using Microsoft.Extensions.Configuration;
using MonitoringService.Services.Contracts;
using Common.Entities;

namespace MonitoringService.Services;

public class LicenseService : ILicenseService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<LicenseService> _logger;
    private readonly IConfiguration _configuration;

    public LicenseService(
        ILogger<LicenseService> logger,
        IHttpClientFactory httpClientFactory,
        IConfiguration configuration)
    {
        _httpClient = httpClientFactory.CreateClient();
        _logger = logger;
        _configuration = configuration;
    }

    public async Task<LicenseInfo?> GetLicenseInfo(CancellationToken stoppingToken)
    {
        try
        {
            var url = _configuration["ReceiveDataUrl"] + "license";
            return await _httpClient.GetFromJsonAsync<LicenseInfo?>(url, stoppingToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "{Message}", ex.Message);
            return null;
        }
    }
}
