/*
 * Mutation input with a document ISN, an optional Reason and a ReturnNum flag, none given
 * defaults.
 */
using Briraria.Platform.GraphQL.Services.Mutations;

namespace Briraria.Delo.GraphQL.Module.Custom.GraphQLMutationArguments
{
    public class EndRcArgument : MutationArgument
    {
        public long IsnDoc { get; set; }
        public string? Reason { get; set; }
        public bool ReturnNum { get; set; }
    }
}
