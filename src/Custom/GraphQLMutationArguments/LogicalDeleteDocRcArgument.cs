/*
 * Mutation input like DelDocRcArgument but without ReturnNum; here Reason is declared as a
 * non-nullable string.
 */
using Briraria.Platform.GraphQL.Services.Mutations;

namespace Briraria.Delo.GraphQL.Module.Custom.GraphQLMutationArguments
{
    public class LogicalDeleteDocRcArgument : MutationArgument
    {
        public long IsnDoc { get; set; }
        public string Reason { get; set; }
        public string? SpecMode { get; set; }
        public bool RegMode { get; set; }
    }
}
