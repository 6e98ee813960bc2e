/*
 * Starts the monitoring-data background service with a fake API whose first POST hangs until the
 * client's one-second timeout. It checks that a POST to "data" is still recorded afterwards.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using MonitoringService.BackgroundServices;
using MonitoringService.Services;
using MonitoringService.Services.Contracts;

namespace MonitoringService.Tests;

public class SendingTests
{
    [Fact]
    public async Task MonitoringDataIsSentAgainAfterAPostTimesOut()
    {
        var api = new FakeApi(new(), postsToTimeOut: 1);
        var configuration = FakeApi.Configuration();
        // The provider holds only the data service, backed by a source service on the same fake
        // API, and the aggregation service.
        var services = new ServiceCollection()
            .AddSingleton<IDataService>(new DataService(NullLogger<DataService>.Instance,
                new SourceService(NullLogger<SourceService>.Instance, api, configuration)))
            .AddSingleton<IAggregateDataService, AggregateDataService>()
            .BuildServiceProvider();
        using var service = new WindowsBackgroundService(NullLogger<WindowsBackgroundService>.Instance, api, configuration, services);

        await service.StartAsync(CancellationToken.None);
        await api.WaitForFirstPost();
        await service.StopAsync(CancellationToken.None);

        Assert.Equal("data", api.Posts.First().Path);
    }
}
