/*
 * Runs the built service as a separate dotnet process against an HttpListener on a free loopback
 * port that plays both APIs. GETs are answered from a dictionary of JSON by path, and POST bodies
 * are queued for the check. One test waits up to 30 seconds for monitoring data that carries
 * sources and a license; the other expects the process to exit with code 1 when collection fails.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Common.Entities;
using MonitoringService.BackgroundServices;

namespace MonitoringService.Tests;

public class StartTests
{
    /// <summary>
    /// Canned answers: one source, "D:\\Video" on volume g1, no targets, an empty volume list, and
    /// a valid license with key "KEY-1".
    /// </summary>
    private static readonly Dictionary<string, string> TigerBridge = new()
    {
        ["sources"] = """["1"]""",
        ["sources/1"] = """{"id":"1","name":"Video","dir-path":"D:\\Video","volume-guid":"g1"}""",
        ["sources/1/targets"] = "[]",
        ["volumes"] = "[]",
        ["license"] = """{"valid":true,"soft-serial-key":"KEY-1"}""",
    };

    [Fact]
    public void StartedServicePostsMonitoringDataWithSourcesLicenseAndServices()
    {
        RunService(TigerBridge, (service, posts) =>
        {
            MonitoringData? found = null;
            var deadline = DateTime.UtcNow.AddSeconds(30);
            // Each take waits only for the time left before the deadline. Posts to other paths,
            // and snapshots taken before sources and license are in place, are passed over.
            while (found == null && posts.TryTake(out var post, deadline - DateTime.UtcNow))
            {
                // "monitoring" is the path of the SendDataUrl passed on the command line.
                if (post.Path != "monitoring")
                {
                    continue;
                }
                var data = JsonSerializer.Deserialize<MonitoringData>(post.Body)!;
                if (data.Sources.Count > 0 && data.LicenseInfo != null)
                {
                    found = data;
                }
            }

            Assert.NotNull(found);
            Assert.Equal(Granularity.Second, found.Granularity);
            Assert.Equal("D:\\Video", Assert.Single(found.Sources).Path);
            Assert.Equal("KEY-1", found.LicenseInfo!.SerialKey);
            // The three process names are expected in the order the collector lists them.
            Assert.Equal(new[] { "tiersvc", "msxpsvc", "hasvc" }, found.Services.Select(s => s.ServiceName));
        });
    }

    [Fact]
    public void ServiceExitsWithAnErrorWhenCollectingMonitoringDataFails()
    {
        // A source on a volume that has no drive letter makes the collection throw.
        var answers = new Dictionary<string, string>(TigerBridge) { ["volumes"] = """[{"guid":"g1","drive-letter":null}]""" };

        // WaitForExit returns false if the process is still running after 30 seconds, which fails
        // the assertion.
        RunService(answers, (service, posts) => Assert.True(service.WaitForExit(30_000) && service.ExitCode == 1));
    }

    private static void RunService(Dictionary<string, string> answers, Action<Process, BlockingCollection<(string Path, string Body)>> check)
    {
        var port = FreePort();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        var posts = new BlockingCollection<(string Path, string Body)>();
        // Handles one request at a time until the listener stops. Unknown GET paths get 404, and
        // POSTs get the default 200 once their body is queued.
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                var path = context.Request.Url!.AbsolutePath.TrimStart('/');
                if (context.Request.HttpMethod == "POST")
                {
                    posts.Add((path, await new StreamReader(context.Request.InputStream).ReadToEndAsync()));
                }
                else if (answers.TryGetValue(path, out var json))
                {
                    context.Response.ContentType = "application/json";
                    await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(json));
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                // Closing the response is what sends it, for every branch.
                context.Response.Close();
            }
        });

        // Runs the service assembly through "dotnet", with command-line settings for both URLs;
        // ReceiveDataUrl ends in "/" so that appended paths form correctly. The working directory
        // is the assembly's folder.
        var servicePath = typeof(WindowsBackgroundService).Assembly.Location;
        var start = new ProcessStartInfo("dotnet")
        {
            ArgumentList = { servicePath, $"--ReceiveDataUrl=http://127.0.0.1:{port}/", $"--SendDataUrl=http://127.0.0.1:{port}/monitoring" },
            WorkingDirectory = Path.GetDirectoryName(servicePath),
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        using var service = Process.Start(start)!;
        // Output and error are drained asynchronously so the child process does not stall writing
        // to a full pipe.
        service.BeginOutputReadLine();
        service.BeginErrorReadLine();
        try
        {
            check(service, posts);
        }
        finally
        {
            // Kills the service and its child processes whatever the check did, then stops the
            // listener.
            service.Kill(entireProcessTree: true);
            listener.Stop();
        }
    }

    private static int FreePort()
    {
        // Port 0 asks the operating system for an unused port, which is read back from the bound
        // endpoint before the probe is released.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }
}
