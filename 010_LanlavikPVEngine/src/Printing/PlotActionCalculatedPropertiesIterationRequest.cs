/*
 * Builds a one-row report data source of calculated values for one plot action: supply counts,
 * fertilizer content flags, drench volume per area, harvest intervals and formatted lists of
 * people and equipment. InitCycleWithParameters takes the action, plot and support ids from the
 * nearest known parent iteration's current record. InitDataCache loads one DataTable per value
 * kind into the shared PlotDataCache, but only for fields the report uses, and keeps them while
 * the support stays the same. NeedIterationData then calls InitCycle, which picks the current
 * action's rows from those tables and returns them as a single-row reader.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using Lanlavik;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Reporting.Data;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.PV.Engine.Printing.IterationRequests;
using Lanlavik.PV.Engine.Printing.IterationRequests.Calculators;
using PV.Engine.Entities.Printing.IterationParameters;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Engine.Printing.IterationParameters;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Contient les propriétés de l'itération "PlotActionCalculatedProperties"
    /// </summary>     
    public class PlotActionCalculatedPropertiesIterationRequest : IterationRequestBase
    {
        /// <summary>
        /// Nom de l'itération
        /// </summary>
        public static string StaticName => "Parcelle_interventions_champs_calcules";

        /// <summary>
        /// Nom de l'itération
        /// </summary>
        public override string Name => StaticName;

        /// <summary>
        /// Champs sources utilisés par l'itération
        /// </summary>
        public List<string> UsedFields { set; get; }

        /// <summary>
        /// Backing field of ActionId. InitDataCache, InitCycle and the calculators all read the
        /// current action from it, so it must hold the action being printed before either method
        /// runs; InitCycleFromActionId is the only code here that writes it.
        /// </summary>
        private Guid _actionId;

        /// <summary>
        /// Identifiant de l'intervention de départ
        /// </summary>
        public Guid ActionId
        {
            get { return _actionId; }
            set { _actionId = value; }
        }

        /// <summary>
        /// Backing field of PlotId. It goes into the filter for plot reports and is forced onto the
        /// filter by the cadastral order and seed quantity loads.
        /// </summary>
        private Guid _plotId;

        /// <summary>
        /// Identifiant de la parcelle de départ
        /// </summary>
        public Guid PlotId
        {
            get { return _plotId; }
            set { _plotId = value; }
        }

        /// <summary>
        /// Backing field of SupportId. It is the key of the shared cache: InitDataCache compares it
        /// to LastMainEntityKey and writes it back after every load, so changing it between calls
        /// makes the next call drop all cached tables.
        /// </summary>
        private Guid _supportId;

        /// <summary>
        /// Identifiant du support de départ
        /// </summary>
        public Guid SupportId
        {
            get { return _supportId; }
            set { _supportId = value; }
        }

        /// <summary>
        /// Initialiser le cache avec tous les items de l'itération à changer dans la méthode
        /// </summary>
        /// <returns>true</returns>
        public override bool InitDataCache(Iteration iteration)
        {
            // The cast needs IterationParameters to be a
            // PlotActionCalculatedPropertiesIterationParameters; any other type throws
            // InvalidCastException here, before anything is loaded or any field list is built.
            PlotActionCalculatedPropertiesIterationParameters paramsForIteration = (PlotActionCalculatedPropertiesIterationParameters)this.IterationParameters;
            // The local named actionId holds the support id, not the action id. This local is the
            // value tested for emptiness, compared to LastMainEntityKey and put into
            // filter.SupportId for plot reports.
            Guid actionId = SupportId;
            // The parameter is an integer flag: only the value 1 includes undersown actions in the
            // queries. 0 and every other number exclude them.
            bool includeUndersownActions = paramsForIteration.IsUndersownActionIncluded == 1;
            // Reading Value requires a harvest year to be set. The null-forgiving operator only
            // quiets the compiler; when no harvest year is set, this line throws before the field
            // list is built.
            Guid harvestYearId = paramsForIteration.HarvestYearId!.Value;

            // UsedFields is rebuilt from the iteration's field names on every call. Every load
            // below and every computation in InitCycle is gated on it, so a value whose field the
            // report does not use costs no query. Duplicate names are harmless because only
            // Contains is used on the list.
            UsedFields = new List<string>();
            foreach (Field field in iteration.Fields)
            {
                UsedFields.Add(field.Name);
            }

            // With a support id that GuidHelper.IsNullOrEmpty reports as empty, nothing is loaded
            // and the cache is left as it was. The method still returns true, and InitCycle later
            // reads whatever tables happen to be cached.
            if (!GuidHelper.IsNullOrEmpty(actionId))
            {
                // LastMainEntityKey records the support whose tables are cached. A different
                // support replaces the whole PlotDataCache, so every table below becomes null and
                // is queried again; the same support keeps them. Example: actions A1 and A2 on
                // support S cost one query per used table in total, and moving on to support T
                // resets the cache.
                if (ReportingRequest.ReportingDataCache.LastMainEntityKey != actionId)
                {
                    // Every later access casts EntityDataCache to PlotDataCache. The cache only
                    // ever receives a PlotDataCache here, and those casts rely on it.
                    ReportingRequest.ReportingDataCache.EntityDataCache = new PlotDataCache();
                }

                // One filter object serves every load in this call. The three ids start null and
                // only the harvest year and the undersown flag are always set, so by default a
                // query covers all actions of that harvest year. The concept kind below narrows
                // it, and some later blocks change it further.
                PlotActionCalculatedPropertiesPrintingFilter filter = new PlotActionCalculatedPropertiesPrintingFilter();
                filter.ActionId = null;
                filter.SupportId = null;
                filter.PlotId = null;
                filter.HarvestYearId = harvestYearId;
                filter.IsUndersownActionIncluded = includeUndersownActions;
                // For plot reports the query is narrowed to the current support and plot, while
                // ActionId stays null. All actions of that support then come back in one table,
                // which is why one load can serve every action printed for the support.
                if (ReportingRequest.CurrentConceptKind == ReportConceptKinds.Plot)
                {
                    filter.SupportId = actionId;
                    filter.PlotId = PlotId;
                }
                // For plot-support reports only ActionId is set. The two ifs are independent. A
                // concept kind other than these two leaves all three ids null, so the tables may
                // cover the whole harvest year.
                if (ReportingRequest.CurrentConceptKind == ReportConceptKinds.PlotSupport)
                {
                    filter.ActionId = ActionId;
                }

                // A single BusinessResult is passed to every load in this call. Only the MaxDAR1
                // block writes SQL errors into it through SqlDataExceptionHandler before
                // rethrowing.
                Lanlavik.Data.BusinessResult businessResult = new BusinessResult();
                // An exception in any load stops the remaining loads; the tables already stored
                // stay cached. Tables not reached stay null, so a later call for the same support
                // queries them again. The outer catch hands the exception to
                // IterationExceptionHandler.
                try
                {
                    #region "Nombre actions irrigations"
                    // Pattern shared by the blocks below: query only when the slot is still null
                    // and a field reading it is used, store the table in its own slot, then set
                    // LastMainEntityKey to the support id so the next call with the same support
                    // reuses it. The level argument selects which calculated value the data access
                    // layer returns.
                    if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountWaterDataTable == null && UsedFields.Contains("PINTERV_NBRE_APPROS_IRRIG"))
                    {
                        try
                        {
                            DataTable dataTable = DataAccessDalService.LoadPlotActionCalculatedProperties(filter, Connect, PlotActionCalculatedPlotInfoLevel.Water, businessResult);
                            ((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountWaterDataTable = dataTable;
                            // The key is set only after a successful load. When no table is
                            // needed, the key is not updated, and the next call rebuilds an empty
                            // cache, which costs no query.
                            ReportingRequest.ReportingDataCache.LastMainEntityKey = SupportId;
                        }
                        catch (SqlException)
                        {
                            // The catch only rethrows with the original stack. It records nothing
                            // itself; the exception reaches the outer catch unchanged.
                            throw;
                        }
                    }
                    #endregion

                    #region "Nombre actions semences"
                    // Seed supply counts follow the same gate and filter. InitCycle reads column 0
                    // of the row matching both the current action and the support.
                    if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountSeedDataTable == null && UsedFields.Contains("PINTERV_NBRE_APPROS_SEMENCE"))
                    {
                        try
                        {
                            DataTable dataTable = DataAccessDalService.LoadPlotActionCalculatedProperties(filter, Connect, PlotActionCalculatedPlotInfoLevel.Seed, businessResult);
                            ((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountSeedDataTable = dataTable;
                            ReportingRequest.ReportingDataCache.LastMainEntityKey = SupportId;
                        }
                        catch (SqlException)
                        {
                            throw;
                        }
                    }
                    #endregion

                    #region "Nombre actions fertilisations"
                    // Fertilization supply counts are read back by InitCycle by action and support
                    // in the same way as the irrigation and seed counts.
                    if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountFertiDataTable == null && UsedFields.Contains("PINTERV_NBRE_APPROS_FERTI"))
                    {
                        try
                        {
                            DataTable dataTable = DataAccessDalService.LoadPlotActionCalculatedProperties(filter, Connect, PlotActionCalculatedPlotInfoLevel.Ferti, businessResult);
                            ((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountFertiDataTable = dataTable;
                            ReportingRequest.ReportingDataCache.LastMainEntityKey = SupportId;
                        }
                        catch (SqlException)
                        {
                            throw;
                        }
                    }
                    #endregion

                    #region "Comptes des actions de fertilisation minérale"
                    // The four helpers below use the same gate, but none has its own try. Their
                    // exceptions go straight to the outer catch. They use the filter as the blocks
                    // above left it and do not change it.
                    InitMineralFertiCountDataCache(filter, businessResult);
                    #endregion

                    #region "Comptes des actions de fertilisation organique"
                    InitOrganicFertiCountDataCache(filter, businessResult);
                    #endregion

                    #region "Numéro d'ordre des actions de fertilisation organique"
                    InitOrderNumberOrganicFertiActionDataCache(filter, businessResult);
                    #endregion

                    #region "Numéro d'ordre des actions de fertilisation minérale"
                    InitOrderNumberMineralFertiActionDataCache(filter, businessResult);
                    #endregion

                    #region "Nombre actions phyto"
                    // Phyto supply counts are stored in their own slot and read by InitCycle by
                    // action and support.
                    if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountPhytoDataTable == null && UsedFields.Contains("PINTERV_NBRE_APPROS_PHYTO"))
                    {
                        try
                        {
                            DataTable dataTable = DataAccessDalService.LoadPlotActionCalculatedProperties(filter, Connect, PlotActionCalculatedPlotInfoLevel.Phyto, businessResult);
                            ((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountPhytoDataTable = dataTable;
                            ReportingRequest.ReportingDataCache.LastMainEntityKey = SupportId;
                        }
                        catch (SqlException)
                        {
                            throw;
                        }
                    }
                    #endregion

                    #region "Nombre actions autre approvisionnements"
                    // Other-supply counts are gated on their own field, separately from the
                    // variant without the water supply kind below, so each field can be loaded
                    // alone.
                    if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountOtherDataTable == null && UsedFields.Contains("PINTERV_NBRE_APPROS_AUTRE"))
                    {
                        try
                        {
                            DataTable dataTable = DataAccessDalService.LoadPlotActionCalculatedProperties(filter, Connect, PlotActionCalculatedPlotInfoLevel.Other, businessResult);
                            ((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountOtherDataTable = dataTable;
                            ReportingRequest.ReportingDataCache.LastMainEntityKey = SupportId;
                        }
                        catch (SqlException)
                        {
                            throw;
                        }
                    }
                    #endregion

                    #region "Nombre actions autre approvisionnements sans famille eau"
                    // This count uses its own level and slot. Using this field does not load the
                    // plain other-supply table, nor the reverse.
                    if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountOtherWithoutWaterSupplyKindDataTable == null && UsedFields.Contains("PINTERV_NBRE_APPROS_AUTRE_SANS_FAMILLE_EAU"))
                    {
                        try
                        {
                            DataTable dataTable = DataAccessDalService.LoadPlotActionCalculatedProperties(filter, Connect, PlotActionCalculatedPlotInfoLevel.NoWaterSupplyKindOtherSupply, businessResult);
                            ((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountOtherWithoutWaterSupplyKindDataTable = dataTable;
                            ReportingRequest.ReportingDataCache.LastMainEntityKey = SupportId;
                        }
                        catch (SqlException)
                        {
                            throw;
                        }
                    }
                    #endregion

                    #region "Nombre actions récoltes"
                    // Harvest product counts are read back by InitCycle with both the action and
                    // the support in the filter.
                    if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountHarvestDataTable == null && UsedFields.Contains("PINTERV_NBRE_PRODUIT_REC"))
                    {
                        try
                        {
                            DataTable dataTable = DataAccessDalService.LoadPlotActionCalculatedProperties(filter, Connect, PlotActionCalculatedPlotInfoLevel.Harvest, businessResult);
                            ((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountHarvestDataTable = dataTable;
                            ReportingRequest.ReportingDataCache.LastMainEntityKey = SupportId;
                        }
                        catch (SqlException)
                        {
                            throw;
                        }
                    }
                    #endregion

                    #region "Nombre action approvisionnement"
                    // Loaded once but read twice in InitCycle: first by action only, then by
                    // action and support, with the second read taking precedence when it finds
                    // exactly one row.
                    if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountSupplyDataTable == null && UsedFields.Contains("PINTERV_NBRE_APPROS"))
                    {
                        try
                        {
                            DataTable dataTable = DataAccessDalService.LoadPlotActionCalculatedProperties(filter, Connect, PlotActionCalculatedPlotInfoLevel.Supply, businessResult);
                            ((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountSupplyDataTable = dataTable;
                            ReportingRequest.ReportingDataCache.LastMainEntityKey = SupportId;
                        }
                        catch (SqlException)
                        {
                            throw;
                        }
                    }
                    #endregion

                    #region "Nombre action matériels"
                    // Equipment counts are read back by action only, so the support filter has no
                    // effect on this value in InitCycle.
                    if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountEquipmentDataTable == null && UsedFields.Contains("PINTERV_NBRE_MATERIELS"))
                    {
                        try
                        {
                            DataTable dataTable = DataAccessDalService.LoadPlotActionCalculatedProperties(filter, Connect, PlotActionCalculatedPlotInfoLevel.Equipment, businessResult);
                            ((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountEquipmentDataTable = dataTable;
                            ReportingRequest.ReportingDataCache.LastMainEntityKey = SupportId;
                        }
                        catch (SqlException)
                        {
                            throw;
                        }
                    }
                    #endregion

                    #region "Nombre action intervenants"
                    // Counts of people on the action are also read back by action only.
                    if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountThirdDataTable == null && UsedFields.Contains("PINTERV_NBRE_MO"))
                    {
                        try
                        {
                            DataTable dataTable = DataAccessDalService.LoadPlotActionCalculatedProperties(filter, Connect, PlotActionCalculatedPlotInfoLevel.Third, businessResult);
                            ((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountThirdDataTable = dataTable;
                            ReportingRequest.ReportingDataCache.LastMainEntityKey = SupportId;
                        }
                        catch (SqlException)
                        {
                            throw;
                        }
                    }
                    #endregion

                    #region "Autres cas"
                    // One table serves six content flags. It is loaded when any of the N, P, K,
                    // Ca, Mg or S fields is used, and InitCycle reads each flag from a column
                    // named after the element.
                    if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionFertilizerDataSetNPKCaMgSDataTable == null && (UsedFields.Contains("PINTERV_A_UNE_TENEUR_N") || UsedFields.Contains("PINTERV_A_UNE_TENEUR_P") || UsedFields.Contains("PINTERV_A_UNE_TENEUR_K") || UsedFields.Contains("PINTERV_A_UNE_TENEUR_CA") || UsedFields.Contains("PINTERV_A_UNE_TENEUR_MG") || UsedFields.Contains("PINTERV_A_UNE_TENEUR_S")))
                    {
                        try
                        {
                            DataTable dataTable = DataAccessDalService.LoadPlotActionCalculatedProperties(filter, Connect, PlotActionCalculatedPlotInfoLevel.FertilizerNPKCaMgS, businessResult);
                            ((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionFertilizerDataSetNPKCaMgSDataTable = dataTable;
                            ReportingRequest.ReportingDataCache.LastMainEntityKey = SupportId;
                        }
                        catch (SqlException)
                        {
                            throw;
                        }
                    }

                    // The planned N, P and K flags share one table. It is loaded when any of the
                    // three planned fields is used.
                    if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionPlannedFertilizerDataSetNPKDataTable == null && (UsedFields.Contains("PINTERV_PREVI_A_UNE_TENEUR_N") || UsedFields.Contains("PINTERV_PREVI_A_UNE_TENEUR_P") || UsedFields.Contains("PINTERV_PREVI_A_UNE_TENEUR_K")))
                    {
                        try
                        {
                            DataTable dataTable = DataAccessDalService.LoadPlotActionCalculatedProperties(filter, Connect, PlotActionCalculatedPlotInfoLevel.PlannedFertilizerNPK, businessResult);
                            ((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionPlannedFertilizerDataSetNPKDataTable = dataTable;
                            ReportingRequest.ReportingDataCache.LastMainEntityKey = SupportId;
                        }
                        catch (SqlException)
                        {
                            throw;
                        }
                    }

                    // The drench volume table feeds the per-area volume. InitCycle reads its
                    // surface and volume columns for the current action only.
                    if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionDrenchVolumeDataTable == null && UsedFields.Contains("PINTERV_VOLUME_BOUILLIE_PAR_HA"))
                    {
                        try
                        {
                            DataTable dataTable = DataAccessDalService.LoadPlotActionCalculatedProperties(filter, Connect, PlotActionCalculatedPlotInfoLevel.DrenchVolume, businessResult);
                            ((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionDrenchVolumeDataTable = dataTable;
                            ReportingRequest.ReportingDataCache.LastMainEntityKey = SupportId;
                        }
                        catch (SqlException)
                        {
                            throw;
                        }
                    }

                    // MaxDAR is loaded here, and InitCycle may overwrite it with the value from
                    // the MaxDAR1 table below.
                    if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionMaxDARDataTable == null && UsedFields.Contains("PINTERV_MAX_DAR"))
                    {
                        try
                        {
                            // This assigns filter.SupportId on the shared filter. The value then
                            // stays for every load after this block in the same call, so for
                            // plot-support reports the later tables are also narrowed to the
                            // support. Moving blocks around changes which rows later tables hold.
                            filter.SupportId = SupportId;
                            DataTable dataTable = DataAccessDalService.LoadPlotActionCalculatedProperties(filter, Connect, PlotActionCalculatedPlotInfoLevel.MaxDAR, businessResult);
                            ((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionMaxDARDataTable = dataTable;
                            ReportingRequest.ReportingDataCache.LastMainEntityKey = SupportId;
                        }
                        catch (SqlException)
                        {
                            throw;
                        }
                    }

                    // This table is loaded for the current action only (see below), while the cache
                    // lives per support, so it is reloaded when it holds no row of the current action.
                    if ((((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionMaxDAR1DataTable == null || new DataView(((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionMaxDAR1DataTable, "[ACTION_ID] = '" + ActionId.ToString() + "'", "", DataViewRowState.CurrentRows).Count == 0) && (UsedFields.Contains("PINTERV_MAX_DAR_PLUS_1") || UsedFields.Contains("PINTERV_MAX_DATE_REC_POSSIBLE_PLUS_1")))
                    {
                        try
                        {
                            // Both ids remain on the filter after this block. Later loads in this
                            // call, such as thirds, equipment, patentino and active substances,
                            // are then narrowed to the current action and support whenever this
                            // block ran.
                            filter.SupportId = SupportId;
                            filter.ActionId = ActionId;
                            DataTable dataTable = DataAccessDalService.LoadPlotActionCalculatedProperties(filter, Connect, PlotActionCalculatedPlotInfoLevel.MaxDAR1, businessResult);
                            ((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionMaxDAR1DataTable = dataTable;
                            ReportingRequest.ReportingDataCache.LastMainEntityKey = SupportId;
                        }
                        catch (SqlException ex)
                        {
                            // Unlike the other blocks, this one analyses the SQL error into
                            // businessResult before rethrowing. The rethrow still sends the
                            // exception to the outer catch.
                            new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);
                            throw;
                        }
                    }
                    // Names of the people on the action, later joined into a single line. The
                    // multi-line field below reads the same slot.
                    if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionThirdsDataTable == null && UsedFields.Contains("PINTERV_LISTE_MO"))
                    {
                        try
                        {
                            DataTable dataTable = DataAccessDalService.LoadPlotActionCalculatedProperties(filter, Connect, PlotActionCalculatedPlotInfoLevel.Thirds, businessResult);
                            ((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionThirdsDataTable = dataTable;
                            ReportingRequest.ReportingDataCache.LastMainEntityKey = SupportId;
                        }
                        catch (SqlException)
                        {
                            throw;
                        }
                    }

                    // Same level and slot as the previous block. This block therefore loads only
                    // when the multi-line field is used without the single-line one; otherwise the
                    // slot is no longer null here.
                    if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionThirdsDataTable == null && UsedFields.Contains("PINTERV_LISTE_MO_MULTILIGNES"))
                    {
                        try
                        {
                            DataTable dataTable = DataAccessDalService.LoadPlotActionCalculatedProperties(filter, Connect, PlotActionCalculatedPlotInfoLevel.Thirds, businessResult);
                            ((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionThirdsDataTable = dataTable;
                            ReportingRequest.ReportingDataCache.LastMainEntityKey = SupportId;
                        }
                        catch (SqlException)
                        {
                            throw;
                        }
                    }

                    // People with their durations come from their own level. Column 4 of this
                    // table is formatted into hours and minutes in InitCycle.
                    if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionThirdsWithDurationDataTable == null && UsedFields.Contains("PINTERV_LISTE_MO_AVEC_DUREE"))
                    {
                        try
                        {
                            DataTable dataTable = DataAccessDalService.LoadPlotActionCalculatedProperties(filter, Connect, PlotActionCalculatedPlotInfoLevel.ThirdsWithDuration, businessResult);
                            ((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionThirdsWithDurationDataTable = dataTable;
                            ReportingRequest.ReportingDataCache.LastMainEntityKey = SupportId;
                        }
                        catch (SqlException)
                        {
                            throw;
                        }
                    }

                    // Equipment names, joined with commas in InitCycle.
                    if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionEquipmentDataTable == null && UsedFields.Contains("PINTERV_LISTE_MATERIEL"))
                    {
                        try
                        {
                            DataTable dataTable = DataAccessDalService.LoadPlotActionCalculatedProperties(filter, Connect, PlotActionCalculatedPlotInfoLevel.Equipments, businessResult);
                            ((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionEquipmentDataTable = dataTable;
                            ReportingRequest.ReportingDataCache.LastMainEntityKey = SupportId;
                        }
                        catch (SqlException)
                        {
                            throw;
                        }
                    }

                    // Order numbers of the people. InitCycle keeps only the positive values from
                    // column 2.
                    if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionThirdOrdersDataTable == null && UsedFields.Contains("PINTERV_LISTE_NUM_ORDRE_MO"))
                    {
                        try
                        {
                            DataTable dataTable = DataAccessDalService.LoadPlotActionCalculatedProperties(filter, Connect, PlotActionCalculatedPlotInfoLevel.ThirdOrders, businessResult);
                            ((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionThirdOrdersDataTable = dataTable;
                            ReportingRequest.ReportingDataCache.LastMainEntityKey = SupportId;
                        }
                        catch (SqlException)
                        {
                            throw;
                        }
                    }

                    // Order numbers of the equipment. InitCycle keeps only the positive values
                    // from column 1.
                    if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionEquipmentOrdersDataTable == null && UsedFields.Contains("PINTERV_LISTE_NUM_ORDRE_MATERIEL"))
                    {
                        try
                        {
                            DataTable dataTable = DataAccessDalService.LoadPlotActionCalculatedProperties(filter, Connect, PlotActionCalculatedPlotInfoLevel.EquipmentOrders, businessResult);
                            ((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionEquipmentOrdersDataTable = dataTable;
                            ReportingRequest.ReportingDataCache.LastMainEntityKey = SupportId;
                        }
                        catch (SqlException)
                        {
                            throw;
                        }
                    }

                    // filter.PlotId is set to the current plot and stays set for every later load
                    // in this call. For plot reports it already held this value, so only other
                    // concept kinds are affected.
                    if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCadastralPlotOrdersDataTable == null && UsedFields.Contains("PINTERV_ORDRE_CADASTRALES_PAR_PARCELLE"))
                    {
                        try
                        {
                            filter.PlotId = PlotId;
                            DataTable dataTable = DataAccessDalService.LoadPlotActionCalculatedProperties(filter, Connect, PlotActionCalculatedPlotInfoLevel.CadastralPlotOrders, businessResult);
                            ((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCadastralPlotOrdersDataTable = dataTable;
                            ReportingRequest.ReportingDataCache.LastMainEntityKey = SupportId;
                        }
                        catch (SqlException)
                        {
                            throw;
                        }
                    }

                    // The full and shortened patentino lists share one table, loaded when either
                    // of the two fields is used.
                    if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionThirdWithPatentinoDataTable == null && (UsedFields.Contains("PINTERV_LISTE_MO_PATENTINO") || UsedFields.Contains("PINTERV_LISTE_MO_REDUIT_PATENTINO")))
                    {
                        try
                        {
                            DataTable dataTable = DataAccessDalService.LoadPlotActionCalculatedProperties(filter, Connect, PlotActionCalculatedPlotInfoLevel.ThirdWithPatentino, businessResult);
                            ((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionThirdWithPatentinoDataTable = dataTable;
                            ReportingRequest.ReportingDataCache.LastMainEntityKey = SupportId;
                        }
                        catch (SqlException)
                        {
                            throw;
                        }
                    }

                    // People with patentino number and expiration date use a separate level and
                    // slot from the plain patentino list.
                    if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionThirdsWithPatentinoAndExpirationDateDataTable == null && UsedFields.Contains("PINTERV_LISTE_MO_PATENTINO_EXPIRATIONDATE"))
                    {
                        try
                        {
                            DataTable dataTable = DataAccessDalService.LoadPlotActionCalculatedProperties(filter, Connect, PlotActionCalculatedPlotInfoLevel.ThirdsWithPatentinoAndExpirationDate, businessResult);
                            ((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionThirdsWithPatentinoAndExpirationDateDataTable = dataTable;
                            ReportingRequest.ReportingDataCache.LastMainEntityKey = SupportId;
                        }
                        catch (SqlException)
                        {
                            throw;
                        }
                    }

                    // Equipment with horsepower. InitCycle reads column 3 of this table as a
                    // decimal.
                    if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionEquipmentHorsePowerDataTable == null && UsedFields.Contains("PINTERV_LISTE_MATERIEL_PUISSANCE"))
                    {
                        try
                        {
                            DataTable dataTable = DataAccessDalService.LoadPlotActionCalculatedProperties(filter, Connect, PlotActionCalculatedPlotInfoLevel.EquipmentHorsePower, businessResult);
                            ((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionEquipmentHorsePowerDataTable = dataTable;
                            ReportingRequest.ReportingDataCache.LastMainEntityKey = SupportId;
                        }
                        catch (SqlException)
                        {
                            throw;
                        }
                    }

                    // Equipment with capacity. InitCycle divides column 3 by column 4 and appends
                    // column 5.
                    if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionEquipmentCapacityDataTable == null && UsedFields.Contains("PINTERV_LISTE_MATERIEL_CAPACITE"))
                    {
                        try
                        {
                            DataTable dataTable = DataAccessDalService.LoadPlotActionCalculatedProperties(filter, Connect, PlotActionCalculatedPlotInfoLevel.EquipmentCapacity, businessResult);
                            ((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionEquipmentCapacityDataTable = dataTable;
                            ReportingRequest.ReportingDataCache.LastMainEntityKey = SupportId;
                        }
                        catch (SqlException)
                        {
                            throw;
                        }
                    }

                    // Active substance quantities. InitCycle rounds column 1 to three decimals.
                    if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionActiveSubstanceDataTable == null && UsedFields.Contains("PINTERV_LISTE_QUANTITE_SUBSTANCE_ACTIVE"))
                    {
                        try
                        {
                            DataTable dataTable = DataAccessDalService.LoadPlotActionCalculatedProperties(filter, Connect, PlotActionCalculatedPlotInfoLevel.PlotActionActiveSubstanceQuantity, businessResult);
                            ((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionActiveSubstanceDataTable = dataTable;
                            ReportingRequest.ReportingDataCache.LastMainEntityKey = SupportId;
                        }
                        catch (SqlException)
                        {
                            throw;
                        }
                    }

                    // Grazing dates load only when the document parameters mark grazing dates as
                    // managed; otherwise the slot stays null and InitCycle leaves GrazingDate
                    // unset. This block has no inner catch, so its errors go directly to the outer
                    // handler.
                    if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionGrazingDateDataTable == null && ReportingRequest.DocumentParameters.UniqueFieldsParameters.IsGrazingDateManaged && UsedFields.Contains("PINTERV_DATE_REMISE_EN_PATURAGE"))
                    {
                        DataTable dataTable = DataAccessDalService.LoadPlotActionCalculatedProperties(filter, Connect, PlotActionCalculatedPlotInfoLevel.PlotActionGrazingDate, businessResult);
                        ((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionGrazingDateDataTable = dataTable;
                        ReportingRequest.ReportingDataCache.LastMainEntityKey = SupportId;
                    }

                    if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionSeedQuantity == null && UsedFields.Contains("PINTERV_QUANTITE_SEMENCE"))
                    {
                        try
                        {
                            // Seed quantities go through
                            // PlotActionCalculatedPropertiesDalService.LoadSeedQuantites rather
                            // than the generic loader. The plot id set here also stays on the
                            // filter for every load after it.
                            filter.PlotId = PlotId;
                            DataTable dataTable = PlotActionCalculatedPropertiesDalService.LoadSeedQuantites(filter, Connect, PlotActionCalculatedPlotInfoLevel.PlotActionSeedQuantity, businessResult);
                            ((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionSeedQuantity = dataTable;
                            ReportingRequest.ReportingDataCache.LastMainEntityKey = SupportId;
                        }
                        catch (SqlException)
                        {
                            throw;
                        }
                    }

                    // First farm worker with certificate, loaded through the dedicated DAL service
                    // when either the name or the certificate field is used.
                    if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionFirstFarmLaborWithCertificateDataTable == null && (UsedFields.Contains("PINTERV_MO_NOM") || UsedFields.Contains("PINTERV_MO_CERTIFICAT")))
                    {
                        try
                        {
                            DataTable dataTable = PlotActionCalculatedPropertiesDalService.LoadFarmLaborWithCertificate(filter, Connect, PlotActionCalculatedPlotInfoLevel.FirstFarmLaborWithCertificate, businessResult);
                            ((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionFirstFarmLaborWithCertificateDataTable = dataTable;
                            ReportingRequest.ReportingDataCache.LastMainEntityKey = SupportId;
                        }
                        catch (SqlException)
                        {
                            throw;
                        }
                    }

                    // Agronomist name and agreement, loaded through the dedicated DAL service when
                    // either of the two fields is used.
                    if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionAgronomistDataTable == null && (UsedFields.Contains("PINTERV_AGRONOME_NOM") || UsedFields.Contains("PINTERV_AGRONOME_AGREMENT")))
                    {
                        try
                        {
                            DataTable dataTable = PlotActionCalculatedPropertiesDalService.LoadAgronomist(filter, Connect, PlotActionCalculatedPlotInfoLevel.Agronomist, businessResult);
                            ((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionAgronomistDataTable = dataTable;
                            ReportingRequest.ReportingDataCache.LastMainEntityKey = SupportId;
                        }
                        catch (SqlException)
                        {
                            throw;
                        }
                    }

                    // Equipment with property, joined from column 0 in InitCycle.
                    if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionEquipmentsWithPropertyDataTable == null && UsedFields.Contains("PINTERV_LISTE_MATERIEL_PROPRIETE"))
                    {
                        try
                        {
                            DataTable dataTable = DataAccessDalService.LoadPlotActionCalculatedProperties(filter, Connect, PlotActionCalculatedPlotInfoLevel.EquipmentsProperty, businessResult);
                            ((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionEquipmentsWithPropertyDataTable = dataTable;
                            ReportingRequest.ReportingDataCache.LastMainEntityKey = SupportId;
                        }
                        catch (SqlException)
                        {
                            throw;
                        }
                    }

                    // These two loads run after every filter change above, so they query with
                    // whatever ids the earlier blocks left on the filter.
                    InitNationalIdWorkContractorsDataCache(filter, businessResult);
                    InitIsSeedTreatmentDataCache(filter, businessResult);

                    #endregion
                }
                catch (Exception ex)
                {
                    // Every exception, including rethrown SqlExceptions, is passed to
                    // IterationExceptionHandler together with this request. Unless the handler
                    // throws, execution continues to the return.
                    new IterationExceptionHandler().Analyze(ex, this);
                }
            }

            // Returns true on every path that completes, whether tables were loaded, reused or
            // skipped because of an empty support id.
            return true;
        }

        private void InitNationalIdWorkContractorsDataCache(PlotActionCalculatedPropertiesPrintingFilter filter, Lanlavik.Data.BusinessResult businessResult)
        {
            // Work-contractor national ids use the same null-and-field gate. This table is read by
            // NationalIdWorkContractorsCalculator in InitCycle, not by inline code.
            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.NationalIdWorkContractorsActionDataTable == null && UsedFields.Contains("PINTERV_LISTE_SIRET_PRESTA_TRAVAUX"))
            {
                try
                {
                    DataTable dataTable = DataAccessDalService.LoadPlotActionCalculatedProperties(filter, Connect, PlotActionCalculatedPlotInfoLevel.NationalIdWorkContractorsAction, businessResult);
                    ((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.NationalIdWorkContractorsActionDataTable = dataTable;
                    ReportingRequest.ReportingDataCache.LastMainEntityKey = SupportId;
                }
                catch (SqlException)
                {
                    throw;
                }
            }
        }

        private void InitIsSeedTreatmentDataCache(PlotActionCalculatedPropertiesPrintingFilter filter, Lanlavik.Data.BusinessResult businessResult)
        {
            // The seed treatment table is gated on its own field and read by
            // IsSeedTreatmentCalculator in InitCycle.
            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.IsSeedTreatmentActionDataTable == null && UsedFields.Contains("PINTERV_EST_INTERV_TRAITEMENT_SEMENCE"))
            {
                try
                {
                    DataTable dataTable = DataAccessDalService.LoadPlotActionCalculatedProperties(filter, Connect, PlotActionCalculatedPlotInfoLevel.IsSeedTreatmentAction, businessResult);
                    ((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.IsSeedTreatmentActionDataTable = dataTable;
                    ReportingRequest.ReportingDataCache.LastMainEntityKey = SupportId;
                }
                catch (SqlException)
                {
                    throw;
                }
            }
        }

        private void InitOrganicFertiCountDataCache(PlotActionCalculatedPropertiesPrintingFilter filter, Lanlavik.Data.BusinessResult businessResult)
        {
            // Organic fertilization counts have no inner try. The method is only called inside
            // InitDataCache's try, so its errors still reach IterationExceptionHandler.
            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountOrganicFertiDataTable == null && UsedFields.Contains("PINTERV_NBRE_APPROS_FERTI_ORGA"))
            {
                DataTable dataTable = DataAccessDalService.LoadPlotActionCalculatedProperties(filter, Connect, PlotActionCalculatedPlotInfoLevel.FertiOrgaAction, businessResult);
                ((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountOrganicFertiDataTable = dataTable;
                ReportingRequest.ReportingDataCache.LastMainEntityKey = SupportId;
            }
        }

        private void InitMineralFertiCountDataCache(PlotActionCalculatedPropertiesPrintingFilter filter, Lanlavik.Data.BusinessResult businessResult)
        {
            // Mineral fertilization counts follow the same gate. InitCycleForMineralFertiCount
            // reads the table by action and support.
            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountMineralFertiDataTable == null && UsedFields.Contains("PINTERV_NBRE_APPROS_FERTI_MIN"))
            {
                DataTable dataTable = DataAccessDalService.LoadPlotActionCalculatedProperties(filter, Connect, PlotActionCalculatedPlotInfoLevel.FertiMineralAction, businessResult);
                ((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountMineralFertiDataTable = dataTable;
                ReportingRequest.ReportingDataCache.LastMainEntityKey = SupportId;
            }
        }

        private void InitOrderNumberOrganicFertiActionDataCache(PlotActionCalculatedPropertiesPrintingFilter filter, Lanlavik.Data.BusinessResult businessResult)
        {
            // Order numbers of organic fertilization actions.
            // InitCycleForOrderNumberOrganicFertiAction parses column 0 of the matching row.
            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionOrderNumberOrganicFerti == null && UsedFields.Contains("PINTERV_NUM_ORDRE_ORGA"))
            {
                DataTable dataTable = DataAccessDalService.LoadPlotActionCalculatedProperties(filter, Connect, PlotActionCalculatedPlotInfoLevel.OrderNumberOrganicFerti, businessResult);
                ((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionOrderNumberOrganicFerti = dataTable;
                ReportingRequest.ReportingDataCache.LastMainEntityKey = SupportId;
            }
        }

        private void InitOrderNumberMineralFertiActionDataCache(PlotActionCalculatedPropertiesPrintingFilter filter, Lanlavik.Data.BusinessResult businessResult)
        {
            // Order numbers of mineral fertilization actions, read back the same way by
            // InitCycleForOrderNumberMineralFertiAction.
            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionOrderNumberMineralFerti == null && UsedFields.Contains("PINTERV_NUM_ORDRE_MINERAUX"))
            {
                DataTable dataTable = DataAccessDalService.LoadPlotActionCalculatedProperties(filter, Connect, PlotActionCalculatedPlotInfoLevel.OrderNumberMineralFerti, businessResult);
                ((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionOrderNumberMineralFerti = dataTable;
                ReportingRequest.ReportingDataCache.LastMainEntityKey = SupportId;
            }
        }

        /// <summary>
        /// Evénement déclenché à chaque fois que les données d'une itération sont demandées (utilisateur ou codebehind)
        /// </summary>
        /// <param name="sender">src</param>
        /// <param name="e">Evénement</param>
        /// <returns>true si l'itération a déjà été fournie</returns>
        public override bool NeedIterationData(object sender, Lanlavik.Reporting.Data.Behaviors.Request.NeedIterationDataEventArgs e)
        {
            // This handler is called for any iteration. Only the one whose name matches this
            // request is answered here; every other iteration is passed to NeedOtherIteration.
            if (e.Iteration.Name == Name)
            {
                try
                {
                    // InitCycle reads the tables that InitDataCache stored. If InitDataCache has
                    // not run for the current support, the matching slots are null and those
                    // values stay at their defaults.
                    PlotActionCalculated plotActionCalculated = InitCycle();

                    // A new table is built on every call and holds exactly one row, for the
                    // current action.
                    DataTable dataTable = new DataTable();
                    // The table's Locale drives its culture-sensitive string comparisons and
                    // conversions. Here it is taken from the current culture.
                    dataTable.Locale = System.Globalization.CultureInfo.CurrentCulture;
                    // Values are added by position in Rows.Add below, not by name, so column order
                    // and value order must match exactly. Adding a field means adding its column
                    // and its value at the same position; both lists hold 51 entries.
                    dataTable.Columns.Add("PINTERV_IDINTERV", typeof(System.Guid));
                    dataTable.Columns.Add("PINTERV_SUPPORTID", typeof(System.Guid));
                    dataTable.Columns.Add("PINTERV_NBRE_APPROS_IRRIG", typeof(int));
                    dataTable.Columns.Add("PINTERV_NBRE_APPROS_SEMENCE", typeof(int));
                    dataTable.Columns.Add("PINTERV_NBRE_APPROS_FERTI", typeof(int));
                    dataTable.Columns.Add("PINTERV_NBRE_APPROS_FERTI_MIN", typeof(int));
                    dataTable.Columns.Add("PINTERV_NBRE_APPROS_FERTI_ORGA", typeof(int));
                    dataTable.Columns.Add("PINTERV_NUM_ORDRE_ORGA", typeof(int));
                    dataTable.Columns.Add("PINTERV_NUM_ORDRE_MINERAUX", typeof(int));
                    dataTable.Columns.Add("PINTERV_NBRE_APPROS_PHYTO", typeof(int));
                    dataTable.Columns.Add("PINTERV_NBRE_PRODUIT_REC", typeof(int));
                    dataTable.Columns.Add("PINTERV_NBRE_APPROS", typeof(int));
                    // Drench volume is the only decimal column. The content flags below are ints
                    // that InitCycle sets to 0 or 1.
                    dataTable.Columns.Add("PINTERV_VOLUME_BOUILLIE_PAR_HA", typeof(decimal));
                    dataTable.Columns.Add("PINTERV_A_UNE_TENEUR_N", typeof(int));
                    dataTable.Columns.Add("PINTERV_A_UNE_TENEUR_P", typeof(int));
                    dataTable.Columns.Add("PINTERV_A_UNE_TENEUR_K", typeof(int));
                    dataTable.Columns.Add("PINTERV_A_UNE_TENEUR_MG", typeof(int));
                    dataTable.Columns.Add("PINTERV_A_UNE_TENEUR_S", typeof(int));
                    dataTable.Columns.Add("PINTERV_A_UNE_TENEUR_CA", typeof(int));
                    dataTable.Columns.Add("PINTERV_MAX_DAR", typeof(int));

                    dataTable.Columns.Add("PINTERV_NBRE_APPROS_AUTRE", typeof(int));
                    dataTable.Columns.Add("PINTERV_NBRE_MATERIELS", typeof(int));
                    dataTable.Columns.Add("PINTERV_NBRE_MO", typeof(int));
                    dataTable.Columns.Add("PINTERV_NBRE_APPROS_AUTRE_SANS_FAMILLE_EAU", typeof(int));
                    dataTable.Columns.Add("PINTERV_LISTE_MO", typeof(string));
                    dataTable.Columns.Add("PINTERV_LISTE_MO_MULTILIGNES", typeof(string));
                    dataTable.Columns.Add("PINTERV_LISTE_MATERIEL", typeof(string));
                    dataTable.Columns.Add("PINTERV_LISTE_NUM_ORDRE_MO", typeof(string));
                    dataTable.Columns.Add("PINTERV_LISTE_NUM_ORDRE_MATERIEL", typeof(string));
                    dataTable.Columns.Add("PINTERV_ORDRE_CADASTRALES_PAR_PARCELLE", typeof(string));
                    dataTable.Columns.Add("PINTERV_LISTE_MO_AVEC_DUREE", typeof(string));
                    dataTable.Columns.Add("PINTERV_LISTE_MO_PATENTINO", typeof(string));
                    dataTable.Columns.Add("PINTERV_LISTE_MO_PATENTINO_EXPIRATIONDATE", typeof(string));
                    dataTable.Columns.Add("PINTERV_LISTE_MO_REDUIT_PATENTINO", typeof(string));
                    dataTable.Columns.Add("PINTERV_LISTE_MATERIEL_PUISSANCE", typeof(string));
                    dataTable.Columns.Add("PINTERV_LISTE_MATERIEL_CAPACITE", typeof(string));
                    dataTable.Columns.Add("PINTERV_PREVI_A_UNE_TENEUR_N", typeof(int));
                    dataTable.Columns.Add("PINTERV_PREVI_A_UNE_TENEUR_P", typeof(int));
                    dataTable.Columns.Add("PINTERV_PREVI_A_UNE_TENEUR_K", typeof(int));
                    dataTable.Columns.Add("PINTERV_LISTE_QUANTITE_SUBSTANCE_ACTIVE", typeof(string));
                    // The MaxDAR plus one value and its shifted harvest date come from the same
                    // computation in InitCycle.
                    dataTable.Columns.Add("PINTERV_MAX_DAR_PLUS_1", typeof(int));
                    dataTable.Columns.Add("PINTERV_MAX_DATE_REC_POSSIBLE_PLUS_1", typeof(DateTime));
                    // The grazing date stays unset unless grazing dates are managed and a single
                    // matching row has a date.
                    dataTable.Columns.Add("PINTERV_DATE_REMISE_EN_PATURAGE", typeof(DateTime));
                    dataTable.Columns.Add("PINTERV_MO_NOM", typeof(string));
                    dataTable.Columns.Add("PINTERV_MO_CERTIFICAT", typeof(string));
                    dataTable.Columns.Add("PINTERV_AGRONOME_NOM", typeof(string));
                    dataTable.Columns.Add("PINTERV_AGRONOME_AGREMENT", typeof(string));
                    dataTable.Columns.Add("PINTERV_QUANTITE_SEMENCE", typeof(string));
                    dataTable.Columns.Add("PINTERV_LISTE_MATERIEL_PROPRIETE", typeof(string));
                    dataTable.Columns.Add("PINTERV_LISTE_SIRET_PRESTA_TRAVAUX", typeof(string));
                    // The seed treatment flag is an int column filled from
                    // IsSeedTreatmentCalculator's result.
                    dataTable.Columns.Add("PINTERV_EST_INTERV_TRAITEMENT_SEMENCE", typeof(int));

                    // The two ids fill the first two columns and PlotActionCalculated supplies the
                    // rest in column order. A null item takes the column's default value, which is
                    // DBNull here since no column sets another default.
                    dataTable.Rows.Add(new object[]{ActionId
                                                    ,SupportId
                                                    ,plotActionCalculated.WaterSupplyNumber
                                                    ,plotActionCalculated.SeedSupplyNumber
                                                    ,plotActionCalculated.FertiSupplyNumber
                                                    ,plotActionCalculated.MineralFertiSupplyNumber
                                                    ,plotActionCalculated.OrganicFertiSupplyNumber
                                                    ,plotActionCalculated.OrderNumberOrganicFertiAction
                                                    ,plotActionCalculated.OrderNumberMineralFertiAction
                                                    ,plotActionCalculated.PhytoSupplyNumber
                                                    ,plotActionCalculated.HarvestSupplyNumber
                                                    ,plotActionCalculated.SupplyNumber
                                                    ,plotActionCalculated.DrenchVolumeByHa
                                                    ,plotActionCalculated.HasNContent
                                                    ,plotActionCalculated.HasPContent
                                                    ,plotActionCalculated.HasKContent
                                                    ,plotActionCalculated.HasMgContent
                                                    ,plotActionCalculated.HasSContent
                                                    ,plotActionCalculated.HasCaContent
                                                    ,plotActionCalculated.MaxDAR
                                                    ,plotActionCalculated.OtherSupplyNumber
                                                    ,plotActionCalculated.EquipmentNumber
                                                    ,plotActionCalculated.ThirdNumber
                                                    ,plotActionCalculated.OtherSupplyWithoutWaterSupplyKindNumber
                                                    ,plotActionCalculated.Thirds
                                                    ,plotActionCalculated.ThirdsMultiRows
                                                    ,plotActionCalculated.Equipments
                                                    ,plotActionCalculated.ThirdOrders
                                                    ,plotActionCalculated.EquipmentOrders
                                                    ,plotActionCalculated.CadastralPlotOrders
                                                    ,plotActionCalculated.ThirdsWithDuration
                                                    ,plotActionCalculated.ThirdsWithPatentino
                                                    ,plotActionCalculated.ThirdsWithPatentinoExpirationDate
                                                    ,plotActionCalculated.ShortThirdsWithPatentino
                                                    ,plotActionCalculated.EquipmentHorsePower
                                                    ,plotActionCalculated.EquipmentCapacity
                                                    ,plotActionCalculated.HasNContentPlanned
                                                    ,plotActionCalculated.HasPContentPlanned
                                                    ,plotActionCalculated.HasKContentPlanned
                                                    ,plotActionCalculated.ActiveSubstanceQuantity
                                                    ,plotActionCalculated.MaxDAR1
                                                    ,plotActionCalculated.PossibleHarvestDate1
                                                    ,plotActionCalculated.GrazingDate
                                                    ,plotActionCalculated.FarmLaborName
                                                    ,plotActionCalculated.FarmLaborCertificate
                                                    ,plotActionCalculated.AgronomistName
                                                    ,plotActionCalculated.AgronomistAgreement
                                                    ,plotActionCalculated.SeedQuantities
                                                    ,plotActionCalculated.EquipmentsProperty
                                                    ,plotActionCalculated.NationalIdWorkContractors
                                                    ,plotActionCalculated.IsSeedTreatment
                                                    });

                    // CreateDataReader returns a DataTableReader over the single row. It is handed
                    // back through e.DataSource.
                    e.DataSource = dataTable.CreateDataReader();
                }
                catch (Exception ex)
                {
                    // Any failure while computing or building the row goes to
                    // IterationExceptionHandler, and this method then leaves e.DataSource
                    // unassigned.
                    new IterationExceptionHandler().Analyze(ex, this);
                }
            }
            else
            {
                // The name did not match, so the request is forwarded to NeedOtherIteration with
                // this iteration's name, sender and event arguments.
                NeedOtherIteration(Name, sender, e);
            }
            // Returns true in both branches, whether this request answered the iteration or passed
            // it on.
            return true;
        }

        /// <summary>
        /// Initialisation de l'id à utiliser pour le Data Cache
        /// </summary>
        /// <param name="iteration">Itération en cours de lecture</param>
        /// <param name="idForDataContext">Id recupéré pour la recherche</param>
        public override void InitCycleWithParameters(Iteration iteration, out System.Guid? idForDataContext)
        {
            // idForDataContext is always null here. The ids are passed on through
            // InitCycleFromActionId instead of through this out parameter.
            idForDataContext = null;

            Iteration parent;

            Guid? actionId = null;
            Guid? plotId = null;
            Guid? supportId = null;

            // Parents are tried in a fixed order and the first match wins: support harvest,
            // support supply, action plot, plot action, then fertilization plot action. Each
            // parent stores the three ids under its own column names.
            parent = GetParentIterationInTree(PlotActionSupportHarvestIterationRequest.StaticName, iteration);
            // The first two branches need a current record. They cast with (Guid), which throws
            // InvalidCastException if a column holds DBNull.
            if (parent != null && parent.CurrentDataRecord != null)
            {
                plotId = (Guid)parent.CurrentDataRecord["PINTERVPRODREC_PLOTID"];
                supportId = (Guid)parent.CurrentDataRecord["PINTERVPRODREC_SUPPORTID"];
                actionId = (Guid)parent.CurrentDataRecord["PINTERVPRODREC_INTERVID"];
                InitCycleFromActionId(actionId.Value, plotId.Value, supportId.Value);
                return;
            }

            parent = GetParentIterationInTree(PlotActionSupportSupplyIterationRequest.StaticName, iteration);
            if (parent != null && parent.CurrentDataRecord != null)
            {
                plotId = (Guid)parent.CurrentDataRecord["PINTERVAPPRO_IDPLOT"];
                supportId = (Guid)parent.CurrentDataRecord["PINTERVAPPRO_IDSUPPORT"];
                actionId = (Guid)parent.CurrentDataRecord["PINTERVAPPRO_IDINTERV"];
                InitCycleFromActionId(actionId.Value, plotId.Value, supportId.Value);
                return;
            }

            parent = GetParentIterationInTree(ActionPlotIterationRequest.StaticName, iteration);
            // From here on, only the parent itself is checked. Columns are read with as Guid?, so
            // a DBNull column becomes null and the following Value throws
            // InvalidOperationException.
            if (parent != null)
            {
                plotId = parent.CurrentDataRecord["INTERVPARC_PARCIDT"] as Guid?;
                supportId = parent.CurrentDataRecord["INTERVPARC_SUPPORTID"] as Guid?;
                actionId = parent.CurrentDataRecord["INTERVPARC_INTERVIDT"] as Guid?;
                InitCycleFromActionId(actionId.Value, plotId.Value, supportId.Value);
                return;
            }
            parent = GetParentIterationInTree(PlotActionIterationRequest.StaticName, iteration);
            if (parent != null)
            {
                plotId = parent.CurrentDataRecord["PINTERV_IDPLOT"] as Guid?;
                supportId = parent.CurrentDataRecord["PINTERV_IDSUPPORT"] as Guid?;
                actionId = parent.CurrentDataRecord["PINTERV_IDINTERV"] as Guid?;
                InitCycleFromActionId(actionId.Value, plotId.Value, supportId.Value);
                return;
            }

            // The last branch needs no return. If no parent matches at all, the three properties
            // keep the values from the previous cycle.
            parent = GetParentIterationInTree(FertiPlotActionIterationRequest.StaticName, iteration);
            if (parent != null)
            {
                plotId = parent.CurrentDataRecord["PARC_FUM_INTERV_IDPARC"] as Guid?;
                supportId = parent.CurrentDataRecord["PARC_FUM_INTERV_IDSUPPORT"] as Guid?;
                actionId = parent.CurrentDataRecord["PARC_FUM_INTERV_IDINTERV"] as Guid?;
                InitCycleFromActionId(actionId.Value, plotId.Value, supportId.Value);
            }
        }

        /// <summary>
        /// Initialisation en fonction de l'id d'une intervention
        /// </summary>
        /// <param name="actionId">Id de l'intervention</param>
        /// <param name="plotId">Id de la parcelle</param>
        /// <param name="supportId">Id du support</param>
        public void InitCycleFromActionId(Guid actionId, Guid plotId, Guid supportId)
        {
            // This method only stores the ids. Loading happens in InitDataCache and computing in
            // InitCycle, and both read these properties.
            ActionId = actionId;
            PlotId = plotId;
            SupportId = supportId;
        }

        private PlotActionCalculated InitCycle()
        {
            // This is the same cast as in InitDataCache. It is needed again only for the drench
            // volume conversion.
            PlotActionCalculatedPropertiesIterationParameters paramsForIteration = (PlotActionCalculatedPropertiesIterationParameters)this.IterationParameters;
            // This value is the divisor of the drench volume. A zero value makes the decimal
            // division below throw DivideByZeroException, but only when that field is computed.
            decimal drenchVolumeUnitConversion = paramsForIteration.DrenchVolumeUnitConversion;

            // Properties not set by any block below keep PlotActionCalculated's own defaults.
            PlotActionCalculated result = new PlotActionCalculated();

            #region "La surface utilisée dépend du type de document couramment"
            // Only this lookup checks ReportingRequest for null. Every block below dereferences it
            // without a check.
            if (ReportingRequest != null)
            {
                // The surface conversion is chosen by the current document kind. Kinds not in the
                // dictionary fall back to the NoDocument entry, which is then read without a
                // check.
                if (ReportingRequest.DocumentParameters.UniqueFieldsParameters.DicUnitConversionFromDocumentKinds.ContainsKey(ReportingRequest.CurrentDocumentKind))
                {
                    result.SurfaceUnitConversion = ReportingRequest.DocumentParameters.UniqueFieldsParameters.DicUnitConversionFromDocumentKinds[ReportingRequest.CurrentDocumentKind];
                }
                else
                {
                    result.SurfaceUnitConversion = ReportingRequest.DocumentParameters.UniqueFieldsParameters.DicUnitConversionFromDocumentKinds[DocumentKinds.NoDocument];
                }
            }
            #endregion
            #region "Calcul"

            #region "Nombre actions irrigations"
            // Pattern for the count blocks: filter the cached table by action and support id and
            // copy column 0 only when exactly one row matches. No match or several matches leave
            // the property at its default. The (Int32) cast throws if the value is DBNull.
            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountWaterDataTable != null && UsedFields.Contains("PINTERV_NBRE_APPROS_IRRIG"))
            {
                // The row filter compares the id columns with the Guid text. The table may hold
                // every action of the support, so this filter is what ties the value to the
                // current action.
                DataView dataView = new DataView(((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountWaterDataTable, "[ACTION_ID] = '" + ActionId.ToString() + "' AND [SUPPORT_ID] = '" + SupportId.ToString() + "'", "", DataViewRowState.CurrentRows);

                if (dataView.Count == 1)
                {
                    result.WaterSupplyNumber = (Int32)dataView[0][0];
                }
            }
            #endregion

            #region "Nombre actions semences"
            // The seed count uses the same exact-one-row rule filtered by action and support.
            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountSeedDataTable != null && UsedFields.Contains("PINTERV_NBRE_APPROS_SEMENCE"))
            {
                DataView dataView = new DataView(((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountSeedDataTable, "[ACTION_ID] = '" + ActionId.ToString() + "' AND [SUPPORT_ID] = '" + SupportId.ToString() + "'", "", DataViewRowState.CurrentRows);

                if (dataView.Count == 1)
                {
                    result.SeedSupplyNumber = (Int32)dataView[0][0];
                }
            }
            #endregion

            #region "Nombre actions fertilisations"
            // The fertilization count uses the same rule. The mineral and organic splits are
            // filled by the helpers just below.
            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountFertiDataTable != null && UsedFields.Contains("PINTERV_NBRE_APPROS_FERTI"))
            {
                DataView dataView = new DataView(((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountFertiDataTable, "[ACTION_ID] = '" + ActionId.ToString() + "' AND [SUPPORT_ID] = '" + SupportId.ToString() + "'", "", DataViewRowState.CurrentRows);

                if (dataView.Count == 1)
                {
                    result.FertiSupplyNumber = (Int32)dataView[0][0];
                }
            }
            #endregion

            #region "Comptes des actions de fertilisation minérale"
            // The four helpers fill the mineral and organic counts and order numbers the same way,
            // each disposing its DataView through using.
            InitCycleForMineralFertiCount(result);
            #endregion

            #region "Comptes des actions de fertilisation organique"
            InitCycleForOrganicFertiCount(result);
            #endregion

            #region "Numéro d'ordre des actions de fertilisation organique"
            InitCycleForOrderNumberOrganicFertiAction(result);
            #endregion

            #region "Numéro d'ordre des actions de fertilisation minérale"
            InitCycleForOrderNumberMineralFertiAction(result);
            #endregion

            #region "Nombre actions phyto"
            // The phyto count is filtered by action and support; a view with two or more rows sets
            // nothing.
            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountPhytoDataTable != null && UsedFields.Contains("PINTERV_NBRE_APPROS_PHYTO"))
            {
                DataView dataView = new DataView(((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountPhytoDataTable, "[ACTION_ID] = '" + ActionId.ToString() + "' AND [SUPPORT_ID] = '" + SupportId.ToString() + "'", "", DataViewRowState.CurrentRows);

                if (dataView.Count == 1)
                {
                    result.PhytoSupplyNumber = (Int32)dataView[0][0];
                }
            }
            #endregion

            #region "Nombre actions autres approvisionnements"
            // The other-supply count uses the same rule.
            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountOtherDataTable != null && UsedFields.Contains("PINTERV_NBRE_APPROS_AUTRE"))
            {
                DataView dataView = new DataView(((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountOtherDataTable, "[ACTION_ID] = '" + ActionId.ToString() + "' AND [SUPPORT_ID] = '" + SupportId.ToString() + "'", "", DataViewRowState.CurrentRows);

                if (dataView.Count == 1)
                {
                    result.OtherSupplyNumber = (Int32)dataView[0][0];
                }
            }
            #endregion

            #region "Nombre actions autres approvisionnements sans famille eau"
            // The count without the water supply kind is read from its own table with the same
            // filter.
            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountOtherWithoutWaterSupplyKindDataTable != null && UsedFields.Contains("PINTERV_NBRE_APPROS_AUTRE_SANS_FAMILLE_EAU"))
            {
                DataView dataView = new DataView(((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountOtherWithoutWaterSupplyKindDataTable, "[ACTION_ID] = '" + ActionId.ToString() + "' AND [SUPPORT_ID] = '" + SupportId.ToString() + "'", "", DataViewRowState.CurrentRows);

                if (dataView.Count == 1)
                {
                    result.OtherSupplyWithoutWaterSupplyKindNumber = (Int32)dataView[0][0];
                }
            }
            #endregion

            #region "Nombre actions approvisionnement"
            // This first read filters by action only. A later read of the same table by action and
            // support overwrites SupplyNumber when it finds one row. Example: rows for the action
            // on supports S1 and S2 make this read find two rows and set nothing; the later read
            // finds the S1 row and uses it.
            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountSupplyDataTable != null && UsedFields.Contains("PINTERV_NBRE_APPROS"))
            {
                DataView dataView = new DataView(((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountSupplyDataTable, "[ACTION_ID] = '" + ActionId.ToString() + "'", "", DataViewRowState.CurrentRows);
                if (dataView.Count == 1)
                {
                    result.SupplyNumber = (Int32)dataView[0][0];
                }
            }
            #endregion

            #region "Nombre action matériels"
            // The equipment count is filtered by action only, so it is the same for every support
            // of that action.
            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountEquipmentDataTable != null && UsedFields.Contains("PINTERV_NBRE_MATERIELS"))
            {
                DataView dataView = new DataView(((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountEquipmentDataTable, "[ACTION_ID] = '" + ActionId.ToString() + "'", "", DataViewRowState.CurrentRows);
                if (dataView.Count == 1)
                {
                    result.EquipmentNumber = (Int32)dataView[0][0];
                }
            }
            #endregion

            #region "Nombre action intervenants"
            // The count of people is also filtered by action only.
            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountThirdDataTable != null && UsedFields.Contains("PINTERV_NBRE_MO"))
            {
                DataView dataView = new DataView(((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountThirdDataTable, "[ACTION_ID] = '" + ActionId.ToString() + "'", "", DataViewRowState.CurrentRows);
                if (dataView.Count == 1)
                {
                    result.ThirdNumber = (Int32)dataView[0][0];
                }
            }
            #endregion

            #region "Nombre action récoltes"
            // The harvest count is filtered by action and support and feeds
            // PINTERV_NBRE_PRODUIT_REC.
            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountHarvestDataTable != null && UsedFields.Contains("PINTERV_NBRE_PRODUIT_REC"))
            {
                DataView dataView = new DataView(((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountHarvestDataTable, "[ACTION_ID] = '" + ActionId.ToString() + "' AND [SUPPORT_ID] = '" + SupportId.ToString() + "'", "", DataViewRowState.CurrentRows);
                if (dataView.Count == 1)
                {
                    result.HarvestSupplyNumber = (Int32)dataView[0][0];
                }
            }
            #endregion
            // This is the second read of the supply count, by action and support. When it finds
            // exactly one row, it wins; otherwise the value from the action-only read stays.
            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountSupplyDataTable != null && UsedFields.Contains("PINTERV_NBRE_APPROS"))
            {
                DataView dataView = new DataView(((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountSupplyDataTable, "[ACTION_ID] = '" + ActionId.ToString() + "' AND [SUPPORT_ID] = '" + SupportId.ToString() + "'", "", DataViewRowState.CurrentRows);
                if (dataView.Count == 1)
                {
                    result.SupplyNumber = (Int32)dataView[0][0];
                }
            }
            #region "Autres cas"
            // The content flags need the table and at least one of the six fields. The first row
            // for the action decides all six flags at once.
            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionFertilizerDataSetNPKCaMgSDataTable != null)
            {
                if (UsedFields.Contains("PINTERV_A_UNE_TENEUR_N") || UsedFields.Contains("PINTERV_A_UNE_TENEUR_P") || UsedFields.Contains("PINTERV_A_UNE_TENEUR_K") || UsedFields.Contains("PINTERV_A_UNE_TENEUR_CA") || UsedFields.Contains("PINTERV_A_UNE_TENEUR_MG") || UsedFields.Contains("PINTERV_A_UNE_TENEUR_S"))
                {
                    DataView dataView = new DataView(((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionFertilizerDataSetNPKCaMgSDataTable, "[ACTION_ID] = '" + ActionId.ToString() + "'", "", DataViewRowState.CurrentRows);
                    // When no row matches, the six flags keep their defaults, so HasContent never
                    // receives an empty view.
                    if (dataView.Count >= 1)
                    {
                        // Each element reads its own column by name, such as N_CONTENT or
                        // CA_CONTENT. The table therefore needs all six columns even when only one
                        // field is used.
                        result.HasNContent = HasContent(dataView, "N");
                        result.HasPContent = HasContent(dataView, "P");
                        result.HasKContent = HasContent(dataView, "K");
                        result.HasMgContent = HasContent(dataView, "MG");
                        result.HasSContent = HasContent(dataView, "S");
                        result.HasCaContent = HasContent(dataView, "CA");
                    }
                }
            }

            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionPlannedFertilizerDataSetNPKDataTable != null)
            {
                if (UsedFields.Contains("PINTERV_PREVI_A_UNE_TENEUR_N") || UsedFields.Contains("PINTERV_PREVI_A_UNE_TENEUR_P") || UsedFields.Contains("PINTERV_PREVI_A_UNE_TENEUR_K"))
                {
                    // Planned values are read by position: columns 0, 1 and 2 hold N, P and K, and
                    // DBNull counts as 0.
                    DataView dataView = new DataView(((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionPlannedFertilizerDataSetNPKDataTable, "[ACTION_ID] = '" + ActionId.ToString() + "'", "", DataViewRowState.CurrentRows);
                    if (dataView.Count >= 1)
                    {
                        decimal n = 0;
                        if (dataView[0][0] != DBNull.Value)
                        {
                            n = (decimal)dataView[0][0];
                        }
                        decimal p = 0;
                        if (dataView[0][1] != DBNull.Value)
                        {
                            p = (decimal)dataView[0][1];
                        }
                        decimal k = 0;
                        if (dataView[0][2] != DBNull.Value)
                        {
                            k = (decimal)dataView[0][2];
                        }
                        // These flags are only ever raised to 1, never written back to 0. Example:
                        // n = 12.5, p = 0 and k = DBNull set HasNContentPlanned to 1 and leave the
                        // other two untouched.
                        if (n > 0)
                        {
                            result.HasNContentPlanned = 1;
                        }
                        if (p > 0)
                        {
                            result.HasPContentPlanned = 1;
                        }
                        if (k > 0)
                        {
                            result.HasKContentPlanned = 1;
                        }
                    }
                }
            }

            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionDrenchVolumeDataTable != null && UsedFields.Contains("PINTERV_VOLUME_BOUILLIE_PAR_HA"))
            {
                // The drench volume needs exactly one row for the action. Column 0 is the surface
                // and column 1 the volume.
                DataView dataView = new DataView(((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionDrenchVolumeDataTable, "[ACTION_ID] = '" + ActionId.ToString() + "'", "", DataViewRowState.CurrentRows);
                if (dataView.Count == 1)
                {
                    decimal surface = 0;
                    if (dataView[0][0] != DBNull.Value)
                    {
                        surface = (decimal)dataView[0][0];
                    }
                    decimal volume = 0;
                    if (dataView[0][1] != DBNull.Value)
                    {
                        volume = (decimal)dataView[0][1];
                    }
                    // A zero or DBNull value in either column skips the calculation and leaves
                    // DrenchVolumeByHa at its default. This also keeps a zero surface from
                    // becoming a divisor.
                    if (surface != 0 && volume != 0)
                    {
                        // The volume is scaled by the drench conversion and divided by the surface
                        // scaled by the document's surface conversion. Example: volume 500, drench
                        // conversion 1, surface 25000 and surface conversion 10000 give 25000 /
                        // 10000 = 2.5, then 500 / 1 / 2.5 = 200. A zero SurfaceUnitConversion
                        // throws DivideByZeroException.
                        result.DrenchVolumeByHa = volume / drenchVolumeUnitConversion / (surface / result.SurfaceUnitConversion);
                    }
                }
            }

            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionMaxDARDataTable != null && UsedFields.Contains("PINTERV_MAX_DAR"))
            {
                // MaxDAR is copied only from exactly one row, matched by action and support, whose
                // column 0 is not DBNull.
                DataView dataView = new DataView(((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionMaxDARDataTable, "[ACTION_ID] = '" + ActionId.ToString() + "' AND [SUPPORT_ID] = '" + SupportId.ToString() + "'", "", DataViewRowState.CurrentRows);
                if (dataView.Count == 1 && dataView[0][0] != DBNull.Value)
                {
                    result.MaxDAR = (Int32)dataView[0][0];
                }
            }

            // When this table has a value, it also overwrites MaxDAR. PINTERV_MAX_DAR can
            // therefore come from this table even after the block above has set it.
            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionMaxDAR1DataTable != null)
            {
                if (UsedFields.Contains("PINTERV_MAX_DAR_PLUS_1") || UsedFields.Contains("PINTERV_MAX_DATE_REC_POSSIBLE_PLUS_1"))
                {
                    DataView dataView = new DataView(((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionMaxDAR1DataTable, "[ACTION_ID] = '" + ActionId.ToString() + "' AND [SUPPORT_ID] = '" + SupportId.ToString() + "'", "", DataViewRowState.CurrentRows);
                    if (dataView.Count == 1)
                    {
                        // Column 3 is the base date and column 0 the interval in days. Without an
                        // interval, the base date is returned unchanged.
                        if (dataView[0][3] != DBNull.Value)
                        {
                            result.PossibleHarvestDate1 = (DateTime)dataView[0][3];
                        }
                        if (dataView[0][0] != DBNull.Value)
                        {
                            result.MaxDAR = (Int32)dataView[0][0];
                            // A positive interval is increased by one, and the base date is
                            // shifted by the result. Example: an interval of 21 gives MaxDAR1 = 22
                            // and a date of the base date plus 22 days. An interval of 0 or less
                            // leaves MaxDAR1 untouched and the date unshifted.
                            if (result.MaxDAR > 0)
                            {
                                result.MaxDAR1 = result.MaxDAR + 1;
                                result.PossibleHarvestDate1 = ((DateTime)dataView[0][3]).AddDays(result.MaxDAR1);
                            }
                            else
                            {
                                result.PossibleHarvestDate1 = (DateTime)dataView[0][3];
                            }
                        }
                    }
                }
            }

            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionThirdsDataTable != null && UsedFields.Contains("PINTERV_LISTE_MO"))
            {
                // Every row of the action is joined, in table order, regardless of support.
                DataView dataView = new DataView(((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionThirdsDataTable, "[ACTION_ID] = '" + ActionId.ToString() + "'", "", DataViewRowState.CurrentRows);
                if (dataView.Count >= 1)
                {
                    int i = 0;
                    StringBuilder listThirds = new StringBuilder();
                    // The separator is added before each entry after the first, and column 1 is
                    // written before column 0. Example: rows (column 0 X, column 1 Y) and (column
                    // 0 Z, column 1 DBNull) give "Y X, Z".
                    for (; i != dataView.Count; i++)
                    {
                        if (listThirds.Length > 0)
                        {
                            listThirds.Append(", ");
                        }
                        if (dataView[i][1] != DBNull.Value && dataView[i][0] != DBNull.Value)
                        {
                            listThirds.Append((string)dataView[i][1] + " " + (string)dataView[i][0]);
                        }
                        else if (dataView[i][1] == DBNull.Value)
                        {
                            listThirds.Append((string)dataView[i][0]);
                        }
                        else if (dataView[i][0] == DBNull.Value)
                        {
                            listThirds.Append((string)dataView[i][1]);
                        }
                    }
                    result.Thirds = listThirds.ToString();
                }
            }

            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionThirdsDataTable != null && UsedFields.Contains("PINTERV_LISTE_MO_MULTILIGNES"))
            {
                // The composition is the same as the single-line list, but entries are separated
                // by a bare carriage return with no line feed.
                DataView dataView = new DataView(((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionThirdsDataTable, "[ACTION_ID] = '" + ActionId.ToString() + "'", "", DataViewRowState.CurrentRows);
                if (dataView.Count >= 1)
                {
                    int i = 0;
                    StringBuilder listThirds = new StringBuilder();
                    for (; i != dataView.Count; i++)
                    {
                        if (listThirds.Length > 0)
                        {
                            listThirds.Append("\r");
                        }
                        if (dataView[i][1] != DBNull.Value && dataView[i][0] != DBNull.Value)
                        {
                            listThirds.Append((string)dataView[i][1] + " " + (string)dataView[i][0]);
                        }
                        else if (dataView[i][1] == DBNull.Value)
                        {
                            listThirds.Append((string)dataView[i][0]);
                        }
                        else if (dataView[i][0] == DBNull.Value)
                        {
                            listThirds.Append((string)dataView[i][1]);
                        }
                    }
                    result.ThirdsMultiRows = listThirds.ToString();
                }
            }

            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionThirdsWithDurationDataTable != null && UsedFields.Contains("PINTERV_LISTE_MO_AVEC_DUREE"))
            {
                // Each person becomes a name, optionally followed by a duration taken from column
                // 4.
                DataView dataView = new DataView(((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionThirdsWithDurationDataTable, "[ACTION_ID] = '" + ActionId.ToString() + "'", "", DataViewRowState.CurrentRows);
                if (dataView.Count >= 1)
                {
                    int i = 0;
                    decimal duration = 0;
                    string nameComplet;
                    StringBuilder listThirds = new StringBuilder();
                    StringBuilder h = new StringBuilder();
                    for (; i != dataView.Count; i++)
                    {
                        if (listThirds.Length > 0)
                        {
                            listThirds.Append(", ");
                        }
                        // Column 4 is handled as minutes: the hours are the truncated quotient by
                        // 60 and the minutes the remainder, padded to two digits.
                        duration = (decimal)dataView[i][4];
                        nameComplet = string.Empty;
                        if (dataView[i][1] != DBNull.Value && dataView[i][0] != DBNull.Value)
                        {
                            nameComplet = (string)dataView[i][1] + " " + (string)dataView[i][0];
                        }
                        else if (dataView[i][1] == DBNull.Value)
                        {
                            nameComplet = (string)dataView[i][0];
                        }
                        else if (dataView[i][0] == DBNull.Value)
                        {
                            nameComplet = (string)dataView[i][1];
                        }
                        // Entries with a zero duration show the name alone, without the " : "
                        // suffix.
                        if (duration != 0 && dataView[i][4] != DBNull.Value)
                        {
                            h.Clear();
                            // Examples: 45 gives "0h45", 65 gives "1h05", 120 gives "2h00" and 135
                            // gives "2h15". Convert.ToInt32 rounds a fractional remainder to the
                            // nearest integer, with halves going to even, so 7.5 prints "0h08".
                            if (duration / 60 < 1)
                            {
                                h.Append("0h");
                            }
                            else
                            {
                                h.Append(Convert.ToInt32(decimal.Truncate(duration / 60)).ToString(CultureInfo.InvariantCulture) + "h");
                            }
                            if ((duration % 60) == 0)
                            {
                                h.Append("00");
                            }
                            else if (Convert.ToInt32(duration % 60) < 10)
                            {
                                h.Append("0" + Convert.ToInt32(duration % 60).ToString(CultureInfo.InvariantCulture));
                            }
                            else
                            {
                                h.Append(Convert.ToInt32(duration % 60).ToString(CultureInfo.InvariantCulture));
                            }
                            // Each entry has the form "name : XhMM", for example "Y X : 2h15".
                            // Entries are joined with ", ".
                            listThirds.Append(nameComplet + " : " + h);
                        }
                        else
                        {
                            listThirds.Append(nameComplet);
                        }
                    }
                    result.ThirdsWithDuration = listThirds.ToString();
                }
            }

            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionEquipmentDataTable != null && UsedFields.Contains("PINTERV_LISTE_MATERIEL"))
            {
                // Equipment names from column 0 are joined with ", " in table order.
                DataView dataView = new DataView(((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionEquipmentDataTable, "[ACTION_ID] = '" + ActionId.ToString() + "'", "", DataViewRowState.CurrentRows);
                if (dataView.Count >= 1)
                {
                    int i = 0;
                    StringBuilder listEquipments = new StringBuilder();
                    for (; i != dataView.Count; i++)
                    {
                        if (listEquipments.Length > 0)
                        {
                            listEquipments.Append(", ");
                        }
                        listEquipments.Append((string)dataView[i][0]);
                    }
                    result.Equipments = listEquipments.ToString();
                }
            }
            // The national ids and the seed treatment flag come from calculators that receive the
            // whole cache, the used fields and the action id. Unlike the inline blocks, they do
            // the table check and filtering themselves.
            result.NationalIdWorkContractors = new NationalIdWorkContractorsCalculator(
                (PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache,
                UsedFields,
                ActionId).Execute();
            result.IsSeedTreatment = new IsSeedTreatmentCalculator(
                (PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache,
                UsedFields,
                ActionId).Execute();
            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionThirdOrdersDataTable != null && UsedFields.Contains("PINTERV_LISTE_NUM_ORDRE_MO"))
            {
                // Column 2 holds the order number. Only values above 0 are listed, and a separator
                // is added only when a value follows an earlier one. Example: 3, DBNull, 0 and 5
                // give "3, 5".
                DataView dataView = new DataView(((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionThirdOrdersDataTable, "[ACTION_ID] = '" + ActionId.ToString() + "'", "", DataViewRowState.CurrentRows);
                if (dataView.Count >= 1)
                {
                    int i = 0;
                    StringBuilder listOrders = new StringBuilder();
                    for (; i != dataView.Count; i++)
                    {
                        if (dataView[i][2] != DBNull.Value && (int)dataView[i][2] > 0)
                        {
                            if (listOrders.Length > 0)
                            {
                                listOrders.Append(", ");
                            }
                            listOrders.Append(((int)dataView[i][2]).ToString(CultureInfo.InvariantCulture));
                        }
                    }
                    result.ThirdOrders = listOrders.ToString();
                }
            }

            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionEquipmentOrdersDataTable != null && UsedFields.Contains("PINTERV_LISTE_NUM_ORDRE_MATERIEL"))
            {
                // Equipment order numbers follow the same rules but use column 1.
                DataView dataView = new DataView(((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionEquipmentOrdersDataTable, "[ACTION_ID] = '" + ActionId.ToString() + "'", "", DataViewRowState.CurrentRows);
                if (dataView.Count >= 1)
                {
                    int i = 0;
                    StringBuilder listOrders = new StringBuilder();
                    for (; i != dataView.Count; i++)
                    {
                        if (dataView[i][1] != DBNull.Value && (int)dataView[i][1] > 0)
                        {
                            if (listOrders.Length > 0)
                            {
                                listOrders.Append(", ");
                            }
                            listOrders.Append(((int)dataView[i][1]).ToString(CultureInfo.InvariantCulture));
                        }
                    }
                    result.EquipmentOrders = listOrders.ToString();
                }
            }

            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCadastralPlotOrdersDataTable != null && UsedFields.Contains("PINTERV_ORDRE_CADASTRALES_PAR_PARCELLE"))
            {
                // Rows are taken in table order, so ranges form only when the orders come sorted.
                // Example: 3 followed by 2 gives "3, 2".
                DataView dataView = new DataView(((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCadastralPlotOrdersDataTable, "[ACTION_ID] = '" + ActionId.ToString() + "' AND [SUPPORT_ID] = '" + SupportId.ToString() + "'", "", DataViewRowState.CurrentRows);
                if (dataView.Count >= 1)
                {
                    int i = 0;
                    int order = 0;
                    int lastOrder = 0;
                    bool isNextToNext = false;
                    StringBuilder listOrders = new StringBuilder();
                    // Consecutive runs collapse into ranges. Example: orders 1, 2, 3, 5, 7 and 8
                    // give "1", then at 5 "-3" and ", 5", then ", 7", and after the loop "-8",
                    // making "1-3, 5, 7-8". A repeated order such as 4, 4 is not consecutive and
                    // prints twice as "4, 4".
                    for (; i != dataView.Count; i++)
                    {
                        // DBNull orders are skipped without breaking a run. Example: 2, DBNull, 3
                        // still gives "2-3".
                        if (dataView[i][2] != DBNull.Value)
                        {
                            order = (int)dataView[i][2];
                            // si premier ordre
                            if (listOrders.Length == 0)
                            {
                                listOrders.Append(order.ToString(CultureInfo.InvariantCulture));
                                lastOrder = order;
                            }
                            else
                            {
                                // cas ou ordre pas de suite
                                if (order == lastOrder + 1)
                                {
                                    isNextToNext = true;
                                }
                                else
                                {
                                    if (isNextToNext)
                                    {
                                        listOrders.Append("-" + lastOrder.ToString(CultureInfo.InvariantCulture));
                                    }
                                    listOrders.Append(", " + order.ToString(CultureInfo.InvariantCulture));
                                    isNextToNext = false;
                                }
                                lastOrder = order;
                            }
                        }
                    }
                    // This closes a run that was still open when the last row was part of it.
                    if (isNextToNext)
                    {
                        listOrders.Append("-" + lastOrder.ToString(CultureInfo.InvariantCulture));
                    }
                    result.CadastralPlotOrders = listOrders.ToString();
                }
            }

            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionThirdWithPatentinoDataTable != null)
            {
                if (UsedFields.Contains("PINTERV_LISTE_MO_PATENTINO") || UsedFields.Contains("PINTERV_LISTE_MO_REDUIT_PATENTINO"))
                {
                    // The full list and the short list are built together in one pass over the
                    // action's rows.
                    DataView dataView = new DataView(((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionThirdWithPatentinoDataTable, "[ACTION_ID] = '" + ActionId.ToString() + "'", "", DataViewRowState.CurrentRows);
                    if (dataView.Count >= 1)
                    {
                        int i = 0;
                        string nameComplet;
                        string nameShortComplet;
                        StringBuilder listThirds = new StringBuilder();
                        StringBuilder listShortThirds = new StringBuilder();
                        for (; i != dataView.Count; i++)
                        {
                            if (listThirds.Length > 0)
                            {
                                listThirds.Append(", ");
                            }
                            if (listShortThirds.Length > 0)
                            {
                                listShortThirds.Append(", ");
                            }
                            nameComplet = string.Empty;
                            nameShortComplet = string.Empty;
                            // The full name puts column 1 before column 0. The short form keeps
                            // only the first character of column 1 followed by ". ". An empty
                            // column 1 is handled separately so Substring never runs on an empty
                            // string. Example: "Ab", "X" and "N1" give "Ab X - Pat n° : N1" and
                            // "A. X - Pat n° : N1".
                            if (dataView[i][1] != DBNull.Value && dataView[i][0] != DBNull.Value)
                            {
                                if ((string)dataView[i][1] != string.Empty)
                                {
                                    nameComplet = (string)dataView[i][1] + " " + (string)dataView[i][0];
                                    nameShortComplet = ((string)dataView[i][1]).Substring(0, 1) + ". " + (string)dataView[i][0];
                                }
                                else
                                {
                                    nameComplet = nameShortComplet = (string)dataView[i][0];
                                }
                            }
                            else if (dataView[i][1] == DBNull.Value)
                            {
                                nameComplet = nameShortComplet = (string)dataView[i][0];
                            }
                            else if (dataView[i][0] == DBNull.Value)
                            {
                                nameComplet = (string)dataView[i][1];
                                nameShortComplet = ((string)dataView[i][1]).Substring(0, 1) + ". ";
                            }
                            // The " - Pat n° : " label is printed even when column 4 is DBNull,
                            // with nothing after it in that case.
                            if (dataView[i][4] != DBNull.Value)
                            {
                                listThirds.Append(nameComplet + " - Pat n° : " + (string)dataView[i][4]);
                                listShortThirds.Append(nameShortComplet + " - Pat n° : " + (string)dataView[i][4]);
                            }
                            else
                            {
                                listThirds.Append(nameComplet + " - Pat n° : ");
                                listShortThirds.Append(nameShortComplet + " - Pat n° : ");
                            }
                        }
                        result.ThirdsWithPatentino = listThirds.ToString();
                        result.ShortThirdsWithPatentino = listShortThirds.ToString();
                    }
                }
            }

            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionThirdsWithPatentinoAndExpirationDateDataTable != null && UsedFields.Contains("PINTERV_LISTE_MO_PATENTINO_EXPIRATIONDATE"))
            {
                // Each person becomes a three-line block: the name, "Pat n° : " with column 4, and
                // "Scade il : " with the date from column 5. Every block is ended with AppendLine,
                // so the result ends with a line break.
                DataView dataView = new DataView(((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionThirdsWithPatentinoAndExpirationDateDataTable, "[ACTION_ID] = '" + ActionId.ToString() + "'", "", DataViewRowState.CurrentRows);
                if (dataView.Count >= 1)
                {
                    int i = 0;
                    StringBuilder nameComplet;
                    StringBuilder listThirds = new StringBuilder();
                    for (; i != dataView.Count; i++)
                    {
                        nameComplet = new StringBuilder();
                        if (dataView[i][1] != DBNull.Value && dataView[i][0] != DBNull.Value)
                        {
                            if ((string)dataView[i][1] != string.Empty)
                            {
                                nameComplet.Append((string)dataView[i][1]);
                                nameComplet.Append(" ");
                                nameComplet.AppendLine((string)dataView[i][0]);
                            }
                            else
                            {
                                nameComplet.AppendLine((string)dataView[i][0]);
                            }
                        }
                        else if (dataView[i][1] == DBNull.Value)
                        {
                            nameComplet.AppendLine((string)dataView[i][0]);
                        }
                        else if (dataView[i][0] == DBNull.Value)
                        {
                            nameComplet.AppendLine((string)dataView[i][1]);
                        }
                        nameComplet.Append("Pat n° : ");
                        if (dataView[i][4] != DBNull.Value)
                        {
                            nameComplet.Append((string)dataView[i][4]);
                        }
                        nameComplet.AppendLine();
                        nameComplet.Append("Scade il : ");
                        if (dataView[i][5] != DBNull.Value)
                        {
                            // ToShortDateString uses the current culture, so the printed date
                            // layout follows the culture of the running thread.
                            nameComplet.Append(((DateTime)dataView[i][5])
                                .ToShortDateString());
                        }
                        listThirds.AppendLine(nameComplet.ToString());
                    }
                    result.ThirdsWithPatentinoExpirationDate = listThirds.ToString();
                }
            }

            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionEquipmentHorsePowerDataTable != null && UsedFields.Contains("PINTERV_LISTE_MATERIEL_PUISSANCE"))
            {
                // Equipment without horsepower in column 3 is listed by name alone.
                DataView dataView = new DataView(((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionEquipmentHorsePowerDataTable, "[ACTION_ID] = '" + ActionId.ToString() + "'", "", DataViewRowState.CurrentRows);
                if (dataView.Count >= 1)
                {
                    int i = 0;
                    StringBuilder listEquipments = new StringBuilder();
                    for (; i != dataView.Count; i++)
                    {
                        if (listEquipments.Length > 0)
                        {
                            listEquipments.Append(", ");
                        }
                        if (dataView[i][3] != DBNull.Value)
                        {
                            // Convert.ToInt32 rounds halves to even, so 74.5 prints "74" and 75.5
                            // prints "76".
                            listEquipments.Append((string)dataView[i][0] + " - CV : " + Convert.ToInt32(((decimal)dataView[i][3])));
                        }
                        else
                        {
                            listEquipments.Append((string)dataView[i][0]);
                        }
                    }
                    result.EquipmentHorsePower = listEquipments.ToString();
                }
            }

            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionEquipmentCapacityDataTable != null && UsedFields.Contains("PINTERV_LISTE_MATERIEL_CAPACITE"))
            {
                DataView dataView = new DataView(((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionEquipmentCapacityDataTable, "[ACTION_ID] = '" + ActionId.ToString() + "'", "", DataViewRowState.CurrentRows);
                if (dataView.Count >= 1)
                {
                    int i = 0;
                    StringBuilder listEquipments = new StringBuilder();
                    for (; i != dataView.Count; i++)
                    {
                        if (listEquipments.Length > 0)
                        {
                            listEquipments.Append(", ");
                        }
                        if (dataView[i][3] != DBNull.Value)
                        {
                            // The capacity is column 3 divided by column 4, followed by column 5.
                            // Example: 3000 and 1000 with unit "U" give "name - Cap. : 3 U". A
                            // zero in column 4 throws DivideByZeroException, and the quotient is
                            // turned into text with the current culture.
                            listEquipments.Append((string)dataView[i][0] + " - Cap. : " + (decimal)dataView[i][3] / (decimal)dataView[i][4] + " " + (string)dataView[i][5]);
                        }
                        else
                        {
                            listEquipments.Append((string)dataView[i][0]);
                        }
                    }
                    result.EquipmentCapacity = listEquipments.ToString();
                }
            }

            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionActiveSubstanceDataTable != null && UsedFields.Contains("PINTERV_LISTE_QUANTITE_SUBSTANCE_ACTIVE"))
            {
                DataView dataView = new DataView(((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionActiveSubstanceDataTable, "[ACTION_ID] = '" + ActionId.ToString() + "'", "", DataViewRowState.CurrentRows);
                if (dataView.Count >= 1)
                {
                    int i = 0;
                    StringBuilder listEquipments = new StringBuilder();
                    for (; i != dataView.Count; i++)
                    {
                        if (listEquipments.Length > 0)
                        {
                            listEquipments.Append(", ");
                        }
                        if (dataView[i][1] != DBNull.Value)
                        {
                            // decimal.Round rounds halves to even: 1.23456 gives 1.235 and 0.0125
                            // gives 0.012. The " g" suffix is fixed text.
                            listEquipments.Append((string)dataView[i][0] + " " + decimal.Round((decimal)dataView[i][1], 3) + " g");
                        }
                        else
                        {
                            listEquipments.Append((string)dataView[i][0]);
                        }
                    }
                    result.ActiveSubstanceQuantity = listEquipments.ToString();
                }
            }

            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionGrazingDateDataTable != null && UsedFields.Contains("PINTERV_DATE_REMISE_EN_PATURAGE"))
            {
                // The grazing date is copied only from a single row matched by action and support
                // whose column 2 is set.
                DataView dataView = new DataView(((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionGrazingDateDataTable, "[ACTION_ID] = '" + ActionId.ToString() + "' AND [SUPPORT_ID] = '" + SupportId.ToString() + "'", "", DataViewRowState.CurrentRows);
                if (dataView.Count == 1 && dataView[0][2] != DBNull.Value)
                {
                    result.GrazingDate = (DateTime?)dataView[0][2];
                }
            }

            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionFirstFarmLaborWithCertificateDataTable != null)
            {
                if (UsedFields.Contains("PINTERV_MO_NOM") || UsedFields.Contains("PINTERV_MO_CERTIFICAT"))
                {
                    // Only the first matching row is used, and only when its column 2 is set.
                    // Column 3 then becomes the certificate.
                    DataView dataView = new DataView(((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionFirstFarmLaborWithCertificateDataTable, "[ACTION_ID] = '" + ActionId.ToString() + "' AND [SUPPORT_ID] = '" + SupportId.ToString() + "'", "", DataViewRowState.CurrentRows);
                    if (dataView.Count >= 1 && dataView[0][2] != DBNull.Value)
                    {
                        string farmLaborName = string.Empty;
                        // The name follows the same rule as the other person lists. An empty
                        // column 1 gives column 0 alone, so no leading space is printed.
                        if (dataView[0][1] != DBNull.Value && dataView[0][0] != DBNull.Value)
                        {
                            if ((string)dataView[0][1] != string.Empty)
                            {
                                farmLaborName = (string)dataView[0][1] + " " + (string)dataView[0][0];
                            }
                            else
                            {
                                farmLaborName = (string)dataView[0][0];
                            }
                        }
                        else if (dataView[0][1] == DBNull.Value)
                        {
                            farmLaborName = (string)dataView[0][0];
                        }
                        else if (dataView[0][0] == DBNull.Value)
                        {
                            farmLaborName = (string)dataView[0][1];
                        }
                        result.FarmLaborName = farmLaborName;
                        result.FarmLaborCertificate = (string)dataView[0][3];
                    }
                }
            }

            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionAgronomistDataTable != null)
            {
                if (UsedFields.Contains("PINTERV_AGRONOME_NOM") || UsedFields.Contains("PINTERV_AGRONOME_AGREMENT"))
                {
                    // The agronomist needs exactly one matching row. The agreement in column 2 is
                    // optional and stays unset when it is DBNull.
                    DataView dataView = new DataView(((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionAgronomistDataTable, "[ACTION_ID] = '" + ActionId.ToString() + "' AND [SUPPORT_ID] = '" + SupportId.ToString() + "'", "", DataViewRowState.CurrentRows);
                    if (dataView.Count == 1)
                    {
                        string agronomistName = string.Empty;
                        if (dataView[0][1] != DBNull.Value && dataView[0][0] != DBNull.Value)
                        {
                            if ((string)dataView[0][1] != string.Empty)
                            {
                                agronomistName = (string)dataView[0][1] + " " + (string)dataView[0][0];
                            }
                            else
                            {
                                agronomistName = (string)dataView[0][0];
                            }
                        }
                        else if (dataView[0][1] == DBNull.Value)
                        {
                            agronomistName = (string)dataView[0][0];
                        }
                        else if (dataView[0][0] == DBNull.Value)
                        {
                            agronomistName = (string)dataView[0][1];
                        }
                        result.AgronomistName = agronomistName;
                        if (dataView[0][2] != DBNull.Value)
                        {
                            result.AgronomistAgreement = (string)dataView[0][2];
                        }
                    }
                }
            }

            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionSeedQuantity != null && UsedFields.Contains("PINTERV_QUANTITE_SEMENCE"))
            {
                // Each matching row adds one line, made of the formatted quantity and its unit.
                DataView dataView = new DataView(((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionSeedQuantity, "[ACTION_ID] = '" + ActionId.ToString() + "' AND [SUPPORT_ID] = '" + SupportId.ToString() + "'", "", DataViewRowState.CurrentRows);
                if (dataView.Count >= 1)
                {
                    int i = 0;
                    StringBuilder quantity = new StringBuilder();
                    for (; i != dataView.Count; i++)
                    {
                        if (dataView[i][0] != DBNull.Value)
                        {
                            // A new NumberFormatInfo uses invariant-style separators, so 1234.5
                            // prints "1,234.50" whatever the current culture. Column 1 follows
                            // after a space.
                            quantity.Append(((decimal)dataView[i][0]).ToString("N", new NumberFormatInfo { NumberDecimalDigits = 2 }));
                        }
                        if (dataView[i][1] != DBNull.Value)
                        {
                            quantity.Append(" " + dataView[i][1]?.ToString());
                        }
                        // Rows are joined with "\n" and there is no trailing break. A row with
                        // both columns DBNull adds an empty line.
                        if (i < dataView.Count - 1)
                        {
                            quantity.Append("\n");
                        }
                    }
                    result.SeedQuantities = quantity.ToString();
                }
            }

            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionEquipmentsWithPropertyDataTable != null && UsedFields.Contains("PINTERV_LISTE_MATERIEL_PROPRIETE"))
            {
                // Equipment with property from column 0 is joined with ", " in table order.
                DataView dataView = new DataView(((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionEquipmentsWithPropertyDataTable, "[ACTION_ID] = '" + ActionId.ToString() + "'", "", DataViewRowState.CurrentRows);
                if (dataView.Count >= 1)
                {
                    int i = 0;
                    StringBuilder listPropertyEquipments = new StringBuilder();
                    for (; i != dataView.Count; i++)
                    {
                        if (listPropertyEquipments.Length > 0)
                        {
                            listPropertyEquipments.Append(", ");
                        }
                        listPropertyEquipments.Append((string)dataView[i][0]);
                    }
                    result.EquipmentsProperty = listPropertyEquipments.ToString();
                }
            }
            #endregion

            #endregion
            // The result holds only the values whose fields are used and whose tables were cached.
            return result;
        }
        /// <summary>
        /// Only the first row of the view is read, through its DataRow by column name. DBNull or a
        /// value of 0 or less gives 0; anything above 0 gives 1. Example: prefix "MG" reads
        /// MG_CONTENT, and 0.8 gives 1. The cast requires the column to hold decimals.
        /// </summary>
        private static int HasContent(DataView dataView, string prefixName)
        {
            string colContentName = prefixName + "_CONTENT";
            if (dataView[0].Row[colContentName] == DBNull.Value)
            {
                return 0;
            }
            else
            {
                if ((decimal)dataView[0].Row[colContentName] > 0)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        }

        private void InitCycleForOrganicFertiCount(PlotActionCalculated plotActionCalculated)
        {
            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountOrganicFertiDataTable != null && UsedFields.Contains("PINTERV_NBRE_APPROS_FERTI_ORGA"))
            {
                // The view is disposed through using. The exact-one-row rule matches the inline
                // count blocks.
                using (DataView dataView = new DataView(((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountOrganicFertiDataTable, "[ACTION_ID] = '" + ActionId.ToString() + "' AND [SUPPORT_ID] = '" + SupportId.ToString() + "'", "", DataViewRowState.CurrentRows))
                {
                    if (dataView.Count == 1)
                    {
                        plotActionCalculated.OrganicFertiSupplyNumber = (Int32)dataView[0][0];
                    }
                }
            }
        }

        private void InitCycleForOrderNumberOrganicFertiAction(PlotActionCalculated plotActionCalculated)
        {
            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionOrderNumberOrganicFerti != null && UsedFields.Contains("PINTERV_NUM_ORDRE_ORGA"))
            {
                using (DataView dataView = new DataView(((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionOrderNumberOrganicFerti, "[ACTION_ID] = '" + ActionId.ToString() + "' AND [SUPPORT_ID] = '" + SupportId.ToString() + "'", "", DataViewRowState.CurrentRows))
                {
                    if (dataView.Count == 1)
                    {
                        // int.Parse reads the value's text with the current culture, so any column
                        // type whose text is a plain integer is accepted.
                        plotActionCalculated.OrderNumberOrganicFertiAction = int.Parse(dataView[0][0].ToString());
                    }
                }
            }
        }

        private void InitCycleForOrderNumberMineralFertiAction(PlotActionCalculated plotActionCalculated)
        {
            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionOrderNumberMineralFerti != null && UsedFields.Contains("PINTERV_NUM_ORDRE_MINERAUX"))
            {
                using (DataView dataView = new DataView(((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionOrderNumberMineralFerti, "[ACTION_ID] = '" + ActionId.ToString() + "' AND [SUPPORT_ID] = '" + SupportId.ToString() + "'", "", DataViewRowState.CurrentRows))
                {
                    if (dataView.Count == 1)
                    {
                        // The mineral order number is parsed the same way from column 0 of the
                        // single matching row.
                        plotActionCalculated.OrderNumberMineralFertiAction = int.Parse(dataView[0][0].ToString());
                    }
                }
            }
        }

        private void InitCycleForMineralFertiCount(PlotActionCalculated plotActionCalculated)
        {
            if (((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountMineralFertiDataTable != null && UsedFields.Contains("PINTERV_NBRE_APPROS_FERTI_MIN"))
            {
                using (DataView dataView = new DataView(((PlotDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataCache.PlotActionCountMineralFertiDataTable, "[ACTION_ID] = '" + ActionId.ToString() + "' AND [SUPPORT_ID] = '" + SupportId.ToString() + "'", "", DataViewRowState.CurrentRows))
                {
                    if (dataView.Count == 1)
                    {
                        // The (Int32) cast requires column 0 to hold an int. Any other type or
                        // DBNull throws.
                        plotActionCalculated.MineralFertiSupplyNumber = (Int32)dataView[0][0];
                    }
                }
            }
        }
    }
}
