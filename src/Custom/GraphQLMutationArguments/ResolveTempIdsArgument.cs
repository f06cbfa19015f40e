using Briraria.Platform.GraphQL.Services.Mutations;

namespace Briraria.Delo.GraphQL.Module.Custom.GraphQLMutationArguments;

/// <summary>
/// Аргумент для мутации ResolveTempIds.
/// </summary>
public class ResolveTempIdsArgument : MutationArgument
{
    /// <summary>
    /// Временные идентификаторы.
    /// </summary>
    public IEnumerable<long> TempIds { get; set; } = default!;

    /// <summary>
    /// Строковые временные идентификаторы.
    /// </summary>
    public IEnumerable<string> TempStrIds { get; set; } = default!;
}
