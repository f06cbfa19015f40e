// Stand-in for the document store's card and project services: builders, deletion, forwarding, folders, numbers.
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Middleware;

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

    public interface IPrjRcRightResult
    {
        string Right { get; }
        bool Allowed { get; }
    }

    public interface IResSignStamp
    {
        string SignerDue { get; }
        DateTime? SignDate { get; }
    }
}

namespace Briraria.Delo.Platform.Storage.Helpers
{
    public partial class DataContextHelperService
    {
        public Task<IEnumerable<IPrjRcRightResult>> HasPrjRcRightsAsync(long isnPrj, IEnumerable<string> prjRcRights, CancellationToken cancellationToken) => throw new NotImplementedException();
        public Task<string> ReturnPrjNumAsync(string dueDocgroup, long year, long orderNum, string oper, string freeNum, CancellationToken cancellationToken) => throw new NotImplementedException();
        public Task<IDepartment> Contact2DepartmentAsync(IContact contact, CancellationToken cancellationToken) => throw new NotImplementedException();
        public Task<IDictionary<IResolution, IResSignStamp>> GetResSignStampAsync(IEnumerable<IResolution> resolutions, MiddlewareContextBase context) => throw new NotImplementedException();
        public Task<bool> CheckDocgroupInUserListsAsync(long? listId, string dueDocgroup, CancellationToken cancellationToken) => throw new NotImplementedException();
    }
}

namespace Briraria.Delo.Platform.Storage.Services
{
    public partial class MutationHelperService
    {
        public Task RememberVisitedDuringSessionArgument(long isnDoc, long kindDoc, CancellationToken cancellationToken) => throw new NotImplementedException();
        public Task MarkPrjFolderItemAsReadWithRightCheckAsync(long[] ids, MiddlewareContextBase context) => throw new NotImplementedException();
        public Task MarkDocFolderItemAsReadWithRightCheckAsync(long[] ids, MiddlewareContextBase context) => throw new NotImplementedException();
        public Task MarkDosFolderItemAsReadWithRightCheckAsync(long[] ids, MiddlewareContextBase context) => throw new NotImplementedException();
        public Task PutPrjRcToCabinetFolderAsync(long isnPrj, MiddlewareContextBase context) => throw new NotImplementedException();
        public Task SetLastPrjExecAsync(long id, MiddlewareContextBase context) => throw new NotImplementedException();
        public Task<long> ChangeRecordWeightAsync(string entityType, long isnObj, WeightChangeDirection direction, MiddlewareContextBase context, string columnName) => throw new NotImplementedException();
        public Task DeleteDocRcAsync(long isnDoc, string reason, bool returnNum, string specMode, bool regMode, MiddlewareContextBase context) => throw new NotImplementedException();
        public Task LogicalDeleteDocRcAsync(long isnDoc, string reason, string specMode, bool regMode, MiddlewareContextBase context) => throw new NotImplementedException();
        public Task LogicalRestoreDocRcAsync(long isnDoc, MiddlewareContextBase context) => throw new NotImplementedException();
        public Task EndRcAsync(long isnDoc, string reason, bool returnNum, MiddlewareContextBase context) => throw new NotImplementedException();
    }

    public class PrjRcBuilder
    {
        public Task<IPrjRc> BuildPrjRcAsync(BuildPrjRcArgs args, MiddlewareContextBase context) => throw new NotImplementedException();
        public Task<IPrjRc> BuildPrjRcVersionAsync(long isnPrj, bool copySecondaryVisa, bool? withoutFiles, bool? withoutTempRc, IEnumerable<long> isnPrjVisaSigns, MiddlewareContextBase context, bool chooseVisasByFlag, bool resetVisas = true, IEnumerable<long> isnPrjVisaSignsOld = null) => throw new NotImplementedException();
        public Task<IPrjRc> BuildPrjRcRestoreAsync(long isnPrj, MiddlewareContextBase context) => throw new NotImplementedException();
    }

    public class DocRcBuilder
    {
        public Task<IDocRc> BuildDocRcAsync(BuildDocRcArgs args, MiddlewareContextBase context) => throw new NotImplementedException();
    }

    public class GroupOperationService
    {
        public Task<GroupOperationResult> ForwardRcAsync(GroupOperationArgs args, MiddlewareContextBase context, bool toCard) => throw new NotImplementedException();
    }
}
