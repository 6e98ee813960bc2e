/*
 * Builds and runs a host that can run as a Windows service named "Monitoring Service". The host
 * logs to an event log whose log name and source have that same name. It registers an HTTP client
 * factory and four singleton services, and starts four hosted background services. Because the
 * services are singletons, the background services share one instance of each, including any state
 * those instances hold.
 */
using Microsoft.Extensions.Logging.EventLog;
using MonitoringService.BackgroundServices;
using MonitoringService.Services;
using MonitoringService.Services.Contracts;

var builder = Host.CreateApplicationBuilder(args);
builder.Services.AddWindowsService(options => options.ServiceName = "Monitoring Service");
// The event log gets the same name as the service, which the log-fetching tests depend on when
// they read "Monitoring Service" as the service's own log.
builder.Services.Configure<EventLogSettings>(settings =>
{
    settings.LogName = "Monitoring Service";
    settings.SourceName = "Monitoring Service";
});
builder.Services.AddHttpClient();
builder.Services.AddSingleton<IDataService, DataService>();
builder.Services.AddSingleton<ISourceService, SourceService>();
builder.Services.AddSingleton<ILicenseService, LicenseService>();
builder.Services.AddSingleton<IAggregateDataService, AggregateDataService>();
builder.Services.AddHostedService<WindowsBackgroundService>();
builder.Services.AddHostedService<SourceBackgroundService>();
builder.Services.AddHostedService<LicenseBackgroundService>();
builder.Services.AddHostedService<LogFetchingBackgroundService>();

var host = builder.Build();
host.Run();
