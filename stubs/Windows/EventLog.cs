// Stand-in for Windows' event log (System.Diagnostics.EventLog), off Windows: each log is the file
// "<log name>.json" in the folder that the environment variable EVENTLOG_DIR names; with no variable, no log exists.
namespace System.Diagnostics;

public class EventLog
{
    public static bool Exists(string logName) => PathOf(logName) is { } path && File.Exists(path);

    internal static string? PathOf(string logName) =>
        Environment.GetEnvironmentVariable("EVENTLOG_DIR") is { } folder ? Path.Combine(folder, logName + ".json") : null;
}
