using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.GraphQL.Services.Mutations;

namespace Briraria.Delo.GraphQL.Module.Custom.GraphQLMutationArguments;

/// <summary>
/// Параметры аргумента для мутации изменения веса записи.
/// </summary>
public class ChangeRecordWeightArgument : MutationArgument
{
    /// <summary>
    /// Источник аргументов из delorest.
    /// </summary>
    public string? entityType { get; set; }

    /// <summary>
    /// Ссылка на объект в БД.
    /// </summary>
    public long isnObj { get; set; }

    /// <summary>
    /// Имя колонки БД для вычисления веса.
    /// <remarks>Полное пространство имен атрибута из swagger сервиса delorest.</remarks>
    /// </summary>
    public string? columnName { get; set; }

    /// <summary>
    /// Направление изменения веса.
    /// </summary>
    public WeightChangeDirection direction { get; set; }
}
