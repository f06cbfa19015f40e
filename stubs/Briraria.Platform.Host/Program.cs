// Stand-in for the platform host: builds the web app, creates the store module and the GraphQL module, maps controllers.
using Briraria.Platform.Host;
using Briraria.Platform.Host.Module;
using Briraria.Platform.Hosting.Module;
using Microsoft.AspNetCore.Authentication;

var builder = WebApplication.CreateBuilder(args);
StartupLogger.LoggerFactory = LoggerFactory.Create(logging => logging.AddConfiguration(builder.Configuration.GetSection("Logging")).AddConsole());

var modules = new IModule[]
{
    new Briraria.Delo.Platform.Storage.Module.Startup(builder.Configuration),
    new Briraria.Delo.GraphQL.Module.Startup(builder.Configuration)
};

var mvc = builder.Services.AddControllers();
foreach (var module in modules)
{
    mvc.AddApplicationPart(module.GetType().Assembly);
    module.ConfigureServices(builder.Services);
}

builder.Services.AddAuthentication(LoginAuthenticationHandler.SchemeName)
    .AddScheme<AuthenticationSchemeOptions, LoginAuthenticationHandler>(LoginAuthenticationHandler.SchemeName, null);

var app = builder.Build();
app.UseAuthentication();
foreach (var module in modules)
{
    module.Configure(app, app.Environment);
}

app.MapControllers();
app.Run();

public partial class Program
{
}
