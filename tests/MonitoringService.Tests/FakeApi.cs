/*
 * Acts as both message handler and client factory, so every client that a service under test
 * creates sends its requests through SendAsync and never touches the network. Configuration()
 * points ReceiveDataUrl and SendDataUrl at the two fake hosts.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using Microsoft.Extensions.Configuration;

namespace MonitoringService.Tests;

// Answers each GET with the JSON stored under its path (without the leading '/'), 404 where there is none;
// keeps each POST's path and body and answers it 200, but lets the first postsToTimeOut POSTs time out.
public class FakeApi : HttpMessageHandler, IHttpClientFactory
{
    public const string ReceiveDataUrl = "http://tigerbridge.test/";
    public const string SendDataUrl = "http://monitoring.test/data";

    private readonly Dictionary<string, string> _answers;
    /// <summary>
    /// Shared by all POSTs and decremented atomically; once it falls below zero, posts pass
    /// straight through.
    /// </summary>
    private int _postsToTimeOut;

    public FakeApi(Dictionary<string, string> answers, int postsToTimeOut = 0)
    {
        _answers = answers;
        _postsToTimeOut = postsToTimeOut;
    }

    public ConcurrentQueue<(string Path, string Body)> Posts { get; } = new();

    /// <summary>
    /// All clients share this handler, which survives when a client is disposed. The one-second
    /// timeout is what cancels the endless delay on a stalled POST.
    /// </summary>
    public HttpClient CreateClient(string name) => new(this, disposeHandler: false) { Timeout = TimeSpan.FromSeconds(1) };

    /// <summary>
    /// Polls every 100 ms for at most 100 tries (about 10 seconds), then returns even if nothing
    /// was posted, leaving the caller's assertions to fail.
    /// </summary>
    public async Task WaitForFirstPost()
    {
        for (var i = 0; i < 100 && Posts.IsEmpty; i++)
        {
            await Task.Delay(100);
        }
    }

    public static IConfiguration Configuration() => new ConfigurationBuilder()
        .AddInMemoryCollection(new Dictionary<string, string?> { ["ReceiveDataUrl"] = ReceiveDataUrl, ["SendDataUrl"] = SendDataUrl })
        .Build();

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var path = request.RequestUri!.AbsolutePath.TrimStart('/');
        if (request.Method == HttpMethod.Post)
        {
            // With postsToTimeOut 1, the first POST decrements to 0 and hangs, and the second
            // decrements to -1 and is recorded.
            if (Interlocked.Decrement(ref _postsToTimeOut) >= 0)
            {
                // The delay ends only by cancellation, which throws, so a timed-out POST is never
                // enqueued.
                await Task.Delay(Timeout.Infinite, cancellationToken);
            }
            Posts.Enqueue((path, await request.Content!.ReadAsStringAsync(cancellationToken)));
            return new HttpResponseMessage(HttpStatusCode.OK);
        }
        return _answers.TryGetValue(path, out var json)
            ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(json, Encoding.UTF8, "application/json") }
            : new HttpResponseMessage(HttpStatusCode.NotFound);
    }
}
