/*
 * Asks the right adapter whether the caller holds right UserRNRightId of kind
 * AuthorizationRightKindA; the partner controller's version 1.0 writes depend on this check.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Lanlavik.PV.Shared;

namespace Lanlavik.PV.Consent
{
    internal static class SharedFunctions
    {
        internal const string UserRNRightId = "13";

        internal static async Task<bool> IsUserRNRight(IRightAdapter rightAdapter)
        {
            var parametersUserRight = new List<HasRightParameter>()
            {
                new HasRightParameter
                {
                    RightId = UserRNRightId,
                    RightKind = Data.AuthorizationRightKindB.AuthorizationRightKindA
                },
            };

            var userRight = await rightAdapter.GetRightsAsync(parametersUserRight);

            // The answer is read back by the same id string that was requested, so the adapter's
            // result must contain that key.
            return userRight[UserRNRightId];
        }
    }
}
