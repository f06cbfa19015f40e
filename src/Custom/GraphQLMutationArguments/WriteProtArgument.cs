using Briraria.Platform.GraphQL.Services.Mutations;

namespace Briraria.Delo.GraphQL.Module.Custom.GraphQLMutationArguments
{
    /// <summary>
    /// Arguments for writing one protocol record. Either RefIsn or OperDescribe identifies the
    /// subject, so both are optional.
    /// </summary>
    public class WriteProtArgument : MutationArgument
    {
        /// <summary>
        /// Идентификатор типа объекта (таблицы).
        /// </summary>
        public string? TableId { get; set; }

        /// <summary>
        /// Идентификатор операции.
        /// </summary>
        public string? OperId { get; set; }

        /// <summary>
        /// Идентификатор суб-операции.
        /// </summary>
        public string? SuboperId { get; set; }

        /// <summary>
        /// Описание проводимой операции.
        /// </summary>
        public string? OperDescribe { get; set; }

        /// <summary>
        /// Идентификатор записи, по которой производится операция.
        /// Указывается или ISN или OperDescribe.
        /// </summary>
        public long? RefIsn { get; set; }

        /// <summary>
        /// Комментарий, связанный с проводимой операцией.
        /// </summary>
        public string? OperComment { get; set; }

        /// <summary>
        /// Значение атрибутов записи до и значения атрибутов записи после проведения операции.
        /// </summary>
        public string? ProtInfo { get; set; }

        /// <summary>
        /// Ссылка на канал SOC DELO.
        /// </summary>
        public long? IsnChannel { get; set; }
    }
}
