using MonitoringService.Services;
using MonitoringService.Services.Contracts;

var builder = Host.CreateApplicationBuilder(args);
builder.Services.AddHttpClient();
builder.Services.AddSingleton<ISourceService, SourceService>();
builder.Services.AddSingleton<ILicenseService, LicenseService>();

var host = builder.Build();
host.Run();
