// Stand-in for the document store's Document model: the mapped interfaces and their EF Core classes.
namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefFile
{
    long IsnRefFile { get; set; }
    long? IsnRefDoc { get; set; }
    long RefFileType { get; set; }
    string Description { get; set; }
    byte[] Contents { get; set; }
    long LockFlag { get; set; }
    long DontdelFlag { get; set; }
    long? Securlevel { get; set; }
    long? GrStorage { get; set; }
    long? IsnVersionOf { get; set; }
    string VersionNote { get; set; }
    long? IsMain { get; set; }
    string DuePerson { get; set; }
}

public class RefFile : IRefFile
{
    public long IsnRefFile { get; set; }
    public long? IsnRefDoc { get; set; }
    public long RefFileType { get; set; }
    public string Description { get; set; }
    public byte[] Contents { get; set; }
    public long LockFlag { get; set; }
    public long DontdelFlag { get; set; }
    public long? Securlevel { get; set; }
    public long? GrStorage { get; set; }
    public long? IsnVersionOf { get; set; }
    public string VersionNote { get; set; }
    public long? IsMain { get; set; }
    public string DuePerson { get; set; }
}

public interface IRefFileEds
{
    long IsnRefFileEds { get; set; }
    long IsnRefFile { get; set; }
    string Signer { get; set; }
    IRefFileEdsEdsData EdsData { get; set; }
}

public class RefFileEds : IRefFileEds
{
    public long IsnRefFileEds { get; set; }
    public long IsnRefFile { get; set; }
    public string Signer { get; set; }
    public RefFileEdsEdsData EdsData { get; set; }
    IRefFileEdsEdsData IRefFileEds.EdsData { get => EdsData; set => EdsData = (RefFileEdsEdsData)value; }
}

public interface IRefFileEdsEdsData
{
    long IsnRefFileEdsEdsData { get; set; }
    byte[] EdsData { get; set; }
}

public class RefFileEdsEdsData : IRefFileEdsEdsData
{
    public long IsnRefFileEdsEdsData { get; set; }
    public byte[] EdsData { get; set; }
}

public interface IRefFileAccess
{
    long IsnRefFileAccess { get; set; }
    long IsnRefFile { get; set; }
    string Due { get; set; }
}

public class RefFileAccess : IRefFileAccess
{
    public long IsnRefFileAccess { get; set; }
    public long IsnRefFile { get; set; }
    public string Due { get; set; }
}

public interface IDocRc
{
    long IsnDoc { get; set; }
    string DueDocgroup { get; set; }
    DateTime? DocDate { get; set; }
    string FreeNum { get; set; }
    long? OrderNum { get; set; }
    long? Year { get; set; }
    string Annotat { get; set; }
    long Deleted { get; set; }
    long? Securlevel { get; set; }
    long? IsnLinkPrj { get; set; }
    long? IsnLinkDoc { get; set; }
}

public class DocRc : IDocRc
{
    public long IsnDoc { get; set; }
    public string DueDocgroup { get; set; }
    public DateTime? DocDate { get; set; }
    public string FreeNum { get; set; }
    public long? OrderNum { get; set; }
    public long? Year { get; set; }
    public string Annotat { get; set; }
    public long Deleted { get; set; }
    public long? Securlevel { get; set; }
    public long? IsnLinkPrj { get; set; }
    public long? IsnLinkDoc { get; set; }
}

public interface ITempRc
{
    long IsnTempRc { get; set; }
    string DueDocgroup { get; set; }
    string Annotat { get; set; }
}

public class TempRc : ITempRc
{
    public long IsnTempRc { get; set; }
    public string DueDocgroup { get; set; }
    public string Annotat { get; set; }
}

public interface IJournal
{
    long IsnJournal { get; set; }
    long IsnDoc { get; set; }
    string Note { get; set; }
}

public class Journal : IJournal
{
    public long IsnJournal { get; set; }
    public long IsnDoc { get; set; }
    public string Note { get; set; }
}

public interface IContact
{
    long IsnContact { get; set; }
    string Surname { get; set; }
    long? Weight { get; set; }
}

public class Contact : IContact
{
    public long IsnContact { get; set; }
    public string Surname { get; set; }
    public long? Weight { get; set; }
}

public interface ICitizen
{
    long IsnCitizen { get; set; }
    string CitizenSurname { get; set; }
}

public class Citizen : ICitizen
{
    public long IsnCitizen { get; set; }
    public string CitizenSurname { get; set; }
}

public interface IDepartment
{
    string Due { get; set; }
    string ClassifName { get; set; }
    long? IsnContact { get; set; }
    long? IsnCabinet { get; set; }
}

public class Department : IDepartment
{
    public string Due { get; set; }
    public string ClassifName { get; set; }
    public long? IsnContact { get; set; }
    public long? IsnCabinet { get; set; }
}
