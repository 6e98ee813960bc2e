/*
 * Units that Threshold assigns to each metric, with None for the service metrics.
 */
namespace Common.Entities;

public enum MeasurementUnit
{
    Percent, Gigabytes, Flat, None
}
