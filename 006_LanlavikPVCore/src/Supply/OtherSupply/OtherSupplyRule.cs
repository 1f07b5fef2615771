using System;

using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.OtherSupply;
using OtherSupplies = Lanlavik.PV.Common.Supply.OtherSupply;

namespace Lanlavik.PV.Core.Supply.OtherSupply
{
    /// <summary>
    ///  Règle métier des autres apports.
    /// </summary>
    public class OtherSupplyRule : SupplyRule<OtherSupplies.OtherSupply>
    {
        /// <summary>
        /// Initialisation des <b>valeurs par défaut</b> de otherSupply.
        /// </summary>
        /// <param name="otherSupply">L'autre apport à initialiser</param>
        /// <param name="unitId">L'unité de l'apport.</param>
        /// <param name="supplyKindId">Le <see cref="Common.Supply.SupplyKindCodes">genre</see> de l'apport.</param>
        /// <param name="farmGroupId">L'identifiant du groupe ferme.Peut être nul </param>
        public void InitializeDefaultValues(OtherSupplies.OtherSupply otherSupply, int? supplyKindId, Guid? unitId, Guid? farmGroupId)
        {
            ParameterHelper.CheckNullParameter(otherSupply, "otherSupply");
            // Every call assigns a new identifier, so it is meant for a new supply.
            otherSupply.Id = Guid.NewGuid();
            // An empty Guid is treated like null: the supply then belongs to no farm group.
            if (farmGroupId != null && farmGroupId != Guid.Empty)
            {
                otherSupply.OtherSupplyDescription.FarmGroupId = farmGroupId;
            }
            else
            {
                otherSupply.OtherSupplyDescription.FarmGroupId = null;
            }

            // les informations optionnelles
            if (unitId != null)
            {
                // Optional values: a null argument leaves the current value unchanged.
                otherSupply.SupplyDescription.UnitId = unitId.Value;
            }

            if (supplyKindId != null)
            {
                otherSupply.SupplyDescription.SupplyKindId = supplyKindId.Value;
            }
            // Visibility is always reset to visible, whatever the supply held before.
            otherSupply.SupplyDescription.IsVisible = (short)SupplyDescription.VisibilityKinds.Visible;
        }

        #region Contrôles métier

        /// <summary>
        /// Vérifier toutes les données obligatoires.
        /// Vérifier que l'autre apport n'est pas null
        /// Vérifier que aucun des attributs marqués 'Required" n'est null.
        /// </summary>
        /// <param name="otherSupply">L'autre apport dont il faut vérifier les données obligatoires.</param>
        /// <returns>Résultat contenant les violations éventuelles.</returns>
        public BusinessResult CheckOtherSupply(OtherSupplies.OtherSupply otherSupply)
        {
            ParameterHelper.CheckNullParameter(otherSupply, "otherSupply");

            // Only the required-field rules apply here; there is no further consistency check for
            // other supplies.
            return CheckRequiredFields(otherSupply);
        }

        #endregion
    }
}
