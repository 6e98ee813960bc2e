/*
 * Maps the reclaim-space policy JSON. The threshold may sit under either the hyphenated or the
 * unhyphenated key, and SourceService prefers the unhyphenated one.
 */
using System.Text.Json.Serialization;

namespace MonitoringService.Models;

public class ReclaimSpaceInfo
{
    [JsonPropertyName("reclaim-space")]
    public ReclaimSpace? ReclaimSpaceOld { get; set; }

    [JsonPropertyName("reclaimspace")]
    public ReclaimSpace? ReclaimSpaceNew { get; set; }
}

public class ReclaimSpace
{
    [JsonPropertyName("used-space-upper-threshold")]
    public double? UsedSpaceUpperThreshold { get; set; }
}
