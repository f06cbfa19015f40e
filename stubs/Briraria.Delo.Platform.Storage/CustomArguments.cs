// Stand-in for the document store's custom argument types: the values that custom arguments carry to the save.
namespace Briraria.Delo.Platform.Storage.CustomArguments;

/// <summary>A custom argument that switches its rule on; the classes below add what their rule needs.</summary>
public abstract class CustomArgument
{
    public bool? Enabled { get; set; } = true;
}

public class CustomArgumentAutoEndorse : CustomArgument
{
}

public class CustomArgumentCascadeUpdateDeleted : CustomArgument
{
}

public class CustomArgumentClassifJoin : CustomArgument
{
}

public class CustomArgumentClearCtrlRes : CustomArgument
{
}

public class CustomArgumentContactJoin : CustomArgument
{
}

public class CustomArgumentCopyRefFilesFromBuffer : CustomArgument
{
}

public class CustomArgumentCreateRefFilePdfVersion : CustomArgument
{
}

public class CustomArgumentDeleteChildren : CustomArgument
{
}

public class CustomArgumentDeleteVersion : CustomArgument
{
}

public class CustomArgumentDepartmentCabinet : CustomArgument
{
}

public class CustomArgumentDepartmentCascadeDates : CustomArgument
{
}

public class CustomArgumentDocgroupClCascade : CustomArgument
{
}

public class CustomArgumentDossierJoin : CustomArgument
{
    public long isnDossier { get; set; }

    public long[] isnDossiersForJoin { get; set; }
}

public class CustomArgumentEndorseTaskAdd : CustomArgument
{
}

public class CustomArgumentJournalOpisDel : CustomArgument
{
}

public class CustomArgumentLoggingForDeletedFiles : CustomArgument
{
}

public class CustomArgumentPrintReestr2Journal : CustomArgument
{
}

public class CustomArgumentRcDeleteSpecMode : CustomArgument
{
}

public class CustomArgumentRcInReg : CustomArgument
{
}

public class CustomArgumentRcSaveMode : CustomArgument
{
}

public class CustomArgumentRcSpecMode : CustomArgument
{
}

public class CustomArgumentRegisterDocFromPrj : CustomArgument
{
}

public class CustomArgumentRegisterFromBufMessage : CustomArgument
{
}

public class CustomArgumentRemoveFromCabinet : CustomArgument
{
}

public class CustomArgumentRemoveRefFileEds : CustomArgument
{
}

public class CustomArgumentSendRegisterIfAutoRegPrj : CustomArgument
{
}

public class CustomArgumentSignFiles : CustomArgument
{
}

public class CustomArgumentSkipMandatoryRules : CustomArgument
{
}

public class CustomArgumentSubscribeToFileChanges : CustomArgument
{
}

public class CustomArgumentTempRcFileInfo : CustomArgument
{
}

public class CustomArgumentTransferChild : CustomArgument
{
}

public class CustomArgumentUseDeletedNumbers : CustomArgument
{
}
