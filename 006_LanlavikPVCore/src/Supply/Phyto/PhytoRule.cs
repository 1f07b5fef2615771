using System;
using System.Collections.Generic;

using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.ZNT;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Phyto;

namespace Lanlavik.PV.Core.Supply.Phyto
{
    /// <summary>
    ///  Règle métier des phytos.
    /// </summary>
    public class PhytoRule : SupplyRule<Common.Supply.Phyto.Phyto>
    {
        /// <summary>
        /// Initialisation des <b>valeurs par défaut</b> de la recette.
        /// </summary>
        /// <param name="phyto">Le phyto à initialiser.</param>
        /// <param name="unitId">L'unité de l'apport.</param>
        /// <param name="supplyKindId">Le <see cref="Common.Supply.SupplyKindCodes">genre</see> de l'apport.</param>
        /// <param name="imageId">L'identifiant de l'image de l'apport.</param>
        public void InitializeDefaultValues(Common.Supply.Phyto.Phyto phyto, Guid? unitId, int? supplyKindId, Guid? imageId)
        {
            if (phyto == null)
            {
                phyto = new Common.Supply.Phyto.Phyto();
            }

            // Every call assigns a fresh identifier, so running this on an already saved phyto
            // gives it a new identity.
            phyto.Id = Guid.NewGuid();
            phyto.SupplyDescription.IsVisible = (short)Common.Supply.SupplyDescription.VisibilityKinds.Visible;

            // les informations optionnelles
            if (unitId != null)
            {
                phyto.SupplyDescription.UnitId = unitId.Value;
            }

            if (supplyKindId != null)
            {
                phyto.SupplyDescription.SupplyKindId = supplyKindId.Value;
            }

            if (imageId != null)
            {
                phyto.SupplyDescription.ImageId = imageId.Value;
            }

            // Toxicity, uses and compositions are replaced with empty objects, so any content the
            // phyto already held is dropped.
            phyto.ToxicityDescription = new ToxicityDescription();

            phyto.PhytoUses = new PhytoUseCollection();
            phyto.PhytoCompositions = new PhytoCompositionCollection();
        }

        #region Données optionnelles
        /// <summary>
        /// Initialisation des <b>valeurs par défaut</b> de l'usage.
        /// </summary>
        /// <param name="phytoUseToAdd">Usage à initialiser</param>
        /// <param name="phyto">Phyto de l'usage.</param>
        /// <param name="denominatorUnitId">L'unité de dose de l'usage (UnitPerSurface).</param>
        /// <param name="phytoUseSupportId">Culture associée à l'utilisation du phyto.</param>
        /// <param name="phytoUseTargetId">Ravageur associé à l'utilisation du phyto.</param>
        public static BusinessResult<PhytoUse> InitializePhytoUse(PhytoUse phytoUseToAdd, Common.Supply.Supply phyto, Guid denominatorUnitId, Guid phytoUseSupportId, Guid phytoUseTargetId)
        {
            // All arguments are checked before the use is modified, so a failing check leaves
            // phytoUseToAdd untouched.
            ParameterHelper.CheckNullParameter(phytoUseToAdd, "phytoUseToAdd");
            ParameterHelper.CheckNullParameter(phyto, "phyto");
            ParameterHelper.CheckNullParameter(denominatorUnitId, "denominatorUnitId");
            ParameterHelper.CheckNullParameter(phytoUseSupportId, "phytoUseSupportId");
            ParameterHelper.CheckNullParameter(phytoUseTargetId, "phytoUseTargetId");

            BusinessResult<PhytoUse> businessResult = new BusinessResult<PhytoUse>();
            PhytoUse phytoUse = phytoUseToAdd;
            // The use always gets a new identifier and is attached to the given supply through
            // PhytoId.
            phytoUse.Id = Guid.NewGuid();
            phytoUse.PhytoId = phyto.Id;
            phytoUse.DenominatorUnitId = denominatorUnitId;

            // Support kind is always crop and target kind is always pest target; only the
            // identifiers come from the arguments.
            phytoUse.PhytoUseSupportKind = PhytoUseSupportKinds.LookupPhytoUseSupportCrop;
            phytoUse.PhytoUseSupportId = phytoUseSupportId;
            phytoUse.PhytoUseTargetKind = PhytoUseTargetKinds.Target;
            phytoUse.PhytoUseTargetId = phytoUseTargetId;
            // Approved dose starts at zero. Until it is set, any minimal dose above zero fails
            // CheckPhytoUseMinimalDose, for example 0.5 > 0.0.
            phytoUse.ApprovedDose = 0.0m;

            // valeurs par défaut
            phytoUse.IsZNTResidentExempted = false;
            // A DVP class of 0 makes CheckZntAquaDvpConsistency skip the drift check.
            phytoUse.DVPKindId = 0;

            // The passed instance is changed in place and returned as the result value, with no
            // violations.
            businessResult.Value = phytoUse;

            return businessResult;
        }

        /// <summary>
        /// Initialise une utilisation pour l'import lorsque le phyto n'en contient aucune :
        /// la valeur du résultat est null si le phyto contient déjà au moins 1 utilisation.
        /// </summary>
        /// <param name="phyto">Le phyto devant contenir la nouvelle utilisation.</param>
        /// <param name="denominatorUnitId">L'identifiant de l'unité du dénominateur de la dose d'emploi.</param>
        /// <param name="phytoUseSupportId">L'identifiant de la culture associée à l'utilisation.</param>
        /// <param name="phytoUseTargetId">L'identifiant du ravageur associé à l'utilisation.</param>
        public static BusinessResult<PhytoUse> CheckPhytoUseForImport(Common.Supply.Phyto.Phyto phyto, Guid denominatorUnitId, Guid phytoUseSupportId, Guid phytoUseTargetId)
        {
            BusinessResult<PhytoUse> businessResult = new BusinessResult<PhytoUse>();
            PhytoUse phytoUse;
            // A use is only created when the list is empty. Otherwise the result has a null Value
            // and no violations. PhytoUses must not be null.
            if (phyto.PhytoUses.Count == 0)
            {
                businessResult = InitializePhytoUse(new PhytoUse(), phyto, denominatorUnitId, phytoUseSupportId, phytoUseTargetId);
                if (businessResult.IsSuccess)
                {
                    phytoUse = businessResult.Value;
                }
            }

            return businessResult;
        }
        #endregion

        #region Contrôles métier

        /// <summary>
        /// Vérifier toutes les données obligatoires.
        /// Vérifier que la phyto n'est pas null
        /// Vérifier que aucun des attributs marqués 'Required" n'est null.
        /// </summary>
        /// <param name="phyto">Le Phyto dont il faut vérifier les données obligatoires.</param>
        /// <returns>Résultat contenant les violations éventuelles.</returns>
        public BusinessResult CheckPhytoRequiredFields(Common.Supply.Phyto.Phyto phyto)
        {
            // Both the phyto and its description must be non-null before the base required-field
            // check runs.
            ParameterHelper.CheckNullParameter(phyto, "phyto");
            ParameterHelper.CheckNullParameter(phyto.SupplyDescription, "phyto.SupplyDescription");
            return base.CheckRequiredFields(phyto);
        }

        /// <summary>
        /// Vérifier que aucun des attributs marqués 'Required" pour une utilisation de phyto n'est null.
        /// </summary>
        /// <param name="phytoUse">L'utilisation du phyto à controler.</param>
        /// <returns>Résultat contenant les violations éventuelles.</returns>
        public static BusinessResult CheckRequiredPhytoUseFields(PhytoUse phytoUse)
        {
            ParameterHelper.CheckNullParameter(phytoUse, "phytoUse");

            BusinessResult result = new BusinessResult();

            // Culture associée
            if (phytoUse.PhytoUseSupportId.IsNullOrEmpty())
            {
                result.EntitiesRef[phytoUse].PropertiesRef["PhytoUseSupportId"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required,
                    BusinessViolationLevel.Error, "Core.Supply.Phyto.Message.PhytoUseCropRequired");
            }

            // Ravageur associé
            if (phytoUse.PhytoUseTargetId.IsNullOrEmpty())
            {
                result.EntitiesRef[phytoUse].PropertiesRef["PhytoUseTargetId"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required,
                    BusinessViolationLevel.Error, "Core.Supply.Phyto.Message.PhytoUseTargetRequired");
            }

            // Unité de référence
            if (phytoUse.DenominatorUnitId.IsNullOrEmpty())
            {
                result.EntitiesRef[phytoUse].PropertiesRef["DenominatorUnitId"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required,
                    BusinessViolationLevel.Error, "Core.Supply.Phyto.Message.PhytoUseDenominatorUnitRequired");
            }

            return result;
        }

        /// <summary>
        /// Vérifier la cohérence entre la Dose Mini et la Dose Approuvée
        /// </summary>
        /// <param name="phytoUse">l'utilisation du phyto à controler.</param>
        /// <returns>Résultat contenant les violations éventuelles.</returns>
        public static BusinessResult CheckPhytoUseMinimalDose(PhytoUse phytoUse)
        {
            BusinessResult businessResult = new BusinessResult();

            // A null minimal dose always passes, and equal doses pass. Minimal 2.0 against
            // approved 1.5 is an error; 1.5 against 1.5 is not.
            if (phytoUse.MinimalDose != null && phytoUse.MinimalDose > phytoUse.ApprovedDose)
            {
                businessResult.AddError(() => phytoUse.MinimalDose, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Supply.Phyto.Message.PhytoUseMinimalDoseConsistency");
            }

            return businessResult;
        }

        /// <summary>
        /// Vérifier la cohérence entre la distance ZNT ZNTAquaKindId et la classe DVP DVPKindId de l'utilistion du phytosanitaire.
        /// </summary>
        /// <param name="phytoUse">l'utilisation du phyto à controler.</param>
        /// <param name="zntAquas">Liste des critères ZNT aquatiques avec : clé : ZNTKindId valeur : ZNTKind</param>
        /// <param name="dvpKinds">Liste des classes DVP avec : clé : Le code DVP valeur : Les propriétés de la classe DVP</param>
        /// <returns>Résultat contenant les violations éventuelles.</returns>
        public static BusinessResult CheckZntAquaDvpConsistency(PhytoUse phytoUse,
            IReadOnlyDictionary<Guid, ZNTKind> zntAquas,
            IReadOnlyDictionary<int, LookupDvpKind> dvpKinds)
        {

            BusinessResult businessResult = new BusinessResult();
            // A null or zero DVP class means no drift class, so there is nothing to compare.
            if (phytoUse.DVPKindId.GetValueOrDefault() == 0)
            {
                return businessResult;
            }

            // A drift class without an aquatic buffer zone is inconsistent; the method returns at
            // once because there is no distance to compare.
            if (phytoUse.ZNTAquaKindId == null)
            {
                businessResult.EntitiesRef[phytoUse].PropertiesRef["DVPKindId"].Violations.Add(BusinessErrorKindsPV.FieldRef.Consistency,
                    BusinessViolationLevel.Error, "Core.Supply.Phyto.Message.PhytoUseZntAquaDvpConsistency");
                return businessResult;
            }

            // Both identifiers must be keys of the dictionaries; the indexer throws
            // KeyNotFoundException otherwise.
            var dvpDistance = dvpKinds[phytoUse.DVPKindId.Value].Distance;
            var zntDistance = zntAquas[phytoUse.ZNTAquaKindId.Value].Distance;

            // The drift class distance must not exceed the buffer zone distance. A DVP distance of
            // 20 against a ZNT distance of 5 fails; 5 against 20 passes, and so do equal
            // distances.
            if (dvpDistance > zntDistance)
            {
                businessResult.EntitiesRef[phytoUse].PropertiesRef["DVPKindId"].Violations.Add(BusinessErrorKindsPV.FieldRef.Consistency,
                    BusinessViolationLevel.Error, "Core.Supply.Phyto.Message.PhytoUseZntAquaDvpConsistency");
            }

            return businessResult;
        }

        /// <summary>
        /// Vérifier l'unicité d'une utilisation à controler.
        /// </summary>
        /// <param name="phyto">Le Phyto dont il faut vérifier l'unicité des utilisations.</param>
        /// <param name="phytoUse">l'utilisation du phyto à controler.</param>
        /// <param name="phytoName">le nom du Phyto.</param>
        /// <param name="cropName">le nom de la culture en cours d'utilisation .</param>
        /// <param name="targetName">le nom du ravageur en cours d'utilisation .</param>
        /// <param name="treatmentKindName">le nom du type de traitement .</param>
        /// <returns>Résultat contenant les violations éventuelles.</returns>
        public static BusinessResult CheckPhytoUseUnicity(PhytoUse phytoUse, Common.Supply.Phyto.Phyto phyto,
            string phytoName, string cropName, string targetName, string treatmentKindName)
        {
            BusinessResult businessResult = new BusinessResult();

            // A duplicate has the same crop, phyto, target and treatment kind. Excluding the same
            // Id keeps a use from matching itself when it is edited inside the collection. Two
            // null treatment kinds count as equal.
            if (phyto.PhytoUses.FindIndex(use =>
                   use.PhytoUseSupportId == phytoUse.PhytoUseSupportId &&
                   use.PhytoId == phytoUse.PhytoId &&
                   use.PhytoUseTargetId == phytoUse.PhytoUseTargetId &&
                   use.TreatmentKindId == phytoUse.TreatmentKindId &&
                   use.Id != phytoUse.Id) >= 0)
            {
                // The same violation is attached to all three key fields so each of them shows the
                // error. targetName, treatmentKindName and cropName must be non-null; phytoName
                // may be null.
                businessResult.EntitiesRef[phytoUse].PropertiesRef["PhytoUseSupportId"].Violations.Add(BusinessErrorKindsPV.FieldRef.Unicity,
                    BusinessViolationLevel.Error, "Core.Supply.Phyto.Message.PhytoUseUnicity", targetName.Trim(), treatmentKindName.Trim(), cropName.Trim(), phytoName?.Trim());

                businessResult.EntitiesRef[phytoUse].PropertiesRef["TreatmentKindId"].Violations.Add(BusinessErrorKindsPV.FieldRef.Unicity,
                   BusinessViolationLevel.Error, "Core.Supply.Phyto.Message.PhytoUseUnicity", targetName.Trim(), treatmentKindName.Trim(), cropName.Trim(), phytoName?.Trim());

                businessResult.EntitiesRef[phytoUse].PropertiesRef["PhytoUseTargetId"].Violations.Add(BusinessErrorKindsPV.FieldRef.Unicity,
                   BusinessViolationLevel.Error, "Core.Supply.Phyto.Message.PhytoUseUnicity", targetName.Trim(), treatmentKindName.Trim(), cropName.Trim(), phytoName?.Trim());
            }

            return businessResult;
        }

        /// <summary>
        /// Retourne le nom du phyto en cas de phyto verrouillé
        /// </summary>
        /// <param name="phytoName">Le nom de l'article pour l'import</param>
        /// <param name="phytoRef">L'article de technique du site</param>
        public static BusinessResult<string> CheckLockedPhytoName(string phytoName, Common.Supply.Supply phytoRef)
        {
            BusinessResult<string> businessResult = new BusinessResult<string> { Value = phytoName };
            // Names are compared trimmed and case-insensitively. Both names and the suffix
            // resource must be non-null.
            string existingtPhytoName = phytoRef.SupplyDescription.Name.Trim().ToUpperInvariant();
            string importPhytoName = phytoName.Trim().ToUpperInvariant();
            string suffixeOld = ApplicationResources.Instance.GetString("Core.Supply.Phyto.InputPhytoForm.PhytoOldSuffix");
            // The suffix is added only when the names differ, the imported name lacks the suffix
            // and the existing name already carries it. With an existing "A <suffix>" and an
            // import "B", the result is "B <suffix>". The original casing of the imported name is
            // kept, trimmed.
            if (importPhytoName != existingtPhytoName &&
                !importPhytoName.Contains(suffixeOld.ToUpperInvariant()) &&
                existingtPhytoName.Contains(suffixeOld.ToUpperInvariant()))
            {
                // Le nouveau phyto vient remplacer un phyto existant : ajout de "(Ancien)" après le nom.
                businessResult.Value = phytoName.Trim() + " " + suffixeOld;
            }

            return businessResult;
        }
        #endregion

    }
}
