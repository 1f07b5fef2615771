/*
 * Builds and runs the read-only SQL queries behind printed reports on good practices, harvest
 * finalities, companies, delivery thirds and fertilizer delivery notes, each scoped to the current
 * domain through a @DomainId parameter. Most methods assemble the query text, append the caller's
 * orderBy string verbatim, bind GUID lists as table parameters, and return a live SqlDataReader
 * opened with CommandBehavior.CloseConnection, so the caller must close the reader to free the
 * connection. LoadDeliveryThirdCalculatedProperties instead reads one unit row inside a
 * transaction scope, releases its connection itself, and returns a one-row in-memory table. Where
 * a method catches SqlException, it passes it to SqlDataExceptionHandler to fill the business
 * result and then rethrows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.Data.MWC;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Fertilizing.FertilizerDelivery;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>
    /// Service gérant l'accès aux données pour la couche service.
    /// </summary>
    public partial class DataAccessDalService
    {
        /// <summary>
        /// Charger la liste des bonnes pratiques.
        /// </summary>
        /// <param name="actionIds">Les identifiants des ACTIONS.</param>
        /// <param name="orderBy">Ordre de tri.</param>
        /// <param name="connect">Connexion au contexte de la BD.</param>
        /// <param name="businessResult">Résultat métier.</param>
        /// <returns>Classe IDataReader.</returns>
        public static IDataReader LoadActionGoodPracticeReport(List<Guid> actionIds, string orderBy, Connect connect, BusinessResult businessResult)
        {           
            // The connection is not disposed here: it is handed to the reader below, and closing
            // that reader is what closes the connection.
            Connect connectLocal = DalHelper.GetConnectLocal(connect);
            string selectTxt = @"
                                SELECT
                                    GP.ShortName            AS NOM_COURT_BONNE_PRATIQUE,
                                    GP.Name                 AS NOM_LONG_BONNE_PRATIQUE,
                                    GP.GoodPracticeKindId   AS TYPE_BONNE_PRATIQUE
                                FROM
                                    PV.CuadernoAction_GoodPractice AS CA_GP
                                    INNER JOIN PV_System.GoodPractice AS GP ON (CA_GP.GoodPracticeId = GP.Id)
                                WHERE
                                    CA_GP.DomainId = @DomainId 
                                AND
                                    CA_GP.ActionId IN (SELECT Id From @ActionIds)
                        ";
            // orderBy is concatenated as raw SQL after the WHERE clause, so it must be empty or a
            // complete ORDER BY clause; a null string adds nothing, since C# string concatenation
            // treats null as empty.
            selectTxt += orderBy;

            SqlCommand sqlCommand = connectLocal.CreateSqlCommand(selectTxt);
            // Clearing first guarantees that only the parameters bound below reach the command,
            // whatever the helper may have attached.
            sqlCommand.Parameters.Clear();
            // The domain value comes from the helper itself, not from the caller, and every query
            // here uses it to keep rows within one domain.
            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            // A null or empty action list is sent as an empty table, so no row is returned.
            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", actionIds ?? new List<Guid>()));

            // The caller owns the returned reader and must close or dispose it; CloseConnection
            // makes that single close also release the database connection.
            return sqlCommand.ExecuteReader(CommandBehavior.CloseConnection);
        }

        /// <summary>
        /// Charger la liste des finalités de récolte.
        /// </summary>
        /// <param name="actionIds">Les identifiants des ACTIONS.</param>
        /// <param name="harvestId">Identifiant d'un type de récolte.</param>
        /// <param name="orderBy">Ordre de tri.</param>
        /// <param name="connect">Connexion au contexte de la BD.</param>
        /// <param name="businessResult">Résultat métier.</param>
        /// <returns>Classe IDataReader.</returns>
        public static IDataReader LoadPurposeHarvestProductReport(List<Guid> actionIds, Guid? harvestId, string orderBy, Connect connect, BusinessResult businessResult)
        {
            Connect connectLocal = DalHelper.GetConnectLocal(connect);
            string selectTxt = @"
                                SELECT
                                    HF.Name         AS NOM_FINALITE
                                FROM
                                    PV.ActionHarvestFinality AS AHF
                                    INNER JOIN PV_System.HarvestFinality AS HF ON (AHF.HarvestFinalityId = HF.Id)
                                WHERE
                                    AHF.DomainId = @DomainId
                        ";

            // Unlike LoadActionGoodPracticeReport, a null or empty action list removes the action
            // condition entirely, so every finality of the domain is returned (still narrowed by
            // harvestId if given) instead of none.
            if (actionIds != null && actionIds.Count > 0)
            {
                selectTxt +=
                            @"
                            AND
                            AHF.ActionId IN (SELECT Id From @ActionIds) " ;
            }

            // The harvest condition is added only when GuidHelper.IsNullOrEmpty rejects the value;
            // otherwise finalities of all harvests are kept.
            if (!GuidHelper.IsNullOrEmpty(harvestId))
            {
                selectTxt +=
                            @"
                                    AND
                                    AHF.HarvestId = @HarvestId ";
            }
            // The sort clause must come last, after all optional AND conditions have been
            // appended.
            selectTxt += orderBy;
            SqlCommand sqlCommand = connectLocal.CreateSqlCommand(selectTxt);
            sqlCommand.Parameters.Clear();
            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

            // These conditions must mirror the ones that built the text: if the text names
            // @ActionIds or @HarvestId without the matching parameter, SQL Server rejects the
            // batch with an undeclared variable error.
            if (actionIds != null && actionIds.Count > 0)
            {
                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", actionIds));
            }

            if (!GuidHelper.IsNullOrEmpty(harvestId))
            {
                // Reading harvestId.Value relies on the same check above having excluded a null
                // value.
                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestId", harvestId.Value));
            }

            return sqlCommand.ExecuteReader(CommandBehavior.CloseConnection);
        }

        /// <summary>
        /// Charger les sociétés.
        /// </summary>
        /// <param name="filter">Représente les filtres possibles sur la clause where.</param>
        /// <param name="connect">Connexion au contexte de la BD.</param>
        /// <param name="businessResult">Résultat métier.</param>
        /// <returns>Classe IDataReader.</returns>
        public static IDataReader LoadCompany(CompanyFilter filter, Connect connect, BusinessResult businessResult)
        {
            // The filter is required because its CompanyIds list decides the WHERE clause below.
            ParameterHelper.CheckNullParameter(filter, "filter");
            
            // A local BusinessResult stands in when none is given, so the exception handler always
            // has a target; the caller never sees this instance.
            if (null == businessResult)
            {
                businessResult = new BusinessResult();
            }
            Connect connectLocal = DalHelper.GetConnectLocal(connect);
            try
            {
                // The LEFT OUTER JOIN on City keeps companies whose third has no city, with null
                // postal code, city name and INSEE code; the inner join on Third drops companies
                // without a matching third row in the same domain.
                string selectTxt =
                        @"SELECT 
                                Company.CompanyId as IDT_SOCIETE,
                                Third.JuridicalStatusId as STATUT_JURIDIQUE,
                                Company.CompanyKindId as TYPE_SOCIETE,
                                Third.Name as RAISON_SOCIALE,
                                Third.NationalIdentification as NUM_SIRET,
                                Third.Comment as COMMENTAIRE,
                                Third.CountryLocationId as PAYS,
                                Third.Address as ADRESSE,
                                Third.AddressComplement as COMPLEMENT_ADRESSE,
                                City.PostalCode as CODE_POSTAL,
                                City.Name as COMMUNE,
                                City.Code as INSEE,
                                Third.Telephone as TELEPHONE,
                                Third.MobilePhone as TEL_MOBILE,
                                Third.Fax as FAX,
                                Third.EmailAddress as EMAIL,
                                Third.UrlAddress as SITE_WEB,
                                Company.TitlePageBitmap as LOGO_PAGE_TITRE,
                                Company.HeaderPageBitmap as LOGO_PAGE_ENTETE
                        FROM
                                PV.Company as Company 
                                    INNER JOIN PV.Third as Third
                                        ON (Company.DomainId = Third.DomainId AND Company.CompanyId = Third.Id)
                                    LEFT OUTER JOIN PV.City as City
                                        ON (Third.DomainId = City.DomainId AND Third.CityId = City.Id)
                        WHERE
                                Company.DomainId = @DomainId ";

                // With no ids the query is made to match nothing: CompanyId IS NULL can never hold
                // for a row joined through Company.CompanyId = Third.Id, so an empty or null list
                // yields a reader with the columns but zero rows.
                if (filter.CompanyIds != null && filter.CompanyIds.Count > 0)
                {
                    selectTxt += @" AND 
                                Company.CompanyId IN (SELECT Id FROM @CompanyIds) ";
                }
                else
                {
                    selectTxt += @" AND Company.CompanyId IS NULL ";
                }
                SqlCommand sqlCommand = connectLocal.CreateSqlCommand(selectTxt);
                sqlCommand.Parameters.Clear();
                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                // The table parameter is bound only in the branch whose SQL text references
                // @CompanyIds.
                if (filter.CompanyIds != null && filter.CompanyIds.Count > 0)
                {
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CompanyIds", filter.CompanyIds));
                }
                return sqlCommand.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException e)
            {
                // The handler records the SQL error in businessResult, then the bare throw
                // rethrows the same exception with its stack trace intact.
                new SqlDataExceptionHandler<object>().Analyze(e, businessResult);
                throw;
            }
        }

        /// <summary>
        /// Charger les tiers de livraison.
        /// </summary>
        /// <param name="filter">Un filtre sur les tiers de livraison.</param>
        /// <param name="orderBy">Ordre de tri.</param>
        /// <param name="connect">Connexion au contexte de la BD.</param>
        /// <param name="businessResult">Résultat métier.</param>
        /// <returns>Classe IDataReader.</returns>
        public static IDataReader LoadDeliveryThird(DeliveryThirdFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");

            List<Guid> deliveryThirdIds = null;

            if (null == businessResult)
            {
                businessResult = new BusinessResult();
            }

            // The filter's list is used by reference, not copied; a list with no ids gives no
            // rows, because the IN subquery has nothing to match.
            if (filter.DeliveryThirdIds != null)
            {
                deliveryThirdIds = filter.DeliveryThirdIds;
            }

            Connect connectLocal = DalHelper.GetConnectLocal(connect);

            try
            {
                // Only the id and name of each delivery third are read, and only for ids in the
                // list and in the current domain.
                string selectTxt = @"SELECT
                                PV.Third.Id     AS IDT,
                                PV.Third.Name   AS NOM
                          FROM
                                PV.Third
                          WHERE
                                PV.Third.DomainId = @DomainId
                                AND
                                PV.Third.Id IN (SELECT Id FROM @DeliveryThirdIds) ";

                // The sort clause is appended straight after the IN condition, so it must be a
                // whole ORDER BY clause or empty.
                selectTxt += orderBy;

                SqlCommand sqlCommand = connectLocal.CreateSqlCommand(selectTxt);

                sqlCommand.Parameters.Clear();

                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@DeliveryThirdIds", deliveryThirdIds));

                return sqlCommand.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException e)
            {
                new SqlDataExceptionHandler<object>().Analyze(e, businessResult);
                throw;
            }
        }

        /// <summary>
        /// Charger les propriétés calculées des tiers de livraison.
        /// </summary>
        /// <param name="filter">Un filtre sur les champs du dataSet DeliveryThirdCalculatedProperties.</param>
        /// <param name="connect">Connexion au contexte de la BD.</param>
        /// <param name="businessResult">Résultat métier.</param>
        /// <returns>Classe IDataReader.</returns>
        public static IDataReader LoadDeliveryThirdCalculatedProperties(DeliveryThirdCalculatedPropertiesFilter filter, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");

            // These defaults are what the result row carries when the lookup is skipped or finds
            // no row: an empty symbol and a coefficient of 1.
            string unitSymbol = string.Empty;
            decimal unitConversion = 1;

            // Both ids are Guid values and cannot be null, so absence is tested below with
            // GuidHelper.IsNullOrEmpty rather than a null check.
            Guid deliveryThirdId = filter.DeliveryThirdId;
            Guid harvestYearId = filter.HarvestYearId;
            List<Guid> selectedPlotIds = null;

            if (null == businessResult)
            {
                businessResult = new BusinessResult();
            }

            // selectedPlotIds stays null unless the filter holds at least one plot, so later
            // checks only need IsNotNullOrEmpty on the local.
            if (filter.SelectedPlotIds.IsNotNullOrEmpty())
            {
                selectedPlotIds = filter.SelectedPlotIds;
            }

            // The scope option is derived from the caller's connect; the scope wraps only the unit
            // lookup and is disposed before the result table is built.
            using (TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                // Unlike the other methods, this connection is released in the finally block,
                // because the returned reader comes from an in-memory table and not from the
                // database.
                Connect connectLocal = DalHelper.GetConnectLocal(connect);
                try
                {
                    // Uniquement si les champs calculés sont utilisés
                    if (filter.UsedFields == null || filter.UsedFields.Contains("UNITE_QTE_RECOLTEE_TOTALE") || filter.UsedFields.Contains("COEF_UNITE_QTE_RECOLTEE_TOTALE"))
                    {
                        // TOP 1 with ORDER BY UnitConversion DESC picks, among real harvest
                        // actions, the unit with the largest conversion; for example rows with
                        // Conversion 1000 and 1 give the 1000 row. The inner joins count only
                        // actions that have a harvest movement, a harvest, a unit and a plot in
                        // the same domain.
                        string unitSubSelect = @"
								SELECT TOP 1 
									PV.Unit.Symbol as UnitSymbol,
									PV.Unit.Conversion as UnitConversion
								FROM
									PV.Action
									INNER JOIN PV.ActionSupport_Harvest  ON (PV.ActionSupport_Harvest.DomainId = PV.Action.DomainId AND PV.ActionSupport_Harvest.ActionId = PV.Action.Id)
                                        INNER JOIN PV.ActionSupport_HarvestMovement ON (PV.ActionSupport_HarvestMovement.DomainId = PV.ActionSupport_Harvest.DomainId AND PV.ActionSupport_HarvestMovement.ActionId = PV.ActionSupport_Harvest.ActionId AND PV.ActionSupport_HarvestMovement.HarvestId = PV.ActionSupport_Harvest.HarvestId AND PV.ActionSupport_HarvestMovement.SupportId = PV.ActionSupport_Harvest.SupportId)      
									INNER JOIN PV.Harvest  ON (PV.Harvest.DomainId = PV.Action.DomainId AND PV.Harvest.Id = PV.ActionSupport_Harvest.HarvestId)
                                        INNER JOIN PV.Unit  ON PV.ActionSupport_Harvest.UnitId = PV.Unit.Id
									INNER JOIN PV.Plot  ON (PV.Plot.DomainId = PV.Action.DomainId AND PV.Plot.SupportId = PV.ActionSupport_Harvest.SupportId)
								WHERE
									PV.Action.DomainId = @DomainId
									AND
									PV.Action.ActionStatusId = @ActionStatusId ";

                        // Without a harvest year, actions of every year are considered.
                        if (!GuidHelper.IsNullOrEmpty(harvestYearId))
                        {
                            unitSubSelect += " AND PV.Action.HarvestYearId = @HarvestYearId";
                        }
                        // The plot condition is added only for a non-empty selection; otherwise
                        // all plots qualify.
                        if (selectedPlotIds.IsNotNullOrEmpty())
                        {
                            unitSubSelect += @" AND
                                            PV.Plot.Id IN (Select Id From @SelectedPlotIds) ";
                        }
                        // An empty delivery third does not mean all thirds: the else branch
                        // restricts the lookup to movements whose ThirdId is NULL.
                        if (!GuidHelper.IsNullOrEmpty(deliveryThirdId))
                        {
                            unitSubSelect += @" AND
                                            PV.ActionSupport_HarvestMovement.ThirdId = @DeliveryThirdId ";
                        }
                        else
                        {
                            unitSubSelect += @" AND
                                            PV.ActionSupport_HarvestMovement.ThirdId IS NULL ";
                        }
                        // The ORDER BY must follow every optional condition, which is why it is
                        // appended last.
                        unitSubSelect += @" 
                                            ORDER BY UnitConversion DESC ";
                        SqlCommand sqlCommand = connectLocal.CreateSqlCommand(unitSubSelect);
                        sqlCommand.Parameters.Clear();

                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@HarvestKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(HarvestKinds.PLOT),
                                                                                     System.Globalization.CultureInfo.InvariantCulture)));
                        // Only actions whose status matches the REAL status id take part in the
                        // lookup.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", GetActionStatusesId(ActionStatuses.REAL)));

                        if (!GuidHelper.IsNullOrEmpty(harvestYearId))
                        {
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                        }
                        if (selectedPlotIds.IsNotNullOrEmpty())
                        {
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SelectedPlotIds", selectedPlotIds));
                        }

                        // The @DeliveryThirdId parameter is bound only on the branch that compares
                        // against it; the IS NULL branch needs none.
                        if (!GuidHelper.IsNullOrEmpty(deliveryThirdId))
                        {
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@DeliveryThirdId", deliveryThirdId));
                        }
                        try
                        {
                            // This reader is opened without CloseConnection because the connection
                            // is released in the finally block below; it must be closed before
                            // leaving the scope.
                            SqlDataReader dr = sqlCommand.ExecuteReader();
                            // Only the first row is read, which is the highest conversion given
                            // the sort; when there is none, the defaults set above stay in place.
                            if (dr.Read())
                            {
                                unitSymbol = SqlQueryService.GetStringFromDataReader(dr, "UnitSymbol");
                                unitConversion = SqlQueryService.GetDecimalFromDataReader(dr, "UnitConversion");
                            }
                            dr.Close();
                        }
                        catch (SqlException e)
                        {
                            new SqlDataExceptionHandler<object>().Analyze(e, businessResult);
                            throw;
                        }
                    }
                }
                catch (SqlException e)
                {
                    new SqlDataExceptionHandler<object>().Analyze(e, businessResult);
                    throw;
                }
                finally
                {
                    // Runs on success and on failure, so the connection obtained here is handed
                    // back whether or not the lookup threw.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            // Créer une dataTable avec les champs calculés
            using (DataTable table = new DataTable())
            {
                // Setting the locale to the current culture governs how the table compares and
                // formats its values.
                table.Locale = System.Globalization.CultureInfo.CurrentCulture;
                // The column names match the field names tested against UsedFields above.
                table.Columns.Add("UNITE_QTE_RECOLTEE_TOTALE", typeof(string));
                table.Columns.Add("COEF_UNITE_QTE_RECOLTEE_TOTALE", typeof(decimal));

                // Exactly one row is always produced; for example, when UsedFields lists neither
                // field the lookup is skipped and the row is ("", 1).
                table.Rows.Add(unitSymbol, unitConversion);

                // The returned reader reads from the in-memory table and holds no database
                // connection.
                return table.CreateDataReader();
            }
        }

        /// <summary>
        /// Charger les données de bon de livraison.
        /// </summary>
        /// <param name="filter">Représente les filtres possibles sur la clause where.</param>
        /// <param name="orderBy">Ordre de tri.</param>
        /// <param name="connect">Connexion au contexte de la BD.</param>
        /// <param name="businessResult">Résultat métier.</param>
        /// <returns>Classe IDataReader.</returns>
        public static IDataReader LoadFertilizerDeliveryNote(FertilizerDeliveryNoteFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");

            if (null == businessResult)
            {
                businessResult = new BusinessResult();
            }

            Connect connectLocal = DalHelper.GetConnectLocal(connect);

            try
            {
                // The batch first declares a table variable and fills it with the count of
                // spreading rows per delivery note; the INSERT produces no result set, so the
                // first result the reader sees is the main SELECT.
                string selectTxt =
                    @"DECLARE @TableManuringTemp TABLE 
								(FertilizerDeliveryNoteId uniqueidentifier, ManuringNumber int) 
							    INSERT INTO @TableManuringTemp (FertilizerDeliveryNoteId, ManuringNumber) 
								(SELECT
	                                FertilizerDeliveryNoteId,
	                                COUNT(Id)
                                FROM
	                                PV.FertilizerDeliveryNote_Spreading
                                WHERE
	                                DomainId = @DomainId ";  
	            
	            // When ids are given, the counts are computed only for those notes; with none,
	            // every note of the domain is counted, while the main SELECT still filters on the
	            // same id list.
	            if (filter.FertilizerDeliveryNoteIds != null && filter.FertilizerDeliveryNoteIds.Count > 0)
                {
	            selectTxt += @" AND
                                  FertilizerDeliveryNoteId IN (SELECT Id FROM @FertilizerDeliveryNoteIds) ";
	            }
	            // The GROUP BY also closes the parenthesis opened before the inner SELECT, so it
	            // must remain the last piece of the INSERT statement.
	            selectTxt += @" GROUP BY FertilizerDeliveryNoteId) ";
                
                // The counts join through a LEFT OUTER JOIN, so a note with three spreading rows
                // shows NBRE_EPANDAGES = 3 and a note with none shows NULL. EFFLUENT_UNITE uses
                // the SQL expression from GetResourceString and falls back to Unit.Symbol when it
                // is NULL. The dataset join adds the condition built by FertilizerDataSetYearMatch
                // from the note's domain, fertilizer and harvest year. Every non-aggregate column,
                // including Unit.SymbolResourceId and Unit.Symbol, is listed in GROUP BY, so a new
                // output column must be added there too.
                selectTxt += @"SELECT 
                                    FertilizerDeliveryNote.Id                       AS IDT,
                                    FertilizerDeliveryNote.DeliveryDate             AS DATE_LIVRAISON,
                                    FertilizerDeliveryNote.Code                     AS CODE, 
                                    FarmGroup.Name                                  AS NOM_GROUPE_EXPLOITATION,
                                    FarmCompany.HeaderPageLogoName                  AS EXPLOIT_NOM_ENTETE_DE_PAGE_SOCIETE,
                                    FarmCompany.HeaderPageLogo                      AS EXPLOIT_LOGO_ENTETE_DE_PAGE_SOCIETE,
                                    FarmCompanyOrganization.HeaderPageLogoName      AS EXPLOIT_NOM_ENTETE_DE_PAGE_SOCIETE_MERE,
                                    FarmCompanyOrganization.HeaderPageLogo          AS EXPLOIT_LOGO_ENTETE_DE_PAGE_SOCIETE_MERE,
                                    Producer.Id                                     AS PRODUCTEUR_IDT,
                                    Producer.Name                                   AS PRODUCTEUR_NOM,
                                    Producer.FirstName                              AS PRODUCTEUR_PRENOM,
                                    Producer.Address                                AS PRODUCTEUR_ADRESSE,
                                    Producer.AddressComplement                      AS PRODUCTEUR_COMPLEMENT_ADRESSE,
                                    Producer_City.PostalCode                        AS PRODUCTEUR_CODE_POSTAL,
                                    Producer_City.Name                              AS PRODUCTEUR_VILLE,
                                    Producer.NationalIdentification                 AS PRODUCTEUR_SIRET,
                                    Producer_Farm.PACIdentification                 AS PRODUCTEUR_NUM_PACAGE,
                                    Receiver.Id                                     AS RECEVEUR_IDT,
                                    Receiver.Name                                   AS RECEVEUR_NOM,
                                    Receiver.FirstName                              AS RECEVEUR_PRENOM,
                                    Receiver.Address                                AS RECEVEUR_ADRESSE,
                                    Receiver.AddressComplement                      AS RECEVEUR_COMPLEMENT_ADRESSE,
                                    Receiver_City.PostalCode                        AS RECEVEUR_CODE_POSTAL,
                                    Receiver_City.Name                              AS RECEVEUR_VILLE,
                                    Receiver.NationalIdentification                 AS RECEVEUR_SIRET,
                                    Receiver_Farm.PACIdentification                 AS RECEVEUR_NUM_PACAGE,
                                    Supply.Name                                     AS EFFLUENT_NOM,
                                    FertilizerDataSet.N                             AS TENEUR_N,
                                    FertilizerDataSet.P2O5                          AS TENEUR_P,
                                    FertilizerDataSet.K2O                           AS TENEUR_K,
                                    FertilizerDataSet.CaO                           AS TENEUR_CaO,
                                    FertilizerDataSet.MgO                           AS TENEUR_MgO,
                                    FertilizerDataSet.SO3                           AS TENEUR_SO3,
                                    Unit_2.Conversion                               AS COEFF_CONV_UNITE_TENEUR_EFFLUENT,
                                    ISNULL(" + SqlQueryService.GetResourceString("Unit.SymbolResourceId") + @", Unit.Symbol ) AS EFFLUENT_UNITE,
                                    FertilizerDeliveryNote.Quantity                 AS QUANTITE_TOTALE_EPANDUE,
                                    Unit.Conversion                                 AS QUANTITE_EFFLUENT_COEFF_UNITE,
                                    TableManuringTemp.ManuringNumber                AS NBRE_EPANDAGES,
                                    Fertilizer.IsStandardizedOrApproved			    AS FERTILISANT_NORME_OU_HOMOLOGUE,
                                    FertilizerDataSet.LivestockOrigin               AS POURCENTAGE_ORIGINE_ELEVAGE
                        FROM
                                    PV.FertilizerDeliveryNote AS FertilizerDeliveryNote
                                    INNER JOIN PV.Third AS Producer ON (FertilizerDeliveryNote.DomainId = Producer.DomainId AND FertilizerDeliveryNote.ProducerId = Producer.Id)
                                    INNER JOIN PV.Third AS Receiver ON (FertilizerDeliveryNote.DomainId = Receiver.DomainId AND FertilizerDeliveryNote.ReceiverId = Receiver.Id)
                                    LEFT OUTER JOIN PV.Supply AS Supply ON (FertilizerDeliveryNote.DomainId = Supply.DomainId AND FertilizerDeliveryNote.FertilizerId = Supply.Id)
                                    LEFT OUTER JOIN PV.Unit AS Unit ON Supply.UnitId = Unit.Id
                                    INNER JOIN PV.FarmGroup AS FarmGroup ON (FertilizerDeliveryNote.DomainId = FarmGroup.DomainId AND FertilizerDeliveryNote.FarmGroupId = FarmGroup.Id)
                                    LEFT OUTER JOIN PV.Company AS FarmCompany ON (FarmCompany.DomainId = FarmGroup.DomainId AND FarmCompany.CompanyId = FarmGroup.CompanyId)
                                    LEFT OUTER JOIN PV.Company AS FarmCompanyOrganization ON ( FarmCompanyOrganization.DomainId = FarmGroup.DomainId AND FarmCompanyOrganization.CompanyKindId = 2)
                                    LEFT OUTER JOIN PV.FertilizerDataSet AS FertilizerDataSet ON (FertilizerDataSet.DomainId = FertilizerDeliveryNote.DomainId AND FertilizerDataSet.FertilizerSupplyId = FertilizerDeliveryNote.FertilizerId AND " + FertilizerDataSetYearMatch("FertilizerDataSet", "FertilizerDeliveryNote.DomainId", "FertilizerDeliveryNote.FertilizerId", "FertilizerDeliveryNote.HarvestYearId") + @")
                                    LEFT OUTER JOIN PV.Fertilizer AS Fertilizer ON (Fertilizer.DomainId = Supply.DomainId AND Fertilizer.FertilizerId = Supply.Id)
                                    LEFT OUTER JOIN PV_System.SupplyKind AS SupplyKind ON SupplyKind.Id = Supply.SupplyKindId
                                    LEFT OUTER JOIN PV.Unit as Unit_2 ON Unit_2.Id = SupplyKind.ComponentDataUnitId
                                    LEFT OUTER JOIN PV.City AS Producer_City ON (Producer_City.DomainId = Producer.DomainId AND Producer_City.Id = Producer.CityId)
                                    LEFT OUTER JOIN PV.City AS Receiver_City ON (Receiver_City.DomainId = Receiver.DomainId AND Receiver_City.Id = Receiver.CityId)
                                    LEFT OUTER JOIN PV.Farm AS Producer_Farm ON (Producer_Farm.DomainId = Producer.DomainId AND Producer.Id = Producer_Farm.FarmId)
                                    LEFT OUTER JOIN PV.Farm AS Receiver_Farm ON (Receiver_Farm.DomainId = Receiver.DomainId AND Receiver.Id = Receiver_Farm.FarmId)
                                    LEFT OUTER JOIN @TableManuringTemp AS TableManuringTemp ON TableManuringTemp.FertilizerDeliveryNoteId = FertilizerDeliveryNote.Id
                        WHERE
                                    FertilizerDeliveryNote.DomainId = @DomainId
                                    AND
                                    FertilizerDeliveryNote.Id IN (SELECT Id FROM @FertilizerDeliveryNoteIds)
                        GROUP BY
                                    FertilizerDeliveryNote.Id, FertilizerDeliveryNote.DeliveryDate, FertilizerDeliveryNote.Code, FarmGroup.Name, Producer.Name, Producer.FirstName, Producer.Address, Producer.AddressComplement,
                                    Producer_City.PostalCode, Producer_City.Name, Receiver.Name, Receiver.FirstName, Receiver.Address, Receiver.AddressComplement, Receiver_City.PostalCode, Receiver_City.Name, Supply.Name, FertilizerDataSet.N,
                                    FertilizerDataSet.P2O5, FertilizerDataSet.K2O, FertilizerDataSet.CaO, FertilizerDataSet.MgO, FertilizerDataSet.SO3, Unit.SymbolResourceId, Unit.Symbol, Producer.Id, Receiver.Id, Unit_2.Conversion, Unit.Conversion,
                                    Receiver.NationalIdentification , Receiver_Farm.PACIdentification , Producer.NationalIdentification , Producer_Farm.PACIdentification, FertilizerDeliveryNote.Quantity, TableManuringTemp.ManuringNumber, FarmCompany.HeaderPageLogoName
                                    , FarmCompany.HeaderPageLogo, FarmCompanyOrganization.HeaderPageLogoName, FarmCompanyOrganization.HeaderPageLogo
                                    , Fertilizer.IsStandardizedOrApproved, FertilizerDataSet.LivestockOrigin";

                // The sort clause is appended after the GROUP BY list and must therefore be a full
                // ORDER BY clause or empty.
                selectTxt += orderBy;

                SqlCommand sqlCommand = connectLocal.CreateSqlCommand(selectTxt);

                sqlCommand.Parameters.Clear();

                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // The same id list serves two places: it feeds the spreading count when non-empty
                // and the main WHERE condition.
                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertilizerDeliveryNoteIds", filter.FertilizerDeliveryNoteIds));

                // The caller owns the reader; closing it closes the connection because of
                // CloseConnection.
                return sqlCommand.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException e)
            {
                new SqlDataExceptionHandler<object>().Analyze(e, businessResult);
                throw;
            }
        }
    }
}
