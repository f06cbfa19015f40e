using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.GraphQL.Services.Mutations;

namespace Briraria.Delo.GraphQL.Module.Custom.GraphQLMutationArguments
{
    /// <summary>
    /// Представляет аргумент, используемый в мутации `AddMainFile`.
    /// Необходимо чтобы либо "IsnPrj != null", либо "IsnTempRc != null".
    /// </summary>
    public class AddMainFileArgument : MutationArgument
    {
        /// <summary>
        /// Ссылка на запись (ISN).
        /// </summary>
        public long? IsnPrj { get; set; }

        /// <summary>
        /// Временная ссылка на запись в Добавление (РК).
        /// </summary>
        public long? IsnTempRc { get; set; }

        /// <summary>
        /// Группа доступа к досьте (если IsnPrj == null).
        /// </summary>
        public string? DueDocgroup { get; set; }

        /// <summary>
        /// Персональная группа доступа к досьте (если IsnPrj == null).
        /// </summary>
        public string? DuePerson { get; set; }

        /// <summary>
        /// Гриф секретности (если IsnPrj == null).
        /// </summary>
        public long? Securlevel { get; set; }

        /// <summary>
        /// Режим доступа к файлу.
        /// </summary>
        public FileAccessMode? AccessMode { get; set; }

        /// <summary>
        /// Список доступа.
        /// </summary>
        public IEnumerable<string>? AccessList { get; set; }
    }
}
