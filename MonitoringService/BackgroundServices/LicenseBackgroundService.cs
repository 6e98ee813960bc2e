/*
 * Keeps the data service's license current: it fetches license info once at start-up, then again
 * every minute, and passes each result to IDataService.SetLicense. Both services are resolved from
 * one scope that lives for the whole loop, so the same instances serve every tick. Any exception
 * other than cancellation is logged and ends the loop, and no further refresh happens after that.
 */
using MonitoringService.Services.Contracts;
using static System.TimeSpan;

namespace MonitoringService.BackgroundServices;

public class LicenseBackgroundService : BackgroundService
{
    private readonly ILogger<LicenseBackgroundService> _logger;
    private readonly IServiceProvider _serviceProvider;

    public LicenseBackgroundService(
        ILogger<LicenseBackgroundService> logger, 
        IServiceProvider serviceProvider)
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
            var licenseService = scope.ServiceProvider.GetRequiredService<ILicenseService>();
            var licenseInfo = await licenseService.GetLicenseInfo(stoppingToken);
            dataService.SetLicense(licenseInfo);
            using PeriodicTimer producerTimer = new(FromMinutes(1));
            // WaitForNextTickAsync throws OperationCanceledException when the host stops. That
            // lands in the first catch and is logged at information level, not as an error.
            while (await producerTimer.WaitForNextTickAsync(stoppingToken) 
                   && !stoppingToken.IsCancellationRequested)
            {
                licenseInfo = await licenseService.GetLicenseInfo(stoppingToken);
                dataService.SetLicense(licenseInfo);
            }

        }
        catch (OperationCanceledException ex)
        {
            _logger.LogInformation(ex, "Task Canceled: {Message}", ex.Message);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred in LicenseBackgroundService: {Message}", ex.Message);
        }
    }
}
