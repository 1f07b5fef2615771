/*
 * Feeds the iteration named Appro with supply rows and their fertilizer contents.
 * InitCycleWithParameters takes the supply id from the current record of the direct parent
 * iteration named by PlotActionSupportSupplyIterationRequest.StaticName and stores it in CycleIds.
 * InitDataCache then looks for a table already loaded for the same harvest year and ids. Otherwise
 * NeedIterationData loads the rows through the data-access service, hands them to the report and
 * stores them in the shared cache under the same key. Requests for any other iteration name go to
 * NeedOtherIteration.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Data;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.PV.Common.DalTools;
using Microsoft.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Engine.Printing.IterationParameters;

namespace Lanlavik.PV.Engine.Printing
{
    public class SupplyIterationRequest : IterationRequestBase
    {
        public override string Name
        {
            get { return StaticName; }
        }

        /// <summary>
        /// Hides the empty base name; Name returns it, so the report's iteration name and the
        /// parameter dictionary key both point to this request.
        /// </summary>
        public static new string StaticName
        {
            get { return "Appro"; }
        }
        
        public SupplyIterationRequest()
        {
            // The left outer joins keep supplies that have no fertilizer records, and for those
            // the nutrient columns come back null.
            RequestBeforeWhere = @"SELECT DISTINCT
                                        PV.Supply.Id                                AS APPRO_IDT,
                                        PV.Supply.Name                              AS APPRO_NOM," +
                                        SqlQueryService.GetResourceStringFromTarget("PV_System.SupplyKind.NameResourceId", "APPRO_NOMFAMILLE") + "," +
                                        SqlQueryService.GetResourceStringFromTarget("PV_System.SupplyCategory.NameResourceId", "APPRO_NOMCATEGORIE") + @",
                                        ISNULL(" + SqlQueryService.GetResourceString("PV.Unit.SymbolResourceId") + @", PV.Unit.Symbol ) AS APPRO_UNITE,
                                        PV.Unit.Conversion                          AS APPRO_COEF_UNITE,
                                        PV.FertilizerDataSet.N                      AS APPRO_TENEUR_N,
                                        PV.FertilizerDataSet.P2O5                   AS APPRO_TENEUR_P,
                                        PV.FertilizerDataSet.K2O                    AS APPRO_TENEUR_K,
                                        PV.FertilizerDataSet.MgO                    AS APPRO_TENEUR_MG,
                                        PV.FertilizerDataSet.CaO                    AS APPRO_TENEUR_CA,
                                        PV.FertilizerDataSet.SO3                    AS APPRO_TENEUR_S,
                                        PV_System.SupplyKind.SupplyFertilizerKindId AS APPRO_TYPE
                                FROM         
                                        PV.Supply  
                                        INNER JOIN PV_System.SupplyKind  ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId 
                                        INNER JOIN PV_System.SupplyCategory  ON PV_System.SupplyKind.SupplyCategoryId = PV_System.SupplyCategory.Id 
                                        INNER JOIN PV.Unit  ON PV.Unit.Id = PV.Supply.UnitId 
                                        LEFT OUTER JOIN PV.Fertilizer  ON (PV.Fertilizer.DomainId = PV.Supply.DomainId AND PV.Fertilizer.FertilizerId = PV.Supply.Id)
                                        LEFT OUTER JOIN PV.FertilizerDataSet  ON (PV.FertilizerDataSet.DomainId = PV.Supply.DomainId AND PV.FertilizerDataSet.FertilizerSupplyId = PV.Supply.Id) ";
        }

        /// <summary>
        /// Initialiser le cache pour "DataTableFromCache"
        /// </summary>
        /// <param name="iteration"></param>
        public override bool InitDataCache(Iteration iteration)
        {
            // The harvest year is the first part of the cache key; without parameters it stays
            // null and adds nothing to the key.
            Guid? harvestYearId = null;
            if (IterationParameters != null)
            {
                harvestYearId = ((SupplyIterationParameters)this.IterationParameters).HarvestYearId;
            }

            bool hasData = false;
            // Without a shared cache the method returns false and leaves DataTableFromCache as it
            // was; NeedOtherIteration checks only the table.
            if (ReportingRequest.ReportingDataCache == null)
            {
                return false;
            }

            SupplyDataCache cache = null;
            
            // Load

            if (SelectedIds != null && SelectedIds.Count > 0)
            {
                // The key is the harvest year text followed by the selected ids. A null year gives an
                // empty prefix, so the key is just the ids. It must match the key built in
                // NeedIterationData.
                hasData = ReportingRequest.ReportingDataCache.DicSupplies.TryGetValue(harvestYearId.ToString() + string.Join(",", SelectedIds), out cache);

            }
            else if (CycleIds != null && CycleIds.Count > 0)
            {
                // Only the first cycle id goes into the key, which matches the single id set by
                // InitCycleFromSupplyId. Example: year Y and supply S give the text of Y directly
                // followed by the text of S, with no separator.
                hasData = ReportingRequest.ReportingDataCache.DicSupplies.TryGetValue(harvestYearId.ToString() + CycleIds[0].ToString(), out cache);
            }
            else
            {
                hasData = ReportingRequest.ReportingDataCache.DicSupplies.TryGetValue(harvestYearId.ToString(), out cache);
            }
                
            
            // A hit with no table counts as a miss. DataTableFromCache is cleared so
            // NeedOtherIteration queries instead of replaying a table left from an earlier cycle.
            if (hasData && cache.NPKValues != null)
            {
                DataTableFromCache = cache.NPKValues;
                return true;
            }

            DataTableFromCache = null;
            return true;
        }

        public override bool NeedIterationData(Object sender, Lanlavik.Reporting.Data.Behaviors.Request.NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == this.Name)
            {
                try
                {
                    DataAccessDalService dal = new DataAccessDalService();
                    SupplyPrintingFilter filter;
                    BusinessResult businessResult = new BusinessResult();

                    List<Lanlavik.Data.FormatState.SortedColumn> sortedColumns = null;
                    List<Guid> ids = new List<Guid>();
                    Guid? harvestYearId = null;

                    if (IterationParameters != null)
                    {
                        harvestYearId = ((SupplyIterationParameters)this.IterationParameters).HarvestYearId;
                        sortedColumns = ((SupplyIterationParameters)this.IterationParameters).SortedColumns;

                    }
                
                    // SelectedIds takes precedence over CycleIds; with neither, the filter gets an
                    // empty list.
                    if (SelectedIds != null && SelectedIds.Count > 0)
                    {
                        ids = SelectedIds;
                    }
                    else if(CycleIds != null && CycleIds.Count > 0)
                    {
                        ids = CycleIds;
                    }

                    filter = new SupplyPrintingFilter()
                    {
                        SupplyIds = ids,
                        HarvestYearId = harvestYearId
                    };

                    DataTable dt;

                    // The reader is read fully into a DataTable and closed, so the same rows can
                    // go to the report now and stay in the cache for later cycles. This request is
                    // passed to GetOrderBy so its alias lookup applies to sorted columns.
                    dt = SqlDataReaderToDataTable((SqlDataReader)dal.LoadSupply(filter, GetOrderBy(e.Iteration.SortDescriptions, sortedColumns, this), null, businessResult), true);

                    e.DataSource = dt.CreateDataReader();

                    // The key is built with the same three cases as in InitDataCache, so a later
                    // cycle with the same year and ids finds this table. An existing entry gets
                    // the new table.
                    if (ReportingRequest.ReportingDataCache != null)
                    {
                        string key;
                        if (SelectedIds != null && SelectedIds.Count > 0)
                        {
                            key = harvestYearId.ToString() + string.Join(",", SelectedIds);
                        }
                        else if (CycleIds != null && CycleIds.Count > 0)
                        {
                            key = harvestYearId.ToString() + CycleIds[0].ToString();
                        }
                        else
                        {
                            key = harvestYearId.ToString();
                        }


                        SupplyDataCache cache;
                        if (!ReportingRequest.ReportingDataCache.DicSupplies.TryGetValue(key, out cache))
                        {
                            cache = new SupplyDataCache();
                            ReportingRequest.ReportingDataCache.DicSupplies.Add(key, cache);
                        }

                        cache.NPKValues = dt;
                    }
                }

                catch (Exception ex)
                {
                    // Analyze always throws, so on a failure the method leaves through the
                    // exception and never returns true.
                    new IterationExceptionHandler().Analyze(ex, this, null);
                }
            }
            else
            {
                NeedOtherIteration(this.Name, sender, e);
            }
            return true;
        }

        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;

            // Only the direct parent of that name is checked. With any other parent,
            // idForDataContext stays null and the cycle ids are not changed.
            var it = GetParentIterationInTree(PlotActionSupportSupplyIterationRequest.StaticName, iteration);
            if (it != null)
            {
                // The as cast gives null when the column holds DBNull or a value that is not a
                // Guid, and InitCycleFromSupplyId treats that as no supply.
                idForDataContext = it.CurrentDataRecord["PINTERVAPPRO_IDAPPRO"] as Guid?;
                InitCycleFromSupplyId(idForDataContext);
            }
        }

        public int InitCycleFromSupplyId(Guid? supplyId)
        {
            // SelectedIds is cleared so that CycleIds alone drives the query and the cache key for
            // this cycle.
            SelectedIds = null;

            var ids = new List<Guid>();
            try
            {
                if (supplyId != null && supplyId != Guid.Empty)
                {
                    ids.Add(supplyId.Value);
                }
               
                // A null or empty id leaves CycleIds as it was and returns 0; otherwise CycleIds
                // holds that one id and the method returns 1.
                if (ids.Count > 0)
                {
                    CycleIds = ids;
                }
            }
            catch (Exception ex)
            {
                new IterationExceptionHandler().Analyze(ex, this, null);
            }
            return ids.Count;
        }
    }
}
