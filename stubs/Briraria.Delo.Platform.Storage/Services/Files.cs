// Stand-in for the document store's file services: rights on files, locks, versions, main files, names, counts.
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Classes;
using Briraria.Delo.Platform.Storage.Services.Security;
using Briraria.Platform.GraphQL.Mutations;
using Briraria.Platform.Storage.Middleware;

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
    public abstract class RefFileSecurityServiceBase
    {
        public virtual Task<bool> CanReadFileAsync(IRefFile refFile, CancellationToken cancellationToken) => throw new NotImplementedException();
        public virtual Task<bool> CanDeleteFileAsync(IRefFile refFile, CancellationToken cancellationToken) => throw new NotImplementedException();
        public virtual Task<bool> CanEditFileContentAsync(IRefFile refFile, CancellationToken cancellationToken) => throw new NotImplementedException();
        public virtual Task<bool> CanEditFileDescriptionAsync(IRefFile refFile, CancellationToken cancellationToken) => throw new NotImplementedException();
        public virtual Task<bool> CanEditFileLockFlagAsync(IRefFile refFile, CancellationToken cancellationToken) => throw new NotImplementedException();
        public virtual Task<bool> CanSignFileAsync(IRefFile refFile, CancellationToken cancellationToken) => throw new NotImplementedException();
        public virtual Task<bool> CanCheckSignFileAsync(IRefFile refFile, CancellationToken cancellationToken) => throw new NotImplementedException();
        public virtual Task<bool> CanCopyFileAsync(IRefFile refFile, CancellationToken cancellationToken) => throw new NotImplementedException();
    }

    public class DocRcSecurityService : RefFileSecurityServiceBase
    {
        public Task<bool> CanEditFileSecurlevelAsync(IRefFile refFile, bool x, CancellationToken cancellationToken) => throw new NotImplementedException();
        public Task<bool> CanEditFileDontdelFlagAsync(IRefFile refFile, CancellationToken cancellationToken) => throw new NotImplementedException();
        public Task<bool> CanEncryptFileAsync(IRefFile refFile, CancellationToken cancellationToken) => throw new NotImplementedException();
    }

    public class PrjRcSecurityService : RefFileSecurityServiceBase
    {
        public Task<bool> CanAddFileAsync(string duePerson, CancellationToken cancellationToken) => throw new NotImplementedException();
        public Task<bool> IsAllowRefFileChangeAsync(CancellationToken cancellationToken) => throw new NotImplementedException();
    }
}

namespace Briraria.Delo.Platform.Storage.Helpers
{
    public partial class DataContextHelperService
    {
        public Task<RefFileSecurityServiceBase> RefFileSecurityAsync(IRefFile refFile, CancellationToken cancellationToken) => throw new NotImplementedException();
        public PrjRcSecurityService PrjRcSecurity(IPrjRc prjRc) => throw new NotImplementedException();
        public Task MarkReadProtAsync(string tableId, long refIsn, CancellationToken cancellationToken) => throw new NotImplementedException();
        public Task<IEnumerable<IRefFileNameResult>> RefFileNamesAsync(IEnumerable<long> isnRefFiles, CancellationToken cancellationToken) => throw new NotImplementedException();
    }
}

namespace Briraria.Delo.Platform.Storage.Services
{
    public partial class MutationHelperService
    {
        public Task LockRefFilesAsync(long[] ids, MiddlewareContextBase context) => throw new NotImplementedException();
        public Task UnlockRefFilesAsync(long[] ids, MiddlewareContextBase context) => throw new NotImplementedException();
        public Task RestoreRefFileVersionAsync(RestoreRefFile restore, MiddlewareContextBase context) => throw new NotImplementedException();
    }

    public class FdulzHelperService
    {
        public Task<IEnumerable<IRefFile>> BuildRefFileFromFdulzAsync(IEnumerable<FileInfoFromFdulz> files, IEnumerable<FileInfoFromFdulz> signatures, LoadModeFromFdulz loadMode, CancellationToken cancellationToken) => throw new NotImplementedException();
    }
}

namespace Briraria.Delo.Platform.Storage.Preview
{
    public class MainCleanCopyCreator
    {
        public Task<IRefFile> AddMainFileAsync(long? isnPrj, long? isnTempRc, string dueDocgroup, string duePerson, MutationContext mutationContext, long? securlevel, FileAccessMode? accessMode, IEnumerable<string> accessList) => throw new NotImplementedException();
        public Task<IRefFile> PrepareDocxFromDraftAsync(long id, MiddlewareContextBase context) => throw new NotImplementedException();
    }
}
