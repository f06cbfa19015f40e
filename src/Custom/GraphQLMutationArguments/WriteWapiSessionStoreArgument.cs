/*
 * Mutation input carrying a Value string and a ValueId string, both optional.
 */
using Briraria.Platform.GraphQL.Services.Mutations;

namespace Briraria.Delo.GraphQL.Module.Custom.GraphQLMutationArguments
{
    public class WriteWapiSessionStoreArgument : MutationArgument
    {
        public string? Value { get; set; }
        public string? ValueId { get; set; }
    }
}
