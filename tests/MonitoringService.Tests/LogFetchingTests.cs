/*
 * Runs the log-fetching background service against two JSON event logs in a temporary folder and a
 * fake API. It then checks the first batch posted to "data/sendlogsdata" for content, order, level
 * names, task categories, machine name and license key.
 */
using System.Text.Json;
using Common.Entities;
using Microsoft.Extensions.Logging.Abstractions;
using MonitoringService.BackgroundServices;
using MonitoringService.Services;

namespace MonitoringService.Tests;

public class LogFetchingTests
{
    [Theory]
    [InlineData(0)]
    [InlineData(1)] // the first post times out and is sent again
    public async Task PostsErrorsOfItsOwnLogAndTigerBridgeEntriesNewestFirst(int postsToTimeOut)
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        // The service's own log holds an Information entry and an Error entry; only the error is
        // expected in the post.
        File.WriteAllText(Path.Combine(folder, "Monitoring Service.json"), """
            [{"Level": 4, "TimeCreated": "2026-12-11T10:00:00Z", "ProviderName": "Monitoring Service", "Description": "started"},
             {"Level": 2, "TimeCreated": "2026-12-11T10:01:00Z", "ProviderName": "Monitoring Service", "Description": "failed"}]
            """);
        // The Tiger Bridge log holds one Information entry, which is newer than the error and so
        // is expected first.
        File.WriteAllText(Path.Combine(folder, "Tiger Bridge.json"), """
            [{"Level": 4, "TimeCreated": "2026-12-11T10:02:00Z", "ProviderName": "tiersvc", "TaskDisplayName": "Replication", "Description": "replicated"}]
            """);
        // The variable is process-wide and tells event-log reading which folder to look in.
        Environment.SetEnvironmentVariable("EVENTLOG_DIR", folder);
        // The license answer supplies "KEY-1", which every posted entry is expected to carry.
        var api = new FakeApi(new() { ["license"] = """{"valid":true,"soft-serial-key":"KEY-1"}""" }, postsToTimeOut);
        var configuration = FakeApi.Configuration();
        var sourceService = new SourceService(NullLogger<SourceService>.Instance, api, configuration);
        var licenseService = new LicenseService(NullLogger<LicenseService>.Instance, api, configuration);
        using var service = new LogFetchingBackgroundService(NullLogger<LogFetchingBackgroundService>.Instance, api,
            new DataService(NullLogger<DataService>.Instance, sourceService), configuration, licenseService);

        await service.StartAsync(CancellationToken.None);
        await api.WaitForFirstPost();
        await service.StopAsync(CancellationToken.None);

        // Only the first recorded post is checked. When postsToTimeOut is 1 the timed-out attempt
        // is never recorded, so the recorded post is the resend.
        Assert.True(api.Posts.TryPeek(out var post));
        Assert.Equal("data/sendlogsdata", post.Path);
        var logs = JsonSerializer.Deserialize<List<LogInfo>>(post.Body)!;
        // Newest first: "replicated" (10:02) comes before "failed" (10:01), and "started" is
        // absent. An entry with no task display name is expected to show "(0)" as its category.
        Assert.Equal(new[] { "replicated", "failed" }, logs.Select(l => l.Description));
        Assert.Equal(new[] { "Information", "Error" }, logs.Select(l => l.Type));
        Assert.Equal(new[] { "Replication", "(0)" }, logs.Select(l => l.TaskCategory));
        Assert.All(logs, l => Assert.Equal((Environment.MachineName, "KEY-1"), (l.MachineName, l.LicenseInfo!.SerialKey)));
    }
}
