// Stand-in for the document store's mutation helper: the services its custom mutations share.
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Services
{
    public partial class MutationHelperService
    {
        private readonly DataContext _dataContext;
        private readonly DataContextHelperService _helper;

        public MutationHelperService(DataContext dataContext, DataContextHelperService helper)
        {
            _dataContext = dataContext;
            _helper = helper;
        }
    }
}

namespace Briraria.Delo.Platform.Storage.Workflow.Model
{
    /// <summary>A card forwarded to a cabinet or a card index.</summary>
    [System.ComponentModel.DataAnnotations.Schema.Table("RC_FORWARD")]
    public class RcForward
    {
        [System.ComponentModel.DataAnnotations.Key]
        public long IsnRcForward { get; set; }
        public long IsnDoc { get; set; }
        public long? IsnCabinet { get; set; }
        public string DueCard { get; set; }
        public long IsnUser { get; set; }
    }
}

namespace Briraria.Delo.Platform.Storage.Model.Classes.Search
{
    /// <summary>Which protocol rows a caller may see: of the operation, for the records, of the user when restricted.</summary>
    public record ProtSearchCriteria(string Oper, IReadOnlyCollection<long> RefIsns, long? IsnUser);
}
