/*
 * Defines per-metric alert thresholds. Three static tables keyed by Metric supply each metric's
 * direction, unit and default enabled flag. A Threshold instance stores its metric, warning and
 * error values and an enabled flag. It exposes the direction and unit as computed properties,
 * serialized as strings. MachineThresholds groups thresholds per machine, and UserSettings
 * collects those groups together with event-viewer keyword lists.
 */
using System.Text.Json.Serialization;

namespace Common.Entities;

public class Threshold
{
    /// <summary>
    /// All three tables cover every Metric member. A new Metric needs an entry in each table, or
    /// the lookups throw KeyNotFoundException; for example, CpuUsage maps to Above here and to
    /// Percent below.
    /// </summary>
    private static readonly Dictionary<Metric, ThresholdDirection> _metricDirections = new Dictionary<Metric, ThresholdDirection>()
    {
        {Metric.Tiersvc, ThresholdDirection.None},
        {Metric.Msxpsvc, ThresholdDirection.None},
        {Metric.Hasvc, ThresholdDirection.None},
        {Metric.LocalDrive, ThresholdDirection.Below},
        {Metric.AvailableMemory, ThresholdDirection.Below},
        {Metric.CpuUsage, ThresholdDirection.Above},
        {Metric.MediaInQueue, ThresholdDirection.Above},
        {Metric.DiskSpaceDecrease, ThresholdDirection.Below}
    };

    private static readonly Dictionary<Metric, MeasurementUnit> _metricMeasurementUnit = new Dictionary<Metric, MeasurementUnit>()
    {
        {Metric.Tiersvc, MeasurementUnit.None},
        {Metric.Msxpsvc, MeasurementUnit.None},
        {Metric.Hasvc, MeasurementUnit.None},
        {Metric.LocalDrive, MeasurementUnit.Gigabytes},
        {Metric.AvailableMemory, MeasurementUnit.Percent},
        {Metric.CpuUsage, MeasurementUnit.Percent},
        {Metric.MediaInQueue, MeasurementUnit.Flat},
        {Metric.DiskSpaceDecrease, MeasurementUnit.Percent}
    };

    /// <summary>
    /// These flags are read only through GetIsEnabled; the instance IsEnabled property is separate
    /// and starts false whatever the metric.
    /// </summary>
    private static readonly Dictionary<Metric, bool> _metricIsEnabled = new Dictionary<Metric, bool>()
    {
        { Metric.Tiersvc, false },
        { Metric.Msxpsvc, false },
        { Metric.Hasvc, false },
        { Metric.LocalDrive, true },
        { Metric.AvailableMemory, true },
        { Metric.CpuUsage, true },
        { Metric.MediaInQueue, false },
        { Metric.DiskSpaceDecrease, true}
    };

    /// <summary>
    /// A new Threshold defaults to LocalDrive, so it reports Below and Gigabytes until Metric is
    /// changed.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public Metric Metric { get; set; } = Metric.LocalDrive;
    /// <summary>
    /// Both limits are nullable, so a threshold may define only a warning, only an error, or
    /// neither.
    /// </summary>
    public double? WarningValue { get; set; }
    public double? ErrorValue { get; set; }

    [JsonInclude]
    public bool IsEnabled { get; set; }

    // will be serialized as a string
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public ThresholdDirection ThresholdDirection =>
        GetDirectionForMetric(Metric);
    
    /// <summary>
    /// Direction and unit are recomputed from Metric on every read. Being get-only, they are
    /// written to JSON, but incoming values for them are not assigned. A Metric value outside the
    /// table, such as (Metric)99, throws KeyNotFoundException.
    /// </summary>
    public static ThresholdDirection GetDirectionForMetric(Metric metric) =>
        _metricDirections[metric];

	// will be serialized as a string
	[JsonConverter(typeof(JsonStringEnumConverter))]
	public MeasurementUnit MeasurementUnit =>
        GetMeasurementUnit(Metric);
    public static MeasurementUnit GetMeasurementUnit(Metric metric) =>
	    _metricMeasurementUnit[metric];

    public static bool GetIsEnabled(Metric metric) =>
		_metricIsEnabled[metric];
}

/// <summary>
/// Pairs an original and a current machine name with that machine's thresholds and a UseDefaults
/// flag; the list starts empty rather than null.
/// </summary>
public class MachineThresholds
{
    public string OriginalName { get; set; } = string.Empty;
    public string MachineName { get; set; } = String.Empty;
    public List<Threshold> Thresholds { get; set; } = new List<Threshold>();
    public bool UseDefaults { get; set; }
}

/// <summary>
/// Both lists start empty, so a freshly created or partly deserialized settings object can be
/// iterated without null checks.
/// </summary>
public class UserSettings
{
    public List<MachineThresholds> Thresholds { get; set; } = new List<MachineThresholds>();
    public List<MachineKeywords> EventViewerKeywords { get; set; } = new List<MachineKeywords>();
}
