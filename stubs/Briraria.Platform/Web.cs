// Stand-in for the platform's web parts: the GraphQL and blob controller base, uploads, GraphiQL.
using System.Text.Json.Nodes;
using Briraria.Platform.GraphQL.Services.Web;
using Briraria.Platform.Storage.Blob;
using Briraria.Platform.Storage.Blob.Web.Controllers;
using Briraria.Platform.Storage.Blob.Web.Services;
using Briraria.Platform.Storage.Blob.Web.Utilities;
using Briraria.Platform.Storage.Middleware;
using GraphQL;
using GraphQL.Transport;
using GraphQL.Types;
using GraphQLParser.AST;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Briraria.Platform.Storage.Blob.Web.Controllers
{
    public class BlobControllerGetArgs
    {
        public ClientHandle ClientHandle { get; set; }

        public BlobInfo BlobInfo { get; set; }
    }

    public class BlobControllerUploadArgs
    {
        /// <summary>The uploaded files by their multipart names.</summary>
        public IReadOnlyDictionary<string, IFormFile> Files { get; init; }
    }
}

namespace Briraria.Platform.Storage.Blob.Web.Services
{
    /// <summary>The files uploaded with the request, until a mutation takes them.</summary>
    public interface IBlobRequestShelf
    {
        void Put(string key, byte[] content);

        bool TryTake(string key, out byte[] content);
    }

    public class BlobRequestShelf : IBlobRequestShelf
    {
        private readonly Dictionary<string, byte[]> _items = new();

        public void Put(string key, byte[] content) => _items[key] = content;

        public bool TryTake(string key, out byte[] content) => _items.Remove(key, out content);
    }
}

namespace Briraria.Platform.Storage.Blob.Web.Utilities
{
    /// <summary>Reads a GraphQL multipart request: operations, map and files.</summary>
    public class MultipartRequestHelper
    {
        public const string UploadPrefix = "Upload#";

        /// <summary>The operations with each mapped variable set to the shelf key of its file, and the files.</summary>
        public static async Task<(string Operations, Dictionary<string, IFormFile> Files)> ReadAsync(HttpRequest request, IStringLocalizer localizer, CancellationToken cancellationToken)
        {
            var form = await request.ReadFormAsync(cancellationToken);
            var operations = JsonNode.Parse(form["operations"].ToString() is { Length: > 0 } text ? text : throw new InvalidOperationException(localizer["The multipart request has no operations."]));
            var map = JsonNode.Parse(form["map"].ToString() is { Length: > 0 } mapText ? mapText : "{}").AsObject();
            var files = new Dictionary<string, IFormFile>();
            foreach (var (name, paths) in map)
            {
                files[name] = form.Files[name] ?? throw new InvalidOperationException(localizer["The multipart request has no file {0}.", name]);
                foreach (var path in paths.AsArray().Select(p => p.GetValue<string>()))
                {
                    var segments = path.Split('.');
                    var node = operations;
                    foreach (var segment in segments[..^1])
                    {
                        node = int.TryParse(segment, out var index) ? node[index] : node[segment];
                    }

                    var last = segments[^1];
                    if (int.TryParse(last, out var position))
                    {
                        node[position] = UploadPrefix + name;
                    }
                    else
                    {
                        node[last] = UploadPrefix + name;
                    }
                }
            }

            return (operations.ToJsonString(), files);
        }
    }
}

namespace Briraria.Platform.GraphQL.Services.Web
{
    public class GraphQLRequest
    {
        public string Query { get; init; }

        public string OperationName { get; init; }

        public Inputs Variables { get; init; }
    }

    /// <summary>Runs GraphQL requests (JSON or multipart upload) and serves blobs by their handles.</summary>
    public abstract class GraphQLControllerBase : ControllerBase
    {
        private readonly IBlobApi _blobApi;
        private readonly ISchema _schema;
        private readonly IDocumentExecuter _executer;
        private readonly IServiceProvider _serviceProvider;
        private readonly IStringLocalizer<MultipartRequestHelper> _multipartLocalizer;
        private readonly IBlobRequestShelf _shelf;
        private readonly IStringLocalizer<GraphQLControllerBase> _localizer;
        private readonly ILogger _logger;

        protected GraphQLControllerBase(
            IBlobApi blobApi,
            IEnumerable<IBusinessBlobApi> businessBlobApis,
            ISchema schema,
            IDocumentExecuter executer,
            IServiceProvider serviceProvider,
            IStringLocalizer<MultipartRequestHelper> multipartHelperLocalizer,
            IBlobRequestShelf blobRequestShelf,
            IStringLocalizer<GraphQLControllerBase> localizer,
            ILogger logger,
            IMemoryCache cache)
        {
            _blobApi = blobApi;
            _schema = schema;
            _executer = executer;
            _serviceProvider = serviceProvider;
            _multipartLocalizer = multipartHelperLocalizer;
            _shelf = blobRequestShelf;
            _localizer = localizer;
            _logger = logger;
        }

        public virtual IActionResult Info()
            => Ok(new { controller = GetType().Name, assembly = GetType().Assembly.GetName().Name, version = GetType().Assembly.GetName().Version?.ToString(), queryType = _schema.Query?.Name, mutationType = _schema.Mutation?.Name });

        public virtual async Task<IActionResult> Download(string serializedHandle, CancellationToken cancellationToken = default)
        {
            var context = new MiddlewareContextBase(new Dictionary<string, object>(), HttpContext.RequestServices, cancellationToken);
            var args = new BlobControllerGetArgs();
            try
            {
                await FillUserDataForGetAsync(context);
                args.ClientHandle = ClientHandle.Parse(serializedHandle);
                args.BlobInfo = await _blobApi.GetAsync(args.ClientHandle, cancellationToken);
                await WriteToLogForGetAsync(args, context);
                return File(args.BlobInfo.Content ?? Array.Empty<byte>(), "application/octet-stream");
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, "Download of {Handle} failed", serializedHandle);
                await WriteErrorToLogForGetAsync(args, ex, context);
                return GetExceptionResult(ex);
            }
        }

        public virtual async Task<IActionResult> Process(CancellationToken cancellationToken)
        {
            try
            {
                var serializer = _serviceProvider.GetRequiredService<IGraphQLTextSerializer>();
                string body;
                if (Request.HasFormContentType)
                {
                    var (operations, files) = await MultipartRequestHelper.ReadAsync(Request, _multipartLocalizer, cancellationToken);
                    await OnUploadStartAsync(new BlobControllerUploadArgs { Files = files }, cancellationToken);
                    body = operations;
                }
                else
                {
                    using var reader = new StreamReader(Request.Body);
                    body = await reader.ReadToEndAsync(cancellationToken);
                }

                var transport = serializer.Deserialize<global::GraphQL.Transport.GraphQLRequest>(body);
                if (string.IsNullOrWhiteSpace(transport?.Query))
                {
                    return BadRequest(new { errors = new[] { new { message = _localizer["The request holds no query."].Value } } });
                }

                var request = new GraphQLRequest { Query = transport.Query, OperationName = transport.OperationName, Variables = transport.Variables };
                var document = GraphQLParser.Parser.Parse(request.Query);
                var userData = new Dictionary<string, object>();
                await OnBeforeRunGraphQLAsync(request, document, userData, cancellationToken);
                var result = await _executer.ExecuteAsync(new ExecutionOptions
                {
                    Schema = _schema,
                    Query = request.Query,
                    Document = document,
                    OperationName = request.OperationName,
                    Variables = request.Variables,
                    UserContext = userData,
                    User = User,
                    RequestServices = HttpContext.RequestServices,
                    CancellationToken = cancellationToken
                });
                await OnAfterRunGraphQLAsync(request, cancellationToken);
                return Content(serializer.Serialize(result), "application/json");
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, "GraphQL request failed");
                return GetExceptionResult(ex);
            }
        }

        /// <summary>Puts the uploaded files on the request's shelf, where the mutation's blob inputs find them.</summary>
        protected virtual async Task OnUploadStartAsync(BlobControllerUploadArgs args, CancellationToken cancellationToken = default)
        {
            foreach (var (name, file) in args.Files)
            {
                using var content = new MemoryStream();
                await file.CopyToAsync(content, cancellationToken);
                _shelf.Put(MultipartRequestHelper.UploadPrefix + name, content.ToArray());
            }
        }

        /// <summary>An error as a GraphQL error list: 400 for a refused request, 500 for a fault.</summary>
        protected virtual IActionResult GetExceptionResult(Exception ex)
        {
            var refused = ex is ExecutionError || ex is InvalidOperationException || ex is FormatException || ex is GraphQLParser.Exceptions.GraphQLSyntaxErrorException;
            var error = new { message = ex.Message, extensions = new { code = (ex as ExecutionError)?.Code } };
            return StatusCode(refused ? StatusCodes.Status400BadRequest : StatusCodes.Status500InternalServerError, new { errors = new[] { error } });
        }

        protected virtual Task FillUserDataForGetAsync(IMiddlewareContext context) => Task.CompletedTask;

        protected virtual Task WriteToLogForGetAsync(BlobControllerGetArgs args, IMiddlewareContext context) => Task.CompletedTask;

        protected virtual Task WriteErrorToLogForGetAsync(BlobControllerGetArgs args, Exception ex, IMiddlewareContext context) => Task.CompletedTask;

        protected virtual Task OnBeforeRunGraphQLAsync(GraphQLRequest gqlRequest, GraphQLDocument parsedQuery, IDictionary<string, object> userData, CancellationToken cancellationToken) => Task.CompletedTask;

        protected virtual Task OnAfterRunGraphQLAsync(GraphQLRequest gqlRequest, CancellationToken cancellationToken = default) => Task.CompletedTask;
    }
}

namespace Briraria.Platform.GraphQL.UI
{
    /// <summary>GraphiQL's options, pointed at gql/query unless configured otherwise.</summary>
    public class GraphiQLOptions : global::GraphQL.Server.Ui.GraphiQL.GraphiQLOptions
    {
        public GraphiQLOptions()
        {
            GraphQLEndPoint = "/gql/query";
        }

        /// <summary>Where the page is served.</summary>
        public string Path { get; set; } = "/ui/graphiql";
    }

    public static class GraphiQLApplicationBuilderExtensions
    {
        public static IApplicationBuilder UseGraphiQl(this IApplicationBuilder app)
        {
            var options = app.ApplicationServices.GetRequiredService<IOptions<GraphiQLOptions>>().Value;
            return app.UseGraphQLGraphiQL(options.Path, options);
        }
    }
}
