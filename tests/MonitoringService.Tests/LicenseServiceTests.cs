/*
 * Checks that JSON with "valid" and "soft-serial-key" maps onto IsLicenseValid and SerialKey, and
 * that a missing answer (a 404) yields null instead of an exception.
 */
using Microsoft.Extensions.Logging.Abstractions;
using MonitoringService.Services;

namespace MonitoringService.Tests;

public class LicenseServiceTests
{
    [Fact]
    public async Task GetLicenseInfo_ReadsLicenseAndIsNullWithoutAnswer()
    {
        var answers = new Dictionary<string, string> { ["license"] = """{"valid":true,"soft-serial-key":"ABC-123"}""" };
        var service = new LicenseService(NullLogger<LicenseService>.Instance, new FakeApi(answers), FakeApi.Configuration());
        // The fake for this service has no answers, so every GET returns 404.
        var silent = new LicenseService(NullLogger<LicenseService>.Instance, new FakeApi(new()), FakeApi.Configuration());

        var license = await service.GetLicenseInfo(CancellationToken.None);

        Assert.True(license!.IsLicenseValid);
        Assert.Equal("ABC-123", license.SerialKey);
        Assert.Null(await silent.GetLicenseInfo(CancellationToken.None));
    }
}
