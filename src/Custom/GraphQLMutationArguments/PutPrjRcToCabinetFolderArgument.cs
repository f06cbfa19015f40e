/*
 * Mutation input holding only IsnPrj, which is 0 when omitted.
 */
using Briraria.Platform.GraphQL.Services.Mutations;

namespace Briraria.Delo.GraphQL.Module.Custom.GraphQLMutationArguments
{
    public class PutPrjRcToCabinetFolderArgument : MutationArgument
    {
        public long IsnPrj { get; set; }
    }
}
