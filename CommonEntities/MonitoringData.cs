/*
 * Models one timestamped snapshot of a machine as a JSON object graph. The snapshot holds the
 * Machine itself, volumes, file sources, service states, network adapters, the sampling
 * granularity and license data. Each Source nests a FilesStats, whose eight categories each hold a
 * Stats count and size pair. Every Id property is left out of JSON and serves as a database key.
 * LicenseInfo is NotMapped, so it travels in JSON but is not stored with the rest.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Common.Entities;

public class MonitoringData
{
    /// <summary>
    /// Sets only the timestamp; the full public constructor chains into it through this(timestamp)
    /// before assigning the remaining parts.
    /// </summary>
    private MonitoringData(DateTimeOffset timestamp)
    {
        Timestamp = timestamp;
    }

    public MonitoringData(DateTimeOffset timestamp, Machine machine, List<Volume> volumes, List<Source> sources, List<ServiceInfo> services,
        List<Network> network, Granularity granularity, LicenseInfo licenseInfo) : this(timestamp)
    {
        Machine = machine;
        Volumes = volumes;
        Sources = sources;
        Services = services;
        Network = network;
        Granularity = granularity;
        LicenseInfo = licenseInfo;
    }

    /// <summary>
    /// Leaves Machine and every list null and Granularity at Second, so code reading an instance
    /// built this way cannot assume the collections exist.
    /// </summary>
    public MonitoringData() { }

    [JsonIgnore]
    public int Id { get; set; }

    [JsonPropertyName("timestamp")]
    public DateTimeOffset Timestamp { get; set; }

    [JsonPropertyName("machine")]
    public Machine Machine { get; set; }

    [JsonPropertyName("volumes")]
    public List<Volume> Volumes { get; set; }

    [JsonPropertyName("sources")]
    public List<Source> Sources { get; set; }

    [JsonPropertyName("services")]
    public List<ServiceInfo> Services { get; set; }

    /// <summary>
    /// The property is singular but its JSON key is "networks", so both names must be kept in step
    /// when renaming.
    /// </summary>
    [JsonPropertyName("networks")]
    public List<Network> Network { get; set; }
    /// <summary>
    /// When unset, Granularity keeps the enum default Second.
    /// </summary>
    [JsonPropertyName("granularity")]
    public Granularity Granularity { get; set; }
    /// <summary>
    /// NotMapped keeps the database from storing license data, while JSON still reads and writes it
    /// under "license".
    /// </summary>
    [NotMapped]
    [JsonPropertyName("license")]
    public LicenseInfo? LicenseInfo { get; set; }
}

public class Network
{
    /// <summary>
    /// This is Network's only constructor, so every instance is built with a name and two nullable
    /// byte counters. The parameter names match the property names.
    /// </summary>
    public Network(string name, long? bytesReceived, long? bytesSent)
    {
        Name = name;
        BytesReceived = bytesReceived;
        BytesSent = bytesSent;
    }

    [JsonIgnore]
    public int Id { get; set; }

    [JsonPropertyName("network-name")]
    public string? Name { get; set; }

    [JsonPropertyName("bytes-received")]
    public long? BytesReceived { get; set; }

    [JsonPropertyName("bytes-sent")]
    public long? BytesSent { get; set; }
}

public class ServiceInfo
{
    /// <summary>
    /// Status is a free-form string, not an enum, and StartTime may be null.
    /// </summary>
    public ServiceInfo(string serviceName, string status, DateTimeOffset? startTime)
    {
        ServiceName = serviceName;
        Status = status;
        StartTime = startTime;
    }

    [JsonIgnore]
    public int Id { get; set; }

    [JsonPropertyName("service-name")]
    public string ServiceName { get; set; }

    [JsonPropertyName("status")]
    public string Status { get; set; }

    [JsonPropertyName("start-time")]
    public DateTimeOffset? StartTime { get; set; }
}

public class Source
{
    // only for EF usage
    [JsonIgnore]
    public int Id { get; set; }

    [JsonPropertyName("path")]
    public string Path { get; set; }

    [JsonPropertyName("files-stats")]
    public FilesStats FilesStats { get; set; }

    /// <summary>
    /// The JSON keys drop the per-second wording that the property names carry, so the two must be
    /// matched by hand.
    /// </summary>
    [JsonPropertyName("avg-download-bytes")]
    public long? AvgDownloadBytesPerSec { get; set; }

    [JsonPropertyName("avg-upload-bytes")]
    public long? AvgUploadBytesPerSec { get; set; }

    [JsonPropertyName("pending-notifications")]
    public long? PendingNotifications { get; set; }

    [JsonPropertyName("target-infos")]
    public List<TargetInfo> TargetInfos { get; set; }

    /// <summary>
    /// Sets only the scalar fields; the public constructor chains here and then adds FilesStats and
    /// TargetInfos.
    /// </summary>
    private Source(string path, long? avgDownloadBytesPerSec, long? avgUploadBytesPerSec, long? pendingNotifications)
    {
        Path = path;
        AvgDownloadBytesPerSec = avgDownloadBytesPerSec;
        AvgUploadBytesPerSec = avgUploadBytesPerSec;
        PendingNotifications = pendingNotifications;
    }

    public Source(string path, FilesStats filesStats, long? avgDownloadBytesPerSec, long? avgUploadBytesPerSec,
        long? pendingNotifications, List<TargetInfo> targetInfos) : this(path, avgDownloadBytesPerSec,
        avgUploadBytesPerSec, pendingNotifications)
    {
        FilesStats = filesStats;
        TargetInfos = targetInfos;
    }

    /// <summary>
    /// Path starts empty, but FilesStats and TargetInfos stay null until assigned.
    /// </summary>
    public Source()
    {
        Path = string.Empty;
    }
}

public class FilesStats
{
    /// <summary>
    /// Being private, this constructor stops outside code from creating a FilesStats without
    /// passing the eight categories.
    /// </summary>
    private FilesStats()
    {
    }

    /// <summary>
    /// Each of the eight file categories is a Stats pair of count and size. The parameters are
    /// declared non-nullable, but the properties accept null.
    /// </summary>
    public FilesStats(Stats archived, Stats failed, Stats ignored, Stats modified, Stats pending,
        Stats reclaimed, Stats replicated, Stats unprocessed)
    {
        Archived = archived;
        Failed = failed;
        Ignored = ignored;
        Modified = modified;
        Pending = pending;
        Reclaimed = reclaimed;
        Replicated = replicated;
        Unprocessed = unprocessed;
    }

    [JsonIgnore]
    public int Id { get; set; }

    [JsonPropertyName("archived")]
    public Stats? Archived { get; set; }

    [JsonPropertyName("failed")]
    public Stats? Failed { get; set; }

    [JsonPropertyName("ignored")]
    public Stats? Ignored { get; set; }

    [JsonPropertyName("modified")]
    public Stats? Modified { get; set; }

    [JsonPropertyName("pending")]
    public Stats? Pending { get; set; }

    [JsonPropertyName("reclaimed")]
    public Stats? Reclaimed { get; set; }

    [JsonPropertyName("replicated")]
    public Stats? Replicated { get; set; }

    [JsonPropertyName("unprocessed")]
    public Stats? Unprocessed { get; set; }
}

public class Stats
{
    /// <summary>
    /// Stats has only this constructor; both count and size may be null, for example Stats(null,
    /// null).
    /// </summary>
    public Stats(long? count, long? size)
    {
        Count = count;
        Size = size;
    }

    [JsonIgnore]
    public int Id { get; set; }

    [JsonPropertyName("count")]
    public long? Count { get; set; }

    [JsonPropertyName("size")]
    public long? Size { get; set; }
}
