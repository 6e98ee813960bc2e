// Stand-in for Windows' System.Diagnostics.PerformanceCounter, off Windows: the counters that
// MonitoringService reads, taken from Linux's /proc.
namespace System.Diagnostics;

public class PerformanceCounter
{
    private readonly Func<(double Value, double Base)> _sample;
    private readonly bool _isRate;
    private (double Value, double Base)? _previous;

    public PerformanceCounter(string categoryName, string counterName, string instanceName = "")
    {
        // Only the _Total instance of Processor is known here, and any other instance throws,
        // unlike Windows, which also offers one instance per processor.
        _sample = (categoryName, counterName, instanceName) switch
        {
            ("Processor", "% Processor Time", "_Total") => ReadCpu,
            ("Memory", "Available MBytes", _) => ReadAvailableMemory,
            ("LogicalDisk", "Disk Read Bytes/sec", _) => () => ReadDiskBytes(instanceName, 5),
            ("LogicalDisk", "Disk Write Bytes/sec", _) => () => ReadDiskBytes(instanceName, 9),
            _ => throw new InvalidOperationException($"Counter '{counterName}' of category '{categoryName}' does not exist.")
        };
        _isRate = categoryName != "Memory";
    }

    public float NextValue()
    {
        var sample = _sample();
        if (!_isRate)
        {
            return (float)sample.Value;
        }
        var previous = _previous;
        _previous = sample;
        if (previous == null || sample.Base <= previous.Value.Base)
        {
            return 0;
        }
        return (float)((sample.Value - previous.Value.Value) / (sample.Base - previous.Value.Base));
    }

    // Busy jiffies, per 100 jiffies in all, of /proc/stat's cpu line.
    private static (double, double) ReadCpu()
    {
        var fields = File.ReadLines("/proc/stat").First().Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Skip(1).Take(8).Select(double.Parse).ToArray();
        var total = fields.Sum();
        var idle = fields[3] + fields[4];
        return ((total - idle) * 100, total);
    }

    private static (double, double) ReadAvailableMemory()
    {
        var line = File.ReadLines("/proc/meminfo").First(l => l.StartsWith("MemAvailable:"));
        var kiloBytes = double.Parse(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)[1]);
        return (Math.Floor(kiloBytes / 1024), 1);
    }

    // Bytes read or written (sectors x 512, field 5 or 9 of /proc/diskstats) by the device mounted at mountPoint, per second.
    private static (double, double) ReadDiskBytes(string mountPoint, int field)
    {
        var seconds = Stopwatch.GetTimestamp() / (double)Stopwatch.Frequency;
        var device = File.ReadLines("/proc/mounts").Select(l => l.Split(' '))
            .LastOrDefault(m => m[1] == mountPoint && m[0].StartsWith("/dev/"))?[0];
        // A mount point with no /dev device reads as 0 in this stub, where Windows throws for a
        // LogicalDisk instance that does not exist.
        if (device == null)
        {
            return (0, seconds);
        }
        var name = Path.GetFileName(new FileInfo(device).ResolveLinkTarget(true)?.FullName ?? device);
        var sectors = File.ReadLines("/proc/diskstats").Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            .FirstOrDefault(d => d[2] == name)?[field];
        return (sectors == null ? 0 : double.Parse(sectors) * 512, seconds);
    }
}
