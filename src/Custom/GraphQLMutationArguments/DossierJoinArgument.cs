/*
 * Mutation input naming one dossier by IsnDossier plus an array of other dossier ISNs for the
 * join.
 */
using Briraria.Platform.GraphQL.Services.Mutations;

namespace Briraria.Delo.GraphQL.Module.Custom.GraphQLMutationArguments
{
    public class DossierJoinArgument : MutationArgument
    {
        public long IsnDossier { get; set; }
        public long[] IsnDossiersForJoin { get; set; }
    }
}
