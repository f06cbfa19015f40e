using Briraria.Platform.GraphQL.Services.Mutations;

namespace Briraria.Delo.GraphQL.Module.Custom.GraphQLMutationArguments
{
    /// <summary>
    /// Arguments for adding a view-protocol record: ProtId names the object table and RefIsn the
    /// record in it.
    /// </summary>
    public class AddViewprotArgument : MutationArgument
    {
        /// <summary>
        /// Идентификатор типа объекта (таблицы).
        /// </summary>
        public string? ProtId { get; set; }

        /// <summary>
        /// Идентификатор записи, по которой производится операция.
        /// Указывается или ISN или OperDescribe.
        /// </summary>
        public long RefIsn { get; set; }

        /// <summary>
        /// Комментарий, связанный с проводимой операцией.
        /// </summary>
        public string? OperComment { get; set; }
    }
}
