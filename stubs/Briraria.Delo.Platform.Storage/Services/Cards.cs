// Stand-in for the document store's card and project services: builders, deletion, forwarding, folders, numbers.
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Workflow.Model;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Model
{
    public class BuildPrjRcArgs
    {
        public string DueDocgroup { get; set; }
        public DateTime DocDate { get; set; }
        public bool? RegPrjFromRc { get; set; }
        public long? IsnLinkDoc { get; set; }
        public long? IsnResolution { get; set; }
        public long? IsnCllink { get; set; }
        public bool? RegPrjFromPrjRc { get; set; }
        public long? IsnLinkPrj { get; set; }
        public long? Transparent { get; set; }
        public long? TransparentPare { get; set; }
        public string CopyShablon { get; set; }
        public long? TakeDeleted { get; set; }
        public long? IsnDosDoc { get; set; }
        public bool? WithoutTempRc { get; set; }
    }

    public class BuildDocRcArgs
    {
        public string DueDocgroup { get; set; }
        public DateTime DocDate { get; set; }
        public bool? RegRcFromPrj { get; set; }
        public long? IsnLinkDoc { get; set; }
        public long? IsnResolution { get; set; }
        public long? IsnCllink { get; set; }
        public long? IsnLinkPrj { get; set; }
        public long? Transparent { get; set; }
        public long? TransparentPare { get; set; }
        public string CopyShablon { get; set; }
        public long? TakeDeleted { get; set; }
        public string PrjCopyParms { get; set; }
        public string PrjExecParms { get; set; }
        public bool? WithoutTempRc { get; set; }
    }

    public class GroupOperationArgs
    {
        public string DueCard { get; set; }
        public long IsnCabinet { get; set; }
        public string Marked { get; set; }
        public string VcMode { get; set; }
        public Dictionary<string, string> AddedParms { get; } = new();
    }

    public class GroupOperationResult
    {
        public long Done { get; set; }
        public long Failed { get; set; }
    }

    public interface IResSignStamp
    {
        string SignerDue { get; }
        DateTime? SignDate { get; }
    }

    public record ResSignStamp(string SignerDue, DateTime? SignDate) : IResSignStamp;

    /// <summary>A project (PRJ), card (DOC) or dossier (DOS) lying in a cabinet's folder.</summary>
    [Table("FOLDER_ITEM")]
    public class FolderItem
    {
        [Key]
        public long IsnFolderItem { get; set; }
        public string Kind { get; set; }
        public long IsnObj { get; set; }
        public long IsnCabinet { get; set; }
        public long IsRead { get; set; }
    }

    /// <summary>A freed number of a project (PRJ) or card (DOC) of a docgroup and year, to be given again.</summary>
    [Table("FREE_NUMBER")]
    public class FreeNumber
    {
        [Key]
        public long IsnFreeNumber { get; set; }
        public string Kind { get; set; }
        public string DueDocgroup { get; set; }
        public long? Year { get; set; }
        public long OrderNum { get; set; }
        public string FreeNum { get; set; }
    }

    /// <summary>A docgroup in one of a user's lists.</summary>
    [Table("USER_LIST_ITEM")]
    public class UserListItem
    {
        [Key]
        public long IsnUserListItem { get; set; }
        public long IsnList { get; set; }
        public long IsnUser { get; set; }
        public string Due { get; set; }
    }

    /// <summary>A record a user went to through the links during a session.</summary>
    [Table("VISITED_RC")]
    public class VisitedRc
    {
        [Key]
        public long IsnVisitedRc { get; set; }
        public long IsnUser { get; set; }
        public string SessionId { get; set; }
        public long IsnDoc { get; set; }
        public long KindDoc { get; set; }
    }

    /// <summary>A visa of a project being built, held on its temp card until the project is saved.</summary>
    [Table("TEMP_RC_VISA")]
    public class TempRcVisa
    {
        [Key]
        public long IsnTempRcVisa { get; set; }
        public long IsnTempRc { get; set; }
        public string DuePerson { get; set; }
        public long IsSecondary { get; set; }
    }
}

namespace Briraria.Delo.Platform.Storage.Helpers
{
    public partial class DataContextHelperService
    {

        /// <summary>Rule: oper TAKE takes the number back from the free numbers (refused when it is not free); any other oper frees it.</summary>
        public async Task<string> ReturnPrjNumAsync(string dueDocgroup, long year, long orderNum, string oper, string freeNum, CancellationToken cancellationToken)
        {
            var free = await _dataContext.Set<FreeNumber>()
                .FirstOrDefaultAsync(n => n.Kind == "PRJ" && n.DueDocgroup == dueDocgroup && n.Year == year && n.OrderNum == orderNum, cancellationToken);
            if (string.Equals(oper, "TAKE", StringComparison.OrdinalIgnoreCase))
            {
                _dataContext.Remove(free ?? throw Services.CardStore.Error("PRJ_NUM_NOT_FREE", orderNum));
                freeNum ??= free.FreeNum;
            }
            else if (free == null)
            {
                _dataContext.Add(new FreeNumber { Kind = "PRJ", DueDocgroup = dueDocgroup, Year = year, OrderNum = orderNum, FreeNum = freeNum });
            }

            await _dataContext.SaveChangesAsync(cancellationToken);
            return string.IsNullOrEmpty(freeNum) ? orderNum.ToString() : freeNum;
        }

        /// <summary>Rule: the department made from a contact is the one whose IsnContact is it; a new one takes the contact's surname.</summary>
        public async Task<IDepartment> Contact2DepartmentAsync(IContact contact, CancellationToken cancellationToken)
        {
            var department = await _dataContext.Set<Department>().FirstOrDefaultAsync(d => d.IsnContact == contact.IsnContact, cancellationToken);
            if (department == null)
            {
                // A string key starting with "-" is a temp id: the save gives it the next due_seq number.
                department = new Department { Due = "-" + contact.IsnContact, ClassifName = contact.Surname, IsnContact = contact.IsnContact };
                _dataContext.Add(department);
                await _dataContext.SaveChangesAsync(_context.RequestServices, MiddlewareHelper.CreateMutationContext(_context));
            }

            return department;
        }

        public async Task<IDictionary<IResolution, IResSignStamp>> GetResSignStampAsync(IEnumerable<IResolution> resolutions, MiddlewareContextBase context)
        {
            var sources = resolutions.ToList();
            var ids = sources.Select(r => r.IsnResolution).ToList();
            var stored = await _dataContext.Set<Resolution>().AsNoTracking().Where(r => ids.Contains(r.IsnResolution))
                .ToDictionaryAsync(r => r.IsnResolution, context.CancellationToken);
            return sources.ToDictionary(r => r, r => (IResSignStamp)(stored.TryGetValue(r.IsnResolution, out var s) ? new ResSignStamp(s.SignerDue, s.SignDate) : new ResSignStamp(null, null)));
        }

        /// <summary>Rule: a user's list is their USER_LIST_ITEM rows of one IsnList; the docgroup is in it when a row names its Due.</summary>
        public async Task<bool> CheckDocgroupInUserListsAsync(long? listId, string dueDocgroup, CancellationToken cancellationToken)
        {
            var userId = (await CurrentUserAsync(cancellationToken)).UserId;
            return await _dataContext.Set<UserListItem>()
                .AnyAsync(i => i.IsnUser == userId && (listId == null || i.IsnList == listId) && i.Due == dueDocgroup, cancellationToken);
        }
    }
}

namespace Briraria.Delo.Platform.Storage.Services
{
    /// <summary>What the card services share: lookups, business errors, temp cards, protocol rows.</summary>
    internal static class CardStore
    {
        public const string LastPrjExecId = "LastPrjExec";

        public static BusinessLogicException Error(string code, params object[] args) => ErrorHelper.CommonBusinessError<BusinessLogicException>(code, args);

        public static async Task<T> GetAsync<T>(DataContext dataContext, long key, CancellationToken cancellationToken) where T : class
            => await dataContext.FindAsync<T>(new object[] { key }, cancellationToken) ?? throw Error("NOT_FOUND", typeof(T).Name, key);

        /// <summary>Rule: a docgroup is known when DOCGROUP_CL holds its Due.</summary>
        public static async Task CheckDocgroupAsync(DataContext dataContext, string due, CancellationToken cancellationToken)
        {
            if (!await dataContext.Set<DocgroupCl>().AnyAsync(g => g.Due == due, cancellationToken))
            {
                throw Error("DOCGROUP_NOT_FOUND", due);
            }
        }

        /// <summary>Rule: unless withoutTempRc, a built card gets a stored TEMP_RC that holds its visas and files; its temp id is minus that key.</summary>
        public static async Task<TempRc> TempRcAsync(DataContext dataContext, string dueDocgroup, string annotat, bool? withoutTempRc, CancellationToken cancellationToken)
        {
            if (withoutTempRc == true)
            {
                return null;
            }

            var temp = new TempRc { DueDocgroup = dueDocgroup, Annotat = annotat };
            dataContext.Add(temp);
            await dataContext.SaveChangesAsync(cancellationToken);
            return temp;
        }

        public static Model.Prot ProtRow(MiddlewareContextBase context, string oper, long isnDoc, string reason, string suboper = null)
            => new() { TableId = "DOC_RC", OperId = oper, SuboperId = suboper, RefIsn = isnDoc, OperComment = reason, IsnUser = context.GetDeloContext().User.UserId, ProtDate = DateTime.UtcNow };
    }

    public partial class MutationHelperService
    {
        private const string PrjKind = "PRJ", DocKind = "DOC", DosKind = "DOS";

        /// <summary>Rule: the user's session is their latest WAPI_SESSION row; a record is remembered once a session.</summary>
        public async Task RememberVisitedDuringSessionArgument(long isnDoc, long kindDoc, CancellationToken cancellationToken)
        {
            var userId = (await _helper.CurrentUserAsync(cancellationToken)).UserId;
            var session = await _dataContext.Set<WapiSession>().Where(s => s.IsnUser == userId).OrderByDescending(s => s.IsnWapiSession)
                .Select(s => s.SessionId).FirstOrDefaultAsync(cancellationToken);
            if (!await _dataContext.Set<VisitedRc>().AnyAsync(v => v.IsnUser == userId && v.SessionId == session && v.IsnDoc == isnDoc && v.KindDoc == kindDoc, cancellationToken))
            {
                _dataContext.Add(new VisitedRc { IsnUser = userId, SessionId = session, IsnDoc = isnDoc, KindDoc = kindDoc });
                await _dataContext.SaveChangesAsync(cancellationToken);
            }
        }

        public Task MarkPrjFolderItemAsReadWithRightCheckAsync(long[] ids, MiddlewareContextBase context) => MarkFolderItemsReadAsync(PrjKind, ids, context);

        public Task MarkDocFolderItemAsReadWithRightCheckAsync(long[] ids, MiddlewareContextBase context) => MarkFolderItemsReadAsync(DocKind, ids, context);

        public Task MarkDosFolderItemAsReadWithRightCheckAsync(long[] ids, MiddlewareContextBase context) => MarkFolderItemsReadAsync(DosKind, ids, context);

        /// <summary>Rule: a folder item is the user's when it lies in the user's cabinet (USER_CL.IsnCabinet); the others are left as they are.</summary>
        private async Task MarkFolderItemsReadAsync(string kind, long[] ids, MiddlewareContextBase context)
        {
            var cabinet = context.GetDeloContext().User.UserCl.IsnCabinet;
            ids ??= Array.Empty<long>();
            var items = await _dataContext.Set<FolderItem>().Where(i => i.Kind == kind && ids.Contains(i.IsnFolderItem) && i.IsnCabinet == cabinet).ToListAsync(context.CancellationToken);
            items.ForEach(i => i.IsRead = 1);
            await _dataContext.SaveChangesAsync(context.CancellationToken);
        }

        /// <summary>Rule: an executor's cabinet is the IsnCabinet of the DEPARTMENT row of its DuePerson; a cabinet holds a project once.</summary>
        public async Task PutPrjRcToCabinetFolderAsync(long isnPrj, MiddlewareContextBase context)
        {
            var ct = context.CancellationToken;
            await CardStore.GetAsync<PrjRc>(_dataContext, isnPrj, ct);
            var cabinets = await _dataContext.Set<PrjExec>().Where(e => e.IsnPrj == isnPrj)
                .Join(_dataContext.Set<Department>(), e => e.DuePerson, d => d.Due, (e, d) => d.IsnCabinet)
                .Where(c => c != null).Select(c => c.Value).Distinct().ToListAsync(ct);
            var present = await _dataContext.Set<FolderItem>().Where(i => i.Kind == PrjKind && i.IsnObj == isnPrj).Select(i => i.IsnCabinet).ToListAsync(ct);
            _dataContext.AddRange(cabinets.Except(present).Select(c => new FolderItem { Kind = PrjKind, IsnObj = isnPrj, IsnCabinet = c }));
            await _dataContext.SaveChangesAsync(ct);
        }

        /// <summary>Rule: the project's author is its PRJ_EXEC row with IsAuthor 1; the user keeps one LastPrjExec value.</summary>
        public async Task SetLastPrjExecAsync(long id, MiddlewareContextBase context)
        {
            var ct = context.CancellationToken;
            var due = await _dataContext.Set<PrjExec>().Where(e => e.IsnPrj == id && e.IsAuthor == 1).Select(e => e.DuePerson).FirstOrDefaultAsync(ct)
                      ?? throw CardStore.Error("PRJ_AUTHOR_NOT_FOUND", id);
            var userId = context.GetDeloContext().User.UserId;
            var row = await _dataContext.Set<CustomStorage>().FirstOrDefaultAsync(s => s.IsnUser == userId && s.ValueId == CardStore.LastPrjExecId, ct);
            if (row == null)
            {
                _dataContext.Add(row = new CustomStorage { IsnUser = userId, ValueId = CardStore.LastPrjExecId });
            }

            row.Value = due;
            await _dataContext.SaveChangesAsync(ct);
        }

        /// <summary>Rule: Up swaps with the nearest smaller weight, Down with the nearest greater; without a neighbour the weight stays.</summary>
        public async Task<long> ChangeRecordWeightAsync(string entityType, long isnObj, WeightChangeDirection direction, MiddlewareContextBase context, string columnName)
        {
            static bool Same(string name, string given) => string.Equals(name, given?.Replace("_", ""), StringComparison.OrdinalIgnoreCase);
            var (entity, column) = _dataContext.Model.GetEntityTypes()
                .Where(e => Same(e.ClrType.Name, entityType) && e.FindPrimaryKey()?.Properties[0].ClrType == typeof(long))
                .Select(e => (e, e.GetProperties().FirstOrDefault(p => Same(p.Name, columnName ?? "Weight") && p.ClrType == typeof(long?))))
                .FirstOrDefault(x => x.Item2 != null);
            if (entity == null)
            {
                throw CardStore.Error("WEIGHT_COLUMN_UNKNOWN", entityType, columnName);
            }

            var swap = GetType().GetMethod(nameof(SwapWeightAsync), BindingFlags.NonPublic | BindingFlags.Instance).MakeGenericMethod(entity.ClrType);
            return await (Task<long>)swap.Invoke(this, new object[] { entity.FindPrimaryKey().Properties[0].Name, column.Name, isnObj, direction == WeightChangeDirection.Up, context.CancellationToken });
        }

        private async Task<long> SwapWeightAsync<T>(string key, string column, long isnObj, bool up, CancellationToken ct) where T : class
        {
            var rows = _dataContext.Set<T>();
            var row = await rows.FirstOrDefaultAsync(e => EF.Property<long>(e, key) == isnObj, ct) ?? throw CardStore.Error("NOT_FOUND", typeof(T).Name, isnObj);
            var weight = (long?)_dataContext.Entry(row).Property(column).CurrentValue;
            var next = up
                ? await rows.Where(e => EF.Property<long?>(e, column) < weight).OrderByDescending(e => EF.Property<long?>(e, column)).FirstOrDefaultAsync(ct)
                : await rows.Where(e => EF.Property<long?>(e, column) > weight).OrderBy(e => EF.Property<long?>(e, column)).FirstOrDefaultAsync(ct);
            if (next == null)
            {
                return weight ?? 0;
            }

            var other = _dataContext.Entry(next).Property(column);
            _dataContext.Entry(row).Property(column).CurrentValue = other.CurrentValue;
            other.CurrentValue = weight;
            await _dataContext.SaveChangesAsync(ct);
            return (long)_dataContext.Entry(row).Property(column).CurrentValue;
        }

        public async Task DeleteDocRcAsync(long isnDoc, string reason, bool returnNum, string specMode, bool regMode, MiddlewareContextBase context)
            => await RemoveDocRcAsync(await CardStore.GetAsync<DocRc>(_dataContext, isnDoc, context.CancellationToken), reason, returnNum, "DEL", specMode, context);

        public async Task LogicalDeleteDocRcAsync(long isnDoc, string reason, string specMode, bool regMode, MiddlewareContextBase context)
        {
            var doc = await CardStore.GetAsync<DocRc>(_dataContext, isnDoc, context.CancellationToken);
            doc.Deleted = 1;
            _dataContext.Add(CardStore.ProtRow(context, "LOGICAL_DEL", isnDoc, reason, specMode));
            await _dataContext.SaveChangesAsync(context.CancellationToken);
        }

        public async Task LogicalRestoreDocRcAsync(long isnDoc, MiddlewareContextBase context)
        {
            (await CardStore.GetAsync<DocRc>(_dataContext, isnDoc, context.CancellationToken)).Deleted = 0;
            await _dataContext.SaveChangesAsync(context.CancellationToken);
        }

        /// <summary>Rule: only a card marked deleted leaves the bin.</summary>
        public async Task EndRcAsync(long isnDoc, string reason, bool returnNum, MiddlewareContextBase context)
        {
            var doc = await CardStore.GetAsync<DocRc>(_dataContext, isnDoc, context.CancellationToken);
            await RemoveDocRcAsync(doc.Deleted != 0 ? doc : throw CardStore.Error("RC_NOT_DELETED", isnDoc), reason, returnNum, "END", null, context);
        }

        /// <summary>Rule: a returned number joins the DOC free numbers.</summary>
        private async Task RemoveDocRcAsync(DocRc doc, string reason, bool returnNum, string oper, string suboper, MiddlewareContextBase context)
        {
            _dataContext.RemoveRange(await _dataContext.Set<RefFile>().Where(f => f.RefFileType == RefFileOwnerKind.DocRc && f.IsnRefDoc == doc.IsnDoc).ToListAsync(context.CancellationToken));
            _dataContext.Remove(doc);
            if (returnNum && doc.OrderNum != null)
            {
                _dataContext.Add(new FreeNumber { Kind = DocKind, DueDocgroup = doc.DueDocgroup, Year = doc.Year, OrderNum = doc.OrderNum.Value, FreeNum = doc.FreeNum });
            }

            _dataContext.Add(CardStore.ProtRow(context, oper, doc.IsnDoc, reason, suboper));
            await _dataContext.SaveChangesAsync(context.CancellationToken);
        }
    }

    public class PrjRcBuilder
    {
        private readonly DataContext _dataContext;

        public PrjRcBuilder(DataContext dataContext) => _dataContext = dataContext;

        public async Task<IPrjRc> BuildPrjRcAsync(BuildPrjRcArgs args, MiddlewareContextBase context)
        {
            var ct = context.CancellationToken;
            await CardStore.CheckDocgroupAsync(_dataContext, args.DueDocgroup, ct);
            var prj = new PrjRc { DueDocgroup = args.DueDocgroup, PrjDate = args.DocDate, Year = args.DocDate.Year };
            if (args.RegPrjFromRc == true && args.IsnLinkDoc != null)
            {
                var doc = await CardStore.GetAsync<DocRc>(_dataContext, args.IsnLinkDoc.Value, ct);
                (prj.Annotat, prj.Securlevel, prj.IsnLinkDoc) = (doc.Annotat, doc.Securlevel, doc.IsnDoc);
            }

            if (args.RegPrjFromPrjRc == true && args.IsnLinkPrj != null)
            {
                var source = await CardStore.GetAsync<PrjRc>(_dataContext, args.IsnLinkPrj.Value, ct);
                (prj.Annotat, prj.Securlevel) = (source.Annotat, source.Securlevel);
            }

            prj.IsnPrj = -(await CardStore.TempRcAsync(_dataContext, prj.DueDocgroup, prj.Annotat, args.WithoutTempRc, ct))?.IsnTempRc ?? 0;
            return prj;
        }

        /// <summary>Rule: by the flag the primary visas and, with copySecondaryVisa, the secondary ones; else the visas the lists name.</summary>
        public async Task<IPrjRc> BuildPrjRcVersionAsync(long isnPrj, bool copySecondaryVisa, bool? withoutFiles, bool? withoutTempRc, IEnumerable<long> isnPrjVisaSigns, MiddlewareContextBase context, bool chooseVisasByFlag, bool resetVisas = true, IEnumerable<long> isnPrjVisaSignsOld = null)
        {
            var source = await CardStore.GetAsync<PrjRc>(_dataContext, isnPrj, context.CancellationToken);
            var listed = (isnPrjVisaSigns ?? Enumerable.Empty<long>()).Concat(isnPrjVisaSignsOld ?? Enumerable.Empty<long>()).ToList();
            var visas = _dataContext.Set<PrjVisaSign>().Where(v => v.IsnPrj == isnPrj
                && (chooseVisasByFlag ? copySecondaryVisa || v.IsSecondary == 0 : listed.Contains(v.IsnPrjVisaSign)));
            return await BuildVersionAsync(source, visas, withoutFiles != true, withoutTempRc, context.CancellationToken);
        }

        /// <summary>Rule: restoring a version builds a newer version of the same project from it, with all its visas and files.</summary>
        public async Task<IPrjRc> BuildPrjRcRestoreAsync(long isnPrj, MiddlewareContextBase context)
        {
            var source = await CardStore.GetAsync<PrjRc>(_dataContext, isnPrj, context.CancellationToken);
            return await BuildVersionAsync(source, _dataContext.Set<PrjVisaSign>().Where(v => v.IsnPrj == isnPrj), true, null, context.CancellationToken);
        }

        /// <summary>Rule: a version has the source's fields, IsnPrjParent the project it versions (the source's parent, or the source), and one past the highest VersionNum of that project and its versions.</summary>
        private async Task<IPrjRc> BuildVersionAsync(PrjRc source, IQueryable<PrjVisaSign> visas, bool withFiles, bool? withoutTempRc, CancellationToken ct)
        {
            var parent = source.IsnPrjParent ?? source.IsnPrj;
            var last = await _dataContext.Set<PrjRc>().Where(p => p.IsnPrj == parent || p.IsnPrjParent == parent).MaxAsync(p => p.VersionNum ?? 1, ct);
            var version = new PrjRc
            {
                DueDocgroup = source.DueDocgroup, PrjDate = DateTime.UtcNow.Date, FreeNum = source.FreeNum, OrderNum = source.OrderNum, Year = source.Year,
                Annotat = source.Annotat, Securlevel = source.Securlevel, IsnLinkDoc = source.IsnLinkDoc, IsnPrjParent = parent, VersionNum = last + 1
            };
            var temp = await CardStore.TempRcAsync(_dataContext, version.DueDocgroup, version.Annotat, withoutTempRc, ct);
            if (temp == null)
            {
                return version;
            }

            version.IsnPrj = -temp.IsnTempRc;
            _dataContext.AddRange((await visas.ToListAsync(ct)).Select(v => new TempRcVisa { IsnTempRc = temp.IsnTempRc, DuePerson = v.DuePerson, IsSecondary = v.IsSecondary }));
            if (withFiles)
            {
                var files = await _dataContext.Set<RefFile>().AsNoTracking().Where(f => f.RefFileType == RefFileOwnerKind.PrjRc && f.IsnRefDoc == source.IsnPrj).ToListAsync(ct);
                files.ForEach(f => (f.IsnRefFile, f.RefFileType, f.IsnRefDoc) = (0, RefFileOwnerKind.TempRc, temp.IsnTempRc));
                _dataContext.AddRange(files);
            }

            await _dataContext.SaveChangesAsync(ct);
            return version;
        }
    }

    public class DocRcBuilder
    {
        private readonly DataContext _dataContext;

        public DocRcBuilder(DataContext dataContext) => _dataContext = dataContext;

        public async Task<IDocRc> BuildDocRcAsync(BuildDocRcArgs args, MiddlewareContextBase context)
        {
            var ct = context.CancellationToken;
            await CardStore.CheckDocgroupAsync(_dataContext, args.DueDocgroup, ct);
            var doc = new DocRc { DueDocgroup = args.DueDocgroup, DocDate = args.DocDate, Year = args.DocDate.Year };
            if (args.RegRcFromPrj == true && args.IsnLinkPrj != null)
            {
                var prj = await CardStore.GetAsync<PrjRc>(_dataContext, args.IsnLinkPrj.Value, ct);
                (doc.Annotat, doc.Securlevel, doc.IsnLinkPrj) = (prj.Annotat, prj.Securlevel, prj.IsnPrj);
            }

            doc.IsnDoc = -(await CardStore.TempRcAsync(_dataContext, doc.DueDocgroup, doc.Annotat, args.WithoutTempRc, ct))?.IsnTempRc ?? 0;
            return doc;
        }
    }

    public class GroupOperationService
    {
        private readonly DataContext _dataContext;

        public GroupOperationService(DataContext dataContext) => _dataContext = dataContext;

        /// <summary>Rule: each mark is a card key; a stored, undeleted DOC_RC is forwarded, any other mark fails.</summary>
        public async Task<GroupOperationResult> ForwardRcAsync(GroupOperationArgs args, MiddlewareContextBase context, bool toCard)
        {
            if (toCard ? string.IsNullOrEmpty(args.DueCard) : args.IsnCabinet == 0)
            {
                throw CardStore.Error("FORWARD_TARGET_MISSING");
            }

            var marks = (args.Marked ?? string.Empty).Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var ids = marks.Select(m => long.TryParse(m, out var id) ? id : 0).ToList();
            var found = await _dataContext.Set<DocRc>().Where(d => ids.Contains(d.IsnDoc) && d.Deleted == 0).Select(d => d.IsnDoc).ToListAsync(context.CancellationToken);
            var userId = context.GetDeloContext().User.UserId;
            _dataContext.AddRange(found.Select(id => new RcForward { IsnDoc = id, IsnCabinet = toCard ? null : args.IsnCabinet, DueCard = args.DueCard, IsnUser = userId }));
            await _dataContext.SaveChangesAsync(context.CancellationToken);
            return new GroupOperationResult { Done = found.Count, Failed = marks.Length - found.Count };
        }
    }
}
