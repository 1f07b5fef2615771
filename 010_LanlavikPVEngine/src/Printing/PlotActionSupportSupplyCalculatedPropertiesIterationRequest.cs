/*
 * Builds a one-row record of calculated values for a single supply line of a plot action, which a
 * reporting iteration then reads. InitCycleWithParameters first copies the action, support, supply
 * and reference supply ids from an enclosing iteration's current record. InitDataCache then loads
 * one result table per requested field group from DataAccessDalService into the shared reporting
 * cache, skipping groups whose field names the iteration does not use. InitCycle, which relies on
 * InitDataCache having run for the same ids, reads those tables back, derives density and
 * converted doses, and sets most tables it read to null so the next record reloads them.
 * NeedIterationData wraps InitCycle's outputs in a DataTable. Approved doses per harvest year,
 * supply and crop are kept in a dictionary on the reporting cache and reused across records.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

using Microsoft.Data.SqlClient;

using Lanlavik.Data;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing;

using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.Printing.IterationParameters;


namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Holds the ids of the current supply line between the init calls; the cached tables
    /// themselves live on ReportingRequest.ReportingDataCache, not on this instance.
    /// </summary>
    public class PlotActionSupportSupplyCalculatedPropertiesIterationRequest : IterationRequestBase
    {
        /// <summary>
        /// Returns StaticName, so NeedIterationData fills data only for iterations whose name
        /// equals that string exactly.
        /// </summary>
        public override string Name => StaticName;

        public static string StaticName => "Parcelle_interventions_appros_champs_calcules";

        /// <summary>
        /// Names of the fields placed in the iteration, rebuilt on each InitDataCache call that
        /// gets past the SupportId check. Each DAL load in InitDataCache and each table read in
        /// InitCycle is gated on membership here, so a field left out of the iteration keeps its
        /// default output value and causes no query. InitCycle only reads the list after its own
        /// SupportId check, which matches the point where InitDataCache starts filling it.
        /// </summary>
        public List<string> UsedFields { get; set; }

        /// <summary>
        /// Key of the main entity: null or Guid.Empty makes InitDataCache and InitCycle return at
        /// once, and a value different from the cache's LastMainEntityKey makes InitDataCache
        /// discard the entity cache.
        /// </summary>
        public Guid? SupportId { get; set; }

        /// <summary>
        /// Used in the density row filter and passed to every DAL load through the printing filter.
        /// </summary>
        public Guid? ActionId { get; set; }

        /// <summary>
        /// Left null when the ids come from an action-level record; a null or empty value skips the
        /// per-crop approved dose cache in both InitDataCache and InitCycle.
        /// </summary>
        public Guid? SupplyId { get; set; }

        /// <summary>
        /// Only forwarded to the DAL through the printing filter; nothing in this class reads it
        /// otherwise.
        /// </summary>
        public Guid? NationalSupplyId { get; set; }

        /// <summary>
        /// Returns true on both paths; when asked for another iteration it hands the request to
        /// NeedOtherIteration instead of building data here.
        /// </summary>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name != Name)
            {
                NeedOtherIteration(Name, sender, e);

                return true;
            }

            #region Export

            // Any exception from InitCycle or from building the table goes to
            // IterationExceptionHandler.Analyze; in that case this call leaves e.DataSource
            // unassigned.
            try
            {
                decimal density;
                decimal approvedDose;
                decimal approvedDoseReference;
                string symbolUnitPhytoUse;
                decimal conversionUnitPhytoUse;
                string unitKindCodePhytoUse;
                decimal actionSupplyApprovedDose;
                decimal actionSupplyApprovedDoseReference;
                int actionSupplyZNTAqua;
                int actionSupplyZNTResident;
                string actionSupplyZNTAquaLabel;
                string actionSupplyZNTResidentLabel;
                int plotActionSupplyDAR;
                int plotActionSupplyMaxDAR;
                string activeIngredientWithComositionList;
                int plotActionSupplyApplicationMaxNumber;
                string symbolUnit;
                decimal? conversionUnit;
                string batchNumberList;
                DateTime? entryDateBatchNumberList;
                string thirdBatchNumberList;
                string activeIngredientWithQuantityList;
                string eAMUNumber;
                int actionSupplyDVP;
                string fertiSupplier;
                DateTime? possibleHarvestDate;

                // The out values come back at their defaults (zero, empty string or null) for
                // every field the iteration does not use, or when SupportId is null or empty.
                InitCycle(
                    out density,
                    out approvedDose,
                    out approvedDoseReference,
                    out symbolUnitPhytoUse,
                    out conversionUnitPhytoUse,
                    out unitKindCodePhytoUse,
                    out actionSupplyApprovedDose,
                    out actionSupplyApprovedDoseReference,
                    out actionSupplyZNTAqua,
                    out actionSupplyZNTResident,
                    out actionSupplyZNTAquaLabel,
                    out actionSupplyZNTResidentLabel,
                    out plotActionSupplyDAR,
                    out plotActionSupplyMaxDAR,
                    out activeIngredientWithComositionList,
                    out plotActionSupplyApplicationMaxNumber,
                    out symbolUnit,
                    out conversionUnit,
                    out batchNumberList,
                    out entryDateBatchNumberList,
                    out thirdBatchNumberList,
                    out activeIngredientWithQuantityList,
                    out eAMUNumber,
                    out actionSupplyDVP,
                    out fertiSupplier,
                    out possibleHarvestDate);

                DataTable currentRecordDataTable = new DataTable();
                // The table's Locale governs culture-sensitive operations on it, such as string
                // comparison and sorting.
                currentRecordDataTable.Locale = CultureInfo.CurrentCulture;

                // Columns are matched to values by position, so the Rows.Add array below must list
                // values in exactly this order; adding or moving a column here needs the same
                // change there.
                currentRecordDataTable.Columns.Add("PARC_APPRO_DENSITE", typeof(decimal));
                currentRecordDataTable.Columns.Add("PARC_APPRO_DOSE_HOMOLOGUE", typeof(decimal));
                currentRecordDataTable.Columns.Add("PARC_APPRO_DOSE_HOMOLOGUE_REFERENCE", typeof(decimal));
                currentRecordDataTable.Columns.Add("PARC_APPRO_SYMBOL_UNITE_DOSE_HOMOLOGUE", typeof(string));
                currentRecordDataTable.Columns.Add("PARC_APPRO_CONVERSION_UNITE_DOSE_HOMOLOGUE", typeof(decimal));
                currentRecordDataTable.Columns.Add("PARC_APPRO_TYPE_UNITE_DOSE_HOMOLOGUE", typeof(string));
                currentRecordDataTable.Columns.Add("PARC_APPRO_DOSE_HOMOLOGUE_TOUTES_CULTURES", typeof(decimal));
                currentRecordDataTable.Columns.Add("PARC_APPRO_DOSE_HOMOLOGUE_TOUTES_CULTURES_REFERENCE", typeof(decimal));
                currentRecordDataTable.Columns.Add("PARC_APPRO_ZNT_AQUA_TOUTES_CULTURES", typeof(int));
                currentRecordDataTable.Columns.Add("PARC_APPRO_ZNT_RIVERAIN_TOUTES_CULTURES", typeof(int));
                currentRecordDataTable.Columns.Add("PARC_APPRO_ZNT_TOUTES_CULTURES", typeof(string));
                currentRecordDataTable.Columns.Add("PARC_APPRO_DAR", typeof(int));
                currentRecordDataTable.Columns.Add("PARC_APPRO_DAR_MAX", typeof(int));
                currentRecordDataTable.Columns.Add("PARC_APPRO_LISTE_SUBSTANCES_ACTIVES_COMPOSITION", typeof(string));
                currentRecordDataTable.Columns.Add("PARC_APPRO_NBRE_MAX_APPLICATION", typeof(int));
                currentRecordDataTable.Columns.Add("PARC_APPRO_UNITE_DENSITE", typeof(string));
                currentRecordDataTable.Columns.Add("PARC_APPRO_CONV_UNITE_DENSITE", typeof(decimal));
                // Named through DataAccessDalService.BatchNumberListField, the same member
                // InitDataCache and InitCycle test against UsedFields, so the output column and
                // the gating check cannot drift apart.
                currentRecordDataTable.Columns.Add(DataAccessDalService.BatchNumberListField, typeof(string));
                currentRecordDataTable.Columns.Add("PARC_APPRO_DATE_LISTE_NUMEROS_LOT", typeof(DateTime));
                currentRecordDataTable.Columns.Add("PARC_APPRO_FOURNISSEUR_LISTE_NUMEROS_LOT", typeof(string));
                currentRecordDataTable.Columns.Add("PARC_APPRO_LISTE_SUBSTANCES_ACTIVES_QUANTITE", typeof(string));
                currentRecordDataTable.Columns.Add("PARC_APPRO_EAMU_NUMBER", typeof(string));
                currentRecordDataTable.Columns.Add("PARC_APPRO_DVP", typeof(int));
                currentRecordDataTable.Columns.Add("PARC_APPRO_FOURNISSEUR_FERTI", typeof(string));
                currentRecordDataTable.Columns.Add("PARC_APPRO_DATE_RECOLTE_POSSIBLE", typeof(DateTime));

                // Exactly one row is produced per call. conversionUnit, entryDateBatchNumberList
                // and possibleHarvestDate are nullable and may be passed as null here.
                currentRecordDataTable.Rows.Add(new object[]
                {
                    density,
                    approvedDose,
                    approvedDoseReference,
                    symbolUnitPhytoUse,
                    conversionUnitPhytoUse,
                    unitKindCodePhytoUse,
                    actionSupplyApprovedDose,
                    actionSupplyApprovedDoseReference,
                    actionSupplyZNTAqua,
                    actionSupplyZNTResident,
                    actionSupplyZNTAquaLabel,
                    plotActionSupplyDAR,
                    plotActionSupplyMaxDAR,
                    activeIngredientWithComositionList,
                    plotActionSupplyApplicationMaxNumber,
                    symbolUnit,
                    conversionUnit,
                    batchNumberList,
                    entryDateBatchNumberList,
                    thirdBatchNumberList,
                    activeIngredientWithQuantityList,
                    eAMUNumber,
                    actionSupplyDVP,
                    fertiSupplier,
                    possibleHarvestDate
                });

                // The reader exposes the single row built above; the report engine consumes it as
                // this iteration's data.
                e.DataSource = currentRecordDataTable.CreateDataReader();
            }
            catch (Exception ex)
            {
                // A fresh handler is created per failure and is given this request along with the
                // exception.
                IterationExceptionHandler iterationExceptionHandler = new IterationExceptionHandler();
                iterationExceptionHandler.Analyze(ex, this);
            }

            #endregion

            // Reached after Analyze returns, so a failure still reports the data request as
            // handled.
            return true;
        }

        /// <summary>
        /// Works out which ids the next record belongs to by looking up the iteration tree; it
        /// never fills idForDataContext. If neither parent iteration is found, the four id
        /// properties keep the values from the previous call.
        /// </summary>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;

            Iteration parentIterationActionPlotSupply = null;
            Iteration parentIterationActionCalculatedProperties = null;
            Guid? actionId = null;
            Guid? supportId = null;
            Guid? supplyId = null;
            Guid? nationalSupplyId;

            // A supply-line iteration anywhere above this one takes priority over an action
            // calculated-properties parent.
            parentIterationActionPlotSupply = GetParentIterationInTree(PlotActionSupportSupplyIterationRequest.StaticName, iteration);

            if (parentIterationActionPlotSupply != null)
            {
                // The as Guid? conversion yields null instead of throwing when a column holds
                // DBNull or a non-Guid value.
                supportId = parentIterationActionPlotSupply.CurrentDataRecord["PINTERVAPPRO_IDSUPPORT"] as Guid?;
                supplyId = parentIterationActionPlotSupply.CurrentDataRecord["PINTERVAPPRO_IDAPPRO"] as Guid?;
                actionId = parentIterationActionPlotSupply.CurrentDataRecord["PINTERVAPPRO_IDINTERV"] as Guid?;
                nationalSupplyId = parentIterationActionPlotSupply.CurrentDataRecord["PINTERVAPPRO_ID_APPRO_REF"] as Guid?;

                // All four ids come from the same supply-line record, so support, supply and
                // action stay consistent with each other.
                InitCycleFromActionPlotSupplyId(actionId, supportId, supplyId, nationalSupplyId);

                return;
            }

            // Fallback when no supply-line iteration encloses this one.
            parentIterationActionCalculatedProperties = GetParentIterationInTree(PlotActionCalculatedPropertiesIterationRequest.StaticName, iteration);

            if (parentIterationActionCalculatedProperties != null)
            {
                // Only the direct parent of the calculated-properties iteration is tested; a
                // supply-line iteration further up is not reached by this branch.
                if (parentIterationActionCalculatedProperties.ParentIteration != null && parentIterationActionCalculatedProperties.ParentIteration.Name == PlotActionSupportSupplyIterationRequest.StaticName)
                {
                    supportId = parentIterationActionCalculatedProperties.ParentIteration.CurrentDataRecord["PINTERVAPPRO_IDSUPPORT"] as Guid?;
                    supplyId = parentIterationActionCalculatedProperties.ParentIteration.CurrentDataRecord["PINTERVAPPRO_IDAPPRO"] as Guid?;
                    actionId = parentIterationActionCalculatedProperties.ParentIteration.CurrentDataRecord["PINTERVAPPRO_IDINTERV"] as Guid?;
                    nationalSupplyId = parentIterationActionCalculatedProperties.ParentIteration.CurrentDataRecord["PINTERVAPPRO_ID_APPRO_REF"] as Guid?;

                    InitCycleFromActionPlotSupplyId(actionId, supportId, supplyId, nationalSupplyId);

                    return;
                }

                // Action-level record: it carries no supply, so supply and reference supply are
                // cleared. With SupplyId null, the per-crop dose steps are skipped later.
                supportId = parentIterationActionCalculatedProperties.CurrentDataRecord["PINTERV_SUPPORTID"] as Guid?;
                supplyId = null;
                actionId = parentIterationActionCalculatedProperties.CurrentDataRecord["PINTERV_IDINTERV"] as Guid?;
                nationalSupplyId = null;

                InitCycleFromActionPlotSupplyId(actionId, supportId, supplyId, nationalSupplyId);
            }
        }

        /// <summary>
        /// Only assigns the four properties; no cache or table is touched, so InitDataCache must
        /// run afterwards to load data for these ids.
        /// </summary>
        public void InitCycleFromActionPlotSupplyId(Guid? actionId, Guid? supportId, Guid? supplyId, Guid? nationalSupplyId)
        {
            ActionId = actionId;
            SupportId = supportId;
            SupplyId = supplyId;
            NationalSupplyId = nationalSupplyId;
        }

        /// <summary>
        /// Fills the reporting cache for the current ids and returns true on every path. Groups of
        /// fields share one DAL load, chosen by the PlotActionSupportSupplyCalculatedPlotInfoLevel
        /// value. Most tables are loaded only while their cache slot is null, and InitCycle sets
        /// those slots back to null after reading them. The effect is one query per group per
        /// record.
        /// </summary>
        public override bool InitDataCache(Iteration iteration)
        {
            #region Init

            BusinessResult businessResult = new BusinessResult();
            // Divisor for the crop approved dose; it stays 1 unless the CultureId query returns
            // exactly one row, in which case column 5 of that row replaces it.
            decimal defaultUnitConversion = 1;
            // Returns before UsedFields is rebuilt, so the list from the previous call is left as
            // it was.
            if (GuidHelper.IsNullOrEmpty(this.SupportId))
            {
                return true;
            }

            // Rebuilt from scratch on each call, so fields removed from the iteration stop
            // triggering loads.
            this.UsedFields = new List<string>();
            foreach (Field field in iteration.Fields)
            {
                this.UsedFields.Add(field.Name);
            }

            // The parameter is an integer flag; only the value 1 counts as true, and any other
            // value gives false.
            bool isUndersownActionIncluded = ((PlotActionSupportSupplyCalculatedPropertiesIterationParameters)this.IterationParameters).IsUndersownActionIncluded == 1;
            Guid harvestYearId = ((PlotActionSupportSupplyCalculatedPropertiesIterationParameters)this.IterationParameters).HarvestYearId;
            // One filter object serves every load below; only the info level argument changes
            // between the queries.
            PlotActionSupportSupplyCalculatedPropertiesPrintingFilter plotActionCalculatedPropertiesPrintingFilter = new PlotActionSupportSupplyCalculatedPropertiesPrintingFilter()
            {
                ActionId = this.ActionId,
                HarvestYearId = harvestYearId,
                IsUndersownActionIncluded = isUndersownActionIncluded,
                SupportId = this.SupportId,
                SupplyId = this.SupplyId,
                NationalSupplyId = this.NationalSupplyId
            };

            #endregion

            try
            {
                #region clear lastMainEntityKey

                // The entity cache belongs to one support. When the support changes, a new
                // PlotDataCache replaces it, which drops the tables and the CropId kept for the
                // previous support. The supply dose dictionary sits on ReportingDataCache itself
                // and is not reset here.
                if (this.ReportingRequest.ReportingDataCache.LastMainEntityKey != this.SupportId)
                {
                    this.ReportingRequest.ReportingDataCache.EntityDataCache = new PlotDataCache();
                }

                #endregion

                #region Density, Unit

                // Unlike the later groups, the density table has no null check and InitCycle never
                // clears it. It is therefore reloaded on every call where one of these three
                // fields is used.
                if (this.UsedFields.Contains("PARC_APPRO_DENSITE") ||
                    this.UsedFields.Contains("PARC_APPRO_UNITE_DENSITE") ||
                    this.UsedFields.Contains("PARC_APPRO_CONV_UNITE_DENSITE"))
                {
                    try
                    {
                        DataTable returnTable;
                        returnTable = DataAccessDalService.LoadPlotActionSupportSupplyCalculatedProperties(plotActionCalculatedPropertiesPrintingFilter, this.Connect, PlotActionSupportSupplyCalculatedPlotInfoLevel.Density, businessResult);

                        ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyDensityDataTable = returnTable;

                        // LastMainEntityKey is only updated when a load actually runs. If no field
                        // group is used, the key stays as it was, and the next call with another
                        // support replaces the entity cache again.
                        this.ReportingRequest.ReportingDataCache.LastMainEntityKey = this.SupportId;
                    }
                    catch (SqlException sqlException)
                    {
                        // The rethrown exception is caught by the outer catch below and passed to
                        // IterationExceptionHandler.
                        throw sqlException;
                    }
                }

                #endregion

                #region Dose homologuée

                // Stays null unless the CultureId query returns exactly one row with a non-empty
                // crop id; the null value is then stored on the entity cache, which is what
                // InitCycle checks.
                Guid? currentCropId = null;

                if (this.UsedFields.Contains("PARC_APPRO_DOSE_HOMOLOGUE") ||
                    this.UsedFields.Contains("PARC_APPRO_DOSE_HOMOLOGUE_REFERENCE") ||
                    this.UsedFields.Contains("PARC_APPRO_SYMBOL_UNITE_DOSE_HOMOLOGUE") ||
                    this.UsedFields.Contains("PARC_APPRO_CONVERSION_UNITE_DOSE_HOMOLOGUE") ||
                    this.UsedFields.Contains("PARC_APPRO_TYPE_UNITE_DOSE_HOMOLOGUE"))
                {
                    decimal tmpApprovedDose = 0;
                    string unitSymbolPhytoUse = string.Empty;
                    // Defaults used when the query does not return exactly one row: dose 0,
                    // conversion factor 1, empty unit symbol and unit kind code.
                    decimal unitConversionPhytoUse = 1;
                    string unitKindCodePhytoUse = string.Empty;

                    // This result is not cached as a table. It is read at once by column position:
                    // 0 crop id, 1 raw approved dose, 2 unit symbol, 3 unit conversion, 4 unit
                    // kind code, 5 default unit conversion.
                    DataTable returnTable = DataAccessDalService.LoadPlotActionSupportSupplyCalculatedProperties(plotActionCalculatedPropertiesPrintingFilter, this.Connect, PlotActionSupportSupplyCalculatedPlotInfoLevel.CultureId, businessResult);
                    DataView dataView = new DataView(returnTable, string.Empty, string.Empty, DataViewRowState.CurrentRows);

                    // Zero or several rows both count as no crop, so the per-crop cache is not
                    // touched for this record.
                    if (dataView.Count == 1)
                    {
                        currentCropId = (Guid)dataView[0][0];
                        // Guid.Empty is turned into null so that later GuidHelper.IsNullOrEmpty
                        // checks treat both the same way.
                        if (currentCropId == Guid.Empty)
                            currentCropId = null;

                        tmpApprovedDose = (decimal)dataView[0][1];
                        unitSymbolPhytoUse = (string)dataView[0][2];
                        unitConversionPhytoUse = (decimal)dataView[0][3];
                        unitKindCodePhytoUse = (string)dataView[0][4];
                        defaultUnitConversion = (decimal)dataView[0][5];
                    }

                    ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).CropId = currentCropId;

                    // Dose values are cached per harvest year and supply, then per crop, so
                    // different plots using the same supply on the same crop share one computed
                    // dose.
                    if (!GuidHelper.IsNullOrEmpty(this.SupplyId))
                    {
                        SupplyDataCache currentSupplyDataCache;
                        // The key joins the two Guid strings with no separator; InitCycle builds
                        // the same string to find the entry, so both formats must stay identical.
                        string supplyDataCacheKey = $"{harvestYearId}{this.SupplyId}";

                        // The supply entry is created on first use and then reused for later
                        // records and supports.
                        if (!this.ReportingRequest.ReportingDataCache.DicSupplies.TryGetValue(supplyDataCacheKey, out currentSupplyDataCache))
                        {
                            currentSupplyDataCache = new SupplyDataCache();
                            this.ReportingRequest.ReportingDataCache.DicSupplies.Add(supplyDataCacheKey, currentSupplyDataCache);
                        }

                        // Without a crop there is nothing to key the dose on, so an empty
                        // SupplyDataCache entry may remain with no crop entries.
                        if (!GuidHelper.IsNullOrEmpty(currentCropId))
                        {
                            SupplyCropDataCache currentSupplyCropDataCache;

                            if (!currentSupplyDataCache.DicSupplyCrop.TryGetValue(currentCropId.Value, out currentSupplyCropDataCache))
                            {
                                currentSupplyCropDataCache = new SupplyCropDataCache();
                                currentSupplyDataCache.DicSupplyCrop.Add(currentCropId.Value, currentSupplyCropDataCache);
                            }

                            // The unit fields are overwritten on every call, even when the dose
                            // below is already set.
                            currentSupplyCropDataCache.UnitConversionPhytoUse = unitConversionPhytoUse;
                            currentSupplyCropDataCache.UnitKindCodePhytoUse = unitKindCodePhytoUse;
                            currentSupplyCropDataCache.UnitSymbolPhytoUse = unitSymbolPhytoUse;

                            // The dose is set only while both values are still null, so the first
                            // record seen for a year, supply and crop fixes the dose for the rest
                            // of the report.
                            if (!currentSupplyCropDataCache.ApprovedDose.HasValue &&
                                !currentSupplyCropDataCache.ApprovedDoseReference.HasValue)
                            {
                                // The reference keeps the raw value from the query; only
                                // ApprovedDose is converted.
                                currentSupplyCropDataCache.ApprovedDoseReference = tmpApprovedDose;

                                // Conversion example: raw dose 2, unit conversion 1000 and default
                                // conversion 1 give 2 × 1000 / 1 = 2000. A raw dose of 0 is stored
                                // unchanged.
                                if (tmpApprovedDose != 0)
                                {
                                    tmpApprovedDose = (tmpApprovedDose * (decimal)currentSupplyCropDataCache.UnitConversionPhytoUse.Value) / defaultUnitConversion;
                                }

                                currentSupplyCropDataCache.ApprovedDose = tmpApprovedDose;
                            }
                        }
                    }
                }

                #endregion

                #region Dose homologuée toutes cultures, ZNT, DAR, majo ré-entrées

                // Each block below loads only while its slot is null. InitCycle sets the slot back
                // to null after reading it, so in practice the table is loaded again for each
                // record that uses the field.
                if (((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyApprovedDoseDataTable == null)
                {
                    if (this.UsedFields.Contains("PARC_APPRO_DOSE_HOMOLOGUE_TOUTES_CULTURES") ||
                        this.UsedFields.Contains("PARC_APPRO_DOSE_HOMOLOGUE_TOUTES_CULTURES_REFERENCE"))
                    {
                        // The result is read in InitCycle by position: column 0 is the raw dose,
                        // and columns 2 and 3 are the multiplier and divisor used for the
                        // converted value.
                        DataTable returnTable = DataAccessDalService.LoadPlotActionSupportSupplyCalculatedProperties(plotActionCalculatedPropertiesPrintingFilter, this.Connect, PlotActionSupportSupplyCalculatedPlotInfoLevel.ActionSupplyApprovedDose, businessResult);

                        ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyApprovedDoseDataTable = returnTable;

                        this.ReportingRequest.ReportingDataCache.LastMainEntityKey = this.SupportId;
                    }
                }

                if (((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyZNTDataTable == null)
                {
                    if (this.UsedFields.Contains("PARC_APPRO_ZNT_AQUA_TOUTES_CULTURES") ||
                        this.UsedFields.Contains("PARC_APPRO_ZNT_RIVERAIN_TOUTES_CULTURES") ||
                        this.UsedFields.Contains("PARC_APPRO_ZNT_TOUTES_CULTURES"))
                    {
                        // Columns 0 to 3 of the single expected row hold the aquatic value and
                        // label, then the resident value and label.
                        DataTable returnTable = DataAccessDalService.LoadPlotActionSupportSupplyCalculatedProperties(plotActionCalculatedPropertiesPrintingFilter, this.Connect, PlotActionSupportSupplyCalculatedPlotInfoLevel.ActionSupplyZNT, businessResult);

                        ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyZNTDataTable = returnTable;

                        this.ReportingRequest.ReportingDataCache.LastMainEntityKey = this.SupportId;
                    }
                }

                if (((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyDARDataTable == null)
                {
                    // The DAR table is loaded for the harvest-date field as well, because
                    // InitCycle adds the DAR in days to the harvest date.
                    if (this.UsedFields.Contains("PARC_APPRO_DAR") ||
                        this.UsedFields.Contains("PARC_APPRO_DATE_RECOLTE_POSSIBLE"))
                    {
                        DataTable returnTable = DataAccessDalService.LoadPlotActionSupportSupplyCalculatedProperties(plotActionCalculatedPropertiesPrintingFilter, this.Connect, PlotActionSupportSupplyCalculatedPlotInfoLevel.PlotActionSupplyDAR, businessResult);

                        ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyDARDataTable = returnTable;

                        this.ReportingRequest.ReportingDataCache.LastMainEntityKey = this.SupportId;
                    }
                }

                // From here on, the null check and the field test are joined in one condition,
                // which behaves the same as the nested form above.
                if (((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyApplicationMaxNumberDataTable == null &&
                    this.UsedFields.Contains("PARC_APPRO_NBRE_MAX_APPLICATION"))
                {
                    DataTable returnTable = DataAccessDalService.LoadPlotActionSupportSupplyCalculatedProperties(plotActionCalculatedPropertiesPrintingFilter, this.Connect, PlotActionSupportSupplyCalculatedPlotInfoLevel.PlotActionSupplyApplicationMaxNumber, businessResult);

                    ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyApplicationMaxNumberDataTable = returnTable;

                    this.ReportingRequest.ReportingDataCache.LastMainEntityKey = this.SupportId;
                }

                if (((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyMaxDARDataTable == null &&
                    this.UsedFields.Contains("PARC_APPRO_DAR_MAX"))
                {
                    DataTable returnTable = DataAccessDalService.LoadPlotActionSupportSupplyCalculatedProperties(plotActionCalculatedPropertiesPrintingFilter, this.Connect, PlotActionSupportSupplyCalculatedPlotInfoLevel.PlotActionSupplyMaxDAR, businessResult);

                    ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyMaxDARDataTable = returnTable;

                    this.ReportingRequest.ReportingDataCache.LastMainEntityKey = this.SupportId;
                }

                if (((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyActiveIngredientWithCompositionListDataTable == null &&
                    this.UsedFields.Contains("PARC_APPRO_LISTE_SUBSTANCES_ACTIVES_COMPOSITION"))
                {
                    DataTable returnTable = DataAccessDalService.LoadPlotActionSupportSupplyCalculatedProperties(plotActionCalculatedPropertiesPrintingFilter, this.Connect, PlotActionSupportSupplyCalculatedPlotInfoLevel.PlotActionSupplyActiveIngredientWithCompositionList, businessResult);

                    ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyActiveIngredientWithCompositionListDataTable = returnTable;

                    this.ReportingRequest.ReportingDataCache.LastMainEntityKey = this.SupportId;
                }

                // The field name is DataAccessDalService.BatchNumberListField rather than a
                // literal, matching the output column in NeedIterationData.
                if (((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyBatchNumberListDataTable == null &&
                    this.UsedFields.Contains(DataAccessDalService.BatchNumberListField))
                {
                    DataTable returnTable = DataAccessDalService.LoadPlotActionSupportSupplyCalculatedProperties(plotActionCalculatedPropertiesPrintingFilter, this.Connect, PlotActionSupportSupplyCalculatedPlotInfoLevel.PlotActionSupplyBatchNumberList, businessResult);

                    ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyBatchNumberListDataTable = returnTable;

                    this.ReportingRequest.ReportingDataCache.LastMainEntityKey = this.SupportId;
                }

                if (((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyEntryDateSupplyBatchNumberDataTable == null &&
                    this.UsedFields.Contains("PARC_APPRO_DATE_LISTE_NUMEROS_LOT"))
                {
                    DataTable returnTable = DataAccessDalService.LoadPlotActionSupportSupplyCalculatedProperties(plotActionCalculatedPropertiesPrintingFilter, this.Connect, PlotActionSupportSupplyCalculatedPlotInfoLevel.PlotActionEntryDateSupplyBatchNumber, businessResult);

                    ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyEntryDateSupplyBatchNumberDataTable = returnTable;

                    this.ReportingRequest.ReportingDataCache.LastMainEntityKey = this.SupportId;
                }

                if (((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyThirdSupplyBatchNumberDataTable == null &&
                    this.UsedFields.Contains("PARC_APPRO_FOURNISSEUR_LISTE_NUMEROS_LOT"))
                {
                    DataTable returnTable = DataAccessDalService.LoadPlotActionSupportSupplyCalculatedProperties(plotActionCalculatedPropertiesPrintingFilter, this.Connect, PlotActionSupportSupplyCalculatedPlotInfoLevel.PlotActionSupplyThirdSupplyBatchNumber, businessResult);

                    ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyThirdSupplyBatchNumberDataTable = returnTable;

                    this.ReportingRequest.ReportingDataCache.LastMainEntityKey = this.SupportId;
                }

                if (((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyActiveIngredientWithQuantityListDataTable == null &&
                    this.UsedFields.Contains("PARC_APPRO_LISTE_SUBSTANCES_ACTIVES_QUANTITE"))
                {
                    DataTable returnTable = DataAccessDalService.LoadPlotActionSupportSupplyCalculatedProperties(plotActionCalculatedPropertiesPrintingFilter, this.Connect, PlotActionSupportSupplyCalculatedPlotInfoLevel.PlotActionSupplyActiveIngredientWithQuantityList, businessResult);

                    ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyActiveIngredientWithQuantityListDataTable = returnTable;

                    this.ReportingRequest.ReportingDataCache.LastMainEntityKey = this.SupportId;
                }

                if (((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyEAMUNumberDataTable == null &&
                    this.UsedFields.Contains("PARC_APPRO_EAMU_NUMBER"))
                {
                    DataTable returnTable = DataAccessDalService.LoadPlotActionSupportSupplyCalculatedProperties(plotActionCalculatedPropertiesPrintingFilter, this.Connect, PlotActionSupportSupplyCalculatedPlotInfoLevel.EAMUNumber, businessResult);

                    ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyEAMUNumberDataTable = returnTable;

                    this.ReportingRequest.ReportingDataCache.LastMainEntityKey = this.SupportId;
                }

                if (((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyDVPDataTable == null &&
                    this.UsedFields.Contains("PARC_APPRO_DVP"))
                {
                    DataTable returnTable = DataAccessDalService.LoadPlotActionSupportSupplyCalculatedProperties(plotActionCalculatedPropertiesPrintingFilter, this.Connect, PlotActionSupportSupplyCalculatedPlotInfoLevel.DelayBeforeProductEntry, businessResult);

                    ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyDVPDataTable = returnTable;

                    this.ReportingRequest.ReportingDataCache.LastMainEntityKey = this.SupportId;
                }

                if (((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportFertiSupplierDataTable == null &&
                    this.UsedFields.Contains("PARC_APPRO_FOURNISSEUR_FERTI"))
                {
                    DataTable returnTable = DataAccessDalService.LoadPlotActionSupportSupplyCalculatedProperties(plotActionCalculatedPropertiesPrintingFilter, this.Connect, PlotActionSupportSupplyCalculatedPlotInfoLevel.SupplySupplierForNonIFTCriteriaSupply, businessResult);

                    ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportFertiSupplierDataTable = returnTable;

                    this.ReportingRequest.ReportingDataCache.LastMainEntityKey = this.SupportId;
                }

                // Loaded when either field is used, but InitCycle reads and clears this slot only
                // when PARC_APPRO_DATE_RECOLTE_POSSIBLE is used. With only PARC_APPRO_DAR in the
                // iteration, the table stays set and is not reloaded for later records.
                if (((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyPossibleHarvestDateDataTable == null)
                {
                    if (this.UsedFields.Contains("PARC_APPRO_DAR") ||
                         this.UsedFields.Contains("PARC_APPRO_DATE_RECOLTE_POSSIBLE"))
                    {
                        DataTable returnTable = DataAccessDalService.LoadPlotActionSupportSupplyCalculatedProperties(plotActionCalculatedPropertiesPrintingFilter, this.Connect, PlotActionSupportSupplyCalculatedPlotInfoLevel.PossibleHarvestDate, businessResult);

                        ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyPossibleHarvestDateDataTable = returnTable;

                        this.ReportingRequest.ReportingDataCache.LastMainEntityKey = this.SupportId;
                    }
                }

                #endregion

            }
            catch (Exception ex)
            {
                // Errors from any load, including the rethrown SqlException, end up here. Tables
                // loaded before the failure stay in the cache, and the method still returns true
                // once Analyze returns.
                IterationExceptionHandler iterationExceptionHandler = new IterationExceptionHandler();
                iterationExceptionHandler.Analyze(ex, this);
            }

            return true;
        }

        /// <summary>
        /// Turns the cached tables into output values for one record. Each section checks its
        /// fields in UsedFields, reads the matching table, then usually sets that slot to null. The
        /// outputs are initialised first, so every early exit leaves a complete set of defaults.
        /// The harvest-date section depends on the DAR computed earlier in this method.
        /// </summary>
        public void InitCycle(
            out decimal density,
            out decimal approvedDose,
            out decimal approvedDoseReference,
            out string unitSymbolPhytoUse,
            out decimal unitConversionPhytoUse,
            out string unitKindCodePhytoUse,
            out decimal actionSupplyApprovedDose,
            out decimal actionSupplyApprovedDoseReference,
            out int actionSupplyZNTAqua,
            out int actionSupplyZNTResident,
            out string actionSupplyZNTAquaLabel,
            out string actionSupplyZNTResidentLabel,
            out int plotActionSupplyDAR,
            out int plotActionSupplyMaxDAR,
            out string activeIngredientWithCompositionList,
            out int plotActionSupplyApplicationMaxNumber,
            out string symbolUnit,
            out decimal? conversionUnit,
            out string batchNumberList,
            out DateTime? entryDateBatchNumberList,
            out string thirdBatchNumberList,
            out string activeIngredientWithQuantityList,
            out string eAMUNumber,
            out int actionSupplyDVP,
            out string fertiSupplier,
            out DateTime? possibleHarvestDate)
        {
            // Multiplier applied at the end of the Quantity-kind density formula.
            int liter = 1000;
            // Conversion divisor for the document being printed; 10000 applies only when
            // ReportingRequest is null, otherwise the dictionary value replaces it.
            decimal numberOfMillilitersOrCubicCentimeters = 10000;
            // With no density row found, nbOfKilo stays 1 and unitQuantity stays 0, so
            // quantityPerUnit and the density both come out as 0.
            decimal nbOfKilo = 1;
            decimal nbOfGrams = 0;
            decimal? supplyDensity = null;
            decimal quantity = 0;
            decimal unitQuantity = 0;
            decimal quantityPerUnit = 0;

            string unitKind = string.Empty;
            // Supply category read from the density row; it decides whether the solid-product
            // density formula applies.
            int dataType = 0;
            int nbRows = 0;

            // Defaults returned for unused fields and for a null or empty SupportId;
            // conversionUnitPhytoUse defaults to 1, so it is neutral when used as a factor.
            density = 0;
            approvedDose = 0;
            approvedDoseReference = 0;
            unitSymbolPhytoUse = string.Empty;
            unitConversionPhytoUse = 1;
            unitKindCodePhytoUse = string.Empty;
            actionSupplyApprovedDose = 0;
            actionSupplyApprovedDoseReference = 0;
            actionSupplyZNTAqua = 0;
            actionSupplyZNTResident = 0;
            actionSupplyZNTAquaLabel = string.Empty;
            actionSupplyZNTResidentLabel = string.Empty;
            plotActionSupplyDAR = 0;
            plotActionSupplyMaxDAR = 0;
            activeIngredientWithCompositionList = string.Empty;
            plotActionSupplyApplicationMaxNumber = 0;
            // symbolUnit and conversionUnit stay null unless the density row provides non-DBNull
            // values.
            symbolUnit = null;
            conversionUnit = null;
            batchNumberList = string.Empty;
            entryDateBatchNumberList = null;
            thirdBatchNumberList = string.Empty;
            activeIngredientWithQuantityList = string.Empty;
            eAMUNumber = string.Empty;
            actionSupplyDVP = 0;
            fertiSupplier = string.Empty;
            possibleHarvestDate = null;

            // Needed to rebuild the same supply cache key that InitDataCache used.
            Guid harvestYearId = ((PlotActionSupportSupplyCalculatedPropertiesIterationParameters)this.IterationParameters).HarvestYearId;
            DataView dataView;

            #region Density, Unit

            SupplyDataCache currentSupplyDataCache = null;
            SupplyCropDataCache currentSupplyCropDataCache = null;

            // The divisor depends on the document kind being printed. Kinds missing from the
            // dictionary use the PlotJournal entry. This lookup runs before the SupportId check,
            // and only when ReportingRequest is set.
            if (this.ReportingRequest != null)
            {
                if (this.ReportingRequest.DocumentParameters.UniqueFieldsParameters.DicUnitConversionFromDocumentKinds.ContainsKey(ReportingRequest.CurrentDocumentKind))
                {
                    numberOfMillilitersOrCubicCentimeters = this.ReportingRequest.DocumentParameters.UniqueFieldsParameters.DicUnitConversionFromDocumentKinds[ReportingRequest.CurrentDocumentKind];
                }
                else
                {
                    numberOfMillilitersOrCubicCentimeters = this.ReportingRequest.DocumentParameters.UniqueFieldsParameters.DicUnitConversionFromDocumentKinds[DocumentKinds.PlotJournal];
                }
            }

            // Every output is already set to its default, so returning here produces a row of
            // defaults.
            if (GuidHelper.IsNullOrEmpty(this.SupportId))
            {
                return;
            }

            if (UsedFields.Contains("PARC_APPRO_DENSITE") ||
                UsedFields.Contains("PARC_APPRO_UNITE_DENSITE") ||
               UsedFields.Contains("PARC_APPRO_CONV_UNITE_DENSITE"))
            {
                DataTable cache = ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyDensityDataTable;
                // The density table holds rows for several action and supply pairs; the row filter
                // picks the one matching the current ids by comparing their string form.
                dataView = new DataView(cache, "[ACTION_ID] = '" + ActionId + "' AND [SUPPLY_ID] = '" + SupplyId + "'", string.Empty, DataViewRowState.CurrentRows);

                // Any count other than one leaves the row values at their initial defaults.
                if (dataView.Count == 1)
                {
                    unitKind = (string)dataView[0][2];
                    nbOfKilo = (decimal)dataView[0][3];

                    // A DBNull density becomes null, which forces the Quantity-kind density to 0
                    // below.
                    if (dataView[0][4] == DBNull.Value)
                    {
                        supplyDensity = null;
                    }
                    else
                    {
                        supplyDensity = (decimal)dataView[0][4];
                    }

                    unitQuantity = (decimal)dataView[0][5];
                    quantity = (decimal)dataView[0][6];
                    // Columns 7 and earlier ones, apart from those read here, are not used by this
                    // method.
                    dataType = (int)dataView[0][8];
                    nbRows = (int)dataView[0][9];

                    // The unit symbol and conversion are optional; when conversionUnit stays null,
                    // the final division is skipped.
                    if (dataView[0][10] != DBNull.Value)
                    {
                        symbolUnit = (string)dataView[0][10];
                    }

                    if (dataView[0][11] != DBNull.Value)
                    {
                        conversionUnit = (decimal)dataView[0][11];
                    }
                }

                //Solide (= dataType == SupplyCategories.FertiProductSolid)    
                if (dataType == Convert.ToInt32(EnumHelperPV.StringValueOf(Common.Supply.SupplyCategories.FertiProductSolid), CultureInfo.InvariantCulture))
                {
                    // nbOfKilo is scaled by 1000 to give grams; a 0 kilo value makes the guard
                    // below skip the computation and leaves density 0.
                    nbOfGrams = nbOfKilo * 1000;

                    if (numberOfMillilitersOrCubicCentimeters != 0 && nbOfGrams != 0)
                    {
                        // Example: quantity 200, nbOfKilo 1, unitQuantity 5000 and divisor 10000
                        // give 200 / 1 / (5000 / 10000) = 400. A unitQuantity of 0 gives 0 instead
                        // of dividing.
                        quantityPerUnit = unitQuantity != 0 ? quantity / nbOfKilo / (unitQuantity / numberOfMillilitersOrCubicCentimeters) : 0;

                        // A Quantity unit kind uses the supply density. Any other kind scales by
                        // the row count from column 9.
                        if (unitKind == EnumHelperPV.StringValueOf(Common.List.Unit.UnitKinds.Quantity))
                        {
                            if (supplyDensity.HasValue && supplyDensity.Value != 0)
                            {
                                // Continuing the example with supplyDensity 2: grams 1000, so (400
                                // / 10000 × 1000) / 2 × 1000 = 40 / 2 × 1000 = 20000.
                                density = ((quantityPerUnit / numberOfMillilitersOrCubicCentimeters * nbOfGrams) / supplyDensity.Value) * liter;
                            }
                            else
                            {
                                density = 0;
                            }
                        }
                        else if (nbRows != 0)
                        {
                            // Continuing the example with a non-Quantity kind and nbRows 4: 400 /
                            // 10000 × 4 = 0.16.
                            density = (quantityPerUnit / numberOfMillilitersOrCubicCentimeters) * nbRows;
                        }
                        else
                        {
                            density = 0;
                        }
                    }
                }
                else
                {
                    // Any category other than the solid one yields 0.
                    density = 0;
                }

                // Example: density 20000 with conversionUnit 1000 gives 20. The density table is
                // not set to null here, unlike the other tables.
                if (conversionUnit != null)
                {
                    density = density / (decimal)conversionUnit;
                }
            }

            #endregion

            #region Dose homologuée

            // No supply means no dose entry, so all five dose outputs stay at their defaults.
            if (!GuidHelper.IsNullOrEmpty(this.SupplyId))
            {
                string supplyDataCacheKey = $"{harvestYearId}{SupplyId}";

                if (UsedFields.Contains("PARC_APPRO_DOSE_HOMOLOGUE") ||
                    UsedFields.Contains("PARC_APPRO_DOSE_HOMOLOGUE_REFERENCE") ||
                    UsedFields.Contains("PARC_APPRO_SYMBOL_UNITE_DOSE_HOMOLOGUE") ||
                    UsedFields.Contains("PARC_APPRO_CONVERSION_UNITE_DOSE_HOMOLOGUE") ||
                    UsedFields.Contains("PARC_APPRO_TYPE_UNITE_DOSE_HOMOLOGUE"))
                {
                    // All three lookups must succeed: supply entry, a non-empty CropId on the
                    // entity cache, and a crop entry. A miss at any step leaves the defaults.
                    // CropId is the value InitDataCache stored for this support.
                    if (this.ReportingRequest.ReportingDataCache.DicSupplies.TryGetValue(supplyDataCacheKey, out currentSupplyDataCache) &&
                        !GuidHelper.IsNullOrEmpty(((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).CropId) &&
                        currentSupplyDataCache.DicSupplyCrop.TryGetValue(((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).CropId.Value, out currentSupplyCropDataCache))
                    {
                        // ApprovedDose and ApprovedDoseReference are set together in
                        // InitDataCache, so a crop entry found here has both.
                        approvedDose = currentSupplyCropDataCache.ApprovedDose.Value;
                        approvedDoseReference = currentSupplyCropDataCache.ApprovedDoseReference.Value;
                        unitSymbolPhytoUse = currentSupplyCropDataCache.UnitSymbolPhytoUse;
                        unitConversionPhytoUse = currentSupplyCropDataCache.UnitConversionPhytoUse.Value;
                        unitKindCodePhytoUse = currentSupplyCropDataCache.UnitKindCodePhytoUse;
                    }
                }
            }

            #endregion

            #region Dose homologuée toutes cultures, ZNT, DAR, majo ré-entrées
            // The all-crops dose is read from the table InitDataCache loaded, and that slot is set
            // to null once the values are taken.
            if (UsedFields.Contains("PARC_APPRO_DOSE_HOMOLOGUE_TOUTES_CULTURES") ||
                UsedFields.Contains("PARC_APPRO_DOSE_HOMOLOGUE_TOUTES_CULTURES_REFERENCE"))
            {
                DataTable cache = ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyApprovedDoseDataTable;

                if (cache != null)
                {
                    dataView = new DataView(cache, string.Empty, string.Empty, DataViewRowState.CurrentRows);

                    if (dataView.Count == 1)
                    {
                        // A DBNull dose sets both outputs to 0.
                        if (dataView[0][0] == DBNull.Value)
                        {
                            actionSupplyApprovedDoseReference = 0;
                            actionSupplyApprovedDose = 0;
                        }
                        else
                        {
                            actionSupplyApprovedDoseReference = (decimal)dataView[0][0];
                            // Example: column 0 = 1.5, column 2 = 1000, column 3 = 1 give a
                            // reference of 1.5 and a converted dose of 1.5 × 1000 / 1 = 1500.
                            actionSupplyApprovedDose = ((decimal)dataView[0][0] * (decimal)dataView[0][2]) / (decimal)dataView[0][3];
                        }
                    }
                    else
                    {
                        // Only the converted dose is reset here; the reference keeps its initial
                        // 0.
                        actionSupplyApprovedDose = 0;
                    }
                }
                else
                {
                    actionSupplyApprovedDose = 0;
                }

                ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyApprovedDoseDataTable = null;
            }

            // Both ZNT values and both labels come from one row; any other row count leaves the
            // defaults.
            if (UsedFields.Contains("PARC_APPRO_ZNT_AQUA_TOUTES_CULTURES") ||
                 UsedFields.Contains("PARC_APPRO_ZNT_RIVERAIN_TOUTES_CULTURES") ||
                 UsedFields.Contains("PARC_APPRO_ZNT_TOUTES_CULTURES"))
            {
                DataTable cache = ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyZNTDataTable;

                if (cache != null)
                {
                    dataView = new DataView(cache, string.Empty, string.Empty, DataViewRowState.CurrentRows);

                    if (dataView.Count == 1)
                    {
                        actionSupplyZNTAqua = (int)dataView[0][0];
                        actionSupplyZNTAquaLabel = (string)dataView[0][1];
                        actionSupplyZNTResident = (int)dataView[0][2];
                        actionSupplyZNTResidentLabel = (string)dataView[0][3];
                    }
                }

                ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyZNTDataTable = null;
            }

            // This block must stay ahead of the harvest-date block, which adds plotActionSupplyDAR
            // to the date.
            if (UsedFields.Contains("PARC_APPRO_DAR") ||
                UsedFields.Contains("PARC_APPRO_DATE_RECOLTE_POSSIBLE"))
            {
                DataTable cache = ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyDARDataTable;

                if (cache != null)
                {
                    dataView = new DataView(cache, string.Empty, string.Empty, DataViewRowState.CurrentRows);

                    // Unlike most blocks, one or more rows are accepted and only the first row is
                    // read.
                    if (dataView.Count >= 1)
                    {
                        if (dataView[0][0] == DBNull.Value)
                        {
                            plotActionSupplyDAR = 0;
                        }
                        else
                        {
                            plotActionSupplyDAR = (int)dataView[0][0];
                        }
                    }
                    else
                    {
                        plotActionSupplyDAR = 0;
                    }
                }
                else
                {
                    plotActionSupplyDAR = 0;
                }

                ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyDARDataTable = null;
            }

            // Same pattern as DAR: the first row is used and DBNull or no rows give 0.
            if (UsedFields.Contains("PARC_APPRO_NBRE_MAX_APPLICATION"))
            {
                DataTable cache = ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyApplicationMaxNumberDataTable;

                if (cache != null)
                {
                    dataView = new DataView(cache, string.Empty, string.Empty, DataViewRowState.CurrentRows);

                    if (dataView.Count >= 1)
                    {
                        if (dataView[0][0] == DBNull.Value)
                        {
                            plotActionSupplyApplicationMaxNumber = 0;
                        }
                        else
                        {
                            plotActionSupplyApplicationMaxNumber = (int)dataView[0][0];
                        }
                    }
                    else
                    {
                        plotActionSupplyApplicationMaxNumber = 0;
                    }
                }
                else
                {
                    plotActionSupplyApplicationMaxNumber = 0;
                }

                ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyApplicationMaxNumberDataTable = null;
            }

            // Same pattern again for the maximum DAR.
            if (UsedFields.Contains("PARC_APPRO_DAR_MAX"))
            {
                DataTable cache = ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyMaxDARDataTable;

                if (cache != null)
                {
                    dataView = new DataView(cache, string.Empty, string.Empty, DataViewRowState.CurrentRows);

                    if (dataView.Count >= 1)
                    {
                        if (dataView[0][0] == DBNull.Value)
                        {
                            plotActionSupplyMaxDAR = 0;
                        }
                        else
                        {
                            plotActionSupplyMaxDAR = (int)dataView[0][0];
                        }
                    }
                    else
                    {
                        plotActionSupplyMaxDAR = 0;
                    }
                }
                else
                {
                    plotActionSupplyMaxDAR = 0;
                }

                ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyMaxDARDataTable = null;
            }

            #endregion

            // Exactly one row is required; the string is taken as is.
            if (UsedFields.Contains("PARC_APPRO_LISTE_SUBSTANCES_ACTIVES_COMPOSITION"))
            {
                DataTable cache = ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyActiveIngredientWithCompositionListDataTable;

                if (cache != null)
                {
                    dataView = new DataView(cache, string.Empty, string.Empty, DataViewRowState.CurrentRows);

                    if (dataView.Count == 1)
                    {
                        activeIngredientWithCompositionList = (string)dataView[0][0];
                    }
                    else
                    {
                        activeIngredientWithCompositionList = string.Empty;
                    }
                }
                else
                {
                    activeIngredientWithCompositionList = string.Empty;
                }

                ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyActiveIngredientWithCompositionListDataTable = null;
            }

            // Exactly one row is required, and the single column holds the whole list as one
            // string.
            if (UsedFields.Contains(DataAccessDalService.BatchNumberListField))
            {
                DataTable cache = ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyBatchNumberListDataTable;

                if (cache != null)
                {
                    dataView = new DataView(cache, string.Empty, string.Empty, DataViewRowState.CurrentRows);

                    if (dataView.Count == 1)
                    {
                        batchNumberList = (string)dataView[0][0];
                    }
                    else
                    {
                        batchNumberList = string.Empty;
                    }
                }
                else
                {
                    batchNumberList = string.Empty;
                }

                ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyBatchNumberListDataTable = null;
            }

            // A DBNull date or any row count other than one gives null, which reaches the output
            // table as an empty date.
            if (UsedFields.Contains("PARC_APPRO_DATE_LISTE_NUMEROS_LOT"))
            {
                DataTable cache = ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyEntryDateSupplyBatchNumberDataTable;

                if (cache != null)
                {
                    dataView = new DataView(cache, string.Empty, string.Empty, DataViewRowState.CurrentRows);

                    if (dataView.Count == 1 &&
                        dataView[0][0] != DBNull.Value)
                    {
                        entryDateBatchNumberList = (DateTime?)dataView[0][0];
                    }
                    else
                    {
                        entryDateBatchNumberList = null;
                    }
                }
                else
                {
                    entryDateBatchNumberList = null;
                }

                ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyEntryDateSupplyBatchNumberDataTable = null;
            }

            // The stored date is moved forward by the DAR plus one day when the DAR is positive.
            if (UsedFields.Contains("PARC_APPRO_DATE_RECOLTE_POSSIBLE"))
            {
                DataTable cache = ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyPossibleHarvestDateDataTable;

                if (cache != null)
                {
                    dataView = new DataView(cache, string.Empty, string.Empty, DataViewRowState.CurrentRows);

                    if (dataView.Count == 1 &&
                        dataView[0][0] != DBNull.Value)
                    {
                        // plotActionSupplyDAR comes from the DAR block above; when that block
                        // reads no value it stays 0 and the date is used unchanged.
                        if (plotActionSupplyDAR > 0)
                        {
                            DateTime potentialHarvestDateTime = (DateTime)dataView[0][0];
                            // Example: a stored date of the 10th with a DAR of 14 gives
                            // AddDays(15), so the 25th of the same month.
                            possibleHarvestDate = potentialHarvestDateTime.AddDays(plotActionSupplyDAR + 1);
                        }
                        else
                        {
                            possibleHarvestDate = (DateTime?)dataView[0][0];
                        }
                    }
                    else
                    {
                        possibleHarvestDate = null;
                    }

                }
                else
                {
                    possibleHarvestDate = null;
                }

                ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyPossibleHarvestDateDataTable = null;
            }

            // Exactly one non-DBNull row is required; otherwise the output is an empty string.
            if (UsedFields.Contains("PARC_APPRO_FOURNISSEUR_LISTE_NUMEROS_LOT"))
            {
                DataTable cache = ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyThirdSupplyBatchNumberDataTable;

                if (cache != null)
                {
                    dataView = new DataView(cache, string.Empty, string.Empty, DataViewRowState.CurrentRows);

                    if (dataView.Count == 1 &&
                        dataView[0][0] != DBNull.Value)
                    {
                        thirdBatchNumberList = (string)dataView[0][0];
                    }
                    else
                    {
                        thirdBatchNumberList = string.Empty;
                    }
                }
                else
                {
                    thirdBatchNumberList = string.Empty;
                }

                ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyThirdSupplyBatchNumberDataTable = null;
            }

            // Exactly one row is required; the string is taken as is.
            if (UsedFields.Contains("PARC_APPRO_LISTE_SUBSTANCES_ACTIVES_QUANTITE"))
            {
                DataTable cache = ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyActiveIngredientWithQuantityListDataTable;

                if (cache != null)
                {
                    dataView = new DataView(cache, string.Empty, string.Empty, DataViewRowState.CurrentRows);

                    if (dataView.Count == 1)
                    {
                        activeIngredientWithQuantityList = (string)dataView[0][0];
                    }
                    else
                    {
                        activeIngredientWithQuantityList = string.Empty;
                    }
                }
                else
                {
                    activeIngredientWithQuantityList = string.Empty;
                }

                ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyActiveIngredientWithQuantityListDataTable = null;
            }

            // Exactly one non-DBNull row is required; otherwise the output is an empty string.
            if (UsedFields.Contains("PARC_APPRO_EAMU_NUMBER"))
            {
                DataTable cache = ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyEAMUNumberDataTable;

                if (cache != null)
                {
                    dataView = new DataView(cache, string.Empty, string.Empty, DataViewRowState.CurrentRows);

                    if (dataView.Count == 1 &&
                        dataView[0][0] != DBNull.Value)
                    {
                        eAMUNumber = (string)dataView[0][0];
                    }
                    else
                    {
                        eAMUNumber = string.Empty;
                    }
                }
                else
                {
                    eAMUNumber = string.Empty;
                }

                ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyEAMUNumberDataTable = null;
            }

            // A DBNull value or any row count other than one gives 0 days.
            if (UsedFields.Contains("PARC_APPRO_DVP"))
            {
                DataTable cache = ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyDVPDataTable;

                if (cache != null)
                {
                    dataView = new DataView(cache, string.Empty, string.Empty, DataViewRowState.CurrentRows);

                    if (dataView.Count == 1 &&
                        dataView[0][0] != DBNull.Value)
                    {
                        actionSupplyDVP = (int)dataView[0][0];
                    }
                    else
                    {
                        actionSupplyDVP = 0;
                    }
                }
                else
                {
                    actionSupplyDVP = 0;
                }

                ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportSupplyDVPDataTable = null;
            }

            // Exactly one non-DBNull row is required; once the value is read, this last slot is
            // also set to null so the next record reloads it.
            if (UsedFields.Contains("PARC_APPRO_FOURNISSEUR_FERTI"))
            {
                DataTable cache = ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportFertiSupplierDataTable;

                if (cache != null)
                {
                    dataView = new DataView(cache, string.Empty, string.Empty, DataViewRowState.CurrentRows);

                    if (dataView.Count == 1 &&
                        dataView[0][0] != DBNull.Value)
                    {
                        fertiSupplier = (string)dataView[0][0];
                    }
                    else
                    {
                        fertiSupplier = string.Empty;
                    }
                }
                else
                {
                    fertiSupplier = string.Empty;
                }

                ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSupplyDataCache.PlotActionSupportFertiSupplierDataTable = null;
            }
        }
    }
}
