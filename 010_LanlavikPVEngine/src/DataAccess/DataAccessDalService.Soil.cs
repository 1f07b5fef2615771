/*
 * Builds and runs one SQL Server batch that returns, for the requested plots, one flattened row
 * per soil analysis, with its header, laboratory name and measured values laid out in fixed
 * columns. The batch first copies the analyses' data rows into an indexed table variable, then
 * pivots that table by joining it to itself once per analysis code, converting values through
 * their unit and adding unit symbols and method names. The method binds the domain, plot-list and
 * unit parameters, appends the caller's sort clause and returns an open reader that keeps the
 * connection until it is closed. SQL errors are recorded in the business result before being
 * rethrown.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Data;
using Lanlavik.PV.Engine.Printing.DalFilters;
using System.Data;
using Microsoft.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using System.Transactions;
using ConnectLocal = Lanlavik.Progiciel.Data.Connect;


namespace Lanlavik.PV.Engine.DataAccess {
    public partial class DataAccessDalService {
        /// <summary>
        /// Returns null when the filter carries no plot ids, without touching the database;
        /// otherwise returns a reader over the pivoted rows. Only PlotIds is read from the filter
        /// here. orderBy is appended verbatim after the last join, so it must be a complete ORDER
        /// BY clause over the output columns (for example " ORDER BY ANALYSESOL_DATE") or empty.
        /// businessResult receives the analysis of any SqlException raised while the command is
        /// built or executed, and the exception is still rethrown.
        /// </summary>
        public static IDataReader LoadPlotSoilAnalysis(PlotSoilAnalysisPrintingFilter filter, String orderBy, ConnectLocal connect, BusinessResult businessResult) {
            // The second stage of the batch pivots the data. Each measure is a LEFT OUTER JOIN of
            // the table variable to itself on the same analysis and domain with a fixed
            // AnalysisDataId, plus a join to PV.Unit found in either of the two domain ids. A
            // stored value of 250 whose unit has Conversion 10 is returned as 25. If no row has
            // that code, or the unit is not found, the column is null. Codes without a unit join,
            // namely 14 to 17, 20 and 25, are returned exactly as stored.
            string query;
            // A null list and an empty list both end here with a null result rather than an empty
            // reader, so every caller has to test the return value before reading. Returning early
            // also avoids sending an empty table-valued parameter, which could only have produced
            // no rows through the inner join on PV.Plot.
            if ((filter.PlotIds == null) || filter.PlotIds.Count <= 0){
                return null;
            }
            // Controle parametres
            ParameterHelper.CheckNullParameter(filter, "filter");
            // The command below is created on the connection this helper resolves from the
            // caller's connect object. Because the reader is opened with CloseConnection, that
            // connection stays open until the returned reader is closed.
            Lanlavik.Progiciel.Data.Connect lConnect = DalHelper.GetConnectLocal(connect);
            // Only SqlException is intercepted. Any other exception passes to the caller without
            // being recorded in businessResult.
            try {
                List<Guid> plotIds = null; 
                // The list is handed unchanged to the table-valued parameter. Duplicate ids in it
                // lead to duplicate rows in the table variable, and those rows are identical, so
                // the SELECT DISTINCT of the second stage collapses them again.
                plotIds = filter.PlotIds;
                // The first statement declares a table variable clustered on (DomainId,
                // SoilAnalysisId, AnalysisDataId), the keys every later self-join matches on. The
                // INSERT keeps only current-domain plots whose ids are in @PlotIds, follows each
                // plot's SoilAnalysisId, and left-joins that analysis's data rows, giving one row
                // per data row. An analysis with no data rows still yields one row whose value,
                // code, unit and method are null, so it appears with only its header columns
                // filled. Plots without a matching analysis are dropped by the inner join.
                query = @"



Declare @analysisTable Table(SoilAnalysisId uniqueIdentifier, 
					DomainId int , 
					ANALYSESOL_DATE DateTime2, 
					ANALYSESOL_NOM nvarchar(200),
					ANALYSESOL_NUMERO nvarchar(200),
					AnalysisValue decimal(18,7),
					LaboratoryId UNiqueidentifier,
					AnalysisDataId int,
					UnitId UniqueIdentifier,
					AnalysisMethodId int					,
					index [idx_analysisTable] CLUSTERED (DomainId, SoilAnalysisId ,AnalysisDataId))
 
					INSERT INTO @analysisTable
									select SA.Id as SoilAnalysis_Id,
										P.DomainId AS DomainId,
                                        SA.AnalysisDate AS ANALYSESOL_DATE,
                                        SA.Name as ANALYSESOL_NOM,
                                        SA.Number as ANALYSESOL_NUMERO,
										SAAD.AnalysisValue AS AnalysisValue,
										SA.LaboratoryId AS LaboratoryId,
										SAAD.AnalysisDataId AS AnalysisDataId,
										SAAD.UnitId AS UnitId,
										SAAD.AnalysisMethodId AS AnalysisMethodId
FROM @PlotIds PIds
                                    INNER JOIN PV.Plot P ON PIds.Id = P.Id AND P.DomainId = @DomainId
INNER JOIN PV.SoilAnalysis SA ON P.DomainId = SA.DomainId AND SA.Id = P.SoilAnalysisId
LEFT OUTER JOIN PV.SoilAnalysis_AnalysisData AS SAAD ON SAAD.DomainId = SA.DomainId AND SAAD.SoilAnalysisId = SA.Id



SELECT DISTINCT 
	                                    TmpTable.SoilAnalysisId as ANALYSESOL_Id,
	                                    T.Name AS ANALYSESOL_LABONAME,
                                        TmpTable.ANALYSESOL_DATE AS ANALYSESOL_DATE,
                                        TmpTable.ANALYSESOL_NOM as ANALYSESOL_NOM,
                                        TmpTable.ANALYSESOL_NUMERO as ANALYSESOL_NUMERO,
                                        CLAYTABLE.AnalysisValue/CLAYUnite.Conversion AS ANALYSESOL_ARGILE,
                                        CLAYUnite.Symbol AS ANALYSESOL_ARGILEUNITE,
                                        FineSiltTABLE.AnalysisValue/FineSiltUnite.Conversion AS ANALYSESOL_LIMONSFIN,
                                        FineSiltUnite.Symbol AS ANALYSESOL_LIMONSF_U,
                                        CoarseSiltTABLE.AnalysisValue/CoarseSiltUnite.Conversion AS ANALYSESOL_LIMONSGR,
                                        CoarseSiltUnite.Symbol AS ANALYSESOL_LIMONSGR_U,
                                        FineSandTABLE.AnalysisValue/FineSandUnite.Conversion AS ANALYSESOL_SABLEFIN,
                                        FineSandUnite.Symbol AS ANALYSESOL_SABLEFIN_U,
                                        CoarseSandTABLE.AnalysisValue/CoarseSandUnite.Conversion AS ANALYSESOL_SABLEGR,
                                        CoarseSandUnite.Symbol AS ANALYSESOL_SABLEGR_U,
                                        P2O5TABLE.AnalysisValue/P2O5Unite.Conversion AS ANALYSESOL_P2O5,    
                                        P2O5Unite.Symbol AS ANALYSESOL_P2O5_U," + SqlQueryService.GetResourceString("P2O5Method.NameResourceId", "ANALYSESOL_P2O5_METHODE") + @",
                                        K2OTABLE.AnalysisValue/K2OUnite.Conversion AS ANALYSESOL_K2O,
                                        K2OUnite.Symbol AS ANALYSESOL_K2O_U,
                                        CaOTABLE.AnalysisValue/CaOUnite.Conversion AS ANALYSESOL_CaO,
                                        CaOUnite.Symbol AS ANALYSESOL_CaO_U,
                                        MgOTABLE.AnalysisValue/MgOUnite.Conversion AS ANALYSESOL_MgO,
                                        MgOUnite.Symbol AS ANALYSESOL_MgO_U,
                                        Na2OTABLE.AnalysisValue/Na2OUnite.Conversion AS ANALYSESOL_Na2O,
                                        Na2OUnite.Symbol AS ANALYSESOL_Na2O_U,
                                        SulfurTABLE.AnalysisValue/SulfurUnite.Conversion AS ANALYSESOL_SOUFRE,
                                        SulfurUnite.Symbol AS ANALYSESOL_SOUFRE_U,
                                        SolubleSaltsTABLE.AnalysisValue AS ANALYSESOL_SELSSOLUB,
                                        KMgRatioTABLE.AnalysisValue AS ANALYSESOL_K_MG,
                                        PHTABLE.AnalysisValue AS ANALYSESOL_PH,
                                        PHKClTABLE.AnalysisValue AS ANALYSESOL_PHKCl,
                                        CaCo3ToTTABLE.AnalysisValue/CaCo3ToTUnite.Conversion AS ANALYSESOL_CALCAIRET,
                                        CaCo3ToTUnite.Symbol AS ANALYSESOL_CALCAIRET_U,
                                        CaCo3ActifTABLE.AnalysisValue/CaCo3ActifUnite.Conversion AS ANALYSESOL_CALCAIREA,
                                        CaCo3ActifUnite.Symbol AS ANALYSESOL_CALCAIREA_U,
                                        IPCTABLE.AnalysisValue AS ANALYSESOL_POUVOIRCHL,
                                        CECTABLE.AnalysisValue AS ANALYSESOL_CEC,
                                        CECUnite.Symbol AS ANALYSESOL_CEC_U,
                                        TotalCarbonTABLE.AnalysisValue/TotalCarbonUnite.Conversion AS ANALYSESOL_CARBONTOT,
                                        TotalCarbonUnite.Symbol AS ANALYSESOL_CARBONTOT_U,
                                        CNRatioTABLE.AnalysisValue AS ANALYSESOL_C_N,
                                        OrganicMatterTABLE.AnalysisValue/OrganicMatterUnite.Conversion AS ANALYSESOL_TAUXMO,
                                        OrganicMatterUnite.Symbol AS ANALYSESOL_TAUXMO_U,
                                        ZNTABLE.AnalysisValue/ZNUnite.Conversion AS ANALYSESOL_ZN,
                                        ZNUnite.Symbol AS ANALYSESOL_ZN_U," + SqlQueryService.GetResourceString("ZNMethod.NameResourceId", "ANALYSESOL_ZN_METHODE") + @",
                                        ManganeseTABLE.AnalysisValue/ManganeseUnite.Conversion AS ANALYSESOL_MANGANESE,
                                        ManganeseUnite.Symbol AS ANALYSESOL_MANGANESE_U," + SqlQueryService.GetResourceString("ManganeseMethod.NameResourceId", "ANALYSESOL_MANGANESE_METHODE") + @",
                                        CuTABLE.AnalysisValue/CuUnite.Conversion AS ANALYSESOL_CUIVRE,
                                        CuUnite.Symbol AS ANALYSESOL_CUIVRE_U," + SqlQueryService.GetResourceString("CuMethod.NameResourceId", "ANALYSESOL_CUIVRE_METHODE") + @",
                                        FeTABLE.AnalysisValue/FeUnite.Conversion AS ANALYSESOL_FER,
                                        FeUnite.Symbol AS ANALYSESOL_FER_U," + SqlQueryService.GetResourceString("FeMethod.NameResourceId", "ANALYSESOL_FER_METHODE") + @",
                                        BoronTABLE.AnalysisValue/BoronUnite.Conversion AS ANALYSESOL_BORE,
                                        BoronUnite.Symbol AS ANALYSESOL_BORE_U," + SqlQueryService.GetResourceString("BoronMethod.NameResourceId", "ANALYSESOL_BORE_METHODE") + @",
                                        AluTABLE.AnalysisValue/AluUnite.Conversion AS ANALYSESOL_ALUMINIUM,
                                        AluUnite.Symbol AS ANALYSESOL_ALUMINIUM_U,
										MolybdenumTABLE.AnalysisValue/MolybdenumUnite.Conversion AS ANALYSESOL_MOLYBDENE,
                                        MolybdenumUnite.Symbol AS ANALYSESOL_MOLYBDENE_U," + SqlQueryService.GetResourceString("MolybdenumMethod.NameResourceId", "ANALYSESOL_MOLYBDENE_METHODE") + @",
                                        ArsenicTABLE.AnalysisValue/ArsenicUnite.Conversion AS ANALYSESOL_ARSENIC,
                                        ArsenicUnite.Symbol AS ANALYSESOL_ARSENIC_U,
										CadmiumTABLE.AnalysisValue/CadmiumUnite.Conversion AS ANALYSESOL_CADMIUM,
                                        CadmiumUnite.Symbol AS ANALYSESOL_CADMIUM_U,
                                        ChromiumTABLE.AnalysisValue/ChromiumUnite.Conversion AS ANALYSESOL_CHROME,
                                        ChromiumUnite.Symbol AS ANALYSESOL_CHROME_U,
                                        MercuryTABLE.AnalysisValue/MercuryUnite.Conversion AS ANALYSESOL_MERCURE,
                                        MercuryUnite.Symbol AS ANALYSESOL_MERCURE_U,
                                        NickelTABLE.AnalysisValue/NickelUnite.Conversion AS ANALYSESOL_NICKEL,
                                        NickelUnite.Symbol AS ANALYSESOL_NICKEL_U,
                                        LeadTABLE.AnalysisValue/LeadUnite.Conversion AS ANALYSESOL_PLOMB,
                                        LeadUnite.Symbol AS ANALYSESOL_PLOMB_U,
                                        SeleniumTABLE.AnalysisValue/SeleniumUnite.Conversion AS ANALYSESOL_SELENIUM,
                                        SeleniumUnite.Symbol AS ANALYSESOL_SELENIUM_U
                                FROM 
									    @analysisTable AS TmpTable
                                       LEFT OUTER JOIN PV.Third T ON T.Id = TmpTable.LaboratoryId AND T.DomainId = TmpTable.DomainId
                                       LEFT OUTER JOIN @analysisTable AS CLAYTABLE ON CLAYTABLE.SoilAnalysisId = TmpTable.SoilAnalysisId AND CLAYTABLE.AnalysisDataId = 1 AND CLAYTABLE.DomainId = TmpTable.DomainId
                                       LEFT OUTER JOIN PV.Unit AS CLAYUnite ON CLAYUnite.Id = CLAYTABLE.UnitId AND (CLAYUnite.DomainId = @DomainId OR CLAYUnite.DomainId = @LanlavikDomainId)
                                       LEFT OUTER JOIN @analysisTable AS FineSiltTABLE ON FineSiltTABLE.SoilAnalysisId = TmpTable.SoilAnalysisId AND FineSiltTABLE.AnalysisDataId = 2 AND FineSiltTABLE.DomainId = TmpTable.DomainId
                                       LEFT OUTER JOIN PV.Unit AS FineSiltUnite ON FineSiltUnite.Id = FineSiltTABLE.UnitId AND (FineSiltUnite.DomainId = @DomainId OR FineSiltUnite.DomainId = @LanlavikDomainId)
                                       LEFT OUTER JOIN @analysisTable AS CoarseSiltTABLE ON CoarseSiltTABLE.SoilAnalysisId = TmpTable.SoilAnalysisId AND CoarseSiltTABLE.AnalysisDataId = 3 AND CoarseSiltTABLE.DomainId = TmpTable.DomainId
                                       LEFT OUTER JOIN PV.Unit AS CoarseSiltUnite ON CoarseSiltUnite.Id = CoarseSiltTABLE.UnitId AND (CoarseSiltUnite.DomainId = @DomainId OR CoarseSiltUnite.DomainId = @LanlavikDomainId)
                                       LEFT OUTER JOIN @analysisTable AS FineSandTABLE ON FineSandTABLE.SoilAnalysisId = TmpTable.SoilAnalysisId AND FineSandTABLE.AnalysisDataId = 4 AND FineSandTABLE.DomainId = TmpTable.DomainId
                                       LEFT OUTER JOIN PV.Unit AS FineSandUnite ON FineSandUnite.Id = FineSandTABLE.UnitId AND (FineSandUnite.DomainId = @DomainId OR FineSandUnite.DomainId = @LanlavikDomainId)
                                       LEFT OUTER JOIN @analysisTable AS CoarseSandTABLE ON CoarseSandTABLE.SoilAnalysisId = TmpTable.SoilAnalysisId AND CoarseSandTABLE.AnalysisDataId = 5 AND CoarseSandTABLE.DomainId = TmpTable.DomainId
                                       LEFT OUTER JOIN PV.Unit AS CoarseSandUnite ON CoarseSandUnite.Id = CoarseSandTABLE.UnitId AND (CoarseSandUnite.DomainId = @DomainId OR CoarseSandUnite.DomainId = @LanlavikDomainId)
                                       LEFT OUTER JOIN @analysisTable AS P2O5TABLE ON P2O5TABLE.SoilAnalysisId = TmpTable.SoilAnalysisId AND P2O5TABLE.AnalysisDataId = 8  AND P2O5TABLE.DomainId = TmpTable.DomainId
                                       LEFT OUTER JOIN PV_System.AnalysisMethod AS P2O5Method ON P2O5Method.Id = P2O5TABLE.AnalysisMethodId AND P2O5Method.DomainId = @LanlavikDomainId
                                       LEFT OUTER JOIN PV.Unit AS P2O5Unite ON P2O5Unite.Id = P2O5TABLE.UnitId AND (P2O5Unite.DomainId = @DomainId OR P2O5Unite.DomainId = @LanlavikDomainId)
                                       LEFT OUTER JOIN @analysisTable AS K2OTABLE ON K2OTABLE.SoilAnalysisId = TmpTable.SoilAnalysisId AND K2OTABLE.AnalysisDataId = 9 AND K2OTABLE.DomainId = TmpTable.DomainId
                                       LEFT OUTER JOIN PV.Unit AS K2OUnite ON K2OUnite.Id = K2OTABLE.UnitId AND (K2OUnite.DomainId = @DomainId OR K2OUnite.DomainId = @LanlavikDomainId)
                                       LEFT OUTER JOIN @analysisTable AS CaOTABLE ON CaOTABLE.SoilAnalysisId = TmpTable.SoilAnalysisId AND CaOTABLE.AnalysisDataId = 10 AND CaOTABLE.DomainId = TmpTable.DomainId
                                       LEFT OUTER JOIN PV.Unit AS CaOUnite ON CaOUnite.Id = CaOTABLE.UnitId AND (CaOUnite.DomainId = @DomainId OR CaOUnite.DomainId = @LanlavikDomainId)
                                       LEFT OUTER JOIN @analysisTable AS MgOTABLE ON MgOTABLE.SoilAnalysisId = TmpTable.SoilAnalysisId AND MgOTABLE.AnalysisDataId = 11 AND MgOTABLE.DomainId = TmpTable.DomainId
                                       LEFT OUTER JOIN PV.Unit AS MgOUnite ON MgOUnite.Id = MgOTABLE.UnitId AND (MgOUnite.DomainId = @DomainId OR MgOUnite.DomainId = @LanlavikDomainId)
                                       LEFT OUTER JOIN @analysisTable AS Na2OTABLE ON Na2OTABLE.SoilAnalysisId = TmpTable.SoilAnalysisId AND Na2OTABLE.AnalysisDataId = 12 AND Na2OTABLE.DomainId = TmpTable.DomainId
                                       LEFT OUTER JOIN PV.Unit AS Na2OUnite ON Na2OUnite.Id = Na2OTABLE.UnitId AND (Na2OUnite.DomainId = @DomainId OR Na2OUnite.DomainId = @LanlavikDomainId)
                                       LEFT OUTER JOIN @analysisTable AS SulfurTABLE ON SulfurTABLE.SoilAnalysisId = TmpTable.SoilAnalysisId AND SulfurTABLE.AnalysisDataId = 13 AND SulfurTABLE.DomainId = TmpTable.DomainId
                                       LEFT OUTER JOIN PV.Unit AS SulfurUnite ON SulfurUnite.Id = SulfurTABLE.UnitId AND (SulfurUnite.DomainId = @DomainId OR SulfurUnite.DomainId = @LanlavikDomainId)
                                       LEFT OUTER JOIN @analysisTable AS SolubleSaltsTABLE ON SolubleSaltsTABLE.SoilAnalysisId = TmpTable.SoilAnalysisId AND SolubleSaltsTABLE.AnalysisDataId = 14 AND SolubleSaltsTABLE.DomainId = TmpTable.DomainId
                                       LEFT OUTER JOIN @analysisTable AS KMgRatioTABLE ON KMgRatioTABLE.SoilAnalysisId = TmpTable.SoilAnalysisId AND KMgRatioTABLE.AnalysisDataId = 15 AND KMgRatioTABLE.DomainId = TmpTable.DomainId
                                       LEFT OUTER JOIN @analysisTable AS PHTABLE ON PHTABLE.SoilAnalysisId = TmpTable.SoilAnalysisId AND PHTABLE.AnalysisDataId = 16 AND PHTABLE.DomainId = TmpTable.DomainId
                                       LEFT OUTER JOIN @analysisTable AS PHKClTABLE ON PHKClTABLE.SoilAnalysisId = TmpTable.SoilAnalysisId AND PHKClTABLE.AnalysisDataId = 17 AND PHKClTABLE.DomainId = TmpTable.DomainId
                                       LEFT OUTER JOIN @analysisTable AS CaCo3ToTTABLE ON CaCo3ToTTABLE.SoilAnalysisId = TmpTable.SoilAnalysisId AND CaCo3ToTTABLE.AnalysisDataId = 18 AND CaCo3ToTTABLE.DomainId = TmpTable.DomainId
                                       LEFT OUTER JOIN PV.Unit AS CaCo3TotUnite ON CaCo3TotUnite.Id = CaCo3ToTTABLE.UnitId AND (CaCo3TotUnite.DomainId = @DomainId OR CaCo3TotUnite.DomainId = @LanlavikDomainId)
                                       LEFT OUTER JOIN @analysisTable AS CaCo3ActifTABLE ON CaCo3ActifTABLE.SoilAnalysisId = TmpTable.SoilAnalysisId AND CaCo3ActifTABLE.AnalysisDataId = 19 AND CaCo3ActifTABLE.DomainId = TmpTable.DomainId
                                       LEFT OUTER JOIN PV.Unit AS CaCo3ActifUnite ON CaCo3ActifUnite.Id = CaCo3ActifTABLE.UnitId AND (CaCo3ActifUnite.DomainId = @DomainId OR CaCo3ActifUnite.DomainId = @LanlavikDomainId)
                                       LEFT OUTER JOIN @analysisTable AS IPCTABLE ON IPCTABLE.SoilAnalysisId = TmpTable.SoilAnalysisId AND IPCTABLE.AnalysisDataId = 20 AND IPCTABLE.DomainId = TmpTable.DomainId
                                       LEFT OUTER JOIN @analysisTable AS CECTABLE ON CECTABLE.SoilAnalysisId = TmpTable.SoilAnalysisId AND CECTABLE.AnalysisDataId = 21 AND CECTABLE.DomainId = TmpTable.DomainId
                                       LEFT OUTER JOIN PV.Unit AS CECUnite ON CECUnite.Id = @CECUnitId AND (CECUnite.DomainId = @DomainId OR CECUnite.DomainId = @LanlavikDomainId)
                                       LEFT OUTER JOIN @analysisTable AS TotalCarbonTABLE ON TotalCarbonTABLE.SoilAnalysisId = TmpTable.SoilAnalysisId AND TotalCarbonTABLE.AnalysisDataId = 23 AND TotalCarbonTABLE.DomainId = TmpTable.DomainId
                                       LEFT OUTER JOIN PV.Unit AS TotalCarbonUnite ON TotalCarbonUnite.Id = TotalCarbonTABLE.UnitId AND (TotalCarbonUnite.DomainId = @DomainId OR TotalCarbonUnite.DomainId = @LanlavikDomainId)
                                       LEFT OUTER JOIN @analysisTable AS CNRatioTABLE ON CNRatioTABLE.SoilAnalysisId = TmpTable.SoilAnalysisId AND CNRatioTABLE.AnalysisDataId = 25 AND CNRatioTABLE.DomainId = TmpTable.DomainId
                                       LEFT OUTER JOIN @analysisTable AS OrganicMatterTABLE ON OrganicMatterTABLE.SoilAnalysisId = TmpTable.SoilAnalysisId AND OrganicMatterTABLE.AnalysisDataId = 26 AND OrganicMatterTABLE.DomainId = TmpTable.DomainId
                                       LEFT OUTER JOIN PV.Unit AS OrganicMatterUnite ON OrganicMatterUnite.Id = OrganicMatterTABLE.UnitId AND (OrganicMatterUnite.DomainId = @DomainId OR OrganicMatterUnite.DomainId = @LanlavikDomainId)
                                       LEFT OUTER JOIN @analysisTable AS ZNTABLE ON ZNTABLE.SoilAnalysisId = TmpTable.SoilAnalysisId AND ZNTABLE.AnalysisDataId = 27 AND ZNTABLE.DomainId = TmpTable.DomainId
                                       LEFT OUTER JOIN PV_System.AnalysisMethod As ZNMethod ON ZNMethod.Id = ZNTABLE.AnalysisMethodId AND ZNMethod.DomainId = @LanlavikDomainId
                                       LEFT OUTER JOIN PV.Unit AS ZNUnite ON ZNUnite.Id = ZNTABLE.UnitId AND (ZNUnite.DomainId = @DomainId OR ZNUnite.DomainId = @LanlavikDomainId)
                                       LEFT OUTER JOIN @analysisTable AS ManganeseTABLE ON ManganeseTABLE.SoilAnalysisId = TmpTable.SoilAnalysisId AND ManganeseTABLE.AnalysisDataId = 28 AND ManganeseTABLE.DomainId = TmpTable.DomainId
                                       LEFT OUTER JOIN PV_System.AnalysisMethod As ManganeseMethod ON ManganeseMethod.Id = ManganeseTABLE.AnalysisMethodId AND ManganeseMethod.DomainId = @LanlavikDomainId
                                       LEFT OUTER JOIN PV.Unit AS ManganeseUnite ON ManganeseUnite.Id = ManganeseTABLE.UnitId AND (ManganeseUnite.DomainId = @DomainId OR ManganeseUnite.DomainId = @LanlavikDomainId)
                                       LEFT OUTER JOIN @analysisTable AS CuTABLE ON CuTABLE.SoilAnalysisId = TmpTable.SoilAnalysisId AND CuTABLE.AnalysisDataId = 29 AND CuTABLE.DomainId = TmpTable.DomainId
                                       LEFT OUTER JOIN PV_System.AnalysisMethod As CuMethod ON CuMethod.Id = CuTABLE.AnalysisMethodId AND CuMethod.DomainId = @LanlavikDomainId
                                       LEFT OUTER JOIN PV.Unit AS CuUnite ON CuUnite.Id = CuTABLE.UnitId AND (CuUnite.DomainId = @DomainId OR CuUnite.DomainId = @LanlavikDomainId)
                                       LEFT OUTER JOIN @analysisTable AS FeTABLE ON FeTABLE.SoilAnalysisId = TmpTable.SoilAnalysisId AND FeTABLE.AnalysisDataId = 30 AND FeTABLE.DomainId = TmpTable.DomainId
                                       LEFT OUTER JOIN PV_System.AnalysisMethod As FeMethod ON FeMethod.Id = FeTABLE.AnalysisMethodId AND FeMethod.DomainId = @LanlavikDomainId
                                       LEFT OUTER JOIN PV.Unit AS FeUnite ON FeUnite.Id = FeTABLE.UnitId AND (FeUnite.DomainId = @DomainId OR FeUnite.DomainId = @LanlavikDomainId)
                                       LEFT OUTER JOIN @analysisTable AS BoronTABLE ON BoronTABLE.SoilAnalysisId = TmpTable.SoilAnalysisId AND BoronTABLE.AnalysisDataId = 31 AND BoronTABLE.DomainId = TmpTable.DomainId
                                       LEFT OUTER JOIN PV_System.AnalysisMethod As BoronMethod ON BoronMethod.Id = BoronTABLE.AnalysisMethodId AND BoronMethod.DomainId = @LanlavikDomainId
                                       LEFT OUTER JOIN PV.Unit AS BoronUnite ON BoronUnite.Id = BoronTABLE.UnitId AND (BoronUnite.DomainId = @DomainId OR BoronUnite.DomainId = @LanlavikDomainId)
                                       LEFT OUTER JOIN @analysisTable AS AluTABLE ON AluTABLE.SoilAnalysisId = TmpTable.SoilAnalysisId AND AluTABLE.AnalysisDataId = 32 AND AluTABLE.DomainId = TmpTable.DomainId
                                       LEFT OUTER JOIN PV.Unit AS AluUnite ON AluUnite.Id = AluTABLE.UnitId AND (AluUnite.DomainId = @DomainId OR AluUnite.DomainId = @LanlavikDomainId)
                                       LEFT OUTER JOIN @analysisTable AS MolybdenumTABLE ON MolybdenumTABLE.SoilAnalysisId = TmpTable.SoilAnalysisId AND MolybdenumTABLE.AnalysisDataId = 33 AND MolybdenumTABLE.DomainId = TmpTable.DomainId
                                       LEFT OUTER JOIN PV_System.AnalysisMethod As MolybdenumMethod ON MolybdenumMethod.Id = MolybdenumTABLE.AnalysisMethodId AND MolybdenumMethod.DomainId = @LanlavikDomainId
                                       LEFT OUTER JOIN PV.Unit AS MolybdenumUnite ON MolybdenumUnite.Id = MolybdenumTABLE.UnitId AND (MolybdenumUnite.DomainId = @DomainId OR MolybdenumUnite.DomainId = @LanlavikDomainId)
                                       LEFT OUTER JOIN @analysisTable AS ArsenicTABLE ON ArsenicTABLE.SoilAnalysisId = TmpTable.SoilAnalysisId AND ArsenicTABLE.AnalysisDataId = 34 AND ArsenicTABLE.DomainId = TmpTable.DomainId
                                       LEFT OUTER JOIN PV.Unit AS ArsenicUnite ON ArsenicUnite.Id = ArsenicTABLE.UnitId AND (ArsenicUnite.DomainId = @DomainId OR ArsenicUnite.DomainId = @LanlavikDomainId)
                                       LEFT OUTER JOIN @analysisTable AS CadmiumTABLE ON CadmiumTABLE.SoilAnalysisId = TmpTable.SoilAnalysisId AND CadmiumTABLE.AnalysisDataId = 35 AND CadmiumTABLE.DomainId = TmpTable.DomainId
                                       LEFT OUTER JOIN PV.Unit AS CadmiumUnite ON CadmiumUnite.Id = CadmiumTABLE.UnitId AND (CadmiumUnite.DomainId = @DomainId OR CadmiumUnite.DomainId = @LanlavikDomainId)
                                       LEFT OUTER JOIN @analysisTable AS ChromiumTABLE ON ChromiumTABLE.SoilAnalysisId = TmpTable.SoilAnalysisId AND ChromiumTABLE.AnalysisDataId = 36 AND ChromiumTABLE.DomainId = TmpTable.DomainId
                                       LEFT OUTER JOIN PV.Unit AS ChromiumUnite ON ChromiumUnite.Id = ChromiumTABLE.UnitId AND (ChromiumUnite.DomainId = @DomainId OR ChromiumUnite.DomainId = @LanlavikDomainId)
                                       LEFT OUTER JOIN @analysisTable AS MercuryTABLE ON MercuryTABLE.SoilAnalysisId = TmpTable.SoilAnalysisId AND MercuryTABLE.AnalysisDataId = 37 AND MercuryTABLE.DomainId = TmpTable.DomainId
                                       LEFT OUTER JOIN PV.Unit AS MercuryUnite ON MercuryUnite.Id = MercuryTABLE.UnitId AND (MercuryUnite.DomainId = @DomainId OR MercuryUnite.DomainId = @LanlavikDomainId)
                                       LEFT OUTER JOIN @analysisTable AS NickelTABLE ON NickelTABLE.SoilAnalysisId = TmpTable.SoilAnalysisId AND NickelTABLE.AnalysisDataId = 38 AND NickelTABLE.DomainId = TmpTable.DomainId
                                       LEFT OUTER JOIN PV.Unit AS NickelUnite ON NickelUnite.Id = NickelTABLE.UnitId AND (NickelUnite.DomainId = @DomainId OR NickelUnite.DomainId = @LanlavikDomainId)
                                       LEFT OUTER JOIN @analysisTable AS LeadTABLE ON LeadTABLE.SoilAnalysisId = TmpTable.SoilAnalysisId AND LeadTABLE.AnalysisDataId = 39 AND LeadTABLE.DomainId = TmpTable.DomainId
                                       LEFT OUTER JOIN PV.Unit AS LeadUnite ON LeadUnite.Id = LeadTABLE.UnitId AND (LeadUnite.DomainId = @DomainId OR LeadUnite.DomainId = @LanlavikDomainId)
                                       LEFT OUTER JOIN @analysisTable AS SeleniumTABLE ON SeleniumTABLE.SoilAnalysisId = TmpTable.SoilAnalysisId AND SeleniumTABLE.AnalysisDataId = 40 AND SeleniumTABLE.DomainId = TmpTable.DomainId
                                       LEFT OUTER JOIN PV.Unit AS SeleniumUnite ON SeleniumUnite.Id = SeleniumTABLE.UnitId AND (SeleniumUnite.DomainId = @DomainId OR SeleniumUnite.DomainId = @LanlavikDomainId)
                                       ";

                // The sort clause lands after the final join, so it orders the DISTINCT rows and
                // must refer to columns of the select list. DISTINCT is what turns the stage-one
                // rows back into one row per analysis: an analysis with 12 data rows makes 12
                // TmpTable rows with identical pivoted columns, which collapse to one. If one
                // analysis held two rows with the same code and different values, the self-join
                // would yield one row per combination, and DISTINCT would keep them all. A null or
                // empty orderBy leaves the row order unspecified.
                query += orderBy;

                // The finished text includes the fragments returned by
                // SqlQueryService.GetResourceString for the method-name columns. Each fragment
                // sits between commas in the select list and is built from a method alias such as
                // P2O5Method.NameResourceId. Those aliases come from PV_System.AnalysisMethod
                // joined only in the second domain, so a method missing there gives a null name.
                SqlCommand lCmd = lConnect.CreateSqlCommand(query);
                // Any parameter already on the new command is discarded, so the batch is bound to
                // exactly the four values added next.
                lCmd.Parameters.Clear();
                // Supplies the current domain. It limits plots to that domain, and through them
                // the analyses, data rows and laboratory names, and it is one of the two domains
                // accepted for units.
                lCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // Named explicitly because the batch reads this second domain id under that name.
                // It is the second domain accepted for units and the only domain in which analysis
                // methods are looked up.
                lCmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                // Sends the plot id list as a table-valued parameter. The batch joins its Id
                // column to PV.Plot, so ids not found in the current domain are ignored rather
                // than raising an error.
                lCmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                // The CEC unit join matches this fixed id instead of the data row's UnitId. As a
                // result, the CEC symbol is the same on every row, and the CEC value is returned
                // undivided, unlike the other measures that carry a unit. The symbol is null when
                // that unit exists in neither accepted domain.
                lCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@CECUnitId", new Guid("A767DDD0-A614-4B5F-9664-8C3B541E0883"))); // Utilisation d'une unité CEC isolée dans la printinglayout.
                // With CommandBehavior.CloseConnection, closing or disposing the returned reader
                // also closes the connection it runs on, so the caller has to dispose it, for
                // example in a using block. Rows arrive in the order set by orderBy, if one was
                // given.
                return lCmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException lEx) {
                // Analyse de l'exception 
                new SqlDataExceptionHandler<object>().Analyze(lEx, businessResult);
                // The handler first records the failure in businessResult, and the bare throw then
                // rethrows the same exception with its stack trace intact, so callers see the
                // recorded result and still have to catch the exception. Errors raised later,
                // while the caller reads the returned reader, do not pass through this handler.
                throw;
            }
        }

    }
}
