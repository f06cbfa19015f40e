/*
 * Exposes GraphQL query and mutation fields: each public method marked with Api becomes a field,
 * and the GraphQL layer passes in arguments plus the request's MiddlewareContextBase. Most
 * resolvers are thin. They call _dataContextHelper.Init(baseContext) and then hand off to a helper
 * or security service, so the shared helper is bound to the current request before it is used. The
 * acl and prot resolvers take a batch of parent entities and return a dictionary keyed by each
 * parent. The GraphQL layer can then match a value to every parent without one call per row.
 * Builders and the group operation service are resolved from the service provider on each call,
 * not held in fields.
 */
#nullable enable

using Briraria.Delo.GraphQL.Module.Custom.GraphQLQueryArguments;
using Briraria.Delo.Platform.Storage;
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Preview;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Delo.Platform.Storage.Services.Security;
using Briraria.Platform.GraphQL.CustomResolving;
using Briraria.Platform.GraphQL.Mutations;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;

namespace Briraria.Delo.GraphQL.Module.Custom
{
    /// <summary>
    /// Кастомные GraphQL queries.
    /// </summary>
    [ApiClass(DataContextType = typeof(IDataContext))]
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Reviewed.")]
    public class CustomQueries
    {
        /// <summary>
        /// Target of the mutation calls that delegate whole operations such as deleting, locking,
        /// restoring or marking items as read; it receives the middleware context itself rather
        /// than relying on Init.
        /// </summary>
        private readonly MutationHelperService _mutationHelperService;

        /// <summary>
        /// Request-bound helper shared by most resolvers here; the calling resolvers invoke Init
        /// with the current context before reading its DataContext, security services or
        /// SequenceMap.
        /// </summary>
        private readonly DataContextHelperService _dataContextHelper;

        /// <summary>
        /// Resolves PrjRcBuilder, DocRcBuilder and GroupOperationService per call, and is also
        /// handed to SaveChangesAsync in JoinDossierAsync.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;

        private readonly UserCachingService _userCachingService;

        /// <summary>
        /// Injected data context queried directly by a few resolvers (file counts, author lookup,
        /// dossier join); others query through _dataContextHelper.DataContext after Init instead.
        /// </summary>
        private readonly IDataContext _dataContext;

        private readonly FdulzHelperService _fdulzHelperService;

        private readonly MainCleanCopyCreator _mainCleanCopyCreator;

        /// <summary>
        /// Stores the injected dependencies; nothing is resolved or initialised here, so
        /// per-request setup happens inside each resolver through Init.
        /// </summary>
        public CustomQueries(IServiceProvider serviceProvider, DataContextHelperService dataContextHelper, MutationHelperService mutationHelperService, UserCachingService userCachingService, IDataContext dataContext, FdulzHelperService fdulzHelperService, MainCleanCopyCreator mainCleanCopyCreator)
        {
            _serviceProvider = serviceProvider;
            _dataContextHelper = dataContextHelper;
            _mutationHelperService = mutationHelperService;
            _userCachingService = userCachingService;
            _dataContext = dataContext;
            _fdulzHelperService = fdulzHelperService;
            _mainCleanCopyCreator = mainCleanCopyCreator;
        }

        /// <summary>
        /// Возвращает текущего пользователя.
        /// </summary>
        [Api(FieldName = "getCurrentUserCl", Description = "Возвращает текущего пользователя.")]
        public IUserCl GetCurrentUserCl(MiddlewareContextBase baseContext)
        {
            // The current user comes from the Delo context on the request, not from a database
            // query, so the returned UserCl is the one already attached to that context.
            Briraria.Delo.Platform.Storage.Services.Caching.Model.User user = baseContext.GetDeloContext().User;

            return user.UserCl;
        }

        /// <summary>
        /// Возвращает список параметров пользователя с учетом параметров по умолчанию.
        /// </summary>
        [Api(FieldName = "getUserParmsWithDefaults", Description = "Возвращает список параметров пользователя с учетом параметров по умолчанию.")]
        public async Task<IEnumerable<IUserParms>> GetUserParmsWithDefaultsAsync(long? isnUser, IEnumerable<string> parmNames, MiddlewareContextBase baseContext)
        {
            Briraria.Delo.Platform.Storage.Services.Caching.Model.User user = baseContext.GetDeloContext().User;
            // A null isnUser falls back to the caller's own id, so the same field serves both "my
            // parameters" and "another user's parameters"; the user is loaded through the caching
            // service with the request's cancellation token.
            var targetUser = await _userCachingService.GetUserAsync(isnUser ?? user.UserId, baseContext.CancellationToken);

            var result = new List<IUserParms>();

            // The result keeps the order of parmNames, one entry per name; a name given twice
            // produces two entries, and each is resolved by GetUserParm on the target user's
            // parameter collection.
            foreach (string parmName in parmNames)
            {
                result.Add(targetUser.UserParms.GetUserParm(parmName));
            }

            return result;
        }

        /// <summary>
        /// Список прав доступа
        /// </summary>
        [Api(FieldName = "acl", Description = "Список прав доступа")]
        public async Task<IDictionary<IWapiSession, IWapiSessionAcl>> CanTechAsync(IEnumerable<IWapiSession> sources, MiddlewareContextBase baseContext)
        {
            Briraria.Delo.Platform.Storage.Services.Caching.Model.User user = baseContext.GetDeloContext().User;
            // The session ACL is computed by the cached user object itself, not by the rights
            // helper used for the IUserCl overload below; both overloads publish the same field
            // name "acl" on different parent types.
            IDictionary<IWapiSession, IWapiSessionAcl> result = await user.CanTechAsync(sources, baseContext);

            return result;
        }

        /// <summary>
        /// Список прав доступа
        /// </summary>
        [Api(FieldName = "acl", Description = "Список прав доступа")]
        public async Task<IDictionary<IUserCl, IUserClAcl>> CanTechAsync(IEnumerable<IUserCl> sources, MiddlewareContextBase baseContext)
        {
            // This overload works through the rights helper, so the helper must be bound to the
            // request first.
            _dataContextHelper.Init(baseContext);

            UserRightsHelperService userRightsHelper = _dataContextHelper.UserRightsHelper();

            // The whole batch of sources goes to the rights helper in one call, which returns the
            // per-user ACL map directly.
            IDictionary<IUserCl, IUserClAcl> result = await userRightsHelper.CanTechAsync(sources, baseContext);

            return result;
        }

        /// <summary>
        /// Доп. информация по протоколированию
        /// </summary>
        [Api(FieldName = "prot", Description = "Доп. информация по протоколированию")]
        public async Task<IDictionary<IRefFile, IRefFileProt>> RefFileProtAsync(IEnumerable<IRefFile> sources, MiddlewareContextBase baseContext)
        {
            // Init binds the helper so that its DataContext below belongs to this request.
            _dataContextHelper.Init(baseContext);

            var result = new Dictionary<IRefFile, IRefFileProt>();

            var userId = baseContext.GetDeloContext().User.UserId;

            // One existence query runs per file, so a batch of N files issues N queries; each file
            // becomes a dictionary key, and a source listed twice makes Add throw
            // ArgumentException.
            foreach (IRefFile refFile in sources)
            {
                // Matches read-protocol rows by table id "F", the file's IsnRefFile and the
                // current user's id; only existence matters, not the row count.
                var hasProt = await _dataContextHelper.DataContext.ReadProts
                    .AnyAsync(p => p.TableId == "F" && p.RefIsn == refFile.IsnRefFile && p.UserIsn == userId,
                        baseContext.CancellationToken);

                // The flag is an integer rather than a bool: 1 when a matching row exists, 0
                // otherwise.
                result.Add(refFile, new RefFileProt() { HasReadProt = hasProt ? 1 : 0 });
            }

            return result;
        }

        /// <summary>
        /// Список прав доступа
        /// </summary>
        [Api(FieldName = "acl", Description = "Список прав доступа")]
        public async Task<IDictionary<IRefFile, IRefFileAcl>> RefFileAclAsync(IEnumerable<IRefFile> sources, MiddlewareContextBase baseContext)
        {
            // The security service lookup below depends on the helper being bound to this request.
            _dataContextHelper.Init(baseContext);

            var result = new Dictionary<IRefFile, IRefFileAcl>();

            foreach (IRefFile refFile in sources)
            {
                // The helper picks a security service for the file, and that service's concrete
                // type decides which branches below apply.
                RefFileSecurityServiceBase refFileSecurityService = await _dataContextHelper.RefFileSecurityAsync(refFile, baseContext.CancellationToken);

                // With no security service the file gets an ACL with every permission 0 and is not
                // checked further, so it is still present in the result.
                if (refFileSecurityService == null)
                {
                    result.Add(refFile, new RefFileAcl()
                    {
                        CanReadContent = 0,
                        CanDelete = 0,
                        CanEdit = 0,
                        CanEditContent = 0,
                        CanEditDontdelFlag = 0,
                        CanEditLockFlag = 0,
                        CanEncrypt = 0,
                        CanSign = 0,
                        CanVerify = 0,
                        CanCopy = 0
                    });
                    // Skips the per-permission checks; they would dereference the null service.
                    continue;
                }

                // Each permission is an integer 1 or 0 converted from the service's bool answer;
                // the checks run one after another, each awaited before the next starts.
                int canReadContent = await refFileSecurityService.CanReadFileAsync(refFile, baseContext.CancellationToken) ? 1 : 0;
                int canDelete = await refFileSecurityService.CanDeleteFileAsync(refFile, baseContext.CancellationToken) ? 1 : 0;
                int canEditContent = await refFileSecurityService.CanEditFileContentAsync(refFile, baseContext.CancellationToken) ? 1 : 0;
                // These four are assigned on every path below; dontdel and encrypt start at 0
                // because only some service types set them.
                int canEdit;
                int canEditDontdelFlag = 0;
                int canEditLockFlag;
                int canEncrypt = 0;
                int canSign;
                int canVerify;

                // Document-card files get edit permission from the security-level check, called
                // with false as its second argument, and are the only ones here that can get a
                // dontdel flag or an encrypt right from the document service.
                if (refFileSecurityService is DocRcSecurityService docRcSecurity)
                {
                    canEdit = await docRcSecurity.CanEditFileSecurlevelAsync(refFile, false, baseContext.CancellationToken) ? 1 : 0;
                    canEditDontdelFlag = await docRcSecurity.CanEditFileDontdelFlagAsync(refFile, baseContext.CancellationToken) ? 1 : 0;
                    canEncrypt = await docRcSecurity.CanEncryptFileAsync(refFile, baseContext.CancellationToken) ? 1 : 0;
                }
                else
                {
                    // For services other than DocRcSecurityService, "edit" means permission to
                    // edit the file description, and dontdel and encrypt stay 0 unless the project
                    // branch below changes encrypt.
                    canEdit = await refFileSecurityService.CanEditFileDescriptionAsync(refFile, baseContext.CancellationToken) ? 1 : 0;
                }

                // Project-card files of type 5 or 10 skip this block, so their CanEncrypt keeps
                // its earlier value; for other types this assignment replaces it.
                if (refFileSecurityService is PrjRcSecurityService prjRcSecurity &&
                    refFile.RefFileType != 5 && refFile.RefFileType != 10)
                {
                    // Encrypt needs both content-edit and sign rights, and && skips the sign check
                    // when content edit is denied. Example: type 3, content edit true, sign true
                    // gives 1; content edit false gives 0 without calling CanSignFileAsync.
                    canEncrypt = await prjRcSecurity.CanEditFileContentAsync(refFile, baseContext.CancellationToken) && await prjRcSecurity.CanSignFileAsync(refFile, baseContext.CancellationToken)
                        ? 1
                        : 0;
                }

                // These four checks apply to every service type and run after the type-specific
                // branches, so they don't depend on them.
                canEditLockFlag = await refFileSecurityService.CanEditFileLockFlagAsync(refFile, baseContext.CancellationToken) ? 1 : 0;
                canSign = await refFileSecurityService.CanSignFileAsync(refFile, baseContext.CancellationToken) ? 1 : 0;
                canVerify = await refFileSecurityService.CanCheckSignFileAsync(refFile, baseContext.CancellationToken) ? 1 : 0;
                int canCopy = await refFileSecurityService.CanCopyFileAsync(refFile, baseContext.CancellationToken) ? 1 : 0;

                // The ten integers are packed into one RefFileAcl per file; the file object itself
                // is the dictionary key.
                result.Add(refFile, new RefFileAcl()
                {
                    CanReadContent = canReadContent,
                    CanDelete = canDelete,
                    CanEdit = canEdit,
                    CanEditContent = canEditContent,
                    CanEditDontdelFlag = canEditDontdelFlag,
                    CanEditLockFlag = canEditLockFlag,
                    CanEncrypt = canEncrypt,
                    CanSign = canSign,
                    CanVerify = canVerify,
                    CanCopy = canCopy
                });
            }

            return result;
        }

        /// <summary>
        /// Список прав доступа
        /// </summary>
        [Api(FieldName = "acl", Description = "Список прав доступа")]
        public async Task<IDictionary<IPrjRc, IPrjRcAcl>> PrjRcAclAsync(IEnumerable<IPrjRc> sources, MiddlewareContextBase baseContext)
        {
            _dataContextHelper.Init(baseContext);

            var result = new Dictionary<IPrjRc, IPrjRcAcl>();

            foreach (IPrjRc prjRc in sources)
            {
                // A project security service is built per card from the card itself; nothing is
                // shared between iterations.
                PrjRcSecurityService prjRcSecurity = _dataContextHelper.PrjRcSecurity(prjRc);
                // Passing null asks about adding files without naming a person, unlike the
                // visa-sign resolver, which passes the signer's DuePerson; allowFileChange is a
                // separate check on the card as a whole.
                int canAddFile = await prjRcSecurity.CanAddFileAsync(null, baseContext.CancellationToken) ? 1 : 0;
                int allowFileChange = await prjRcSecurity.IsAllowRefFileChangeAsync(baseContext.CancellationToken) ? 1 : 0;

                result.Add(prjRc, new PrjRcAcl()
                {
                    CanAddFile = canAddFile,
                    AllowFileChange = allowFileChange
                });
            }

            return result;
        }

        /// <summary>
        /// Список прав доступа
        /// </summary>
        [Api(FieldName = "acl", Description = "Список прав доступа")]
        public async Task<IDictionary<IPrjVisaSign, IPrjVisaSignAcl>> PrjVisaSignAclAsync(IEnumerable<IPrjVisaSign> sources, MiddlewareContextBase baseContext)
        {
            _dataContextHelper.Init(baseContext);

            var result = new Dictionary<IPrjVisaSign, IPrjVisaSignAcl>();

            foreach (IPrjVisaSign prjVisaSign in sources)
            {
                // Each visa/sign row is resolved to its owning project card through the PrjRc
                // reference, one lookup per row, before a security service can be built.
                IPrjRc prjRc = await _dataContextHelper.GetEntityFromReferenceAsync<IPrjVisaSign, IPrjRc>(prjVisaSign, p => p.PrjRc, baseContext.CancellationToken);

                PrjRcSecurityService prjRcSecurity = _dataContextHelper.PrjRcSecurity(prjRc);
                // The permission is checked for the person on this visa row (DuePerson), so two
                // rows of the same project can get different CanAddFile values.
                int canAddFile = await prjRcSecurity.CanAddFileAsync(prjVisaSign.DuePerson, baseContext.CancellationToken) ? 1 : 0;

                result.Add(prjVisaSign, new PrjVisaSignAcl()
                {
                    CanAddFile = canAddFile
                });
            }

            return result;
        }

        /// <summary>
        /// Возвращает данные новой РКПД.
        /// </summary>
        [Api(FieldName = "buildPrjRc", Description = "Возвращает данные новой РКПД.")]
        public async Task<IPrjRc> BuildPrjRcAsync(
            string dueDocgroup,
            DateTime docDate,
            bool? regPrjFromRc,
            long? isnLinkDoc,
            long? isnResolution,
            long? isnCllink,
            bool? regPrjFromPrjRc,
            long? isnLinkPrj,
            long? transparent,
            long? transparentPare,
            string copyShablon,
            long? takeDeleted,
            long? isnDosDoc,
            bool? withoutTempRc,
            MiddlewareContextBase baseContext)
        {
            // Copies the flat GraphQL arguments one to one into a BuildPrjRcArgs object; nullable
            // flags stay null when the client omits them, and the builder decides what null means.
            var arguments = new BuildPrjRcArgs()
            {
                DueDocgroup = dueDocgroup,
                DocDate = docDate,
                RegPrjFromRc = regPrjFromRc,
                IsnLinkDoc = isnLinkDoc,
                IsnResolution = isnResolution,
                IsnCllink = isnCllink,
                RegPrjFromPrjRc = regPrjFromPrjRc,
                IsnLinkPrj = isnLinkPrj,
                Transparent = transparent,
                TransparentPare = transparentPare,
                CopyShablon = copyShablon,
                TakeDeleted = takeDeleted,
                IsnDosDoc = isnDosDoc,
                WithoutTempRc = withoutTempRc,
            };

            // The builder is taken from the service provider on every call, and GetRequiredService
            // throws if it isn't registered.
            PrjRcBuilder builder = _serviceProvider.GetRequiredService<PrjRcBuilder>();

            IPrjRc result = await builder.BuildPrjRcAsync(arguments, baseContext);

            return result;
        }

        /// <summary>
        /// Возвращает данные РКПД для новой версии.
        /// </summary>
        [Api(FieldName = "buildPrjRcVersion", Description = "Возвращает данные РКПД для новой версии.")]
        public async Task<IPrjRc> BuildPrjRcVersionAsync(
            long isnPrj,
            bool copySecondaryVisa,
            bool? withoutFiles,
            bool? withoutTempRc,
            MiddlewareContextBase baseContext)
        {
            PrjRcBuilder builder = _serviceProvider.GetRequiredService<PrjRcBuilder>();

            // The classic version build passes the caller's copySecondaryVisa, no visa-sign id
            // list (null), and true as the final flag. The two "New" variants below pass a list
            // and false instead.
            IPrjRc result = await builder.BuildPrjRcVersionAsync(
                isnPrj,
                copySecondaryVisa,
                withoutFiles,
                withoutTempRc,
                null,
                baseContext,
                true);

            return result;
        }

        /// <summary>
        /// Возвращает данные РКПД для новой версии.
        /// </summary>
        [Api(FieldName = "buildPrjRcVersionNew", Description = "Возвращает данные РКПД для новой версии.")]
        public async Task<IPrjRc> BuildPrjRcVersionNewAsync(
            long isnPrj,
            bool? withoutFiles,
            IEnumerable<long> isnPrjVisaSigns,
            bool? withoutTempRc,
            MiddlewareContextBase baseContext)
        {
            PrjRcBuilder builder = _serviceProvider.GetRequiredService<PrjRcBuilder>();

            // A missing id list becomes an empty sequence, so the builder always receives a
            // non-null list on this path.
            isnPrjVisaSigns ??= Enumerable.Empty<long>();

            // Differs from buildPrjRcVersion in its fixed arguments: copySecondaryVisa is forced
            // to true, the explicit visa-sign ids are passed, and the final flag is false.
            IPrjRc result = await builder.BuildPrjRcVersionAsync(
                isnPrj,
                true,
                withoutFiles,
                withoutTempRc,
                isnPrjVisaSigns,
                baseContext,
                false);

            return result;
        }

        /// <summary>
        /// Возвращает данные РКПД для новой версии.
        /// </summary>
        [Api(FieldName = "buildPrjRcVersionCopyVisa", Description = "Возвращает данные РКПД для новой версии.")]
        public async Task<IPrjRc> BuildPrjRcVersionCopyVisaAsync(
            long isnPrj,
            bool? withoutFiles,
            IEnumerable<long> isnPrjVisaSigns,
            bool? withoutTempRc,
            MiddlewareContextBase baseContext,
            IEnumerable<long> isnPrjVisaSignsOld = null)
        {
            PrjRcBuilder builder = _serviceProvider.GetRequiredService<PrjRcBuilder>();

            // As in buildPrjRcVersionNew, null is replaced by an empty sequence before the builder
            // sees it.
            isnPrjVisaSigns ??= Enumerable.Empty<long>();

            // Same call as buildPrjRcVersionNew plus two trailing arguments: an extra false and
            // the optional old visa-sign id list, which may remain null because it is not
            // normalised like isnPrjVisaSigns.
            IPrjRc result = await builder.BuildPrjRcVersionAsync(
                isnPrj,
                true,
                withoutFiles,
                withoutTempRc,
                isnPrjVisaSigns,
                baseContext,
                false,
                false,
                isnPrjVisaSignsOld);

            return result;
        }

        /// <summary>
        /// Возвращает данные РКПД для восстановления версии.
        /// </summary>
        [Api(FieldName = "buildPrjRcRestore", Description = "Возвращает данные РКПД для восстановления версии.")]
        public async Task<IPrjRc> BuildPrjRcRestoreAsync(
            long isnPrj,
            MiddlewareContextBase baseContext)
        {
            PrjRcBuilder builder = _serviceProvider.GetRequiredService<PrjRcBuilder>();

            // Restoring needs only the project id; everything else comes from the builder and the
            // request context.
            IPrjRc result = await builder.BuildPrjRcRestoreAsync(
                isnPrj,
                baseContext);

            return result;
        }

        /// <summary>
        /// Возвращает данные новой РК.
        /// </summary>
        [Api(FieldName = "buildDocRc", Description = "Возвращает данные новой РК.")]
        public async Task<IDocRc> BuildDocRcAsync(
            string dueDocgroup,
            DateTime docDate,
            bool? regRcFromPrj,
            long? isnLinkDoc,
            long? isnResolution,
            long? isnCllink,
            long? isnLinkPrj,
            long? transparent,
            long? transparentPare,
            string copyShablon,
            long? takeDeleted,
            string prjCopyParms,
            string prjExecParms,
            bool? withoutTempRc,
            MiddlewareContextBase baseContext)
        {
            var arguments = new BuildDocRcArgs()
            {
                DueDocgroup = dueDocgroup,
                DocDate = docDate,
                RegRcFromPrj = regRcFromPrj,
                IsnLinkDoc = isnLinkDoc,
                IsnResolution = isnResolution,
                IsnCllink = isnCllink,
                IsnLinkPrj = isnLinkPrj,
                Transparent = transparent,
                TransparentPare = transparentPare,
                CopyShablon = copyShablon,
                TakeDeleted = takeDeleted,
                PrjCopyParms = prjCopyParms,
                PrjExecParms = prjExecParms,
                WithoutTempRc = withoutTempRc,
            };

            // Resolved per call like PrjRcBuilder; the arguments object above carries the
            // project-related copy and exec parameter strings unchanged.
            DocRcBuilder builder = _serviceProvider.GetRequiredService<DocRcBuilder>();

            IDocRc result = await builder.BuildDocRcAsync(arguments, baseContext);

            return result;
        }

        /// <summary>
        /// Возвращает данные протокола с учетом прав.
        /// </summary>
        [Api(FieldName = "getProt", Description = "Возвращает данные протокола с учетом прав.")]
        public IQueryable<IProt> GetProt(string oper, IEnumerable<long> ownerRefIsns, MiddlewareContextBase baseContext)
        {
            // Returns an IQueryable, so filtering, paging and projection requested by the client
            // can still be composed before the query executes.
            return _dataContextHelper.GetProt(oper, ownerRefIsns, baseContext);
        }

        /// <summary>
        /// Возвращает данные протокола с учетом прав.
        /// </summary>
        [Api(FieldName = "getProtView", Description = "Возвращает данные протокола с учетом прав.")]
        public IQueryable<IProtView> GetProtView(string oper, IEnumerable<string> inputs, MiddlewareContextBase baseContext)
        {
            // Each input must look like "isnObj,kind", for example " 12, 3" becomes IsnObj 12 and
            // Kind 3 after trimming. Parsing is deferred until the sequence is enumerated;
            // non-numeric text makes long.Parse throw FormatException, and a string without a
            // comma throws IndexOutOfRangeException at p[1].
            IEnumerable<ProtViewInput> arrInputs = inputs.Select(p => p.Split(","))
                .Select(p => new ProtViewInput { IsnObj = long.Parse(p[0].Trim()), Kind = long.Parse(p[1].Trim()) });

            // The parsed pairs are handed over lazily, so any parse error surfaces when the helper
            // enumerates them.
            return _dataContextHelper.GetProtView(oper, arrInputs, baseContext);
        }

        /// <summary>
        /// Возвращает данные протокола просмотра с учетом прав.
        /// </summary>
        [Api(FieldName = "getViewprot", Description = "Возвращает данные протокола просмотра с учетом прав.")]
        public IQueryable<IViewprot> GetViewprot(string oper, IEnumerable<long> ownerRefIsns, MiddlewareContextBase baseContext)
        {
            return _dataContextHelper.GetViewprot(oper, ownerRefIsns, baseContext);
        }

        /// <summary>
        /// Возвращает данные о типах файлов.
        /// </summary>
        [Api(FieldName = "refFileNames", Description = "Возвращает данные о типах файлов.")]
        public async Task<IEnumerable<IRefFileNameResult>> RefFileNamesAsync(IEnumerable<long> isnRefFiles, MiddlewareContextBase baseContext)
        {
            // This resolver and a few others here don't call Init before using the helper; the
            // whole id list is passed in one call.
            IEnumerable<IRefFileNameResult> result = await _dataContextHelper.RefFileNamesAsync(isnRefFiles, baseContext.CancellationToken);

            return result;
        }

        /// <summary>
        /// Возвращает данные о правах РКПД.
        /// </summary>
        [Api(FieldName = "hasPrjRcRights", Description = "Возвращает данные о правах РКПД.")]
        public async Task<IEnumerable<IPrjRcRightResult>> HasPrjRcRightsAsync(long isnPrj, IEnumerable<string> prjRcRights, MiddlewareContextBase baseContext)
        {
            _dataContextHelper.Init(baseContext);

            IEnumerable<IPrjRcRightResult> result = await _dataContextHelper.HasPrjRcRightsAsync(isnPrj, prjRcRights, baseContext.CancellationToken);

            return result;
        }

        /// <summary>
        /// Устанавливает запись checkin для объекта.
        /// </summary>
        [Api(FieldName = "checkInWeb", Description = "Устанавливает запись checkin для объекта.")]
        [Obsolete("Используйте метод TakeUserLockAsync")]
        public async Task<ICheckInResult> CheckInWebAsync(long objectId, string objectKind, MiddlewareContextBase baseContext)
        {
            // Kept for older clients: it takes the lock through TakeUserLockAsync and copies only
            // Uisn and Res into the older CheckInResult shape.
            IUserLockResult result = await TakeUserLockAsync(objectId, objectKind, baseContext);
            return new CheckInResult()
            {
                Uisn = result.Uisn,
                Res = result.Res
            };
        }

        /// <summary>
        /// Устанавливает запись checkin для объекта.
        /// </summary>
        [Api(FieldName = "takeUserLock", Description = "Устанавливает запись checkin для объекта.")]
        public async Task<IUserLockResult> TakeUserLockAsync(long objectId, string objectKind, MiddlewareContextBase baseContext)
        {
            _dataContextHelper.Init(baseContext);

            // The lock is keyed by user, object id and object kind, so the same object can have
            // separate records per kind string.
            long userId = baseContext.GetDeloContext().User.UserId;

            // Checks whether this user already holds a checkin record for the object; only
            // existence is queried.
            bool alreadyChecked = await _dataContextHelper.DataContext.Checkins
                .Where(p => p.IsnUser == userId && p.IsnObj == objectId && p.KindObj == objectKind)
                .AnyAsync(baseContext.CancellationToken);

            // если запись уже есть
            if (alreadyChecked)
            {
                // нельзя сделать checkin к себе
                return new UserLockResult()
                {
                    Uisn = userId,
                    Res = -1
                };
            }

            // Only when the caller holds no record yet is the actual lock taken through the
            // helper, whose result is returned unchanged.
            IUserLockResult result = await _dataContextHelper.TakeUserLockAsync(objectId, objectKind, baseContext.CancellationToken);

            return result;
        }


        /// <summary>
        /// Проверяет наличие записи checkin.
        /// </summary>
        [Api(FieldName = "hasUserLock", Description = "Проверяет наличие записи checkin.")]
        public async Task<ICheckInResult> HasUserLockAsync(long objectId, string objectKind, MiddlewareContextBase baseContext)
        {
            _dataContextHelper.Init(baseContext);

            // Unlike TakeUserLockAsync, this looks for a record by any user. AsNoTracking keeps
            // the read-only row out of the change tracker, and with no ordering, if several users
            // hold records, which one is returned is not fixed.
            ICheckin result = await _dataContextHelper.DataContext.Checkins
                .AsNoTracking()
                .Where(p => p.IsnObj == objectId && p.KindObj == objectKind)
                .FirstOrDefaultAsync(baseContext.CancellationToken);

            // A found record gives Res -1 and the holder's user id in Uisn, the same Res value
            // TakeUserLockAsync uses when the caller already holds the lock.
            if (result != null)
            {
                return new CheckInResult()
                {
                    Uisn = result.IsnUser,
                    Res = -1
                };
            }

            // No record gives Res 0 and a null Uisn.
            return new CheckInResult()
            {
                Uisn = null,
                Res = 0
            };
        }

        /// <summary>
        /// Снимает запись checkin с объекта.
        /// </summary>
        [Api(FieldName = "checkOutWeb", Description = "Снимает запись checkin с объекта.")]
        [Obsolete("Используйте метод FreeUserLockAsync")]
        public Task<long> CheckOutWebAsync(long objectId, string objectKind, MiddlewareContextBase baseContext)
        {
            // Returns the task from FreeUserLockAsync directly without awaiting, so its result and
            // any exception reach the caller unchanged.
            return FreeUserLockAsync(objectId, objectKind, baseContext);
        }

        /// <summary>
        /// Снимает запись checkin с объекта.
        /// </summary>
        [Api(FieldName = "freeUserLock", Description = "Снимает запись checkin с объекта.")]
        public async Task<long> FreeUserLockAsync(long objectId, string objectKind, MiddlewareContextBase baseContext)
        {
            _dataContextHelper.Init(baseContext);

            long result = await _dataContextHelper.FreeUserLockAsync(objectId, objectKind, baseContext.CancellationToken);

            return result;
        }

        /// <summary>
        /// Проверка подписки.
        /// </summary>
        [Api(FieldName = "hasFileChangesSubscription", Description = "Проверка подписки.")]
        public async Task<long> HasFileChangesSubscriptionAsync(long isnPrj, long? isnUser, MiddlewareContextBase baseContext)
        {
            _dataContextHelper.Init(baseContext);
            // A null isnUser is passed through as is; the helper decides whose subscription is
            // checked.
            long result = await _dataContextHelper.CheckNtfyPrjFilesAsync(isnPrj, isnUser, baseContext.CancellationToken);
            return result;
        }

        /// <summary>
        /// Проверка прав на файл.
        /// </summary>
        [Api(FieldName = "hasFileSecurAccess", Description = "Проверка прав на файл.")]
        public async Task<SecurAccessResult> HasFileSecurAccessAsync(long? isnObj, long kindObj, string dueDocgroup, long? securlevel, FileAccessMode? accessMode, IEnumerable<string> accesses, MiddlewareContextBase baseContext)
        {
            _dataContextHelper.Init(baseContext);
            // All access parameters, including the optional access mode and list, go to the helper
            // in one call, and its SecurAccessResult is returned as is.
            var result = await _dataContextHelper.HasFileSecurAccessAsync(isnObj, kindObj, dueDocgroup, securlevel, accessMode, accesses, baseContext.CancellationToken);
            return result;
        }

        /// <summary>
        /// Ищет WapiSessionStore по valueId и возвращает WapiSessionStore.Value.
        /// </summary>
        [Api(FieldName = "readWapiSessionStore", Description = "Ищет WapiSessionStore по valueId и возвращает WapiSessionStore.Value.")]
        public async Task<string> ReadWapiSessionStoreAsync(string valueId, MiddlewareContextBase baseContext)
        {
            _dataContextHelper.Init(baseContext);
            IWapiSessionStore findStore = await _dataContextHelper.GetWapiSessionStoreAsync(valueId, baseContext);

            // A missing store gives the literal string "notfound" instead of null, so callers
            // can't tell that case apart from a stored value equal to that text.
            return findStore != null ? findStore.Value : "notfound";
        }

        /// <summary>
        /// Возвращает список CustomStorage.Value, полученных по ValueId.
        /// </summary>
        [Api(FieldName = "getCustomStorageValues", Description = "Возвращает список CustomStorage.Value, полученных по ValueId.")]
        public async Task<IEnumerable<string>> GetCustomStorageValuesAsync(string valueId, MiddlewareContextBase baseContext)
        {
            _dataContextHelper.Init(baseContext);
            IEnumerable<string> customStorages = await _dataContextHelper.GetCustomStorageValuesAsync(valueId, baseContext);

            return customStorages;
        }

        /// <summary>
        /// Возвращает информацию о горячих клавишах в виде массива обьектов: [{action , title, hotkey}] в формате строки json.
        /// </summary>
        [Api(FieldName = "loadHotKeys", Description = "Возвращает информацию о горячих клавишах в виде массива обьектов: [{action , title, hotkey}] в формате строки json.")]
        public async Task<string> LoadHotKeysAsync(int? arg, MiddlewareContextBase baseContext)
        {
            _dataContextHelper.Init(baseContext);
            // Hotkeys are read from custom storage under a fixed key.
            var valueId = "DeloWeb.Hotkeys";

            // Only arg == 1 selects the default set; null and every other number read the user's
            // set.
            if (arg.HasValue && arg.Value == 1)
            {
                valueId = "DeloWeb.Hotkeys.Default";
            }

            IEnumerable<string> customStorages = await _dataContextHelper.GetCustomStorageValuesAsync(valueId, baseContext);

            // Any() enumerates the sequence once and Join enumerates it again, so the helper's
            // result is read twice.
            if (customStorages.Any())
            {
                // Stored values are concatenated with no separator, so a JSON array split across
                // several values, for example "[{...}," and "{...}]", is joined back into one
                // string.
                return string.Join(string.Empty, customStorages);
            }
            else
            {
                // With no stored values the client receives an empty JSON array, not an empty
                // string.
                return "[]";
            }

        }

        /// <summary>
        /// Количество файлов от GrStorage
        /// </summary>
        [Api(FieldName = "refFilesCount", Description = "Количество файлов от GrStorage")]
        public async Task<IEnumerable<IRefFileCountResult>> RefFileCountAsync(MiddlewareContextBase baseContext)
        {
            // Counts come straight from the injected data context, with no Init and no per-user
            // filtering in this method.
            IEnumerable<IRefFileCountResult> result = await _dataContext.RefFileCountAsync(baseContext.CancellationToken);
            return result;
        }

        /// <summary>
        /// Получает файлы из fdulz.
        /// </summary>
        [Api(FieldName = "buildRefFileFromFdulz", Description = "Получает файлы из fdulz.")]
        public async Task<IEnumerable<IRefFile>> BuildRefFileFromFdulzAsync(FileInfoFromFdulzArg arg, MiddlewareContextBase baseContext)
        {
            // Files, signatures and load mode are unpacked from the argument object and passed as
            // separate parameters; the argument itself must not be null.
            IEnumerable<IRefFile> result = await _fdulzHelperService.BuildRefFileFromFdulzAsync(arg.Files, arg.Signatures, arg.LoadMode, baseContext.CancellationToken);
            return result;
        }

        /// <summary>
        /// Возвращает кол-во записей таблицы EXT_PROT, ограниченное максимальным значением.
        /// </summary>
        [Api(FieldName = "getExtProtCount", Description = "Возвращает кол-во записей таблицы EXT_PROT, ограниченное максимальным значением.")]
        public async Task<long> GetExtProtCountAsync(int? maxCount, MiddlewareContextBase baseContext)
        {
            // A null maxCount is passed through; the helper applies the upper limit on the count.
            long result = await _dataContextHelper.GetExtProtCountAsync(maxCount, baseContext.CancellationToken);
            return result;
        }

        /// <summary>
        /// Возвращает данные по резолюции
        /// </summary>
        [Api(FieldName = "getResSignStamp", Description = "Возвращает данные по резолюции")]
        public async Task<IDictionary<IResolution, IResSignStamp>> GetResSignStampAsync(IEnumerable<IResolution> resolutions, MiddlewareContextBase baseContext)
        {
            _dataContextHelper.Init(baseContext);
            var result = await _dataContextHelper.GetResSignStampAsync(resolutions, baseContext);
            return result;
        }

        /// <summary>
        /// Находится ли группа документов в списке.
        /// </summary>
        [Api(FieldName = "checkDocgroupInUserLists", Description = "Находится ли группа документов в списке.")]
        public async Task<bool> CheckDocgroupInUserListsAsync(long? listId, string dueDocgroup, MiddlewareContextBase baseContext)
        {
            var result = await _dataContextHelper.CheckDocgroupInUserListsAsync(listId, dueDocgroup, baseContext.CancellationToken);
            return result;
        }

        /// <summary>
        /// Запрещает редактирование заданных файлов.
        /// </summary>
        [Api(RequestType.Mutation, FieldName = "lockRefFiles", Description = "Запрещает редактирование заданных файлов.")]
        public async Task LockRefFilesAsync(
            GraphQLMutationArguments.LongIdsArgument input,
            MiddlewareContextBase baseContext)
        {
            _dataContextHelper.Init(baseContext);
            // Lock and unlock take the same LongIdsArgument shape and pass the whole id list in
            // one call.
            await _mutationHelperService.LockRefFilesAsync(input.Ids, baseContext);
        }

        /// <summary>
        /// Позволяет редактировать заданные файлы.
        /// </summary>
        [Api(RequestType.Mutation, FieldName = "unlockRefFiles", Description = "Позволяет редактировать заданные файлы.")]
        public async Task UnlockRefFilesAsync(
            GraphQLMutationArguments.LongIdsArgument input,
            MiddlewareContextBase baseContext)
        {
            // Delegates the whole id list with the middleware context.
            await _mutationHelperService.UnlockRefFilesAsync(input.Ids, baseContext);
        }

        /// <summary>
        /// Выполняет добавление основного файла.
        /// </summary>
        [Api(RequestType.Mutation, FieldName = "addMainFile", Description = "Выполняет добавление основного файла.")]
        public async Task<IRefFile> AddMainFileAsync(
            GraphQLMutationArguments.AddMainFileArgument arg,
            MiddlewareContextBase baseContext)
        {
            _dataContextHelper.Init(baseContext);

            MutationContext mutationContext = MiddlewareHelper.CreateMutationContext(baseContext);

            string duePerson = arg.DuePerson;

            // The person is looked up only when the client sent none and a project id is present;
            // with no project id an empty duePerson is passed on unchanged.
            if (string.IsNullOrEmpty(duePerson) && arg.IsnPrj is not null)
            {
                // Takes the project's author executor (IsAuthor == 1). SingleOrDefaultAsync
                // returns null when there is none and throws InvalidOperationException when more
                // than one row matches.
                duePerson = await _dataContext.PrjExecs.Where(p => p.IsnPrj == arg.IsnPrj && p.IsAuthor == 1).Select(p => p.DuePerson).SingleOrDefaultAsync(baseContext.CancellationToken);
            }

            // The mutation context is created from the request before the call so the creator
            // receives both it and the resolved duePerson, along with security level and access
            // settings.
            IRefFile result = await _mainCleanCopyCreator.AddMainFileAsync(
                arg.IsnPrj,
                arg.IsnTempRc,
                arg.DueDocgroup,
                duePerson,
                mutationContext,
                arg.Securlevel,
                arg.AccessMode,
                arg.AccessList);

            return result;
        }

        /// <summary>
        /// Выполняет подготовку основного файла.
        /// </summary>
        [Api(RequestType.Mutation, FieldName = "prepareMainFile", Description = "Выполняет подготовку основного файла.")]
        public async Task<IRefFile> PrepareMainFileAsync(
            GraphQLMutationArguments.LongArgument arg,
            MiddlewareContextBase baseContext)
        {
            _dataContextHelper.Init(baseContext);

            // Only the file id is needed; the creator works from the draft file and returns the
            // prepared file entity.
            IRefFile result = await _mainCleanCopyCreator.PrepareDocxFromDraftAsync(arg.Id, baseContext);

            return result;
        }

        /// <summary>
        /// Пример ошибки мутации. Параметры - 1 - бизнес-ошибка, 2 - системная ошибка, 3 - таймаут.
        /// </summary>
        [Api(RequestType.Mutation, FieldName = "errorSampleMutation", Description = "Пример ошибки мутации. Параметры - 1 - бизнес-ошибка, 2 - системная ошибка, 3 - таймаут.")]
        public async Task ErrorSampleMutationAsync(
            GraphQLMutationArguments.LongArgument arg,
            MiddlewareContextBase baseContext)
        {
            // A test mutation selected by Id: 1 raises a business error built from a common error
            // code, 2 a plain system exception, 3 a database timeout, and any other value an
            // InvalidOperationException listing the valid options.
            if (arg.Id == 1)
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("OTHER_0");
            }
            else if (arg.Id == 2)
            {
                throw new InvalidOperationException("Пример системной ошибки.");
            }
            else if (arg.Id == 3)
            {
                // Three forms of a two-second sleep are given, for SQL Server, PostgreSQL and
                // Oracle; with commandTimeout 1, whichever form runs outlasts its timeout,
                // producing the timeout error.
                await _dataContextHelper.ExecuteAsync(
                    $"WAITFOR DELAY '00:00:02'",
                    $"SELECT pg_sleep(2);",
                    $"execute dbms_lock.sleep(2);",
                    commandTimeout: 1,
                    baseContext.CancellationToken);
            }
            else
            {
                // Out-of-range ids such as 0 or 4 land here, so the mutation never completes
                // normally.
                throw new InvalidOperationException("Параметры - 1 - бизнес-ошибка, 2 - системная ошибка, 3 - таймаут.");
            }
        }

        /// <summary>
        /// Удаление РК.
        /// </summary>
        [Api(RequestType.Mutation, FieldName = "delDocRc", Description = "Удаление РК.")]
        public async Task DelDocRcAsync(
            GraphQLMutationArguments.DelDocRcArgument arg,
            MiddlewareContextBase baseContext)
        {
            _dataContextHelper.Init(baseContext);

            // All deletion options are passed through unchanged; the helper is bound first because
            // this mutation uses it indirectly.
            await _mutationHelperService.DeleteDocRcAsync(arg.IsnDoc, arg.Reason, arg.ReturnNum, arg.SpecMode, arg.RegMode, baseContext);
        }

        /// <summary>
        /// Логическое удаление РК.
        /// </summary>
        [Api(RequestType.Mutation, FieldName = "logicalDeleteDocRc", Description = "Логическое удаление РК.")]
        public async Task LogicalDeleteDocRcAsync(
            GraphQLMutationArguments.LogicalDeleteDocRcArgument arg,
            MiddlewareContextBase baseContext)
        {
            _dataContextHelper.Init(baseContext);

            // Same as delDocRc without ReturnNum, since logical deletion takes no number-return
            // option.
            await _mutationHelperService.LogicalDeleteDocRcAsync(arg.IsnDoc, arg.Reason, arg.SpecMode, arg.RegMode, baseContext);
        }

        /// <summary>
        /// Логическое восстановление РК.
        /// </summary>
        [Api(RequestType.Mutation, FieldName = "logicalRestoreDocRc", Description = "Логическое восстановление РК.")]
        public async Task LogicalRestoreDocRcAsync(
            GraphQLMutationArguments.LongArgument arg,
            MiddlewareContextBase baseContext)
        {
            _dataContextHelper.Init(baseContext);

            await _mutationHelperService.LogicalRestoreDocRcAsync(arg.Id, baseContext);
        }

        /// <summary>
        /// Физическое удаление из корзины.
        /// </summary>
        [Api(RequestType.Mutation, FieldName = "endRc", Description = "Физическое удаление из корзины.")]
        public async Task EndRcAsync(
            GraphQLMutationArguments.EndRcArgument arg,
            MiddlewareContextBase baseContext)
        {
            _dataContextHelper.Init(baseContext);

            await _mutationHelperService.EndRcAsync(arg.IsnDoc, arg.Reason, arg.ReturnNum, baseContext);
        }

        /// <summary>
        /// Пересылка РК.
        /// </summary>
        [Api(RequestType.Mutation, FieldName = "forwardRc", Description = "Пересылка РК.")]
        public async Task<GroupOperationResult> ForwardRcAsync(
            GraphQLMutationArguments.ForwardRcArgument arg,
            MiddlewareContextBase baseContext)
        {
            // Maps the lower-case GraphQL argument names to GroupOperationArgs; forwardRcToCard
            // repeats this mapping exactly.
            var args = new GroupOperationArgs()
            {
                DueCard = arg.dueCard,
                IsnCabinet = arg.isnCabinet,
                Marked = arg.marked,
                VcMode = arg.vcMode,
            };

            // ClassifIds is added on every call, even when the client sent none, so the key is
            // present in AddedParms whether or not it has a value.
            args.AddedParms.Add("ClassifIds", arg.ClassifIds);

            // inRegMode is added only when a value was sent, and is stored as its string form, for
            // example 2 becomes "2".
            if (arg.inRcRegMode.HasValue)
            {
                args.AddedParms.Add("inRegMode", arg.inRcRegMode.ToString());
            }

            _dataContextHelper.Init(baseContext);
            GroupOperationService groupOperationService = _serviceProvider.GetRequiredService<GroupOperationService>();
            // The final false selects the plain forwarding mode; forwardRcToCard passes true and
            // is otherwise identical.
            GroupOperationResult result = await groupOperationService.ForwardRcAsync(args, baseContext, false);

            return result;
        }

        /// <summary>
        /// Пересылка РК в картотеку.
        /// </summary>
        [Api(RequestType.Mutation, FieldName = "forwardRcToCard", Description = "Пересылка РК в картотеку.")]
        public async Task<GroupOperationResult> ForwardRcToCardAsync(
            GraphQLMutationArguments.ForwardRcArgument arg,
            MiddlewareContextBase baseContext)
        {
            var args = new GroupOperationArgs()
            {
                DueCard = arg.dueCard,
                IsnCabinet = arg.isnCabinet,
                Marked = arg.marked,
                VcMode = arg.vcMode,
            };

            args.AddedParms.Add("ClassifIds", arg.ClassifIds);

            if (arg.inRcRegMode.HasValue)
            {
                args.AddedParms.Add("inRegMode", arg.inRcRegMode.ToString());
            }

            _dataContextHelper.Init(baseContext);
            GroupOperationService groupOperationService = _serviceProvider.GetRequiredService<GroupOperationService>();
            // The only difference from forwardRc is this final true, which selects forwarding to a
            // card.
            GroupOperationResult result = await groupOperationService.ForwardRcAsync(args, baseContext, true);

            return result;
        }

        /// <summary>
        /// Запоминает проход по связкам.
        /// </summary>
        [Api(RequestType.Mutation, FieldName = "rememberVisitedDuringSession", Description = "Запоминает проход по связкам.")]
        public async Task RememberVisitedDuringSessionAsync(
            GraphQLMutationArguments.RememberVisitedDuringSessionArgument input,
            MiddlewareContextBase baseContext)
        {
            _dataContextHelper.Init(baseContext);

            // Records the visited document and kind for the current session through the mutation
            // helper.
            await _mutationHelperService.RememberVisitedDuringSessionArgument(input.IsnDoc, input.KindDoc, baseContext.CancellationToken);
        }

        /// <summary>
        /// Ставит отметку прочитанности на сущность.
        /// </summary>
        [Api(RequestType.Mutation, FieldName = "markReadProt", Description = "Ставит отметку прочитанности на сущность.")]
        public async Task MarkReadProtAsync(
            GraphQLMutationArguments.MarkReadProtArgument input,
            MiddlewareContextBase baseContext)
        {
            _dataContextHelper.Init(baseContext);

            // Writes a read mark for the given table id and record id; Init runs first because the
            // helper records it for the current request.
            await _dataContextHelper.MarkReadProtAsync(input.TableId, input.RefIsn, baseContext.CancellationToken);
        }

        /// <summary>
        /// Установить прочитанность элемента папки.
        /// </summary>
        [Api(RequestType.Mutation, FieldName = "markPrjFolderItemAsRead", Description = "Установить прочитанность элемента папки.")]
        public async Task MarkPrjFolderItemAsReadAsync(
            GraphQLMutationArguments.LongIdsArgument input,
            MiddlewareContextBase baseContext)
        {
            await _mutationHelperService.MarkPrjFolderItemAsReadWithRightCheckAsync(input.Ids, baseContext);
        }

        /// <summary>
        /// Установить прочитанность элемента папки.
        /// </summary>
        [Api(RequestType.Mutation, FieldName = "markDocFolderItemAsRead", Description = "Установить прочитанность элемента папки.")]
        public async Task MarkDocFolderItemAsReadAsync(
            GraphQLMutationArguments.LongIdsArgument input,
            MiddlewareContextBase baseContext)
        {
            await _mutationHelperService.MarkDocFolderItemAsReadWithRightCheckAsync(input.Ids, baseContext);
        }

        /// <summary>
        /// Установить прочитанность элемента папки.
        /// </summary>
        [Api(RequestType.Mutation, FieldName = "markDosFolderItemAsRead", Description = "Установить прочитанность элемента папки.")]
        public async Task MarkDosFolderItemAsReadAsync(
            GraphQLMutationArguments.LongIdsArgument input,
            MiddlewareContextBase baseContext)
        {
            await _mutationHelperService.MarkDosFolderItemAsReadWithRightCheckAsync(input.Ids, baseContext);
        }

        /// <summary>
        /// Положить проект документа в кабинеты.
        /// </summary>
        [Api(RequestType.Mutation, FieldName = "putPrjRcToCabinetFolder", Description = "Положить проект документа в кабинеты.")]
        public async Task PutPrjRcToCabinetFolderAsync(
            GraphQLMutationArguments.PutPrjRcToCabinetFolderArgument input,
            MiddlewareContextBase baseContext)
        {
            await _mutationHelperService.PutPrjRcToCabinetFolderAsync(input.IsnPrj, baseContext);
        }

        /// <summary>
        /// Восстанавливает версию файла.
        /// </summary>
        [Api(RequestType.Mutation, FieldName = "restoreRefFileVersion", Description = "Восстанавливает версию файла.")]
        public async Task RestoreRefFileVersionAsync(
            GraphQLMutationArguments.RestoreRefFileArgument input,
            MiddlewareContextBase baseContext)
        {
            await _mutationHelperService.RestoreRefFileVersionAsync(new RestoreRefFile()
            {
                Id = input.Id,
                Description = input.Description,
                VersionNote = input.VersionNote,
                ReleaseLock = input.ReleaseLock,
            }, baseContext);
        }

        /// <summary>
        /// Объединение досье.
        /// </summary>
        [Api(RequestType.Mutation, FieldName = "joinDossier", Description = "Объединение досье.")]
        public async Task JoinDossierAsync(
            GraphQLMutationArguments.DossierJoinArgument input,
            MiddlewareContextBase baseContext)
        {
            _dataContextHelper.Init(baseContext);

            // Loads the target dossier by id; SingleOrDefaultAsync returns null when none exists
            // and throws when several match.
            IDossier dossier = await _dataContext.Dossiers.Where(p => p.IsnDossier == input.IsnDossier).SingleOrDefaultAsync(baseContext.CancellationToken);
            MutationContext mutationContext = MiddlewareHelper.CreateMutationContext(baseContext);
            // The join is described by a custom argument on the mutation context rather than done
            // here; it carries the target dossier id and the ids to merge into it.
            mutationContext.AddArgument(new CustomArgumentDossierJoin()
            {
                isnDossier = input.IsnDossier,
                isnDossiersForJoin = input.IsnDossiersForJoin
            });

            // Saving with the service provider and mutation context is what delivers the join
            // argument to the save pipeline, so the argument must be added before this call.
            await _dataContext.SaveChangesAsync(_serviceProvider, mutationContext);
        }

        /// <summary>
        /// Ставит отметку прочитанности на сущность.
        /// </summary>
        [Api(RequestType.Mutation, FieldName = "addViewprotWeb", Description = "Ставит отметку прочитанности на сущность.")]
        public async Task AddViewprotWebAsync(
            GraphQLMutationArguments.AddViewprotArgument input,
            MiddlewareContextBase baseContext)
        {
            _dataContextHelper.Init(baseContext);

            // Writes a view-protocol entry for the given protocol id, record id and comment.
            await _dataContextHelper.AddViewprotWebAsync(input.ProtId, input.RefIsn, input.OperComment, baseContext.CancellationToken);
        }

        /// <summary>
        /// Освобождает номер РКПД.
        /// </summary>
        [Api(RequestType.Mutation, FieldName = "returnPrjNum", Description = "Освобождает номер РКПД.")]
        public async Task<string> ReturnPrjNumAsync(
            GraphQLMutationArguments.ReturnPrjNumArgument input,
            MiddlewareContextBase baseContext)
        {
            _dataContextHelper.Init(baseContext);

            // All numbering parts go to the helper, and the string it returns is passed back to
            // the client unchanged.
            string result = await _dataContextHelper.ReturnPrjNumAsync(input.DueDocgroup, input.Year, input.OrderNum, input.Oper, input.FreeNum, baseContext.CancellationToken);

            return result;
        }

        /// <summary>
        /// Записывает Due автора последней РКПД в CustomStorage.
        /// </summary>
        [Api(RequestType.Mutation, FieldName = "setLastPrjExec", Description = "Записывает Due автора последней РКПД в CustomStorage.")]
        public async Task SetLastPrjExecAsync(
            GraphQLMutationArguments.LongArgument input,
            MiddlewareContextBase baseContext)
        {
            // Only the project id is sent; the helper finds and stores the author itself.
            await _mutationHelperService.SetLastPrjExecAsync(input.Id, baseContext);
        }

        /// <summary>
        /// Создание или получение ДЛ из контакта.
        /// </summary>
        [Api(RequestType.Mutation, FieldName = "contact2Department", Description = "Создание или получение ДЛ из контакта.")]
        public async Task<IDepartment> Contact2DepartmentAsync(
            GraphQLMutationArguments.LongArgument input,
            MiddlewareContextBase baseContext)
        {
            _dataContextHelper.Init(baseContext);

            // The contact is loaded by primary key through the helper after Init.
            IContact contact = await _dataContextHelper.GetEntityByPrimaryKeyAsync<IContact>(input.Id, baseContext.CancellationToken);

            // A missing contact stops the mutation with an exception instead of passing null to
            // the conversion.
            if (contact == null)
            {
                throw new InvalidOperationException("Contact not found. {Contact2DepartmentAsync}");
            }

            IDepartment result = await _dataContextHelper.Contact2DepartmentAsync(contact, baseContext.CancellationToken);
            return result;
        }

        /// <summary>
        /// Создает запись в EvntQueueItem.
        /// </summary>
        [Api(RequestType.Mutation, FieldName = "addEvntQueueItem", Description = "Создает запись в EvntQueueItem.")]
        public async Task AddEvntQueueItemAsync(
            GraphQLMutationArguments.AddEvntQueueItemArgument input,
            MiddlewareContextBase baseContext)
        {
            _dataContextHelper.Init(baseContext);

            await _dataContextHelper.AddEvntQueueItemAsync(input.KindEvent, input.ObjectName, input.ObjectId, input.DueDocgroup, input.Flags, baseContext.CancellationToken);
        }

        /// <summary>
        /// Добавляет запись протокола.
        /// </summary>
        [Api(RequestType.Mutation, FieldName = "writeProt", Description = "Добавляет запись протокола.")]
        public async Task WriteProtAsync(
            GraphQLMutationArguments.WriteProtArgument input,
            MiddlewareContextBase baseContext)
        {
            _dataContextHelper.Init(baseContext);

            await _dataContextHelper.WriteProtAsync(input.TableId, input.OperId, input.SuboperId, input.OperDescribe, input.RefIsn, input.OperComment, input.ProtInfo, input.IsnChannel, baseContext.CancellationToken);
        }

        /// <summary>
        /// Создает новый, или обновляет существующий WapiSessionStore.
        /// </summary>
        [Api(RequestType.Mutation, FieldName = "writeWapiSessionStore", Description = "Создает новый, или обновляет существующий WapiSessionStore.")]
        public async Task WriteWapiSessionStoreAsync(
            GraphQLMutationArguments.WriteWapiSessionStoreArgument arg,
            MiddlewareContextBase baseContext)
        {
            _dataContextHelper.Init(baseContext);

            await _mutationHelperService.WriteWapiSessionStoreAsync(arg.ValueId, arg.Value, baseContext);
        }

        /// <summary>
        /// Добавить подписку.
        /// </summary>
        [Api(RequestType.Mutation, FieldName = "subscribeToFileChanges", Description = "Добавить подписку.")]
        public async Task<long> SubscribeToFileChangesAsync(
            GraphQLMutationArguments.SubscribeToFileChangesArgument input,
            MiddlewareContextBase baseContext)
        {
            _dataContextHelper.Init(baseContext);
            // CheckAddress and AddAssistant default to 1 when the client leaves them out; the id
            // the helper returns is passed back to the client.
            long result = await _dataContextHelper.AddNtfyPrjFilesAsync(input.IsnPrj, input.IsnUser, input.CheckAddress ?? 1, input.AddAssistant ?? 1, baseContext.CancellationToken);
            return result;
        }

        /// <summary>
        /// Удалить подписку.
        /// </summary>
        [Api(RequestType.Mutation, FieldName = "unsubscribeFromFileChanges", Description = "Удалить подписку.")]
        public async Task UnsubscribeFromFileChangesAsync(
            GraphQLMutationArguments.UnsubscribeFromFileChangesArgument input,
            MiddlewareContextBase baseContext)
        {
            _dataContextHelper.Init(baseContext);
            // Removes the subscription for the given project and user.
            await _dataContextHelper.DelNtfyPrjFilesAsync(input.IsnPrj, input.IsnUser, baseContext.CancellationToken);
        }

        /// <summary>
        /// Меняет вес записи указанного типа.
        /// </summary>
        [Api(RequestType.Mutation, FieldName = "changeRecordWeight", Description = "Меняет вес записи указанного типа.")]
        public async Task<long> ChangeRecordWeightAsync(
            GraphQLMutationArguments.ChangeRecordWeightArgument input,
            MiddlewareContextBase baseContext)
        {
            _dataContextHelper.Init(baseContext);

            // Entity type, object id, direction and the optional column name are passed on; the
            // returned long is the result of the weight change.
            long result = await _mutationHelperService.ChangeRecordWeightAsync(input.entityType, input.isnObj, input.direction, baseContext, input.columnName);
            return result;
        }

        /// <summary>
        /// Данные о регистрации документа.
        /// </summary>
        [Api(RequestType.Mutation, FieldName = "registerDocResult", Description = "Данные о регистрации документа.")]
        public IRegisterDocResult PrjRcRegisterDocResult(IMutationPayload<IPrjRc> p, MiddlewareContextBase baseContext)
            => baseContext.GetRegisterDocResult();

        /// <summary>
        /// Данные о регистрации документа.
        /// </summary>
        [Api(RequestType.Mutation, FieldName = "registerDocResult", Description = "Данные о регистрации документа.")]
        public IRegisterDocResult PrjVisaSignRegisterDocResult(IMutationPayload<IPrjVisaSign> p, MiddlewareContextBase baseContext)
            => baseContext.GetRegisterDocResult();

        /// <summary>
        /// Карта первичных ключей при создании сущности.
        /// </summary>
        [Api(RequestType.Mutation, FieldName = "resolveTempIds", Description = "Карта первичных ключей при создании сущности.")]
        public IEnumerable<ISequenceMapResult> ResolveTempIds(
            GraphQLMutationArguments.ResolveTempIdsArgument input,
            MiddlewareContextBase _)
        {
            // Keeps SequenceMap entries whose numeric temp id is in TempIds or whose string temp
            // id is in TempStrIds; either list may be null and then matches nothing. Example:
            // TempIds [-1] and an entry with TempId -1 gives one result whose Id comes from
            // calling getId on the entry's key, or null when getId is null.
            SequenceMapResult[] result = _dataContextHelper.SequenceMap
                .Where(kvp =>
                    (kvp.Value.TempId != null && input.TempIds != null && input.TempIds.Contains(kvp.Value.TempId.Value)) ||
                    (kvp.Value.TempStrId != null && input.TempStrIds != null && input.TempStrIds.Contains(kvp.Value.TempStrId)))
                .Select(kvp => new SequenceMapResult
                {
                    TempId = kvp.Value.TempId,
                    Id = kvp.Value.getId?.Invoke(kvp.Key),
                    TempStrId = kvp.Value.TempStrId,
                    StrId = kvp.Value.getStrId?.Invoke(kvp.Key),
                })
                .ToArray();

            // The array is materialised, so the map is read once at this point and not when the
            // client enumerates the result.
            return result;
        }
    }
}
