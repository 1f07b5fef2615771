/*
 * Loads the PAC plot details of the current domain into an in-memory table and returns a reader
 * over it; it also lists the ids of PAC plots for a farm and harvest year. GetLoadQuery and
 * SetLoadParameters must receive the same plotIds so the placeholders and parameters agree.
 * LoadCreateDataTable defines the columns, and LoadRead fills one row per reader row. PAC
 * reference codes are looked up in the domain given by @LanlavikDomainId rather than the current
 * domain. Each instance method opens a session on Connect, records errors in BR and completes the
 * session only when BR reports success.
 */
using System.Data;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Engine.DataAccess;

/// <summary>
/// Classe de gestion des donnees relatives aux parcelles PAC
/// </summary>
public sealed class PlotPACDAL
{

    /// <summary>
    /// Gestion du resultat d'execution des services
    /// </summary>
    private Data.BusinessResult _br = null;
    /// <summary>
    /// Gestion du resultat d'execution des services
    /// </summary>
    public Data.BusinessResult BR
    {
        // Never returns null: a result is created on first read, and a null assigned through the
        // setter is replaced on the next read.
        get
        {
            if (_br == null)
            {
                _br = new Data.BusinessResult();
            }

            return _br;
        }


        set { _br = value; }
    }

    /// <summary>
    /// Gestion de la connexion
    /// </summary>
    public ConnectBase Connect { get; set; }

    /// <summary>
    /// Renvoie la requete de chargement des parcelles PAC avec leurs champs 
    /// </summary>
    /// <returns>Requete SQL</returns>
    public static string GetLoadQuery(IEnumerable<System.Guid> plotIds)
    {
        System.Text.StringBuilder query = new System.Text.StringBuilder();

        // Interplanting codes are joined with '-'. Because '-' + NULL is NULL under SQL Server's
        // default setting, a missing later code drops its separator: A, NULL, C gives 'A-C'. A
        // missing first code leaves an empty start, so NULL, B gives '-B'.
        query.AppendLine(@"SELECT I.Code AS PARC_PAC_ILOT_NUM
, PP.PACNumber AS PARC_PAC_NUM
, MO.MapSurface AS PARC_PAC_SURF_PLAN
, PC.Code AS PARC_PAC_CULT_CODE
, PS.Code AS PARC_PAC_CULT_PREC
, PP.IsSeedDestination AS PARC_PAC_CULT_SEMPLANT
, SC1.Code AS PARC_PAC_CULT_SIE_CODE_1
, SC2.Code AS PARC_PAC_CULT_SIE_CODE_2
, PP.IsOrganicFarmingManaged AS PARC_PAC_CONDUITE_AB
, PP.IsOrganicMarketManaged AS PARC_PAC_MARAICH_AB
, PP.IsGrassSystemMeasureTargetArea AS PARC_PAC_CIBLE_HERBE
, PP.PRVCommitment AS PARC_PAC_ENG_PRV
, PPAssoc.PACNumber AS PARC_PAC_PARC_ASSO_NUM
, COALESCE(PCInter1.Code, '') + ISNULL('-' + PCInter2.Code, '') + ISNULL('-' + PCInter3.Code, '') AS PARC_PAC_INTER_CULT_CODE");

        // These two columns come from the resource joins added after the FROM clause, yet they
        // must be appended before the FROM text.
        query.AppendLine(", UR1.Text AS PARC_PAC_CULT_DEST");
        query.AppendLine(", UR2.Text AS PARC_PAC_AGROFOREST");

        query.AppendLine(@"FROM PV.Plot P
LEFT OUTER JOIN PV.Islet I ON P.IsletId = I.Id AND P.DomainId = I.DomainId
LEFT OUTER JOIN PV.PlotPAC PP ON P.Id = PP.PlotPACId AND P.DomainId = PP.DomainId
LEFT OUTER JOIN PV.MapObject MO ON P.MapObjectId = MO.Id AND P.DomainId = MO.DomainId
LEFT OUTER JOIN PV.PlotPAC PPAssoc ON PP.AssociatedSpecificationPlotPACId = PPAssoc.PlotPACId AND PP.DomainId = PPAssoc.DomainId
LEFT OUTER JOIN PV.PACCrop PC ON PP.PACCropId = PC.Id AND PC.DomainId = @LanlavikDomainId
LEFT OUTER JOIN PV.PACSpecification PS ON PP.PACSpecificationId = PS.Id AND PS.DomainId = @LanlavikDomainId
LEFT OUTER JOIN PV_System.SeedDestination SD ON PP.SeedDestinationId = SD.Id AND SD.DomainId = @LanlavikDomainId
LEFT OUTER JOIN PV.SIECrop SC1 ON PP.FirstSIECropId = SC1.Id AND SC1.DomainId = @LanlavikDomainId
LEFT OUTER JOIN PV.SIECrop SC2 ON PP.SecondSIECropId = SC2.Id AND SC2.DomainId = @LanlavikDomainId
LEFT OUTER JOIN PV_System.Agroforestry A ON PP.AgroforestryId = A.Id AND A.DomainId = @LanlavikDomainId
LEFT OUTER JOIN PV.PACCrop PCInter1 ON PP.InterplantingPACCrop1Id = PCInter1.Id AND PCInter1.DomainId = @LanlavikDomainId
LEFT OUTER JOIN PV.PACCrop PCInter2 ON PP.InterplantingPACCrop2Id = PCInter2.Id AND PCInter2.DomainId = @LanlavikDomainId
LEFT OUTER JOIN PV.PACCrop PCInter3 ON PP.InterplantingPACCrop3Id = PCInter3.Id AND PCInter3.DomainId = @LanlavikDomainId");

        // The culture flag is not used; the second call overwrites the value set by the first.
        bool culture = false;

        // These joins refer to the aliases SD and A, so they must follow the joins that define
        // them.
        query.AppendLine(SqlQueryService.GetResourceStringJoin("SD", "UR1", "NameResourceId", out culture));
        query.AppendLine(SqlQueryService.GetResourceStringJoin("A", "UR2", "NameResourceId", out culture));


        query.AppendLine(@"WHERE P.DomainId = @DomainId");

        // A null plotIds keeps every plot of the domain, an empty list returns no rows through 1 =
        // 0, and otherwise rows are limited to @PlotIds.
        if (plotIds != null)
        {
            if (!plotIds.Any())
            {
                query.AppendLine(@"AND 1 = 0");
            }
            else
            {
                query.AppendLine(@"AND P.Id IN (SELECT Id FROM @PlotIds)");
            }
        }

        // Rows come sorted by islet code, then by PAC number.
        query.Append("ORDER BY I.Code, PP.PACNumber;");

        return query.ToString();
    }

    /// <summary>
    /// Ajoute les parametres a la requete
    /// </summary>
    public static void SetLoadParameters(IDataParameterCollection parameters, IEnumerable<System.Guid> plotIds)
    {
        parameters.Add(SqlQueryService.CreateDomainIdParameter());

        // Domaine de reference des listes PAC
        parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

        // @PlotIds is added only for a non-empty list, which is exactly when GetLoadQuery
        // references it; a mismatch between the two calls leaves a placeholder unbound or a
        // parameter unused.
        if (plotIds != null)
        {
            if (plotIds.Any())
            {
                parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
            }
        }
    }

    /// <summary>
    /// Cree la structure de datatable de retour necessaire au chargement des parcelles PAC
    /// </summary>
    public static System.Data.DataTable LoadCreateDataTable()
    {
        // ATTENTION : conserver le meme ordre de colonnes que dans LoadRead
        return new System.Data.DataTable
        {
            Locale = System.Globalization.CultureInfo.CurrentCulture,
            Columns =
            {
                { "PARC_PAC_ILOT_NUM", typeof(int) },
                { "PARC_PAC_NUM", typeof(int) },
                { "PARC_PAC_SURF_PLAN", typeof(double) },
                { "PARC_PAC_CULT_CODE", typeof(string) },
                { "PARC_PAC_CULT_PREC", typeof(string) },
                { "PARC_PAC_CULT_SEMPLANT", typeof(short) },
                { "PARC_PAC_CULT_DEST", typeof(string) },
                { "PARC_PAC_CULT_SIE_CODE_1", typeof(string) },
                { "PARC_PAC_CULT_SIE_CODE_2", typeof(string) },
                { "PARC_PAC_CONDUITE_AB", typeof(short) },
                { "PARC_PAC_MARAICH_AB", typeof(short) },
                { "PARC_PAC_CIBLE_HERBE", typeof(short) },
                { "PARC_PAC_ENG_PRV", typeof(string) },
                { "PARC_PAC_AGROFOREST", typeof(string) },
                { "PARC_PAC_PARC_ASSO_NUM", typeof(int) },
                { "PARC_PAC_INTER_CULT_CODE", typeof(string) }
            }
        };
    }

    /// <summary>
    /// Insere dans la datatable le contenu de lecture courant du reader
    /// </summary>
    /// <param name="reader">Reader</param>
    /// <param name="dt">Datatable</param>
    public static void LoadRead(IDataReader reader, System.Data.DataTable dt)
    {
        // Values are read by column name, so the SELECT order does not matter, but their position
        // in this array must match the column order set in LoadCreateDataTable.
        dt.Rows.Add(new object[]
        {
            SqlQueryService.GetNullableIntFromDataReader(reader, "PARC_PAC_ILOT_NUM"),
            SqlQueryService.GetNullableIntFromDataReader(reader, "PARC_PAC_NUM"),
            SqlQueryService.GetNullableDoubleFromDataReader(reader, "PARC_PAC_SURF_PLAN"),
            SqlQueryService.GetStringFromDataReader(reader, "PARC_PAC_CULT_CODE"),
            SqlQueryService.GetStringFromDataReader(reader, "PARC_PAC_CULT_PREC"),
            SqlQueryService.GetNullableSmallIntFromDataReader(reader, "PARC_PAC_CULT_SEMPLANT"),
            SqlQueryService.GetStringFromDataReader(reader, "PARC_PAC_CULT_DEST"),
            SqlQueryService.GetStringFromDataReader(reader, "PARC_PAC_CULT_SIE_CODE_1"),
            SqlQueryService.GetStringFromDataReader(reader, "PARC_PAC_CULT_SIE_CODE_2"),
            SqlQueryService.GetNullableSmallIntFromDataReader(reader, "PARC_PAC_CONDUITE_AB"),
            SqlQueryService.GetNullableSmallIntFromDataReader(reader, "PARC_PAC_MARAICH_AB"),
            SqlQueryService.GetNullableSmallIntFromDataReader(reader, "PARC_PAC_CIBLE_HERBE"),
            SqlQueryService.GetStringFromDataReader(reader, "PARC_PAC_ENG_PRV"),
            SqlQueryService.GetStringFromDataReader(reader, "PARC_PAC_AGROFOREST"),
            SqlQueryService.GetNullableIntFromDataReader(reader, "PARC_PAC_PARC_ASSO_NUM"),
            SqlQueryService.GetStringFromDataReader(reader, "PARC_PAC_INTER_CULT_CODE")
        });
    }

    /// <summary>
    /// Charge les parcelles PAC liees au parcellaire
    /// </summary>
    public IDataReader Load(IEnumerable<System.Guid> plotIds)
    {
        // datatable de retour
        System.Data.DataTable plotPACDataTable = LoadCreateDataTable();

        // The session gets the shared BR, so errors raised while reading are recorded there rather
        // than thrown to the caller.
        using (var session = new DataAccessSession<SqlDataExceptionHandler<Common.Parcels.Plot.Plot>>(Connect, BR))
        {
            DataAccessCommand qCommand = session.CreateSqlCommand(GetLoadQuery(plotIds));
            // Takes the same plotIds as the query text so placeholders and parameters match.
            SetLoadParameters(qCommand.Parameters, plotIds);

            using (DataAccessReaderResult qData = qCommand.ExecuteReader())
            {
                while (qData.Read())
                {
                    // Each reader row becomes one table row, so the table holds the full result
                    // before the session ends.
                    LoadRead(qData, plotPACDataTable);
                }
            }

            // gestion des transactions en cours
            if (BR.IsSuccess)
            {
                session.Complete();
            }
        }

        // The caller gets a reader over the in-memory table, so no database reader is left open
        // after Load returns.
        return plotPACDataTable.CreateDataReader();
    }

    /// <summary>
    /// Charge les ids des parcelles PAC liees au parcellaire
    /// </summary>
    public System.Collections.Generic.List<System.Guid> LoadPlotIdsFromFarmIdAndHarvestYearId(System.Guid farmId, System.Guid harvestYearId)
    {
        System.Collections.Generic.List<System.Guid> ret = new System.Collections.Generic.List<System.Guid>();

        using (var session = new DataAccessSession<SqlDataExceptionHandler<Common.Parcels.Plot.Plot>>(Connect, BR))
        {
            // Keeps only plots of kind 1 in the given farm and harvest year that have both an
            // islet and a PAC crop set.
            var query = @"SELECT P.Id
FROM PV.Plot P
INNER JOIN PV.PlotPAC PP ON P.Id = PP.PlotPACId AND P.DomainId = PP.DomainId
WHERE P.FarmId = @FarmId
AND P.HarvestYearId = @HarvestYearId
AND P.PVPlotKindId = 1
AND P.IsletId IS NOT NULL
AND PP.PACCropId IS NOT NULL
AND P.DomainId = @DomainId;";

            using (DataAccessCommand qCommand = session.CreateSqlCommand(query))
            {
                qCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                qCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                qCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));

                using (DataAccessReaderResult qData = qCommand.ExecuteReader())
                {
                    while (qData.Read())
                    {
                        // Ids are collected in the order the reader returns them; the query sets
                        // no sort.
                        ret.Add(SqlQueryService.GetGuidFromDataReader(qData, "Id"));
                    }
                }
            }
            // gestion des transactions en cours
            if (BR.IsSuccess)
            {
                session.Complete();
            }
        }

        return ret;
    }
}
