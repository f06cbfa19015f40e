using Briraria.Platform.GraphQL.Services.Mutations;

namespace Briraria.Delo.GraphQL.Module.Custom.GraphQLMutationArguments;

/// <summary>
/// Remembers a document as visited for the current session, keyed by IsnDoc and KindDoc.
/// </summary>
public class RememberVisitedDuringSessionArgument : MutationArgument
{
    /// <summary>
    /// Это на самом деле значение атрибута [ISN_<KindDoc>], где <KindDoc> - это значение atribute
    /// </summary>
    public long IsnDoc { get; set; }

    /// <summary>
    /// Атрибут KindDoc.
    /// </summary>
    public long KindDoc { get; set; }
}
