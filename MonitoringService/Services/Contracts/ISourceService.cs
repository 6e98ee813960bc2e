/*
 * Fetches the list of sources and an optional used-space upper threshold, which may be null.
 */
using MonitoringService.Models;

namespace MonitoringService.Services.Contracts
{
    public interface ISourceService
    {
        Task<List<SourceInfo>> GetSourcesInfo(CancellationToken stoppingToken);
        Task<double?> GetUsedSpaceUpperThreshold(CancellationToken stoppingToken);
    }
}
