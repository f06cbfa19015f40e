/*
 * Mutation input carrying a single long Id, which is 0 when omitted.
 */
using Briraria.Platform.GraphQL.Services.Mutations;

namespace Briraria.Delo.GraphQL.Module.Custom.GraphQLMutationArguments
{
    public class LongArgument : MutationArgument
    {
        public long Id { get; set; }
    }
}
