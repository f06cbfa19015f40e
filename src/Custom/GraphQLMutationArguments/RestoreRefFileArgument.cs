using Briraria.Platform.GraphQL.Services.Mutations;

namespace Briraria.Delo.GraphQL.Module.Custom.GraphQLMutationArguments
{
    /// <summary>
    /// Представляет аргументы для мутации, отвечающей за добавление новой версии файла.
    /// </summary>
    public class RestoreRefFileArgument : MutationArgument
    {
        /// <summary>
        /// Идентификатор-ссылка на файл.
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Краткое описание новой версии файла.
        /// </summary>
        public string? Description { get; set; }

        /// <summary>
        /// Комментарии к созданию версии файла.
        /// </summary>
        public string? VersionNote { get; set; }

        /// <summary>
        /// Индикатор необходимости снятия блокировки с файла.
        /// </summary>
        public bool? ReleaseLock { get; set; }
    }
}
