/*
 * Pairs a volume GUID with its drive letter from JSON.
 */
using System.Text.Json.Serialization;
namespace MonitoringService.Models;

public record VolumeInfo(
    [property:JsonPropertyName("guid")] string Guid,
    [property:JsonPropertyName("drive-letter")] string DriveLetter);
