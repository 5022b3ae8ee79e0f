/*
 * Builds a host run as a Windows service whose one hosted service is Worker.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using ProactiveMonitoringService;

IHost host = Host.CreateDefaultBuilder(args)
    .UseWindowsService()
    .ConfigureServices(services => services.AddHostedService<Worker>())
    .Build();

host.Run();
