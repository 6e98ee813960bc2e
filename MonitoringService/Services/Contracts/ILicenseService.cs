/*
 * Fetches license information asynchronously; the result may be null.
 */
using Common.Entities;

namespace MonitoringService.Services.Contracts
{
    public interface ILicenseService
    {
        Task<LicenseInfo?> GetLicenseInfo(CancellationToken stoppingToken);
    }
}
