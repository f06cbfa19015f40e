// Stand-in for the document store's data helper: the request's user, raw SQL, keys, temp ids, dossiers, registration.
using System.Linq.Expressions;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Middlewares;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Middleware;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Helpers
{
    public partial class DataContextHelperService
    {
        private readonly DataContext _dataContext;
        private readonly UserCachingService _userCachingService;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private IMiddlewareContext _context;

        public DataContextHelperService(DataContext dataContext, UserCachingService userCachingService, IHttpContextAccessor httpContextAccessor)
        {
            _dataContext = dataContext;
            _userCachingService = userCachingService;
            _httpContextAccessor = httpContextAccessor;
        }

        public IDataContext DataContext => _dataContext;

        /// <summary>The temp ids given at creation in this request, by the saved entity.</summary>
        public IDictionary<object, SequenceMapItem> SequenceMap { get; } = new Dictionary<object, SequenceMapItem>(ReferenceEqualityComparer.Instance);

        public void Init(IMiddlewareContext context) => _context = context;

        public DeloContext DeloContext => _context?.GetDeloContext();

        /// <summary>The user of the Delo context, else the signed-in user of the HTTP request.</summary>
        public async Task<User> CurrentUserAsync(CancellationToken cancellationToken)
            => DeloContext?.User ?? await _userCachingService.GetUserAsync(_httpContextAccessor.HttpContext?.User, cancellationToken);

        /// <summary>Runs the text meant for the database in use, with the command timeout when given.</summary>
        public async Task ExecuteAsync(FormattableString sqlServer, FormattableString postgreSql, FormattableString oracle, int? commandTimeout = null, CancellationToken cancellationToken = default)
        {
            var sql = _dataContext.Database.IsNpgsql() ? postgreSql : _dataContext.Database.IsSqlServer() ? sqlServer : oracle;
            var timeout = _dataContext.Database.GetCommandTimeout();
            _dataContext.Database.SetCommandTimeout(commandTimeout ?? timeout);
            try
            {
                await _dataContext.Database.ExecuteSqlInterpolatedAsync(sql, cancellationToken);
            }
            finally
            {
                _dataContext.Database.SetCommandTimeout(timeout);
            }
        }

        public async Task<T> GetEntityByPrimaryKeyAsync<T>(object key, CancellationToken cancellationToken) where T : class
        {
            var entityType = _dataContext.Model.GetEntityTypes().First(e => typeof(T).IsAssignableFrom(e.ClrType));
            return (T)await _dataContext.FindAsync(entityType.ClrType, new[] { key }, cancellationToken);
        }

        /// <summary>The entity a navigation of the source points at, loaded when it is not yet.</summary>
        public async Task<TR> GetEntityFromReferenceAsync<TS, TR>(TS source, Expression<Func<TS, TR>> reference, CancellationToken cancellationToken) where TR : class
        {
            var value = reference.Compile()(source);
            if (value != null)
            {
                return value;
            }

            var entry = _dataContext.Entry((object)source);
            var navigation = entry.Navigation(((MemberExpression)reference.Body).Member.Name);
            await navigation.LoadAsync(cancellationToken);
            return (TR)navigation.CurrentValue;
        }

        /// <summary>The number of EXT_PROT rows, at most maxCount when given.</summary>
        public async Task<long> GetExtProtCountAsync(int? maxCount, CancellationToken cancellationToken)
        {
            IQueryable<ExtProt> rows = _dataContext.Set<ExtProt>();
            if (maxCount != null)
            {
                rows = rows.Take(maxCount.Value);
            }

            return await rows.LongCountAsync(cancellationToken);
        }

        /// <summary>Moves what the dossiers to join hold to the target dossier and deletes them.</summary>
        public async Task JoinDossiersAsync(long isnDossier, IEnumerable<long> isnDossiersForJoin, CancellationToken cancellationToken)
        {
            var joined = (isnDossiersForJoin ?? Array.Empty<long>()).Where(id => id != isnDossier).ToList();
            foreach (var item in await _dataContext.Set<DosDoc>().Where(d => joined.Contains(d.IsnDossier)).ToListAsync(cancellationToken))
            {
                item.IsnDossier = isnDossier;
            }

            _dataContext.RemoveRange(await _dataContext.Set<Dossier>().Where(d => joined.Contains(d.IsnDossier)).ToListAsync(cancellationToken));
        }

        /// <summary>Registers a card from the project: its docgroup and the fields the two share, linked both ways.</summary>
        public async Task<IRegisterDocResult> RegisterDocFromPrjAsync(PrjRc prjRc, CancellationToken cancellationToken)
        {
            var docRc = new DocRc
            {
                DueDocgroup = prjRc.DueDocgroup,
                DocDate = DateTime.UtcNow.Date,
                Annotat = prjRc.Annotat,
                Securlevel = prjRc.Securlevel,
                IsnLinkPrj = prjRc.IsnPrj
            };
            _dataContext.Add(docRc);
            await _dataContext.SaveChangesAsync(cancellationToken);
            prjRc.IsnLinkDoc = docRc.IsnDoc;
            await _dataContext.SaveChangesAsync(cancellationToken);
            return new RegisterDocResult { IsnDoc = docRc.IsnDoc, IsnPrj = prjRc.IsnPrj };
        }
    }
}
