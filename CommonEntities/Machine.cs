/*
 * Describes one machine's current state as JSON: status, CPU, memory in megabytes, video media
 * queue length and IP address. Id is left out of JSON and kept only for database use.
 */
using System.Text.Json.Serialization;

namespace Common.Entities;

public class Machine
{
    // only for EF usage
    [JsonIgnore]
    public int Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("machine-status")]
    public MachineStatus MachineStatus { get; set; }

    [JsonPropertyName("cpu")]
    public float? Cpu { get; set; }

    [JsonPropertyName("available-memoryMB")]
    public long? AvailableMemoryMB { get; set; }

    [JsonPropertyName("total-memoryMB")]
    public long? TotalMemoryMB { get; set; }

    [JsonPropertyName("video-medias-queue")]
    public long? VideoMediasQueue { get; set; }

    [JsonPropertyName("ip-address")]
    public string? IpAddress { get; set; }

    /// <summary>
    /// MachineStatus is not a parameter, so it keeps the enum default Ok. IpAddress is optional and
    /// stays null when omitted.
    /// </summary>
    public Machine(string name, float? cpu, long? availableMemoryMB,
        long? totalMemoryMB, long? videoMediasQueue, string? ipAddress = null)
    {
        Name = name;
        Cpu = cpu;
        AvailableMemoryMB = availableMemoryMB;
        TotalMemoryMB = totalMemoryMB;
        VideoMediasQueue = videoMediasQueue;
        IpAddress = ipAddress;
    }

    /// <summary>
    /// Name is set to empty so the non-nullable string is not null, while every numeric field stays
    /// null.
    /// </summary>
    public Machine()
    {
        Name = string.Empty;
    }

}
