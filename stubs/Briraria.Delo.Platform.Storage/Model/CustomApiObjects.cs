// Stand-in for the document store's CustomApiObjects model: the mapped interfaces and their EF Core classes.
namespace Briraria.Delo.Platform.Storage.Model;

public interface IWapiSessionStore
{
    long IsnWapiSessionStore { get; set; }
    long IsnUser { get; set; }
    string ValueId { get; set; }
    string Value { get; set; }
}

public class WapiSessionStore : IWapiSessionStore
{
    public long IsnWapiSessionStore { get; set; }
    public long IsnUser { get; set; }
    public string ValueId { get; set; }
    public string Value { get; set; }
}

public interface ICustomStorage
{
    long IsnCustomStorage { get; set; }
    long? IsnUser { get; set; }
    string ValueId { get; set; }
    string Value { get; set; }
}

public class CustomStorage : ICustomStorage
{
    public long IsnCustomStorage { get; set; }
    public long? IsnUser { get; set; }
    public string ValueId { get; set; }
    public string Value { get; set; }
}

public interface ICheckin
{
    long IsnCheckin { get; set; }
    long IsnUser { get; set; }
    long IsnObj { get; set; }
    string KindObj { get; set; }
}

public class Checkin : ICheckin
{
    public long IsnCheckin { get; set; }
    public long IsnUser { get; set; }
    public long IsnObj { get; set; }
    public string KindObj { get; set; }
}
