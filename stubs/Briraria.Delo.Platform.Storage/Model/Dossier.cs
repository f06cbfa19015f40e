// Stand-in for the document store's Dossier model: the mapped interfaces and their EF Core classes.
namespace Briraria.Delo.Platform.Storage.Model;

public interface IDossier
{
    long IsnDossier { get; set; }
    string Name { get; set; }
}

public class Dossier : IDossier
{
    public long IsnDossier { get; set; }
    public string Name { get; set; }
}

public interface IDosDoc
{
    long IsnDosDoc { get; set; }
    long IsnDossier { get; set; }
    long IsnDoc { get; set; }
}

public class DosDoc : IDosDoc
{
    public long IsnDosDoc { get; set; }
    public long IsnDossier { get; set; }
    public long IsnDoc { get; set; }
}
