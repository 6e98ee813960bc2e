/*
 * The monitored metrics that Threshold's three lookup tables are keyed by.
 */
namespace Common.Entities;

public enum Metric
{
    Tiersvc,
    Msxpsvc,
    Hasvc,
    LocalDrive,
    AvailableMemory,
    CpuUsage,
    MediaInQueue,
    DiskSpaceDecrease
}
