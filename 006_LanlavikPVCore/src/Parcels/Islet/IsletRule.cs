using Lanlavik.Data;
using Lanlavik.IC.Common;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Engine;
using Lanlavik.Rights;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
namespace Lanlavik.PV.Core.Parcels.Islet
{
    /// <summary>
    ///	Cette classe fournit un ensemble de methodes publiques permettant d'effectuer les vérifications
    ///	de cohérence et l'initialisation pour un ensemble de parcelles.
    /// </summary>
    public class IsletRule
    {
        /// <summary>
        /// Récupère le code unifié des parcelles
        /// </summary>
        /// <param name="islet">Parcelle</param>
        /// <param name="useANCode">Indique si on doit utilisé le code AN</param>
        /// <returns>Le code de la parcelle</returns>
        public static string GetUnifiedCode(Lanlavik.PV.Common.Parcels.Islet.Islet islet, bool useANCode)
        {
            // When the anonymised code is used, it is returned as stored, so a null ANCode gives
            // null here, not an empty string.
            if (useANCode)
            {
                return islet.ANCode;
            }
            if (!islet.Code.HasValue)
            {
                return string.Empty;
            }
            // Invariant culture keeps the number free of culture-specific formatting, so the same
            // islet always yields the same code text.
            return islet.Code.Value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Indique si il faut remplir le code
        /// </summary>
        /// <param name="islet">Islet</param>
        /// <returns>Retourne true si il faut remplir le code, false sinon</returns>
        public static bool NeedCode(Lanlavik.PV.Common.Parcels.Islet.Islet islet)
        {
            // A missing code counts as zero, so null, zero and negative codes all report that a
            // code must be filled in.
            return islet.Code.GetValueOrDefault() <= 0;
        }

        /// <summary>
        /// Indique si il faut remplir le code anonymisé
        /// </summary>
        /// <param name="islet">Islet</param>
        /// <returns>Retourne true si il faut remplir le code anonymisé, false sinon</returns>
        public static bool NeedANCode(Lanlavik.PV.Common.Parcels.Islet.Islet islet)
        {
            return string.IsNullOrEmpty(islet.ANCode);
        }

        /// <summary>
        /// Ajoute un <see cref="BusinessViolation">BusinessViolation</see> dans <i>businessResult</i>
        /// pour chaque champ obligatoire de <i>islet</i> qui aurait une valeur nulle ou vide.
        /// </summary>
        /// <param name="islet">
        /// <see cref="Lanlavik.PV.Common.Parcels.Islet.Islet">Islet</see> à contrôler.
        /// </param>
        /// <param name="isANCodeRequired">true si le code anonymisé est obligatoire, false sinon</param>
        /// <param name="businessResult">
        /// <see cref="BusinessViolation">BusinessViolations</see> détectées.
        /// </param>
        public void CheckRequiredFields(Lanlavik.PV.Common.Parcels.Islet.Islet islet, bool isANCodeRequired, BusinessResult businessResult)
        {
            if (isANCodeRequired)
            {
                if (string.IsNullOrEmpty(islet.ANCode))
                {
                    businessResult.EntitiesRef[islet].PropertiesRef["ANCode"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Error, "Core.Parcels.Islet.Message.IsletCodeRequired");
                }
            }
            else
            {
                int? code = islet.Code;
                // A null code and a code of zero are treated alike as missing; only a negative
                // code reaches the positive-value check below.
                if ((code.GetValueOrDefault() == 0 && code.HasValue) || !islet.Code.HasValue)
                {
                    // Traces and islets get different messages for the same missing-code rule.
                    if (islet.PVIsletKind == PVIsletKinds.Trace)
                    {
                        businessResult.EntitiesRef[islet].PropertiesRef["Code"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Error, "Core.Parcels.Islet.Message.TraceCodeRequired");
                    }
                    else
                    {
                        businessResult.EntitiesRef[islet].PropertiesRef["Code"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Error, "Core.Parcels.Islet.Message.IsletCodeRequired");
                    }
                }
                else
                {
                    int? code2 = islet.Code;
                    if (code2.HasValue)
                    {
                        code2 = islet.Code;
                        if (code2.GetValueOrDefault() < 0 && code2.HasValue)
                        {
                            businessResult.EntitiesRef[islet].PropertiesRef["Code"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Error, "Core.Parcels.Islet.Message.IsletCodeMustBePositive");
                        }
                    }
                }
            }
            // The farm and city checks run whichever code mode applies, so one call can add
            // several violations for the same islet.
            if (GuidHelper.IsNullOrEmpty(islet.FarmId))
            {
                businessResult.EntitiesRef[islet].PropertiesRef["FarmId"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Error, "Core.Parcels.Islet.Message.IsletFarmRequired");
            }
            if (string.IsNullOrEmpty(islet.CityId))
            {
                businessResult.EntitiesRef[islet].PropertiesRef["CityId"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Error, "Core.Parcels.Islet.Message.IsletCityRequired");
            }
        }

        /// <summary>
        /// Initialiser les valeurs par défaut de l'îlot
        /// </summary>
        /// <param name="newIslet">Nouvelle îlot</param>
        /// <param name="farmId">Identifiant de l'exploitation</param>
        /// <param name="harvestYearId">Identifiant de la campagne</param>
        /// <param name="cityId">Code INSEE de la commune</param>
        /// <param name="imageId">Identifiant de l'image</param>
        /// <param name="pVIsletKind">Type d'îlot</param>
        public void InitializeDefaultValues(Lanlavik.PV.Common.Parcels.Islet.Islet newIslet, Guid farmId, Guid harvestYearId, string cityId, Guid imageId, PVIsletKinds pVIsletKind)
        {
            newIslet.Id = Guid.NewGuid();
            newIslet.PVIsletKind = pVIsletKind;
            // Empty arguments leave the existing values in place instead of clearing them, which
            // lets callers pass Guid.Empty for "keep".
            if (!GuidHelper.IsNullOrEmpty(harvestYearId))
            {
                newIslet.HarvestYearId = harvestYearId;
            }
            if (!GuidHelper.IsNullOrEmpty(farmId))
            {
                newIslet.FarmId = farmId;
            }
            if (!string.IsNullOrEmpty(cityId))
            {
                newIslet.CityId = cityId;
            }
            if (!GuidHelper.IsNullOrEmpty(imageId))
            {
                newIslet.ImageId = imageId;
            }
            // Surfaces are reset on every call, so callers that need a surface must set it after
            // this method.
            newIslet.PlanSurface = null;
            newIslet.Surface = 0;
            // Traces never get the export flag; it keeps whatever value it already had.
            if (pVIsletKind != PVIsletKinds.Trace)
            {
                newIslet.IsModifiedToExportOnTelepac = false;
            }
        }

        /// <summary>
        /// Vérifier les îlots à fusionner
        /// </summary>
        /// <param name="islets">Liste des îlots</param>
        /// <param name="isMapMode">Mode dessin</param>
        /// <param name="businessResult">Business result</param>
        public static void CheckIsletsToMerge(IEnumerable<Lanlavik.PV.Common.Parcels.Islet.Islet> islets, bool isMapMode, BusinessResult businessResult)
        {
            // Outside map mode, merging is refused as soon as any islet already has a map object.
            if (!isMapMode && islets.Any((Lanlavik.PV.Common.Parcels.Islet.Islet selectedItem) => !GuidHelper.IsNullOrEmpty(selectedItem.MapObjectId)))
            {
                businessResult.Violations.Add(BusinessErrorKinds.Empty, BusinessViolationLevel.Error, "Core.Parcels.Islet.Message.MergeIsletsBoxModeError");
            }
            // All three checks run independently, so several merge errors can be reported
            // together.
            if (!(from item in islets
                select item.FarmId).AllEqual())
            {
                businessResult.Violations.Add(BusinessErrorKinds.Empty, BusinessViolationLevel.Error, "Core.Parcels.Islet.Message.MergeIsletsFarmError");
            }
            if (!(from item in islets
                select item.PVIsletKind).AllEqual())
            {
                businessResult.Violations.Add(BusinessErrorKinds.Empty, BusinessViolationLevel.Error, "Core.Parcels.Islet.Message.MergeIsletTraceError");
            }
        }

        /// <summary>
        /// Mettre à jour la nouvelle parcelle créé à partir de la fusion
        /// </summary>
        /// <param name="isletMerges">Liste des parcelles de la fusion</param>
        /// <param name="newIslet">Nouvelle parcelle</param>
        /// <param name="mapObjectId">Identifiant de la carte</param>
        public static void InitFromMerge(List<Lanlavik.PV.Common.Parcels.Islet.Islet> isletMerges, Lanlavik.PV.Common.Parcels.Islet.Islet newIslet, Guid mapObjectId)
        {
            // on récupère le numéro d'îlot ou de trace et l'objet carte de la parcelle la plus grand
            Lanlavik.PV.Common.Parcels.Islet.Islet maxSurfaceIslet = isletMerges.OrderByDescending((Lanlavik.PV.Common.Parcels.Islet.Islet islet) => islet.PlanSurface).First();
            // City is passed as empty so that the default step leaves CityId alone; it is copied
            // from the largest islet further down.
            new IsletRule().InitializeDefaultValues(newIslet, maxSurfaceIslet.FarmId, maxSurfaceIslet.HarvestYearId, string.Empty, maxSurfaceIslet.ImageId, maxSurfaceIslet.PVIsletKind);
            if (mapObjectId != Guid.Empty)
            {
                newIslet.MapObjectId = mapObjectId;
            }
            foreach (Lanlavik.PV.Common.Parcels.Islet.Islet islet in isletMerges)
            {
                if (!string.IsNullOrEmpty(islet.Comment))
                {
                    // Comments are joined in list order with a newline after each one, e.g. "a"
                    // and "b" give "a\nb\n".
                    newIslet.Comment = newIslet.Comment + islet.Comment + "\n";
                }
            }
            // The merged comment is cut to 500 characters, which can drop the end of the last
            // comments joined.
            if (!string.IsNullOrEmpty(newIslet.Comment) && newIslet.Comment.Length > 500)
            {
                newIslet.Comment = newIslet.Comment.Substring(0, 500);
            }
            newIslet.Code = maxSurfaceIslet.Code;
            newIslet.ANCode = maxSurfaceIslet.ANCode;
            newIslet.Name = maxSurfaceIslet.Name;
            // The surface is reset to 0 just above, so this is in effect the plain sum of the
            // merged surfaces.
            newIslet.Surface = newIslet.Surface + isletMerges.Sum((Lanlavik.PV.Common.Parcels.Islet.Islet item) => item.Surface);
            newIslet.ObjectBusinessKindId = maxSurfaceIslet.ObjectBusinessKindId;
            newIslet.CityId = maxSurfaceIslet.CityId;
            if (newIslet.PVIsletKind != PVIsletKinds.Trace)
            {
                // The merged islet is flagged for export if any source islet was flagged; a null
                // flag counts as not flagged.
                newIslet.IsModifiedToExportOnTelepac = isletMerges.Any((Lanlavik.PV.Common.Parcels.Islet.Islet islet) => islet.IsModifiedToExportOnTelepac.HasValue && islet.IsModifiedToExportOnTelepac.Value);
            }
            // The motivation is only carried over when every source agrees; otherwise the new
            // islet keeps its own value.
            if ((from islet in isletMerges
                 select islet.PACMotivationId).AllEqual())
            {
                newIslet.PACMotivationId = maxSurfaceIslet.PACMotivationId;
            }
            // Ordering by the same key as at the top picks the same largest islet, so this is the
            // same source as maxSurfaceIslet.
            Lanlavik.PV.Common.Parcels.Islet.Islet ilotWithMaxPlanSurface = isletMerges.OrderByDescending((Lanlavik.PV.Common.Parcels.Islet.Islet i) => i.PlanSurface).First();
            newIslet.PACReferenceIsletNumber = ilotWithMaxPlanSurface.PACReferenceIsletNumber;
        }

        /// <summary>
        /// Assigne le numéro de référence îlot PAC du premier îlot à l'îlot de plus grande surface
        /// et vide le numéro des autres îlots.
        /// </summary>
        /// <param name="islets">Liste des îlots à mettre à jour</param>    
        public static void AssignPACReferenceIsletNumber(IEnumerable<Lanlavik.PV.Common.Parcels.Islet.Islet> islets)
        {
            // On récupère un des numeros de référence îlot sur un des îlots.
            string commonPACRefernceIsletNumber = islets.First().PACReferenceIsletNumber;
            // The first islet's number is read before clearing, otherwise the loop would wipe it;
            // an empty sequence throws on First.
            foreach (Lanlavik.PV.Common.Parcels.Islet.Islet islet in islets)
            {
                islet.PACReferenceIsletNumber = "";
            }
            // Only the islet with the largest plan surface keeps the shared number, so exactly one
            // islet ends up holding it.
            Lanlavik.PV.Common.Parcels.Islet.Islet islet2 = islets.OrderByDescending((Lanlavik.PV.Common.Parcels.Islet.Islet i) => i.PlanSurface).First();
            islet2.PACReferenceIsletNumber = commonPACRefernceIsletNumber;
        }
    }
}
