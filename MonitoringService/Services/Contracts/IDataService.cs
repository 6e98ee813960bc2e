/*
 * Produces one monitoring sample per call, accepts source and license settings, and returns the
 * local IP address as a string.
 */
using Common.Entities;
using MonitoringService.Models;

namespace MonitoringService.Services.Contracts
{
    public interface IDataService
    {
        Task<MonitoringData> CollectMonitoringData(CancellationToken stoppingToken);
        void SetSources(List<SourceInfo> sources);
        void SetLicense(LicenseInfo licenseInfo);
        Task<string> GetLocalIPAddress(CancellationToken stoppingToken);
    }
}
