/*
 * Takes one snapshot of the local machine. It reads CPU and available memory from performance
 * counters, total memory from the GC, and a non-loopback IPv4 address. For each ready fixed drive
 * it records free space, read and write rates and size. It also records three processes' state and
 * each active interface's byte totals. SetSources and SetLicense push in sources and license,
 * which every later snapshot copies. The used-space threshold is fetched from the source service
 * at most once per snapshot, and only when some drive holds a source.
 */
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Common;
using Common.Entities;
using MonitoringService.Models;
using MonitoringService.Services.Contracts;

namespace MonitoringService.Services;

public class DataService : IDataService
{
    private readonly ILogger<DataService> _logger;
    private readonly ISourceService _sourceService;
    private readonly PerformanceCounter _cpuCounter = new("Processor", "% Processor Time", "_Total");
    private readonly PerformanceCounter _availableMemoryCounter = new("Memory", "Available MBytes");
    /// <summary>
    /// Keyed by drive name such as "C:\\". Counters are created the first time a drive is seen and
    /// reused afterwards, so each NextValue rate covers the time since the previous collection.
    /// </summary>
    private readonly Dictionary<string, (PerformanceCounter Read, PerformanceCounter Write)> _diskCounters = new();
    /// <summary>
    /// SetSources replaces the whole list; CollectMonitoringData reads the reference once, so a
    /// single snapshot works from a single list.
    /// </summary>
    private List<SourceInfo> _sources = new();
    private LicenseInfo? _licenseInfo;

    public DataService(ILogger<DataService> logger, ISourceService sourceService)
    {
        _logger = logger;
        _sourceService = sourceService;
    }

    public void SetSources(List<SourceInfo> sources) => _sources = sources;

    public void SetLicense(LicenseInfo? licenseInfo) => _licenseInfo = licenseInfo;

    /// <summary>
    /// Resolves the host's own name and returns the first address that is IPv4 and not loopback. It
    /// returns null when there is no such address or when the lookup throws; the lookup error is
    /// logged.
    /// </summary>
    public async Task<string?> GetLocalIPAddress(CancellationToken stoppingToken)
    {
        try
        {
            var addresses = await Dns.GetHostAddressesAsync(Dns.GetHostName(), stoppingToken);
            return addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a))?.ToString();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "{Message}", ex.Message);
            return null;
        }
    }

    public async Task<MonitoringData> CollectMonitoringData(CancellationToken stoppingToken)
    {
        var sources = _sources;
        // GC-reported available bytes divided by 1,048,576, so 17,179,869,184 bytes becomes 16,384
        // MB.
        var totalMemoryMB = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024);
        // The video-media queue is null in every snapshot taken here.
        var machine = new Machine(Environment.MachineName, _cpuCounter.NextValue(), (long)_availableMemoryCounter.NextValue(),
            totalMemoryMB, null, await GetLocalIPAddress(stoppingToken));

        var volumes = new List<Volume>();
        // The fetch starts lazily: the first drive that holds a source starts it through ??=, and
        // later drives await the same task. With no source on any fixed drive, the policy is never
        // requested.
        Task<double?>? usedSpaceUpperThreshold = null;
        foreach (var drive in DriveInfo.GetDrives().Where(d => d.IsReady && d.DriveType == DriveType.Fixed))
        {
            // "C:\\" becomes "C:", which is the instance name the LogicalDisk counters use and the
            // form the source comparison uses.
            var driveName = drive.Name.TrimEnd('\\');
            if (!_diskCounters.TryGetValue(drive.Name, out var counters))
            {
                counters = (new PerformanceCounter("LogicalDisk", "Disk Read Bytes/sec", driveName),
                    new PerformanceCounter("LogicalDisk", "Disk Write Bytes/sec", driveName));
                _diskCounters[drive.Name] = counters;
            }
            // Drive letters match case-insensitively, with or without a trailing backslash, so
            // "c:" and "C:\\" both match "C:\\". An empty letter matches no drive.
            var holdsSource = sources.Any(s => string.Equals(s.DriveLetter.TrimEnd('\\'), driveName, StringComparison.OrdinalIgnoreCase));
            volumes.Add(new Volume(drive.Name, drive.AvailableFreeSpace, (long)counters.Read.NextValue(),
                (long)counters.Write.NextValue(), drive.TotalSize,
                holdsSource ? await (usedSpaceUpperThreshold ??= _sourceService.GetUsedSpaceUpperThreshold(stoppingToken)) : null));
        }

        var sourceEntities = sources.Select(s => new Source { Path = s.DirPath, TargetInfos = s.Targets }).ToList();

        // A name counts as Running, with the start time of the first matching process, if any
        // process has that name; otherwise it is Stopped with no start time.
        var services = new[] { Const.TIERSVC_NAME, Const.MSXPSVC_NAME, Const.HASVC_NAME }.Select(name =>
        {
            var process = Process.GetProcessesByName(name).FirstOrDefault();
            return process != null
                ? new ServiceInfo(name, "Running", process.StartTime)
                : new ServiceInfo(name, "Stopped", null);
        }).ToList();

        var networks = NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.OperationalStatus == OperationalStatus.Up)
            .Select(n =>
            {
                var statistics = n.GetIPStatistics();
                return new Network(n.Name, statistics.BytesReceived, statistics.BytesSent);
            }).ToList();

        // Stamped with the local time taken after the last reading, and with Granularity.Second.
        // The license is whatever SetLicense last stored, which is null before the first call.
        return new MonitoringData(DateTimeOffset.Now, machine, volumes, sourceEntities, services, networks,
            Granularity.Second, _licenseInfo!);
    }
}
