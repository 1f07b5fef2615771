/*
 * Builds the data for plot printouts: a harvest movement listing, a total per active substance of
 * the quantities applied to plots, and a one-row table of values computed over the selected plots.
 * LoadHarvestMovements and LoadPlotActiveSubstancesCalculatedProperties read everything into an
 * in-memory DataTable and return its reader. LoadPlotActiveSubstances instead returns a live
 * SqlDataReader that closes its connection when it is closed. All three are limited to the current
 * domain through @DomainId and take identifier sets as table-valued parameters. Two of them also
 * read rows of the domain passed as @LanlavikDomainId. An empty plot list becomes an "Id IS NULL"
 * condition rather than an empty table parameter.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Reporting.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Lanlavik.PV.Engine.DataAccess
{
	public partial class DataAccessDalService
    {
        #region Printing

        /// <summary>
        /// Returns one row per harvest movement listed in filter.ActionSupportHarvestMovementIds,
        /// with every characteristic of the movement folded into TEXTE_CARACTERISTIQUES. The SQL
        /// gives one row per characteristic, so the method reads rows in order and writes an output
        /// row each time ASHM_ID changes. Rows of one movement must therefore be adjacent, which
        /// depends on orderBy. businessResult must not be null, because its IsSuccess is read after
        /// the query.
        /// </summary>
        public static System.Data.IDataReader LoadHarvestMovements(HarvestMovementsFilter filter, string orderBy, Lanlavik.Progiciel.Data.Connect connect, Lanlavik.Data.BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");

            // These locals hold the movement being built. They are overwritten each time a new
            // ASHM_ID appears and written to the table when the id changes again or the reader
            // ends.
            string nomParcelle = null;
            string numLot = null;
            string nomLivre = null;
            DateTime dateDebutIntervention = new DateTime();
            StringBuilder texteCaracteristiques = new StringBuilder();
            decimal qte = 0;
            string symboleMovement = null;
            decimal conversionMovement = 0;
            string symboleRefMovement = null;
            decimal conversionMovementRef = 0;
            Guid interventionIdentifier = Guid.Empty;
            Guid productIdentifier = Guid.Empty;
            Guid actionSupportHarvestMovementId = Guid.Empty;
            string interventionComment = null;

            // The schema is defined before the empty check, so even an empty result exposes all
            // thirteen columns. Both Rows.Add calls pass their values in exactly this column
            // order.
            DataTable data = new DataTable()
            {
                Locale = CultureInfo.CurrentCulture,
            };

            data.Columns.Add("NOM_PARCELLE", typeof(string));
            data.Columns.Add("NUMERO_LOT", typeof(string));
            data.Columns.Add("NOM_LIVRE", typeof(string));
            data.Columns.Add("DATE_DEBUT_INTERVENTION", typeof(DateTime));
            data.Columns.Add("TEXTE_CARACTERISTIQUES", typeof(string));
            data.Columns.Add("QTE_MOUVEMENT_RECOLTE", typeof(decimal));
            data.Columns.Add("SYMBOLE_MOUVEMENT_RECOLTE", typeof(string));
            data.Columns.Add("CONVERSION_MOUVEMENT_RECOLTE", typeof(decimal));
            data.Columns.Add("SYMBOLE_REF_MOUVEMENT_RECOLTE", typeof(string));
            data.Columns.Add("CONVERSION_REF_MOUVEMENT_RECOLTE", typeof(decimal));
            data.Columns.Add("INTERV_IDT", typeof(Guid));
            data.Columns.Add("PRODUIT_RECOLTE_IDT", typeof(Guid));
            data.Columns.Add("INTERV_COMMENT", typeof(string));

            // A null or empty id list returns a reader with the schema and no rows, without
            // opening a session or sending SQL.
            if (filter.ActionSupportHarvestMovementIds == null || filter.ActionSupportHarvestMovementIds.IsEmpty())
            {
                return data.CreateDataReader();
            }

            // The characteristic joins are LEFT, so a movement without characteristics still gives
            // one row with null characteristic columns. ItemListVariable is matched by comparing
            // MC.Value with the 36-character text form of ILV.Id, so a value holding a list-item
            // id resolves to its label. Units are accepted from the movement's domain or from
            // @LanlavikDomainId.
            string query =
                   @"
								SELECT 
                                    P.Name              AS NOM_PARCELLE,
                                    ISNULL(ASHM.Code,'')           AS NUMERO_LOT,
                                    T.Name              AS NOM_LIVRE,
                                    A.StartingDate      AS DATE_DEBUT_INTERVENTION,
                                    MC.Value            AS VALEUR_CARACTERISTIQUE,
                                    V.Name              AS LIBELLE_CARACTERISTIQUE,
                                    VE.UnitName         AS UNITE_CARACTERISTIQUE,
                                    ASHM.Quantity       AS QTE_MOUVEMENT_RECOLTE,
                                    U.Symbol            AS SYMBOLE_UNITE_MOUVEMENT,
                                    U.Conversion        AS CONVERSION_UNITE_MOUVEMENT,
                                    ASHM.ActionId       AS IDT_INTERVENTION,
                                    ASHM.SupportId      AS IDT_SUPPORT,
                                    ILV.Name            AS LIBELLE_ITEM_LISTE,
                                    ASHM.Id             AS ASHM_ID,
                                    UHARVEST.Symbol     AS SYMBOLE_UNITE_REF_MOUVEMENT,
                                    UHARVEST.Conversion AS CONVERSION_UNITE_REF_MOUVEMENT,
                                    ASHM.ActionId       AS INTERV_IDT,
                                    ASHM.HarvestId      AS PRODUIT_RECOLTE_IDT,
                                    A.Comment           AS INTERV_COMMENT
								FROM
                                        PV.ActionSupport_HarvestMovement AS ASHM
                                        INNER JOIN PV.Plot AS P ON (ASHM.DomainId = P.DomainId AND ASHM.SupportId = P.SupportId)
                                        INNER JOIN PV.ActionSupport_Harvest AS ASH ON (ASH.DomainId = ASHM.DomainId AND ASH.ActionId = ASHM.ActionId AND ASH.SupportId = ASHM.SupportId AND ASH.HarvestId = ASHM.HarvestId )
                                        INNER JOIN PV.Harvest AS H ON (H.DomainId = ASH.DomainId AND H.Id = ASH.HarvestId)
                                        INNER JOIN PV.Unit AS UHARVEST ON ((UHARVEST.DomainId = ASH.DomainId OR UHARVEST.DomainId = @LanlavikDomainId) AND H.UnitId = UHARVEST.Id)
                                        INNER JOIN PV.Unit AS U ON (U.Id = ASH.UnitId AND (U.DomainId = ASH.DomainId OR U.DomainId = @LanlavikDomainId))
                                        LEFT OUTER JOIN PV.Third AS T ON (ASHM.DomainId = T.DomainId AND ASHM.ThirdId = T.Id)
                                        INNER JOIN PV.Action AS A ON (A.DomainId = ASHM.DomainId AND A.Id = ASHM.ActionId)
                                        LEFT OUTER JOIN PV.Movement_Characteristic AS MC ON (ASHM.DomainID = MC.DomainId AND ASHM.Id = MC.ActionSupport_HarvestMovementId)
                                        LEFT OUTER JOIN PV.Variable AS V ON (MC.CharacteristicVariableId = V.Id AND MC.DomainId = V.DomainId)
                                        LEFT OUTER JOIN PV.VariableExtended AS VE ON (V.DomainId = VE.DomainId AND V.Id = VE.VariableId)
                                        LEFT OUTER JOIN PV.ItemListVariable AS ILV ON (MC.DomainId = ILV.DomainId AND MC.Value = convert(nvarchar(36), ILV.Id))
								WHERE
										ASHM.DomainId = @DomainId
										AND
                                        ASHM.Id IN (Select Id From @ActionSupportHarvestMovementIds)
                                    ";

            // To group rows, orderBy should keep each movement's rows together, for example an
            // ORDER BY that includes ASHM_ID. Without that, one movement can produce several
            // output rows.
            query += orderBy;

            // The session wraps the caller's connect and businessResult, and the handler type for
            // SQL errors is given as its generic argument.
            using (DataAccessSession<SqlDataExceptionHandler<object>> ds = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                using (DataAccessCommand command = ds.CreateSqlCommand(query))
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    // The movement ids go in as a table parameter that the query reads through the
                    // IN subquery.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionSupportHarvestMovementIds", filter.ActionSupportHarvestMovementIds));
                    using (DataAccessReaderResult dr = command.ExecuteReader())
                    {
                        // NOTE : pour chaque mouvement de récolte, on récupère les caracs des mouvements (une ligne par caractéristique)
                        // Il faut agréger les lignes pour un même mouvement en une seule ligne du résutat. 
                        // On construit ce résultat au fur à mesure.
                        while (dr.Read())
                        {
                            // A different ASHM_ID from the stored one marks the start of a new
                            // movement.
                            if (!GuidHelper.IsEqual(actionSupportHarvestMovementId, SqlQueryService.GetGuidFromDataReader(dr, "ASHM_ID")))
                            {
                                // Si on est sur un nouveau ASHM_ID, on ajoute la ligne des données (la précédente s'il y en a une )
                                if (!GuidHelper.IsNullOrEmpty(actionSupportHarvestMovementId))
                                {
                                    // Writes the finished previous movement before its locals are
                                    // replaced; the value order matches the columns defined above.
                                    data.Rows.Add(nomParcelle, numLot, nomLivre, dateDebutIntervention, texteCaracteristiques.ToString(), qte, symboleMovement, conversionMovement, symboleRefMovement, conversionMovementRef, interventionIdentifier, productIdentifier, interventionComment);
                                }

                                // Chargement des nouvelles valeurs
                                nomParcelle = SqlQueryService.GetStringFromDataReader(dr, "NOM_PARCELLE");
                                // Every scalar field is taken from the first row of the movement;
                                // later rows of the same movement add only characteristic text.
                                numLot = SqlQueryService.GetStringFromDataReader(dr, "NUMERO_LOT");
                                nomLivre = SqlQueryService.GetStringFromDataReader(dr, "NOM_LIVRE");
                                dateDebutIntervention = SqlQueryService.GetDateFromDataReader(dr, "DATE_DEBUT_INTERVENTION");
                                // A fresh builder for each movement keeps characteristics from
                                // spilling into the next row.
                                texteCaracteristiques = new StringBuilder();
                                // A list-item label wins over the raw value. Example: a
                                // characteristic "Calibre" whose value matches an item labelled
                                // "Gros" gives "Calibre : Gros"; a characteristic "Taux" with
                                // value 12 and unit "%" gives "Taux : 12 %". When both labels are
                                // empty, nothing is appended.
                                if (!StringHelper.IsNullOrEmpty(SqlQueryService.GetStringFromDataReader(dr, "LIBELLE_ITEM_LISTE")))
                                {
                                    texteCaracteristiques.Append(SqlQueryService.GetStringFromDataReader(dr, "LIBELLE_CARACTERISTIQUE") + " : " + SqlQueryService.GetStringFromDataReader(dr, "LIBELLE_ITEM_LISTE"));
                                }
                                else if (!StringHelper.IsNullOrEmpty(SqlQueryService.GetStringFromDataReader(dr, "LIBELLE_CARACTERISTIQUE")))
                                {
                                    texteCaracteristiques.Append(SqlQueryService.GetStringFromDataReader(dr, "LIBELLE_CARACTERISTIQUE") + " : " + SqlQueryService.GetStringFromDataReader(dr, "VALEUR_CARACTERISTIQUE") + " " + SqlQueryService.GetStringFromDataReader(dr, "UNITE_CARACTERISTIQUE"));
                                }
                                qte = SqlQueryService.GetDecimalFromDataReader(dr, "QTE_MOUVEMENT_RECOLTE");
                                symboleMovement = SqlQueryService.GetStringFromDataReader(dr, "SYMBOLE_UNITE_MOUVEMENT");
                                conversionMovement = SqlQueryService.GetDecimalFromDataReader(dr, "CONVERSION_UNITE_MOUVEMENT");
                                symboleRefMovement = SqlQueryService.GetStringFromDataReader(dr, "SYMBOLE_UNITE_REF_MOUVEMENT");
                                conversionMovementRef = SqlQueryService.GetDecimalFromDataReader(dr, "CONVERSION_UNITE_REF_MOUVEMENT");
                                interventionIdentifier = SqlQueryService.GetGuidFromDataReader(dr, "INTERV_IDT");
                                productIdentifier = SqlQueryService.GetGuidFromDataReader(dr, "PRODUIT_RECOLTE_IDT");
                                interventionComment = SqlQueryService.GetStringFromDataReader(dr, "INTERV_COMMENT");
                                // Stored last, so the following rows of the same movement take the
                                // else branch.
                                actionSupportHarvestMovementId = SqlQueryService.GetGuidFromDataReader(dr, "ASHM_ID");
                            }
                            else
                            {
                                // Sinon, si on est sur un meme ASHM_ID, agrège les caractéristiques
                                if (!StringHelper.IsNullOrEmpty(SqlQueryService.GetStringFromDataReader(dr, "LIBELLE_ITEM_LISTE")))
                                {
                                    // Later characteristics are joined with " | ". Continuing the
                                    // example, the text becomes "Taux : 12 % | Calibre : Gros".
                                    texteCaracteristiques.Append(" | " + SqlQueryService.GetStringFromDataReader(dr, "LIBELLE_CARACTERISTIQUE") + " : " + SqlQueryService.GetStringFromDataReader(dr, "LIBELLE_ITEM_LISTE"));
                                }
                                else if (!StringHelper.IsNullOrEmpty(SqlQueryService.GetStringFromDataReader(dr, "LIBELLE_CARACTERISTIQUE")))
                                {
                                    texteCaracteristiques.Append(" | " + SqlQueryService.GetStringFromDataReader(dr, "LIBELLE_CARACTERISTIQUE") + " : " + SqlQueryService.GetStringFromDataReader(dr, "VALEUR_CARACTERISTIQUE") + " " + SqlQueryService.GetStringFromDataReader(dr, "UNITE_CARACTERISTIQUE"));
                                }
                            }
                        }

                        // Traitement de la dernière ligne
                        if (!GuidHelper.IsNullOrEmpty(actionSupportHarvestMovementId))
                        {
                            // Needed because the loop writes a movement only when the id changes,
                            // so the last movement would otherwise be lost.
                            data.Rows.Add(nomParcelle, numLot, nomLivre, dateDebutIntervention, texteCaracteristiques.ToString(), qte, symboleMovement, conversionMovement, symboleRefMovement, conversionMovementRef, interventionIdentifier, productIdentifier, interventionComment);
                        }
                    }
                }

                // Complete is called only when businessResult reports success. The session is
                // disposed at the end of the using block either way.
                if (businessResult.IsSuccess)
                {
                    ds.Complete();
                }
            }

            // The reader runs over the in-memory table, so it stays usable after the session and
            // command are disposed.
            return data.CreateDataReader();
        }

        /// <summary>
        /// Donne les substances actives d'une ou plusieurs parcelle
        /// </summary>
        public System.Data.IDataReader LoadPlotActiveSubstances(PlotActiveSubstancesFilter filter, string orderBy, Lanlavik.Progiciel.Data.Connect connect, Lanlavik.Data.BusinessResult businessResult)
        {
            // A null filter stops the call before any connection is taken.
            ParameterHelper.CheckNullParameter(filter, "filter");

            Lanlavik.Progiciel.Data.Connect localConnect;
            string queryExecSQL;
            SqlCommand commandPlotActiveSubstances;

            List<Guid> listIdsPlot = null;
            List<int> listIdsActionStatuses = null;

            if (businessResult == null)
            {
                businessResult = new Lanlavik.Data.BusinessResult();
            }

            // An empty PlotIds leaves listIdsPlot null, which later switches the query to the
            // "Plot.Id IS NULL" condition and leaves @PlotIds unsent.
            if (filter.PlotIds != null && filter.PlotIds.Count > 0)
            {
                listIdsPlot = filter.PlotIds;
            }

            if (filter.ActionStatusIds != null)
            {
                listIdsActionStatuses = filter.ActionStatusIds;
            }

            localConnect = DalHelper.GetConnectLocal(connect);

            try
            {
                // The first branch covers supplies with IsLocked = 0, using the domain's own
                // PhytoComposition. The quantity is Quantity × Concentration / U.Conversion × a
                // unit factor. The factor is 1 when the supply has the same unit as its national
                // supply, or has none, since ISNULL falls back to its own unit. Otherwise the
                // factor is the national unit's Conversion / U.Conversion. Example: 2 × 0.5 / 1 ×
                // 1 = 1; with a national Conversion of 1000 it gives 1000.
                queryExecSQL = @"DECLARE @PlotActiveSubstances TABLE (
                                    Id uniqueidentifier,
									Name nvarchar(200),  
									Quantity decimal(18,7),
									MaxQuantity decimal(18,7),
                                    ActionId uniqueidentifier,
                                    SupportOrder int);

                        INSERT INTO @PlotActiveSubstances                        
                        SELECT
                            PV.ActiveSubstance.Id,
			                PV.ActiveSubstance.Name,
			                (PV.ActionSupport_Supply.Quantity* PV.PhytoComposition.Concentration) / U.Conversion * (CASE 
								WHEN (PV.Supply.UnitId = ISNULL(S_REF.UnitId, PV.Supply.UnitId))
									THEN 1
									ELSE (Select Conversion from PV.Unit where Id = S_REF.UnitId)/U.Conversion
								END), 
			                ISNULL(PV.ActiveSubstance.MaxQuantity,0),
                            PV.ActionSupport_Supply.ActionId,
                            PV.ActionSupport_Supply.SupportOrder
		                FROM PV.ActionSupport_Supply
			                INNER JOIN PV.Action ON PV.ActionSupport_Supply.ActionId = PV.Action.Id 
                                                    AND PV.ActionSupport_Supply.DomainId = PV.Action.DomainId
			                INNER JOIN PV.Supply ON PV.ActionSupport_Supply.SupplyId = PV.Supply.Id 
                                                    AND PV.ActionSupport_Supply.DomainId = PV.Supply.DomainId
			                INNER JOIN PV.Plot ON (PV.Plot.DomainId = PV.ActionSupport_Supply.DomainId
					                              AND PV.Plot.SupportId = PV.ActionSupport_Supply.SupportId)
			                INNER JOIN PV.PhytoComposition ON PV.PhytoComposition.DomainId = PV.Supply.DomainId
						                                  AND PV.Supply.Id = PV.PhytoComposition.PhytoId
			                INNER JOIN PV.ActiveSubstance ON (PV.ActiveSubstance.Id = PV.PhytoComposition.ActiveSubstanceId 
                                                             AND PV.ActiveSubstance.DomainId = PV.PhytoComposition.DomainId)
						    INNER JOIN PV.Unit AS U ON (PV.Supply.UnitId = U.Id)
						    LEFT OUTER JOIN PV.Supply S_REF ON S_REF.Id = PV.Supply.NationalSupplyId
		                WHERE PV.ActionSupport_Supply.DomainId = @DomainId
                        AND PV.Action.ActionStatusId IN (SELECT Id FROM @ActionStatusIds)
                        AND PV.Supply.IsLocked = 0";

                // An empty plot list uses "Plot.Id IS NULL" in place of the IN filter, and
                // @PlotIds is then neither referenced nor added.
                if (listIdsPlot != null && listIdsPlot.Count > 0)
                {
                    queryExecSQL += " AND PV.Plot.Id IN (SELECT Id FROM @PlotIds)  ";
                }
                else
                {
                    queryExecSQL += " AND PV.Plot.Id IS NULL ";
                }

                // The second branch covers supplies with IsLocked = 1. Their composition is read
                // from the @LanlavikDomainId rows through NationalSupplyId, then mapped to this
                // domain's ActiveSubstance through NationalActiveSubstanceId. Here the unit factor
                // divides: 2 × 0.5 / 1 / 1000 = 0.001. UNION merges rows identical in all six
                // columns, ActionId and SupportOrder included.
                queryExecSQL += @" AND PV.ActiveSubstance.Id IS NOT NULL
		                
                        UNION

                        SELECT
                            ActiveSubstance_REF.Id,
			                ActiveSubstance_REF.Name,
			                (PV.ActionSupport_Supply.Quantity * PhytoComposition_REF.Concentration) / U.Conversion / (CASE 
								WHEN (PV.Supply.UnitId = ISNULL(S_REF.UnitId, PV.Supply.UnitId))
									THEN 1
									ELSE (Select Conversion from PV.Unit where Id = S_REF.UnitId)/U.Conversion
								END), 
			                ISNULL(ActiveSubstance_REF.MaxQuantity,0),
                            PV.ActionSupport_Supply.ActionId,
                            PV.ActionSupport_Supply.SupportOrder
		                FROM PV.ActionSupport_Supply
			                INNER JOIN PV.Action ON PV.ActionSupport_Supply.ActionId = PV.Action.Id 
                                                    AND PV.ActionSupport_Supply.DomainId = PV.Action.DomainId
			                INNER JOIN PV.Supply ON PV.ActionSupport_Supply.SupplyId = PV.Supply.Id 
                                                    AND PV.ActionSupport_Supply.DomainId = PV.Supply.DomainId
			                INNER JOIN PV.Plot ON (PV.Plot.DomainId = PV.ActionSupport_Supply.DomainId
					                              AND PV.Plot.SupportId = PV.ActionSupport_Supply.SupportId)
			                INNER JOIN PV.PhytoComposition AS PhytoComposition_REF ON PhytoComposition_REF.DomainId = @LanlavikDomainId
						                                  AND PV.Supply.NationalSupplyId = PhytoComposition_REF.PhytoId
			                INNER JOIN PV.ActiveSubstance AS ActiveSubstance_REF ON 
                                                            (ActiveSubstance_REF.NationalActiveSubstanceId = PhytoComposition_REF.ActiveSubstanceId 
                                                            AND ActiveSubstance_REF.DomainId = @DomainId)	
						    INNER JOIN PV.Unit AS U ON (PV.Supply.UnitId = U.Id)
						    LEFT OUTER JOIN PV.Supply S_REF ON S_REF.Id = PV.Supply.NationalSupplyId
                        WHERE PV.ActionSupport_Supply.DomainId = @DomainId
                        AND PV.Action.ActionStatusId IN (SELECT Id FROM @ActionStatusIds)
                        AND PV.Supply.IsLocked = 1";

                if (listIdsPlot != null && listIdsPlot.Count > 0)
                {
                    queryExecSQL += " AND PV.Plot.Id IN (SELECT Id FROM @PlotIds)  ";
                }
                else
                {
                    queryExecSQL += " AND PV.Plot.Id IS NULL ";
                }

                // Sums the quantities per substance and keeps the largest MaxQuantity, which is 0
                // when the substance has none because of the ISNULL above. Grouping is on both
                // Name and Id.
                queryExecSQL += @" AND ActiveSubstance_REF.Id IS NOT NULL;

                        SELECT 
                            Id AS IDT_SUBSTANCE,
	                        Name AS NOM_SUBSTANCE
	                        ,SUM(Quantity) AS QUANTITE_SUBSTANCE
	                        ,MAX(MaxQuantity) AS QUANTITE_MAX
                        FROM @PlotActiveSubstances
                        GROUP BY Name, Id ";

                // orderBy follows the GROUP BY, so it can only use the grouped output, for example
                // " ORDER BY NOM_SUBSTANCE".
                queryExecSQL += orderBy;

                commandPlotActiveSubstances = localConnect.CreateSqlCommand(queryExecSQL);
                commandPlotActiveSubstances.Parameters.Clear();
                commandPlotActiveSubstances.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // Used only by the second branch, for the composition rows of that domain.
                commandPlotActiveSubstances.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                // Added only when the query text references @PlotIds.
                if (listIdsPlot != null && listIdsPlot.Count > 0)
                {
                    commandPlotActiveSubstances.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", listIdsPlot));
                }
                commandPlotActiveSubstances.Parameters.Add(SqlQueryService.CreateIntTableParameter("@ActionStatusIds", listIdsActionStatuses));
                // The single reader returns the final SELECT; closing it also closes the
                // connection.
                return commandPlotActiveSubstances.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException ex)
            {
                // The handler receives the exception and businessResult, and throw; rethrows it
                // unchanged.
                SqlDataExceptionHandler<object> handler = new SqlDataExceptionHandler<object>();
                handler.Analyze(ex, businessResult);
                throw;
            }
        }

        /// <summary>
        /// Procédure qui permet de récupérer les propriétes du DataSet autre que ce que contient son DataTable
        /// Ici, on récupère tout :
        /// - La superficie totale de toutes les parcelles dont les Id sont contenus dans PlotIds
        /// - La chaîne de caractères concaténées de tous les noms des cultures des parcelles dont les Id appartiennent aussi à PlotIds
        /// </summary>
        /// <param name="filter">Contient les Ids des parcelles et des états</param>
        /// <returns>Un DataTable sans schéma</returns>
        public static System.Data.IDataReader LoadPlotActiveSubstancesCalculatedProperties(PlotActiveSubstancesFilter filter, Lanlavik.Progiciel.Data.Connect connect, Lanlavik.Data.BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");

            Lanlavik.Progiciel.Data.Connect localConnect;

            SqlCommand commandPlotActiveSubstances;
            SqlDataReader dataReader;
            DataTable dataTablePlotActiveSubstancesCalculatedProperties;

            // Starts as an empty list and is replaced by filter.PlotIds only when that is
            // non-empty, so an empty selection leads to the "Id IS NULL" condition below.
            List<Guid> listIdsPlot = new List<Guid>();

            decimal totalAreaOfAllTheDistinctPlots = 0;

            string selectionHarvestPlot = "";
            List<string> listHarvestPlot = new List<string>();

            if (businessResult == null)
            {
                businessResult = new Lanlavik.Data.BusinessResult();
            }

            if (filter.PlotIds != null && filter.PlotIds.Count > 0)
            {
                listIdsPlot = filter.PlotIds;
            }

            // The scope option is derived from the caller's connect. The local connection is taken
            // inside the scope and released in the finally block.
            using (System.Transactions.TransactionScope scope = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                localConnect = DalHelper.GetConnectLocal(connect);

                try
                {
                    // Calcul de la superficie de toutes les parcelles 
                    if (filter.UsedFields == null || filter.UsedFields.Contains("SURFACE_TOTALE_PARCELLES"))
                    {
                        string queryExecSQL1 = @" SELECT 
                                        SUM(PV.Plot.Surface) AS SURFACE_TOTALE_PARCELLES
							        FROM
									    PV.Plot
							        WHERE
									    PV.Plot.DomainId = @DomainId ";

                        // Same rule as the other methods: the table parameter is used only for a
                        // non-empty list, and otherwise "Id IS NULL" is used.
                        if (listIdsPlot != null && listIdsPlot.Count > 0)
                        {
                            queryExecSQL1 += @" AND
                                        PV.Plot.Id IN (SELECT Id FROM @PlotIds) ";
                        }
                        else
                        {
                            queryExecSQL1 += " AND PV.Plot.Id IS NULL ";
                        }

                        commandPlotActiveSubstances = localConnect.CreateSqlCommand(queryExecSQL1);
                        commandPlotActiveSubstances.Parameters.Clear();
                        commandPlotActiveSubstances.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        if (listIdsPlot != null && listIdsPlot.Count > 0)
                        {
                            commandPlotActiveSubstances.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", listIdsPlot));
                        }

                        try
                        {
                            // Executed without CloseConnection and closed explicitly, so the same
                            // connection remains open for the crop-name query.
                            dataReader = commandPlotActiveSubstances.ExecuteReader();

                            if (dataReader.Read())
                            {
                                // The aggregate returns a single row, so only the first Read is
                                // needed.
                                totalAreaOfAllTheDistinctPlots = SqlQueryService.GetDecimalFromDataReader(dataReader, "SURFACE_TOTALE_PARCELLES");
                            }
                            dataReader.Close();
                        }
                        catch (SqlException ex)
                        {
                            SqlDataExceptionHandler<object> handler = new SqlDataExceptionHandler<object>();
                            handler.Analyze(ex, businessResult);
                            throw;
                        }
                    }

                    // on récupère tout les noms cultures des parcelles
                    if (filter.UsedFields == null || filter.UsedFields.Contains("SELECTION_NOM_CULTURES_PARCELLES"))
                    {
                        // The INNER join to Harvest drops plots without a matching crop, and the
                        // GROUP BY returns each crop name once.
                        string queryExecSQL2 = @" SELECT 
                                        PV.Harvest.Name AS HARVEST_NAME
							        FROM
									    PV.Plot
                                        INNER JOIN PV.Harvest ON (PV.Plot.DomainId = PV.Harvest.DomainId AND PV.Plot.CropId = PV.Harvest.Id) 
							        WHERE
									    PV.Plot.DomainId = @DomainId ";

                        if (listIdsPlot != null && listIdsPlot.Count > 0)
                        {
                            queryExecSQL2 += @" AND
                                        PV.Plot.Id IN (SELECT Id FROM @PlotIds) ";
                        }
                        else
                        {
                            queryExecSQL2 += " AND PV.Plot.Id IS NULL ";
                        }

                        queryExecSQL2 += " GROUP BY PV.Harvest.Name ";

                        commandPlotActiveSubstances = localConnect.CreateSqlCommand(queryExecSQL2);
                        commandPlotActiveSubstances.Parameters.Clear();
                        commandPlotActiveSubstances.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        if (listIdsPlot != null && listIdsPlot.Count > 0)
                        {
                            commandPlotActiveSubstances.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", listIdsPlot));
                        }

                        try
                        {
                            dataReader = commandPlotActiveSubstances.ExecuteReader();

                            // Stops after two names at most, because the count is checked after
                            // Read. Example: for names A, B and C, A and B are added; the next
                            // Read consumes C, then Count <= 1 fails and the loop ends.
                            while (dataReader.Read() && listHarvestPlot != null && listHarvestPlot.Count <= 1)
                            {
                                listHarvestPlot.Add(SqlQueryService.GetStringFromDataReader(dataReader, "HARVEST_NAME"));
                            }

                            // A name is set only when exactly one distinct crop was found. Zero or
                            // several names leave the empty string.
                            if (listHarvestPlot != null && listHarvestPlot.Count == 1)
                            {
                                selectionHarvestPlot = listHarvestPlot.ElementAt(0);
                            }

                            dataReader.Close();
                        }
                        catch (SqlException ex)
                        {
                            SqlDataExceptionHandler<object> handler = new SqlDataExceptionHandler<object>();
                            handler.Analyze(ex, businessResult);
                            throw;
                        }
                    }

                }
                catch (SqlException ex)
                {
                    SqlDataExceptionHandler<object> handler = new SqlDataExceptionHandler<object>();
                    handler.Analyze(ex, businessResult);
                    throw;
                }
                finally
                {
                    // Always runs, so the local connection is released relative to the caller's
                    // connect, even when a SqlException is rethrown.
                    DalHelper.DisposeConnectLocal(localConnect, connect);
                }
            }

            // Built after the scope and connection are released. It always holds exactly one row,
            // whichever queries ran.
            dataTablePlotActiveSubstancesCalculatedProperties = new DataTable
            {
                Locale = CultureInfo.CurrentCulture
            };

            dataTablePlotActiveSubstancesCalculatedProperties.Columns.Add("SURFACE_TOTALE_PARCELLES", typeof(decimal));
            dataTablePlotActiveSubstancesCalculatedProperties.Columns.Add("SELECTION_NOM_CULTURES_PARCELLES", typeof(string));

            // Values are added in the order of the two columns above.
            dataTablePlotActiveSubstancesCalculatedProperties.Rows.Add(totalAreaOfAllTheDistinctPlots, selectionHarvestPlot);

            return dataTablePlotActiveSubstancesCalculatedProperties.CreateDataReader();
        }

        #endregion

    }
}
