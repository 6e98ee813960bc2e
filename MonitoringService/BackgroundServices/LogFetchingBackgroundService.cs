/*
 * Collects recent events from up to three Windows event logs and posts them as JSON to the
 * configured SendDataUrl. One pass runs at once, then another every ten seconds. GetLogs builds
 * one XPath query over whichever logs exist, reads up to 1,000 records newest-first, and stamps
 * each with the machine name, local IP and license info. SendLogsData then retries the POST up to
 * five times. An unhandled error ends the loop.
 */
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Net.Http.Json;
using System.Text;
using Common.Entities;
using Microsoft.Extensions.Configuration;
using MonitoringService.Services.Contracts;
using static System.TimeSpan;

namespace MonitoringService.BackgroundServices;
public class LogFetchingBackgroundService : BackgroundService
{
    private const string MONITORING_SERVICE = "Monitoring Service";
    private const string TIGER_BRIDGE = "Tiger Bridge";
    private const string SURVEILLANCE_BRIDGE = "Surveillance Bridge";

    private readonly ILogger<LogFetchingBackgroundService> _logger;
    private readonly IDataService _dataService;
    private readonly HttpClient _httpClient;
    private readonly IConfiguration _configuration;
    private readonly ILicenseService _licenseService;

    public LogFetchingBackgroundService(
        ILogger<LogFetchingBackgroundService> logger,
        IHttpClientFactory httpClientFactory,
        IDataService dataService,
        IConfiguration configuration,
        ILicenseService licenseService)
    {
        _logger = logger;
        _dataService = dataService;
        _httpClient = httpClientFactory.CreateClient();
        _configuration = configuration;
        _licenseService = licenseService;
    }
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        try
        {
            var logs = await GetLogs(stoppingToken);
            await SendLogsData(logs, stoppingToken);
            using PeriodicTimer producerTimer = new(FromSeconds(10));
            while (await producerTimer.WaitForNextTickAsync(stoppingToken)
                && !stoppingToken.IsCancellationRequested)
            {
                logs = await GetLogs(stoppingToken);
                await SendLogsData(logs, stoppingToken);
            }
        }
        catch (OperationCanceledException ex)
        {
            _logger.LogInformation(ex, "Task Canceled: {Message}", ex.Message);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred in LogFetchingBackgroundService.ExecuteAsync(): {Message}", ex.Message);
        }
    }
    /// <summary>
    /// If reading fails partway through, the records gathered so far are still returned rather than
    /// discarded.
    /// </summary>
    private async Task<List<LogInfo>> GetLogs(CancellationToken cancellationToken)
    {
        var machineName = Environment.MachineName;
        var ipAddress = await _dataService.GetLocalIPAddress(cancellationToken) ?? string.Empty;
        // License info is fetched once per call and attached to every record in this batch.
        var licenseInfo = await _licenseService.GetLicenseInfo(cancellationToken);
        var logs = new List<LogInfo>();
        var eventLogs = new[] { MONITORING_SERVICE, TIGER_BRIDGE, SURVEILLANCE_BRIDGE };
        var query = new StringBuilder();
        foreach (var eventLog in eventLogs)
        {
            // Logs not registered on this machine are skipped, so the query names only channels
            // that exist.
            if (EventLog.Exists(eventLog))
            {
                if (eventLog.Equals(MONITORING_SERVICE))
                {
                    // The service's own log is limited to Level 2 (error) and Level 3 (warning).
                    // The bridge logs also include Level 0 (log always) and Level 4 (information).
                    query.AppendLine("<Select Path=\"Monitoring Service\">*[System[(Level=2 or Level=3)]]</Select>");
                }
                else
                {
                    query.AppendLine($"<Select Path=\"{eventLog}\">*[System[(Level=0 or Level=2 or Level=3 or Level=4)]]</Select>");
                }
            }
        }
        // All Select elements share one Query, so a single reader returns the events of every
        // included log merged together.
        var queryXPath = $"<QueryList><Query Id=\"0\" Path=\"Monitoring Service\">{query}</Query></QueryList>";
        // ReverseDirection makes the reader start at the newest event, so the 1,000-event cap
        // keeps the most recent records.
        var evtQuery = new EventLogQuery(
            MONITORING_SERVICE,
            PathType.LogName,
            queryXPath)
        {
            ReverseDirection = true
        };
        var eventsToRead = 1_000;
        try
        {
            using var reader = new EventLogReader(evtQuery);
            while (true)
            {
                // ReadEvent returns null once the query is exhausted, which ends the loop before
                // the cap is reached.
                using var eventRecord = reader.ReadEvent();
                if (eventRecord == null)
                    break;
                // A missing task name is recorded as "(0)". A null TimeCreated is copied as is and
                // only produces a warning.
                logs.Add(new LogInfo
                {
                    MachineName = machineName,
                    IpAddress = ipAddress,
                    Type = eventRecord.LevelDisplayName,
                    DateTime = eventRecord.TimeCreated,
                    Source = eventRecord.ProviderName,
                    Description = eventRecord.FormatDescription(),
                    TaskCategory = eventRecord.TaskDisplayName ?? "(0)",
                    LicenseInfo = licenseInfo
                });
                if (eventRecord.TimeCreated == null)
                {
                    _logger.LogWarning("Event:{event} has no TimeCreated", eventRecord);
                }

                // The pre-decrement counts this record: the counter starts at 1,000, and the
                // 1,000th added record brings it to 0 and stops reading.
                if (--eventsToRead == 0)
                {
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred in LogFetchingBackgroundService.GetLogs(): {Message}", ex.Message);
            return logs;
        }
        return logs;
    }

    /// <summary>
    /// Makes up to five POST attempts (i = 0 to 4) and stops at the first success status. A
    /// non-success status is logged with the zero-based attempt number and followed by a two-second
    /// wait. An HttpRequestException or a timeout-caused TaskCanceledException is logged and
    /// retried at once with no wait. Other exceptions, including cancellation of stoppingToken,
    /// propagate to ExecuteAsync.
    /// </summary>
    private async Task SendLogsData(List<LogInfo> logs, CancellationToken stoppingToken)
    {
        for (var i = 0; i < 5; i++)
        {
            try
            {
                // The path is appended with a leading slash, so SendDataUrl is expected to have no
                // trailing one.
                var url = _configuration["SendDataUrl"] + "/sendlogsdata";
                var response = await _httpClient.PostAsJsonAsync(url, logs, stoppingToken);
                if (response.IsSuccessStatusCode)
                {
                    break;
                }
                _logger.LogError("Failed to send logs to API. Status code: {StatusCode}. Retry attempt: {RetryAttempt}",
                    response.StatusCode,
                    i);

                if (i < 5)
                {
                    await Task.Delay(FromSeconds(2), stoppingToken);
                }
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException { InnerException: TimeoutException })
            {
                _logger.LogError(ex, "Error sending logs to API. Retry attempt: {RetryAttempt}", i);
            }
        }
    }
}
