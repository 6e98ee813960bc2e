// Stand-in for Windows' event log reader (System.Diagnostics.Eventing.Reader), off Windows: reads the logs of the
// EventLog stand-in, a JSON array of entries each, and does what the query's <Select Path="..."> elements and
// their Level=N say, in time order, newest first when ReverseDirection is set.
using System.Text.Json;
using System.Text.RegularExpressions;

namespace System.Diagnostics.Eventing.Reader;

public enum PathType
{
    LogName,
    FilePath
}

public class EventLogQuery
{
    public EventLogQuery(string path, PathType pathType, string query)
    {
        Query = query;
    }

    internal string Query { get; }

    public bool ReverseDirection { get; set; }
}

public class EventLogReader : IDisposable
{
    private readonly IEnumerator<EventRecord> _records;

    public EventLogReader(EventLogQuery eventQuery)
    {
        var records = Regex.Matches(eventQuery.Query, "<Select Path=\"([^\"]*)\">(.*?)</Select>").SelectMany(select =>
        {
            var levels = Regex.Matches(select.Groups[2].Value, @"Level=(\d+)").Select(l => int.Parse(l.Groups[1].Value)).ToHashSet();
            return ReadLog(select.Groups[1].Value).Where(r => levels.Contains(r.Level));
        });
        _records = (eventQuery.ReverseDirection ? records.OrderByDescending(r => r.TimeCreated) : records.OrderBy(r => r.TimeCreated))
            .ToList().GetEnumerator();
    }

    public EventRecord? ReadEvent() => _records.MoveNext() ? _records.Current : null;

    public void Dispose() => _records.Dispose();

    private static List<EventRecord> ReadLog(string logName) =>
        EventLog.Exists(logName) ? JsonSerializer.Deserialize<List<EventRecord>>(File.ReadAllText(EventLog.PathOf(logName)!))! : new();
}

public class EventRecord : IDisposable
{
    public int Level { get; set; }

    public DateTime? TimeCreated { get; set; }

    public string? ProviderName { get; set; }

    public string? TaskDisplayName { get; set; }

    public string? Description { get; set; }

    public string? LevelDisplayName => Level switch
    {
        1 => "Critical",
        2 => "Error",
        3 => "Warning",
        0 or 4 => "Information",
        5 => "Verbose",
        _ => null
    };

    public string? FormatDescription() => Description;

    public void Dispose()
    {
    }
}
