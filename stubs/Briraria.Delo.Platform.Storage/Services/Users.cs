// Stand-in for the document store's user services: rights, locks, subscriptions, stored values, protocols.
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Classes.Search;
using Briraria.Delo.Platform.Storage.Services.Security;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Model
{
    public class SecurAccessResult
    {
        public bool HasAccess { get; set; }
    }

    public interface IProtView
    {
        long IsnProt { get; }
        long? RefIsn { get; }
        string OperId { get; }
    }

    public class ProtView : IProtView
    {
        public long IsnProt { get; set; }
        public long? RefIsn { get; set; }
        public string OperId { get; set; }
    }

    public class ProtViewInput
    {
        public long IsnObj { get; set; }
        public long Kind { get; set; }
    }

    /// <summary>A user's subscription to changes of a project's files.</summary>
    [System.ComponentModel.DataAnnotations.Schema.Table("NTFY_PRJ_FILES")]
    public class NtfyPrjFiles
    {
        [System.ComponentModel.DataAnnotations.Key]
        public long IsnNtfyPrjFiles { get; set; }
        public long IsnPrj { get; set; }
        public long IsnUser { get; set; }
        public long CheckAddress { get; set; }
        public long AddAssistant { get; set; }
    }

    /// <summary>A security level (securlevel) the user is cleared for.</summary>
    [System.ComponentModel.DataAnnotations.Schema.Table("USERSECUR")]
    public class UserSecur
    {
        [System.ComponentModel.DataAnnotations.Key]
        public long IsnUserSecur { get; set; }
        public long IsnUser { get; set; }
        public long Securlevel { get; set; }
    }
}

namespace Briraria.Delo.Platform.Storage.Services.Security
{
    public class UserRightsHelperService
    {
        /// <summary>Rule: an unrestricted user may edit any user row, a restricted one its own.</summary>
        public Task<IDictionary<IUserCl, IUserClAcl>> CanTechAsync(IEnumerable<IUserCl> sources, MiddlewareContextBase context)
        {
            var user = context.GetDeloContext().User;
            IDictionary<IUserCl, IUserClAcl> result = sources.ToDictionary(
                s => s,
                s => (IUserClAcl)new TechAcl { CanEdit = user.UserCl.UnrestrictedAccess != 0 || s.IsnLclassif == user.UserId ? 1 : 0 });
            return Task.FromResult(result);
        }
    }
}

namespace Briraria.Delo.Platform.Storage.Helpers
{
    public partial class DataContextHelperService
    {
        /// <summary>Rule: an object of kind 1 is a card (DOC_RC), 2 a project (PRJ_RC), 3 a file (REF_FILE); its PROT rows have that TableId.</summary>
        private static readonly string[] ProtTables = { null, "DOC_RC", "PRJ_RC", "REF_FILE" };

        public UserRightsHelperService UserRightsHelper() => new();

        private async Task<long> UserIdAsync(long? isnUser, CancellationToken cancellationToken)
            => isnUser ?? (await CurrentUserAsync(cancellationToken)).UserId;

        /// <summary>Res 0: the lock is now the user's; -1: another user (Uisn) holds it and nothing is stored.</summary>
        public async Task<IUserLockResult> TakeUserLockAsync(long objectId, string objectKind, CancellationToken cancellationToken)
        {
            var userId = await UserIdAsync(null, cancellationToken);
            var holder = await _dataContext.Set<Checkin>()
                .Where(c => c.IsnObj == objectId && c.KindObj == objectKind)
                .Select(c => (long?)c.IsnUser)
                .FirstOrDefaultAsync(cancellationToken);
            if (holder != null)
            {
                return new UserLockResult { Uisn = holder, Res = -1 };
            }

            _dataContext.Add(new Checkin { IsnUser = userId, IsnObj = objectId, KindObj = objectKind });
            await _dataContext.SaveChangesAsync(cancellationToken);
            return new UserLockResult { Uisn = userId, Res = 0 };
        }

        public async Task<long> FreeUserLockAsync(long objectId, string objectKind, CancellationToken cancellationToken)
        {
            var userId = await UserIdAsync(null, cancellationToken);
            return await _dataContext.Set<Checkin>()
                .Where(c => c.IsnUser == userId && c.IsnObj == objectId && c.KindObj == objectKind)
                .ExecuteDeleteAsync(cancellationToken);
        }

        private async Task<IQueryable<NtfyPrjFiles>> NtfyPrjFilesAsync(long isnPrj, long? isnUser, CancellationToken cancellationToken)
        {
            var userId = await UserIdAsync(isnUser, cancellationToken);
            return _dataContext.Set<NtfyPrjFiles>().Where(n => n.IsnPrj == isnPrj && n.IsnUser == userId);
        }

        /// <summary>1 when the user (the signed-in one when null) is subscribed to the project's files, else 0.</summary>
        public async Task<long> CheckNtfyPrjFilesAsync(long isnPrj, long? isnUser, CancellationToken cancellationToken)
            => await (await NtfyPrjFilesAsync(isnPrj, isnUser, cancellationToken)).AnyAsync(cancellationToken) ? 1 : 0;

        /// <summary>Stores the subscription, or keeps the one there is, and returns its id.</summary>
        public async Task<long> AddNtfyPrjFilesAsync(long isnPrj, long? isnUser, long checkAddress, long addAssistant, CancellationToken cancellationToken)
        {
            var row = await (await NtfyPrjFilesAsync(isnPrj, isnUser, cancellationToken)).FirstOrDefaultAsync(cancellationToken);
            if (row == null)
            {
                row = new NtfyPrjFiles { IsnPrj = isnPrj, IsnUser = await UserIdAsync(isnUser, cancellationToken) };
                _dataContext.Add(row);
            }

            row.CheckAddress = checkAddress;
            row.AddAssistant = addAssistant;
            await _dataContext.SaveChangesAsync(cancellationToken);
            return row.IsnNtfyPrjFiles;
        }

        public async Task DelNtfyPrjFilesAsync(long isnPrj, long? isnUser, CancellationToken cancellationToken)
            => await (await NtfyPrjFilesAsync(isnPrj, isnUser, cancellationToken)).ExecuteDeleteAsync(cancellationToken);

        /// <summary>
        /// Rule: a securlevel other than null or 1 needs a USERSECUR row of the user; mode List needs the user's DueDep under a due
        /// of the list, Personal the user's DueDep in it; the list is accesses, else the REF_FILE_ACCESS dues of file isnObj.
        /// </summary>
        public async Task<SecurAccessResult> HasFileSecurAccessAsync(long? isnObj, long kindObj, string dueDocgroup, long? securlevel, FileAccessMode? accessMode, IEnumerable<string> accesses, CancellationToken cancellationToken)
        {
            var user = (await CurrentUserAsync(cancellationToken)).UserCl;
            var cleared = securlevel is null or 1 || await _dataContext.Set<UserSecur>().AnyAsync(s => s.IsnUser == user.IsnLclassif && s.Securlevel == securlevel, cancellationToken);
            if (!cleared || accessMode is null or FileAccessMode.All)
            {
                return new SecurAccessResult { HasAccess = cleared };
            }

            var list = accesses?.ToList() ?? await _dataContext.Set<RefFileAccess>().Where(a => a.IsnRefFile == isnObj).Select(a => a.Due).ToListAsync(cancellationToken);
            var dep = user.DueDep ?? string.Empty;
            var hasAccess = accessMode == FileAccessMode.Personal ? list.Contains(dep) : list.Any(due => due != null && dep.StartsWith(due));
            return new SecurAccessResult { HasAccess = hasAccess };
        }

        public async Task<IWapiSessionStore> GetWapiSessionStoreAsync(string valueId, MiddlewareContextBase context)
        {
            var userId = context.GetDeloContext().User.UserId;
            return await _dataContext.Set<WapiSessionStore>().FirstOrDefaultAsync(s => s.IsnUser == userId && s.ValueId == valueId, context.CancellationToken);
        }

        /// <summary>The values under the id that are the user's own or shared (no user), in the order they were stored.</summary>
        public async Task<IEnumerable<string>> GetCustomStorageValuesAsync(string valueId, MiddlewareContextBase context)
        {
            var userId = context.GetDeloContext().User.UserId;
            return await _dataContext.Set<CustomStorage>()
                .Where(s => s.ValueId == valueId && (s.IsnUser == null || s.IsnUser == userId))
                .OrderBy(s => s.IsnCustomStorage)
                .Select(s => s.Value)
                .ToListAsync(context.CancellationToken);
        }

        public async Task WriteProtAsync(string tableId, string operId, string suboperId, string operDescribe, long? refIsn, string operComment, string protInfo, long? isnChannel, CancellationToken cancellationToken)
        {
            _dataContext.Add(new Prot
            {
                TableId = tableId,
                OperId = operId,
                SuboperId = suboperId,
                OperDescribe = operDescribe,
                RefIsn = refIsn,
                OperComment = operComment,
                ProtInfo = protInfo,
                IsnChannel = isnChannel,
                IsnUser = await UserIdAsync(null, cancellationToken),
                ProtDate = DateTime.UtcNow
            });
            await _dataContext.SaveChangesAsync(cancellationToken);
        }

        /// <summary>Rule: a caller sees the rows of the operation (any when null); a restricted one only its own.</summary>
        private static ProtSearchCriteria Criteria(string oper, IEnumerable<long> refIsns, MiddlewareContextBase context)
        {
            var user = context.GetDeloContext().User;
            return new ProtSearchCriteria(oper, (refIsns ?? Array.Empty<long>()).ToList(), user.UserCl.UnrestrictedAccess != 0 ? null : user.UserId);
        }

        private IQueryable<Prot> ProtRows(ProtSearchCriteria criteria)
            => _dataContext.Set<Prot>().Where(p => (criteria.Oper == null || p.OperId == criteria.Oper) && (criteria.IsnUser == null || p.IsnUser == criteria.IsnUser));

        public IQueryable<IProt> GetProt(string oper, IEnumerable<long> ownerRefIsns, MiddlewareContextBase context)
        {
            var criteria = Criteria(oper, ownerRefIsns, context);
            return ProtRows(criteria).Where(p => p.RefIsn != null && criteria.RefIsns.Contains(p.RefIsn.Value)).OrderBy(p => p.IsnProt);
        }

        public IQueryable<IProtView> GetProtView(string oper, IEnumerable<ProtViewInput> inputs, MiddlewareContextBase context)
        {
            var objects = inputs.Where(i => i.Kind > 0 && i.Kind < ProtTables.Length).Select(i => ProtTables[i.Kind] + ":" + i.IsnObj).ToList();
            return ProtRows(Criteria(oper, null, context))
                .Where(p => p.RefIsn != null && objects.Contains(p.TableId + ":" + p.RefIsn.Value.ToString()))
                .OrderBy(p => p.IsnProt)
                .Select(p => new ProtView { IsnProt = p.IsnProt, RefIsn = p.RefIsn, OperId = p.OperId });
        }

        public IQueryable<IViewprot> GetViewprot(string oper, IEnumerable<long> ownerRefIsns, MiddlewareContextBase context)
        {
            var criteria = Criteria(oper, ownerRefIsns, context);
            return _dataContext.Set<Viewprot>()
                .Where(v => (criteria.Oper == null || v.ProtId == criteria.Oper) && (criteria.IsnUser == null || v.IsnUser == criteria.IsnUser) && criteria.RefIsns.Contains(v.RefIsn))
                .OrderBy(v => v.IsnViewprot);
        }

        public async Task AddViewprotWebAsync(string protId, long refIsn, string operComment, CancellationToken cancellationToken)
        {
            _dataContext.Add(new Viewprot { ProtId = protId, RefIsn = refIsn, OperComment = operComment, IsnUser = await UserIdAsync(null, cancellationToken), ViewDate = DateTime.UtcNow });
            await _dataContext.SaveChangesAsync(cancellationToken);
        }

        public async Task AddEvntQueueItemAsync(long kindEvent, string objectName, string objectId, string dueDocgroup, string flags, CancellationToken cancellationToken)
        {
            _dataContext.Add(new EvntQueueItem { KindEvent = kindEvent, ObjectName = objectName, ObjectId = objectId, DueDocgroup = dueDocgroup, Flags = flags, CreateDate = DateTime.UtcNow });
            await _dataContext.SaveChangesAsync(cancellationToken);
        }
    }
}

namespace Briraria.Delo.Platform.Storage.Services
{
    public partial class MutationHelperService
    {
        /// <summary>Creates the user's value under the id, or replaces the one there is.</summary>
        public async Task WriteWapiSessionStoreAsync(string valueId, string value, MiddlewareContextBase context)
        {
            var row = (WapiSessionStore)await _helper.GetWapiSessionStoreAsync(valueId, context);
            if (row == null)
            {
                row = new WapiSessionStore { IsnUser = context.GetDeloContext().User.UserId, ValueId = valueId };
                _dataContext.Add(row);
            }

            row.Value = value;
            await _dataContext.SaveChangesAsync(context.CancellationToken);
        }
    }
}
