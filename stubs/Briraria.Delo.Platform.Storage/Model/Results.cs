// Stand-in for the document store's result, argument and enum types that the custom API returns and takes.
namespace Briraria.Delo.Platform.Storage.Model;

public enum FileAccessMode
{
    All,
    List,
    Personal
}

public enum WeightChangeDirection
{
    Up,
    Down
}

public enum LoadModeFromFdulz
{
    FilesOnly,
    FilesAndSignatures
}

public interface IRefFileProt
{
    long HasReadProt { get; }
}

public class RefFileProt : IRefFileProt
{
    public long HasReadProt { get; set; }
}

public interface IRefFileAcl
{
    int CanReadContent { get; }
    int CanDelete { get; }
    int CanEdit { get; }
    int CanEditContent { get; }
    int CanEditDontdelFlag { get; }
    int CanEditLockFlag { get; }
    int CanEncrypt { get; }
    int CanSign { get; }
    int CanVerify { get; }
    int CanCopy { get; }
}

public class RefFileAcl : IRefFileAcl
{
    public int CanReadContent { get; set; }
    public int CanDelete { get; set; }
    public int CanEdit { get; set; }
    public int CanEditContent { get; set; }
    public int CanEditDontdelFlag { get; set; }
    public int CanEditLockFlag { get; set; }
    public int CanEncrypt { get; set; }
    public int CanSign { get; set; }
    public int CanVerify { get; set; }
    public int CanCopy { get; set; }
}

public interface IPrjRcAcl
{
    int CanAddFile { get; }
    int AllowFileChange { get; }
}

public class PrjRcAcl : IPrjRcAcl
{
    public int CanAddFile { get; set; }
    public int AllowFileChange { get; set; }
}

public interface IPrjVisaSignAcl
{
    int CanAddFile { get; }
}

public class PrjVisaSignAcl : IPrjVisaSignAcl
{
    public int CanAddFile { get; set; }
}

public interface IWapiSessionAcl
{
    int CanDelete { get; }
}

public interface IUserClAcl
{
    int CanEdit { get; }
}

/// <summary>The technical rights on a row, shared by IWapiSession's and IUserCl's acl.</summary>
public class TechAcl : IWapiSessionAcl, IUserClAcl
{
    public int CanDelete { get; set; }
    public int CanEdit { get; set; }
}

public interface ICheckInResult
{
    long? Uisn { get; }
    long Res { get; }
}

public class CheckInResult : ICheckInResult
{
    public long? Uisn { get; set; }
    public long Res { get; set; }
}

public interface IUserLockResult
{
    long? Uisn { get; }
    long Res { get; }
}

public class UserLockResult : IUserLockResult
{
    public long? Uisn { get; set; }
    public long Res { get; set; }
}

public interface ISequenceMapResult
{
    long? TempId { get; }
    long? Id { get; }
    string TempStrId { get; }
    string StrId { get; }
}

public class SequenceMapResult : ISequenceMapResult
{
    public long? TempId { get; set; }
    public long? Id { get; set; }
    public string TempStrId { get; set; }
    public string StrId { get; set; }
}

/// <summary>A temp id given at creation, and how to read the real key from the saved entity.</summary>
public class SequenceMapItem
{
    public long? TempId { get; set; }
    public string TempStrId { get; set; }
    public Func<object, long?> getId { get; set; }
    public Func<object, string> getStrId { get; set; }
}

public interface IRegisterDocResult
{
    long IsnDoc { get; }
    long IsnPrj { get; }
}

public class RegisterDocResult : IRegisterDocResult
{
    public const string UserDataKey = "Briraria.Delo.RegisterDocResult";
    public long IsnDoc { get; set; }
    public long IsnPrj { get; set; }
}
