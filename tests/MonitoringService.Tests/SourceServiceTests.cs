/*
 * Checks source loading and the used-space threshold lookup against canned API answers.
 */
using Microsoft.Extensions.Logging.Abstractions;
using MonitoringService.Services;

namespace MonitoringService.Tests;

public class SourceServiceTests
{
    private static SourceService Create(Dictionary<string, string> answers) =>
        new(NullLogger<SourceService>.Instance, new FakeApi(answers), FakeApi.Configuration());

    [Fact]
    public async Task GetSourcesInfo_JoinsDriveLettersAndTargetsAndSkipsNullSources()
    {
        // The id list is 1, 3, 2. Source 3 answers null and is expected to be skipped. Source 1's
        // volume g1 maps to "D:" with one target, 7, and source 2's unknown volume leaves an empty
        // drive letter and no targets.
        var service = Create(new()
        {
            ["sources"] = """["1","3","2"]""",
            ["sources/3"] = "null",
            ["sources/1"] = """{"id":"1","name":"Video","dir-path":"D:\\Video","volume-guid":"g1"}""",
            ["sources/2"] = """{"id":"2","name":"Other","dir-path":"F:\\Other","volume-guid":"unknown"}""",
            ["volumes"] = """[{"guid":"g1","drive-letter":"D:"},{"guid":"g2","drive-letter":"E:"}]""",
            ["sources/1/targets"] = "[7]",
            ["sources/1/targets/7"] = """{"id":7,"name":"Azure"}""",
            ["sources/2/targets"] = "[]",
        });

        var sources = await service.GetSourcesInfo(CancellationToken.None);

        // Two sources remain, in list order, with source 3 gone.
        Assert.Equal(2, sources.Count);
        Assert.Equal(("D:\\Video", "D:"), (sources[0].DirPath, sources[0].DriveLetter));
        Assert.Equal((7, "Azure"), (Assert.Single(sources[0].Targets).Id, sources[0].Targets[0].Name));
        Assert.Equal(("F:\\Other", ""), (sources[1].DirPath, sources[1].DriveLetter));
        Assert.Empty(sources[1].Targets);
    }

    [Fact]
    public async Task GetUsedSpaceUpperThreshold_PrefersNewKeyAndIsNullWithoutAnswer()
    {
        // When both keys are present, 85 under "reclaimspace" wins over 70 under "reclaim-space".
        var both = Create(new()
        {
            ["config/policy"] = """{"reclaim-space":{"used-space-upper-threshold":70},"reclaimspace":{"used-space-upper-threshold":85}}""",
        });
        // With only "reclaim-space" present, its value of 70 is used; with no policy answer at
        // all, the result is null.
        var oldOnly = Create(new() { ["config/policy"] = """{"reclaim-space":{"used-space-upper-threshold":70}}""" });

        Assert.Equal(85, await both.GetUsedSpaceUpperThreshold(CancellationToken.None));
        Assert.Equal(70, await oldOnly.GetUsedSpaceUpperThreshold(CancellationToken.None));
        Assert.Null(await Create(new()).GetUsedSpaceUpperThreshold(CancellationToken.None));
    }
}
