/*
 * Assigns each planted-grape area a legend aspect and label from its claim, looked up in Claims by
 * the optional ClaimId. GetAspectId checks in a set order: no claim id gives the default aspect,
 * then an empty map object id gives Guid.Empty, then the claim's aspect is used unless its id is
 * Guid.Empty. GetLabel ignores the map object id.
 */
using System;
using System.Collections.Generic;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.List.Claim;
using Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape;

namespace Lanlavik.PV.Core.Map.Representation.Legend.Plot
{
    public class ClaimPlantedGrapeLegendMaker : PlantedGrapeLegendMaker
    {
        #region Properties

        /// <summary>
        ///     Gets or sets the claims.
        /// </summary>
        /// <value>The claims.</value>
        public Dictionary<Guid, LookupClaim> Claims { get; set; }
        #endregion

        protected override Guid GetAspectId(PlantedGrapeView inputItem)
        {
            if (!inputItem.ClaimId.HasValue)
                return DefaultAspectId;

            // Only reached with a claim id, so an item lacking a map object returns Guid.Empty
            // rather than the default aspect.
            if (GuidHelper.IsNullOrEmpty(inputItem.MapObjectId))
                return Guid.Empty;

            LookupClaim claim = null;

            if (inputItem.ClaimId.HasValue)
            {
                Claims.TryGetValue(inputItem.ClaimId.Value, out claim);
            }

            if (claim != null && !GuidHelper.IsEqual(claim.Aspect.Id, Guid.Empty))
                return claim.Aspect.Id;

            return DefaultAspectId;
        }

        protected override string GetLabel(PlantedGrapeView inputItem)
        {
            if (!inputItem.ClaimId.HasValue)
                return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlantedGrapeForm.WithoutClaim");

            LookupClaim claim = null;

            if (inputItem.ClaimId.HasValue)
            {
                Claims.TryGetValue(inputItem.ClaimId.Value, out claim);
            }

            if (claim == null)
                return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlantedGrapeForm.WithoutClaim");

            return claim.Name;
        }
    }
}
