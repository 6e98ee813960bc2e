/*
 * Reduces a list of samples to one aggregated sample at the given granularity.
 */
using Common.Entities;

namespace MonitoringService.Services.Contracts
{
    public interface IAggregateDataService
    {
        MonitoringData AggregateMonitoringData(List<MonitoringData> monitoringDataList, Granularity granularity, CancellationToken stoppingToken);
    }
}
