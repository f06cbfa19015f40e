using Briraria.Platform.GraphQL.Services.Mutations;

namespace Briraria.Delo.GraphQL.Module.Custom.GraphQLMutationArguments
{
    /// <summary>
    /// Поля для добавления новой записи в очередь событий.
    /// </summary>
    public class AddEvntQueueItemArgument : MutationArgument
    {

        /// <summary>
        /// Вид события минимальное значение 1.
        /// </summary>
        public long KindEvent { get; set; }

        /// <summary>
        /// Имя таблицы объекта.
        /// </summary>
        public string? ObjectName { get; set; }

        /// <summary>
        /// Идентификатор объекта.
        /// </summary>
        public string? ObjectId { get; set; }

        /// <summary>
        /// Классификатор группы рассылки (организации), по сотруднику которой формируется событие.
        /// </summary>
        public string? DueDocgroup { get; set; }

        /// <summary>
        /// Флаг, по которому формируется событие.
        /// </summary>
        public string? Flags { get; set; }
    }
}
