/*
 * Builds and runs the SQL reads behind the harvest printouts. These cover harvest movements per
 * action, the first movement matching an action/support/harvest, and harvest invoices with their
 * lines. Each method checks its filter and gets a connection from DalHelper.GetConnectLocal. It
 * appends an optional WHERE clause only for filter values that are set, then adds the matching
 * parameter under the same condition, so query text and parameter list must change together. Three
 * methods return a reader opened with CommandBehavior.CloseConnection.
 * LoadActionSupportHarvestCalculatedProperties reads one row, releases its connection and returns
 * an in-memory reader. SQL errors are recorded into the BusinessResult and rethrown.
 */
namespace Lanlavik.PV.Engine.DataAccess;

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;

public partial class DataAccessDalService
{
    /// <summary>
    ///  Charge une liste de réception de récoltes
    /// </summary>
    /// <param name="filter">
    /// Les filtres d'impression.
    /// </param>
    /// <param name="orderBy">
    /// Le fragment de SQL concernant le tri.
    /// </param>
    /// <param name="connect">
    /// Le pont pour le connection à la bdd.
    /// </param>
    /// <param name="businessResult">
    /// Le résultat de la réquête.
    /// </param>
    /// <returns>
    /// La liste des réceptions de récoltes filtrées.
    /// </returns>
    public static IDataReader LoadPlotActionSupportHarvestMovement(ActionSupportHarvestMovementPrintingFilter filter, string orderBy, Connect? connect = null, BusinessResult businessResult = null)
    {
        // Checked before anything else because every later step reads members of filter.
        ParameterHelper.CheckNullParameter(filter, nameof(filter));

        Connect connectLocal;
        string query = string.Empty;
        // A BusinessResult is created when none is passed so the exception handler in the catch
        // always has one to record into; a locally created one never reaches the caller.
        businessResult ??= new BusinessResult();

        // No finally releases connectLocal here: the reader returned at the end is opened with
        // CloseConnection, so the connection stays open until the caller closes that reader.
        connectLocal = DalHelper.GetConnectLocal(connect);

        try
        {
            query =
                @"    SELECT     ";
            // ByAction switches between one row per movement and one grouped row per action,
            // harvest and third. In grouped mode the movement and support ids are not in the GROUP
            // BY, so they are emitted as NULL to keep these two column names present in both
            // result shapes.
            if (!filter.ByAction)
            {
                query +=
                   @"
                                        PV.ActionSupport_HarvestMovement.Id                                                             AS PRODRECMOV_IDT, 
                                        PV.ActionSupport_HarvestMovement.SupportId                                                      AS PRODRECMOV_IDTSUPPORT,  "; //id support
            }
            else
            {
                query +=
                   @" 
                                        NULL                                                                                            AS PRODRECMOV_IDT, 
                                        NULL                                                                                            AS PRODRECMOV_IDTSUPPORT,  ";
            }

            // Columns shared by both shapes. Third and City are LEFT joined, so the name and
            // address columns can be NULL. In the combined name, ISNULL(' '+FirstName, '') drops
            // the space when FirstName is NULL: Name 'A' with FirstName 'B' gives 'A B', with
            // FirstName NULL gives 'A'.
            query +=
                  @"           PV.ActionSupport_HarvestMovement.ActionId                                                       AS PRODRECMOV_IDTINTERV,
                                        PV.ActionSupport_HarvestMovement.HarvestId                                                      AS PRODRECMOV_IDTCULTURE,
                                        PV.Third.Name                                                                                   AS PRODRECMOV_NOM_TIERS,
                                        PV.Third.FirstName                                                                              AS PRODRECMOV_PRENOM_TIERS,
                                        PV.Third.NationalIdentification                                                                 AS PRODRECMOV_NUM_SIRET,
                                        PV.Third.Address                                                                                AS PRODRECMOV_ADRESSE,
                                        PV.Third.PostalCode                                                                             AS PRODRECMOV_CODE_POSTAL,
                                        PV.Third.Region                                                                                 AS PRODRECMOV_REGION,
                                        PV.ActionSupport_HarvestMovement.Code                                                           AS PRODRECMOV_CODE,
                                        PV.Third.Name + ISNULL(' '+PV.Third.FirstName, '')                                              AS PRODRECMOV_NOMPRENOM_TIERS,
                                        PV.City.Name                                                                                    AS PRODRECMOV_COMMUNE, ";
            // Per-movement mode divides the stored quantity by the Conversion of the harvest
            // line's unit, e.g. Quantity 1500 with Conversion 1000 gives
            // PRODRECMOV_QUANTITE_UNITEPRODREC 1.5. It also adds the support's RecognitionId, a
            // column grouped mode does not have.
            if (!filter.ByAction)
            {
                query +=
                       @"PV.ActionSupport_HarvestMovement.Quantity                                                              AS PRODRECMOV_QUANTITE, 
                                 PV.ActionSupport.RecognitionId                                                                         AS PRODRECMOV_RECOGNITIONID,
                                 PV.ActionSupport_HarvestMovement.Quantity / PV.Unit.Conversion                                         AS PRODRECMOV_QUANTITE_UNITEPRODREC,";
            }
            else
            {
                // Grouped mode sums the quantities and adds the unit price from the HarvestPrice
                // join, which is added only in this mode. Price is also in the GROUP BY, so each
                // distinct price found by that join yields its own row.
                query +=
                 @"SUM(PV.ActionSupport_HarvestMovement.Quantity)                                                         AS PRODRECMOV_QUANTITE, 
                                 PV.HarvestPrice.Price                                                                                  AS PRODRECMOV_PU, "; //Prix unitaire
            }

            // The resource fragment closes the SELECT list: every earlier fragment ends with a
            // comma, so it must come last. The INNER joins drop any movement without a matching
            // action, action support, harvest line or unit.
            query +=
                       SqlQueryService.GetResourceString("PV.Location.NameResourceId", "PRODRECMOV_DEPARTEMENT") +
                   @"
                                    FROM
                                        PV.ActionSupport_HarvestMovement
                                        INNER JOIN PV.Action ON PV.Action.DomainId = PV.ActionSupport_HarvestMovement.DomainId AND PV.Action.Id = PV.ActionSupport_HarvestMovement.ActionId
                                        INNER JOIN PV.ActionSupport ON (PV.ActionSupport.DomainId = PV.ActionSupport_HarvestMovement.DomainId AND PV.ActionSupport.ActionId = PV.ActionSupport_HarvestMovement.ActionId AND  PV.ActionSupport.SupportId = PV.ActionSupport_HarvestMovement.SupportId )
                                        INNER JOIN PV.ActionSupport_Harvest ON (PV.ActionSupport_HarvestMovement.DomainId = PV.ActionSupport_Harvest.DomainId AND PV.ActionSupport_HarvestMovement.ActionId = PV.ActionSupport_Harvest.ActionId AND PV.ActionSupport_HarvestMovement.SupportId = PV.ActionSupport_Harvest.SupportId AND PV.ActionSupport_HarvestMovement.HarvestId = PV.ActionSupport_Harvest.HarvestId)
                                        INNER JOIN PV.Unit ON (PV.ActionSupport_Harvest.UnitId = PV.Unit.Id)
                                        LEFT OUTER JOIN PV.Third ON (PV.ActionSupport_HarvestMovement.DomainId = PV.Third.DomainId AND PV.ActionSupport_HarvestMovement.ThirdId = PV.Third.Id)
                                        LEFT OUTER JOIN PV.City ON PV.Third.DomainId = PV.City.DomainId AND PV.Third.CityId = PV.City.Id
                                        LEFT OUTER JOIN PV.Location ON PV.Location.Id = PV.Third.RegionLevel2LocationId ";

            // HarvestPrice is LEFT joined on the action's harvest year, so an action with no price
            // for that year still appears, with PRODRECMOV_PU NULL.
            if (filter.ByAction)
            {
                query +=
                     @" LEFT OUTER JOIN PV.HarvestPrice ON PV.HarvestPrice.HarvestId = PV.ActionSupport_Harvest.HarvestId AND PV.HarvestPrice.DomainId = PV.ActionSupport_Harvest.DomainId AND PV.HarvestPrice.HarvestYearId = PV.Action.HarvestYearId ";
            }

            // The domain filter is always applied; its value comes from CreateDomainIdParameter,
            // not from the filter.
            query +=
                @" WHERE 
                                        PV.ActionSupport_HarvestMovement.DomainId = @DomainId ";

            // Each optional id adds its clause only when set. The same three tests are repeated
            // below when parameters are added, because a clause referencing an undeclared
            // @variable makes SQL Server reject the query.
            if (!GuidHelper.IsNullOrEmpty(filter.ActionId))
            {
                query +=
                    @"   AND PV.ActionSupport_HarvestMovement.ActionId = @ActionId ";
            }
            if (!GuidHelper.IsNullOrEmpty(filter.HarvestId))
            {
                query +=
                    @"   AND PV.ActionSupport_HarvestMovement.HarvestId = @HarvestId ";
            }
            if (!GuidHelper.IsNullOrEmpty(filter.SupportId))
            {
                query +=
                    @"   AND PV.ActionSupport_HarvestMovement.SupportId = @SupportId ";
            }

            // The GROUP BY must list every non-aggregated column of the grouped SELECT. That
            // includes Location.NameResourceId, which feeds the department column. A column added
            // to the grouped SELECT has to be added here too, or SQL Server rejects the query.
            if (filter.ByAction)
            {
                query +=
                   @"  GROUP BY     PV.ActionSupport_HarvestMovement.ActionId,
                                                PV.ActionSupport_HarvestMovement.HarvestId,
                                                PV.Third.Name,
                                                PV.Third.FirstName,
                                                PV.Third.NationalIdentification,
                                                PV.Third.Address,
                                                PV.Third.PostalCode,
                                                PV.Third.Region,
                                                PV.ActionSupport_HarvestMovement.Code,
                                                PV.City.Name,
                                                PV.Location.NameResourceId, 
                                                PV.HarvestPrice.Price ";
            }

            // orderBy is concatenated as raw SQL text after any GROUP BY, so it must be complete
            // on its own or empty. Each preceding fragment ends with a space, so it needs no
            // leading one.
            query += orderBy;

            SqlCommand command = connectLocal.CreateSqlCommand(query);
            // Cleared so the command carries only the parameters added below, whatever
            // CreateSqlCommand put on it.
            command.Parameters.Clear();

            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

            if (!GuidHelper.IsNullOrEmpty(filter.ActionId))
            {
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", filter.ActionId));
            }
            if (!GuidHelper.IsNullOrEmpty(filter.HarvestId))
            {
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestId", filter.HarvestId));
            }
            if (!GuidHelper.IsNullOrEmpty(filter.SupportId))
            {
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupportId", filter.SupportId));
            }

            // With CloseConnection, closing or disposing the returned reader also closes its
            // connection, so the caller owns that cleanup.
            return command.ExecuteReader(CommandBehavior.CloseConnection);
        }
        catch (SqlException ex)
        {
            // analyzing
            new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);

            // truly unexpected error
            throw;
        }
    }

    /// <summary>
    /// Charge les propriétés calculées d'une intervention, d'un support, d'un produit de récolte
    /// </summary>
    /// <param name="filter">Le filtre utilisé</param>
    /// <param name="connect">Le connect pour la connection à la base de données</param>
    /// <param name="businessResult">Le résultat métier</param>
    /// <returns>Un DataReader</returns>
    public IDataReader LoadActionSupportHarvestCalculatedProperties(PlotActionSupportHarvestCalculatedPropertiesPrintingFilter filter, Connect? connect, BusinessResult businessResult)
    {
        ParameterHelper.CheckNullParameter(filter, nameof(filter));

        // Ids default to Guid.Empty and are copied from the filter only when set, so the later
        // checks on these locals treat unset and empty alike.
        Guid actionId = Guid.Empty;
        Guid harvestId = Guid.Empty;
        Guid supportId = Guid.Empty;

        businessResult ??= new BusinessResult();

        if (!GuidHelper.IsNullOrEmpty(filter.ActionId))
        {
            actionId = filter.ActionId;
        }

        if (!GuidHelper.IsNullOrEmpty(filter.HarvestId))
        {
            harvestId = filter.HarvestId;
        }

        if (!GuidHelper.IsNullOrEmpty(filter.SupportId))
        {
            supportId = filter.SupportId;
        }

        string query;
        Connect connectLocal;

        // Both stay null when the query is skipped or finds no movement; the returned row then
        // carries nulls.
        string premierMovementTiers = null;
        string premierMovementCode = null;
        // The scope option is derived from the caller's Connect. The connection is obtained inside
        // the scope and released in the finally before the scope is disposed.
        using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
        {
            connectLocal = DalHelper.GetConnectLocal(connect);
            try
            {
                // premier mouvement
                // si on a besoin de l'information
                if (filter.UsedFields == null || filter.UsedFields.Contains("PREMIER_MOUVEMENT_TIERS") || filter.UsedFields.Contains("PREMIER_MOUVEMENT_CODE"))
                {
                    // The query runs only when UsedFields is null, meaning every field is wanted,
                    // or when it names one of the two columns. Third is LEFT joined, so
                    // PREMIER_MOUVEMENT_TIERS can be NULL while the code is set.
                    query =
                    @" SELECT TOP 1
									    T.Name      AS PREMIER_MOUVEMENT_TIERS,
									    ASHM.Code   AS PREMIER_MOUVEMENT_CODE
							        FROM
									    PV.ActionSupport_HarvestMovement AS ASHM
                                        LEFT OUTER JOIN PV.Third AS T ON (ASHM.DomainId = T.DomainId AND ASHM.ThirdId = T.Id)
							        WHERE
									    ASHM.DomainId = @DomainId ";
                    if (!GuidHelper.IsNullOrEmpty(actionId))
                    {
                        query +=
                        @" AND
                                        ASHM.ActionId = @ActionId ";
                    }

                    if (!GuidHelper.IsNullOrEmpty(harvestId))
                    {
                        query +=
                        @" AND
                                        ASHM.HarvestId = @HarvestId ";
                    }

                    if (!GuidHelper.IsNullOrEmpty(supportId))
                    {
                        query +=
                        @" AND
                                        ASHM.SupportId = @SupportId ";
                    }

                    // Parameters are added under the same conditions that added the clauses above,
                    // so each @variable in the text is declared.
                    SqlCommand command = connectLocal.CreateSqlCommand(query);
                    command.Parameters.Clear();

                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    if (!GuidHelper.IsNullOrEmpty(actionId))
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                    }

                    if (!GuidHelper.IsNullOrEmpty(harvestId))
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestId", harvestId));
                    }

                    if (!GuidHelper.IsNullOrEmpty(supportId))
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupportId", supportId));
                    }

                    // On execute la commande
                    try
                    {
                        // No CloseConnection here. This reader is closed explicitly so the
                        // connection can then be released by the finally, independently of any
                        // reader.
                        SqlDataReader dataReaderMovements = command.ExecuteReader();
                        // Only the first row is read; an empty result leaves both values null.
                        if (dataReaderMovements.Read())
                        {
                            premierMovementCode = SqlQueryService.GetStringFromDataReader(dataReaderMovements, "PREMIER_MOUVEMENT_CODE");
                            premierMovementTiers = SqlQueryService.GetStringFromDataReader(dataReaderMovements, "PREMIER_MOUVEMENT_TIERS");
                        }

                        // The reader must be closed before the connection is handed back below.
                        dataReaderMovements.Close();
                    }
                    catch (SqlException ex)
                    {
                        // analyzing
                        new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);

                        // truly unexpected error
                        throw;
                    }
                }
            }
            catch (SqlException ex)
            {
                // analyzing
                new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);

                // truly unexpected error
                throw;
            }
            finally
            {
                // Runs on success and failure. It is given both the local and the caller's
                // Connect, leaving DalHelper to decide whether the connection is disposed.
                DalHelper.DisposeConnectLocal(connectLocal, connect); // on ferme la connexion
            }
        }

        // The result is built in memory after the connection is released, so the returned reader
        // needs no open connection. It always holds exactly one row, even when nothing was found.
        DataTable table = new DataTable
        {
            Locale = CultureInfo.CurrentCulture
        };

        table.Columns.Add("PREMIER_MOUVEMENT_TIERS", typeof(string));
        table.Columns.Add("PREMIER_MOUVEMENT_CODE", typeof(string));

        table.Rows.Add(
            premierMovementTiers,
            premierMovementCode);

        // CreateDataReader reads from the in-memory table, so closing it releases no database
        // resource.
        return table.CreateDataReader();
    }

    /// <summary>
    /// Charge les factures d'achat et de vente d'un exploitant que l'on souhaite imprimer
    /// </summary>
    /// <param name="filter">Le filtre d'impression</param>
    /// <param name="orderBy">Le tri</param>
    /// <param name="connect">Le connect servant à la connexion à la bdd</param>
    /// <param name="businessResult">Le résultat du procésus métier</param>
    /// <returns>Un IDataReader contenant les informations des factures</returns>
    public static IDataReader LoadHarvestInvoices(HarvestInvoicePrintingFilter filter, string orderBy, Connect? connect, BusinessResult businessResult)
    {
        ParameterHelper.CheckNullParameter(filter, nameof(filter));

        // Starts as an empty list and is replaced only when the filter supplies ids; the checks
        // below therefore never meet null.
        List<Guid> harvestInvoiceIds = new List<Guid>();
        Guid harvestId = Guid.Empty;

        businessResult ??= new BusinessResult();

        if (EnumerableHelper.IsNotNullOrEmpty(filter.HarvestInvoiceIds))
        {
            harvestInvoiceIds = filter.HarvestInvoiceIds;
        }

        if (!GuidHelper.IsNullOrEmpty(filter.HarvestId))
        {
            harvestId = filter.HarvestId;
        }

        Connect connectLocal = DalHelper.GetConnectLocal(connect);

        try
        {
            // Interpolated query: the two resource fragments supply the invoice kind name as
            // SOURCE and the client's department. The client Third is LEFT joined, so invoices
            // without a client still appear with NULL client columns. The farm, harvest year and
            // kind are INNER joined, so an invoice missing any of them is dropped.
            string query = @$"SELECT
                                    HI.HarvestInvoiceKindId AS IDT_SOURCE
                                    , {SqlQueryService.GetResourceString("PV_System.HarvestInvoiceKind.NameResourceId", "SOURCE")} 
                                    , HY.YearId AS CAMPAGNE
                                    , T.Name AS CLIENT
                                    , F.Name as EXPLOITATION
                                    , HI.Date AS DATE
                                    , HI.Code AS NO_FACTURE
                                    , HI.Id AS IDT_FACTURE
									, T.Address AS CLIENT_ADRESSE
                                    , T.PostalCode AS CLIENT_CODE_POSTAL
                                    , PV.City.Name AS CLIENT_COMMUNE
                                    , T.NationalIdentification AS CLIENT_NUM_SIRET , {SqlQueryService.GetResourceString("PV.Location.NameResourceId", "CLIENT_DEPARTEMENT")}
                                FROM
                                    PV.HarvestInvoice AS HI 
                                    LEFT OUTER JOIN PV.Third AS  T ON (HI.ThirdId = T.Id AND HI.DomainId = T.DomainId)
                                    INNER JOIN PV.Third AS F ON (HI.FarmId = F.Id AND HI.DomainId = F.DomainId)
                                    INNER JOIN PV.HarvestYear AS HY ON (HI.HarvestYearId = HY.Id AND HI.DomainId = HY.DomainId)
                                    INNER JOIN PV_System.HarvestInvoiceKind ON PV_System.HarvestInvoiceKind.Id = HI.HarvestInvoiceKindId
                                    LEFT OUTER JOIN PV.City ON T.DomainId = PV.City.DomainId AND T.CityId = PV.City.Id
                                    LEFT OUTER JOIN PV.Location ON PV.Location.Id = T.RegionLevel2LocationId ";

            // Lines and movements are joined only when filtering by harvest. This yields one row
            // per matching line, and the GROUP BY below collapses them back to one row per
            // invoice.
            if (!GuidHelper.IsNullOrEmpty(harvestId))
            {
                query += @"                
                                  INNER JOIN PV.HarvestInvoiceLine HIL ON (HI.Id = HIL.HarvestInvoiceId AND HI.DomainId = HIL.DomainId)
                                  INNER JOIN PV.ActionSupport_HarvestMovement ASHM ON (HIL.HarvestMovementId = ASHM.Id AND HIL.DomainId = ASHM.DomainId)
                              ";
            }

            // Only invoice kinds 1 and 2 are kept, whatever the filter holds.
            query += @"
                               WHERE
                                    HI.DomainId = @DomainId 
                                    AND HI.HarvestInvoiceKindId IN (2, 1) ";

            if (EnumerableHelper.IsNotNullOrEmpty(harvestInvoiceIds))
            {
                // @HarvestInvoiceIds is a table-valued parameter read through its Id column, so
                // the table built by CreateGuidTableParameter must expose Id.
                query += " AND HI.Id IN (SELECT Id FROM @HarvestInvoiceIds) ";
            }

            if (!GuidHelper.IsNullOrEmpty(harvestId))
            {
                query += " AND ASHM.HarvestId = @HarvestId ";
            }

            // FarmId is nullable, hence the .Value read when its parameter is added below.
            if (!GuidHelper.IsNullOrEmpty(filter.FarmId))
            {
                query += " AND HI.FarmId = @FarmId ";
            }

            // PeriodKind 2 filters by harvest year; any other value uses the date bounds. Each
            // bound is optional and inclusive, and with neither set no date restriction applies.
            if (filter.PeriodKind == 2)
            {
                query += " AND HI.HarvestYearId = @HarvestYearId ";
            }
            else
            {
                if (filter.StartingDate != null)
                {
                    query += " AND HI.Date >= @StartingDate ";
                }

                if (filter.EndingDate != null)
                {
                    query += " AND HI.Date <= @EndingDate ";
                }
            }
            // With no aggregate, this GROUP BY only removes duplicates from the line join. It must
            // list the source of every selected column, including both resource ids used by the
            // translated columns.
            query += @" GROUP BY
	                            HI.Id
	                            , HI.HarvestInvoiceKindId
                                , PV_System.HarvestInvoiceKind.NameResourceId
                                , HY.YearId
                                , T.Name
                                , F.Name
                                , HI.Date
                                , HI.Code
								, T.Address
                                , T.PostalCode
                                , PV.City.Name
                                , T.NationalIdentification
                                , PV.Location.NameResourceId ";
            // Because the query is grouped, SQL Server accepts in orderBy only expressions that
            // appear in the GROUP BY or the SELECT list.
            query += orderBy; // Attention ne pas faire un order by avant le group by, cela ne fonctionne pas sous sqlserver

            SqlCommand command = connectLocal.CreateSqlCommand(query);
            command.Parameters.Clear();

            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

            if (EnumerableHelper.IsNotNullOrEmpty(harvestInvoiceIds))
            {
                // Added only when ids exist, matching the IN clause condition above.
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestInvoiceIds", harvestInvoiceIds));
            }

            if (!GuidHelper.IsNullOrEmpty(harvestId))
            {
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestId", harvestId));
            }

            if (!GuidHelper.IsNullOrEmpty(filter.FarmId))
            {
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", filter.FarmId.Value));
            }

            if (filter.PeriodKind == 2)
            {
                // Added whenever PeriodKind is 2, with no emptiness check, matching the
                // unconditional year clause above.
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.HarvestYearId));
            }
            else
            {
                if (filter.StartingDate != null)
                {
                    command.Parameters.Add(SqlQueryService.CreateDateParameter("@StartingDate", filter.StartingDate));
                }

                if (filter.EndingDate != null)
                {
                    command.Parameters.Add(SqlQueryService.CreateDateParameter("@EndingDate", filter.EndingDate));
                }
            }

            // As in the movement loader, the caller must close the reader to close the connection.
            return command.ExecuteReader(CommandBehavior.CloseConnection);
        }
        catch (SqlException ex)
        {
            // analyzing
            new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);

            // truly unexpected error
            throw;
        }
    }

    /// <summary>
    /// Charge les lignes de facture d'achat et de vente d'un exploitant que l'on souhaite imprimer
    /// </summary>
    /// <param name="filter">Le filtre d'impression</param>
    /// <param name="orderBy">Le tri</param>
    /// <param name="connect">Le connect servant à la connexion à la bdd</param>
    /// <param name="businessResult">Le résultat du procésus métier</param>
    /// <returns>Un IDataReader contenant les informations des lignes de factures</returns>
    public static IDataReader LoadHarvestInvoiceLines(HarvestInvoiceLinePrintingFilter filter, string orderBy, Connect? connect, BusinessResult businessResult)
    {
        ParameterHelper.CheckNullParameter(filter, nameof(filter));

        // Null by default, unlike the invoice loader's empty list, so both later tests check for
        // null before Any.
        List<Guid> harvestInvoiceLineIds = null;

        businessResult ??= new BusinessResult();

        if (!EnumerableHelper.IsNullOrEmpty(filter.HarvestInvoiceLineIds))
        {
            harvestInvoiceLineIds = filter.HarvestInvoiceLineIds;
        }

        Connect connectLocal = DalHelper.GetConnectLocal(connect);

        try
        {
            // UNITE uses the translated unit symbol and falls back to U.Symbol when the
            // translation is NULL. The INNER joins drop a line lacking its movement, harvest line,
            // harvest, unit or invoice. The client columns come from the invoice's Third and may
            // be NULL.
            string query = @"SELECT
                                    HIL.Quantity AS QUANTITE
                                    ,HIL.Price AS PRIX_UNITAIRE
                                    ,HIL.SortedOrder AS NUM_ORDRE
                                    ,ASHM.HarvestId AS IDT_PDT_RECOLTE
                                    ,ASHM.Code AS NO_LIGNE
                                    ,H.Name AS PDT_RECOLTE
                                    ,U.Conversion AS CONVERSION_UNITE
                                    , ISNULL(" + SqlQueryService.GetResourceString("U.SymbolResourceId") + @", U.Symbol ) AS UNITE
                                    , T.Address AS CLIENT_ADRESSE
                                    , T.PostalCode AS CLIENT_CODE_POSTAL
                                    , PV.City.Name AS CLIENT_COMMUNE
                                    , T.NationalIdentification AS CLIENT_NUM_SIRET , " + SqlQueryService.GetResourceString("PV.Location.NameResourceId", "CLIENT_DEPARTEMENT") + @"
                                FROM
                                    PV.HarvestInvoiceLine HIL
                                    INNER JOIN PV.ActionSupport_HarvestMovement ASHM ON (HIL.DomainId = ASHM.DomainId AND HIL.HarvestMovementId = ASHM.Id)
                                    INNER JOIN PV.ActionSupport_Harvest ASH ON (ASHM.ActionId = ASH.ActionId AND ASHM.SupportId = ASH.SupportId AND ASHM.HarvestId = ASH.HarvestId AND ASHM.DomainId = ASH.DomainId)
                                    INNER JOIN PV.Harvest H ON (H.Id = ASH.HarvestId AND H.DomainId = ASH.DomainId)
                                    INNER JOIN PV.Unit U ON (ASH.UnitId = U.Id)
                                    INNER JOIN PV.HarvestInvoice HI ON (HIL.DomainId = HI.DomainId AND HIL.HarvestInvoiceId = HI.Id)
                                    LEFT OUTER JOIN PV.Third AS  T ON (HI.ThirdId = T.Id AND HI.DomainId = T.DomainId)
                                    LEFT OUTER JOIN PV.City ON T.DomainId = PV.City.DomainId AND T.CityId = PV.City.Id
                                    LEFT OUTER JOIN PV.Location ON PV.Location.Id = T.RegionLevel2LocationId 
                                WHERE
                                    HIL.DomainId = @DomainId ";

            // Restricts to the requested line ids through a table-valued parameter read by its Id
            // column.
            if (harvestInvoiceLineIds != null && harvestInvoiceLineIds.Any())
            {
                query += @" AND
                                HIL.Id IN (SELECT Id FROM @HarvestInvoiceLineIds) ";
            }

            // The harvest and invoice restriction applies only when both ids are set; either one
            // alone is ignored.
            if (!GuidHelper.IsNullOrEmpty(filter.HarvestId) && !GuidHelper.IsNullOrEmpty(filter.HarvestInvoiceId))
            {
                query += @" AND
                                ASHM.HarvestId = @HarvestId
                                AND
                                HI.Id = @HarvestInvoiceId ";
            }

            // Same period rule as the invoice loader, here read from PeriodKindId; no invoice-kind
            // restriction is applied to lines.
            if (filter.PeriodKindId == 2)
            {
                query += " AND HI.HarvestYearId = @HarvestYearId ";
            }
            else
            {
                if (filter.StartingDate.HasValue)
                {
                    query += " AND HI.Date >= @StartingDate ";
                }

                if (filter.EndingDate.HasValue)
                {
                    query += " AND HI.Date <= @EndingDate ";
                }
            }

            // No GROUP BY here: each invoice line yields one row, so orderBy may use any selected
            // or joined column.
            query += orderBy;

            SqlCommand command = connectLocal.CreateSqlCommand(query);
            command.Parameters.Clear();

            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

            if (harvestInvoiceLineIds != null && harvestInvoiceLineIds.Any())
            {
                // Added under the same null-and-Any test as its clause.
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestInvoiceLineIds", harvestInvoiceLineIds));
            }

            if (!GuidHelper.IsNullOrEmpty(filter.HarvestId) && !GuidHelper.IsNullOrEmpty(filter.HarvestInvoiceId))
            {
                // Both parameters are added together under the same two-id condition as the
                // clause.
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestId", filter.HarvestId));
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestInvoiceId", filter.HarvestInvoiceId));
            }

            if (filter.PeriodKindId == 2)
            {
                // Added whenever PeriodKindId is 2, without checking HarvestYearId for emptiness.
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.HarvestYearId));
            }
            else
            {
                if (filter.StartingDate.HasValue)
                {
                    command.Parameters.Add(SqlQueryService.CreateDateParameter("@StartingDate", filter.StartingDate));
                }

                if (filter.EndingDate.HasValue)
                {
                    command.Parameters.Add(SqlQueryService.CreateDateParameter("@EndingDate", filter.EndingDate));
                }
            }

            // The caller must close the returned reader, which closes the connection.
            return command.ExecuteReader(CommandBehavior.CloseConnection);
        }
        catch (SqlException ex)
        {
            // analyzing
            new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);

            // truly unexpected error
            throw;
        }
    }
}
