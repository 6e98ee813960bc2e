/*
 * Describes one alert as a JSON record with hyphenated property names. It holds the current value
 * and the warning and error thresholds as strings, plus machine, metric, level and user details.
 * It can also carry the full MonitoringData snapshot, or an IsEventViewerAlert flag with an
 * optional EventViewerAlert.
 */
using System.Text.Json.Serialization;

namespace Common.Entities;

public class AlertInfo
{
	/// <summary>
	/// The parameterless constructor lets System.Text.Json build an instance: the non-nullable
	/// strings start empty and the nullable members start null.
	/// </summary>
	public AlertInfo()
	{
	}

	/// <summary>
	/// Only MonitoringData is set here; every other property keeps its default until assigned.
	/// </summary>
	public AlertInfo(MonitoringData monitoringData)
	{
		MonitoringData = monitoringData;
	}

	[JsonPropertyName("current-value")]
	public string? CurrentValue { get; set; }

	[JsonPropertyName("warning-threshold")]
	public string? WarningThreshold { get; set; }

	[JsonPropertyName("error-threshold")]
	public string? ErrorThreshold { get; set; }

	[JsonPropertyName("machine-name")]
	public string MachineName { get; set; } = string.Empty;

	[JsonPropertyName("metric")]
	public string Metric { get; set; } = string.Empty;

	[JsonPropertyName("alert-level")]
	public string AlertLevel { get; set; } = string.Empty;

	[JsonPropertyName("serial-key")]
	public string? SerialKey { get; set; }

	[JsonPropertyName("monitoring-data")]
	public MonitoringData? MonitoringData { get; set; }

	[JsonPropertyName("username")]
	public string Username { get; set; } = string.Empty;

	[JsonPropertyName("is-event-viewer-alert")]
	public bool IsEventViewerAlert { get; set; }

	[JsonPropertyName("event-viewer-alert")]
	public EventViewerAlert? EventViewerAlert { get; set; }

	[JsonPropertyName("metric-subject-name")]
	public string? MetricSubjectName { get; set; }
}
