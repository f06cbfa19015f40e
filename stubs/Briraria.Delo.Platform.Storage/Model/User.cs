// Stand-in for the document store's User model: the mapped interfaces and their EF Core classes.
namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserCl
{
    long IsnLclassif { get; set; }
    string ClassifName { get; set; }
    string OracleId { get; set; }
    long UnrestrictedAccess { get; set; }
    string DueDep { get; set; }
    long? IsnCabinet { get; set; }
}

public class UserCl : IUserCl
{
    public long IsnLclassif { get; set; }
    public string ClassifName { get; set; }
    public string OracleId { get; set; }
    public long UnrestrictedAccess { get; set; }
    public string DueDep { get; set; }
    public long? IsnCabinet { get; set; }
}

public interface IUserParms
{
    long IsnUserParms { get; set; }
    long IsnUser { get; set; }
    string ParmName { get; set; }
    string ParmValue { get; set; }
}

public class UserParms : IUserParms
{
    public long IsnUserParms { get; set; }
    public long IsnUser { get; set; }
    public string ParmName { get; set; }
    public string ParmValue { get; set; }
}

public interface IWapiSession
{
    long IsnWapiSession { get; set; }
    long IsnUser { get; set; }
    string SessionId { get; set; }
}

public class WapiSession : IWapiSession
{
    public long IsnWapiSession { get; set; }
    public long IsnUser { get; set; }
    public string SessionId { get; set; }
}
