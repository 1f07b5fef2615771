/*
 * Builds and runs the SQL behind several printed reports, with each static method returning an
 * open SqlDataReader. Every method appends the caller's orderBy text verbatim to its query, gets a
 * connection from DalHelper.GetConnectLocal, adds the current domain parameter, and executes with
 * CommandBehavior.CloseConnection. The connection therefore stays open until the caller closes the
 * returned reader. The first three methods pass a SqlException to SqlDataExceptionHandler, which
 * records it in the BusinessResult, and then rethrow it. The equipment report composes its SELECT,
 * joins, filters and GROUP BY from the filter, so the parameters it adds must match the text it
 * built.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Lanlavik.Data;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Analysis;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.PV.Engine.Economic.Equipments;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Equipment;
using System.Text.Json;
using System.IO;

namespace Lanlavik.PV.Engine.DataAccess
{
    public partial class DataAccessDalService
    {
        /// <summary>
        /// Reads up to two realized actions on a ferti plot that use supplies whose SupplyKindId is
        /// in the listed set, and pivots them into a single row. The first action fills the columns
        /// ending in _1 and the second fills the columns ending in _2.
        /// </summary>
        public static IDataReader LoadFertiPlotActionOrganic(FertiPlotActionPrintingFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");
            if (businessResult == null)
            {
                // A null businessResult is replaced by a local instance so that the catch block
                // always has a target for Analyze. Anything recorded there is not returned to the
                // caller.
                businessResult = new BusinessResult();
            }

            var fertiPlotId = filter.FertiPlotId;
            var connectLocal = DalHelper.GetConnectLocal(connect);
            try
            {
                // @Data keeps at most two rows, ordered by date, action order and support order.
                // Because the table variable is fresh, its IDENTITY gives the first row Id 1. That
                // row is copied into the _1 columns of @Reader and then deleted. The UPDATE, which
                // has no WHERE, writes the remaining row, if any, into the _2 columns. The dose
                // divides Quantity by WorkedSurface/10000; for example, 30 over a WorkedSurface of
                // 20000 gives 30/2 = 15. With no match @Reader stays empty and no row is returned;
                // with one match the _2 columns are null.
                string query = @"
DECLARE @Reader TABLE
(
	PARC_FUM_INTERV_DATE_APPORT_MO_1 DATETIME2(2),
	PARC_FUM_INTERV_DOSE_HA_MO_1 DECIMAL(18,7),
	PARC_FUM_INTERV_TYPE_MO_1 NVARCHAR(200),	
	PARC_FUM_INTERV_TYPE_MO_1_NOM NVARCHAR(200),									
	PARC_FUM_INTERV_DELAI_APPORT_MO_1 NVARCHAR(200),
	PARC_FUM_INTERV_MODE_APPORT_MO_1 NVARCHAR(200),
	PARC_FUM_INTERV_DATE_APPORT_MO_2 DATETIME2(2),									
	PARC_FUM_INTERV_DOSE_HA_MO_2 DECIMAL(18,7),
	PARC_FUM_INTERV_TYPE_MO_2 NVARCHAR(200),	
	PARC_FUM_INTERV_TYPE_MO_2_NOM NVARCHAR(200),									
	PARC_FUM_INTERV_DELAI_APPORT_MO_2 NVARCHAR(200),
	PARC_FUM_INTERV_MODE_APPORT_MO_2 NVARCHAR(200)
)

DECLARE @Data TABLE
(
	Id INT IDENTITY (1,1),
	PARC_FUM_INTERV_DATE_APPORT_MO DATETIME2(2),
	PARC_FUM_INTERV_DOSE_HA_MO DECIMAL(18,7),
	PARC_FUM_INTERV_TYPE_MO NVARCHAR(200),	
	PARC_FUM_INTERV_TYPE_MO_NOM NVARCHAR(200),									
	PARC_FUM_INTERV_DELAI_APPORT_MO NVARCHAR(200),
	PARC_FUM_INTERV_MODE_APPORT_MO NVARCHAR(200)
)

INSERT INTO @Data
SELECT TOP 2
	A.StartingDate AS PARC_FUM_INTERV_DATE_APPORT_MO,
	ASS.Quantity/(AST.WorkedSurface/10000) As PARC_FUM_INTERV_DOSE_HA_MO,
	FF.Code AS PARC_FUM_INTERV_TYPE_MO,	
	SUP.Name AS PARC_FUM_INTERV_TYPE_MO_NOM,								
	BD.Name AS PARC_FUM_INTERV_DELAI_APPORT_MO,
	BM.Name AS PARC_FUM_INTERV_MODE_APPORT_MO
FROM PV.Action A
INNER JOIN PV.ActionSupport_Supply ASS ON ASS.DomainId = A.DomainId AND ASS.ActionId = A.Id
INNER JOIN PV.ActionSupport AST  ON AST.DomainId = ASS.DomainId AND AST.ActionId = ASS.ActionId AND AST.SupportId = ASS.SupportId
INNER JOIN PV.ActionSupply ASY ON ASY.DomainId = ASS.DomainId AND ASY.ActionId = ASS.ActionId AND ASY.SupplyId = ASS.SupplyId
INNER JOIN PV.Supply SUP ON SUP.DomainId = ASY.DomainId AND SUP.Id = ASY.SupplyId AND SUP.SupplyKindId IN (4, 5, 13 )							
INNER JOIN PV.Fertilizer F ON F.DomainId = SUP.DomainId AND F.FertilizerId = SUP.Id
INNER JOIN PV.Plot P ON P.DomainId = A.DomainId AND P.SupportId = ASS.SupportId
INNER JOIN PV.FertiPlot FP ON FP.DomainId = P.DomainId AND FP.PlotId = P.Id
LEFT OUTER JOIN PV.FertiFertilizer FF ON FF.Id = F.FertiFertilizerId
LEFT OUTER JOIN PV.BurryingDelay BD ON BD.DomainId = A.DomainId AND BD.Id = A.BurryingDelayId
LEFT OUTER JOIN PV.BurryingMode BM ON BM.DomainId = A.DomainId AND BM.Id = A.BurryingModeId
WHERE A.DomainId = @DomainId AND A.ActionStatusId = @ActionStatusId AND FP.Id = @FertiPlotId
ORDER BY A.StartingDate, A.ActionOrder, ASS.SupportOrder;

INSERT INTO @Reader(
	PARC_FUM_INTERV_DATE_APPORT_MO_1,
	PARC_FUM_INTERV_DOSE_HA_MO_1,
	PARC_FUM_INTERV_TYPE_MO_1,
	PARC_FUM_INTERV_TYPE_MO_1_NOM,							
	PARC_FUM_INTERV_DELAI_APPORT_MO_1,
	PARC_FUM_INTERV_MODE_APPORT_MO_1)
SELECT TOP 1
	PARC_FUM_INTERV_DATE_APPORT_MO, 
	PARC_FUM_INTERV_DOSE_HA_MO, 
	PARC_FUM_INTERV_TYPE_MO, 	
	PARC_FUM_INTERV_TYPE_MO_NOM, 									
	PARC_FUM_INTERV_DELAI_APPORT_MO, 
	PARC_FUM_INTERV_MODE_APPORT_MO 
FROM @Data;

DELETE @Data WHERE Id = 1;

UPDATE @Reader
	SET 
		PARC_FUM_INTERV_DATE_APPORT_MO_2 = SRC.PARC_FUM_INTERV_DATE_APPORT_MO,
		PARC_FUM_INTERV_DOSE_HA_MO_2 = SRC.PARC_FUM_INTERV_DOSE_HA_MO,
		PARC_FUM_INTERV_TYPE_MO_2 = SRC.PARC_FUM_INTERV_TYPE_MO,
		PARC_FUM_INTERV_TYPE_MO_2_NOM = SRC.PARC_FUM_INTERV_TYPE_MO_NOM,							
		PARC_FUM_INTERV_DELAI_APPORT_MO_2 = SRC.PARC_FUM_INTERV_DELAI_APPORT_MO,
		PARC_FUM_INTERV_MODE_APPORT_MO_2 = SRC.PARC_FUM_INTERV_MODE_APPORT_MO
FROM (SELECT TOP 1
	PARC_FUM_INTERV_DATE_APPORT_MO, 
	PARC_FUM_INTERV_DOSE_HA_MO, 
	PARC_FUM_INTERV_TYPE_MO, 	
	PARC_FUM_INTERV_TYPE_MO_NOM, 									
	PARC_FUM_INTERV_DELAI_APPORT_MO, 
	PARC_FUM_INTERV_MODE_APPORT_MO 
FROM @Data) AS SRC;

SELECT * FROM @Reader; ";
                query += orderBy;
                var command = connectLocal.CreateSqlCommand(query);
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
                // Only actions in the realized status are read. The status id is obtained from
                // ActionStatuses.Realized instead of being written into the SQL.
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", GetActionStatusesId(ActionStatuses.Realized)));
                // CloseConnection ties the connection's lifetime to the reader, so the caller must
                // close or dispose the returned reader to release the connection.
                SqlDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection);
                return reader;
            }
            catch (SqlException exception)
            {
                // Analyze records the failure in businessResult. The bare throw then rethrows the
                // original SqlException with its stack trace intact.
                new SqlDataExceptionHandler<object>().Analyze(exception, businessResult);
                throw;
            }
        }

        /// <summary>
        /// Returns at most one row describing the fertilizers recorded on a ferti plot. The row
        /// holds a pair of previous intakes (_PRECEDENT_1/_2) and a pair of history entries
        /// (_HISTO_1/_2), together with the supply names, units and frequency list entries of the
        /// history pair.
        /// </summary>
        public static IDataReader LoadFertiPlotFertilizer(FertiPlotFertilizerPrintingFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            var fertiPlotId = filter.FertiPlotId;
            var connectLocal = DalHelper.GetConnectLocal(connect);
            try
            {
                // ferti3 anchors the plot. ferti1 and FertiPrec2 only join rows where both
                // PreviousDose and PreviousIntakeDate are set, and FertiPrec2 must have a
                // different fertilizer from ferti1. FertiHisto1 takes any row of the plot, and
                // FertiHisto2 any row with a fertilizer different from FertiHisto1. These left
                // self-joins form every combination, and TOP 1 keeps the first one by ferti1 and
                // then FertiHisto1 order and id. For example, with fertilizers A (order 1) and B
                // (order 2), both with previous data, A fills the _1 columns and B fills the _2
                // columns. With a single fertilizer the _2 columns are null.
                string query = @"Select Top 1 FertiFertilizer.Code  as PARC_FUM_TYPE_MO_PRECEDENT_1 ,
    ferti1.PreviousDose as PARC_FUM_DOSE_HA_MO_PRECEDENT_1,
    ferti1.PreviousIntakeDate as PARC_FUM_DATE_APPORT_MO_PRECEDENT_1,
    ferti1.PreviousDoseInjected as PARC_FUM_INJECTION_PRECEDENT_1,
    FertiHisto1.GBRETGCOrganicIntakeFreq AS PARC_FUM_FREQ_APPORT_GBRET_GC_1,
    Unit1.UnitKindCode as PARC_FUM_UNITE_PRECEDENT_1,
	FertiFertilizer2.Code as 		PARC_FUM_TYPE_MO_PRECEDENT_2,
	FertiPrec2.PreviousDose as PARC_FUM_DOSE_HA_MO_PRECEDENT_2,
	FertiPrec2.PreviousIntakeDate as PARC_FUM_DATE_APPORT_MO_PRECEDENT_2,
	FertiPrec2.PreviousDoseInjected as PARC_FUM_INJECTION_PRECEDENT_2,
    FertiHisto2.GBRETGCOrganicIntakeFreq AS PARC_FUM_FREQ_APPORT_GBRET_GC_2,
    Unit2.UnitKindCode as PARC_FUM_UNITE_PRECEDENT_2,
    FertiFertilizerHisto1.Code as PARC_FUM_TYPE_MO_HISTO_1,
    Supply1.Name as PARC_FUM_NAME_TYPE_MO_HISTO_1,
	FertiHisto1.PreviousDose as PARC_FUM_DOSE_N_MOINS_1_TYPE_MO_HISTO_1,
	FertiHisto1.PenultimateDose as PARC_FUM_DOSE_N_MOINS_2_TYPE_MO_HISTO_1,
	FertiHisto1.AntePenultimateDose as PARC_FUM_DOSE_AVT_N_MOINS_2_TYPE_MO_HISTO_1,
	FertiFertilizerHisto2.Code as PARC_FUM_TYPE_MO_HISTO_2,
    Supply2.Name as PARC_FUM_NAME_TYPE_MO_HISTO_2,
	FertiHisto2.PreviousDose as PARC_FUM_DOSE_N_MOINS_1_TYPE_MO_HISTO_2,
	FertiHisto2.PenultimateDose as PARC_FUM_DOSE_N_MOINS_2_TYPE_MO_HISTO_2,
	FertiHisto2.AntePenultimateDose as PARC_FUM_DOSE_AVT_N_MOINS_2_TYPE_MO_HISTO_2,
	BretOrgaHisto.Code as PARC_FUM_FREQ_APPORT_BRET_2,
    BretOrgaHisto1.Code as PARC_FUM_FREQ_APPORT_BRET_1,
    BretOrgaHisto.Name as PARC_FUM_FREQ_APPORT_NOM_BRET_2,
    BretOrgaHisto1.Name as PARC_FUM_FREQ_APPORT_NOM_BRET_1
FROM PV.FertiPlot_Fertilizer as ferti3
	LEFT OUTER JOIN PV.FertiPlot_Fertilizer as ferti1 ON ferti1.DomainId = ferti3.DomainId AND ferti1.FertiPlotId = ferti3.FertiPlotId And (ferti1.PreviousDose IS NOT NULL AND ferti1.PreviousIntakeDate IS NOT NULL)	                               
	LEFT OUTER JOIN PV.Fertilizer On Fertilizer.FertilizerId = ferti1.FertilizerId AND Fertilizer.DomainId = ferti1.DomainId
	LEFT OUTER JOIN PV.FertiFertilizer On FertiFertilizer.Id = Fertilizer.FertiFertilizerId
	LEFT OUTER JOIN PV.FertiPlot_Fertilizer  as FertiPrec2 ON FertiPrec2.DomainId = ferti3.DomainId AND  (FertiPrec2.FertilizerId <> ferti1.FertilizerId) And (FertiPrec2.PreviousDose IS NOT NULL  AND FertiPrec2.PreviousIntakeDate IS NOT NULL) and FertiPrec2.FertiPlotId = ferti3.FertiPlotId
	LEFT OUTER JOIN PV.Fertilizer as Ferti2 On Ferti2.FertilizerId = FertiPrec2.FertilizerId AND Ferti2.DomainId = FertiPrec2.DomainId
	LEFT OUTER JOIN PV.FertiFertilizer as FertiFertilizer2 On FertiFertilizer2.Id = Ferti2.FertiFertilizerId                                   
    LEFT OUTER JOIN PV.FertiPlot_Fertilizer  as FertiHisto1 ON (FertiHisto1.DomainId = ferti3.DomainId AND FertiHisto1.FertiPlotId = ferti3.FertiPlotId) 
	LEFT OUTER JOIN PV.Fertilizer as FertilizerHisto1 On FertilizerHisto1.FertilizerId = FertiHisto1.FertilizerId AND FertilizerHisto1.DomainId = FertiHisto1.DomainId
	LEFT OUTER JOIN PV.FertiFertilizer as FertiFertilizerHisto1 On FertiFertilizerHisto1.Id = FertilizerHisto1.FertiFertilizerId                                    
    LEFT OUTER JOIN PV.FertiPlot_Fertilizer  as FertiHisto2 ON FertiHisto2.DomainId = ferti3.DomainId AND (FertiHisto2.FertilizerId <> FertiHisto1.FertilizerId) And (FertiHisto2.FertiPlotId = ferti3.FertiPlotId) 
	LEFT OUTER JOIN PV.Fertilizer as FertilizerHisto2 On FertilizerHisto2.FertilizerId = FertiHisto2.FertilizerId AND FertilizerHisto2.DomainId = FertiHisto2.DomainId
	LEFT OUTER JOIN PV.FertiFertilizer as FertiFertilizerHisto2 On FertiFertilizerHisto2.Id = FertilizerHisto2.FertiFertilizerId
    LEFT OUTER JOIN PV.FertiListData as BretOrgaHisto On BretOrgaHisto.Id = FertiHisto2.BRETOrganicIntakeFreqId AND BretOrgaHisto.DomainId = @LanlavikDomainId
    LEFT OUTER JOIN PV.FertiListData as BretOrgaHisto1 On BretOrgaHisto1.Id = FertiHisto1.BRETOrganicIntakeFreqId AND BretOrgaHisto1.DomainId =  @LanlavikDomainId
    LEFT OUTER JOIN PV.Supply as Supply1 On Supply1.Id = FertiHisto1.FertilizerId AND Supply1.DomainId = FertiHisto1.DomainId
	LEFT OUTER JOIN PV.Unit as Unit1 on Unit1.Id = Supply1.UnitId	                                
    LEFT OUTER JOIN PV.Supply as Supply2 On Supply2.Id = FertiHisto2.FertilizerId AND Supply2.DomainId = FertiHisto2.DomainId
	LEFT OUTER JOIN PV.Unit as Unit2 on Unit2.Id = Supply2.UnitId	
	WHERE ferti3.FertiPlotId = @FertiPlotId AND ferti3.DomainId = @DomainId
    ORDER BY ferti1.FertilizerOrder,ferti1.FertilizerId,FertiHisto1.FertilizerOrder,FertiHisto1.FertilizerId";
                query += orderBy;
                var command = connectLocal.CreateSqlCommand(query);
                // The unit and GBRET GC frequency columns numbered _1 and _2 come from the history
                // joins (Supply1/Unit1, FertiHisto1 and their _2 counterparts), not from ferti1
                // and FertiPrec2. A plot with no FertiPlot_Fertilizer row returns no row at all.
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // The frequency list entries in PV.FertiListData are read from the domain given by
                // @LanlavikDomainId, not from the current domain, so that parameter is needed in
                // addition to @DomainId.
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));

                SqlDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection);

                return reader;
            }
            catch (SqlException exception)
            {
                new SqlDataExceptionHandler<object>().Analyze(exception, businessResult);
                throw;
            }
        }

        /// <summary>
        /// Sums realized equipment use into worked surface, duration and cost, and takes the lowest
        /// depreciation values. Rows are grouped by a dimension chosen from filter.EquipmentConcept
        /// and limited by period, farm and equipment selections.
        /// </summary>
        public static IDataReader LoadEquipmentReport(EquipmentReportFilter filter, String orderBy,
            Connect connect,BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");
            // equipmentIds stays null when the filter carries none. A null list and an empty list
            // are treated the same way further down.
            List<Guid> equipmentIds = null;
           
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            if (filter.EquipmentIds!=null)
            {
                equipmentIds = filter.EquipmentIds;
            }
          
            Connect connectLocal = DalHelper.GetConnectLocal(connect);
            try
            {  
                // IsHourUnit acts as a 0/1 switch that bills either duration or worked surface.
                // For example, with Price 50, Duration 2 and WorkedSurface 30000, IsHourUnit 1
                // gives 50*2 = 100, while 0 gives 50*30000 = 1500000.
                String query = @"SELECT
                                    SUM(PV.ActionSupport.WorkedSurface) as SURFACE,
                                    SUM(PV.ActionSupport_Equipment.Duration) as DUREE,
                                    SUM(Eq.Price * (PV.ActionSupport_Equipment.Duration * Eq.IsHourUnit + PV.ActionSupport.WorkedSurface * (1-Eq.IsHourUnit))) as COUT_TOTAL,
                                    MIN(Eq.PurchaseDepreciation) AS AMORTISSEMENT_ACHAT,
                                    MIN(Eq.MaintenanceDepreciation) AS AMORTISSEMENT_ENTRETIEN
                                    ";
                // Each concept value adds its label columns here, its joins below and its GROUP BY
                // at the end. These three branches must stay in step, because every selected
                // column that is not aggregated has to appear in the GROUP BY. Operation groups by
                // plot and farm, OperationTechnical by operation, Crop by harvest, and Eqi or None
                // by equipment.
                if (filter.EquipmentConcept == Lanlavik.PV.Common.Concept.Operation)
                {
                    query += @",PV.Plot.Name as NOM_PARCELLE,
                                    PV.Plot.PVPlotKindId as PARC_IDT_TYPECULT,
                                    PV.Third.Name as EXPLOIT_NOM,
                                    PV.Third.Id as EXPLOIT_IDT";
                }
                else if (filter.EquipmentConcept == Lanlavik.PV.Common.Concept.OperationTechnical)
                {
                    query += @",PV.Operation.Name as NOM_OPERATION";
                }
                else if (filter.EquipmentConcept == Lanlavik.PV.Common.Concept.Crop)
                {
                    query+=@",PV.Harvest.Name as NOM_CULTURE";
                }
                else if (filter.EquipmentConcept == Lanlavik.PV.Common.Concept.Eqi || filter.EquipmentConcept== Lanlavik.PV.Common.Concept.None)
                {
                    query+=@",PV.Equipment.Name as NOM_MATERIEL";
                }
                // @EquipmentPrices is the table parameter built by EquipmentPriceParameter.Create.
                // It is joined on domain, equipment and the action's harvest year. An equipment
                // with no price row for that year gets null price columns, which SUM and MIN
                // ignore.
                query += @"
							FROM
                                PV.Action as Action1
								INNER JOIN PV.ActionSupport  ON (PV.ActionSupport.DomainId = Action1.DomainId AND PV.ActionSupport.ActionId = Action1.Id)
								INNER JOIN PV.ActionSupport_Equipment ON (PV.ActionSupport.DomainId = PV.ActionSupport_Equipment.DomainId AND PV.ActionSupport.ActionId = PV.ActionSupport_Equipment.ActionId AND PV.ActionSupport.SupportId = PV.ActionSupport_Equipment.SupportId)
                                INNER JOIN PV.Equipment ON (PV.Equipment.DomainId = PV.ActionSupport_Equipment.DomainId AND PV.Equipment.Id = PV.ActionSupport_Equipment.EquipmentId) 
                                LEFT OUTER JOIN @EquipmentPrices Eq ON (PV.Equipment.DomainId = Eq.DomainId AND Eq.EquipmentId = PV.Equipment.Id AND Eq.HarvestYearId = Action1.HarvestYearId)
                                ";
                // Each listed concept joins PV.Plot, which the farm condition in the WHERE clause
                // depends on. Crop uses a left join to PV.Harvest, so plots without a crop are
                // grouped together under a null NOM_CULTURE.
                if (filter.EquipmentConcept == Lanlavik.PV.Common.Concept.Operation)
                {
                    query +=@"INNER JOIN PV.Plot  ON (PV.Plot.DomainId = PV.ActionSupport.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId)
                                    INNER JOIN PV.Third ON (PV.Third.DomainId = PV.Plot.DomainId AND PV.Plot.FarmId = PV.Third.Id)";
                }
                else if (filter.EquipmentConcept == Lanlavik.PV.Common.Concept.OperationTechnical)
                {
                    query += @"INNER JOIN PV.Plot  ON (PV.Plot.DomainId = PV.ActionSupport.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId)
                                    INNER JOIN PV.Operation ON (PV.Operation.DomainId = Action1.DomainId AND PV.Operation.Id = Action1.OperationId)";
                }
                else if (filter.EquipmentConcept == Lanlavik.PV.Common.Concept.Crop)
                {
                    query+=@"INNER JOIN PV.Plot  ON (PV.Plot.DomainId = PV.ActionSupport.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId)
                                    LEFT OUTER JOIN PV.Harvest ON (PV.Harvest.Id = PV.Plot.CropId AND PV.Harvest.DomainId = PV.Plot.DomainId)";
                }
                else if (filter.EquipmentConcept == Lanlavik.PV.Common.Concept.Eqi || filter.EquipmentConcept == Lanlavik.PV.Common.Concept.None)
                {
                    query+=@"INNER JOIN PV.Plot  ON (PV.Plot.DomainId = PV.ActionSupport.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId) ";
                }
                query += @"WHERE
                                   Action1.DomainId = @DomainId
                                   AND
                                   Action1.ActionStatusId = @ActionStatusId             
                                    ";
                // PerioKindId 1 keeps actions that both start and end inside the date range, and 2
                // keeps a single harvest year. Any other value adds no period condition.
                if ( filter.PerioKindId== 1) {
                    query += " AND Action1.StartingDate >= @StartingDate" +
                                    " AND Action1.EndingDate <= @EndingDate ";
                }
                else if (filter.PerioKindId == 2)
                {
                    query+=" AND Action1.HarvestYearId = @HarvestYearId ";
                }
                // PageBreak 2 limits the report to the single farm in ParentFarmId. Every other
                // value filters on the SelectedFarmIds table.
                if (filter.PageBreak == 2)
                {
                    query+=" AND PV.Plot.FarmId = @FarmId ";
                }
                else
                {
                    query += " AND PV.Plot.FarmId IN (SELECT Id From @FarmIds) ";
                }
                if (equipmentIds != null && equipmentIds.Count>0) {
                    query+=" AND PV.Equipment.Id IN (SELECT Id FROM @EquipmentIds) ";
                }
                else
                {
                    // The inner join on PV.Equipment.Id only keeps rows with a non-null Id, so
                    // this condition matches nothing. The report is empty when no equipment id is
                    // given.
                    query+=" AND PV.Equipment.Id IS NULL ";
                }
                if (filter.EquipmentConcept == Lanlavik.PV.Common.Concept.Operation)
                {
                    query+=@"GROUP BY PV.Plot.Name, PV.Plot.PVPlotKindId, PV.Third.Name, PV.Third.Id ";
                }
                else if (filter.EquipmentConcept == Lanlavik.PV.Common.Concept.OperationTechnical)
                {
                    query+=@"GROUP BY PV.Operation.Name " ;
                }
                else if (filter.EquipmentConcept == Lanlavik.PV.Common.Concept.Crop)
                {
                    query+=@"GROUP BY PV.Harvest.Name " ;
                }
                else if (filter.EquipmentConcept == Lanlavik.PV.Common.Concept.Eqi || filter.EquipmentConcept== Lanlavik.PV.Common.Concept.None)
                {
                    query+=@"GROUP BY PV.Equipment.Name ";
                }
                query += orderBy;

                SqlCommand command = connectLocal.CreateSqlCommand(query);
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", 1));
                // The price table is narrowed only when equipment ids and a harvest year are both
                // present. It is limited to the date range when PerioKindId is 1 and to the single
                // harvest year otherwise. In every other case the overload without equipment or
                // period arguments is used.
                if (equipmentIds!=null && equipmentIds.Count>0)
                {
                    if (filter.HarvestYearId.HasValue)
                    {
                        if (filter.PerioKindId == 1)
                        {
                            // StartingDate.Value and EndingDate.Value throw
                            // InvalidOperationException if either date is null. PerioKindId 1
                            // therefore requires both dates to be set.
                            command.Parameters.Add(EquipmentPriceParameter.Create(businessResult, connectLocal, equipmentIds, filter.StartingDate.Value, filter.EndingDate.Value));
                        }
                        else
                        {
                            command.Parameters.Add(EquipmentPriceParameter.Create(businessResult, connectLocal, equipmentIds, new List<Guid>() { filter.HarvestYearId.Value }));
                        }
                    }
                    else
                    {
                        command.Parameters.Add(EquipmentPriceParameter.Create(businessResult, connectLocal));
                    }
                }
                else
                {
                    command.Parameters.Add(EquipmentPriceParameter.Create(businessResult, connectLocal));
                }
                
                // The equipment parameter is only added when at least one equipment id is given.
                // The period, farm and equipment parameters must stay in step with the conditions
                // that put the matching placeholders into the query text above.
                if (equipmentIds != null && equipmentIds.Count > 0)
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EquipmentIds", equipmentIds));
                }
                if (filter.PerioKindId == 1)
                {
                    command.Parameters.Add(SqlQueryService.CreateDateParameter("@StartingDate", filter.StartingDate.Value));
                    command.Parameters.Add(SqlQueryService.CreateDateParameter("@EndingDate", filter.EndingDate.Value));
                }
                else if (filter.PerioKindId == 2)
                {
                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@HarvestYearId", filter.HarvestYearId));
                }
                if (filter.PageBreak==2)
                {
                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmId", filter.ParentFarmId));
                }
                else
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds",filter.SelectedFarmIds));
                }

                SqlDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection);

                return reader;
            }
            catch (SqlException exception)
            {
                new SqlDataExceptionHandler<object>().Analyze(exception, businessResult);
                throw;
            }
        }

        /// <summary>
        /// Lists the preventive measures recorded for the given farms with their short name, long
        /// name and efficiency label. The labels come from PV_System lookup tables through left
        /// joins, so a measure without a matching lookup row still appears, with null names.
        /// </summary>
        public static IDataReader LoadFarmPreventiveMeasureReport(List<Guid> farmIds, String orderBy, Connect connect, BusinessResult businessResult)
        {
            // Unlike the other loaders, this method has no try/catch, so a SqlException reaches
            // the caller directly.
            Connect connectLocal = DalHelper.GetConnectLocal(connect);

            String query = @"
                            SELECT
                                PM.ShortName    AS NOM_COURT_MESURE_PREVENTIVE,
                                PM.Name         AS NOM_LONG_MESURE_PREVENTIVE,
                                ME.Name         AS NOM_EFFICACITE
                            FROM
                                PV.PreventiveMeasureInfo AS PM_INFO
                                LEFT OUTER JOIN PV_System.PreventiveMeasure AS PM ON (PM_INFO.PreventiveMeasureId = PM.Id)
                                LEFT OUTER JOIN PV_System.MeasureEfficiency AS ME ON (PM_INFO.MeasureEfficiencyId = ME.Id)
                            WHERE
                                PM_INFO.DomainId = @DomainId
                                AND
                                PM_INFO.CuadernoFarmId IN (SELECT Id From @FarmIds)
                        ";
            // orderBy lands straight after the WHERE clause, so it must be text that is valid at
            // that point, such as an ORDER BY clause, or empty.
            query += orderBy;

            SqlCommand command = connectLocal.CreateSqlCommand(query);
            command.Parameters.Clear();
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            // The @FarmIds table parameter is always added; a null or empty list is sent as an
            // empty table, so no row is returned.
            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds ?? new List<Guid>()));

            return command.ExecuteReader(CommandBehavior.CloseConnection);
        }
    }
}
