/*
 * Reduces a list of monitoring samples to one. Numeric machine readings and per-drive readings are
 * averaged. Timestamp, names, total memory, capacity, threshold, sources, services, network and
 * license are taken from the last sample, and the caller's granularity is stamped on the result.
 */
using Common.Entities;
using MonitoringService.Services.Contracts;

namespace MonitoringService.Services;

public class AggregateDataService : IAggregateDataService
{
    public MonitoringData AggregateMonitoringData(List<MonitoringData> monitoringDataList, Granularity granularity, CancellationToken stoppingToken)
    {
        // The list must not be empty, because indexing [^1] on an empty list throws. Averages over
        // nullable values skip nulls: CPU 10, null and 30 average to 20, and a column that is null
        // in every sample stays null.
        var last = monitoringDataList[^1];
        var machine = new Machine(last.Machine.Name,
            monitoringDataList.Average(d => d.Machine.Cpu),
            (long?)monitoringDataList.Average(d => d.Machine.AvailableMemoryMB),
            last.Machine.TotalMemoryMB,
            (long?)monitoringDataList.Average(d => d.Machine.VideoMediasQueue),
            last.Machine.IpAddress);

        // Volumes from all samples are grouped by drive letter, so a drive that is missing from
        // some samples is averaged only over the samples that contain it. Casting to long
        // truncates, so 2.5 becomes 2.
        var volumes = monitoringDataList
            .SelectMany(d => d.Volumes)
            .GroupBy(v => v.DriveLetter)
            .Select(g => new Volume(g.Key,
                (long?)g.Average(v => v.FreeSpace),
                (long?)g.Average(v => v.DiskRead),
                (long?)g.Average(v => v.DiskWrite),
                g.Last().Capacity,
                g.Last().BridgeUsedSpaceUpperThreshold))
            .ToList();

        return new MonitoringData(last.Timestamp, machine, volumes, last.Sources, last.Services, last.Network,
            granularity, last.LicenseInfo!);
    }
}
