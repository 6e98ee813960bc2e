/*
 * Keeps the data service's source list current: it fetches source info at start-up and then every
 * minute, and hands each result to IDataService.SetSources. Both services come from one scope held
 * for the whole loop. A non-cancellation exception is logged and stops all further refreshes.
 */
using MonitoringService.Services.Contracts;
using static System.TimeSpan;

namespace MonitoringService.BackgroundServices;

public class SourceBackgroundService : BackgroundService
{
    private readonly ILogger<SourceBackgroundService> _logger;
    private readonly IServiceProvider _serviceProvider;

    public SourceBackgroundService(ILogger<SourceBackgroundService> logger, IServiceProvider serviceProvider)
    {
        _logger = logger;
        _serviceProvider = serviceProvider;
    }
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var dataService = scope.ServiceProvider.GetRequiredService<IDataService>();
            var sourceService = scope.ServiceProvider.GetRequiredService<ISourceService>();
            var sourceInfos = await sourceService.GetSourcesInfo(stoppingToken);
            dataService.SetSources(sourceInfos);
            using PeriodicTimer producerTimer = new(FromMinutes(1));
            // Host shutdown makes WaitForNextTickAsync throw OperationCanceledException, which is
            // logged at information level.
            while (await producerTimer.WaitForNextTickAsync(stoppingToken)
                   && !stoppingToken.IsCancellationRequested)
            {
                sourceInfos = await sourceService.GetSourcesInfo(stoppingToken);
                dataService.SetSources(sourceInfos);
            }

        }
        catch (OperationCanceledException ex)
        {
            _logger.LogInformation(ex, "Task Canceled: {Message}", ex.Message);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred in SourceBackgroundService: {Message}", ex.Message);
        }
    }
}
