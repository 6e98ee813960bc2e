/*
 * The three directions a metric can map to in Threshold's direction table.
 */
namespace Common.Entities;

public enum ThresholdDirection
{
    Below,
    Above,
    None
}
