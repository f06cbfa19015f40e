/*
 * Module startup that, while services are configured, generates and compiles the GraphQL resolvers
 * assembly from configuration and registers GraphQL services against it. The generation step must
 * come first, because the blob API type is then resolved by name from the generated assembly and
 * the mapping file list is read from the returned options. Configure enables the GraphiQL UI and
 * starts schema initialization in the background.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Briraria.Delo.GraphQL.Module.Custom;
using Briraria.Delo.GraphQL.Module.Helpers;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.GraphQL.Services.Extensions;
using Briraria.Platform.GraphQL.UI;
using Briraria.Platform.Host.Module;
using Briraria.Platform.Storage.Blob;
using Briraria.Delo.Platform.Storage.Module;
using Briraria.Platform.GraphQL.Services.Queries;
using Briraria.Delo.GraphQL.Module.Services;
using Briraria.Platform.GraphQL.Services.Mutations;
using Briraria.Platform.GraphQL.Services.Configuration;
using Microsoft.Extensions.Logging;
using GraphQL.Types;
using Briraria.Platform.Hosting.Module;
using Briraria.Delo.GraphQL.Module.Extensions;
using Briraria.Delo.Platform.Storage;

namespace Briraria.Delo.GraphQL.Module;

public class Startup : IModule
{
    private readonly IConfiguration _configuration;

    public Startup(IConfiguration configuration)
    {
        _configuration = configuration;

        StartupLogger.Logger.LogDebug("Конфигурирование {FullName}", typeof(Startup).FullName);
    }

    public void ConfigureServices(IServiceCollection services)
    {
        var dynamicAssemblyPath = _configuration.GetValue<string>("Briraria:DynamicAssemblyPath");
        // A missing EmitCompilerGeneratedFiles key reads as false.
        var emitCompilerGeneratedFiles = _configuration.GetValue<bool>("Briraria:EmitCompilerGeneratedFiles");


        // The metadata input folder is looked up beside the storage module assembly.
        var rootPath = Path.GetDirectoryName(typeof(Briraria.Delo.Platform.Storage.Module.Startup).Assembly.Location);

        var metadataPath = _configuration.GetDynamicMetadataPath();

        // Get returns null when the section is absent, which GenerateGraphQL accepts.
        var metaInfo = _configuration
            .GetSection("Briraria:ExtensionDbContexts")
            .Get<Dictionary<string, ExtensionDbContextInfo>>();

        var externalMetaInfo = _configuration.GetSection("Briraria:ExternalTypeMappings").Get<List<string>>();

        var assemblyOptions = CodeGenerationHelper.GenerateGraphQL(metaInfo, rootPath, dynamicAssemblyPath, metadataPath, emitCompilerGeneratedFiles, StartupLogger.LoggerFactory, externalMetaInfo);

        services.Configure<GraphiQLOptions>(_configuration.GetSection("GraphiQLOptions"));
        services.AddDefaultGraphQLErrorInfoProvider();

        // Resolves the type by assembly-qualified name from the assembly just generated, which is
        // why GenerateGraphQL has to run before this line.
        var businessBlobApiType = Type.GetType("Briraria.Delo.Platform.Storage.Model.DefaultBusinessBlobApi, " + assemblyOptions.AssemblyName)!;
        services.AddScoped(typeof(IBusinessBlobApi), businessBlobApiType);

        services.AddSingleton<IMutationInputToHandleSourceDeserializer, MutationInputToHandleSourceDeserializerDelo>();

        // Sources ending in .map.csv are left out; only the other source paths go to the GraphQL
        // services as mapping files.
        var mappingFileNames = assemblyOptions.Sources
            .Where(p => !p.Path.EndsWith(".map.csv"))
            .Select(f => f.Path)
            .ToArray();

        // The generated assembly is passed on as the one holding the business blob API type.
        services.AddGraphQLServices(mappingFileNames, businessBlobApiType.Assembly);
        services.AddGraphQLCustomFieldsAndArguments();
        
        services.Configure<GraphQLOptions>(options =>
        {
            options.IsThrowNotFoundEntityError = false;
        });
    }

    public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
    {
        app.UseGraphiQl();

        StartupLogger.Logger.LogInformation("Конфигурирование {FullName} завершено", typeof(Startup).FullName);

        // The initialization task is not awaited, so Configure returns before the schema is ready.
        Task.Run(() => app.ApplicationServices.GetRequiredService<ISchema>().Initialize());
    }
}
