// Stand-in for the document store's Resolution model: the mapped interfaces and their EF Core classes.
namespace Briraria.Delo.Platform.Storage.Model;

public interface IResolution
{
    long IsnResolution { get; set; }
    long IsnDoc { get; set; }
    string ResolutionText { get; set; }
    string SignerDue { get; set; }
    DateTime? SignDate { get; set; }
}

public class Resolution : IResolution
{
    public long IsnResolution { get; set; }
    public long IsnDoc { get; set; }
    public string ResolutionText { get; set; }
    public string SignerDue { get; set; }
    public DateTime? SignDate { get; set; }
}
