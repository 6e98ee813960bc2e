/*
 * Collects two snapshots against a fake policy answer of 80, to check that the used-space
 * threshold lands only on the drive a source lives on and that sources carry their path.
 */
using Common.Entities;
using Microsoft.Extensions.Logging.Abstractions;
using MonitoringService.Models;
using MonitoringService.Services;

namespace MonitoringService.Tests;

public class DataServiceTests
{
    [Fact]
    public async Task UsedSpaceThresholdLandsOnlyOnTheDriveThatHoldsASource()
    {
        var answers = new Dictionary<string, string> { ["config/policy"] = """{"reclaimspace":{"used-space-upper-threshold":80}}""" };
        var sourceService = new SourceService(NullLogger<SourceService>.Instance, new FakeApi(answers), FakeApi.Configuration());
        var dataService = new DataService(NullLogger<DataService>.Instance, sourceService);
        // Takes the machine's first ready fixed drive, so the test needs one to exist.
        var holder = DriveInfo.GetDrives().First(d => d.IsReady && d.DriveType == DriveType.Fixed).Name;

        // "Z:" and an empty letter are meant to match no fixed drive, so every volume in this
        // snapshot should have a null threshold.
        dataService.SetSources(new List<SourceInfo> { new() { DriveLetter = "Z:" }, new() { DriveLetter = "" } });
        var noneHeld = await dataService.CollectMonitoringData(CancellationToken.None);
        // The holder's letter is written with exactly one trailing backslash, whatever its name
        // had. The threshold 80 is then expected on that drive only, and the source's DirPath is
        // expected as its Path.
        dataService.SetSources(new List<SourceInfo> { new() { DirPath = "video", DriveLetter = holder.TrimEnd('\\') + "\\" } });
        var held = await dataService.CollectMonitoringData(CancellationToken.None);

        Assert.All(noneHeld.Volumes, v => Assert.Null(v.BridgeUsedSpaceUpperThreshold));
        Assert.All(held.Volumes, v => Assert.Equal(v.DriveLetter == holder ? 80 : null, v.BridgeUsedSpaceUpperThreshold));
        Assert.Equal(Granularity.Second, held.Granularity);
        Assert.Equal("video", Assert.Single(held.Sources).Path);
    }
}
