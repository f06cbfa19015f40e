/*
 * Carries a mutation's inputs: a document ISN, an optional Reason text, the ReturnNum and RegMode
 * switches and an optional SpecMode string.
 */
using Briraria.Platform.GraphQL.Services.Mutations;

namespace Briraria.Delo.GraphQL.Module.Custom.GraphQLMutationArguments
{
    public class DelDocRcArgument : MutationArgument
    {
        public long IsnDoc { get; set; }
        public string? Reason { get; set; }
        public bool ReturnNum { get; set; }
        public string? SpecMode { get; set; }
        public bool RegMode { get; set; }
    }
}
