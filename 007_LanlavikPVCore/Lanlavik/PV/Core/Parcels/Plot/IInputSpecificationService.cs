/*
 * Defines the contract for plot specifications. It covers add, delete, filtered load and update by
 * SpecificationInfoLevel, linking and unlinking a specification with a collab platform through a
 * subscription code, consent handling per farm group, farm deletion, SIRET updates and AMP
 * subscriber lookup.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot.Specification;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Contrat du service InputSpecificationService
    /// </summary>
    public interface IInputSpecificationService
    {
        BusinessResult AddSpecifications(SpecificationCollection specifications);

        BusinessResult DeleteSpecifications(HashSet<Guid> specificationIds);

        BusinessResult<SpecificationCollection> LoadSpecifications(SpecificationFilter specificationFilter, SpecificationInfoLevel infoLevel);

        BusinessResult UpdateSpecifications(SpecificationCollection specifications, SpecificationInfoLevel infoLevel);

        BusinessResult RemoveCollabPlatformLink(Common.Parcels.Plot.Specification.Specification specification, string subscriptionCode);

        BusinessResult<CollabPlatform> LinkToCollabPlatform(Common.Parcels.Plot.Specification.Specification specification, string subscriptionCode);

        BusinessResult<List<string>> ManageConsentCollabPlatform(CollabPlatform collabPlatform, Guid farmGroupId);

        /// <summary>
        /// void, with both the BusinessResult and the ConnectBase supplied by the caller. Errors
        /// land in the passed result, and the work runs on the caller's connection.
        /// </summary>
        void ManageConsentOnFarm(Guid farmGroupId, string siret, string farmName, bool consent, BusinessResult businessResult, ConnectBase connect);

        BusinessResult DeleteFarms(List<Guid> farmIds);

        /// <summary>
        /// Takes both the old and the new SIRET along with the caller's ConnectBase.
        /// </summary>
        BusinessResult UpdateNationalIdentification(Guid farmGroupId, string farmName, string oldSiret, string newSiret, ConnectBase connect);

        BusinessResult ManageConsentOnMerging(HashSet<Guid> farmGroupsIdsSource, Guid farmGroupIdDest);

        /// <summary>
        /// Returns a string in the BusinessResult and sets the subscriber count through out.
        /// </summary>
        BusinessResult<string> GetAMPSubscribers(Guid specificationId, out int ampSubscribersCount);
    }
}
