/*
 * Gathers one calculated printing value about a plot action, the support it acts on and a supply,
 * choosing the query by the requested info level. The optional ids in the filter are turned into
 * Guid.Empty sentinels. A transaction scope and a local connection then wrap a single branch of
 * the info-level chain. Each branch builds its SQL inline, takes a ready command from a sibling
 * helper of this partial class, or delegates to the phyto diagnosis service or the
 * active-substance loader. Results come back either as the query's rows loaded into a DataTable or
 * as a one-row, one-column table holding a composed string, supplier name or date. SQL errors are
 * analyzed into the business result and rethrown, and a level that matches no branch or fails its
 * guard yields null.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Diagnosis.Phyto;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Progiciel.Data;
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Globalization;
using System.Linq;
using Lanlavik.PV.Engine.DataAccess.Supply.ActiveSubstance;

namespace Lanlavik.PV.Engine.DataAccess
{
    public partial class DataAccessDalService
    {

        /// <summary>
        /// Returns a table for the requested info level, or null when no branch returns. That
        /// happens when the level matches nothing, when a level guarded on supply or action ids
        /// gets Guid.Empty, when the action has no approved phyto uses, or when a command helper
        /// hands back null. Callers must therefore handle a null result as well as an empty table.
        /// </summary>
        public static DataTable LoadPlotActionSupportSupplyCalculatedProperties(PlotActionSupportSupplyCalculatedPropertiesPrintingFilter filter, Connect connect, PlotActionSupportSupplyCalculatedPlotInfoLevel infoLevel, Lanlavik.Data.BusinessResult businessResult)
        {
            // Every branch below reads properties of the filter, so a null filter is rejected here
            // before any of them is touched.
            ParameterHelper.CheckNullParameter(filter, "filter");

            // The composition and quantity accumulators start empty, which is what the
            // IsNullOrEmpty checks in their loops rely on to avoid putting a separator before the
            // first substance.
            string strParcApproListeSubstancesActivesComposition = string.Empty;
            // Declared outside the using block so the finally clause can hand it back to DalHelper
            // together with the caller's connect.
            Connect cLocal;
            string sqlCommand;
            SqlCommand sqlCmd;
            SqlDataReader reader;
            string strParcApproListeSubstancesActivesQuantite = string.Empty;

            // These defaults are what the LOT, DATE_APPRO and SUPPLIER_BATCH_NUMBERS one-row
            // tables hold when their queries find nothing: an empty lot list, no date and an empty
            // supplier name.
            string batchNumberListString = string.Empty;
            DateTime? entryDate = null;
            string supplier = string.Empty;

            // Guid.Empty stands for an id the filter did not give. The branches test these with
            // GuidHelper.IsNullOrEmpty, so an absent id and an explicit Guid.Empty behave the same
            // way.
            Guid supportId = Guid.Empty;
            Guid actionId = Guid.Empty;
            Guid supplyId = Guid.Empty;

            // When the caller passes null, merges and SQL error analysis below still run, but only
            // into this local instance, which the caller never sees.
            if (businessResult == null)
            {
                businessResult = new Lanlavik.Data.BusinessResult();
            }

            // Copies each nullable filter id into its local sentinel, so the SQL parameters below
            // always receive a plain Guid.
            if (filter.SupportId.HasValue)
            {
                supportId = filter.SupportId.Value;
            }
            if (filter.ActionId.HasValue)
            {
                actionId = filter.ActionId.Value;
            }
            if (filter.SupplyId.HasValue)
            {
                supplyId = filter.SupplyId.Value;
            }


            // The default separator is written back into the caller's filter object, so it keeps
            // ", " after the call. Only the composition and SIEX-code branches read it; the
            // quantity branch uses its own fixed separator.
            if (String.IsNullOrEmpty(filter.SeparatorField))
            {
                filter.SeparatorField = ", ";
            }


            // The scope option follows the connect passed in. Every query a branch runs, including
            // those of helpers that get cLocal, executes inside this one scope.
            using (System.Transactions.TransactionScope tsLocal = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {


                // The local connection is the one handed to every command builder and helper
                // below. It is released in the finally clause through DisposeConnectLocal, paired
                // with the original connect.
                cLocal = DalHelper.GetConnectLocal(connect);

                // Exactly one branch of the chain below can run. Branches either return their
                // table from inside this try or fall through to the null return after the using
                // block.
                try
                {
                    #region PlotInfoLevel.PlotActionSupportSupply
                    // Lists, for every action of the domain that touches this support with a
                    // supply that has a seed row, the unit, PMG, worked surface, quantity, supply
                    // kind and category, dose and density-unit data. The filter's actionId is not
                    // used here; rows are narrowed only by support and, when given, by supply.
                    if (infoLevel == PlotActionSupportSupplyCalculatedPlotInfoLevel.PlotActionSupportSupply)
                    {
                        // DISTINCT removes duplicates that appear when the undersown joins match
                        // several plots. The Operation join through PMGDensityUnitId is inner, so
                        // actions whose operation has no density unit give no row; SYMBOL and
                        // COEFF_CONVERSION come from that density unit.
                        sqlCommand =
                        @"SELECT DISTINCT
											PV.Action.Id            AS ACTION_ID,
											PV.Seed.SeedId          AS SUPPLY_ID,
											PV.Unit.UnitKindCode,
											PV.Unit.Conversion,
											PV.ActionSupply.Pmg,
											PV.ActionSupport.WorkedSurface,
											PV.ActionSupport_Supply.Quantity,
											PV_System.SupplyKind.Id, 
											PV_System.SupplyCategory.Id AS Supply_Cat,
											PV.Seed.DoseSeedNumber,
                                            DensityUnit.Symbol AS SYMBOL,
                                            DensityUnit.Conversion AS COEFF_CONVERSION
										   FROM         
											PV.Action  
                                            INNER JOIN PV.Operation ON (PV.Action.DomainId = PV.Operation.DomainId AND PV.Action.OperationId = PV.Operation.Id)
                                            INNER JOIN PV.Unit AS DensityUnit ON (Operation.PMGDensityUnitId = DensityUnit.Id)
                                            ";

                        // si les actions des cultures de cet emplacement 
                        // comprennent les actions sur association fourragère
                        // on récupère les actions utilisant les quantités 
                        // de cet emplacement et de l'emplacement des couverts associés
                        if (filter.IsUndersownActionIncluded)
                        {
                            // Main_Plot is the plot of @SupportId and UnderSown_Plot are the plots
                            // of undersown kind whose MainPlotId points at it. They are outer
                            // joins so that actions still match when no such plot exists. They
                            // must come before the ActionSupport_Supply and ActionSupport joins,
                            // whose ON clauses refer to UnderSown_Plot.
                            sqlCommand += @"   LEFT OUTER JOIN PV.Plot AS Main_Plot  ON (Main_Plot.DomainId = PV.Action.DomainId AND Main_Plot.SupportId =  @SupportId)
											LEFT OUTER JOIN PV.Plot AS UnderSown_Plot  ON (UnderSown_Plot.DomainId = PV.Action.DomainId AND UnderSown_Plot.MainPlotId = Main_Plot.Id AND UnderSown_Plot.PVPlotKindId = @PVPlotKindId) ";
                        }

                        if (!GuidHelper.IsNullOrEmpty(supplyId))
                        {
                            // This fragment leaves two parentheses open, the join's ON clause and
                            // the group of SupportId alternatives, so that the undersown OR can be
                            // inserted. The "))" at the start of a later fragment closes both.
                            sqlCommand += @"   INNER JOIN PV.ActionSupport_Supply  ON (ActionSupport_Supply.DomainId = PV.Action.DomainId
                                                                                AND PV.ActionSupport_Supply.ActionId = PV.Action.Id
                                                                                AND PV.ActionSupport_Supply.SupplyId = @SupplyId
																								AND (PV.ActionSupport_Supply.SupportId = @SupportId ";
                        }
                        else
                        {
                            // Same open join as above, but without the supply restriction, so
                            // every supply the action used on the support qualifies.
                            sqlCommand += @"   INNER JOIN PV.ActionSupport_Supply  ON (ActionSupport_Supply.DomainId = PV.Action.DomainId
                                                                                AND PV.ActionSupport_Supply.ActionId = PV.Action.Id
																								AND (PV.ActionSupport_Supply.SupportId = @SupportId ";
                        }
                        // si les actions des cultures de cet emplacement 
                        // comprennent les actions sur association fourragère
                        // on récupère les actions utilisant les quantités 
                        // de cet emplacement et de l'emplacement des couverts associés

                        if (filter.IsUndersownActionIncluded)
                        {
                            // Puts the undersown support inside the open alternative group. For
                            // example, if support S has main plot P and P has an undersown plot on
                            // support S2, then ActionSupport_Supply rows on either S or S2 match.
                            sqlCommand += " OR PV.ActionSupport_Supply.SupportId = UnderSown_Plot.SupportId ";
                        }

                        if (!GuidHelper.IsNullOrEmpty(supplyId))
                        {
                            // Closes the ActionSupport_Supply join and restricts ActionSupply to
                            // the same supply. It then opens the ActionSupport join with the same
                            // two unclosed parentheses, so the second undersown OR can be
                            // inserted.
                            sqlCommand += @" ))
											INNER JOIN PV.ActionSupply  ON (ActionSupply.DomainId = PV.Action.DomainId
                                                                            AND PV.ActionSupply.ActionId = PV.Action.Id
                                                                            AND PV.ActionSupply.SupplyId = @SupplyId)
											INNER JOIN PV.ActionSupport  ON (PV.ActionSupport.DomainId = PV.Action.DomainId
                                                                            AND PV.ActionSupport.ActionId = PV.Action.Id
																								AND (PV.ActionSupport.SupportId = @SupportId ";
                        }
                        else
                        {
                            // Without a supply filter, ActionSupply is joined only by action, so
                            // each supply line of the action pairs with each matching
                            // support-supply row before DISTINCT collapses them.
                            sqlCommand += @" ))
											INNER JOIN PV.ActionSupply  ON (ActionSupply.DomainId = PV.Action.DomainId
                                                                            AND PV.ActionSupply.ActionId = PV.Action.Id )
											INNER JOIN PV.ActionSupport  ON (PV.ActionSupport.DomainId = PV.Action.DomainId
                                                                            AND PV.ActionSupport.ActionId = PV.Action.Id
																								AND (PV.ActionSupport.SupportId = @SupportId ";
                        }
                        // si les actions des cultures de cet emplacement 
                        // comprennent les actions sur association fourragère
                        // on récupère les actions utilisant les quantités 
                        // de cet emplacement et de l'emplacement des couverts associés
                        if (filter.IsUndersownActionIncluded)
                        {
                            // The worked surface is taken from the undersown support as well as
                            // from the main one, mirroring the quantity alternative above.
                            sqlCommand += " OR PV.ActionSupport.SupportId = UnderSown_Plot.SupportId ";
                        }

                        // The leading "))" closes the ActionSupport join. The inner join to
                        // PV.Seed keeps only supplies that have a seed row, and the WHERE clause
                        // confines everything to the current domain.
                        sqlCommand += @"                                                ))
											INNER JOIN PV.Supply  ON (PV.Supply.DomainId = PV.Action.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId)
											INNER JOIN PV_System.SupplyKind  ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId 
											INNER JOIN PV_System.SupplyCategory  ON PV_System.SupplyKind.SupplyCategoryId = PV_System.SupplyCategory.Id 
											INNER JOIN PV.Unit  ON PV.Unit.Id = PV.Supply.UnitId 
											INNER JOIN PV.Seed  ON PV.Seed.SeedId = PV.Supply.Id
										WHERE
                                            PV.Action.DomainId = @DomainId ";


                        // Parameters are cleared so the command holds only the ones added below,
                        // which must match the fragments actually put into the text.
                        sqlCmd = cLocal.CreateSqlCommand(sqlCommand);
                        sqlCmd.Parameters.Clear();

                        // @DomainId and @SupportId appear in every variant of the text. @SupplyId
                        // is added only when the supply-filtered fragments were used, and
                        // @PVPlotKindId only with the undersown joins, so any change to the text
                        // conditions needs the same change here.
                        sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupportId", supportId));

                        if (!GuidHelper.IsNullOrEmpty(supplyId))
                        {
                            sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", supplyId));
                        }

                        if (filter.IsUndersownActionIncluded)
                        {
                            // The plot-kind enum is passed as its int value, because the
                            // PVPlotKindId column it is compared with in the UnderSown_Plot join
                            // is numeric.
                            sqlCmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", (int)PVPlotKindEnum.Undersown));
                        }


                        try
                        {
                            // Load reads every row of the result set and names the columns after
                            // the SELECT aliases. Setting the table locale to the current culture
                            // makes its culture-dependent comparisons follow the caller's thread
                            // culture.
                            reader = sqlCmd.ExecuteReader(CommandBehavior.Default);
                            DataTable actionSupportSupplyDataTable = new DataTable();
                            actionSupportSupplyDataTable.Locale = System.Globalization.CultureInfo.CurrentCulture;
                            actionSupportSupplyDataTable.Load(reader);
                            reader.Close();

                            return actionSupportSupplyDataTable;
                        }
                        catch (SqlException sqlExc)
                        {
                            // Analyze records the SQL error in businessResult, then the bare throw
                            // rethrows it with its stack intact. The outer catch of this method
                            // receives it afterwards.
                            new SqlDataExceptionHandler<Object>().Analyze(sqlExc, businessResult);
                            throw;
                        }
                    }
                    #endregion


                    #region PlotInfoLevel.ApprovedDose
                    else if (infoLevel == PlotActionSupportSupplyCalculatedPlotInfoLevel.ApprovedDose)
                    {

                        // The dose helper takes a list of supports, so the single support is
                        // wrapped in a one-element list.
                        List<Guid> supportIds = new List<Guid>();
                        supportIds.Add(supportId);

                        // The crop of the support's plot is looked up first. Its messages are
                        // merged into businessResult, and its Value, which may be null, is passed
                        // unchanged to the dose query.
                        Lanlavik.Data.BusinessResult<Guid?> getPlotActionSupportSupplyCropIdBR = GetPlotCropId(supportId, cLocal);
                        businessResult.Merge(getPlotActionSupportSupplyCropIdBR);

                        Lanlavik.Data.BusinessResult<DataTable> getActionSupportSupplyApprovedDoseDatasBR = GetActionSupportSupplyApprovedDoseDatas(getPlotActionSupportSupplyCropIdBR.Value, supplyId, supportIds, actionId, cLocal);
                        businessResult.Merge(getActionSupportSupplyApprovedDoseDatasBR);

                        // The helper's table is returned as is; its messages were merged just
                        // above, so they reach the caller's result even though only the table is
                        // returned.
                        return getActionSupportSupplyApprovedDoseDatasBR.Value;
                    }
                    #endregion

                    #region PlotInfoLevel.Category
                    else if (infoLevel == PlotActionSupportSupplyCalculatedPlotInfoLevel.Category)
                    {
                        // Collects the approved phyto uses of the filter's action. The service
                        // fills the dictionary and the list passed in, and the dictionary is keyed
                        // by action id.
                        List<Guid> phytoUseActionsIds = new List<Guid>();
                        phytoUseActionsIds.Add(actionId);

                        Dictionary<Guid, List<Guid>> approvedPhytoUseIdsByActionIds = new Dictionary<Guid, List<Guid>>();
                        List<Guid> approvedPhytoUseIdsList = new List<Guid>();

                        PhytoDiagnosisManagerService.GetApprovedPhytoUseIds(phytoUseActionsIds, approvedPhytoUseIdsByActionIds, approvedPhytoUseIdsList, cLocal);

                        // If the action has no entry, or its list is empty, no query runs and the
                        // chain falls through to the method's null return.
                        if (approvedPhytoUseIdsByActionIds != null && approvedPhytoUseIdsByActionIds.ContainsKey(actionId))
                        {
                            List<Guid> approvedPhytoUseChecksIds;
                            // ContainsKey has just been checked, so TryGetValue always finds the
                            // list here.
                            approvedPhytoUseIdsByActionIds.TryGetValue(actionId, out approvedPhytoUseChecksIds);

                            // seulement s'il y a des utilisations
                            if (approvedPhytoUseChecksIds.Count > 0)
                            {
                                // comme l'intrant passage en parametre est un Phyto,
                                // on sait qu'il y aura un seul champ retourné
                                sqlCommand = @"SELECT 
													MIN(PV.PhytoUse.ApprovedDose),
													PV.PhytoUse.PhytoSupplyId,
													PV.Unit.Conversion,
													Unit_2.Conversion
												FROM
													PV.PhytoUse
													INNER JOIN PV.Supply ON PV.Supply.Id = PV.PhytoUse.PhytoSupplyId
													LEFT OUTER JOIN PV.Unit ON PV.Unit.Id = PV.PhytoUse.DenominatorUnitId
													LEFT OUTER JOIN PV.Unit AS Unit_2 ON Unit_2.Id = PV.Supply.UnitId
												WHERE
													PV.PhytoUse.DomainId = @DomainId
													AND
													PV.PhytoUse.PhytoSupplyId = @SupplyId
													AND
													PV.PhytoUse.Id IN (Select Id FROM @PhytoUseIds)
												GROUP BY
													PV.PhytoUse.PhytoSupplyId, PV.Unit.Conversion, Unit_2.Conversion ;";
                                // Returns the smallest approved dose among the approved uses of
                                // this supply, with the conversion of the use's denominator unit
                                // and of the supply's own unit. The outer joins allow either
                                // conversion to be null. Each distinct pair of conversions forms
                                // its own group, so uses with doses 2 and 1.5 sharing both units
                                // give a single row with 1.5.
                                sqlCmd = cLocal.CreateSqlCommand(sqlCommand);
                                sqlCmd.Parameters.Clear();

                                sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", supplyId));
                                // The approved use ids travel as a table-valued parameter whose Id
                                // column the IN subquery reads, so the list's size does not change
                                // the SQL text.
                                sqlCmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PhytoUseIds", approvedPhytoUseChecksIds));

                                try
                                {
                                    // Not every column of this SELECT carries an alias, so callers
                                    // reading the returned table have to go by column position
                                    // rather than by name.
                                    reader = sqlCmd.ExecuteReader(CommandBehavior.Default);
                                    DataTable phytoUsesNumberDataTable = new DataTable();
                                    phytoUsesNumberDataTable.Locale = System.Globalization.CultureInfo.CurrentCulture;
                                    phytoUsesNumberDataTable.Load(reader);
                                    reader.Close();

                                    return phytoUsesNumberDataTable;
                                }
                                catch (SqlException sqlExc)
                                {
                                    new SqlDataExceptionHandler<Object>().Analyze(sqlExc, businessResult);
                                    throw;
                                }
                            }
                        }
                    }
                    #endregion

                    #region PlotInfoLevel.DistancesZnt
                    else if (infoLevel == PlotActionSupportSupplyCalculatedPlotInfoLevel.DistancesZnt)
                    {
                        // Same approved-use lookup as the Category branch. An action without
                        // approved uses again falls through to the null return.
                        List<System.Guid> phytoUseActionsIds = new List<System.Guid>();
                        phytoUseActionsIds.Add(actionId);

                        Dictionary<Guid, List<Guid>> approvedPhytoUseIdsByActionIds = new Dictionary<Guid, List<Guid>>();
                        List<Guid> approvedPhytoUseIdsList = new List<Guid>();

                        PhytoDiagnosisManagerService.GetApprovedPhytoUseIds(phytoUseActionsIds, approvedPhytoUseIdsByActionIds, approvedPhytoUseIdsList, cLocal);

                        if (approvedPhytoUseIdsByActionIds != null && approvedPhytoUseIdsByActionIds.ContainsKey(actionId))
                        {
                            List<Guid> approvedPhytoUseChecksIds;
                            approvedPhytoUseIdsByActionIds.TryGetValue(actionId, out approvedPhytoUseChecksIds);

                            // seulement s'il y a des utilisations
                            if (approvedPhytoUseChecksIds.Count > 0)
                            {
                                // The first statement stores the largest aquatic and resident
                                // distances over the approved uses, with ISNULL turning "no ZNT"
                                // into 0. The second statement turns the two numbers into a
                                // one-row derived table and outer-joins the reference ZNT kinds
                                // that have exactly those distances, to fetch their names. For
                                // example, uses with aquatic distances 5 and 20 give DistanceAqua
                                // 20 and the name of the reference kind at distance 20, or '' if
                                // none exists. A distance shared by several reference kinds yields
                                // one row per match.
                                sqlCommand = @"
DECLARE @DistanceAqua INT;
DECLARE @DistanceResident INT;

SELECT @DistanceAqua = ISNULL(MAX(ZntAqua.Distance), 0), @DistanceResident = ISNULL(MAX(ZntResident.Distance), 0)
FROM PV.PhytoUse
   LEFT OUTER JOIN PV.ZNTKind ZntAqua ON ZntAqua.Id = PV.PhytoUse.ZNTAquaKindId
   LEFT OUTER JOIN PV.ZNTKind ZntResident ON ZntResident.Id = PV.PhytoUse.ZNTResidentKindId
WHERE
	PV.PhytoUse.DomainId = @DomainId
	AND PV.PhytoUse.PhytoSupplyId = @SupplyId
	AND PV.PhytoUse.Id IN (Select Id FROM @PhytoUseIds)
;

SELECT 
    Dist.Aqua AS DistanceAqua, 
    ISNULL(ZntAqua.Name, '') AS NameAqua, 
    Dist.Resident AS DistanceResident, 
    ISNULL(ZntResident.Name, '') AS NameResident
FROM (VALUES (@DistanceAqua, @DistanceResident)) Dist(Aqua, Resident)
   LEFT OUTER JOIN PV.ZNTKind ZntAqua ON ZntAqua.DomainId = @LanlavikDomainId AND ZntAqua.ZNTKindKindId = 1 AND ZntAqua.Distance = Dist.Aqua
   LEFT OUTER JOIN PV.ZNTKind ZntResident ON ZntResident.DomainId = @LanlavikDomainId AND ZntResident.ZNTKindKindId = 2 AND ZntResident.Distance = Dist.Resident
;
";
                                sqlCmd = cLocal.CreateSqlCommand(sqlCommand);
                                sqlCmd.Parameters.Clear();

                                sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                // Two domains are involved: @DomainId scopes the phyto uses, while
                                // @LanlavikDomainId scopes the reference ZNT kinds whose names are
                                // printed.
                                sqlCmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                                sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", supplyId));
                                sqlCmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PhytoUseIds", approvedPhytoUseChecksIds));

                                try
                                {
                                    // The assignment SELECT produces no result set, so the reader
                                    // is positioned on the final SELECT and Load picks up its four
                                    // named columns.
                                    reader = sqlCmd.ExecuteReader(CommandBehavior.Default);
                                    DataTable resultDataTable = new DataTable();
                                    resultDataTable.Locale = System.Globalization.CultureInfo.CurrentCulture;
                                    resultDataTable.Load(reader);
                                    reader.Close();

                                    return resultDataTable;
                                }
                                catch (SqlException sqlExc)
                                {
                                    new SqlDataExceptionHandler<Object>().Analyze(sqlExc, businessResult);
                                    throw;
                                }
                            }
                        }
                    }
                    #endregion

                    #region PlotInfoLevel.PARC_APPRO_DAR_TRAITEMENT
                    else if (infoLevel == PlotActionSupportSupplyCalculatedPlotInfoLevel.PARC_APPRO_DAR_TRAITEMENT)
                    {
                        // GetDARCommand takes a list of supports, so the one support is wrapped.
                        // When it gives no command, nothing runs and the method ends with null.
                        List<Guid> supportIds = new List<Guid>();
                        supportIds.Add(supportId);
                        sqlCmd = GetDARCommand(actionId, supplyId, supportIds, cLocal);

                        if (sqlCmd != null)
                        {
                            try
                            {
                                reader = sqlCmd.ExecuteReader(CommandBehavior.Default);
                                DataTable actionSupportSupplyDataTable = new DataTable();
                                actionSupportSupplyDataTable.Locale = System.Globalization.CultureInfo.CurrentCulture;
                                actionSupportSupplyDataTable.Load(reader);
                                reader.Close();

                                return actionSupportSupplyDataTable;
                            }
                            catch (SqlException sqlExc)
                            {
                                new SqlDataExceptionHandler<Object>().Analyze(sqlExc, businessResult);
                                throw;
                            }
                        }
                    }
                    #endregion

                    #region PlotInfoLevel.PARC_APPRO_DAR_MAX_TRAITEMENT
                    else if (infoLevel == PlotActionSupportSupplyCalculatedPlotInfoLevel.PARC_APPRO_DAR_MAX_TRAITEMENT)
                    {

                        // Unlike the DAR branch, this one is keyed by supply and by the plot's
                        // crop rather than by action. The crop lookup's messages are merged before
                        // its nullable Value is used.
                        Lanlavik.Data.BusinessResult<Guid?> getPlotActionSupportSupplyCropIdBR = GetPlotCropId(supportId, cLocal);
                        businessResult.Merge(getPlotActionSupportSupplyCropIdBR);

                        // A null command from the helper means no query runs and the method
                        // returns null.
                        sqlCmd = GetMaxDARCommand(supplyId, getPlotActionSupportSupplyCropIdBR.Value, cLocal);

                        if (sqlCmd != null)
                        {
                            try
                            {
                                reader = sqlCmd.ExecuteReader(CommandBehavior.Default);
                                DataTable actionSupportSupplyDataTable = new DataTable();
                                actionSupportSupplyDataTable.Locale = System.Globalization.CultureInfo.CurrentCulture;
                                actionSupportSupplyDataTable.Load(reader);
                                reader.Close();

                                return actionSupportSupplyDataTable;
                            }
                            catch (SqlException sqlExc)
                            {
                                new SqlDataExceptionHandler<Object>().Analyze(sqlExc, businessResult);
                                throw;
                            }
                        }
                    }

                    #endregion

                    #region PlotInfoLevel.PARC_APPRO_LISTE_SUBSTANCES_ACTIVES_COMPOSITION
                    else if (infoLevel == PlotActionSupportSupplyCalculatedPlotInfoLevel.PARC_APPRO_LISTE_SUBSTANCES_ACTIVES_COMPOSITION
                             && !GuidHelper.IsNullOrEmpty(supplyId))
                    {
                        // Working values for one composition list. appendedActiveSubstanceNames
                        // records each name already printed, for the duplicate check in the loop.
                        decimal unitConversion = decimal.Zero;
                        decimal concentration = decimal.Zero;
                        string strParcApproListeSubstancesActivesComposition_singleRecord = "";
                        List<string> appendedActiveSubstanceNames = new List<string>();

                        // on récupère les compositions en tenant compte des approbations
                        // 1° => des éléments non verrouillés
                        // 2° => des substances actives rattachées aux éléments approuvés

                        sqlCommand = @"
									SELECT     
                                    (CASE PV.Supply.IsLocked
		                                WHEN 0 THEN PV.ActiveSubstance.Name
		                                ELSE ActiveSubstance_FromRef.Name 
	                                END) AS ActiveSubstanceName,   
                                     (CASE PV.Supply.IsLocked
		                                    WHEN 0 THEN PV.PhytoComposition.Concentration 
		                                    ELSE PhytoComposition_Ref.Concentration 
	                                    END) AS Concentration,
									ISNULL(" + SqlQueryService.GetResourceString("PV.Unit.SymbolResourceId") + @", PV.Unit.Symbol ) as UnitSymbol,
                                       PV.Unit.Conversion as UnitConversion
									FROM
                                    PV.Supply
                                    LEFT OUTER JOIN PV.Supply AS Supply_Ref ON (Supply_Ref.Id = PV.Supply.NationalSupplyId AND Supply_Ref.DomainId = @NationalDomainId)
									LEFT OUTER JOIN PV.PhytoComposition ON (PV.PhytoComposition.DomainId = PV.Supply.DomainId AND PV.PhytoComposition.PhytoId = PV.Supply.Id)
									LEFT OUTER JOIN PV.PhytoComposition AS PhytoComposition_Ref ON (PhytoComposition_Ref.DomainId = Supply_Ref.DomainId AND PhytoComposition_Ref.PhytoId = Supply_Ref.Id)
                                    LEFT OUTER JOIN PV.ActiveSubstance ON (PV.PhytoComposition.DomainId = PV.ActiveSubstance.DomainId AND PV.PhytoComposition.ActiveSubstanceId = PV.ActiveSubstance.Id ) 
                                    LEFT OUTER JOIN PV.ActiveSubstance AS ActiveSubstance_FromRef ON (ActiveSubstance_FromRef.DomainId = PhytoComposition_Ref.DomainId AND ActiveSubstance_FromRef.Id = PhytoComposition_Ref.ActiveSubstanceId AND (ActiveSubstance_FromRef.Id = PV.ActiveSubstance.NationalActiveSubstanceId OR PV.ActiveSubstance.NationalActiveSubstanceId IS NULL)) 
                                    INNER JOIN PV.Unit ON PV.Unit.Id = PV.Supply.UnitId
									WHERE
										PV.Supply.DomainId = @DomainId
                                    AND PV.Supply.Id = @SupplyId
                                    GROUP BY PV.Supply.IsLocked,PV.ActiveSubstance.Name,ActiveSubstance_FromRef.Name,PV.PhytoComposition.Concentration, PhytoComposition_Ref.Concentration,PV.Unit.Id,PV.Unit.Symbol,PV.Unit.SymbolResourceId,PV.Unit.Conversion
										ORDER BY PV.Supply.IsLocked,PV.ActiveSubstance.Name,ActiveSubstance_FromRef.Name,PV.PhytoComposition.Concentration, PhytoComposition_Ref.Concentration,PV.Unit.Id,PV.Unit.Symbol,PV.Unit.SymbolResourceId,PV.Unit.Conversion;
									";

                        // For an unlocked supply the name and concentration come from its own
                        // composition. For a locked one they come from the reference supply
                        // reached through NationalSupplyId in the national domain, where the
                        // reference substance must match the local substance's
                        // NationalActiveSubstanceId or that id must be null. The unit symbol
                        // prefers the translated resource and falls back to PV.Unit.Symbol. The
                        // ORDER BY fixes the order in which rows, and so the first concentration
                        // per name, are read.
                        sqlCmd = cLocal.CreateSqlCommand(sqlCommand);
                        sqlCmd.Parameters.Clear();

                        sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // @NationalDomainId is bound to the Lanlavik domain id, so the Supply_Ref
                        // and PhytoComposition_Ref joins look only in that domain.
                        sqlCmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("NationalDomainId"));
                        sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", supplyId));

                        try
                        {
                            // Rows are read one by one and folded into a single string instead of
                            // being loaded into a table.
                            reader = sqlCmd.ExecuteReader();

                            while (reader.Read())
                            {
                                // With the outer joins, a supply without composition still yields
                                // a row whose name is null. The blank check below skips such rows,
                                // so they add neither text nor separator.
                                strParcApproListeSubstancesActivesComposition_singleRecord = SqlQueryService.GetStringFromDataReader(reader, "ActiveSubstanceName");

                                // A name is appended only if that same name has not already been
                                // appended. Grouped rows repeating the same substance,
                                // such as one row per concentration, are therefore printed once.
                                // The first row read for a name supplies its concentration, so the
                                // ORDER BY decides which value wins.
                                if (!string.IsNullOrWhiteSpace(strParcApproListeSubstancesActivesComposition_singleRecord)
                                    && (!appendedActiveSubstanceNames.Contains(strParcApproListeSubstancesActivesComposition_singleRecord)))
                                {
                                    appendedActiveSubstanceNames.Add(strParcApproListeSubstancesActivesComposition_singleRecord);
                                    if (!String.IsNullOrEmpty(strParcApproListeSubstancesActivesComposition))
                                    {
                                        // A separator goes before every appended name except the
                                        // first, so the list never starts or ends with one.
                                        strParcApproListeSubstancesActivesComposition += filter.SeparatorField;
                                    }

                                    // Missing values read as zero, which sends the row to the
                                    // zero-concentration path below instead of failing.
                                    unitConversion = SqlQueryService.GetDecimalFromDataReaderOrDefault(reader, "UnitConversion", decimal.Zero);
                                    concentration = SqlQueryService.GetDecimalFromDataReaderOrDefault(reader, "Concentration", decimal.Zero);

                                    // The stored concentration is scaled by the supply unit's
                                    // conversion. For example, 0.2 with conversion 1000 becomes
                                    // 200. If either value is zero or negative, the printed
                                    // concentration is 0.
                                    if (concentration > decimal.Zero && unitConversion > decimal.Zero)
                                    {
                                        concentration = concentration * unitConversion;
                                    }
                                    else
                                    {
                                        concentration = decimal.Zero;
                                    }

                                    // Produces "name concentration g/symbol", with three decimals
                                    // in the current culture. For example, 200 with symbol L
                                    // prints "Name 200.000 g/L", or "Name 200,000 g/L" under a
                                    // culture with a decimal comma.
                                    strParcApproListeSubstancesActivesComposition += strParcApproListeSubstancesActivesComposition_singleRecord + " " + concentration.ToString("#0.000", CultureInfo.CurrentCulture) + " g/" + SqlQueryService.GetStringFromDataReader(reader, "UnitSymbol");
                                }
                            }
                            // The reader is closed before the result table is built; a
                            // SqlException thrown while reading goes to the catch below instead.
                            reader.Close();
                        }
                        catch (SqlException sqlExc)
                        {
                            new SqlDataExceptionHandler<Object>().Analyze(sqlExc, businessResult);
                            throw;
                        }

                        // The result is always one row with one string column, holding an empty
                        // string when no named substance was found.
                        DataTable actionSupportSupplyDataTable = new DataTable();
                        actionSupportSupplyDataTable.Locale = System.Globalization.CultureInfo.CurrentCulture;
                        actionSupportSupplyDataTable.Columns.Add("PARC_APPRO_LISTE_SUBSTANCES_ACTIVES_COMPOSITION", typeof(string));
                        actionSupportSupplyDataTable.Rows.Add(new object[] { strParcApproListeSubstancesActivesComposition });

                        return actionSupportSupplyDataTable;
                    }
                    #endregion

                    #region PlotInfoLevel.PARC_APPRO_LISTE_SUBSTANCES_ACTIVES_SIEX_CODES
                    else if (infoLevel == PlotActionSupportSupplyCalculatedPlotInfoLevel.PARC_APPRO_LISTE_SUBSTANCES_ACTIVES_SIEX_CODES
                             && !GuidHelper.IsNullOrEmpty(supplyId))
                    {
                        // on récupère les compositions en tenant compte des approbations
                        // 1° => des éléments non verrouillés
                        // 2° => des substances actives rattachées aux éléments approuvés

                        ActiveSubstanceLoader activeSubstanceLoader = new ActiveSubstanceLoader
                        {
                            Connect = cLocal
                        };

                        // The loader is given the local connection in its initializer, so its
                        // queries run inside this method's transaction scope. Its business result
                        // is merged into the caller's right after the call.
                        DataTable dt = activeSubstanceLoader.LoadSiexCodes(filter.SeparatorField, supplyId);
                        // remontée du state
                        businessResult.Merge(activeSubstanceLoader.BR);
                        return dt;
                    }
                    #endregion

                    #region PlotInfoLevel.PARC_APPRO_LISTE_SUBSTANCES_ACTIVES_QUANTITE
                    else if (infoLevel == PlotActionSupportSupplyCalculatedPlotInfoLevel.PARC_APPRO_LISTE_SUBSTANCES_ACTIVES_QUANTITE
                         && !GuidHelper.IsNullOrEmpty(supplyId))
                    {

                        // Working values for the quantity list. Unlike the composition list, there
                        // is no record of names already printed here.
                        decimal unitConversion = decimal.Zero;
                        decimal concentration = decimal.Zero;
                        decimal quantity = decimal.Zero;
                        string strParcApproListeSubstancesActivesQuantite_singleRecord = "";
                        decimal quantityUnitConvert = decimal.Zero;

                        // on récupère les compositions en tenant compte des approbations
                        // 1° => des éléments non verrouillés
                        // 2° => des substances actives rattachées aux éléments approuvés

                        sqlCommand = @"
									SELECT     
                                    (CASE PV.Supply.IsLocked
		                                WHEN 0 THEN PV.ActiveSubstance.Name
		                                ELSE ActiveSubstance_FromRef.Name 
	                                END) AS ActiveSubstanceName,   
                                    (CASE PV.Supply.IsLocked
		                                    WHEN 0 THEN PV.PhytoComposition.Concentration 
		                                    ELSE PhytoComposition_Ref.Concentration 
	                                    END) AS Concentration,
									ISNULL(" + SqlQueryService.GetResourceString("PV.Unit.SymbolResourceId") + @", PV.Unit.Symbol ) as UnitSymbol,
                                    PV.Unit.Conversion as UnitConversion, ";

                        // With a farm, the quantities of every matching support on that farm's
                        // plots are summed into one value per group. Without one, each raw
                        // quantity is selected and later added to the grouping columns.
                        if (!GuidHelper.IsNullOrEmpty(filter.FarmId))
                        {
                            sqlCommand += " SUM(PV.ActionSupport_Supply.Quantity) ";
                        }
                        else
                        {
                            sqlCommand += " PV.ActionSupport_Supply.Quantity ";
                        }

                        // The ActionSupport_Supply join is limited to the filter's action. Its ON
                        // clause is left open so the optional support condition can be inserted
                        // before the domain condition closes it.
                        sqlCommand += @"AS Quantity      
                                    FROM PV.Supply
                                    INNER JOIN PV.ActionSupport_Supply ON (PV.Supply.Id = PV.ActionSupport_Supply.SupplyId AND PV.ActionSupport_Supply.ActionId = @ActionId";

                        // Without a support, every support the action used with this supply
                        // contributes rows.
                        if (!GuidHelper.IsNullOrEmpty(supportId))
                        {
                            sqlCommand += " AND PV.ActionSupport_Supply.SupportId = @SupportId";
                        }

                        // Closes the ActionSupport_Supply join with the domain match, then adds
                        // the same local and reference composition joins as the composition query.
                        sqlCommand += @" AND PV.Supply.DomainId = PV.ActionSupport_Supply.DomainId)
                                    LEFT OUTER JOIN PV.Supply AS Supply_Ref ON (Supply_Ref.Id = PV.Supply.NationalSupplyId AND Supply_Ref.DomainId = @NationalDomainId)
									LEFT OUTER JOIN PV.PhytoComposition ON (PV.PhytoComposition.DomainId = PV.Supply.DomainId AND PV.PhytoComposition.PhytoId = PV.Supply.Id)
									LEFT OUTER JOIN PV.PhytoComposition AS PhytoComposition_Ref ON (PhytoComposition_Ref.DomainId = Supply_Ref.DomainId AND PhytoComposition_Ref.PhytoId = Supply_Ref.Id)
                                    LEFT OUTER JOIN PV.ActiveSubstance ON (PV.PhytoComposition.DomainId = PV.ActiveSubstance.DomainId AND PV.PhytoComposition.ActiveSubstanceId = PV.ActiveSubstance.Id ) ";

                        // When the filter carries a national supply id, the reference substance
                        // join becomes inner. Rows whose composition has no matching reference
                        // substance are then dropped instead of kept with null reference columns.
                        if (!GuidHelper.IsNullOrEmpty(filter.NationalSupplyId))
                        {
                            sqlCommand += @" INNER JOIN PV.ActiveSubstance AS ActiveSubstance_FromRef ON (ActiveSubstance_FromRef.DomainId = PhytoComposition_Ref.DomainId AND ActiveSubstance_FromRef.Id = PhytoComposition_Ref.ActiveSubstanceId AND (ActiveSubstance_FromRef.Id = PV.ActiveSubstance.NationalActiveSubstanceId OR PV.ActiveSubstance.NationalActiveSubstanceId IS NULL)) ";
                        }
                        else
                        {
                            sqlCommand += @" LEFT OUTER JOIN PV.ActiveSubstance AS ActiveSubstance_FromRef ON (ActiveSubstance_FromRef.DomainId = PhytoComposition_Ref.DomainId AND ActiveSubstance_FromRef.Id = PhytoComposition_Ref.ActiveSubstanceId AND (ActiveSubstance_FromRef.Id = PV.ActiveSubstance.NationalActiveSubstanceId OR PV.ActiveSubstance.NationalActiveSubstanceId IS NULL)) ";
                        }

                        if (!GuidHelper.IsNullOrEmpty(filter.FarmId))
                        {
                            // The plot join exists only to reach Plot.FarmId for the farm
                            // condition added to the WHERE clause below.
                            sqlCommand += @" INNER JOIN PV.Plot ON Plot.SupportId = PV.ActionSupport_Supply.SupportId AND Plot.DomainId = PV.ActionSupport_Supply.DomainId ";
                        }

                        // The text ends with a space, so the GROUP BY appended later does not run
                        // into the last condition.
                        sqlCommand += @"   INNER JOIN PV.Unit ON PV.Unit.Id = PV.Supply.UnitId
									        WHERE
									        PV.Supply.DomainId = @DomainId
                                        AND
                                            PV.Supply.Id = @SupplyId ";

                        if (!GuidHelper.IsNullOrEmpty(filter.FarmId))
                        {
                            sqlCommand += @" AND PV.Plot.FarmId = @FarmId ";
                        }
                        // The same column list serves as both GROUP BY and ORDER BY. Without a
                        // farm, Quantity must be grouped because it is selected raw, so each
                        // distinct quantity stays a separate row. With a farm it is aggregated by
                        // SUM and cannot appear there. The ORDER BY then appends the Quantity
                        // alias.
                        string groupCommand = "PV.Supply.IsLocked, PV.ActiveSubstance.Name,ActiveSubstance_FromRef.Name,PV.PhytoComposition.Concentration, PhytoComposition_Ref.Concentration,PV.Unit.Id,PV.Unit.Symbol,PV.Unit.SymbolResourceId,PV.Unit.Conversion";
                        if (GuidHelper.IsNullOrEmpty(filter.FarmId))
                        {
                            groupCommand += ", PV.ActionSupport_Supply.Quantity";
                        }
                        sqlCommand += "GROUP BY " + groupCommand + " ORDER BY " + groupCommand + ", Quantity ;";

                        sqlCmd = cLocal.CreateSqlCommand(sqlCommand);
                        sqlCmd.Parameters.Clear();

                        // The parameters mirror the optional text: @SupportId only when a support
                        // is given, and @FarmId only with the farm join and condition.
                        sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        sqlCmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@NationalDomainId"));
                        sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", supplyId));
                        sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));

                        if (!GuidHelper.IsNullOrEmpty(supportId))
                        {
                            sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupportId", supportId));
                        }

                        if (!GuidHelper.IsNullOrEmpty(filter.FarmId))
                        {
                            sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", (Guid)filter.FarmId));
                        }
                        try
                        {
                            reader = sqlCmd.ExecuteReader();

                            while (reader.Read())
                            {
                                // Every non-blank name is appended, so a substance can appear once
                                // per grouped row, for instance once per distinct quantity when no
                                // farm is given.
                                strParcApproListeSubstancesActivesQuantite_singleRecord = SqlQueryService.GetStringFromDataReader(reader, "ActiveSubstanceName");

                                if (!string.IsNullOrWhiteSpace(strParcApproListeSubstancesActivesQuantite_singleRecord))
                                {
                                    if (!String.IsNullOrEmpty(strParcApproListeSubstancesActivesQuantite))
                                    {
                                        // This list is joined with a fixed ", " and ignores
                                        // filter.SeparatorField.
                                        strParcApproListeSubstancesActivesQuantite += ", ";
                                    }

                                    unitConversion = SqlQueryService.GetDecimalFromDataReaderOrDefault(reader, "UnitConversion", decimal.Zero);
                                    concentration = SqlQueryService.GetDecimalFromDataReaderOrDefault(reader, "Concentration", decimal.Zero);
                                    // Quantity holds the SUM in farm mode and the raw row value
                                    // otherwise.
                                    quantity = SqlQueryService.GetDecimalFromDataReaderOrDefault(reader, "Quantity", decimal.Zero);

                                    if (quantity > decimal.Zero && unitConversion > decimal.Zero)
                                    {
                                        // The stored quantity is divided by the supply unit's
                                        // conversion and the concentration is multiplied by it, as
                                        // in the composition list. For example, with quantity 2000,
                                        // conversion 1000 and concentration 0.5, this gives
                                        // (2000 / 1000) * (0.5 * 1000) = 1000, printed as
                                        // "1000.00 g". A zero or missing
                                        // quantity or conversion prints 0.00 instead of dividing
                                        // by zero.
                                        quantity = (quantity / unitConversion) * (concentration * unitConversion);
                                    }
                                    else
                                    {
                                        quantity = decimal.Zero;
                                    }
                                    // Each entry reads "name quantity g" with two decimals in the
                                    // current culture, after the computation above.
                                    strParcApproListeSubstancesActivesQuantite += strParcApproListeSubstancesActivesQuantite_singleRecord + " " + quantity.ToString("#0.00", CultureInfo.CurrentCulture) + " g";
                                }
                            }
                            reader.Close();
                        }
                        catch (SqlException sqlExc)
                        {
                            new SqlDataExceptionHandler<Object>().Analyze(sqlExc, businessResult);
                            throw;
                        }

                        // One row and one string column, empty when no named substance was read.
                        DataTable actionSupportSupplyDataTable = new DataTable();
                        actionSupportSupplyDataTable.Locale = System.Globalization.CultureInfo.CurrentCulture;
                        actionSupportSupplyDataTable.Columns.Add("PARC_APPRO_LISTE_SUBSTANCES_ACTIVES_QUANTITE", typeof(string));
                        actionSupportSupplyDataTable.Rows.Add(new object[] { strParcApproListeSubstancesActivesQuantite });

                        return actionSupportSupplyDataTable;
                    }
                    #endregion

                    #region PlotInfoLevel.MaxTreatNumber
                    else if (infoLevel == PlotActionSupportSupplyCalculatedPlotInfoLevel.MaxTreatNumber)
                    {
                        // The supports are wrapped in a list for the service. Unlike the Category
                        // and ZNT branches, this lookup goes through a service instance and by
                        // supports rather than by a list of actions.
                        List<System.Guid> supportIds = new List<System.Guid>();
                        supportIds.Add(supportId);


                        Dictionary<Guid, List<Guid>> approvedPhytoUseIdsByActionIds = new Dictionary<Guid, List<Guid>>();
                        List<Guid> approvedPhytoUseIdsList = new List<Guid>();

                        PhytoDiagnosisManagerService phytoDiagnosisManagerServ = new PhytoDiagnosisManagerService();
                        // The service fills the dictionary keyed by action id and the flat list.
                        // Only the dictionary entry for this action is used below.
                        phytoDiagnosisManagerServ.GetApprovedPhytoUseIdsBySupportIds(actionId, supportIds, approvedPhytoUseIdsByActionIds, approvedPhytoUseIdsList, cLocal);

                        if (approvedPhytoUseIdsByActionIds != null && approvedPhytoUseIdsByActionIds.ContainsKey(actionId))
                        {
                            List<Guid> approvedPhytoUseChecksIds;
                            approvedPhytoUseIdsByActionIds.TryGetValue(actionId, out approvedPhytoUseChecksIds);

                            // seulement s'il y a des utilisations
                            if (approvedPhytoUseChecksIds.Count > 0)
                            {
                                // comme l'intrant passage en parametre est un Phyto,
                                // on sait qu'il y aura un seul champ retourné
                                sqlCommand = @"SELECT 
													PV.PhytoUse.ApplicationMaxNumber
												FROM
													PV.PhytoUse
												WHERE
													PV.PhytoUse.DomainId = @DomainId
													AND
													PV.PhytoUse.PhytoSupplyId = @SupplyId
													AND
													PV.PhytoUse.Id IN (Select Id FROM @PhytoUseIds) ;";
                                // Returns the maximum application number of each approved use of
                                // the supply. There is no aggregation, so several approved uses
                                // give several rows.
                                sqlCmd = cLocal.CreateSqlCommand(sqlCommand);
                                sqlCmd.Parameters.Clear();

                                sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", supplyId));
                                sqlCmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PhytoUseIds", approvedPhytoUseChecksIds));

                                try
                                {
                                    reader = sqlCmd.ExecuteReader(CommandBehavior.Default);
                                    DataTable phytoUsesNumberDataTable = new DataTable();
                                    phytoUsesNumberDataTable.Locale = System.Globalization.CultureInfo.CurrentCulture;
                                    phytoUsesNumberDataTable.Load(reader);
                                    reader.Close();

                                    return phytoUsesNumberDataTable;
                                }
                                catch (SqlException sqlExc)
                                {
                                    new SqlDataExceptionHandler<Object>().Analyze(sqlExc, businessResult);
                                    throw;
                                }
                            }
                        }
                    }
                    #endregion

                    #region PlotInfoLevel.LOT
                    else if (infoLevel == PlotActionSupportSupplyCalculatedPlotInfoLevel.LOT
                             && !GuidHelper.IsNullOrEmpty(supplyId) && !GuidHelper.IsNullOrEmpty(actionId))
                    {
                        // Liste des numéros de lot associés aux supplies

                        List<string> batchNumberList = new List<string>();

                        // Reads the codes of the batch numbers linked to this action and supply.
                        // The join also matches on SupplyId and DomainId, and the rows are sorted
                        // by code.
                        sqlCommand = @"
									SELECT  SBN.Code AS Code 
									FROM PV.ActionSupply_SupplyBatchNumber ASBN
                                INNER JOIN PV.SupplyBatchNumber SBN ON ASBN.SupplyBatchNumberId = SBN.Id AND ASBN.SupplyId = SBN.SupplyId AND ASBN.DomainId = SBN.DomainId 
									WHERE ASBN.DomainId = @DomainId AND ASBN.SupplyId = @SupplyId AND ASBN.ActionId = @ActionId
                                ORDER BY Code ;";

                        sqlCmd = cLocal.CreateSqlCommand(sqlCommand);
                        sqlCmd.Parameters.Clear();

                        sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", supplyId));
                        sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));

                        try
                        {
                            reader = sqlCmd.ExecuteReader();

                            while (reader.Read())
                            {
                                batchNumberList.Add(SqlQueryService.GetStringFromDataReader(reader, "Code"));
                            }
                            reader.Close();
                            // The codes are joined with ";". For example, codes A1 and B2 give
                            // "A1;B2", and no linked batch gives an empty string.
                            batchNumberListString = string.Join(";", batchNumberList);
                        }
                        catch (SqlException sqlExc)
                        {
                            new SqlDataExceptionHandler<Object>().Analyze(sqlExc, businessResult);
                            throw;
                        }
                        DataTable actionSupportSupplyDataTable = new DataTable();
                        actionSupportSupplyDataTable.Locale = System.Globalization.CultureInfo.CurrentCulture;
                        // The column name comes from BatchNumberListField, so readers of this
                        // table should use that member instead of a literal.
                        actionSupportSupplyDataTable.Columns.Add(BatchNumberListField, typeof(string));
                        actionSupportSupplyDataTable.Rows.Add(new object[] { batchNumberListString });

                        return actionSupportSupplyDataTable;
                    }
                    #endregion

                    #region PlotInfoLevel.DATE_APPRO
                    else if (infoLevel == PlotActionSupportSupplyCalculatedPlotInfoLevel.DATE_APPRO
                        && !GuidHelper.IsNullOrEmpty(supplyId) && !GuidHelper.IsNullOrEmpty(actionId))
                    {

                        // on regarde d'abord si la requête doit être selectivement appliquées (=> sur le bon fournisseur ET date la plus ancienne)
                        // ou suffisamment globale pour renvoyer qu'une date (partie qui vérifie si une seule SupplyBatchnumber a été utilisée pour le supply et action en cours)
                        short selectiveQueryNeeded = 0;

                        // test state

                        string sqlStateCommand = @" SELECT
                                                                        COUNT(SupplyBatchNumberId)
                                                                    FROM
                                                                        PV.ActionSupply_SupplyBatchNumber
													WHERE
                                                                        DomainId = @DomainId
                                                                        AND
                                                                        SupplyId = @SupplyId
                                                                        AND
                                                                        ActionId = @ActionId ";

                        // Counts how many batch numbers are linked to this action and supply. The
                        // answer decides whether a single entry date can be reported at all.
                        sqlCmd = cLocal.CreateSqlCommand(sqlStateCommand);
                        sqlCmd.Parameters.Clear();

                        sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", supplyId));
                        sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));

                        try
                        {
                            // COUNT comes back as an int. More than one linked batch means no
                            // single date applies; 0 or 1 lets the date query run.
                            if ((int)sqlCmd.ExecuteScalar() > 1)
                            {
                                selectiveQueryNeeded = 1;
                            }
                        }
                        catch (SqlException sqlExc)
                        {
                            new SqlDataExceptionHandler<Object>().Analyze(sqlExc, businessResult);
                            throw;
                        }

                        // With several batches the date stays null, so the row carries no date.
                        if (selectiveQueryNeeded == 1)
                        {
                            // si besoin de requete selective, on s'assure que la date sera à null
                            entryDate = null;
                        }
                        else
                        {
                            // requete sur dates du lot ayant permis de faire l'approvisionnement
                            sqlCommand =
                                @" SELECT TOP 1
                                                SE.EntryDate
									            FROM
                                                PV.ActionSupply_SupplyBatchNumber ASBN
                                                INNER JOIN PV.SupplyBatchNumber SBN ON ASBN.SupplyBatchNumberId = SBN.Id AND ASBN.SupplyId = SBN.SupplyId AND ASBN.DomainId = SBN.DomainId
                                                INNER JOIN PV.ItemSupplyEntry_SupplyBatchNumber ISESBN ON ISESBN.SupplyBatchNumberId = SBN.Id AND ISESBN.DomainId = SBN.DomainId
                                                INNER JOIN PV.ItemSupplyEntry ISE ON ISE.Id = ISESBN.ItemSupplyEntryId AND ISE.DomainId = ISESBN.DomainId
                                                INNER JOIN PV.SupplyEntry SE ON SE.Id = ISE.SupplyEntryId AND SE.DomainId = ISE.DomainId
									            WHERE
                                                ASBN.DomainId = @DomainId
                                                AND
                                                ASBN.SupplyId = @SupplyId
                                                AND
                                                ASBN.ActionId = @ActionId
                                                AND
                                                SE.FarmId IN (SELECT PV.Plot.FarmId
                                                              FROM
                                                                    PV.Action
                                                                    INNER JOIN PV.ActionSupport ON (PV.ActionSupport.DomainId = PV.Action.DomainId AND PV.ActionSupport.ActionId = PV.Action.Id)
                                                                    INNER JOIN PV.Plot ON (PV.Plot.DomainId = PV.ActionSupport.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId)
                                                              WHERE
                                                                    PV.Action.DomainId = @DomainId
                                                                    AND
                                                                    PV.Action.Id = @ActionId
                                                            )
                                            ORDER BY SE.EntryDate ;";

                            // Takes the earliest supply entry date among the entries holding the
                            // linked batch, limited to entries on the farms of the plots this
                            // action touches. With no linked batch the joins return nothing and
                            // entryDate stays null.
                            sqlCmd = cLocal.CreateSqlCommand(sqlCommand);
                            sqlCmd.Parameters.Clear();

                            sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", supplyId));
                            sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));

                            try
                            {
                                reader = sqlCmd.ExecuteReader();

                                while (reader.Read())
                                {
                                    // TOP 1 means the loop runs at most once. The date is read
                                    // with DateTimeKind.Unspecified, so no time-zone conversion is
                                    // implied.
                                    entryDate = SqlQueryService.GetDateFromDataReader(reader, "EntryDate", DateTimeKind.Unspecified);
                                }
                                reader.Close();
                            }
                            catch (SqlException sqlExc)
                            {
                                new SqlDataExceptionHandler<Object>().Analyze(sqlExc, businessResult);
                                throw;
                            }
                        }


                        DataTable actionSupportSupplyDataTable = new DataTable();
                        actionSupportSupplyDataTable.Locale = System.Globalization.CultureInfo.CurrentCulture;
                        // The column is typed DateTime. When entryDate is null the row is added
                        // without a date value.
                        actionSupportSupplyDataTable.Columns.Add("PARC_APPRO_DATE_LISTE_NUMEROS_LOT", typeof(DateTime));
                        actionSupportSupplyDataTable.Rows.Add(new object[] { entryDate });
                        return actionSupportSupplyDataTable;
                    }
                    #endregion

                    #region PlotInfoLevel.SUPPLIER_BATCH_NUMBERS
                    else if (infoLevel == PlotActionSupportSupplyCalculatedPlotInfoLevel.SUPPLIER_BATCH_NUMBERS
                        && !GuidHelper.IsNullOrEmpty(supplyId) && !GuidHelper.IsNullOrEmpty(actionId))
                    {

                        // on regarde d'abord si la requête doit être selectivement appliquées (=> sur le bon fournisseur ET date la plus ancienne)
                        // ou suffisamment globale pour renvoyer qu'un fournisseur (partie qui vérifie si une seule SupplyBatchnumber a été utilisée pour le supply et action en cours)
                        // on envoie la chaîne vide si la requête devra s'appliquer de façon sélective (seules date appro est rempli dans ce cas)
                        short selectiveQueryNeeded = 0;

                        // test state

                        string sqlStateCommand = @" SELECT
                                                                        COUNT(SupplyBatchNumberId)
                                                                    FROM
                                                                        PV.ActionSupply_SupplyBatchNumber
													WHERE
                                                                        DomainId = @DomainId
                                                                        AND
                                                                        SupplyId = @SupplyId
                                                                        AND
                                                                        ActionId = @ActionId ";

                        // Same batch count as in DATE_APPRO, and with the same threshold: more
                        // than one batch leaves the supplier empty.
                        sqlCmd = cLocal.CreateSqlCommand(sqlStateCommand);
                        sqlCmd.Parameters.Clear();

                        sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", supplyId));
                        sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));

                        try
                        {
                            if ((int)sqlCmd.ExecuteScalar() > 1)
                            {
                                selectiveQueryNeeded = 1;
                            }
                        }
                        catch (SqlException sqlExc)
                        {
                            new SqlDataExceptionHandler<Object>().Analyze(sqlExc, businessResult);
                            throw;
                        }

                        // With several batches the supplier stays an empty string, so the column
                        // is printed blank.
                        if (selectiveQueryNeeded == 1)
                        {
                            // si besoin de requete selective, on s'assure que le nom du fournisseur sera vide
                            supplier = string.Empty;
                        }
                        else
                        {
                            // requete sur le fournisseur du lot ayant permis de faire l'approvisionnement
                            sqlCommand =
                                @" SELECT TOP 1
                                                PV.Third.Name
									            FROM
                                                PV.ActionSupply_SupplyBatchNumber ASBN
                                                INNER JOIN PV.SupplyBatchNumber SBN ON ASBN.SupplyBatchNumberId = SBN.Id AND ASBN.SupplyId = SBN.SupplyId AND ASBN.DomainId = SBN.DomainId
                                                INNER JOIN PV.ItemSupplyEntry_SupplyBatchNumber ISESBN ON ISESBN.SupplyBatchNumberId = SBN.Id AND ISESBN.DomainId = SBN.DomainId
                                                INNER JOIN PV.ItemSupplyEntry ISE ON ISE.Id = ISESBN.ItemSupplyEntryId AND ISE.DomainId = ISESBN.DomainId
                                                INNER JOIN PV.SupplyEntry SE ON SE.Id = ISE.SupplyEntryId AND SE.DomainId = ISE.DomainId
                                                LEFT OUTER JOIN PV.Third ON PV.Third.Id = SE.ThirdId AND PV.Third.DomainId = SE.DomainId
									            WHERE
                                                ASBN.DomainId = @DomainId
                                                AND
                                                ASBN.SupplyId = @SupplyId
                                                AND
                                                ASBN.ActionId = @ActionId
                                                AND
                                                SE.FarmId IN (SELECT PV.Plot.FarmId
                                                              FROM
                                                                    PV.Action
                                                                    INNER JOIN PV.ActionSupport ON (PV.ActionSupport.DomainId = PV.Action.DomainId AND PV.ActionSupport.ActionId = PV.Action.Id)
                                                                    INNER JOIN PV.Plot ON (PV.Plot.DomainId = PV.ActionSupport.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId)
                                                              WHERE
                                                                    PV.Action.DomainId = @DomainId
                                                                    AND
                                                                    PV.Action.Id = @ActionId
                                                            )
                                            ORDER BY SE.EntryDate ;";

                            // Takes the supplier (third party) of the earliest matching supply
                            // entry for the linked batch, on the farms of the action's plots. The
                            // third-party join is outer, so an entry without a third party still
                            // returns a row, with a null name.
                            sqlCmd = cLocal.CreateSqlCommand(sqlCommand);
                            sqlCmd.Parameters.Clear();

                            sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", supplyId));
                            sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));

                            try
                            {
                                reader = sqlCmd.ExecuteReader();

                                while (reader.Read())
                                {
                                    // TOP 1 limits this loop to a single iteration, so the
                                    // supplier is the one from the earliest entry.
                                    supplier = SqlQueryService.GetStringFromDataReader(reader, "Name");
                                }
                                reader.Close();
                            }
                            catch (SqlException sqlExc)
                            {
                                new SqlDataExceptionHandler<Object>().Analyze(sqlExc, businessResult);
                                throw;
                            }
                        }

                        DataTable actionSupportSupplyDataTable = new DataTable();
                        actionSupportSupplyDataTable.Locale = System.Globalization.CultureInfo.CurrentCulture;
                        // One row with the supplier name, or an empty string when no batch or
                        // entry matched.
                        actionSupportSupplyDataTable.Columns.Add("PARC_APPRO_FOURNISSEUR_LISTE_NUMEROS_LOT", typeof(string));
                        actionSupportSupplyDataTable.Rows.Add(new object[] { supplier });
                        return actionSupportSupplyDataTable;
                    }
                    #endregion

                    #region PlotInfoLevel.PARC_APPRO_EAMU
                    else if (infoLevel == PlotActionSupportSupplyCalculatedPlotInfoLevel.PARC_APPRO_EAMU)
                    {
                        // The EAMU command helper takes a list of supports, so the one support is
                        // wrapped. A null command ends in the method's null return.
                        List<System.Guid> supportIds = new List<System.Guid>();
                        supportIds.Add(supportId);
                        sqlCmd = GetEAMUNumberCommand(actionId, supplyId, supportIds, cLocal);

                        if (sqlCmd != null)
                        {
                            try
                            {
                                reader = sqlCmd.ExecuteReader(CommandBehavior.Default);
                                DataTable actionSupportSupplyDataTable = new DataTable();
                                actionSupportSupplyDataTable.Locale = System.Globalization.CultureInfo.CurrentCulture;
                                actionSupportSupplyDataTable.Load(reader);
                                reader.Close();

                                return actionSupportSupplyDataTable;
                            }
                            catch (SqlException sqlExc)
                            {
                                new SqlDataExceptionHandler<Object>().Analyze(sqlExc, businessResult);
                                throw;
                            }
                        }
                    }
                    #endregion

                    #region PlotInfoLevel.PARC_APPRO_DVP
                    else if (infoLevel == PlotActionSupportSupplyCalculatedPlotInfoLevel.PARC_APPRO_DVP)
                    {
                        // Same pattern for the DVP helper: one-element support list, and null when
                        // the helper builds no command.
                        List<System.Guid> supportIds = new List<System.Guid>();
                        supportIds.Add(supportId);
                        sqlCmd = GetDVPCommand(actionId, supplyId, supportIds, cLocal);

                        if (sqlCmd != null)
                        {
                            try
                            {
                                reader = sqlCmd.ExecuteReader(CommandBehavior.Default);
                                DataTable actionSupportSupplyDataTable = new DataTable();
                                actionSupportSupplyDataTable.Locale = System.Globalization.CultureInfo.CurrentCulture;
                                actionSupportSupplyDataTable.Load(reader);
                                reader.Close();

                                return actionSupportSupplyDataTable;
                            }
                            catch (SqlException sqlExc)
                            {
                                new SqlDataExceptionHandler<Object>().Analyze(sqlExc, businessResult);
                                throw;
                            }
                        }
                    }
                    #endregion

                    #region PlotInfoLevel.FABRICANT
                    else if (infoLevel == PlotActionSupportSupplyCalculatedPlotInfoLevel.FABRICANT)
                    {
                        // The manufacturer helper takes the single support id directly, not a
                        // list; a null command again leads to the null return.
                        sqlCmd = GetFertiSupplierCommand(actionId, supplyId, supportId, cLocal);
                        if (sqlCmd != null)
                        {
                            try
                            {
                                reader = sqlCmd.ExecuteReader(CommandBehavior.Default);
                                DataTable actionSupportSupplyDataTable = new DataTable();
                                actionSupportSupplyDataTable.Locale = System.Globalization.CultureInfo.CurrentCulture;
                                actionSupportSupplyDataTable.Load(reader);
                                reader.Close();

                                return actionSupportSupplyDataTable;
                            }
                            catch (SqlException sqlExc)
                            {
                                new SqlDataExceptionHandler<Object>().Analyze(sqlExc, businessResult);
                                throw;
                            }
                        }
                    }
                    #endregion

                    #region PlotInfoLevel.POSSIBLE_HARVEST_DATE
                    else if (infoLevel == PlotActionSupportSupplyCalculatedPlotInfoLevel.POSSIBLE_HARVEST_DATE)
                    {
                        // The harvest-date command depends only on the action; supply and support
                        // are not passed.
                        sqlCmd = GetPossibleHarvestDateCommand(actionId, cLocal);
                        if (sqlCmd != null)
                        {
                            try
                            {
                                reader = sqlCmd.ExecuteReader(CommandBehavior.Default);
                                DataTable actionSupportSupplyDataTable = new DataTable();
                                actionSupportSupplyDataTable.Locale = System.Globalization.CultureInfo.CurrentCulture;
                                actionSupportSupplyDataTable.Load(reader);
                                reader.Close();

                                return actionSupportSupplyDataTable;
                            }
                            catch (SqlException sqlExc)
                            {
                                new SqlDataExceptionHandler<Object>().Analyze(sqlExc, businessResult);
                                throw;
                            }
                        }
                    }
                    #endregion

                }
                catch (SqlException sqlExc)
                {
                    // Catches SqlExceptions thrown outside the inner try blocks, such as those
                    // from the helper calls. It also receives those rethrown by the inner
                    // handlers, which then go through Analyze a second time on the same
                    // businessResult.
                    new SqlDataExceptionHandler<Object>().Analyze(sqlExc, businessResult);
                    throw;
                }
                finally
                {
                    // Runs on every exit from the try, including returns and rethrown errors. The
                    // local connection is handed back first, and then the scope is marked complete
                    // before the using block disposes it.
                    DalHelper.DisposeConnectLocal(cLocal, connect);
                    tsLocal.Complete();
                }
            }
            // Reached only when no branch returned: an unmatched level, a failed id guard, no
            // approved uses, or a null helper command.
            return null;
        }
    }
}
