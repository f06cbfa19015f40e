// Stand-in for the document store's Project model: the mapped interfaces and their EF Core classes.
namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjRc
{
    long IsnPrj { get; set; }
    string DueDocgroup { get; set; }
    DateTime? PrjDate { get; set; }
    string FreeNum { get; set; }
    long? OrderNum { get; set; }
    long? Year { get; set; }
    string Annotat { get; set; }
    long Status { get; set; }
    long? IsnPrjParent { get; set; }
    long? VersionNum { get; set; }
    long? Securlevel { get; set; }
    long? IsnLinkDoc { get; set; }
}

public class PrjRc : IPrjRc
{
    public long IsnPrj { get; set; }
    public string DueDocgroup { get; set; }
    public DateTime? PrjDate { get; set; }
    public string FreeNum { get; set; }
    public long? OrderNum { get; set; }
    public long? Year { get; set; }
    public string Annotat { get; set; }
    public long Status { get; set; }
    public long? IsnPrjParent { get; set; }
    public long? VersionNum { get; set; }
    public long? Securlevel { get; set; }
    public long? IsnLinkDoc { get; set; }
}

public interface IPrjVisaSign
{
    long IsnPrjVisaSign { get; set; }
    long IsnPrj { get; set; }
    string DuePerson { get; set; }
    long IsSecondary { get; set; }
    IPrjRc PrjRc { get; set; }
}

public class PrjVisaSign : IPrjVisaSign
{
    public long IsnPrjVisaSign { get; set; }
    public long IsnPrj { get; set; }
    public string DuePerson { get; set; }
    public long IsSecondary { get; set; }
    public PrjRc PrjRc { get; set; }
    IPrjRc IPrjVisaSign.PrjRc { get => PrjRc; set => PrjRc = (PrjRc)value; }
}

public interface IPrjExec
{
    long IsnPrjExec { get; set; }
    long IsnPrj { get; set; }
    string DuePerson { get; set; }
    long IsAuthor { get; set; }
}

public class PrjExec : IPrjExec
{
    public long IsnPrjExec { get; set; }
    public long IsnPrj { get; set; }
    public string DuePerson { get; set; }
    public long IsAuthor { get; set; }
}

public interface IPrjPrepTask
{
    long IsnPrjPrepTask { get; set; }
    long IsnPrj { get; set; }
    string DuePerson { get; set; }
}

public class PrjPrepTask : IPrjPrepTask
{
    public long IsnPrjPrepTask { get; set; }
    public long IsnPrj { get; set; }
    public string DuePerson { get; set; }
}

public interface IPrjEndorseTask
{
    long IsnPrjEndorseTask { get; set; }
    long IsnPrj { get; set; }
    string DuePerson { get; set; }
}

public class PrjEndorseTask : IPrjEndorseTask
{
    public long IsnPrjEndorseTask { get; set; }
    public long IsnPrj { get; set; }
    public string DuePerson { get; set; }
}

public interface IPrjSignTask
{
    long IsnPrjSignTask { get; set; }
    long IsnPrj { get; set; }
    string DuePerson { get; set; }
}

public class PrjSignTask : IPrjSignTask
{
    public long IsnPrjSignTask { get; set; }
    public long IsnPrj { get; set; }
    public string DuePerson { get; set; }
}
