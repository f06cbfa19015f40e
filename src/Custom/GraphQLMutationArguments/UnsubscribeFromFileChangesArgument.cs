/*
 * Mutation input naming a file by IsnPrj and, optionally, a user by IsnUser; it lacks the
 * CheckAddress and AddAssistant fields of the subscribe argument.
 */
using Briraria.Platform.GraphQL.Services.Mutations;

namespace Briraria.Delo.GraphQL.Module.Custom.GraphQLMutationArguments
{
    public class UnsubscribeFromFileChangesArgument : MutationArgument
    {
        /// <summary>
        /// Идентификатор файла.
        /// </summary>
        public long IsnPrj { get; set; }

        /// <summary>
        /// Идентификатор пользователя.
        /// </summary>
        public long? IsnUser { get; set; }
    }
}
