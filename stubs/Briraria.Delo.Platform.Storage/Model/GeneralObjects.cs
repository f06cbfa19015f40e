// Stand-in for the document store's GeneralObjects model: the mapped interfaces and their EF Core classes.
namespace Briraria.Delo.Platform.Storage.Model;

public interface IDocgroupCl
{
    string Due { get; set; }
    string ClassifName { get; set; }
}

public class DocgroupCl : IDocgroupCl
{
    public string Due { get; set; }
    public string ClassifName { get; set; }
}

public interface IRubricCl
{
    string Due { get; set; }
    string ClassifName { get; set; }
    long Deleted { get; set; }
}

public class RubricCl : IRubricCl
{
    public string Due { get; set; }
    public string ClassifName { get; set; }
    public long Deleted { get; set; }
}

public interface IOrganizCl
{
    string Due { get; set; }
    string ClassifName { get; set; }
}

public class OrganizCl : IOrganizCl
{
    public string Due { get; set; }
    public string ClassifName { get; set; }
}

public interface IRegionCl
{
    string Due { get; set; }
    string ClassifName { get; set; }
}

public class RegionCl : IRegionCl
{
    public string Due { get; set; }
    public string ClassifName { get; set; }
}

public interface IResprjPriorityCl
{
    long IsnLclassif { get; set; }
    string ClassifName { get; set; }
    long? Weight { get; set; }
}

public class ResprjPriorityCl : IResprjPriorityCl
{
    public long IsnLclassif { get; set; }
    public string ClassifName { get; set; }
    public long? Weight { get; set; }
}

public interface IStatusExecCl
{
    long IsnLclassif { get; set; }
    string ClassifName { get; set; }
    long? Weight { get; set; }
}

public class StatusExecCl : IStatusExecCl
{
    public long IsnLclassif { get; set; }
    public string ClassifName { get; set; }
    public long? Weight { get; set; }
}

public interface IStatusReplyCl
{
    long IsnLclassif { get; set; }
    string ClassifName { get; set; }
    long? Weight { get; set; }
}

public class StatusReplyCl : IStatusReplyCl
{
    public long IsnLclassif { get; set; }
    public string ClassifName { get; set; }
    public long? Weight { get; set; }
}

public interface IProt
{
    long IsnProt { get; set; }
    string TableId { get; set; }
    string OperId { get; set; }
    string SuboperId { get; set; }
    string OperDescribe { get; set; }
    long? RefIsn { get; set; }
    string OperComment { get; set; }
    string ProtInfo { get; set; }
    long? IsnChannel { get; set; }
    long IsnUser { get; set; }
    DateTime? ProtDate { get; set; }
}

public class Prot : IProt
{
    public long IsnProt { get; set; }
    public string TableId { get; set; }
    public string OperId { get; set; }
    public string SuboperId { get; set; }
    public string OperDescribe { get; set; }
    public long? RefIsn { get; set; }
    public string OperComment { get; set; }
    public string ProtInfo { get; set; }
    public long? IsnChannel { get; set; }
    public long IsnUser { get; set; }
    public DateTime? ProtDate { get; set; }
}

public interface IViewprot
{
    long IsnViewprot { get; set; }
    string ProtId { get; set; }
    long RefIsn { get; set; }
    long IsnUser { get; set; }
    string OperComment { get; set; }
    DateTime? ViewDate { get; set; }
}

public class Viewprot : IViewprot
{
    public long IsnViewprot { get; set; }
    public string ProtId { get; set; }
    public long RefIsn { get; set; }
    public long IsnUser { get; set; }
    public string OperComment { get; set; }
    public DateTime? ViewDate { get; set; }
}

public interface IReadProt
{
    long IsnReadProt { get; set; }
    string TableId { get; set; }
    long RefIsn { get; set; }
    long UserIsn { get; set; }
}

public class ReadProt : IReadProt
{
    public long IsnReadProt { get; set; }
    public string TableId { get; set; }
    public long RefIsn { get; set; }
    public long UserIsn { get; set; }
}

public interface IExtProt
{
    long IsnExtProt { get; set; }
    long IsnUser { get; set; }
    string OperType { get; set; }
    string FieldName { get; set; }
    DateTime? ProtDate { get; set; }
}

public class ExtProt : IExtProt
{
    public long IsnExtProt { get; set; }
    public long IsnUser { get; set; }
    public string OperType { get; set; }
    public string FieldName { get; set; }
    public DateTime? ProtDate { get; set; }
}
