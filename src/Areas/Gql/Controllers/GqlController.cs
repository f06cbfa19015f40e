/*
 * Exposes the GraphQL and blob endpoints under gql/query and gql/blob by inheriting the platform
 * GraphQL controller base and overriding its hooks with Delo user checks and file-view logging.
 * Before a GraphQL run, OnBeforeRunGraphQLAsync loads the caller from the user cache, rejects
 * batches that mix operation types, and rejects anonymous requests that ask for more than
 * __schema. It then picks the protocol operation type and stores a DeloContext and the
 * rights-check flag in userData. For blob GETs, FillUserDataForGetAsync applies the same user and
 * access checks and attaches the Delo context to the middleware context, and the log hooks record
 * IRefFile views, successful or failed.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Middlewares;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Classes;
using Briraria.Delo.Platform.Storage.Model.Classes.Search;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Platform.Storage.Services.Interfaces;
using Briraria.Delo.Platform.Storage.Services.Prot;
using Briraria.Delo.Platform.Storage.Workflow.Model;
using Briraria.Platform.GraphQL.Services.Web;
using Briraria.Platform.Identity.Auth.Module.Extensions;
using Briraria.Platform.Storage.Blob;
using Briraria.Platform.Storage.Blob.Web.Controllers;
using Briraria.Platform.Storage.Blob.Web.Services;
using Briraria.Platform.Storage.Blob.Web.Utilities;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Briraria.Platform.Storage.Middleware;
using GraphQL;
using GraphQL.Types;
using GraphQLParser;
using GraphQLParser.AST;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Swashbuckle.AspNetCore.Annotations;

using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace Briraria.Delo.GraphQL.Module.Areas.Gql.Controllers
{
    /// <summary>
    /// Class-level routes combine with each action route, so every endpoint below is reachable
    /// under both gql/blob and gql/query.
    /// </summary>
    [Tags("Gql")]
    [Route("gql/blob")]
    [Route("gql/query")]
    public class GqlController : GraphQLControllerBase
    {
        private readonly ILogger<GqlController> _logger;
        /// <summary>
        /// Source of the cached user record; a null result counts as an unauthenticated caller in
        /// both the GET and the GraphQL path.
        /// </summary>
        private readonly UserCachingService _userService;
        /// <summary>
        /// Receives file-view protocol entries; Flush is called after each write here and after
        /// every GraphQL run.
        /// </summary>
        private readonly ExtProtHelperService _extProtHelper;
        /// <summary>
        /// Initialised from the middleware context in FillUserDataForGetAsync and also called
        /// directly by CheckDb.
        /// </summary>
        private readonly DataContextHelperService _dataContextHelperService;

        /// <summary>
        /// Used to look up the resolved graph type of the first query field when choosing between
        /// OpenProt and ViewProt.
        /// </summary>
        private readonly ISchema _schema;

        /// <summary>
        /// Most dependencies go straight to the base controller; only the user, data-context and
        /// protocol services, the logger and the schema are kept here. logger and cache default to
        /// null and are forwarded as they are.
        /// </summary>
        public GqlController(
            IBlobApi blobApi,
            IEnumerable<IBusinessBlobApi> businessBlobApis,
            ISchema schema,
            IDocumentExecuter executer,
            IServiceProvider serviceProvider,
            IStringLocalizer<MultipartRequestHelper> multipartHelperLocalizer,
            IBlobRequestShelf blobRequestShelf,
            IStringLocalizer<GraphQLControllerBase> localizer,
            UserCachingService userService,
            DataContextHelperService dataContextHelperService,
            ExtProtHelperService extProtHelper,
            ILogger<GqlController> logger = null,
            IMemoryCache cache = null) :
            base(blobApi,
                businessBlobApis,
                schema,
                executer,
                serviceProvider,
                multipartHelperLocalizer,
                blobRequestShelf,
                localizer,
                logger,
                cache)
        {
            _extProtHelper = extProtHelper;
            _dataContextHelperService = dataContextHelperService;
            _userService = userService;
            _logger = logger;
            _schema = schema;
        }

        /// <summary>
        /// Overridden only to attach the route and Swagger text; the result comes unchanged from
        /// the base controller.
        /// </summary>
        [HttpGet("info")]
        [SwaggerOperation("Возвращает информацию об этом контроллере.")]
        public override IActionResult Info()
        {
            return base.Info();
        }

        /// <summary>
        /// Проверяет доступность БД для использования допустимым пользователем.
        /// </summary>
        /// <returns>Результаты проверки.</returns>
        [HttpGet("check-db")]
        [SwaggerOperation("Проверяет доступность БД.")]
        public async Task<IActionResult> CheckDb()
        {
            // Runs a trivial query given in three forms, the last against dual; the action returns
            // 200 only if the call completes without throwing.
            await _dataContextHelperService.ExecuteAsync($"SELECT 1", $"SELECT 1", $"SELECT 1 from dual");
            return Ok();
        }

        /// <summary>
        /// Answers both the area root and download, and delegates unchanged to the base controller.
        /// </summary>
        [HttpGet]
        [HttpGet("download")]
        [SwaggerOperation("Получает и возвращает файл из хранилища по serializedHandle.")]
        public override Task<IActionResult> Download(
            string serializedHandle,
            CancellationToken cancellationToken = default)
        {
            return base.Download(serializedHandle, cancellationToken);
        }

        /// <summary>
        /// Accepts GraphQL posts at the area root and at upload, and delegates unchanged to the
        /// base controller.
        /// </summary>
        [HttpPost]
        [HttpPost("upload")]
        [SwaggerOperation("Выполняет GraphQL запрос.")]
        public override Task<IActionResult> Process(CancellationToken cancellationToken)
        {
            return base.Process(cancellationToken);
        }

        protected override async Task OnUploadStartAsync(
            BlobControllerUploadArgs args,
            CancellationToken cancellationToken = default)
        {
            // The user name may be null for an anonymous caller; after logging, the base upload
            // handling runs as usual.
            _logger.LogInformation("{methodName}: User={userName}", nameof(OnUploadStartAsync), User?.Identity?.Name);
            await base.OnUploadStartAsync(args, cancellationToken);
        }

        /// <summary>
        /// Only UnauthenticatedException is special-cased; every other exception gets the base
        /// controller's result.
        /// </summary>
        protected override IActionResult GetExceptionResult(Exception ex)
        {
            // Создаем результат с расширенными сведениями о причинах ошибки 401.
            // Сведения отправляются в заголовке WWW-Authenticate.
            return ex is UnauthenticatedException
                ? HttpContext.UnauthorizedWithDetails()
                : base.GetExceptionResult(ex);
        }

        /// <summary>
        /// Requires a cached user, applies the access rule, attaches the Delo context and
        /// initialises the data-context helper, and only then lets the base fill the remaining
        /// data.
        /// </summary>
        protected override async Task FillUserDataForGetAsync(IMiddlewareContext context)
        {
            // Чтение информации о субъекте из кеша.
            var userCache = await _userService.GetUserAsync(User, context.CancellationToken);
            // No cached record means the caller is unauthenticated, which GetExceptionResult turns
            // into a 401 with details.
            if (userCache == null)
            {
                throw ErrorHelper.CommonBusinessError<UnauthenticatedException>("UNAUTHORIZED_ACCESS");
            }

            var verifyRights = HttpContext.VerifyRights();

            // Access is refused only when both hold: the flag is 0 and the request does not ask
            // for rights verification. For example, flag 0 with verification on passes, and any
            // non-zero flag passes regardless.
            if (userCache.UserCl.UnrestrictedAccess == 0 && !verifyRights)
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("LOGIN9", userCache.UserCl.ClassifName);
            }

            // GET requests are marked NotRegistered, whereas GraphQL runs get EditProt, OpenProt
            // or ViewProt.
            context.SetDeloContext(userCache, ExtProtOperationType.NotRegistered, verifyRights, HttpContext.GetViewContext());

            _dataContextHelperService.Init(context);

            await base.FillUserDataForGetAsync(context);
        }

        protected override async Task WriteToLogForGetAsync(BlobControllerGetArgs args, IMiddlewareContext context)
        {
            // Only IRefFile handles produce a protocol entry, and the entity is cast directly to
            // IRefFile. The null error text marks a successful view.
            if (args.ClientHandle.InterfaceName == "IRefFile")
            {
                // Сохранение информации о просмотре файла в БД, а также запись в протокол просмотра и очередь событий.
                await _extProtHelper.WriteRefFileViewAsync((IRefFile)args.BlobInfo.Handle.Entity, null, context.CancellationToken);
                _extProtHelper.Flush();
            }
        }

        protected override async Task WriteErrorToLogForGetAsync(BlobControllerGetArgs args, Exception ex, IMiddlewareContext context)
        {
            // Without a client handle there is no file key to record, so nothing is written.
            if (args.ClientHandle is null)
            {
                return;
            }

            if (args.ClientHandle.InterfaceName == "IRefFile")
            {
                // Сохранение информации о просмотре файла в БД, а также запись в протокол просмотра и очередь событий.
                await _extProtHelper.WriteRefFileViewAsync((long)args.ClientHandle.PKValues[0], ex.Message, context.CancellationToken);
                _extProtHelper.Flush();
            }
        }

        /// <summary>
        /// Вызов логики перед запуском запроса.
        /// </summary>
        /// <param name="gqlRequest">Выполняемый запрос.</param>
        /// <param name="cancellationToken">CancellationToken.</param>
        /// <returns>Задача.</returns>
        protected override async Task OnBeforeRunGraphQLAsync(
            GraphQLRequest gqlRequest,
            GraphQLDocument parsedQuery,
            IDictionary<string, object> userData,
            CancellationToken cancellationToken)
        {
            _logger.LogDebug(gqlRequest.Query);
            // May be null; anonymous requests are then limited to __schema fields in the loop
            // below.
            var userCache = await _userService.GetUserAsync(User, cancellationToken);

            ExtProtOperationType extProtOperationType;
            // Every operation definition in the document is checked, not only one selected by
            // name.
            var operations = parsedQuery.Definitions.OfType<GraphQLOperationDefinition>().ToList();

            // Stays null when the document has no operation definitions, which the switch below
            // then rejects.
            OperationType? operationType = null;
            foreach (var definition in operations)
            {
                // The first definition fixes the type; a later definition of another type, such as
                // a query batched with a mutation, fails the whole request.
                if (operationType == null)
                {
                    operationType = definition.Operation;
                }
                else if (definition.Operation != operationType)
                {
                    throw new InvalidOperationException("Не допускается более 1 типа операций в батче.");
                }

                // Если один из запросов в пакете - не __schema - прервать.
                if (userCache == null && definition.SelectionSet.Selections.Any(selection =>
                                                                                    selection is GraphQLField field &&
                                                                                    field.Name.Value.ToString() !=
                                                                                    "__schema"))
                {
                    // Raised as soon as an anonymous caller's definition selects a top-level field
                    // other than __schema, so introspection-only documents pass without a user.
                    throw ErrorHelper.CommonBusinessError<UnauthenticatedException>("UNAUTHORIZED_ACCESS");
                }
            }

            // Mutation maps to EditProt and Query to OpenProt; any other type, or null from an
            // empty document, throws.
            extProtOperationType = operationType switch
            {
                OperationType.Mutation => ExtProtOperationType.EditProt,
                OperationType.Query => ExtProtOperationType.OpenProt,
                _ => throw new InvalidOperationException($"Unexpected OperationType {operationType}"),
            };

            if (extProtOperationType == ExtProtOperationType.OpenProt)
            {
                // Only the first top-level selection of the first operation decides the upgrade to
                // ViewProt.
                var firstSelection = operations.FirstOrDefault()?.SelectionSet.Selections.FirstOrDefault();
                if (firstSelection is GraphQLField firstField)
                {
                    // Finds the root Query field with the same name and takes the runtime class of
                    // its resolved graph type.
                    var resultGraphType = _schema.Query.Fields?.FirstOrDefault(p => p.Name == firstField.Name)
                                                     ?.ResolvedType?.GetType();

                    // The comparison is exact, so only a plain InterfaceGraphType qualifies, not a
                    // subclass of it.
                    if (resultGraphType != null && resultGraphType == typeof(InterfaceGraphType))
                    {
                        extProtOperationType = ExtProtOperationType.ViewProt;
                    }
                }
            }

            var verifyRights = HttpContext.VerifyRights();

            // With no user the null-conditional yields null, which does not equal 0, so anonymous
            // __schema requests skip this rule. Otherwise it matches the GET path.
            if (userCache?.UserCl.UnrestrictedAccess == 0 && !verifyRights)
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("LOGIN9", userCache.UserCl.ClassifName);
            }

            // Set through the indexer, so a value already present under this key is overwritten.
            userData["Briraria.Platform:VERIFY_RIGHTS"] = verifyRights;

            // Built with the same userData that then holds it, so code downstream reaches it
            // through the DELO_CONTEXT key.
            var context = new DeloContext(userCache, HttpContext.GetViewContext(), operationType, extProtOperationType, true, userData);
            // Unlike the indexer above, Add does not replace an entry; under the IDictionary
            // contract, an existing DELO_CONTEXT key raises ArgumentException.
            userData.Add("DELO_CONTEXT", context);
        }

        /// <summary>
        /// Вызов логики после запуска запроса.
        /// </summary>
        /// <param name="gqlRequest">Выполняемый запрос.</param>
        /// <param name="cancellationToken">CancellationToken.</param>
        /// <returns>Задача.</returns>
        protected override Task OnAfterRunGraphQLAsync(
            GraphQLRequest gqlRequest,
            CancellationToken cancellationToken = default)
        {
            // Flush runs synchronously after every GraphQL run, and the method then returns an
            // already completed task.
            _extProtHelper.Flush();
            return Task.CompletedTask;
        }
    }
}
