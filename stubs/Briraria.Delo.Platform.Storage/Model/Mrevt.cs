// Stand-in for the document store's Mrevt model: the mapped interfaces and their EF Core classes.
namespace Briraria.Delo.Platform.Storage.Model;

public interface IEvntQueueItem
{
    long IsnEvntQueueItem { get; set; }
    long KindEvent { get; set; }
    string ObjectName { get; set; }
    string ObjectId { get; set; }
    string DueDocgroup { get; set; }
    string Flags { get; set; }
    DateTime? CreateDate { get; set; }
}

public class EvntQueueItem : IEvntQueueItem
{
    public long IsnEvntQueueItem { get; set; }
    public long KindEvent { get; set; }
    public string ObjectName { get; set; }
    public string ObjectId { get; set; }
    public string DueDocgroup { get; set; }
    public string Flags { get; set; }
    public DateTime? CreateDate { get; set; }
}
