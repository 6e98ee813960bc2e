/*
 * Runs as a hosted worker that samples monitoring data once per second, posts each sample to the
 * URL in the SendDataUrl setting, and also posts minute and hour aggregates. A producer task fills
 * a bounded BlockingCollection shared with a consumer task. The consumer sends each sample and
 * adds it to two lists. When a list reaches 60 or 3600 samples, the list is handed to
 * IAggregateDataService on a separate task. Both services come from one scope that lives as long
 * as ExecuteAsync.
 */
using Common.Entities;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using MonitoringService.Services.Contracts;
using System.Collections.Concurrent;
using System.Net.Http.Json;

namespace MonitoringService.BackgroundServices
{
    public class WindowsBackgroundService : BackgroundService
    {
        private const int MAX_QUEUE_SIZE = 5000;
        /// <summary>
        /// Sample counts rather than durations: at one sample per second, 60 samples cover a minute
        /// and 3600 cover an hour.
        /// </summary>
        private const int MINUTE_IN_SECONDS = 60;
        private const int HOUR_IN_SECONDS = 3600;

        private readonly ILogger<WindowsBackgroundService> _logger;
        private readonly IServiceProvider _serviceProvider;
        private readonly IConfiguration _configuration;
        private readonly HttpClient _httpClient;
        /// <summary>
        /// The single hand-off point between the producer and consumer tasks, capped at
        /// MAX_QUEUE_SIZE items.
        /// </summary>
        private readonly BlockingCollection<MonitoringData> _monitoringData;


        public WindowsBackgroundService(ILogger<WindowsBackgroundService> logger, IHttpClientFactory httpClientFactory,
           IConfiguration configuration, IServiceProvider serviceProvider)
        {
            _logger = logger;
            _serviceProvider = serviceProvider;
            _configuration = configuration;
            _httpClient = httpClientFactory.CreateClient();
            _monitoringData = new BlockingCollection<MonitoringData>(MAX_QUEUE_SIZE);
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // The scope is disposed only when ExecuteAsync returns, so the resolved services stay
            // valid for both loops.
            using var scope = _serviceProvider.CreateScope();

            var dataService = scope.ServiceProvider.GetRequiredService<IDataService>();
            var aggregateDataService = scope.ServiceProvider.GetRequiredService<IAggregateDataService>();
            try
            {
                Task producerTask = Task.Run(async () =>
                {
                    using PeriodicTimer producerTimer = new PeriodicTimer(TimeSpan.FromSeconds(1));
                    try
                    {
                        // On cancellation WaitForNextTickAsync throws OperationCanceledException,
                        // so the loop normally ends through the exception rather than the
                        // condition.
                        while (await producerTimer.WaitForNextTickAsync(stoppingToken) && !stoppingToken.IsCancellationRequested)
                        {
                            MonitoringData monitoringData = await dataService.CollectMonitoringData(stoppingToken);
                            // When 5000 samples are already waiting, TryAdd returns false at once
                            // and this sample is not queued.
                            _monitoringData.TryAdd(monitoringData);
                        }
                    }
                    finally
                    {
                        // Marking the queue complete lets GetConsumingEnumerable finish once the
                        // queue is empty, which ends the consumer's foreach and while loops.
                        _monitoringData.CompleteAdding();
                    }
                }, stoppingToken);

                Task consumerTask = Task.Run(async () =>
                {
                    using PeriodicTimer consumerTimer = new PeriodicTimer(TimeSpan.FromMilliseconds(500));
                    List<MonitoringData> aggregatedMonitoringDataMinute = new List<MonitoringData>();
                    List<MonitoringData> aggregatedMonitoringDataHour = new List<MonitoringData>();
                    while (!stoppingToken.IsCancellationRequested && !_monitoringData.IsCompleted)
                    {
                        if (await consumerTimer.WaitForNextTickAsync(stoppingToken))
                        {
                            // GetConsumingEnumerable blocks waiting for new items until adding
                            // completes or the token is cancelled, so the timer tick only gates
                            // entry to this loop.
                            foreach (var monitoringData in _monitoringData.GetConsumingEnumerable(stoppingToken))
                            {
                                await SendMonitoringData(monitoringData, stoppingToken);
                                aggregatedMonitoringDataMinute.Add(monitoringData);
                                aggregatedMonitoringDataHour.Add(monitoringData);

                                // For example, the 60th sample triggers a minute aggregate and
                                // empties that list, while the hour list keeps growing until 3600.
                                if (aggregatedMonitoringDataMinute.Count >= MINUTE_IN_SECONDS)
                                {
                                    HandleAggregatedData(aggregateDataService, aggregatedMonitoringDataMinute, Granularity.Minute, stoppingToken);
                                }

                                if (aggregatedMonitoringDataHour.Count >= HOUR_IN_SECONDS)
                                {
                                    HandleAggregatedData(aggregateDataService, aggregatedMonitoringDataHour, Granularity.Hour, stoppingToken);
                                }
                            }
                        }
                    }
                }, stoppingToken);

                // Cancellation from either task surfaces here and is caught below as
                // OperationCanceledException.
                await Task.WhenAll(producerTask, consumerTask);
            }
            catch (OperationCanceledException ex)
            {
                _logger.LogInformation(ex, "Task Canceled: {Message}", ex.Message);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "{Message}", ex.Message);
                // Any other failure ends the whole process with exit code 1.
                Environment.Exit(1);
            }
            finally
            {
                // Marks the queue complete even if the producer task never reached its own finally
                // block.
                _monitoringData.CompleteAdding();
            }
        }

        /// <summary>
        /// Copies the batch and clears the original on the consumer's thread, so the consumer can
        /// refill the list while aggregation runs. The started task is not awaited, so its outcome
        /// never reaches ExecuteAsync.
        /// </summary>
        private void HandleAggregatedData(IAggregateDataService aggregateDataService, List<MonitoringData> aggregatedMonitoringData, Granularity granularity, CancellationToken stoppingToken)
        {
            List<MonitoringData> copyList = new List<MonitoringData>(aggregatedMonitoringData);
            aggregatedMonitoringData.Clear();

            _ = Task.Run(async () =>
            {
                MonitoringData monitoringData = aggregateDataService.AggregateMonitoringData(copyList, granularity, stoppingToken);
                await SendMonitoringData(monitoringData, stoppingToken);
            }, stoppingToken);
        }

        /// <summary>
        /// Makes up to five attempts, with retry values 0 to 4. After a non-success status it waits
        /// 2 seconds before the next attempt. After a request error or timeout it logs and retries
        /// at once. Any other exception propagates. After five failures it returns normally without
        /// sending the data.
        /// </summary>
        private async Task SendMonitoringData(MonitoringData monitoringData, CancellationToken stoppingToken)
        {
            for (int retry = 0; retry < 5; retry++)
            {
                try
                {
                    // The URL is read from configuration on every attempt.
                    HttpResponseMessage httpResponseMessage = await _httpClient.PostAsJsonAsync(_configuration["SendDataUrl"], monitoringData, stoppingToken);

                    if (httpResponseMessage.IsSuccessStatusCode)
                    {
                        break;
                    }
                    else
                    {
                        _logger.LogError("Failed to send monitoring data to API. Status code: {StatusCode}. Retry attempt: {RetryAttempt}", httpResponseMessage.StatusCode, retry);
                        if (retry < 5) // Retry up to 5 times
                        {
                            await Task.Delay(TimeSpan.FromSeconds(2), stoppingToken);
                        }
                    }
                }
                catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException { InnerException: TimeoutException })
                {
                    _logger.LogError(ex, "Error sending monitoring data to API. Retry attempt: {RetryAttempt}", retry);
                }
            }
        }

        public override void Dispose()
        {
            // The queue is disposed here, before the base class disposes.
            _monitoringData.Dispose();
            GC.SuppressFinalize(this);
            base.Dispose();
        }
    }
}
