// Stand-in for the document store's file services: rights on files, locks, versions, main files, names, counts.
using System.Text;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Classes;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Delo.Platform.Storage.Services.Security;
using Briraria.Platform.GraphQL.Mutations;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Model
{
    public interface IRefFileNameResult
    {
        long IsnRefFile { get; }
        string Name { get; }
        string FileType { get; }
    }

    public class RefFileNameResult : IRefFileNameResult
    {
        public long IsnRefFile { get; set; }
        public string Name { get; set; }
        public string FileType { get; set; }
    }

    public interface IRefFileCountResult
    {
        long? GrStorage { get; }
        long Count { get; }
    }

    public class RefFileCountResult : IRefFileCountResult
    {
        public long? GrStorage { get; set; }
        public long Count { get; set; }
    }

    public class RestoreRefFile
    {
        public long Id { get; set; }
        public string Description { get; set; }
        public string VersionNote { get; set; }
        public bool? ReleaseLock { get; set; }
    }

    public interface IPrjRcRightResult
    {
        string Right { get; }
        bool Allowed { get; }
    }

    public class PrjRcRightResult : IPrjRcRightResult
    {
        public string Right { get; set; }
        public bool Allowed { get; set; }
    }

    /// <summary>Rule: RefFileType names the kind of the file's owner, whose key IsnRefDoc holds.</summary>
    public static class RefFileOwnerKind
    {
        public const long DocRc = 1;
        public const long TempRc = 2;
        public const long PrjRc = 3;
    }
}

namespace Briraria.Delo.Platform.Storage.Model.Classes
{
    /// <summary>A file as the external file store describes it.</summary>
    public class FileInfoFromFdulz
    {
        public string Name { get; set; }
        public string Content { get; set; }
    }
}

namespace Briraria.Delo.Platform.Storage.Services.Security
{
    /// <summary>
    /// Rule: a user reads a file of securlevel null or 1, any file when unrestricted, and the files whose person it is;
    /// it locks, signs and describes what it reads while the owner lets files change, edits content of an unlocked one
    /// and deletes one without the no-delete flag; it checks signatures of and copies what it reads.
    /// </summary>
    public abstract class RefFileSecurityServiceBase
    {
        protected RefFileSecurityServiceBase(IUserCl user) => User = user;

        protected IUserCl User { get; }

        protected bool Unrestricted => User.UnrestrictedAccess != 0;

        /// <summary>Whether the owner lets its files change.</summary>
        protected abstract Task<bool> OwnerAllowsChangeAsync(CancellationToken cancellationToken);

        public virtual Task<bool> CanReadFileAsync(IRefFile refFile, CancellationToken cancellationToken)
            => Task.FromResult(refFile.Securlevel is null or 1 || Unrestricted || (refFile.DuePerson != null && refFile.DuePerson == User.DueDep));

        public virtual async Task<bool> CanDeleteFileAsync(IRefFile refFile, CancellationToken cancellationToken)
            => refFile.DontdelFlag == 0 && await CanEditFileContentAsync(refFile, cancellationToken);

        public virtual async Task<bool> CanEditFileContentAsync(IRefFile refFile, CancellationToken cancellationToken)
            => refFile.LockFlag == 0 && await CanEditFileLockFlagAsync(refFile, cancellationToken);

        public virtual Task<bool> CanEditFileDescriptionAsync(IRefFile refFile, CancellationToken cancellationToken)
            => CanEditFileLockFlagAsync(refFile, cancellationToken);

        public virtual async Task<bool> CanEditFileLockFlagAsync(IRefFile refFile, CancellationToken cancellationToken)
            => await CanReadFileAsync(refFile, cancellationToken) && await OwnerAllowsChangeAsync(cancellationToken);

        public virtual Task<bool> CanSignFileAsync(IRefFile refFile, CancellationToken cancellationToken)
            => CanEditFileLockFlagAsync(refFile, cancellationToken);

        public virtual Task<bool> CanCheckSignFileAsync(IRefFile refFile, CancellationToken cancellationToken)
            => CanReadFileAsync(refFile, cancellationToken);

        public virtual Task<bool> CanCopyFileAsync(IRefFile refFile, CancellationToken cancellationToken)
            => CanReadFileAsync(refFile, cancellationToken);
    }

    /// <summary>Rule: a card's files change while the card is not deleted; securlevel and the no-delete flag are changed by unrestricted users.</summary>
    public class DocRcSecurityService : RefFileSecurityServiceBase
    {
        private readonly IDocRc _docRc;

        public DocRcSecurityService(IUserCl user, IDocRc docRc) : base(user) => _docRc = docRc;

        protected override Task<bool> OwnerAllowsChangeAsync(CancellationToken cancellationToken) => Task.FromResult(_docRc.Deleted == 0);

        /// <param name="checkLock">Whether a locked file refuses the change as well.</param>
        public async Task<bool> CanEditFileSecurlevelAsync(IRefFile refFile, bool checkLock, CancellationToken cancellationToken)
            => Unrestricted && (!checkLock || refFile.LockFlag == 0) && await CanEditFileLockFlagAsync(refFile, cancellationToken);

        public async Task<bool> CanEditFileDontdelFlagAsync(IRefFile refFile, CancellationToken cancellationToken)
            => Unrestricted && await CanEditFileLockFlagAsync(refFile, cancellationToken);

        public Task<bool> CanEncryptFileAsync(IRefFile refFile, CancellationToken cancellationToken) => CanEditFileContentAsync(refFile, cancellationToken);
    }

    /// <summary>
    /// Rule: a project's files change while its Status is at most LastChangeableStatus; a file is added then by an
    /// unrestricted user, by the given person (a visa's), or, when none is given, by an executor of the project (PRJ_EXEC).
    /// </summary>
    public class PrjRcSecurityService : RefFileSecurityServiceBase
    {
        public const long LastChangeableStatus = 1;

        private readonly IPrjRc _prjRc;
        private readonly DataContext _dataContext;

        public PrjRcSecurityService(IUserCl user, IPrjRc prjRc, DataContext dataContext) : base(user)
        {
            _prjRc = prjRc;
            _dataContext = dataContext;
        }

        protected override Task<bool> OwnerAllowsChangeAsync(CancellationToken cancellationToken) => IsAllowRefFileChangeAsync(cancellationToken);

        public async Task<bool> CanAddFileAsync(string duePerson, CancellationToken cancellationToken)
            => await IsAllowRefFileChangeAsync(cancellationToken)
               && (Unrestricted || (User.DueDep != null && (duePerson != null
                   ? duePerson == User.DueDep
                   : await _dataContext.Set<PrjExec>().AnyAsync(e => e.IsnPrj == _prjRc.IsnPrj && e.DuePerson == User.DueDep, cancellationToken))));

        public Task<bool> IsAllowRefFileChangeAsync(CancellationToken cancellationToken) => Task.FromResult(_prjRc.Status <= LastChangeableStatus);
    }
}

namespace Briraria.Delo.Platform.Storage.Helpers
{
    public partial class DataContextHelperService
    {
        /// <summary>The security service of the file's owner: a DocRc's or a PrjRc's; null for another owner.</summary>
        public async Task<RefFileSecurityServiceBase> RefFileSecurityAsync(IRefFile refFile, CancellationToken cancellationToken)
        {
            var user = (await CurrentUserAsync(cancellationToken)).UserCl;
            if (refFile.IsnRefDoc is not { } isnRefDoc)
            {
                return null;
            }

            if (refFile.RefFileType == RefFileOwnerKind.DocRc && await _dataContext.Set<DocRc>().FindAsync(new object[] { isnRefDoc }, cancellationToken) is { } docRc)
            {
                return new DocRcSecurityService(user, docRc);
            }

            return refFile.RefFileType == RefFileOwnerKind.PrjRc && await _dataContext.Set<PrjRc>().FindAsync(new object[] { isnRefDoc }, cancellationToken) is { } prjRc
                ? new PrjRcSecurityService(user, prjRc, _dataContext)
                : null;
        }

        public PrjRcSecurityService PrjRcSecurity(IPrjRc prjRc) => new(DeloContext.User.UserCl, prjRc, _dataContext);

        /// <summary>Rule: the rights "AllowFileChange" and "CanAddFile" are answered by the project's security service; any other right, or a missing project, is refused.</summary>
        public async Task<IEnumerable<IPrjRcRightResult>> HasPrjRcRightsAsync(long isnPrj, IEnumerable<string> prjRcRights, CancellationToken cancellationToken)
        {
            var prjRc = await _dataContext.Set<PrjRc>().FindAsync(new object[] { isnPrj }, cancellationToken);
            var security = prjRc == null ? null : PrjRcSecurity(prjRc);
            var result = new List<IPrjRcRightResult>();
            foreach (var right in prjRcRights ?? Enumerable.Empty<string>())
            {
                var allowed = security != null && right switch
                {
                    "AllowFileChange" => await security.IsAllowRefFileChangeAsync(cancellationToken),
                    "CanAddFile" => await security.CanAddFileAsync(null, cancellationToken),
                    _ => false
                };
                result.Add(new PrjRcRightResult { Right = right, Allowed = allowed });
            }

            return result;
        }

        /// <summary>Stores that the user has read the record (READ_PROT), once.</summary>
        public async Task MarkReadProtAsync(string tableId, long refIsn, CancellationToken cancellationToken)
        {
            var userId = (await CurrentUserAsync(cancellationToken)).UserId;
            if (!await _dataContext.Set<ReadProt>().AnyAsync(p => p.TableId == tableId && p.RefIsn == refIsn && p.UserIsn == userId, cancellationToken))
            {
                _dataContext.Add(new ReadProt { TableId = tableId, RefIsn = refIsn, UserIsn = userId });
                await _dataContext.SaveChangesAsync(cancellationToken);
            }
        }

        /// <summary>Rule: a file's name is its description, its type the extension of that name.</summary>
        public async Task<IEnumerable<IRefFileNameResult>> RefFileNamesAsync(IEnumerable<long> isnRefFiles, CancellationToken cancellationToken)
        {
            var ids = (isnRefFiles ?? Enumerable.Empty<long>()).ToList();
            var files = await _dataContext.Set<RefFile>().Where(f => ids.Contains(f.IsnRefFile)).Select(f => new { f.IsnRefFile, f.Description }).ToListAsync(cancellationToken);
            return files.OrderBy(f => ids.IndexOf(f.IsnRefFile))
                .Select(f => new RefFileNameResult { IsnRefFile = f.IsnRefFile, Name = f.Description, FileType = Path.GetExtension(f.Description ?? string.Empty).TrimStart('.').ToLowerInvariant() })
                .ToList();
        }
    }
}

namespace Briraria.Delo.Platform.Storage.Services
{
    /// <summary>Reads the files that the file services act on, and copies them.</summary>
    internal static class RefFileStore
    {
        public static async Task<List<RefFile>> GetAsync(DataContext dataContext, IEnumerable<long> ids, CancellationToken cancellationToken)
        {
            var wanted = (ids ?? Enumerable.Empty<long>()).Distinct().ToList();
            var files = await dataContext.Set<RefFile>().Where(f => wanted.Contains(f.IsnRefFile)).ToListAsync(cancellationToken);
            var missing = wanted.Except(files.Select(f => f.IsnRefFile)).ToList();
            return missing.Count == 0 ? files : throw new InvalidOperationException($"RefFile {string.Join(", ", missing)} not found.");
        }

        public static async Task<RefFile> GetAsync(DataContext dataContext, long id, CancellationToken cancellationToken)
            => (await GetAsync(dataContext, new[] { id }, cancellationToken))[0];

        /// <summary>A new file of the same owner with the same content, name, person, securlevel and storage group.</summary>
        public static RefFile Copy(RefFile file) => new()
        {
            IsnRefDoc = file.IsnRefDoc,
            RefFileType = file.RefFileType,
            Description = file.Description,
            Contents = file.Contents?.ToArray(),
            Securlevel = file.Securlevel,
            GrStorage = file.GrStorage,
            DuePerson = file.DuePerson
        };
    }

    public partial class MutationHelperService
    {
        public Task LockRefFilesAsync(long[] ids, MiddlewareContextBase context) => SetLockFlagAsync(ids, 1, context.CancellationToken);

        public Task UnlockRefFilesAsync(long[] ids, MiddlewareContextBase context) => SetLockFlagAsync(ids, 0, context.CancellationToken);

        private async Task SetLockFlagAsync(long[] ids, long lockFlag, CancellationToken cancellationToken)
        {
            foreach (var file in await RefFileStore.GetAsync(_dataContext, ids, cancellationToken))
            {
                file.LockFlag = lockFlag;
            }

            await _dataContext.SaveChangesAsync(cancellationToken);
        }

        /// <summary>Rule: the file's current content is kept as a new version (IsnVersionOf the file) before the older version's content replaces it.</summary>
        public async Task RestoreRefFileVersionAsync(RestoreRefFile restore, MiddlewareContextBase context)
        {
            var version = await RefFileStore.GetAsync(_dataContext, restore.Id, context.CancellationToken);
            var file = version.IsnVersionOf is { } isnFile
                ? await RefFileStore.GetAsync(_dataContext, isnFile, context.CancellationToken)
                : throw new InvalidOperationException($"RefFile {restore.Id} is not a version of a file.");
            var kept = RefFileStore.Copy(file);
            kept.IsnVersionOf = file.IsnRefFile;
            kept.VersionNote = file.VersionNote;
            _dataContext.Add(kept);
            file.Contents = version.Contents?.ToArray();
            file.Description = restore.Description ?? file.Description;
            file.VersionNote = restore.VersionNote;
            if (restore.ReleaseLock == true)
            {
                file.LockFlag = 0;
            }

            await _dataContext.SaveChangesAsync(context.CancellationToken);
        }
    }

    /// <summary>Stands in for the external file store (FDULZ).</summary>
    public class FdulzHelperService
    {
        /// <summary>Rule: each info becomes an unsaved file named as it is, its content the info's text in UTF-8; FilesAndSignatures appends the signatures as files too.</summary>
        public Task<IEnumerable<IRefFile>> BuildRefFileFromFdulzAsync(IEnumerable<FileInfoFromFdulz> files, IEnumerable<FileInfoFromFdulz> signatures, LoadModeFromFdulz loadMode, CancellationToken cancellationToken)
        {
            var infos = (files ?? []).Concat(loadMode == LoadModeFromFdulz.FilesAndSignatures ? signatures ?? [] : []);
            IEnumerable<IRefFile> result = infos
                .Select(i => new RefFile { Description = i.Name, Contents = i.Content == null ? null : Encoding.UTF8.GetBytes(i.Content) })
                .ToList();
            return Task.FromResult(result);
        }
    }
}

namespace Briraria.Delo.Platform.Storage.Preview
{
    /// <summary>Creates main files and their clean copies.</summary>
    public class MainCleanCopyCreator
    {
        private readonly DataContext _dataContext;

        public MainCleanCopyCreator(DataContext dataContext) => _dataContext = dataContext;

        /// <summary>
        /// Rule: the main file (IsMain 1) of a PrjRc or a TempRc holds the owner's annotation as text (the real store fills the
        /// docgroup's template); a TempRc takes the given docgroup; access mode List stores the access list, Personal the person.
        /// </summary>
        public async Task<IRefFile> AddMainFileAsync(long? isnPrj, long? isnTempRc, string dueDocgroup, string duePerson, MutationContext mutationContext, long? securlevel, FileAccessMode? accessMode, IEnumerable<string> accessList)
        {
            var cancellationToken = mutationContext.CancellationToken;
            RefFile file;
            if (isnPrj is { } prjId)
            {
                var prjRc = await _dataContext.Set<PrjRc>().FindAsync(new object[] { prjId }, cancellationToken) ?? throw new InvalidOperationException($"PrjRc {prjId} not found.");
                file = new RefFile { IsnRefDoc = prjId, RefFileType = RefFileOwnerKind.PrjRc, Securlevel = securlevel ?? prjRc.Securlevel, Contents = Text(prjRc.Annotat) };
            }
            else if (isnTempRc is { } tempId)
            {
                var tempRc = await _dataContext.Set<TempRc>().FindAsync(new object[] { tempId }, cancellationToken) ?? throw new InvalidOperationException($"TempRc {tempId} not found.");
                tempRc.DueDocgroup = dueDocgroup ?? tempRc.DueDocgroup;
                file = new RefFile { IsnRefDoc = tempId, RefFileType = RefFileOwnerKind.TempRc, Securlevel = securlevel, Contents = Text(tempRc.Annotat) };
            }
            else
            {
                throw new InvalidOperationException("addMainFile needs isnPrj or isnTempRc.");
            }

            file.IsMain = 1;
            file.DuePerson = duePerson;
            file.Description = $"main-{file.IsnRefDoc}.docx";
            _dataContext.Add(file);
            await _dataContext.SaveChangesAsync(mutationContext.Services, mutationContext);

            var dues = accessMode switch
            {
                FileAccessMode.List => accessList ?? [],
                FileAccessMode.Personal => new[] { duePerson },
                _ => []
            };
            _dataContext.AddRange(dues.Where(d => d != null).Distinct().Select(d => new RefFileAccess { IsnRefFile = file.IsnRefFile, Due = d }));
            await _dataContext.SaveChangesAsync(cancellationToken);
            return file;
        }

        /// <summary>Rule: the clean copy is a new .docx file of the draft's owner with the draft's content (the real store accepts the draft's tracked changes).</summary>
        public async Task<IRefFile> PrepareDocxFromDraftAsync(long id, MiddlewareContextBase context)
        {
            var draft = await RefFileStore.GetAsync(_dataContext, id, context.CancellationToken);
            var copy = RefFileStore.Copy(draft);
            copy.Description = Path.ChangeExtension(draft.Description ?? $"draft-{id}", ".docx");
            _dataContext.Add(copy);
            await _dataContext.SaveChangesAsync(context.CancellationToken);
            return copy;
        }

        private static byte[] Text(string text) => text == null ? null : Encoding.UTF8.GetBytes(text);
    }
}
