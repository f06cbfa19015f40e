using Briraria.Platform.GraphQL.Services.Mutations;

namespace Briraria.Delo.GraphQL.Module.Custom.GraphQLMutationArguments
{
    /// <summary>
    /// Arguments for subscribing a user to changes of the file IsnPrj.
    /// </summary>
    public class SubscribeToFileChangesArgument : MutationArgument
    {
        /// <summary>
        /// Идентификатор файла.
        /// </summary>
        public long IsnPrj { get; set; }

        /// <summary>
        /// Идентификатор пользователя.
        /// </summary>
        public long? IsnUser { get; set; }

        /// <summary>
        /// Контролировать помещение.
        /// </summary>
        public long? CheckAddress { get; set; } = 1;

        /// <summary>
        /// Контролировать помощника.
        /// </summary>
        public long? AddAssistant { get; set; } = 1;
    }
}
