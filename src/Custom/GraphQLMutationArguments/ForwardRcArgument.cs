/*
 * Mutation input with lower-case property names; marked and vcMode are non-nullable strings
 * without defaults, so they stay null unless supplied.
 */
using Briraria.Platform.GraphQL.Services.Mutations;

namespace Briraria.Delo.GraphQL.Module.Custom.GraphQLMutationArguments
{
    public class ForwardRcArgument : MutationArgument
    {
        public string? dueCard { get; set; }
        public long isnCabinet { get; set; }
        public string marked { get; set; }
        public string vcMode { get; set; }
        public string? ClassifIds { get; set; }
        public long? inRcRegMode { get; set; }
    }
}
