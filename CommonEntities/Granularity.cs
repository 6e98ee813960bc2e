/*
 * Sampling granularities from second up to day, as recorded on MonitoringData.
 */
namespace Common.Entities;

public enum Granularity
{
    Second, Minute, Hour, Day
}
