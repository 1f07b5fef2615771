using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.Claim;

namespace Lanlavik.PV.Core.List.Claim
{
    /// <summary>
    /// InputClaim business service layer.
    /// </summary>
    public class InputClaimService : Lanlavik.ServiceModel.ServiceBase, IInputClaimService
    {
        /// <summary>
        /// Méthode permettant d'ajouter des claims.
        /// </summary>
        /// <param name="claims">Claim collection to add.</param>
        /// <returns>Operation result.</returns>
        public BusinessResult AddClaims(ClaimCollection claims)
        {
            // A default filter is used, so writes go through the non-synchronisation path.
            var claimFilter = new ClaimFilter();

            var businessResult = new BusinessResult();

            // - Check business rules (unicity...).
            ClaimRuleService.CheckClaims(claims, businessResult);

            // Nothing is written when the rule check records any violation.
            if (!businessResult.HasViolations())
            {
                ClaimDalService.AddClaims(claimFilter, claims, businessResult);
            }

            return businessResult;
        }

        /// <summary>
        /// Méthode permettant de supprimer des claims.
        /// </summary>
        /// <param name="claimIds">Identifiant of claim collection to delete.</param>
        /// <returns>Operation result.</returns>
        public BusinessResult DeleteClaims(List<System.Guid> claimIds)
        {
            var claimFilter = new ClaimFilter();

            var businessResult = new BusinessResult();

            // No rule check runs here. Claims that are in use are hidden, and their UsingError
            // entries are returned alongside the deletion of the unused ones.
            ClaimDalService.DeleteClaims(claimFilter, claimIds, businessResult);

            return businessResult;
        }

        /// <summary>
        /// Méthode permettant de charger une collection de claims.
        /// </summary>
        /// <param name="claimFilter">Filtre de requête</param>
        /// <param name="connect">Class contenant les paramètres de connection à la BD</param>     
        /// <returns>Résultat de la transaction.</returns>
        public BusinessResult<ClaimCollection> LoadClaims(ClaimFilter claimFilter, ConnectBase connect)
        {
            var claimsResult = new BusinessResult<ClaimCollection>();

            // The same result object gathers the load errors and carries the loaded collection.
            claimsResult.Value = ClaimDalService.LoadClaims(claimFilter, connect, claimsResult);

            return claimsResult;
        }

        /// <summary>
        /// Méthode permettant de mettre à jour des claims.
        /// </summary>
        /// <param name="claims">Claim collection to update.</param>
        /// <returns>Operation result.</returns>
        public BusinessResult UpdateClaims(ClaimCollection claims)
        {
            var claimFilter = new ClaimFilter();

            var businessResult = new BusinessResult();

            // - Check business rules.
            ClaimRuleService.CheckClaims(claims, businessResult);

            // Updates use the same unicity check as adds, and the claim's own row is excluded from
            // the database check through its Id.
            if (!businessResult.HasViolations())
            {
                ClaimDalService.UpdateClaims(claimFilter, claims, businessResult);
            }

            return businessResult;
        }
    }
}
