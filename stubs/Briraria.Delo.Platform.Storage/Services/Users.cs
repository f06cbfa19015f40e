// Stand-in for the document store's user services: rights, locks, subscriptions, stored values, protocols.
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Security;
using Briraria.Platform.Storage.Middleware;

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

    public class ProtViewInput
    {
        public long IsnObj { get; set; }
        public long Kind { get; set; }
    }
}

namespace Briraria.Delo.Platform.Storage.Services.Security
{
    public class UserRightsHelperService
    {
        public Task<IDictionary<IUserCl, IUserClAcl>> CanTechAsync(IEnumerable<IUserCl> sources, MiddlewareContextBase context) => throw new NotImplementedException();
    }
}

namespace Briraria.Delo.Platform.Storage.Helpers
{
    public partial class DataContextHelperService
    {
        public UserRightsHelperService UserRightsHelper() => throw new NotImplementedException();
        public Task<IUserLockResult> TakeUserLockAsync(long objectId, string objectKind, CancellationToken cancellationToken) => throw new NotImplementedException();
        public Task<long> FreeUserLockAsync(long objectId, string objectKind, CancellationToken cancellationToken) => throw new NotImplementedException();
        public Task<long> CheckNtfyPrjFilesAsync(long isnPrj, long? isnUser, CancellationToken cancellationToken) => throw new NotImplementedException();
        public Task<long> AddNtfyPrjFilesAsync(long isnPrj, long? isnUser, long checkAddress, long addAssistant, CancellationToken cancellationToken) => throw new NotImplementedException();
        public Task DelNtfyPrjFilesAsync(long isnPrj, long? isnUser, CancellationToken cancellationToken) => throw new NotImplementedException();
        public Task<SecurAccessResult> HasFileSecurAccessAsync(long? isnObj, long kindObj, string dueDocgroup, long? securlevel, FileAccessMode? accessMode, IEnumerable<string> accesses, CancellationToken cancellationToken) => throw new NotImplementedException();
        public Task<IWapiSessionStore> GetWapiSessionStoreAsync(string valueId, MiddlewareContextBase context) => throw new NotImplementedException();
        public Task<IEnumerable<string>> GetCustomStorageValuesAsync(string valueId, MiddlewareContextBase context) => throw new NotImplementedException();
        public Task WriteProtAsync(string tableId, string operId, string suboperId, string operDescribe, long? refIsn, string operComment, string protInfo, long? isnChannel, CancellationToken cancellationToken) => throw new NotImplementedException();
        public IQueryable<IProt> GetProt(string oper, IEnumerable<long> ownerRefIsns, MiddlewareContextBase context) => throw new NotImplementedException();
        public IQueryable<IProtView> GetProtView(string oper, IEnumerable<ProtViewInput> inputs, MiddlewareContextBase context) => throw new NotImplementedException();
        public IQueryable<IViewprot> GetViewprot(string oper, IEnumerable<long> ownerRefIsns, MiddlewareContextBase context) => throw new NotImplementedException();
        public Task AddViewprotWebAsync(string protId, long refIsn, string operComment, CancellationToken cancellationToken) => throw new NotImplementedException();
        public Task AddEvntQueueItemAsync(long kindEvent, string objectName, string objectId, string dueDocgroup, string flags, CancellationToken cancellationToken) => throw new NotImplementedException();
    }
}

namespace Briraria.Delo.Platform.Storage.Services
{
    public partial class MutationHelperService
    {
        public Task WriteWapiSessionStoreAsync(string valueId, string value, MiddlewareContextBase context) => throw new NotImplementedException();
    }
}
