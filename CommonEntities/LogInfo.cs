/*
 * Carries one event-log entry in JSON form, with each property bound to a hyphenated name. Machine
 * name, IP address and task category start as empty strings; type, time, source, description and
 * the nested license may be null.
 */
using System.Text.Json.Serialization;

namespace Common.Entities;

public class LogInfo
{
	[JsonPropertyName("machine-name")]
	public string MachineName { get; set; } = string.Empty;

	[JsonPropertyName("ip-address")]
	public string IpAddress { get; set; } = string.Empty;

	[JsonPropertyName("type")]
	public string? Type { get; set; }

	[JsonPropertyName("date-time")]
	public DateTime? DateTime { get; set; }

	[JsonPropertyName("source")]
	public string? Source { get; set; }

	[JsonPropertyName("description")]
	public string? Description { get; set; }

	[JsonPropertyName("task-category")]
	public string TaskCategory { get; set; } = string.Empty;

	[JsonPropertyName("license")]
	public LicenseInfo? LicenseInfo { get; set; }
}
