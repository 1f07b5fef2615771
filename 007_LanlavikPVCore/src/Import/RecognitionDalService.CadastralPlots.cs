/*
 * Resolves imported records to existing database rows, one record type per method: special area
 * kinds, cadastral plots, unit kinds, analysis methods, agroforestry entries, SIE kinds and SIE
 * crops. Each method builds one parameterised SELECT whose WHERE clause grows with the import keys
 * it recognises, then runs that single command once per record inside one DataAccessSession. The
 * number of rows returned sets the record's state: one row is Unique and copies the found id, zero
 * rows is None, two or more is Multiple. The records are changed in place, put in the returned
 * BusinessResult, and the session is completed only while that result is still successful.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Resources;
using Lanlavik.PV.Core.Rules;
using SqlClient = Lanlavik.Data.SqlClient;
namespace Lanlavik.PV.Core.Import
{
	public partial class RecognitionDalService
	{
        /// <summary>
        /// Matches each special area kind by its translated name within the domain from
        /// GetLanlavikDomainId. Each record ends up Unique (id copied), None (id reset to 0) or
        /// Multiple. The list passed in is updated in place and also returned as the result value.
        /// </summary>
        internal static BusinessResult<List<SpecificAreaKindRecognition>> SpecificAreaKindsRecognitionOrtho(List<SpecificAreaKindRecognition> datas, List<string> keys)
        {
            // Both lists must be non-null before any SQL is built; an empty datas list still opens
            // a session but runs no query.
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");
            BusinessResult<List<SpecificAreaKindRecognition>> result = new BusinessResult<List<SpecificAreaKindRecognition>>();
            // One scratch object serves every record: the first row read fills it, and on a Unique
            // match its values are copied onto the record.
            SpecificAreaKindRecognition reco = new SpecificAreaKindRecognition();
            int nbResult = 0;
            // The domain filter is always present, so with no recognised key every kind in that
            // domain matches and a domain holding two or more kinds gives Multiple.
            StringBuilder queryRequest = new StringBuilder("SELECT Id FROM PV_System.SpecificAreaKind WHERE DomainId =  @LanlavikDomainId ");
            foreach (string key in keys)
            {
                // Only this key adds a condition; any other key is ignored. A duplicate key
                // appends the same AND condition twice, which does not change the rows matched.
                if (key == "VAR_SPECIFICAREAKIND_NAME" )
                {
                    queryRequest.Append(" AND @Name = " + SqlQueryService.GetFilterResourceString("NameResourceId") + SqlQueryService.GetCollate());
                }
            }
            queryRequest.Append(";");
            // The command text is fixed before the session opens, so one command is reused for
            // every record and only its parameter values change.
            using ( DataAccessSession<SqlDataExceptionHandler<SpecificAreaKindRecognition>> session = new DataAccessSession<SqlDataExceptionHandler<SpecificAreaKindRecognition>>(result) )
            {
                using ( SqlClient.DataAccessCommand cmd = session.CreateSqlCommand(queryRequest.ToString()) )
                {
                    foreach ( SpecificAreaKindRecognition data in datas ) 
                    {
                        // The parameters are cleared and set again because the same command object
                        // carries the previous record's values.
                        cmd.Parameters.Clear();
                        cmd.SetParam("@Name", data.Name);
                        cmd.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                        nbResult = 0;
                        using ( SqlClient.DataAccessReaderResult reader = cmd.ExecuteReader() )
                        {
                            if (result.IsSuccess)
                            {
                                // Reading stops at the second row, so nbResult ends as 0, 1 or 2.
                                // For example, three matching rows give counts 1, then 2 and a
                                // break, so the record becomes Multiple.
                                while (reader.Read())
                                {
                                    nbResult++;
                                    if (nbResult > 1)
                                    {
                                        break;
                                    }
                                    reco.SpecificAreaKindId = reader.GetValue<int>("Id", 0) ;
                                    reco.AssociationId = Guid.NewGuid();
                                    reco.State = RecognitionState.Unique;
                                }
                                // Leaving with continue disposes the reader through the using
                                // block before the next record is processed.
                                if (nbResult == 1)
                                {
                                    data.SpecificAreaKindId = reco.SpecificAreaKindId;
                                    data.State = reco.State;
                                    data.AssociationId = reco.AssociationId;
                                    continue;
                                }
                                if (nbResult == 0)
                                {
                                    data.SpecificAreaKindId = 0;
                                    data.State = RecognitionState.None;
                                    continue;
                                }
                                // A Multiple record only gets its state changed; its
                                // SpecificAreaKindId and AssociationId keep whatever values it
                                // came in with.
                                data.State = RecognitionState.Multiple;

                            }
                        }
                    }
                    // Once result is no longer successful, later records are left unchanged and
                    // Complete is skipped for the whole batch.
                    if (result.IsSuccess)
                    {
                        session.Complete() ;
                    }
                }
            }
            // The same list instance that was passed in is returned, with its records updated.
            result.Value = datas;
            return result;
        }

        /// <summary>
        /// Matches cadastral plots on any mix of identity, section, locality, plan number, order,
        /// enclosure, tax subsystem, code, farm register number and harvest year. A Unique match
        /// sets both BusinessId and CadastralPlotId to the plot found, while None gives the record
        /// a fresh BusinessId and leaves CadastralPlotId as supplied.
        /// </summary>
        internal static BusinessResult<List<CadastralPlotRecognition>> CadastralPlotsRecognitionOrtho(List<CadastralPlotRecognition> datas, List<string> keys)
        {
            BusinessResult<List<CadastralPlotRecognition>> result = new BusinessResult<List<CadastralPlotRecognition>>();
            int nbResult = 0;
            // The SQL and the parameter binding below must agree: every key that adds an
            // @-parameter to the query has a case here that binds the same name.
            StringBuilder queryRequest = ComputeQueryCadastrakPlots(keys);
            using ( DataAccessSession<SqlDataExceptionHandler<CadastralPlotRecognition>> session = new DataAccessSession<SqlDataExceptionHandler<CadastralPlotRecognition>>(result) )
            {
                using ( SqlClient.DataAccessCommand cmd = session.CreateSqlCommand(queryRequest.ToString()) )
                {
                    foreach ( CadastralPlotRecognition data in datas ) 
                    {
                        cmd.Parameters.Clear();
                        // A key with no case here binds nothing, and ComputeQueryCadastrakPlots
                        // adds no condition for it either.
                        foreach (string key in keys )
                        {
                            switch (key)
                            {
                                case "VAR_CADASTRALPLOT_ID":
                                    cmd.SetParam("@Id", data.CadastralPlotId);
                                    break;
                                case "VAR_CADASTRALPLOT_SECTION":
                                    cmd.SetParam("@Section", data.Section);
                                    break;
                                case "VAR_CADASTRALPLOT_LOCALITY":
                                    cmd.SetParam("@Locality", data.Locality);
                                    break;
                                case "VAR_CADASTRALPLOT_PLANNUMBER":
                                    cmd.SetParam("@PlanNumber", data.PlanNumber);
                                    break;
                                case "VAR_CADASTRALPLOT_ORDER":
                                    cmd.SetParam("@CadastralOrder", data.CadastralOrder);
                                    break;
                                case "VAR_CADASTRALPLOT_ENCLOSURE":
                                    cmd.SetParam("@Enclosure", data.Enclosure);
                                    break;
                                case "VAR_HARVESTYEAR_NAME":
                                    // The harvest year key binds the record's PlotHarvestYearId,
                                    // which the query joins to find the year to test against the
                                    // plot's start and end years.
                                    cmd.SetParam("@PlotHarvestYearId", data.PlotHarvestYearId);
                                    break;
                                case "VAR_CADASTRALPLOT_TAXSUBSYSTEM":
                                    cmd.SetParam("@TaxSubsystem", data.TaxSubsystem);
                                    break;
                                case "VAR_CADASTRALPLOT_CDG_CODE":
                                    cmd.SetParam("@CDGCode", data.CodeDGC);
                                    break;
                                case "VAR_FARM_PROVINCIALREGISTERNUMBER":
                                    cmd.SetParam("@ProvincialRegisterNumber", data.ProvincialRegisterNumber);
                                    break;
                                // Both this key and the register number key filter on
                                // @ProvincialRegisterNumber, so the value is bound here only when
                                // the register number key is absent and will not bind it.
                                case "VAR_CADASTRALPLOT_CODIGOREA":
                                    if (!keys.Contains("VAR_FARM_PROVINCIALREGISTERNUMBER"))
                                    {
                                        cmd.SetParam("@ProvincialRegisterNumber", data.ProvincialRegisterNumber);
                                    }
                                    break;
                            }
                        }
                        // @DomainId uses the current domain, not the domain from
                        // GetLanlavikDomainId used by most other methods.
                        cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        nbResult = 0;
                        using ( SqlClient.DataAccessReaderResult reader = cmd.ExecuteReader() )
                        {
                            // Guid.Empty stays in place when no row is read, and only the first
                            // row's Id is kept when several rows are read.
                            Guid cadastralPlotId = Guid.Empty;
                            if (result.IsSuccess)
                            {
                                while (reader.Read())
                                {
                                    nbResult++;
                                    if (nbResult > 1)
                                    {
                                        break;
                                    }
                                    cadastralPlotId = reader.GetGuidValue("Id");
                                }
                                if (nbResult == 1)
                                {
                                    // BusinessId and CadastralPlotId both receive the found plot's
                                    // Id, and a new AssociationId is generated for each Unique
                                    // record.
                                    data.BusinessId = cadastralPlotId;
                                    data.CadastralPlotId = cadastralPlotId;
                                    data.State = RecognitionState.Unique;
                                    data.AssociationId = Guid.NewGuid();
                                    continue;
                                }
                                if (nbResult == 0)
                                {       
                                    // An unmatched plot gets a new random BusinessId, so no two
                                    // unmatched records share one; CadastralPlotId keeps the value
                                    // it came in with.
                                    data.BusinessId = Guid.NewGuid();
                                    data.State = RecognitionState.None;
                                    continue;
                                }
                                // As in the other methods, a Multiple record keeps its incoming
                                // ids and only its state changes.
                                data.State = RecognitionState.Multiple;
                            }
                        }
                    }
                    if (result.IsSuccess)
                    {
                        session.Complete() ;
                    }
                }
            }
            result.Value = datas;
            return result;
        }

        /// <summary>
        /// Builds the cadastral plot query text from the key list. The joins are added first and
        /// the conditions after the WHERE, so every alias used in a condition, such as HY_DEB,
        /// HY_FIN, HY_PLOT or F, is declared before it is referenced.
        /// </summary>
        private static StringBuilder ComputeQueryCadastrakPlots(List<string> keys)
        {
            StringBuilder queryRequest = new StringBuilder(@"  SELECT P.Id
                            FROM PV.CadastralPlot P ");
            // HY_PLOT is joined on the parameter value rather than on a plot column, which gives
            // each plot row the requested year next to its own start and end years.
            if (keys.Contains("VAR_HARVESTYEAR_NAME") )
            {
                queryRequest.Append(@" LEFT OUTER JOIN PV.HarvestYear HY_DEB ON HY_DEB.Id = P.StartingHarvestYearId 
                                LEFT OUTER JOIN PV.HarvestYear HY_FIN ON HY_FIN.Id = P.EndingHarvestYearId 
                                LEFT OUTER JOIN PV.HarvestYear HY_PLOT ON HY_PLOT.Id = @PlotHarvestYearId ");
            }
            // The farm join is added once for either key, even when both keys are present.
            if (keys.Contains("VAR_FARM_PROVINCIALREGISTERNUMBER") || keys.Contains("VAR_CADASTRALPLOT_CODIGOREA"))
            {
                queryRequest.Append(" LEFT OUTER JOIN PV.Farm F ON F.FarmId = P.FarmId ");
            }
            // The domain condition is always present, so with no recognised key every plot in the
            // domain matches.
            queryRequest.Append(" WHERE P.DomainId =  @DomainId ");
            foreach (string key in keys)
            {
                switch (key)
                {
                    case "VAR_CADASTRALPLOT_ID":
                        queryRequest.Append("AND P.Id= @Id ");
                        break;
                    case "VAR_CADASTRALPLOT_SECTION":
                        // The text columns Section, Locality and PlanNumber get the collation
                        // clause from GetCollate; the numeric and code columns below are compared
                        // without it.
                        queryRequest.Append("AND Section=@Section" + SqlQueryService.GetCollate() + " ");
                        break;
                    case "VAR_CADASTRALPLOT_LOCALITY":
                        queryRequest.Append("AND Locality=@Locality" + SqlQueryService.GetCollate() + " ");
                        break;
                    case "VAR_CADASTRALPLOT_PLANNUMBER":
                        queryRequest.Append("AND PlanNumber=@PlanNumber" + SqlQueryService.GetCollate() + " ");
                        break;
                    case "VAR_CADASTRALPLOT_ORDER":
                        queryRequest.Append("AND CadastralOrder=@CadastralOrder ");
                        break;
                    case "VAR_CADASTRALPLOT_TAXSUBSYSTEM":
                        queryRequest.Append("AND TaxSubsystem=@TaxSubsystem ");
                        break;
                    case "VAR_CADASTRALPLOT_ENCLOSURE":
                        queryRequest.Append("AND Enclosure=@Enclosure ");
                        break;
                    case "VAR_CADASTRALPLOT_CDG_CODE":
                        queryRequest.Append("AND CDGCode=@CDGCode ");
                        break;
                    // A plot matches when its start year is at or before the requested year and
                    // its end year is at or after it, with a NULL bound treated as open. For
                    // example, with start 5, end 8 and requested 9, the plot is excluded. If
                    // @PlotHarvestYearId finds no HarvestYear row, HY_PLOT.YearId is NULL and only
                    // plots with neither bound set pass.
                    case "VAR_HARVESTYEAR_NAME":
                        queryRequest.Append(@" AND (   HY_DEB.YearId IS NULL 
                                            OR  HY_DEB.YearId <= HY_PLOT.YearId )
                                        AND (   HY_FIN.YearId IS NULL 
                                            OR  HY_FIN.YearId >= HY_PLOT.YearId )");
                        break;
                    // Both keys append the same condition, so when both are present it appears
                    // twice, which does not change the rows matched.
                    case "VAR_CADASTRALPLOT_CODIGOREA":
                    case "VAR_FARM_PROVINCIALREGISTERNUMBER":
                        queryRequest.Append(" AND F.ProvincialRegisterNumber = @ProvincialRegisterNumber ");
                        break;
                }
            }
            queryRequest.Append(";");
            return queryRequest ;
        }

        /// <summary>
        /// Matches measurement units by name, code and/or symbol, and returns the unit kind of the
        /// unit found. Units from both the domain given by GetLanlavikDomainId and the current
        /// domain are searched.
        /// </summary>
        internal static BusinessResult<List<UnitKindRecognition>> UnitKindsRecognitionOrtho(List<UnitKindRecognition> datas, List<string> keys)
        {
            // Both lists must be non-null; an empty datas list runs no query.
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");
            BusinessResult<List<UnitKindRecognition>> result = new BusinessResult<List<UnitKindRecognition>>();
            UnitKindRecognition reco = new UnitKindRecognition();
            int nbResult = 0;
            // Units owned by either domain are candidates, so the same name found in both domains
            // gives Multiple.
            StringBuilder queryRequest = new StringBuilder(@"SELECT PV.Unit.UnitKindCode as UnitKindCode 
                                FROM PV.Unit
                                WHERE (PV.Unit.DomainId = @LanlavikDomainId OR PV.Unit.DomainId =  @DomainId) ");
            foreach (string key in keys)
            {
                switch (key)
                {
                    case "VAR_UNITKIND_UNITNAME":
                        // The name matches either the translated resource text or the unit's own
                        // Name column, which is the only place the collation clause is applied in
                        // this query.
                        queryRequest.Append(" AND (@Name = " + SqlQueryService.GetFilterResourceString("NameResourceId") + @" Or Name=@Name" + SqlQueryService.GetCollate() + " ) ");
                        break;
                    case "VAR_UNITKIND_UNITCODE":
                        queryRequest.Append(@" AND (Code = @Code ) ");
                        break;
                    case "VAR_UNITKIND_UNITSYMBOL":
                        queryRequest.Append(@" AND (Symbol = @Symbol ) ");
                        break;
                }
            }
            queryRequest.Append(";");
            using ( DataAccessSession<SqlDataExceptionHandler<Unit>> session = new DataAccessSession<SqlDataExceptionHandler<Unit>>(result) )
            {
                using ( SqlClient.DataAccessCommand cmd = session.CreateSqlCommand(queryRequest.ToString()) )
                {
                    foreach ( UnitKindRecognition data in datas ) 
                    {
                        cmd.Parameters.Clear();
                        // All five parameters are bound for every record, including @Name, @Code
                        // and @Symbol even when their keys did not add them to the query text.
                        cmd.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                        cmd.SetParam("@Name", data.UnitName);
                        cmd.SetParam("@Code", data.UnitCode);
                        cmd.SetParam("@Symbol", data.UnitSymbol);
                        cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        nbResult = 0;
                        using ( SqlClient.DataAccessReaderResult reader = cmd.ExecuteReader() )
                        {
                            if (result.IsSuccess)
                            {
                                // Rows are counted per unit rather than per kind, so two units of
                                // the same kind that both match still give Multiple.
                                while (reader.Read())
                                {
                                    nbResult++;
                                    if (nbResult > 1)
                                    {
                                        break;
                                    }
                                    // The UnitKindCode text from the first row is turned into a
                                    // UnitKinds enum value, and its integer value becomes
                                    // UnitKindId.
                                    reco.UnitKindId = (int) EnumHelperPV.EnumValueOf<UnitKinds>(reader.GetStringValue("UnitKindCode"));
                                    reco.AssociationId = Guid.NewGuid();
                                    reco.State = RecognitionState.Unique;
                                }
                                if (nbResult == 1)
                                {
                                    data.UnitKindId = reco.UnitKindId;
                                    data.State = reco.State;
                                    data.AssociationId = reco.AssociationId;
                                    continue;
                                }
                                if (nbResult == 0)
                                {
                                    // UnitKindId is reset to 0 for an unmatched record.
                                    data.UnitKindId = 0;
                                    data.State = RecognitionState.None;
                                    continue;
                                }
                                data.State = RecognitionState.Multiple;

                            }
                        }
                    }
                    if (result.IsSuccess)
                    {
                        session.Complete() ;
                    }
                }
            }
            result.Value = datas;
            return result;
        }

        /// <summary>
        /// Matches laboratory analysis methods by name or code. The search is limited to methods
        /// linked to the record's AnalysisDataId in the domain from GetLanlavikDomainId.
        /// </summary>
        internal static BusinessResult<List<AnalysisMethodRecognition>> AnalysisMethodsRecognitionOrtho(List<AnalysisMethodRecognition> datas, List<string> keys)
        {
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");
            BusinessResult<List<AnalysisMethodRecognition>> result = new BusinessResult<List<AnalysisMethodRecognition>>();
            AnalysisMethodRecognition reco = new AnalysisMethodRecognition();
            int nbResult = 0;
            // The inner join keeps only methods that have a link row in the same domain, and the
            // link's AnalysisDataId is filtered at the end of the query.
            StringBuilder queryRequest = new StringBuilder(@"SELECT PV_System.AnalysisMethod.Id 
                                FROM PV_System.AnalysisMethod
                                INNER JOIN PV_System.AnalysisData_AnalysisMethod on PV_System.AnalysisData_AnalysisMethod.AnalysisMethodId = PV_System.AnalysisMethod.Id ANd PV_System.AnalysisData_AnalysisMethod.DomainId =  @LanlavikDomainId
                                WHERE (PV_System.AnalysisMethod.DomainId  = @LanlavikDomainId) ");
            foreach (string key in keys)
            {
                switch (key)
                {
                    // Each element-specific name key adds the same translated-name condition, so
                    // every one of these keys compares against the single @Name value.
                    case "VAR_ANALYSISMETHOD_BNAME":
                    case "VAR_ANALYSISMETHOD_CUNAME":
                    case "VAR_ANALYSISMETHOD_FENAME":
                    case "VAR_ANALYSISMETHOD_ZNNAME":
                    case "VAR_ANALYSISMETHOD_MANGANESENAME":
                    case "VAR_ANALYSISMETHOD_MOLYBDENENAME":
                    case "VAR_ANALYSISMETHOD_P2O5NAME":
                        queryRequest.Append(" AND (@Name = " + SqlQueryService.GetFilterResourceString("NameResourceId") + SqlQueryService.GetCollate() + " ) ");
                        break;
                    case "VAR_ANALYSISMETHOD_BCODE":
                    case "VAR_ANALYSISMETHOD_CUCODE":
                    case "VAR_ANALYSISMETHOD_FECODE":
                    case "VAR_ANALYSISMETHOD_ZNCODE":
                    case "VAR_ANALYSISMETHOD_MANGANESECODE":
                    case "VAR_ANALYSISMETHOD_MOLYBDENECODE":
                    case "VAR_ANALYSISMETHOD_P2O5CODE":
                        // Code keys compare the Code column with collation but, unlike the name
                        // condition, add no enclosing parentheses.
                        queryRequest.Append(" AND Code = @Code" + SqlQueryService.GetCollate());
                        break;
                }
            }
            // The AnalysisDataId condition is always appended, so a method is recognised only when
            // it is linked to the record's AnalysisDataId.
            queryRequest.Append(" AND PV_System.AnalysisData_AnalysisMethod.AnalysisDataId = @AnalysisDataId;");
            using ( DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result) )
            {
                using ( SqlClient.DataAccessCommand cmd = session.CreateSqlCommand(queryRequest.ToString()) )
                {
                    foreach ( AnalysisMethodRecognition data in datas ) 
                    {
                        cmd.Parameters.Clear();
                        cmd.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                        cmd.SetParam("@Name", data.Name);
                        cmd.SetParam("@Code", data.Code);
                        cmd.SetParam("@AnalysisDataId", data.AnalysisDataId);
                        nbResult = 0;
                        using ( SqlClient.DataAccessReaderResult reader = cmd.ExecuteReader() )
                        {
                            if (result.IsSuccess)
                            {
                                while (reader.Read())
                                {
                                    nbResult++;
                                    if (nbResult > 1)
                                    {
                                        break;
                                    }
                                    // The Id column is read as an int here, and an unmatched
                                    // record's BusinessId is set to 0 below.
                                    reco.BusinessId = reader.GetValue<int>("Id");
                                    reco.AssociationId = Guid.NewGuid();
                                    reco.State = RecognitionState.Unique;
                                }
                                if (nbResult == 1)
                                {
                                    data.BusinessId = reco.BusinessId;
                                    data.State = reco.State;
                                    data.AssociationId = reco.AssociationId;
                                    continue;
                                }
                                if (nbResult == 0)
                                {
                                    data.BusinessId = 0;
                                    data.State = RecognitionState.None;
                                    continue;
                                }
                                data.State = RecognitionState.Multiple;

                            }
                        }
                    }
                    if (result.IsSuccess)
                    {
                        session.Complete() ;
                    }
                }
            }
            result.Value = datas;
            return result;
        }

        internal static BusinessResult<List<AgroforestryRecognition>> AgroforestrysRecognitionOrtho(List<AgroforestryRecognition> datas, List<string> keys)
        {
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");
            BusinessResult<List<AgroforestryRecognition>> result = new BusinessResult<List<AgroforestryRecognition>>();
            AgroforestryRecognition reco = new AgroforestryRecognition();
            // With no records, no query text is built and no session is opened; the empty list is
            // returned with a successful result.
            if (datas.Count > 0)
            {
                StringBuilder queryRequest = new StringBuilder(@"SELECT PV_System.Agroforestry.Id 
                                FROM PV_System.Agroforestry
                                WHERE (PV_System.Agroforestry.DomainId  = @LanlavikDomainId) ");
                foreach (string key in keys)
                {
                    // Only the agroforestry name key adds a condition, which compares @Name with
                    // the translated name resource.
                    if (key == "VAR_AGROFORESTRY_NAME" )
                    {
                        queryRequest.Append(" AND (@Name = " + SqlQueryService.GetFilterResourceString("NameResourceId") + SqlQueryService.GetCollate() + " ) ");
                    }
                }
                queryRequest.Append(";");
                using ( DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result) )
                {
                    using ( SqlClient.DataAccessCommand cmd = session.CreateSqlCommand(queryRequest.ToString()) )
                    {
                        foreach ( AgroforestryRecognition data in datas ) 
                        {
                            if (result.IsSuccess)
                            {
                                // The command and the shared reco object are passed to
                                // UpdateRecoStateInt together with the record's name, and its
                                // return value becomes the record's BusinessId; this method binds
                                // no parameters itself.
                                data.BusinessId =UpdateRecoStateInt(reco, cmd, data, data.Name) ;
                            }
                        }
                        if (result.IsSuccess)
                        {
                            session.Complete() ;
                        }
                    }
                }
            }
            result.Value = datas;
            return result;
        }

        internal static BusinessResult<List<SIEKindRecognition>> SIEKindsRecognitionOrtho(List<SIEKindRecognition> datas, List<string> keys)
        {
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");
            BusinessResult<List<SIEKindRecognition>> result = new BusinessResult<List<SIEKindRecognition>>();
            SIEKindRecognition reco = new SIEKindRecognition();
            // With no records, the query is not built and the empty list is returned.
            if (datas.Count > 0)
            {
                StringBuilder queryRequest = new StringBuilder(@"SELECT PV_System.SIEKind.Id 
                                FROM PV_System.SIEKind
                                WHERE (PV_System.SIEKind.DomainId  = @LanlavikDomainId) ");
                foreach (string key in keys)
                {
                    if (key == "VAR_SIEKIND_NAME" )
                    {
                        // The input name may match either the short name or the full name
                        // resource. The ’ character is removed from both sides, and the /
                        // character is removed from the stored side only, so an input of AB
                        // matches a stored A/B.
                        queryRequest.Append(@" AND (Replace(@Name,'’','') = Replace(Replace(" + SqlQueryService.GetFilterResourceString("ShortNameResourceId") + @",'’',''),'/','')" + SqlQueryService.GetCollate()
                                                            + @" OR Replace(@Name,'’','') = Replace(Replace(" + SqlQueryService.GetFilterResourceString("NameResourceId") + @",'’',''),'/','')" + SqlQueryService.GetCollate() +
                                                             @" ) ");
                    }
                }
                queryRequest.Append(";");
                using ( DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result) )
                {
                    using ( SqlClient.DataAccessCommand cmd = session.CreateSqlCommand(queryRequest.ToString()) )
                    {
                        foreach ( SIEKindRecognition data in datas ) 
                        {
                            if (result.IsSuccess)
                            {
                                // As for agroforestry, recognition of each record is handed to
                                // UpdateRecoStateInt while result is still successful.
                                data.BusinessId =UpdateRecoStateInt(reco, cmd, data, data.Name) ;
                            }
                        }
                        if (result.IsSuccess)
                        {
                            session.Complete() ;
                        }
                    }
                }
            }
            result.Value = datas;
            return result;
        }

        /// <summary>
        /// Matches crops on the Name column itself, not a translated resource, within the domain
        /// from GetLanlavikDomainId.
        /// </summary>
        internal static BusinessResult<List<SIECropRecognition>> SIECropsRecognitionOrtho(List<SIECropRecognition> datas, List<string> keys)
        {
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");
            BusinessResult<List<SIECropRecognition>> result = new BusinessResult<List<SIECropRecognition>>();
            SIECropRecognition reco = new SIECropRecognition();
            int nbResult = 0;
            StringBuilder queryRequest = new StringBuilder(@"SELECT PV.SIECrop.Id 
                                FROM PV.SIECrop
                                WHERE (PV.SIECrop.DomainId  = @LanlavikDomainId) ");
            foreach (string key in keys)
            {
                // Either crop name key adds the same condition on the Name column, so both compare
                // against the single @Name value.
                if (key == "VAR_SIECROP_NAME" || key == "VAR_SIECROP_NAME2")
                {
                    queryRequest.Append(@" AND (@Name = Name " + SqlQueryService.GetCollate() + " ) ");
                }
            }
            queryRequest.Append(";");
            using ( DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result) )
            {
                using ( SqlClient.DataAccessCommand cmd = session.CreateSqlCommand(queryRequest.ToString()) )
                {
                    foreach ( SIECropRecognition data in datas) 
                    {
                        cmd.Parameters.Clear();
                        cmd.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                        cmd.SetParam("@Name", data.Name);
                        nbResult = 0;
                        using ( SqlClient.DataAccessReaderResult reader = cmd.ExecuteReader() )
                        {
                            if (result.IsSuccess)
                            {
                                while (reader.Read())
                                {
                                    nbResult++;
                                    if (nbResult > 1)
                                    {
                                        break;
                                    }
                                    // Crop ids are Guids here, unlike the int ids read for the
                                    // system tables above.
                                    reco.BusinessId = reader.GetGuidValue("Id");
                                    reco.AssociationId = Guid.NewGuid();
                                    reco.State = RecognitionState.Unique;
                                }
                                if (nbResult == 1)
                                {
                                    data.BusinessId = reco.BusinessId;
                                    data.State = reco.State;
                                    data.AssociationId = reco.AssociationId;
                                    continue;
                                }
                                if (nbResult == 0)
                                {
                                    // An unmatched crop gets Guid.Empty as its BusinessId, not a
                                    // new Guid as unmatched cadastral plots get.
                                    data.BusinessId = Guid.Empty;
                                    data.State = RecognitionState.None;
                                    continue;
                                }
                                data.State = RecognitionState.Multiple;

                            }
                        }
                    }
                    if (result.IsSuccess)
                    {
                        session.Complete() ;
                    }
                }
            }
            result.Value = datas;
            return result;
        }

    }
}
