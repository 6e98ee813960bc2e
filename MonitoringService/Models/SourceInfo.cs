/*
 * Holds one source as read from the JSON API. DriveLetter and Targets have no JSON names because
 * SourceService fills them from separate volume and target requests.
 */
using System.Text.Json.Serialization;
using Common.Entities;
namespace MonitoringService.Models;

public class SourceInfo
{
    [JsonPropertyName("dir-path")]
    public string DirPath { get; set; } = string.Empty;

    [JsonPropertyName("id")]
    public string Id { get; set; } = string.Empty;

    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("volume-guid")]
    public string VolumeGuid { get; set; } = string.Empty;

    public string DriveLetter { get; set; } = string.Empty;
    
    public List<TargetInfo> Targets { get; set; } = new List<TargetInfo> { };
}
