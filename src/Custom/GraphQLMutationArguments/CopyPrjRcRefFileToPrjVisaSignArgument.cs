/*
 * Carries a mutation's input: one IsnPrjVisaSign value and a list of numeric Ids.
 */
using Briraria.Platform.GraphQL.Services.Mutations;

namespace Briraria.Delo.GraphQL.Module.Custom.GraphQLMutationArguments
{
    public class CopyPrjRcRefFileToPrjVisaSignArgument:MutationArgument
    {
        public long IsnPrjVisaSign { get; set; }
        /// <summary>
        /// Defaults to null, and nothing here checks for a missing or empty array.
        /// </summary>
        public long[] Ids { get; set; }
    }
}
