/*
 * Runs the Mileos diagnostics over a set of plots, records each failing plot as a warning in a
 * BusinessResult, and then sends the plots that passed to the Mileos API. MileosDiagnosis first
 * seeds _plotIdsToSend from the filter. GetErrors then collects failing targets: stored procedures
 * for most codes, and MileosManagerService lookups for the weather station and variety checks.
 * AddWarningInBR turns those targets into violations, and plots hit by a blocking diagnostic are
 * removed from the set. Whatever is left is sent through SendingPlotsToAPIDiagnosis. The send set
 * and the farm-level dedup set are instance state shared across these calls, so the seeding step
 * must come before the removals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.PV.Engine.Mileos;
using Lanlavik.PV.Engine.Mileos.Entities;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Engine.Diagnosis.OAD
{
    // The type, not the namespace Lanlavik.PV.Engine.Diagnosis that the name finds first from here.
    using Diagnosis = Lanlavik.PV.Engine.Entities.Diagnosis;

    /// <summary>
    /// Gestion du diagnostic phyto pour ODA
    /// </summary>
    public class MileosDiagnosisManagerService : OADPhytoDiagnosisManagerService
    {
        #region Variables

        /// <summary>
        /// Plots still eligible for sending to the API; null until SetPlotIdsToSend runs, and
        /// blocking diagnostics shrink it.
        /// </summary>
        private HashSet<Guid> _plotIdsToSend;
        /// <summary>
        /// Codes whose farm-level violation has already been added to a result; it lives as long as
        /// the instance, so a repeat across later calls is suppressed too.
        /// </summary>
        private readonly HashSet<string> _addedViolation = new HashSet<string>();
        private readonly string _fatalAlertMsg;
        /// <summary>
        /// Column names handed to ExecuteStoredProcedure to fill each DiagnosisErrorTarget's Ids,
        /// so a row read with this array carries only the plot id in Ids[0].
        /// </summary>
        private static readonly string[] _storedProcFieldNames1 = new string[] { "Id" };
        /// <summary>
        /// Two-column variant: Ids[0] is the plot and Ids[1] the action, which the action-ratio
        /// warning in AddWarningInBR reads.
        /// </summary>
        private static readonly string[] _storedProcFieldNames2 = new string[] { "Id", "ActionId" };
        #endregion

        #region Constructor
        public MileosDiagnosisManagerService() : base()
        {
            // Read once per instance and prefixed to the message of every blocking diagnostic.
            _fatalAlertMsg = ApplicationResources.Instance.GetString("Engine.Diagnosis.OAD.Message.FatalAlert");
        }
        #endregion

        #region Méthodes Internes
        /// <summary>
        /// Initialise les parcelles à envoyer
        /// </summary>
        /// <param name="plotIds">Identifiants des parcelles</param>
        internal void SetPlotIdsToSend(List<Guid> plotIds)
        {
            // Replaces any previous set with a copy, so duplicate ids collapse and later removals
            // leave the caller's list untouched; a null list makes the HashSet constructor throw.
            _plotIdsToSend = new HashSet<Guid>(plotIds);
        }

        /// <summary>
        /// Lance le diagnostic Mileos fourni en paramètre
        /// </summary>
        /// <param name="diagnosisKind">Catégorie du diagnostic déclenché</param>
        /// <param name="diagnosisFilter">Filtre de recherche pour le diagnostic</param>
        /// <returns></returns>
        public BusinessResult<bool> MileosDiagnosis(DiagnosisKind diagnosisKind, DiagnosisFilter diagnosisFilter)
        {
            // Value is filled only at the end; every sub-result is merged in along the way.
            var result = new BusinessResult<bool>();
            // Must come first, because the removals done by the list overload work on this set.
            SetPlotIdsToSend(diagnosisFilter.PlotIds);
            if (diagnosisKind.HasFlag(DiagnosisKind.MIL_CReseauMileos_Release))
            {
                // Loads the configured diagnostics of this kind from the base class; its
                // violations are merged, and its list is then extended in place.
                var diagnoses = GetDiagnoses(
                    DiagnosisKind.MIL_CReseauMileos_Release, null);
                result.Merge(diagnoses);

                // Appends the code-built weather station and variety checks, which GetErrors
                // routes to Mileos service lookups instead of stored procedures.
                diagnoses.Value.AddRange(GetSpecificDiagnosis());
                result.Merge(MileosDiagnosis(diagnoses.Value, diagnosisFilter));
            }
            // Sending needs both the checking flag and at least one plot that survived the
            // blocking diagnostics.
            if (_plotIdsToSend.IsNotNullOrEmpty() && diagnosisKind.HasFlag(DiagnosisKind.MIL_EDataMileosAPI_Checking))
            {
                // Only the remaining plots are sent, not the full filter list.
                result.Merge(SendingPlotsToAPIDiagnosis(diagnosisFilter.HarvestYearId,_plotIdsToSend, diagnosisFilter.IsProdEnvironment.Value));
            }
            // True only when the send set is the same size as the requested list; for example, 5
            // plots with 2 blocked leave 3, giving false. Duplicate ids in PlotIds also make the
            // set smaller, so they give false as well.
            result.Value = diagnosisFilter.PlotIds.Count == _plotIdsToSend.Count;
            return result;
        }

        /// <summary>
        /// Lance le diagnostic Mileos fourni en paramètre
        /// </summary>
        /// <param name="diagnoses">Les diagnostics fournis en paramètre</param>
        /// <param name="diagnosisFilter">Filtre de recherche pour le diagnostic</param>
        /// <returns></returns>
        internal BusinessResult MileosDiagnosis(List<Diagnosis> diagnoses, DiagnosisFilter diagnosisFilter)
        {
            var result = new BusinessResult();
            // A null connection is passed, and result receives any data-access violations.
            var errors = GetErrors(diagnoses, diagnosisFilter, null, result);
            // Every failing diagnostic, blocking or not, first produces its warnings.
            foreach (Tuple<Diagnosis, List<DiagnosisErrorTarget>> diagnosisPair in errors)
            {
                AddWarningInBR(diagnosisPair.Item1, diagnosisPair.Item2, result);
            }

            // A second pass, so warnings are recorded for all diagnostics before any plot leaves
            // the send set.
            foreach (Tuple<Diagnosis, List<DiagnosisErrorTarget>> diagnosisPair in errors)
            {
                // Non-blocking diagnostics only warn; their plots stay eligible for sending.
                if (diagnosisPair.Item1.DiagnosisInfoLevel == DiagnosisInfoLevel.Blocking )
                {
                    foreach (DiagnosisErrorTarget errorItem in diagnosisPair.Item2)
                    {
                        // Ids[0] is the plot id; removing an id already gone does nothing, so a
                        // plot failing several blocking checks is handled without error.
                        RemovePlotIdToSend(errorItem.Ids[0]);
                    }
                }
            }
            return result;
        }

        #endregion

        #region Méthodes statiques

        /// <summary>
        /// Récupère la liste des RDPs Mileos
        /// </summary>
        /// <returns></returns>
        public static List<Diagnosis> GetSpecificDiagnosis()
        {
            // Builds one Diagnosis per code, weather station first and then variety.
            return [.. new string[] { DIAGNOSIS_MILEO7, DIAGNOSIS_MILEO10 }.Select(item => GetSpecificDiagnosis(item))];
        }

        /// <summary>
        /// Only the two codes below are supported; any other code throws NotSupportedException.
        /// </summary>
        private static Diagnosis GetSpecificDiagnosis(string code)
        {
            Diagnosis diagnosis = new()
            {
                Code = code
            };
            switch (code)
            {
                case DIAGNOSIS_MILEO7:
                    diagnosis.DiagnosisInfoLevel = DiagnosisInfoLevel.Blocking;
                    // nameof yields "PlotMileos.StationConstructorCode", which matches that case
                    // in the WarningEntityProperty switch of AddWarningInBR, since this code has
                    // no branch of its own there.
                    diagnosis.WarningEntityProperty = $"{nameof(Plot.PlotMileos)}.{nameof(Plot.PlotMileos.StationConstructorCode)}";
                    diagnosis.Message = ApplicationResources.Instance.GetString("Engine.Diagnosis.OAD.Message.WeatherStationWarning");
                    break;
                case DIAGNOSIS_MILEO10:
                    diagnosis.DiagnosisInfoLevel = DiagnosisInfoLevel.NonBlocking;
                    // nameof yields "Plot.PlotCrop.VarietyId", the exact string of the first
                    // switch case in AddWarningInBR.
                    diagnosis.WarningEntityProperty = $"{nameof(Plot)}.{nameof(Plot.PlotCrop)}.{nameof(Plot.PlotCrop.VarietyId)}";
                    diagnosis.Message = ApplicationResources.Instance.GetString("Engine.Diagnosis.OAD.Message.MileosVarietyWarning");
                    break;
                default:
                    throw new NotSupportedException();
            }

            return diagnosis;
        }

        /// <summary>
        /// Renvoie une liste d'identifiants de parcelles renouvelables
        /// </summary>
        /// <param name="ids">Une liste d'identifiants de parcelles</param>
        /// <param name="conn">Une connexion</param>
        /// <param name="br">Le résultat métier</param>
        /// <returns></returns>
        public static List<Guid> GetMileosEnabledPlots(IList<Guid> ids, ConnectBase conn, BusinessResult br)
        {
            // Keeps only the given ids that belong to the current domain, are main or copied
            // plots, have a crop whose botanical species in the Lanlavik domain has code 'ZDS',
            // and are linked to the Mileos OAD kind; ids matching none of this are simply absent
            // from the result.
            return SqlQueryService.ExecuteReader<Guid>(
                    FormattableString.Invariant($@"
SELECT P.Id
FROM {TablesPV.Plot_NAME} P
    INNER JOIN {TablesPV.Harvest_NAME} H on P.DomainId = H.DomainId and P.CropId = H.Id
        INNER JOIN {TablesPV_System.BotanicalSpecies_NAME} BS on H.BotanicalSpeciesId = BS.Id AND BS.DomainId = @LanlavikDomainId
WHERE
    P.DomainId = @DomainId
    AND P.Id IN (SELECT Id FROM @PlotIds)
    AND P.PVPlotKindId IN ({(int)Lanlavik.PV.Common.Parcels.PVPlotKindItemKind.PVPlotKindMainPlot_None}, {(int)Lanlavik.PV.Common.Parcels.PVPlotKindItemKind.PVPlotKindCopiedPlot_None})
    AND BS.Code = 'ZDS'
    AND P.Id IN (SELECT PlotId FROM {TablesPV.OADPhytoKind_Plot_NAME} WHERE DomainId = @DomainId AND OADPhytoKindId = {(int)OADPhytoKind.Mileos})
"),
                  nameof(IEntityBase.Id),
                  conn, br,
                  new SqlParameter[]
                  {
                      SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"),
                      SqlQueryService.CreateDomainIdParameter("@DomainId"),
                      SqlQueryService.CreateGuidTableParameter("@PlotIds", ids),
                  });
        }

        #endregion


        /// <summary>
        /// Renvoie la liste des Diagnosis associés à leurs parcelles en erreur.
        /// Attention la liste des Diagnosis est liés à la même instance de données (Plot, Année Culturale...)
        /// </summary>
        /// <param name="diagnoses">Collection des diagnosis à vérifier</param>
        /// <param name="filter">Collection des Id de parcelles</param>
        /// <param name="conn">Connexion</param>
        /// <param name="br">Résultat métier</param>
        /// <returns>La liste contenant les parcelles où un diagnostic a généré une erreur</returns>
        public List<Tuple<Diagnosis, List<DiagnosisErrorTarget>>> GetErrors(IEnumerable<Diagnosis> diagnoses, DiagnosisFilter filter, ConnectBase conn, BusinessResult br)
        {
            // One entry per diagnosis examined; entries with no targets are dropped at the end.
            List<Tuple<Diagnosis, List<DiagnosisErrorTarget>>> errors = [];

            foreach (Diagnosis diagnostic in diagnoses)
            {
                // These two checks use the Mileos service instead of a stored procedure and write
                // straight into br.
                if (diagnostic.Code == DIAGNOSIS_MILEO7)
                {
                    errors.Add(Tuple.Create(diagnostic, CheckWeatherStationsExists(filter.PlotIds, conn, br)));
                    continue;
                }

                if (diagnostic.Code == DIAGNOSIS_MILEO10)
                {
                    errors.Add(Tuple.Create(diagnostic, CheckVarietiesExists(filter.PlotIds, conn, br)));
                    continue;
                }
                // Selects which columns become the target ids; any code not listed uses the single
                // plot id.
                string[] storedProcFieldNames = diagnostic.Code switch
                {
                    DIAGNOSIS_MILEO4 => _storedProcFieldNames1,
                    DIAGNOSIS_MILEO28 => _storedProcFieldNames2,
                    _ => _storedProcFieldNames1
                };

                // Each stored procedure reports into its own result, which is merged into br after
                // its targets are recorded.
                BusinessResult subBR = new();
                List<DiagnosisErrorTarget> items = this.ExecuteStoredProcedure(diagnostic, filter, storedProcFieldNames, conn, subBR);
                errors.Add(Tuple.Create(diagnostic, items));
                br.Merge(subBR);
            }

            // Callers get only diagnostics with at least one target; for example, three
            // diagnostics where only one found plots yields a single entry.
            errors.RemoveAll(item => item.Item2.Count == 0);
            return errors;
        }

        /// <summary>
        /// No-op when the plot is already absent.
        /// </summary>
        private void RemovePlotIdToSend(Guid plotId)
        {
            _plotIdsToSend.Remove(plotId);
        }

        #region Méthodes surchargées
        #region Envoi des paramètres
        /// <inheritdoc />
        protected override void CreateCommandParameters(DataAccessCommand command, Diagnosis diagnosis,
            DiagnosisFilter diagnosisFilter)
        {
            // Base parameters are added first; the plot table parameter is then added for every
            // Mileos procedure.
            base.CreateCommandParameters(command, diagnosis, diagnosisFilter);
            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", diagnosisFilter.PlotIds));
            // Only this code's procedure also receives the Lanlavik domain id.
            if (string.Equals(diagnosis.Code, DIAGNOSIS_MILEO28))
            {
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// A fresh MileosManagerService is created per call and receives the set itself, after the
        /// blocking removals.
        /// </summary>
        private static BusinessResult SendingPlotsToAPIDiagnosis(Guid harvestYearId, HashSet<Guid> plotIds, bool isProdEnvironment)
        {
            MileosManagerService mileosManagerService = new();
            return mileosManagerService.SendDatas(harvestYearId, plotIds, isProdEnvironment);
        }

        private void AddWarningInBR(Diagnosis diagnosis, List<DiagnosisErrorTarget> errorItems, BusinessResult businessResult)
        {
            foreach (DiagnosisErrorTarget errorItem in errorItems)
            {
                // The plot carries only the target's id, plus empty sub-objects so that the
                // property paths in the warning expressions below have instances to refer to.
                Plot plot = new()
                {
                    Id = errorItem.Ids[0],
                    PlotCrop = new PlotCrop(),
                    PlotDescription = new PlotDescription(),
                    PlotMileos = new PlotMileos()
                };

                var violationsInError = new BusinessViolationCollection();
                // Non-blocking diagnostics keep the plain message and the warning kind; blocking
                // ones switch to the error kind and get the fatal alert in front, so the message
                // is _fatalAlertMsg followed by diagnosis.Message.
                string messageFirstLevel = string.Empty;
                int diagnosisSeverity = BusinessErrorKindsPV.OADPhytoDiagnosis.PlotDataWarning;
                if (diagnosis.DiagnosisInfoLevel == DiagnosisInfoLevel.Blocking)
                {
                    diagnosisSeverity = BusinessErrorKindsPV.OADPhytoDiagnosis.PlotDataError;
                    messageFirstLevel = _fatalAlertMsg;
                }
                messageFirstLevel += diagnosis.Message;

                // This is a farm-level code, so the result gets one violation without a property,
                // while each plot still receives its own copy below.
                if (diagnosis.Code == DIAGNOSIS_MILEO4)
                {
                    // Only the first call per instance adds the result-level violation, even
                    // across separate results.
                    if (!_addedViolation.Contains(diagnosis.Code))
                    {
                        businessResult.Violations.Add(BusinessErrorKindsPV.OADPhytoDiagnosis.FarmDataError, BusinessViolationLevel.Warning, messageFirstLevel);
                        _addedViolation.Add(diagnosis.Code);
                    }
                    violationsInError.Add(BusinessErrorKindsPV.OADPhytoDiagnosis.FarmDataError, BusinessViolationLevel.Warning, messageFirstLevel);
                }
                else if (diagnosis.Code == DIAGNOSIS_MILEO12)
                {
                    businessResult.AddWarning(() => plot.PlotCrop.SowingDate, diagnosisSeverity, messageFirstLevel);
                    businessResult.AddWarning(() => plot.PlotMileos.Raising30PercentDate, diagnosisSeverity, messageFirstLevel);
                    // The plot-level entries store resource keys naming the Mileos tab and the
                    // crop tab, because this check spans a crop date and a Mileos date.
                    violationsInError.Add(diagnosisSeverity, BusinessViolationLevel.Warning, "Engine.Diagnosis.OAD.Message.TabMileosDiagnosisWarning");
                    violationsInError.Add(diagnosisSeverity, BusinessViolationLevel.Warning, "Engine.Diagnosis.OAD.Message.TabCropMileosDiagnosisWarning");
                }
                else if (diagnosis.Code == DIAGNOSIS_MILEO13)
                {
                    // Each of the following stage codes flags the pair of consecutive stage dates
                    // it compares.
                    businessResult.AddWarning(() => plot.PlotMileos.Raising30PercentDate, diagnosisSeverity, messageFirstLevel);
                    businessResult.AddWarning(() => plot.PlotMileos.ActiveGrowthDate, diagnosisSeverity, messageFirstLevel);
                    violationsInError.Add(diagnosisSeverity, BusinessViolationLevel.Warning, "Engine.Diagnosis.OAD.Message.TabMileosDiagnosisWarning");
                }
                else if (diagnosis.Code == DIAGNOSIS_MILEO14)
                {
                    businessResult.AddWarning(() => plot.PlotMileos.ActiveGrowthDate, diagnosisSeverity, messageFirstLevel);
                    businessResult.AddWarning(() => plot.PlotMileos.StabilizedGrowthDate, diagnosisSeverity, messageFirstLevel);
                    violationsInError.Add(diagnosisSeverity, BusinessViolationLevel.Warning, "Engine.Diagnosis.OAD.Message.TabMileosDiagnosisWarning");
                }
                else if (diagnosis.Code == DIAGNOSIS_MILEO15)
                {
                    businessResult.AddWarning(() => plot.PlotMileos.StabilizedGrowthDate, diagnosisSeverity, messageFirstLevel);
                    businessResult.AddWarning(() => plot.PlotMileos.HaulmSenescenceDate, diagnosisSeverity, messageFirstLevel);
                    violationsInError.Add(diagnosisSeverity, BusinessViolationLevel.Warning, "Engine.Diagnosis.OAD.Message.TabMileosDiagnosisWarning");
                }
                else if (diagnosis.Code == DIAGNOSIS_MILEO16)
                {
                    businessResult.AddWarning(() => plot.PlotMileos.HaulmSenescenceDate, diagnosisSeverity, messageFirstLevel);
                    businessResult.AddWarning(() => plot.PlotMileos.HaulmStrippingDate, diagnosisSeverity, messageFirstLevel);
                    violationsInError.Add(diagnosisSeverity, BusinessViolationLevel.Warning, "Engine.Diagnosis.OAD.Message.TabMileosDiagnosisWarning");
                }
                else if (diagnosis.Code == DIAGNOSIS_MILEO17)
                {
                    businessResult.AddWarning(() => plot.PlotMileos.HaulmStrippingDate, diagnosisSeverity, messageFirstLevel);
                    businessResult.AddWarning(() => plot.PlotCrop.HarvestingDate, diagnosisSeverity, messageFirstLevel);
                    violationsInError.Add(diagnosisSeverity, BusinessViolationLevel.Warning, "Engine.Diagnosis.OAD.Message.TabMileosDiagnosisWarning");
                    violationsInError.Add(diagnosisSeverity, BusinessViolationLevel.Warning, "Engine.Diagnosis.OAD.Message.TabCropMileosDiagnosisWarning");
                }
                else
                {
                    // Codes without their own branch are routed by WarningEntityProperty, which
                    // must match one of these strings exactly.
                    switch (diagnosis.WarningEntityProperty)
                    {
                        case "Plot.PlotCrop.VarietyId":
                            businessResult.AddWarning(() => plot.PlotCrop.VarietyId, diagnosisSeverity, messageFirstLevel);
                            violationsInError.Add(diagnosisSeverity, BusinessViolationLevel.Warning, "Engine.Diagnosis.OAD.Message.TabCropMileosDiagnosisWarning");
                            break;
                        case "Plot.PlotCrop.SowingDate":
                            businessResult.AddWarning(() => plot.PlotCrop.SowingDate, diagnosisSeverity, messageFirstLevel);
                            violationsInError.Add(diagnosisSeverity, BusinessViolationLevel.Warning, "Engine.Diagnosis.OAD.Message.TabCropMileosDiagnosisWarning");
                            break;
                        case "Plot.PlotCrop.HarvestingDate":
                            businessResult.AddWarning(() => plot.PlotCrop.HarvestingDate, diagnosisSeverity, messageFirstLevel);
                            violationsInError.Add(diagnosisSeverity, BusinessViolationLevel.Warning, "Engine.Diagnosis.OAD.Message.TabCropMileosDiagnosisWarning");
                            break;
                        // These paths start at PlotDescription or PlotMileos, unlike the
                        // "Plot."-prefixed crop paths above; only the exact strings are compared.
                        case "PlotDescription.Latitude":
                            businessResult.AddWarning(() => plot.PlotDescription.Latitude, diagnosisSeverity, messageFirstLevel);
                            violationsInError.Add(diagnosisSeverity, BusinessViolationLevel.Warning, "Engine.Diagnosis.OAD.Message.TabMileosDiagnosisWarning");
                            break;
                        case "PlotDescription.Longitude":
                            businessResult.AddWarning(() => plot.PlotDescription.Longitude, diagnosisSeverity, messageFirstLevel);
                            violationsInError.Add(diagnosisSeverity, BusinessViolationLevel.Warning, "Engine.Diagnosis.OAD.Message.TabMileosDiagnosisWarning");
                            break;
                        case "PlotMileos.WeatherStationConstructor":
                            businessResult.AddWarning(() => plot.PlotMileos.WeatherStationConstructor, diagnosisSeverity, messageFirstLevel);
                            violationsInError.Add(diagnosisSeverity, BusinessViolationLevel.Warning, "Engine.Diagnosis.OAD.Message.TabMileosDiagnosisWarning");
                            break;
                        case "PlotMileos.StationConstructorCode":
                            businessResult.AddWarning(() => plot.PlotMileos.StationConstructorCode, diagnosisSeverity, messageFirstLevel);
                            violationsInError.Add(diagnosisSeverity, BusinessViolationLevel.Warning, "Engine.Diagnosis.OAD.Message.TabMileosDiagnosisWarning");
                            break;
                        case "PlotMileos.Raising30PercentDate":
                            businessResult.AddWarning(() => plot.PlotMileos.Raising30PercentDate, diagnosisSeverity, messageFirstLevel);
                            violationsInError.Add(diagnosisSeverity, BusinessViolationLevel.Warning, "Engine.Diagnosis.OAD.Message.TabMileosDiagnosisWarning");
                            break;
                        case "PlotMileos.ActiveGrowthDate":
                            businessResult.AddWarning(() => plot.PlotMileos.ActiveGrowthDate, diagnosisSeverity, messageFirstLevel);
                            violationsInError.Add(diagnosisSeverity, BusinessViolationLevel.Warning, "Engine.Diagnosis.OAD.Message.TabMileosDiagnosisWarning");
                            break;
                        case "PlotMileos.StabilizedGrowthDate":
                            businessResult.AddWarning(() => plot.PlotMileos.StabilizedGrowthDate, diagnosisSeverity, messageFirstLevel);
                            violationsInError.Add(diagnosisSeverity, BusinessViolationLevel.Warning, "Engine.Diagnosis.OAD.Message.TabMileosDiagnosisWarning");
                            break;
                        case "PlotMileos.HaulmSenescenceDate":
                            businessResult.AddWarning(() => plot.PlotMileos.HaulmSenescenceDate, diagnosisSeverity, messageFirstLevel);
                            violationsInError.Add(diagnosisSeverity, BusinessViolationLevel.Warning, "Engine.Diagnosis.OAD.Message.TabMileosDiagnosisWarning");
                            break;
                        case "PlotMileos.HaulmStrippingDate":
                            businessResult.AddWarning(() => plot.PlotMileos.HaulmStrippingDate, diagnosisSeverity, messageFirstLevel);
                            violationsInError.Add(diagnosisSeverity, BusinessViolationLevel.Warning, "Engine.Diagnosis.OAD.Message.TabMileosDiagnosisWarning");
                            break;
                        case "Action.ActionSupply.TotalActionRatio":
                            plot.Actions = [];
                            Lanlavik.PV.Common.Action.Action action = new()
                            {
                                Id = errorItem.Ids[1]
                            };
                            plot.Actions.Add(action);
                            businessResult.AddWarning(() => plot.Actions[0], diagnosisSeverity, messageFirstLevel);
                            violationsInError.Add(diagnosisSeverity, BusinessViolationLevel.Warning, "Engine.Diagnosis.OAD.Message.TabActionDiagnosisWarning");
                            break;
                        case "PlotMileos.MileosTechnicianId":
                            businessResult.AddWarning(() => plot.PlotMileos.MileosTechnicianId, diagnosisSeverity, messageFirstLevel);
                            violationsInError.Add(diagnosisSeverity, BusinessViolationLevel.Warning, "Engine.Diagnosis.OAD.Message.TabMileosDiagnosisWarning");
                            break;
                        default:
                            // An unmatched property throws, ending the loop; warnings added for
                            // earlier targets remain in the result.
                            throw new NotSupportedException();
                    }
                }
                businessResult.EntitiesRef[plot].Violations.Merge(violationsInError);
            }
        }

        /// <summary>
        /// Recherche les parcelles dont la station météo n'existe pas
        /// </summary>
        /// <param name="plotIds">Parcelles concernées par l'analyse</param>
        /// <param name="conn">Paramètre utilisé pour des tests unitaires</param>
        /// <param name="br">Paramètre utilisé pour des tests unitaires</param>
        /// <returns>Les parcelles à mettre en erreur de diagnostic</returns>
        public static List<DiagnosisErrorTarget> CheckWeatherStationsExists(List<Guid> plotIds, ConnectBase conn, BusinessResult br)
        {
            // Returned empty whenever the load fails or finds nothing.
            List<DiagnosisErrorTarget> diagnosisErrorTargets = [];

            // Plots are loaded grouped by weather station, so each station is checked once for all
            // its plots.
            BusinessResult<WeatherStationPlotsCollection> weatherStationPlotsCollection = MileosDiagnosisDalService.LoadWeatherStationPlots(plotIds, conn);
            br.Merge(weatherStationPlotsCollection);
            // br.IsSuccess covers everything merged into br so far, so an earlier failure from
            // another diagnostic also ends the check with no targets.
            if (!br.IsSuccess || weatherStationPlotsCollection.Value.IsNullOrEmpty())
            {
                return diagnosisErrorTargets;
            }
            // One manager, sharing the given connection, serves every station lookup.
            MileosManagerService manager = new(conn);

            foreach (WeatherStationPlots weatherStationPlot in weatherStationPlotsCollection.Value)
            {
                // Checks the station by its constructor and device code.
                BusinessResult<bool> exists = manager.CheckWeatherStationExists(weatherStationPlot.Constructor, weatherStationPlot.DeviceCode);
                br.Merge(exists);
                // A missing station flags every plot of its group.
                if (!exists.Value)
                {
                    diagnosisErrorTargets.AddRange(weatherStationPlot.PlotIds.Select(id => new DiagnosisErrorTarget(id)));
                }
            }

            return diagnosisErrorTargets;
        }


        /// <summary>
        /// Recherche les parcelles dont la station météo n'existe pas et ajoute les avertissements correspondants
        /// </summary>
        /// <param name="plotIds">La liste des parcelles à filtrer</param>
        /// <returns></returns>
        internal BusinessResult CheckWeatherStationsExists(List<Guid> plotIds)
        {
            BusinessResult br = new();
            // Without a connection, this runs the weather station check on its own and writes the
            // warnings and any load violations into one new result.
            AddWarningInBR(GetSpecificDiagnosis(DIAGNOSIS_MILEO7), CheckWeatherStationsExists(plotIds, null, br), br);
            return br;
        }


        /// <summary>
        /// Finds the plots whose variety code is unknown to the Mileos variety list, working group
        /// by group like the weather station check.
        /// </summary>
        public static List<DiagnosisErrorTarget> CheckVarietiesExists(List<Guid> plotIds, ConnectBase conn, BusinessResult br)
        {
            List<DiagnosisErrorTarget> diagnosisErrorTargets = [];

            // Plots come grouped by variety code, so each code is compared once.
            BusinessResult<VarietyPlotsCollection> varietyPlotsCollection = MileosDiagnosisDalService.LoadVarietyPlots(plotIds, conn);
            br.Merge(varietyPlotsCollection);
            if (!br.IsSuccess || varietyPlotsCollection.Value.IsNullOrEmpty())
            {
                return diagnosisErrorTargets;
            }
            MileosManagerService manager = new(conn);

            // The full Mileos variety list is fetched once and searched for every group.
            BusinessResult<List<MileosVariety>> varieties = manager.GetVarieties();
            br.Merge(varieties);
            // If fetching the variety list fails, no plot is flagged.
            if (!br.IsSuccess)
            {
                return diagnosisErrorTargets;
            }

            foreach (VarietyPlots varietyPlots in varietyPlotsCollection.Value)
            {
                // The comparison ignores case under the invariant culture, so "abc" matches "ABC";
                // entries with a null code are skipped, and a group whose own code is null matches
                // none.
                if(!varieties.Value.Any(v => v.Code != null && v.Code.Equals(varietyPlots.VarietyCode, StringComparison.InvariantCultureIgnoreCase)))
                {
                    // An unmatched code flags every plot in its group.
                    diagnosisErrorTargets.AddRange(varietyPlots.PlotIds.Select(id => new DiagnosisErrorTarget(id)));
                }
            }

            return diagnosisErrorTargets;
        }

        internal BusinessResult CheckVarietiesExists(List<Guid> plotIds)
        {
            BusinessResult br = new();
            // Same pattern as the weather station overload, using the variety diagnostic, with no
            // connection and a new result.
            AddWarningInBR(GetSpecificDiagnosis(DIAGNOSIS_MILEO10), CheckVarietiesExists(plotIds, null, br), br);
            return br;
        }
    }
}
