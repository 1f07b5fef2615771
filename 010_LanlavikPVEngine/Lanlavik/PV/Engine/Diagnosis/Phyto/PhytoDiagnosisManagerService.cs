using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Engine.Diagnosis.Phyto
{
    // The type, not the namespace Lanlavik.PV.Engine.Diagnosis that the name finds first from here.
    using Diagnosis = Lanlavik.PV.Engine.Entities.Diagnosis;

    /// <summary>
    /// Runs the phyto diagnoses of actions and plots. The buffer-zone (ZNT) diagnosis is computed here from the map
    /// (ZntDiagnosisService); every other phyto diagnosis set up for the domain runs its stored procedure
    /// (namespace_code), whose rows are the actions, products and plots found. The findings are gathered per
    /// diagnosis (GetActionErrors, GetPlotErrors, for the mobile API) or written as warnings in a business result
    /// through the generator of the context (ActionDiagnosis, PlotDiagnosis).
    /// </summary>
    public class PhytoDiagnosisManagerService : DiagnosisManagerServiceBase
    {
        /// <summary>The codes of the computed buffer-zone diagnoses (errors of an action with or without the map, of a plot).</summary>
        public const string ActionZntMapCode = "PhytoActionZntMap";
        public const string ActionZntNonMapCode = "PhytoActionZntNonMap";
        public const string PlotZntCode = "PhytoPlotZnt";

        private static readonly string[] ActionFieldNames = { "ActionId", "PhytoId", "PlotId" };
        private static readonly string[] PlotFieldNames = { "PlotId", "ActionId", "PhytoId" };

        /// <summary>The unit the surfaces of the ZNT warnings are shown in; the referential unit when null.</summary>
        public Unit PlotUnit { get; set; }

        /// <summary>
        /// The kind of a diagnosis code of the mobile API (PhytoAction..., PhytoPlot...), from the check its name
        /// tells; None for a code of no phyto check.
        /// </summary>
        public static DiagnosisKind GetDiagnosisKind(string code)
        {
            if (string.IsNullOrEmpty(code))
                return DiagnosisKind.None;
            if (code.Contains("Znt", StringComparison.OrdinalIgnoreCase))
                return DiagnosisKind.PhytoActionZnt;
            if (code.Contains("ActiveSubstance", StringComparison.OrdinalIgnoreCase))
                return DiagnosisKind.PhytoActiveSubstance;
            if (code.Contains("ApplicationMaxNumber", StringComparison.OrdinalIgnoreCase) || code.Contains("Split", StringComparison.OrdinalIgnoreCase))
                return DiagnosisKind.PhytoActionApplicationMaxNumber;
            if (code.Contains("Dose", StringComparison.OrdinalIgnoreCase))
                return DiagnosisKind.PhytoApprovalDose;
            if (code.Contains("Mixture", StringComparison.OrdinalIgnoreCase))
                return DiagnosisKind.PhytoTankMixture;
            if (code.Contains("ReentryDelay", StringComparison.OrdinalIgnoreCase))
                return DiagnosisKind.PhytoReentryDelay;
            if (code.Contains("DAR", StringComparison.Ordinal) || code.Contains("ApplicationPeriod", StringComparison.OrdinalIgnoreCase))
                return DiagnosisKind.PhytoActionAdvisedApplicationPeriod;
            if (code.Contains("Authoriz", StringComparison.OrdinalIgnoreCase) || code.Contains("Date", StringComparison.OrdinalIgnoreCase)
                || code.Contains("Target", StringComparison.OrdinalIgnoreCase) || code.Contains("PhytoUse", StringComparison.OrdinalIgnoreCase))
                return DiagnosisKind.PhytoSupplyAuthorization;
            return DiagnosisKind.None;
        }

        /// <summary>
        /// The phyto uses (approvals of a product for a crop) that cover the products of each action on the crops of
        /// its plots: by action id (an action with none has no entry), and all of them in one list.
        /// </summary>
        public static void GetApprovedPhytoUseIds(List<Guid> actionIds, Dictionary<Guid, List<Guid>> approvedPhytoUseIdsByActionId,
            List<Guid> approvedPhytoUseIds, ConnectBase connect)
        {
            LoadApprovedPhytoUseIds(actionIds, null, approvedPhytoUseIdsByActionId, approvedPhytoUseIds, connect);
        }

        /// <summary>
        /// The phyto uses that cover the products of the action on the crops of the given plots (supports) only, under
        /// the action id, and all of them in one list.
        /// </summary>
        public void GetApprovedPhytoUseIdsBySupportIds(Guid actionId, List<Guid> supportIds, Dictionary<Guid, List<Guid>> approvedPhytoUseIdsByActionId,
            List<Guid> approvedPhytoUseIds, ConnectBase connect)
        {
            LoadApprovedPhytoUseIds(new List<Guid> { actionId }, supportIds ?? new List<Guid>(), approvedPhytoUseIdsByActionId, approvedPhytoUseIds, connect);
        }

        private static void LoadApprovedPhytoUseIds(List<Guid> actionIds, List<Guid> supportIds, Dictionary<Guid, List<Guid>> byActionId,
            List<Guid> all, ConnectBase connect)
        {
            if (actionIds == null || actionIds.Count == 0)
                return;

            BusinessResult br = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            using (DataAccessCommand command = session.CreateSqlCommand("PV_System.PhytoActionDiagnosis_SelectApprovedPhytoUses"))
            {
                command.CommandType = DataAccessCommandType.StoredProcedure;
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", actionIds.Distinct().ToList()));

                using (DataAccessReaderResult reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // One row per action, plot and approved use.
                        if (supportIds != null && !supportIds.Contains(reader.GetGuidValue("SupportId")))
                            continue;

                        Guid actionId = reader.GetGuidValue("ActionId");
                        Guid phytoUseId = reader.GetGuidValue("PhytoUseId");
                        if (!byActionId.TryGetValue(actionId, out List<Guid> ids))
                        {
                            ids = new List<Guid>();
                            byActionId.Add(actionId, ids);
                        }
                        if (!ids.Contains(phytoUseId))
                            ids.Add(phytoUseId);
                        if (!all.Contains(phytoUseId))
                            all.Add(phytoUseId);
                    }
                }

                if (br.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>The findings of the phyto diagnoses asked for on the actions, by diagnosis (ids: action, product, plot;
        /// for the buffer zones: action, plot).</summary>
        public List<Tuple<Diagnosis, List<DiagnosisErrorTarget>>> GetActionErrors(DiagnosisKind diagnoses, List<Guid> actionIds,
            UnitSettings unitSettings, ConnectBase connect, BusinessResult br)
        {
            return GetErrors(diagnoses, new DiagnosisFilter { ActionIds = actionIds }, ActionFieldNames, unitSettings, connect, br, true);
        }

        /// <summary>The findings of the phyto diagnoses asked for on the plots, by diagnosis (ids: plot, action, product).</summary>
        public List<Tuple<Diagnosis, List<DiagnosisErrorTarget>>> GetPlotErrors(DiagnosisKind diagnoses, List<Guid> plotIds,
            UnitSettings unitSettings, ConnectBase connect, BusinessResult br)
        {
            return GetErrors(diagnoses, new DiagnosisFilter { PlotIds = plotIds }, PlotFieldNames, unitSettings, connect, br, false);
        }

        /// <summary>Writes the findings of the phyto diagnoses on the actions in the business result, as the context words them.</summary>
        public void ActionDiagnosis(DiagnosisContext context, DiagnosisKind diagnoses, List<Guid> actionIds, UnitSettings unitSettings, BusinessResult businessResult)
        {
            var errors = GetActionErrors(diagnoses, actionIds, unitSettings, null, businessResult);
            AddWarnings(context, errors, unitSettings, businessResult, true);
        }

        /// <summary>Writes the findings of the phyto diagnoses on the plots in the business result, as the context words them.</summary>
        public void PlotDiagnosis(DiagnosisContext context, DiagnosisKind diagnoses, List<Guid> plotIds, UnitSettings unitSettings, BusinessResult businessResult)
        {
            var errors = GetPlotErrors(diagnoses, plotIds, unitSettings, null, businessResult);
            AddWarnings(context, errors, unitSettings, businessResult, false);
        }

        private List<Tuple<Diagnosis, List<DiagnosisErrorTarget>>> GetErrors(DiagnosisKind diagnoses, DiagnosisFilter filter, string[] fieldNames,
            UnitSettings unitSettings, ConnectBase connect, BusinessResult br, bool forActions)
        {
            var errorItems = new List<Tuple<Diagnosis, List<DiagnosisErrorTarget>>>();
            if (diagnoses == DiagnosisKind.None)
                return errorItems;

            BusinessResult<List<Diagnosis>> diagnosesResult = GetDiagnoses(diagnoses, connect);
            br.Merge(diagnosesResult);
            if (!br.IsSuccess || diagnosesResult.Value == null)
                return errorItems;

            // The buffer zones are computed, not read: their diagnoses run no procedure.
            foreach (Diagnosis diagnosis in diagnosesResult.Value.Where(item => item.DiagnosisKind != DiagnosisKind.PhytoActionZnt))
            {
                List<DiagnosisErrorTarget> targets = ExecuteStoredProcedure(diagnosis, filter, fieldNames, connect, br);
                errorItems.Add(Tuple.Create(diagnosis, targets));
            }

            if (diagnoses.HasFlag(DiagnosisKind.PhytoActionZnt))
            {
                ComputeZnt(filter, unitSettings, connect, errorItems, forActions);
            }

            DiagnosisErrorTarget.RemoveEmptyErrors(errorItems);
            return errorItems;
        }

        /// <summary>The buffer zones of the approved uses of each action (of the actions of the plots, for plots).</summary>
        private void ComputeZnt(DiagnosisFilter filter, UnitSettings unitSettings, ConnectBase connect,
            List<Tuple<Diagnosis, List<DiagnosisErrorTarget>>> errorItems, bool forActions)
        {
            List<Guid> actionIds = forActions ? filter.ActionIds : LoadPlotActionIds(filter.PlotIds, connect);
            var approved = new Dictionary<Guid, List<Guid>>();
            GetApprovedPhytoUseIds(actionIds, approved, new List<Guid>(), connect);

            var zntDiagnosisService = new ZntDiagnosisService(connect ?? new Lanlavik.Progiciel.Data.Connect())
            {
                ErrorItems = errorItems,
                UnitSettings = unitSettings,
                PlotUnit = PlotUnit
            };
            if (forActions)
                zntDiagnosisService.ActionCompute(approved);
            else
                zntDiagnosisService.PlotCompute(approved);
        }

        /// <summary>The phyto actions done on the plots.</summary>
        private static List<Guid> LoadPlotActionIds(List<Guid> plotIds, ConnectBase connect)
        {
            const string sql = @"
SELECT DISTINCT PV.ActionSupport.ActionId
FROM PV.ActionSupport
INNER JOIN PV.Plot ON PV.Plot.SupportId = PV.ActionSupport.SupportId
WHERE PV.ActionSupport.DomainId = @DomainId
  AND PV.Plot.Id IN (SELECT Id FROM @PlotIds)";

            var actionIds = new List<Guid>();
            if (plotIds == null || plotIds.Count == 0)
                return actionIds;

            BusinessResult br = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            using (DataAccessCommand command = session.CreateSqlCommand(sql))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                using (DataAccessReaderResult reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        actionIds.Add(reader.GetGuidValue("ActionId"));
                }
                if (br.IsSuccess)
                    session.Complete();
            }
            return actionIds;
        }

        /// <summary>
        /// The findings as warnings: the buffer zones through the ZNT service's writers, the others through the
        /// generator method of their kind, fed with the columns of the procedure named as its parameters (PhytoName,
        /// PlotName, CropName, UnitSymbol...); a context with no generator writes nothing.
        /// </summary>
        private static void AddWarnings(DiagnosisContext context, List<Tuple<Diagnosis, List<DiagnosisErrorTarget>>> errorItems,
            UnitSettings unitSettings, BusinessResult businessResult, bool forActions)
        {
            foreach (var errorItem in errorItems)
            {
                switch (errorItem.Item1.Code)
                {
                    case ActionZntMapCode:
                        ZntDiagnosisService.AddZntMapActionsWarningInBr(errorItem.Item2, unitSettings, businessResult);
                        continue;
                    case ActionZntNonMapCode:
                        ZntDiagnosisService.AddZntNonMapActionsWarningInBr(errorItem.Item2, unitSettings, businessResult);
                        continue;
                    case PlotZntCode:
                        ZntDiagnosisService.AddZntPlotsWarningInBr(errorItem.Item2, businessResult);
                        continue;
                }

                PhytoDiagnosisBusinessResultGeneratorBase generator = PhytoDiagnosisBusinessResultGeneratorFactory.Create(context, businessResult);
                if (generator == null)
                    continue;

                foreach (DiagnosisErrorTarget target in errorItem.Item2)
                {
                    if (forActions)
                        AddActionWarning(generator, errorItem.Item1.DiagnosisKind, target);
                    else
                        AddPlotWarning(generator, errorItem.Item1.DiagnosisKind, target);
                }
            }
        }

        private static void AddActionWarning(PhytoDiagnosisBusinessResultGeneratorBase generator, DiagnosisKind kind, DiagnosisErrorTarget target)
        {
            Guid actionId = target.Ids[0];
            Guid phytoId = target.Ids[1];
            Guid plotId = target.Ids[2];
            string phytoName = Extra<string>(target, "PhytoName");
            string plotName = Extra<string>(target, "PlotName");
            switch (kind)
            {
                case DiagnosisKind.PhytoSupplyAuthorization:
                    generator.CreateActionDiagnosisWithoutPhytoUseBusinessResult(actionId, phytoId, phytoName);
                    break;
                case DiagnosisKind.PhytoApprovalDose:
                    generator.CreateActionDiagnosisApprovalDoseBusinessResult(actionId, phytoId, plotId, phytoName,
                        Extra<decimal>(target, "ApprovedDose"), Extra<decimal>(target, "UsedDose"), Extra<string>(target, "UnitSymbol"),
                        Extra<string>(target, "SupplyUnitSymbol"), Extra<decimal>(target, "DrenchVolumeByHa"));
                    break;
                case DiagnosisKind.PhytoActionApplicationMaxNumber:
                    generator.CreateActionDiagnosisApplicationMaxNumberBusinessResult(actionId, phytoId, phytoName, plotName,
                        Extra<int>(target, "ApplicationMax"), Extra<bool>(target, "IsSplitPhyto"));
                    break;
                case DiagnosisKind.PhytoActiveSubstance:
                    generator.CreateActionDiagnosisAccumulatedActiveSubstancesBusinessResult(actionId, phytoId, Extra<decimal>(target, "SubstanceMax"),
                        Extra<string>(target, "UnitName"), Extra<string>(target, "SubstanceName"), plotName);
                    break;
                case DiagnosisKind.PhytoTankMixture:
                    generator.CreateActionDiagnosisMixtureBusinessResult(actionId, phytoId, phytoName, Extra<string>(target, "NotAuthorizedPhytoName"));
                    break;
                case DiagnosisKind.PhytoActionAdvisedApplicationPeriod:
                    generator.CreateActionDiagnosisDARPhytoBusinessResult(actionId, phytoId, Extra<int>(target, "DAR"), plotName,
                        Extra<string>(target, "CropName"), Extra<DateTime>(target, "MaxApplicationDate"));
                    break;
                case DiagnosisKind.PhytoReentryDelay:
                    generator.CreateActionDiagnosisPreviousCheckReentryDelayBusinessResult(actionId, phytoName, plotName, Extra<string>(target, "OperationName"),
                        Extra<int>(target, "OutdoorReentryDelay"), Extra<DateTime>(target, "ReentryDate"));
                    break;
            }
        }

        private static void AddPlotWarning(PhytoDiagnosisBusinessResultGeneratorBase generator, DiagnosisKind kind, DiagnosisErrorTarget target)
        {
            Guid plotId = target.Ids[0];
            Guid actionId = target.Ids[1];
            string phytoName = Extra<string>(target, "PhytoName");
            switch (kind)
            {
                case DiagnosisKind.PhytoSupplyAuthorization:
                    generator.CreatePlotDiagnosisNotAuthorizedTargetBusinessResult(plotId, actionId, phytoName);
                    break;
                case DiagnosisKind.PhytoApprovalDose:
                    generator.CreatePlotDiagnosisApprovalDoseBusinessResult(plotId, actionId, phytoName, Extra<short>(target, "HasDrenchVolume"));
                    break;
                case DiagnosisKind.PhytoActionApplicationMaxNumber:
                    generator.CreatePlotDiagnosisApplicationMaxNumberBusinessResult(plotId, actionId, phytoName, Extra<bool>(target, "IsSplitPhyto"));
                    break;
                case DiagnosisKind.PhytoActiveSubstance:
                    generator.CreatePlotDiagnosisAccumulatedActiveSubstanceBusinessResult(plotId, actionId, Extra<string>(target, "SubstanceName"));
                    break;
                case DiagnosisKind.PhytoTankMixture:
                    generator.CreatePlotDiagnosisMixtureBusinessResult(plotId, actionId, Extra<string>(target, "NotApprovedPhytoName"), phytoName);
                    break;
                case DiagnosisKind.PhytoActionAdvisedApplicationPeriod:
                    generator.CreatePlotDiagnosisDARBusinessResult(plotId, actionId, phytoName);
                    break;
                case DiagnosisKind.PhytoReentryDelay:
                    generator.CreatePlotDiagnosisCheckReentryDelayBusinessResult(plotId, actionId);
                    break;
            }
        }

        /// <summary>A column of the procedure, converted to the type of the parameter it feeds; the type's default when
        /// the procedure did not return it (or returned NULL).</summary>
        private static T Extra<T>(DiagnosisErrorTarget target, string name)
        {
            if (!target.ExtraDatas.TryGetValue(name, out object value) || value == null || value is DBNull)
                return default;
            if (value is T typed)
                return typed;
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
