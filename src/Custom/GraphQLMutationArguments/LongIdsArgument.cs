/*
 * Mutation input carrying an array of long Ids; no default array is set.
 */
using Briraria.Platform.GraphQL.Services.Mutations;

namespace Briraria.Delo.GraphQL.Module.Custom.GraphQLMutationArguments
{
    public class LongIdsArgument : MutationArgument
    {
        public long[] Ids { get; set; }
    }
}
