// Stand-in for the document store module: its Startup, extension contexts and configuration extensions.
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Middlewares;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Preview;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Delo.Platform.Storage.Services.Interfaces;
using Briraria.Delo.Platform.Storage.Services.Prot;
using Briraria.Platform.CodeGeneration;
using Briraria.Platform.Host.Module;
using Briraria.Platform.Storage;
using GraphQL.Instrumentation;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage
{
    /// <summary>An extension data context: its library and the files it brings to the generation.</summary>
    public class ExtensionDbContextInfo
    {
        public string Library { get; set; }

        /// <summary>Mapping files and ".map.csv" files, relative to the metadata folder or absolute.</summary>
        public List<string> Files { get; set; } = new();
    }
}

namespace Briraria.Delo.Platform.Storage.Module.Helpers
{
    public static class ExtensionDbContextInfoExtensions
    {
        public static IEnumerable<Briraria.Platform.CodeGeneration.FileOptions> GetSources(this ExtensionDbContextInfo info)
            => info.Files.Select(f => new Briraria.Platform.CodeGeneration.FileOptions { Path = f });
    }
}

namespace Briraria.Delo.Platform.Storage.Extensions
{
    public static class ConfigurationExtensions
    {
        /// <summary>The folder of the site's own mapping files ("Briraria:DynamicMetadataPath").</summary>
        public static string GetDynamicMetadataPath(this IConfiguration configuration)
            => configuration.GetValue<string>("Briraria:DynamicMetadataPath") ?? Path.Combine(AppContext.BaseDirectory, "dynamic-metadata");
    }
}

namespace Briraria.Delo.Platform.Storage.Module
{
    /// <summary>The document store module: its DataContext over PostgreSQL and its services.</summary>
    public class Startup : IModule
    {
        private readonly IConfiguration _configuration;

        public Startup(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public void ConfigureServices(IServiceCollection services)
        {
            services.AddHttpContextAccessor();
            services.AddDbContext<DataContext>(o => o.UseNpgsql(_configuration.GetConnectionString("Delo")));
            services.AddScoped<IDataContext>(sp => sp.GetRequiredService<DataContext>());
            services.AddScoped<IDbContext>(sp => sp.GetRequiredService<DataContext>());
            services.AddScoped<UserCachingService>();
            services.AddScoped<DataContextHelperService>();
            services.AddScoped<ExtProtHelperService>();
            services.AddScoped<IExtProtQueue>(sp => sp.GetRequiredService<ExtProtHelperService>());
            services.AddScoped<MutationHelperService>();
            services.AddScoped<PrjRcBuilder>();
            services.AddScoped<DocRcBuilder>();
            services.AddScoped<GroupOperationService>();
            services.AddScoped<FdulzHelperService>();
            services.AddScoped<MainCleanCopyCreator>();
            services.AddSingleton<IFieldMiddleware, ExtProtFieldMiddleware>();
        }

        /// <summary>Creates the tables when the database has none.</summary>
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            using var scope = app.ApplicationServices.CreateScope();
            scope.ServiceProvider.GetRequiredService<DataContext>().Database.EnsureCreated();
        }
    }
}
