/*
 * Holds the rules for cadastral plot entities: setting defaults on a new plot, validating a plot
 * into a BusinessResult, applying coded variable values, building the title for a group of plots
 * being entered, and copying filled fields from a reference plot onto a group. It keeps no state.
 * Every method reads or changes only the plots it is given, plus localized text from the
 * ApplicationResources singleton. InitializeDefaultValues relies on GetDefaultLocality for the
 * locality. It leaves Surface at zero, so CheckCadastralPlot reports the surface as missing until
 * a caller sets a positive value.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Engine;
using Lanlavik.Rights;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Lanlavik.PV.Core.Parcels.CadastralPlot
{
    /// <summary>
    /// Static and stateless, so its methods can be called in any order on any plot instance.
    /// </summary>
    public static class CadastralPlotRule
    {

        #region Static methods

        /// <summary>
        /// Initialiser les valeurs par défaut de la parcelle cadastrale
        /// </summary>
        /// <param name="newCadastralPlot">Parcelle cadastrale</param>
        /// <param name="farmId">Identifiant de l'exploitation</param>
        /// <param name="cityId">Identifiant de la ville</param>
        /// <param name="isTrace">Indique si c'est une trace</param>
        /// <param name="localityFunction">Droit de la fonction "Lieu-dit"</param>
        public static void InitializeDefaultValues(Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot newCadastralPlot, Guid farmId, string cityId, bool isTrace, Function localityFunction)
        {
            // An existing identifier is kept, so initializing a plot again does not change its
            // identity; only a missing or empty Guid is replaced.
            if (GuidHelper.IsNullOrEmpty(newCadastralPlot.Id))
            {
                newCadastralPlot.Id = Guid.NewGuid();
            }
            newCadastralPlot.FarmId = farmId;
            newCadastralPlot.CityId = cityId;

            // Only standard plots have LeaseDuration reset to 0; a trace keeps whatever lease
            // duration it already had.
            if (isTrace)
            {
                newCadastralPlot.PVCadastralPlotKind = PVCadastralPlotKind.Trace;
            }
            else
            {
                newCadastralPlot.PVCadastralPlotKind = PVCadastralPlotKind.CadastralPlotStandard;
                newCadastralPlot.LeaseDuration = 0;
            }
            newCadastralPlot.MapSurface = null;
            newCadastralPlot.Surface = 0;

            // The locality is overwritten only when a default is returned, so an empty result
            // leaves any existing Locality in place.
            string defaultLocality = GetDefaultLocality(localityFunction);
            if (!string.IsNullOrEmpty(defaultLocality))
            {
                newCadastralPlot.Locality = defaultLocality;
            }
        }

        /// <summary>
        /// Returns the localized default locality when the function's RightType is non-zero, and an
        /// empty string otherwise.
        /// </summary>
        public static string GetDefaultLocality(Function localityFunction)
        {
            if (localityFunction.RightType != 0)
            {
                return ApplicationResources.Instance.GetString("Core.Parcels.CadastralPlot.InputCadastralPlotForm.CadastralPlotDefaultLocality");
            }
            return "";
        }

        /// <summary>
        /// Vérifier les données de la parcelle cadastrale
        /// </summary>
        /// <param name="cadastralPlot">Parcelle cadastrale</param>
        /// <returns>Business result</returns>
        public static BusinessResult CheckCadastralPlot(Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot cadastralPlot)
        {
            // Each failed check adds its own entry, keyed to the property through the lambda, so
            // all problems are reported together rather than stopping at the first.
            BusinessResult businessResult = new BusinessResult();
            if (cadastralPlot.Surface <= 0)
            {
                businessResult.AddError(() => cadastralPlot.Surface, BusinessErrorKindsPV.FieldRef.Required, "Core.Parcels.CadastralPlot.Message.CadastralPlotSurfaceRequired");
            }
            if (string.IsNullOrWhiteSpace(cadastralPlot.Locality))
            {
                businessResult.AddError(() => cadastralPlot.Locality, BusinessErrorKindsPV.FieldRef.Required, "Core.Parcels.CadastralPlot.Message.CadastralPlotLocalityRequired");
            }
            if (GuidHelper.IsNullOrEmpty(cadastralPlot.FarmId))
            {
                businessResult.AddError(() => cadastralPlot.FarmId, BusinessErrorKindsPV.FieldRef.Required, "Core.Parcels.CadastralPlot.Message.CadastralPlotFarmRequired");
            }
            // The IsNullOrEmpty test runs first, so an empty string never reaches the Guid
            // constructor. A non-empty CityId must be Guid text, and an empty Guid counts as
            // missing.
            if (string.IsNullOrEmpty(cadastralPlot.CityId) || GuidHelper.IsNullOrEmpty(new Guid(cadastralPlot.CityId)))
            {
                businessResult.AddError(() => cadastralPlot.CityId, BusinessErrorKindsPV.FieldRef.Required, "Core.Parcels.CadastralPlot.Message.CadastralPlotCityRequired");
            }
            // The length and range checks apply only to plots whose kind is neither Trace nor 0.
            // Null optional values skip their check, so for example an Order of 999999 passes,
            // 1000000 fails and null passes.
            if (cadastralPlot.PVCadastralPlotKind != PVCadastralPlotKind.Trace && cadastralPlot.PVCadastralPlotKind != 0)
            {
                if (cadastralPlot.Order.HasValue && (cadastralPlot.Order.Value > 999999 || cadastralPlot.Order.Value < 0))
                {
                    businessResult.AddError(() => cadastralPlot.Order, BusinessErrorKindsPV.FieldRef.InputFormat, "Core.Parcels.CadastralPlot.Message.CadastralPlotOrderLength");
                }
                if (cadastralPlot.Enclosure.HasValue && (cadastralPlot.Enclosure.Value > 99999 || cadastralPlot.Enclosure.Value < 0))
                {
                    businessResult.AddError(() => cadastralPlot.Enclosure, BusinessErrorKindsPV.FieldRef.InputFormat, "Core.Parcels.CadastralPlot.Message.CadastralPlotEnclosureLength");
                }
                // LeaseDuration must lie between 0 and 9999 when set; Enclosure's limit above is
                // 99999.
                if (cadastralPlot.LeaseDuration.HasValue && (cadastralPlot.LeaseDuration.Value > 9999 || cadastralPlot.LeaseDuration.Value < 0))
                {
                    businessResult.AddError(() => cadastralPlot.LeaseDuration, BusinessErrorKindsPV.FieldRef.InputFormat, "Core.Parcels.CadastralPlot.Message.CadastralPlotLeaseDurationLength");
                }
                // A null or empty Eligible passes, and any value of up to three characters is
                // accepted.
                if (!string.IsNullOrEmpty(cadastralPlot.Eligible) && cadastralPlot.Eligible.Length > 3)
                {
                    businessResult.AddError(() => cadastralPlot.Eligible, BusinessErrorKindsPV.FieldRef.InputFormat, "Core.Parcels.CadastralPlot.Message.CadastralPlotEligibleLength");
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Sets the variables.
        /// </summary>
        /// <param name="cp">The cadastral plot.</param>
        /// <param name="varCodes">The variable codes.</param>
        /// <param name="varValues">The variable values.</param>
        public static void SetVariables(Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot cp, IList<string> varCodes, IList<string> varValues)
        {
            // Values are read by the position of each code, so both lists must line up and
            // varValues must hold at least as many entries as varCodes.
            if (varValues == null)
            {
                return;
            }
            for (int i = 0; i < varCodes.Count; i++)
            {
                // A null value leaves the matching property untouched, so only the variables
                // actually supplied overwrite the plot.
                if (varValues[i] == null)
                {
                    continue;
                }
                // Codes not listed below are ignored. Each text value is capped by Trunc at the
                // length passed for that field.
                switch (varCodes[i])
                {
                    case "VAR_CADASTRALPLOT_LOCALITY":
                        cp.Locality = PVStringHelper.Trunc(varValues[i], 30);
                        break;
                    case "VAR_CADASTRALPLOT_SECTION":
                        cp.Section = PVStringHelper.Trunc(varValues[i], 6);
                        break;
                    case "VAR_CADASTRALPLOT_PLANNUMBER":
                        cp.PlanNumber = PVStringHelper.Trunc(varValues[i], 20);
                        break;
                    case "VAR_CADASTRALPLOT_AGREGADO":
                        cp.Annex = PVStringHelper.Trunc(varValues[i], 4);
                        break;
                    case "VAR_CADASTRALPLOT_ZONE":
                        cp.Zone = PVStringHelper.Trunc(varValues[i], 2);
                        break;
                    case "VAR_CADASTRALPLOT_USAGE":
                        cp.Usage = PVStringHelper.Trunc(varValues[i], 2);
                        break;
                    case "VAR_CADASTRALPLOT_ENCLOSURE":
                        {
                            int result;
                            // Text that is not an integer leaves Enclosure unchanged. TryParse
                            // accepts negative numbers, which CheckCadastralPlot later rejects
                            // through its 0 to 99999 range.
                            if (int.TryParse(varValues[i], out result))
                            {
                                cp.Enclosure = result;
                            }
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Récupérer la description des parcelles cadastrales à saisir
        /// </summary>
        /// <param name="cadastralPlots">Parcelles cadastrales</param>
        /// <param name="unitSymbol">Symbole d'unité</param>
        /// <returns>La description</returns>
        public static string GetInputGroupedCadastralPlotTitle(CadastralPlotCollection cadastralPlots, string unitSymbol)
        {
            // The surfaces are summed as decimals, so no floating-point drift builds up across
            // many plots.
            decimal totalSurface = 0;
            foreach (Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot cadastralPlot in cadastralPlots)
            {
                totalSurface += cadastralPlot.Surface;
            }

            // The resource text receives the plot count, the total and the unit symbol in that
            // order. The "0.##" format with the invariant culture gives, for example, 3 as "3" and
            // 12.5 as "12.5", always with a dot separator.
            return ApplicationResources.Instance.GetString("Core.Parcels.CadastralPlot.InputCadastralPlotForm.InputGroupedCadastralPlotsTitle", cadastralPlots.Count(), totalSurface.ToString("0.##", CultureInfo.InvariantCulture), unitSymbol);
        }

        /// <summary>
        /// Mettre à jour les parcelles cadastrales
        /// </summary>
        /// <param name="cadastralPlotsToUpdate">Parcelles cadastrales à mettre à jour</param>
        /// <param name="referenceCadastralPlot">Parcelles cadastrales de référence</param>
        public static void UpdateGroupedCadastralPlots(IEnumerable<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot> cadastralPlotsToUpdate, Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot referenceCadastralPlot)
        {
            // The same reference values are copied onto every plot in the group. A null or empty
            // field on the reference means "leave unchanged", so this method can never clear a
            // field on the grouped plots.
            foreach (Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot cadastralPlotToUpdate in cadastralPlotsToUpdate)
            {
                if (referenceCadastralPlot.StartingHarvestYearId.HasValue)
                {
                    cadastralPlotToUpdate.StartingHarvestYearId = referenceCadastralPlot.StartingHarvestYearId;
                }
                if (referenceCadastralPlot.EndingHarvestYearId.HasValue)
                {
                    cadastralPlotToUpdate.EndingHarvestYearId = referenceCadastralPlot.EndingHarvestYearId;
                }
                if (!string.IsNullOrEmpty(referenceCadastralPlot.Comment))
                {
                    cadastralPlotToUpdate.Comment = referenceCadastralPlot.Comment;
                }
                if (referenceCadastralPlot.FarmingKindId.HasValue)
                {
                    cadastralPlotToUpdate.FarmingKindId = referenceCadastralPlot.FarmingKindId;
                }
                // LeaseDuration and the date fields below follow the same rule: they are copied
                // only when the reference holds a value.
                if (referenceCadastralPlot.LeaseDuration.HasValue)
                {
                    cadastralPlotToUpdate.LeaseDuration = referenceCadastralPlot.LeaseDuration;
                }
                if (referenceCadastralPlot.EndLeaseDate.HasValue)
                {
                    cadastralPlotToUpdate.EndLeaseDate = referenceCadastralPlot.EndLeaseDate;
                }
                if (!string.IsNullOrEmpty(referenceCadastralPlot.Usage))
                {
                    cadastralPlotToUpdate.Usage = referenceCadastralPlot.Usage;
                }
                if (referenceCadastralPlot.EndDate.HasValue)
                {
                    cadastralPlotToUpdate.EndDate = referenceCadastralPlot.EndDate;
                }
                if (referenceCadastralPlot.DGCBeginDate.HasValue)
                {
                    cadastralPlotToUpdate.DGCBeginDate = referenceCadastralPlot.DGCBeginDate;
                }
            }
        }
        #endregion
    }
}
