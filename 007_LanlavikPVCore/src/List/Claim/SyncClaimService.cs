using System;
using Lanlavik.Data;
using Lanlavik.PV.Common.List.Claim;
using Lanlavik.PV.Core.List.Claim;
using Lanlavik.PV.Sync;
using System.Collections.Generic;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Core.List.Claim
{
    /// <summary>
    /// Classe service d'un module de synchronisation pour les revendications.
    /// </summary>
    public class SyncClaimService : SyncPCServiceBase<Lanlavik.PV.Common.List.Claim.Claim, ClaimCollection, ClaimFilter>, ISyncClaimService
    {
        /// <summary>
        /// Name of the table.
        /// </summary>
        protected override string TableName
        {
            get
            {
                return "PV.Claim";
            }
        }

        /// <summary>
        /// Key of the table.
        /// </summary>
        protected override string TableKey
        {
            get
            {
                return "Id";
            }
        }

        /// <summary>
        /// Load the entities
        /// </summary>
        /// <param name="filter">filter</param>
        /// <returns>Loaded entities</returns>
        protected override BusinessResult<ClaimCollection> LoadEntities(Common.List.Claim.ClaimFilter filter)
        {
            BusinessResult<ClaimCollection> result = new BusinessResult<ClaimCollection>();
            BusinessResult businessResult = new BusinessResult();

            // A null connection is passed, and any errors are merged into the returned result.
            result.Value = ClaimDalService.LoadClaims(filter, null, businessResult);
            result.Merge(businessResult);

            return result;
        }

        /// <summary>
        /// Add the entities in the database
        /// </summary>
        /// <param name="addedEntities">Added entities</param>
        /// <param name="filter">filter</param>
        /// <returns>Result of the operation</returns>
        protected override BusinessResult AddEntities(Common.List.Claim.ClaimCollection addedEntities, Common.List.Claim.ClaimFilter filter)
        {
            BusinessResult result = new BusinessResult();

            // This path skips the rule checks and writes the entities directly. Aspect handling is
            // the same as for adds, so a new random aspect is created unless the incoming aspect
            // has an empty Id.
            ClaimDalService.AddClaims(filter, addedEntities, result);

            return result;
        }

        /// <summary>
        /// Update the entities in the database
        /// </summary>
        /// <param name="updatedEntities">Udpated entities</param>
        /// <param name="filter">filter</param>
        /// <returns>Result of the operation</returns>
        protected override BusinessResult UpdateEntities(Common.List.Claim.ClaimCollection updatedEntities, Common.List.Claim.ClaimFilter filter)
        {
            BusinessResult result = new BusinessResult();

            ClaimDalService.UpdateClaims(filter, updatedEntities, result);

            return result;
        }

        /// <summary>
        /// Delete the entities in the database
        /// </summary>
        /// <param name="deletedEntityIds">Deleted entities ids</param>
        /// <param name="filter">Filter</param>
        /// <returns>Result of the operation</returns>
        protected override BusinessResult DeleteEntities(List<Guid> deletedEntityIds, Common.List.Claim.ClaimFilter filter)
        {
            BusinessResult result = new BusinessResult();

            // Deletions made through synchronisation follow the same rule of hiding used claims,
            // and their UsingError entries appear in the result.
            ClaimDalService.DeleteClaims(filter, deletedEntityIds, result);

            return result;
        }
    }
}
