/*
 * Checks that the threshold helpers handle every Metric value without throwing, samples a few of
 * their results, and checks that JSON serialization writes enums by name.
 */
using System.Text.Json;
using Common.Entities;

namespace MonitoringService.Tests;

public class ThresholdTests
{
    [Fact]
    public void EveryMetricHasDirectionUnitAndDefault()
    {
        foreach (var metric in Enum.GetValues<Metric>())
        {
            // The return values are ignored: the loop fails only if some metric makes a helper
            // throw.
            Threshold.GetDirectionForMetric(metric);
            Threshold.GetMeasurementUnit(metric);
            Threshold.GetIsEnabled(metric);
        }
        Assert.Equal(ThresholdDirection.Above, Threshold.GetDirectionForMetric(Metric.CpuUsage));
        Assert.Equal(MeasurementUnit.Gigabytes, Threshold.GetMeasurementUnit(Metric.LocalDrive));
        Assert.False(Threshold.GetIsEnabled(Metric.Tiersvc));
    }

    [Fact]
    public void SerializesEnumsAsNames()
    {
        // Only Metric and WarningValue are set, yet direction Below and unit Percent are expected
        // in the JSON, both derived from AvailableMemory.
        var json = JsonSerializer.Serialize(new Threshold { Metric = Metric.AvailableMemory, WarningValue = 20 });

        Assert.Contains("\"Metric\":\"AvailableMemory\"", json);
        Assert.Contains("\"ThresholdDirection\":\"Below\"", json);
        Assert.Contains("\"MeasurementUnit\":\"Percent\"", json);
    }
}
