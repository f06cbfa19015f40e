/*
 * Mutation input made of Oper, DueDocgroup, a year, an OrderNum and an optional FreeNum string;
 * the two long fields are 0 when omitted.
 */
using Briraria.Platform.GraphQL.Services.Mutations;

namespace Briraria.Delo.GraphQL.Module.Custom.GraphQLMutationArguments
{
    public class ReturnPrjNumArgument : MutationArgument
    {
        public string? Oper { get; set; }

        public string? DueDocgroup { get; set; }

        /// <summary>
        /// Год уничтожения.
        /// </summary>
        public long Year { get; set; }

        public long OrderNum { get; set; }

        public string? FreeNum { get; set; }
    }
}
