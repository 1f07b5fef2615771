/*
 * Reads plot and cadastral-plot data from SQL Server. One private helper sums TFI values over a
 * set of segment codes for a support. Two loaders return open data readers over the
 * Plot_CadastralPlot link table. The first is keyed by one plot and a list of cadastral plots, the
 * second by one cadastral plot and a list of plots. Every method appends optional predicates to a
 * fixed query and adds a parameter only under the same condition, so the SQL text and the
 * parameter set must always change together. The loaders open their reader with
 * CommandBehavior.CloseConnection, so the caller owns the reader, and disposing it also closes the
 * connection.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.Data.SqlClient;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Tfi;
using System.Data;
using System.Globalization;
using Lanlavik.PV.Common;
using Microsoft.Data.SqlClient;
using Action = Lanlavik.PV.Common.Action.Action;
using ActionStatuses = Lanlavik.PV.Common.Action.ActionStatuses;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Engine.Printing.DalFilters;
using CadastralPlot = Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot;

namespace Lanlavik.PV.Engine.DataAccess;

public partial class DataAccessDalService
{
    /// <summary>
    /// Sums ComputedValue over every TFI row whose segment code is in segmentCodes. Rows count only
    /// if their action is Applied, their supply is not Admixture, their warning code is null or
    /// differs from excludedWarningCode, and the plot matches the support. tfiIncomplete is set to
    /// 1 if any counted row has a null value or the Impossible computed state. With no segment
    /// codes or no matching rows, the method returns 0 and tfiIncomplete stays 0.
    /// </summary>
    private static decimal ComputeTfi(ConnectBase connect, BusinessResult businessResult, Guid? harvestYearId, int pvPlotKindId, Guid plotId, Guid supportId, string excludedWarningCode, out int tfiIncomplete, params string[] segmentCodes)
    {
        var tfiComputedValue = default(decimal);
        tfiIncomplete = 0;

        // A separate result is kept so that only this query's outcome decides whether the session
        // completes. It is merged into the caller's businessResult after the session is disposed.
        var result = new BusinessResult();
        using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
        {
            // The closing parentheses depend on pvPlotKindId. For Estate, the appended OR branch
            // closes both the inner group and the outer one, and it also matches plots whose
            // MainPlotId is @PlotId and whose kind is @PVPlotKindId. For any other kind, " ) "
            // only closes the outer group, leaving just the SupportId test. The harvest-year
            // predicate is added only for a non-empty harvestYearId.
            var sCommand = "" +
                                    "SELECT ASST.ComputedValue AS TFI_VALUE" +
                                    $@", ASST.TfiComputedStateId AS TFI_COMPUTED_STATE_ID
                                    FROM @SegmentCodeTable SCT
								    INNER JOIN  PV.ActionSupportSupplyTfi ASST ON ASST.DomainId = SCT.DomainId AND ASST.SegmentCode = SCT.Value
									INNER JOIN PV.Plot P ON ASST.DomainId = P.DomainId AND ASST.SupportId = P.SupportId
                                    INNER JOIN PV.Supply AS S ON ASST.DomainId = S.DomainId AND ASST.SupplyId = S.Id
                                    INNER JOIN PV.Action A ON ASST.DomainId = A.DomainId AND ASST.ActionId = A.Id
								    WHERE ASST.DomainId = @DomainId
                                    AND S.SupplyKindId <> @AdmixtureSupplyKindId
                                    AND (ASST.WarningCode IS NULL OR ASST.WarningCode <> @WarningCode) "
                                    + (GuidHelper.IsNullOrEmpty(harvestYearId) ? "" : " AND P.HarvestYearId = @HarvestYearId ")
                                    + $@"   AND
										A.ActionStatusId = @ActionStatusId
										AND
										((P.SupportId = @SupportId) "
										+ (pvPlotKindId == (int)Common.Parcels.Plot.PVPlotKinds.Estate ? " OR (P.DomainId = @DomainId AND (P.MainPlotId = @PlotId AND P.PVPlotKindId = @PVPlotKindId)))" : " ) ");

            using DataAccessCommand cmd = session.CreateSqlCommand(sCommand);

            // Each row pairs the current domain id with one segment code, and the query joins on
            // both columns. A segment code that appears twice in segmentCodes yields two table
            // rows, so its matching TFI values are summed twice.
            var segmentCodesTable = new DataAccessTableParameterDomainString("@SegmentCodeTable");
            foreach (var segmentCode in segmentCodes)
            {
                segmentCodesTable.AddLine(SqlQueryService.GetCurrentDomainId(), segmentCode);
            }
            cmd.SetParam(segmentCodesTable);
            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@WarningCode", excludedWarningCode, false));
            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupportId", supportId));
            cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", GetActionStatusesId(ActionStatuses.Applied)));
            // The Parcel kind id is obtained by parsing the enum's string value as an invariant
            // integer. It is referenced only by the Estate branch of the query, but it is added
            // for every call.
            cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(Common.Parcels.Plot.PVPlotKinds.Parcel), CultureInfo.InvariantCulture)));
            cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@AdmixtureSupplyKindId", Convert.ToInt32(SupplyKinds.Admixture, CultureInfo.InvariantCulture)));
            // @PlotId is added under exactly the same Estate condition that put it into the SQL
            // text; the two tests must stay identical.
            if (pvPlotKindId == (int)Common.Parcels.Plot.PVPlotKinds.Estate)
							cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId));
            // Mirrors the harvest-year predicate appended to the query text.
            if (!GuidHelper.IsNullOrEmpty(harvestYearId))
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId.Value));

            using (var dr = cmd.ExecuteReader())
            {
                while (dr.Read())
                {
                    // TFI_VALUE may be null, but TFI_COMPUTED_STATE_ID is read as a non-nullable
                    // int.
                    var tfiValue = dr.GetNullableDecimalFromDataReader("TFI_VALUE");
                    var tfiComputedState = dr.GetInt32FromDataReader("TFI_COMPUTED_STATE_ID");
                    // A null value adds nothing to the sum, but the next test still marks the
                    // total incomplete. For example, rows (10, normal), (null, normal) and (5,
                    // Impossible) return 15 with tfiIncomplete = 1.
                    if (tfiValue.HasValue) { tfiComputedValue += tfiValue.Value; }

                    if (!tfiValue.HasValue || (tfiComputedState == Convert.ToInt32(TfiComputedState.Impossible, CultureInfo.InvariantCulture)))
                        tfiIncomplete = 1;

                }
            }

            // The session is completed only when no error was recorded in the local result.
            if (result.IsSuccess)
                session.Complete();

        }
        businessResult.Merge(result);

        return tfiComputedValue;
    }


	/// <summary>
	/// Returns an open reader over link rows and their cadastral plot, city, owner, farm and
	/// harvest-year data. Only cadastral plots of the Parcel kind in the current domain are
	/// included. The caller must dispose the reader, which also closes the connection. A null
	/// filter is rejected by CheckNullParameter before any other work.
	/// </summary>
	public System.Data.IDataReader LoadPlotCadastralPlot(PlotCadastralPlotFilter filter, string orderBy, Connect connect
	,BusinessResult businessResult)
    {
		 ParameterHelper.CheckNullParameter(filter, "filter");

		Connect connectLocal;
		string sCommand;
		SqlCommand cmd;
		SqlDataReader dr;

		List<Guid> cadastralPlotIds = null;
		var plotId = Guid.Empty;

		// When the caller passes null, errors are still analyzed below, but into a result the
		// caller never sees.
		businessResult ??= new BusinessResult();

		if(filter.CadastralPlotIds != null)
			cadastralPlotIds = filter.CadastralPlotIds;
		// An empty CurrentPlotId leaves plotId as Guid.Empty, which selects the IS NULL branch
		// further down.
		if(!GuidHelper.IsNullOrEmpty(filter.CurrentPlotId))
			plotId = filter.CurrentPlotId;

		connectLocal = DalHelper.GetConnectLocal(connect);
		try
		{
			// Farm is an inner join, so cadastral plots without a farm in the same domain are
			// dropped. Owner, city, location and lookup joins are outer, and the owner's name and
			// first name fall back to empty strings. The three GetResourceString calls each splice
			// one select-list item into the column list, under the alias given as their second
			// argument.
			sCommand = @"SELECT 
									PV.Plot_CadastralPlot.PlotId            as IDT_PARC_CULT,
									PV.Plot_CadastralPlot.CadastralPlotId   as IDT_PARC_CADAS,
									PV.Plot_CadastralPlot.WorkedArea        as SURFACE_TRAVAILLEE,
									PV.CadastralPlot.Locality       as LIEU_DIT,
									PV.CadastralPlot.Section        as SECTION,
									PV.CadastralPlot.PlanNumber     as NUM_PLAN,
									PV.CadastralPlot.Surface        as SURFACE,
									PV.CadastralPlot.LeaseDuration  as DUREE_BAIL,
									PV.CadastralPlot.EndLeaseDate   as DATE_FIN_BAIL,
									PV.CadastralPlot.Enclosure      as RECINTO,
                                    PV.CadastralPlot.CadastralOrder as NUM_ORDRE,
                                    PV.CadastralPlot.TaxSubsystem   as SUBDIV_FISCALE,
									PV.City.Name                    as COMMUNE,
									ISNULL(Owner.Name, '')          as NOM_PROPRIETAIRE,
									ISNULL(Owner.FirstName,'')      as PRENOM_PROPRIETAIRE,
									Farm.Name                       as NOM_EXPLOITATION,
									Farm.FirstName                  as PRENOM_EXPLOITATION,
									StartingHarvestYear.YearId      as CAMPAGNE_DEBUT,
									EndingHarvestYear.YearId		as CAMPAGNE_FIN,
" + SqlQueryService.GetResourceString("PV_System.FarmingKind.NameResourceId", "FAIRE_VALOIR") + @",
                                    PV.CadastralPlot.CDGCode        as CODE_DGC,
									PV.CadastralPlot.Annex          as AGREGADO,
									PV.CadastralPlot.Zone           as ZONA,
									PV.CadastralPlot.Eligible       as ELIGIBLE,
									PV.CadastralPlot.Usage          as USAGE,
"
+ SqlQueryService.GetResourceString("PV.Location.NameResourceId", "DEPARTEMENT") + @",
									PV.City.PostalCode              as CODE_POSTAL,
                                    PV.City.Code                    as NUM_INSEE,

                                    Owner.NationalIdentification     AS PROPRIETAIRE_NUM_SIRET,
                                    PV.ExternalThird.ApprovalNumber     AS PROPRIETAIRE_NUM_AGREMENT,
"
+ SqlQueryService.GetResourceString("PV_System.JuridicalStatus.NameResourceId", "PROPRIETAIRE_STATUT") + @",
                                    Owner.Comment AS PROPRIETAIRE_COMMENTAIRE,
                                    Owner.Address AS PROPRIETAIRE_ADRESSE,
                                    Owner.AddressComplement AS PROPRIETAIRE_COMPLEMENT_ADRESSE,
                                    Owner.PostalCode AS PROPRIETAIRE_COMMUNE_CODE_POSTAL,
                                    Owner.Telephone AS PROPRIETAIRE_NUM_TELEPHONE,
                                    Owner.MobilePhone AS PROPRIETAIRE_NUM_MOBILE,
                                    Owner.Fax AS PROPRIETAIRE_NUM_FAX,
                                    Owner.EmailAddress AS PROPRIETAIRE_EMAIL,
                                    Owner.UrlAddress AS PROPRIETAIRE_SITE_WEB,
                                    Owner_City.Code AS PROPRIETAIRE_INSEE,
                                    Owner_City.Name AS PROPRIETAIRE_COMMUNE,
                                    PV.CadastralPlot.Comment AS COMMENT
						FROM
                                PV.Plot_CadastralPlot
                                INNER JOIN PV.CadastralPlot ON PV.CadastralPlot.Id = PV.Plot_CadastralPlot.CadastralPlotId
								LEFT OUTER JOIN PV.HarvestYear AS StartingHarvestYear ON StartingHarvestYear.Id = PV.CadastralPlot.StartingHarvestYearId
								LEFT OUTER JOIN PV.HarvestYear AS EndingHarvestYear ON EndingHarvestYear.Id = PV.CadastralPlot.EndingHarvestYearId
								LEFT OUTER JOIN PV.Third AS Owner ON Owner.Id = PV.CadastralPlot.OwnerId AND Owner.DomainId = PV.CadastralPlot.DomainId
								LEFT OUTER JOIN PV.ExternalThird ON (PV.ExternalThird.ExternalThirdId = Owner.Id AND PV.ExternalThird.DomainId = Owner.DomainId)
                                LEFT OUTER JOIN PV_System.JuridicalStatus ON (PV_System.JuridicalStatus.Id = PV.ExternalThird.JuridicalStatusId)
								INNER JOIN PV.Third AS Farm ON Farm.Id = PV.CadastralPlot.FarmId AND Farm.DomainId = PV.CadastralPlot.DomainId
								LEFT OUTER JOIN PV_System.FarmingKind ON PV_System.FarmingKind.Id = PV.CadastralPlot.FarmingKindId
								LEFT OUTER JOIN PV.City ON (PV.City.DomainId = PV.CadastralPlot.DomainId AND PV.City.Id = PV.CadastralPlot.CityId)
                                LEFT OUTER JOIN PV.City AS Owner_City ON (Owner_City.DomainId = Owner.DomainId AND Owner_City.Id = Owner.CityId)
                                LEFT OUTER JOIN PV.Location ON PV.Location.Id = PV.City.RegionLevel2LocationId
						WHERE
								PV.Plot_CadastralPlot.DomainId = @DomainId
								AND
								PV.CadastralPlot.PVCadastralPlotKindId = @PVCadastralPlotKindId ";
			// Exactly one plot predicate is always appended: equality when a plot id is given,
			// otherwise PlotId IS NULL.
			if(!GuidHelper.IsNullOrEmpty(plotId))
			{
				sCommand += " AND PV.Plot_CadastralPlot.PlotId = @PlotId ";
			}
			else
			{
				sCommand += " AND PV.Plot_CadastralPlot.PlotId IS NULL ";
			}
			// A null or empty list takes the IS NULL branch, so the @CadastralPlotIds table
			// parameter is needed only when the list has items.
			if(cadastralPlotIds != null && cadastralPlotIds.Count > 0)
			{
				sCommand += " AND PV.Plot_CadastralPlot.CadastralPlotId IN (SELECT Id FROM @CadastralPlotIds) ";
			}
			else
			{
				sCommand += " AND PV.Plot_CadastralPlot.CadastralPlotId IS NULL ";
			}
			// orderBy is appended unchanged after a trailing space, so it must be a complete
			// clause or an empty string.
			sCommand += orderBy;

			cmd = connectLocal.CreateSqlCommand(sCommand);
			// Starts from an empty collection, so only the parameters matching the appended
			// predicates are sent.
			cmd.Parameters.Clear();

			cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
			if(!GuidHelper.IsNullOrEmpty(plotId))
			{
				// Added under the same test as the @PlotId predicate above.
				cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId));
			}
			if(cadastralPlotIds != null && cadastralPlotIds.Count > 0)
			{
				// Added under the same non-empty test as the IN (SELECT Id FROM @CadastralPlotIds)
				// predicate.
				cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CadastralPlotIds", cadastralPlotIds));
			}
			cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PVCadastralPlotKindId", Convert.ToInt32(CadastralPlot.PVCadastralPlotKinds.Parcel)));

			// With CloseConnection, the connection stays open after this method returns and closes
			// when the caller closes the reader.
			dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
		}
		catch(SqlException ex)
		{
			// The SQL error is recorded in businessResult and then rethrown, so the caller gets
			// both the analyzed messages and the exception.
			new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);
			throw;
		}
		return dr;
    }

	/// <summary>
	/// Works in the opposite direction from LoadPlotCadastralPlot: the cadastral plot is optional
	/// and the list holds plot ids. Each row carries plot, crop, variety, soil, islet and Cuaderno
	/// data for one link. As before, the caller owns and must dispose the returned reader.
	/// </summary>
	public System.Data.IDataReader LoadCadastralPlotPlots(CadastralPlotPlotsFilter filter, string orderBy, Connect connect
	,BusinessResult businessResult)
    {
		 ParameterHelper.CheckNullParameter(filter, "filter");

		Connect connectLocal;
		string sCommand;
		SqlCommand cmd;
		SqlDataReader dr;

		List<Guid> plotIds = null;
		var cadastralPlotId = Guid.Empty;

		businessResult ??= new BusinessResult();

		if(filter.PlotIds != null)
			plotIds = filter.PlotIds;
		if(!GuidHelper.IsNullOrEmpty(filter.CurrentCadastralPlotId))
			cadastralPlotId = filter.CurrentCadastralPlotId;

		connectLocal = DalHelper.GetConnectLocal(connect);
		try
		{
			// IDT_TYPE_COUVERTURE concatenates the plot's cover kind codes with FOR XML PATH, and
			// STUFF removes the leading comma. Codes 3 and 12 give ",3,12" and then "3,12", and
			// the text is cut to varchar(40). SoilKind and CuadernoCropKind are read from
			// @LanlavikDomainId rather than the current domain. CropRef and VarietyRef are reached
			// through the national crop and variety ids.
			sCommand = @"SELECT 
									PV.Plot_CadastralPlot.PlotId            as IDT_PARC_CULT,
									PV.Plot_CadastralPlot.CadastralPlotId   as IDT_PARC_CADAS,
									PV.Plot_CadastralPlot.WorkedArea        as SURFACE_TRAVAILLEE,
                                    PV.Plot_CadastralPlot.IdentificadorCultivo as IDENTIFICADOR_CULTIVO,
                                    PV.Plot.Name                            as NOM_PARCELLE,
                                    PV.SoilKind.Name                        as TYPE_SOL_PARCELLE,
                                    PV.SoilKind.Code                        as CODE_TYPE_SOL_PARCELLE,
                                    PV.Harvest.Name                         as CULTURE_PARCELLE,
                                    Harvest_2.Name                          as VARIETE_PARCELLE, "
                                    + SqlQueryService.GetResourceString("PV_System.ProductionKind.NameResourceId", "TYPE_PRODUCTION_PARCELLE") + @",
                                    PV.Plot.PlannedRotation                 AS ROTATION_PREVUE_PARCELLE,
                                    ISNULL(PV.Islet.ANCode, PV.Plot.BlockNumber)                     AS ILOT_ALPHA_CODE,
                                    PV.Plot.BloomingDate                    AS DATEFLORAISON,
                                    PV.Plot.ExternalId                      AS IDTEXTERNE,
                                    PV.CadastralPlot.CDGCode                AS CODE_DGC,
                                    PV.CadastralPlot.Annex                  AS AGREGADO,
                                    PV.CadastralPlot.Zone                   AS ZONA,
                                    PV.CadastralPlot.Enclosure              AS RECINTO,
                                    PV.CadastralPlot.PlanNumber             AS NUM_PLAN,
                                    PV.CadastralPlot.Section                AS SECTION,
                                    PV.City.Code                            AS NUM_COMMUNE,
                                    CropRef.SiexCode                        AS CODE_SIEX_CULTURE,
                                    VarietyRef.SiexCode                     AS CODE_SIEX_VARIETE,
                                    PV.CuadernoPlot.AgriculturalActivityDetailId    AS DETAIL_ACTIVITE_AGRI,
                                    PV.Plot.FarmId                          AS EXPLOIT_IDT,
                                    PV.Plot.SupportId                       AS SUPPORTID,
                                    PV.CadastralPlot.Locality               AS LIEU_DIT,
                                    PV.CuadernoPlot.CuadernoCropKindId      AS IDT_HUERTA_VIVERO,
                                    PV_System.CuadernoCropKind.SiexCode     AS CODE_SIEX_HUERTA_VIVERO,
                                     STUFF((
                SELECT ',' + CAST(CK.Code AS varchar(10))
                FROM PV.CuadernoPlot_CoverKind CP_CK
		        JOIN PV_System.CoverKind CK ON CK.Id = CP_CK.CoverKindId
                WHERE CP_CK.PlotId = PV.Plot.Id
                FOR XML PATH(''), TYPE).value('.', 'varchar(40)'), 1, 1, '')                  AS IDT_TYPE_COUVERTURE
                                
						FROM
                                PV.Plot_CadastralPlot
                                INNER JOIN PV.CadastralPlot ON (PV.CadastralPlot.Id = PV.Plot_CadastralPlot.CadastralPlotId AND PV.CadastralPlot.DomainId = PV.Plot_CadastralPlot.DomainId)
                                INNER JOIN PV.City ON (PV.CadastralPlot.CityId = PV.City.Id AND PV.CadastralPlot.DomainId = PV.Plot_CadastralPlot.DomainId)
                                LEFT OUTER JOIN PV.Plot ON (PV.Plot.Id = PV.Plot_CadastralPlot.PlotId AND PV.Plot.DomainId = PV.Plot_CadastralPlot.DomainId)
                                LEFT OUTER JOIN PV.Islet ON (PV.Islet.DomainId = PV.Plot.DomainId AND PV.Islet.Id = PV.Plot.IsletId)
                                LEFT OUTER JOIN PV.Crop  ON (PV.Crop.DomainId = PV.Plot.DomainId AND PV.Crop.CropId = PV.Plot.CropId)
                                LEFT OUTER JOIN PV.Harvest AS Harvest_2  ON (Harvest_2.DomainId = PV.Plot.DomainId AND Harvest_2.Id = PV.Plot.VarietyId)
                                LEFT OUTER JOIN PV.Harvest  ON (PV.Harvest.DomainId = PV.Plot.DomainId AND PV.Harvest.Id = PV.Plot.CropId)
                                LEFT OUTER JOIN PV.SoilKind  ON (PV.SoilKind.DomainId = @LanlavikDomainId AND PV.SoilKind.Id = PV.Plot.SoilKindId)
                                LEFT OUTER JOIN PV_System.ProductionKind ON PV_System.ProductionKind.Id = PV.Plot.ProductionKindId
                                LEFT OUTER JOIN PV.Variety ON (PV.Variety.DomainId = PV.Plot.DomainId AND PV.Variety.VarietyId = PV.Plot.VarietyId)
                                LEFT OUTER JOIN PV.Variety AS VarietyRef ON (PV.Variety.NationalVarietyId = VarietyRef.VarietyId  )
                                LEFT OUTER JOIN PV.Crop AS CropRef ON (PV.Crop.NationalCropId = CropRef.CropId )
                                LEFT OUTER JOIN PV.CuadernoPlot ON (PV.CuadernoPlot.DomainId = PV.Plot.DomainId AND PV.CuadernoPlot.PlotId = PV.Plot.Id)
                                LEFT OUTER JOIN PV_System.CuadernoCropKind ON (PV.CuadernoPlot.CuadernoCropKindId = PV_System.CuadernoCropKind.Id AND PV_System.CuadernoCropKind.DomainId = @LanlavikDomainId)
						WHERE
								PV.Plot_CadastralPlot.DomainId = @DomainId
								AND
								PV.CadastralPlot.PVCadastralPlotKindId = @PVCadastralPlotKindId ";
			// Unlike the other loader, an empty cadastral plot id adds no predicate here, so links
			// of every cadastral plot are kept.
			if(!GuidHelper.IsNullOrEmpty(cadastralPlotId))
			{
				sCommand += " AND PV.Plot_CadastralPlot.CadastralPlotId = @CadastralPlotId ";
			}
			if(plotIds != null && plotIds.Count > 0)
			{
				sCommand += " AND PV.Plot_CadastralPlot.PlotId IN (SELECT Id FROM @PlotIds) ";
			}
			else
			{
				sCommand += " AND PV.Plot_CadastralPlot.PlotId IS NULL ";
			}
			// PVPlotKindIds is treated as a bit mask, and Nothing disables the filter. When the
			// filter is active, a row passes if its plot kind shares at least one bit with the
			// mask. Rows with no matching PV.Plot have a null kind, so the test is not true and
			// they are dropped.
			if(filter.PVPlotKindIds != Common.Parcels.Plot.PVPlotKinds.Nothing)
			{
				sCommand += " AND ((PV.Plot.PVPlotKindId  & @PVPlotKindIds) <> 0)";
			}
			sCommand += orderBy;
			cmd = connectLocal.CreateSqlCommand(sCommand);
			cmd.Parameters.Clear();

			cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
			// Supplies the domain used for the shared SoilKind and CuadernoCropKind lookups in the
			// joins.
			cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
			if(!GuidHelper.IsNullOrEmpty(cadastralPlotId))
			{
				cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@CadastralPlotId", cadastralPlotId));
			}
			if(plotIds != null && plotIds.Count > 0)
			{
				cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
			}

			cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PVCadastralPlotKindId", Convert.ToInt32(CadastralPlot.PVCadastralPlotKinds.Parcel)));
			// Always added, even when the bit-mask predicate was not appended and the parameter
			// goes unused.
			cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindIds", (int)filter.PVPlotKindIds));

			// Same ownership rule as the other loader: closing the reader closes the connection.
			dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
		}
		catch(SqlException ex)
		{
			// Records the SQL error in businessResult before rethrowing, as in
			// LoadPlotCadastralPlot.
			new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);
			throw;
		}
		return dr;
    }

}
