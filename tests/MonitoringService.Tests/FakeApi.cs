using System.Net;
using System.Text;
using Microsoft.Extensions.Configuration;

namespace MonitoringService.Tests;

// Answers each GET with the JSON stored under its path (without the leading '/'), 404 where there is none.
public class FakeApi : HttpMessageHandler, IHttpClientFactory
{
    public const string ReceiveDataUrl = "http://tigerbridge.test/";

    private readonly Dictionary<string, string> _answers;

    public FakeApi(Dictionary<string, string> answers)
    {
        _answers = answers;
    }

    public HttpClient CreateClient(string name) => new(this, disposeHandler: false);

    public static IConfiguration Configuration() => new ConfigurationBuilder()
        .AddInMemoryCollection(new Dictionary<string, string?> { ["ReceiveDataUrl"] = ReceiveDataUrl })
        .Build();

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var path = request.RequestUri!.AbsolutePath.TrimStart('/');
        var response = _answers.TryGetValue(path, out var json)
            ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(json, Encoding.UTF8, "application/json") }
            : new HttpResponseMessage(HttpStatusCode.NotFound);
        return Task.FromResult(response);
    }
}
