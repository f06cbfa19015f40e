using Briraria.Platform.GraphQL.Services.Mutations;

namespace Briraria.Delo.GraphQL.Module.Custom.GraphQLMutationArguments
{
    /// <summary>
    /// Arguments for marking a protocol record as read; TableId and RefIsn select the record.
    /// </summary>
    public class MarkReadProtArgument : MutationArgument
    {
        /// <summary>
        /// Идентификатор типа объекта (таблицы).
        /// </summary>
        public string? TableId { get; set; }

        /// <summary>
        /// Идентификатор записи, по которой производится операция.
        /// Указывается или ISN или OperDescribe.
        /// </summary>
        public long RefIsn { get; set; }
    }
}
