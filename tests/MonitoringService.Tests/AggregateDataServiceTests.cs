/*
 * Checks that aggregation averages numeric readings while skipping nulls, and that it takes the
 * timestamp, capacity, threshold and license from the last sample.
 */
using Common.Entities;
using MonitoringService.Services;

namespace MonitoringService.Tests;

public class AggregateDataServiceTests
{
    /// <summary>
    /// Every number in a sample is derived from its second: available memory is 100×second, disk
    /// read is second, disk write is 2×second, capacity is 5000+second and the threshold is second.
    /// </summary>
    private static MonitoringData Sample(int second, float? cpu, long freeSpace, string serialKey) =>
        new(new DateTimeOffset(2026, 12, 11, 10, 0, second, TimeSpan.Zero),
            new Machine("host", cpu, 100L * second, 1000, null),
            new List<Volume> { new("C:\\", freeSpace, second, 2L * second, 5000 + second, second) },
            new List<Source>(), new List<ServiceInfo>(), new List<Network>(), Granularity.Second,
            new LicenseInfo { SerialKey = serialKey });

    [Fact]
    public void AveragesSamplesAndKeepsLastValues()
    {
        // Expected results: CPU is (10+30)/2 = 20 because null is skipped, memory is
        // (100+200+300)/3 = 200, free space is (100+200+600)/3 = 300, read is 2 and write is 4.
        // Capacity 5003, threshold 3 and serial key "c" come from the third sample.
        var samples = new List<MonitoringData> { Sample(1, 10, 100, "a"), Sample(2, null, 200, "b"), Sample(3, 30, 600, "c") };

        var result = new AggregateDataService().AggregateMonitoringData(samples, Granularity.Minute, CancellationToken.None);

        Assert.Equal(Granularity.Minute, result.Granularity);
        Assert.Equal(samples[2].Timestamp, result.Timestamp);
        Assert.Equal(20f, result.Machine.Cpu);
        Assert.Equal(200, result.Machine.AvailableMemoryMB);
        Assert.Null(result.Machine.VideoMediasQueue);
        var volume = Assert.Single(result.Volumes);
        Assert.Equal((300L, 2L, 4L), (volume.FreeSpace!.Value, volume.DiskRead!.Value, volume.DiskWrite!.Value));
        Assert.Equal((5003L, 3.0), (volume.Capacity!.Value, volume.BridgeUsedSpaceUpperThreshold!.Value));
        Assert.Equal("c", result.LicenseInfo!.SerialKey);
    }
}
