using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.Rights;
namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Contient les methodes de controle ou d'initialisation en rapport avec l'entité ActiveSubstanceRestriction.
    /// </summary>
    public static class ActiveSubstanceRestrictionRule
    {
        #region methodes statiques

        /// <summary>
        /// Vérifie si les substances actives sont renseignées.
        /// </summary>
        /// <param name="activeSubstanceRestriction">la restriction de substances actives à contrôler.</param>	
        public static BusinessResult CheckActiveSubstance(ActiveSubstanceRestriction activeSubstanceRestriction)
        {
            ParameterHelper.CheckNullParameter(activeSubstanceRestriction, "activeSubstanceRestriction");

            BusinessResult businessResult = new BusinessResult();
            // Both a null list and an empty list count as missing, and the error is raised on the
            // names property shown to the user.
            if (activeSubstanceRestriction.ActiveSubstanceIds == null || activeSubstanceRestriction.ActiveSubstanceIds.Count == 0)
            {
                businessResult.AddError(() => activeSubstanceRestriction.ActiveSubstanceNames, BusinessErrorKindsPV.FieldRef.Required, "Core.Parcels.Plot.InputSpecification.Message.ActiveSubstanceRequired");
            }
            return businessResult;
        }

        /// <summary>
        /// Initialise les valeur par defaut a partir de la restriction et de l'id du cahier de charge.
        /// </summary>
        /// <param name="activeSubstanceRestriction">la restriction de substances actives à initialiser.</param>
        /// <param name="specificationId">l'id du cahier des charges.</param>
        public static void InitializeActiveSubstanceRestrictionDefaultValues(ActiveSubstanceRestriction activeSubstanceRestriction, Guid specificationId)
        {
            ParameterHelper.CheckNullParameter(activeSubstanceRestriction, "activeSubstanceRestriction");
            ParameterHelper.CheckNullParameter(specificationId, "specificationId");
            // A new empty list is assigned, so any substances set earlier are dropped and the
            // required check above will fail until one is added.
            activeSubstanceRestriction.ActiveSubstanceIds = new List<Guid>();
            // Each call creates a fresh Id, so calling this again on a saved restriction gives it
            // a new identity.
            activeSubstanceRestriction.Id = Guid.NewGuid();
            activeSubstanceRestriction.SpecificationId = specificationId;
        }

        #endregion
    }
}
