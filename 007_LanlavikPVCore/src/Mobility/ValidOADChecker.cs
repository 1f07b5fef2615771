/*
 * Checks the farm and harvest-year ids sent for a Previlis check, then runs the phyto OAD plot
 * diagnosis for that pair and turns its violations into per-plot and farm-level messages. The
 * methods are called in order: CheckPrevilisParams parses both ids and confirms they exist,
 * producing the Guids that CheckPrevilis takes. Both methods report through the shared
 * BusinessResult, and CheckPrevilis also reads entity errors from it.
 */
namespace Lanlavik.PV.Core.Mobility
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Lanlavik.Data;
    using Lanlavik.Data.Internal;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Mobility.SmartSync;
    using Lanlavik.PV.Engine.Diagnosis;

    /// <summary>
    /// Classe utilisé pour valider les paramètres d'entrée et vérifier la validité d'un OAD associé à un plot/campagne donnée.
    /// </summary>
    public static class ValidOADChecker
    {
        /// <summary>
        /// Valider les paramètres d'entrée.
        /// </summary>
        /// <param name="parameters">Paramètres d'entrée.</param>
        /// <param name="farmId">Id de l'exploitation.</param>
        /// <param name="harvestYearId">Id de la campagne.</param>
        /// <param name="br">Le <see cref="BusinessResult"/>.</param>
        /// <returns>Vrai si les paramètres sont valides.</returns>
        public static bool CheckPrevilisParams(ValidOADPrevilisParams parameters, out Guid farmId, out Guid harvestYearId, BusinessResult br)
        {
            bool result = true;
            harvestYearId = Guid.Empty;

            // An id that cannot be parsed or is empty returns false without writing to br, so br
            // does not explain this rejection.
            if (!Guid.TryParse(parameters.FarmId, out farmId) || farmId.IsNullOrEmpty())
            {
                return false;
            }

            if (!Guid.TryParse(parameters.HarvestYearId, out harvestYearId) || harvestYearId.IsNullOrEmpty())
            {
                return false;
            }

            // L'exploitation existe en base
            CommonRuleService ruleService = new CommonRuleService();
            // Exactly one id must come back from the PV.Farm lookup, and a failed br also rejects.
            // The harvest-year check below follows the same rule against PV.HarvestYear.
            var farmsFound = ruleService.GetExistingIds<Guid>(new List<Guid> { farmId }, "PV.Farm", "FarmId", null, br);
            if (!br.IsSuccess || farmsFound.Count != 1)
            {
                return false;
            }

            // La campagne existe en base
            var harvestsFound = ruleService.GetExistingIds<Guid>(new List<Guid> { harvestYearId }, "PV.HarvestYear", "Id", null, br);
            if (!br.IsSuccess || harvestsFound.Count != 1)
            {
                return false;
            }

            return result;
        }

        /// <summary>
        /// Vérifier la validité d'un OAD associé à un plot/campagne donnée.
        /// </summary>
        /// <param name="harvestYearId">L'Id de la campagne.</param>
        /// <param name="farmId">L'Id de l'exploitation.</param>
        /// <param name="br">Le <see cref="BusinessResult"/>.</param>
        /// <returns>Le <see cref="ValidOADPrevilisResult"/>.</returns>
        public static ValidOADPrevilisResult CheckPrevilis(Guid harvestYearId, Guid farmId, BusinessResult br)
        {
            // The lists start empty so callers get non-null collections even when nothing is
            // reported.
            ValidOADPrevilisResult result = new ValidOADPrevilisResult
            {
                DiagnosisPlotErrors = new List<ValidOADPrevilisPlotError>(),
                DiagnosisFarmErrors = new HashSet<string>(),
            };

            DiagnosisFilter arguments = new DiagnosisFilter
            {
                HarvestYearId = harvestYearId,
                FarmIds = new List<Guid>() { farmId },
            };

            // These three warning texts are later removed from each plot's messages, so they never
            // appear as plot errors.
            List<string> exceptedWarnings = new List<string>()
            {
                ApplicationResources.Instance.GetString("Engine.Diagnosis.OAD.Message.TabCropPrevilisDiagnosisWarning"),
                ApplicationResources.Instance.GetString("Engine.Diagnosis.OAD.Message.TabSoilPrevilisDiagnosisWarning"),
                ApplicationResources.Instance.GetString("Engine.Diagnosis.OAD.Message.TabHistoryPrevilisDiagnosisWarning"),
            };

            // The diagnosis runs across all tabs at the same scale for the single farm and harvest
            // year.
            BusinessResult brDiagnosis = new DiagnosisManagerService().PlotDiagnosis(DiagnosisContext.AllTabSameScale, DiagnosisKind.OADPhytoDiagnosis, arguments, null);

            br.Merge(brDiagnosis);

            // Any failure in br returns null instead of a result, including one present before
            // this call.
            if (!br.IsSuccess)
            {
                return null;
            }

            // IsValid is false as soon as any plot-data or farm-data violation exists. For
            // example, a run with only OtherWarning violations is valid, with those messages
            // listed in DiagnosisFarmErrors.
            result.IsValid = !brDiagnosis.HasViolations(BusinessErrorKindsPV.OADPhytoDiagnosis.PlotDataError) &&
                             !brDiagnosis.HasViolations(BusinessErrorKindsPV.OADPhytoDiagnosis.FarmDataError);

            Dictionary<string, HashSet<string>> plotErrors = new Dictionary<string, HashSet<string>>();
            HashSet<string> farmErrors = new HashSet<string>();

            // The loop reads br, which now holds the merged diagnosis entities. Each entity's "Id"
            // must hold a Guid, since Value throws otherwise, and plot keys use the braced form.
            foreach (EntityRef entityRef in br.EntitiesRef)
            {
                string plotId = (entityRef.IdEntity["Id"] as Guid?).Value.ToString("B");

                if (!plotErrors.ContainsKey(plotId))
                {
                    plotErrors.Add(plotId, new HashSet<string>());
                }

                // Plot-data messages go to that plot's set, while farm-data and other-warning
                // messages share one farm set that drops duplicates across plots.
                foreach (BusinessViolation e in entityRef.Errors())
                {
                    if (e.ErrorKind == BusinessErrorKindsPV.OADPhytoDiagnosis.PlotDataError)
                    {
                        plotErrors[plotId].Add(e.Message);
                    }
                    else if (e.ErrorKind == BusinessErrorKindsPV.OADPhytoDiagnosis.FarmDataError)
                    {
                        farmErrors.Add(e.Message);
                    }
                    else if (e.ErrorKind == BusinessErrorKindsPV.OADPhytoDiagnosis.OtherWarning)
                    {
                        farmErrors.Add(e.Message);
                    }
                }

                // Removal happens after all of the entity's messages are collected, and removing a
                // text that is absent does nothing.
                foreach (string errorMessage in exceptedWarnings)
                {
                    plotErrors[plotId].Remove(errorMessage);
                }
            }

            // Construction de la liste de succès/erreurs.
            foreach (KeyValuePair<string, HashSet<string>> item in plotErrors.Where(item => item.Value.Count() != 0))
            {
                result.DiagnosisPlotErrors.Add(new ValidOADPrevilisPlotError
                {
                    PlotId = item.Key,
                    Errors = item.Value,
                });
            }

            // Replaces the empty set created at the start with the collected farm messages.
            result.DiagnosisFarmErrors = farmErrors;
            return result;
        }
    }
}
