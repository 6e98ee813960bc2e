/*
 * Describes one volume's disk figures in bytes, going by its JSON key names: free space, reads,
 * writes and capacity. It also carries a per-volume threshold value. Id is left out of JSON and
 * used only as a database key.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Common.Entities;

public class Volume
{
    /// <summary>
    /// The parameter order is drive letter, free space, read, write, capacity, then threshold; the
    /// long arguments are easy to swap by mistake.
    /// </summary>
    public Volume(string driveLetter, long? freeSpace, long? diskRead, long? diskWrite, long? capacity,
        double? bridgeUsedSpaceUpperThreshold)
    {
        DriveLetter = driveLetter;
        FreeSpace = freeSpace;
        DiskRead = diskRead;
        DiskWrite = diskWrite;
        Capacity = capacity;
        BridgeUsedSpaceUpperThreshold = bridgeUsedSpaceUpperThreshold;
    }

    /// <summary>
    /// Only DriveLetter is set, to empty; every numeric field stays null.
    /// </summary>
    public Volume()
    {
        DriveLetter = string.Empty;
    }

    // only for EF usage
    [JsonIgnore]
    public int Id { get; set; }

    [JsonPropertyName("drive-letter")]
    public string DriveLetter { get; set; }

    [JsonPropertyName("free-space-bytes")]
    public long? FreeSpace { get; set; }

    [JsonPropertyName("disk-read-bytes")]
    public long? DiskRead { get; set; }

    [JsonPropertyName("disk-write-bytes")]
    public long? DiskWrite { get; set; }

    [JsonPropertyName("capacity-bytes")]
    public long? Capacity { get; set; }

    /// <summary>
    /// NotMapped keeps this value out of the database, while JSON still carries it.
    /// </summary>
    [NotMapped]
    [JsonPropertyName("bridge-used-space-upper-threshold")]
    public double? BridgeUsedSpaceUpperThreshold { get; set; }
}
