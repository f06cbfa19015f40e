// Stand-in for the platform's module contract and start-up logger.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Briraria.Platform.Host.Module
{
    /// <summary>A module that the host creates and configures.</summary>
    public interface IModule
    {
        void ConfigureServices(IServiceCollection services);

        void Configure(IApplicationBuilder app, IWebHostEnvironment env);
    }
}

namespace Briraria.Platform.Hosting.Module
{
    /// <summary>The logger that modules use before the host's services exist; the host sets the factory.</summary>
    public static class StartupLogger
    {
        public static ILoggerFactory LoggerFactory { get; set; } = NullLoggerFactory.Instance;

        public static ILogger Logger => LoggerFactory.CreateLogger("Briraria.Platform.Startup");
    }
}
