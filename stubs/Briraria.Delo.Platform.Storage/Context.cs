// Stand-in for the document store's request context: the Delo context, the cached user and its extensions.
using System.Security.Claims;
using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.Middlewares;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Middleware;
using GraphQLParser.AST;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Constants
{
    /// <summary>How the request is written to the protocol.</summary>
    public enum ExtProtOperationType
    {
        NotRegistered,
        OpenProt,
        ViewProt,
        EditProt
    }
}

namespace Briraria.Delo.Platform.Storage.Middlewares
{
    /// <summary>Who runs the request, and how it is written to the protocol.</summary>
    public class DeloContext
    {
        public const string UserDataKey = "DELO_CONTEXT";

        public DeloContext(User user, string viewContext, OperationType? operationType, ExtProtOperationType extProtOperationType, bool isGraphQLRequest, IDictionary<string, object> userData)
        {
            User = user;
            ViewContext = viewContext;
            OperationType = operationType;
            ExtProtOperationType = extProtOperationType;
            IsGraphQLRequest = isGraphQLRequest;
            UserData = userData;
        }

        public User User { get; }

        public string ViewContext { get; }

        public OperationType? OperationType { get; }

        public ExtProtOperationType ExtProtOperationType { get; }

        public bool IsGraphQLRequest { get; }

        public bool VerifyRights => UserData.TryGetValue("Briraria.Platform:VERIFY_RIGHTS", out var value) && value is true;

        public IDictionary<string, object> UserData { get; }
    }
}

namespace Briraria.Delo.Platform.Storage.Services.Caching.Model
{
    /// <summary>The signed-in user: the USER_CL row and its parameters.</summary>
    public class User
    {
        public User(IUserCl userCl, UserParmsSet userParms)
        {
            UserCl = userCl;
            UserParms = userParms;
        }

        public long UserId => UserCl.IsnLclassif;

        public IUserCl UserCl { get; }

        public UserParmsSet UserParms { get; }

        /// <summary>Rule: an unrestricted user may act on any session, a restricted one on its own.</summary>
        public Task<IDictionary<IWapiSession, IWapiSessionAcl>> CanTechAsync(IEnumerable<IWapiSession> sources, MiddlewareContextBase context)
        {
            IDictionary<IWapiSession, IWapiSessionAcl> result = sources.ToDictionary(
                s => s,
                s => (IWapiSessionAcl)new TechAcl { CanDelete = UserCl.UnrestrictedAccess != 0 || s.IsnUser == UserId ? 1 : 0 });
            return Task.FromResult(result);
        }
    }

    /// <summary>A user's own parameters and the defaults.</summary>
    public class UserParmsSet
    {
        /// <summary>The defaults are the USER_PARMS rows of this user id.</summary>
        public const long DefaultsUserId = -99;

        private readonly IReadOnlyList<IUserParms> _own;
        private readonly IReadOnlyList<IUserParms> _defaults;

        public UserParmsSet(IReadOnlyList<IUserParms> own, IReadOnlyList<IUserParms> defaults)
        {
            _own = own;
            _defaults = defaults;
        }

        public IUserParms GetUserParm(string parmName)
            => _own.FirstOrDefault(p => p.ParmName == parmName) ?? _defaults.FirstOrDefault(p => p.ParmName == parmName);
    }
}

namespace Briraria.Delo.Platform.Storage.Services.Caching
{
    /// <summary>Finds users by their sign-in name or id, once a request.</summary>
    public class UserCachingService
    {
        private readonly DataContext _context;
        private readonly Dictionary<long, User> _cache = new();

        public UserCachingService(DataContext context)
        {
            _context = context;
        }

        /// <summary>The user whose login (OracleId) is the principal's name; null for an anonymous or unknown caller.</summary>
        public async Task<User> GetUserAsync(ClaimsPrincipal principal, CancellationToken cancellationToken)
        {
            var login = principal?.Identity?.IsAuthenticated == true ? principal.Identity.Name : null;
            if (login == null)
            {
                return null;
            }

            var id = await _context.Set<UserCl>().Where(u => u.OracleId == login).Select(u => (long?)u.IsnLclassif).FirstOrDefaultAsync(cancellationToken);
            return id == null ? null : await GetUserAsync(id.Value, cancellationToken);
        }

        public async Task<User> GetUserAsync(long userId, CancellationToken cancellationToken)
        {
            if (_cache.TryGetValue(userId, out var cached))
            {
                return cached;
            }

            var userCl = await _context.Set<UserCl>().FirstOrDefaultAsync(u => u.IsnLclassif == userId, cancellationToken);
            if (userCl == null)
            {
                return null;
            }

            var parms = await _context.Set<UserParms>().AsNoTracking()
                .Where(p => p.IsnUser == userId || p.IsnUser == UserParmsSet.DefaultsUserId)
                .ToListAsync(cancellationToken);
            var user = new User(userCl, new UserParmsSet(parms.Where(p => p.IsnUser == userId).ToList(), parms.Where(p => p.IsnUser == UserParmsSet.DefaultsUserId).ToList()));
            _cache[userId] = user;
            return user;
        }
    }
}

namespace Briraria.Delo.Platform.Storage.Extensions
{
    public static class MiddlewareContextExtensions
    {
        public static void SetDeloContext(this IMiddlewareContext context, User user, ExtProtOperationType extProtOperationType, bool verifyRights, string viewContext)
        {
            context.UserData["Briraria.Platform:VERIFY_RIGHTS"] = verifyRights;
            context.UserData[DeloContext.UserDataKey] = new DeloContext(user, viewContext, null, extProtOperationType, false, context.UserData);
        }

        public static DeloContext GetDeloContext(this IMiddlewareContext context)
            => context.UserData.TryGetValue(DeloContext.UserDataKey, out var value) ? (DeloContext)value : null;

        /// <summary>What registerDocFromPrj registered in this request, or null.</summary>
        public static IRegisterDocResult GetRegisterDocResult(this IMiddlewareContext context)
            => context.UserData.TryGetValue(RegisterDocResult.UserDataKey, out var value) ? (IRegisterDocResult)value : null;

        public static async Task<IEnumerable<IRefFileCountResult>> RefFileCountAsync(this IDataContext dataContext, CancellationToken cancellationToken)
            => await ((DataContext)dataContext).Set<RefFile>()
                .GroupBy(f => f.GrStorage)
                .Select(g => new RefFileCountResult { GrStorage = g.Key, Count = g.LongCount() })
                .ToListAsync(cancellationToken);
    }
}
