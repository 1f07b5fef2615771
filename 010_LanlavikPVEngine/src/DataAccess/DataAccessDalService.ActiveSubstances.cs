/*
 * Builds and runs a SQL query that returns the active substances whose ids are in the filter's
 * list, restricted to a domain, with a concentration taken from a joined composition row when a
 * supply is given. The filter values are copied into locals, and those same locals decide both the
 * query text and which parameters are added, so the two parts must stay in step. When the id list
 * is null or empty, the query is replaced by a single placeholder row. The returned reader closes
 * its connection when it is closed, so the caller owns it. Any SqlException is passed to a handler
 * with the business result and then rethrown.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>
    /// DataAccess Dal service.
    /// </summary>
    public partial class DataAccessDalService
    {
        /// <summary>
        /// Retrieve active substances data.
        /// </summary>
        /// <param name="filter">Selecting filter.</param>
        /// <param name="orderBy">Sorting string applied to the SQL query.</param>
        /// <param name="connect">Database connection.</param>
        /// <param name="businessResult">Business result.</param>
        /// <returns>Table of active substances data.</returns>
        public IDataReader LoadActiveSubstances(ActiveSubstancesFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            // The filter is checked before any of its properties are read below.
            ParameterHelper.CheckNullParameter(filter, "filter");
            Connect localConnect;
            String sqlQuery;
            SqlCommand cmd;

            // Initialisation des variables locales
            List<Guid> activeSubstancesIds = null;
            Guid? supplyId = null;
            Guid? nationalSupplyId = null;
            int? IsLocked = null;

            // Si aucun objet de resultat métier n'a été fourni alors on en créé un.
            if (businessResult == null) businessResult = new BusinessResult();

            // Récupération des informations du filtre.
            if (filter.ActiveSubstanceIds != null) activeSubstancesIds = filter.ActiveSubstanceIds;
            // Empty GUIDs count as absent here. For example, a SupplyId of Guid.Empty leaves
            // supplyId null, so the concentration column falls back to 0.0 and no join is added.
            if (!GuidHelper.IsNullOrEmpty(filter.SupplyId)) supplyId = filter.SupplyId;
            if (!GuidHelper.IsNullOrEmpty(filter.NationalSupplyId)) nationalSupplyId = filter.NationalSupplyId;
            // IsLocked stays a nullable int. Only the value 1, together with a national supply id,
            // switches the query to the national supply.
            if (filter.IsLocked != null) IsLocked = filter.IsLocked;

            // This is the connection that the reader returned below will close through
            // CommandBehavior.CloseConnection.
            localConnect = DalHelper.GetConnectLocal(connect); // Récupération d'une connexion.

            try
            {
                // An empty list is handled the same way as null and goes to the placeholder
                // branch.
                if (activeSubstancesIds != null && activeSubstancesIds.Any())
                {
                    // Mise en place de la requête utilisée pour la sélection des substances actives.
                    sqlQuery =
                        @"SELECT                               
                                PV.ActiveSubstance.Name                        AS NOM,
                                PV.ActiveSubstance.Code                        AS CODE,
                                PV.ActiveSubstance.MaxQuantity                 AS QTITE_MAX,
                                PV.ActiveSubstance.IsLocked                    AS VERROUILLEE, ";

                    // Formatage de la requête en fonction de l'id du produit
                    if (!GuidHelper.IsNullOrEmpty(supplyId))
                    {
                        // The column reads PhytoComposition only when the join below is added.
                        // Otherwise a constant 0.0 keeps the same five columns for readers.
                        sqlQuery += @" PV.PhytoComposition.Concentration               AS CONCENTRATION ";
                    }
                    else
                    {
                        sqlQuery += @" 0.0               AS CONCENTRATION ";
                    }

                    sqlQuery +=
                        @" FROM         
	                            PV.ActiveSubstance ";

                    // A LEFT JOIN keeps substances that have no composition row for the supply;
                    // their concentration comes back as NULL.
                    if (!GuidHelper.IsNullOrEmpty(supplyId))
                    {
                        // With IsLocked = 1 and a national supply id, both the join and the
                        // substance filter use @LanlavikDomainId and @NationalSupplyId. With
                        // IsLocked = 0, or with no national id, they use @DomainId and @SupplyId.
                        if (IsLocked == 1 && !GuidHelper.IsNullOrEmpty(nationalSupplyId))
                        {
                            sqlQuery +=
                            @" LEFT JOIN PV.PhytoComposition ON PV.PhytoComposition.ActiveSubstanceId = PV.ActiveSubstance.Id AND PV.PhytoComposition.PhytoId = @NationalSupplyId AND PV.PhytoComposition.DomainId = @LanlavikDomainId
                                        WHERE                           
	                                        PV.ActiveSubstance.DomainId = @LanlavikDomainId ";
                        }
                        else
                        {
                            sqlQuery +=
                            @" LEFT JOIN PV.PhytoComposition ON PV.PhytoComposition.ActiveSubstanceId = PV.ActiveSubstance.Id AND PV.PhytoComposition.PhytoId = @SupplyId AND PV.PhytoComposition.DomainId = @DomainId
                                        WHERE                           
	                                        PV.ActiveSubstance.DomainId = @DomainId ";
                        }
                    }
                    else
                    {
                        sqlQuery += " WHERE PV.ActiveSubstance.DomainId = @DomainId ";
                    }

                    if (activeSubstancesIds != null)
                    {
                        // The ids go in as a table-valued parameter, so the query text stays the
                        // same whatever the list size.
                        sqlQuery += " AND PV.ActiveSubstance.Id IN (SELECT Id FROM @ActiveSubstanceIds) ";
                    }
                    // orderBy is appended as it stands, so it must be a complete clause such as "
                    // ORDER BY NOM" or be empty.
                    sqlQuery += orderBy;
                }
                else
                {
                    // The placeholder row uses the same column names as the real query, so callers
                    // that read columns by name still work. orderBy is not applied here.
                    sqlQuery = @"SELECT
                                    NULL    AS NOM,
                                    NULL    AS CODE,
                                    0.0     AS QTITE_MAX,
                                    0       AS VERROUILLEE,
                                    0.0     AS CONCENTRATION ";
                }

                // Création de la commande SQL utilisée pour la sélection.
                cmd = localConnect.CreateSqlCommand(sqlQuery);
                // The parameters are cleared so that only those added below are sent.
                cmd.Parameters.Clear();

                // Ajout de l'id du domaine.
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                // Ajout de l'id du domaine Lanlavik.
                cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                // Ajout de la table temporaire des GUID des substances actives à partir de la liste d'objets.
                if (activeSubstancesIds != null)
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActiveSubstanceIds", activeSubstancesIds));
                }

                // Ajout de l'id du produit
                if (!GuidHelper.IsNullOrEmpty(supplyId))
                {
                    // This condition must match the one used to build the join. If it did not, the
                    // query would name a parameter that was never supplied, and execution would
                    // fail.
                    if (IsLocked == 1 && !GuidHelper.IsNullOrEmpty(nationalSupplyId))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@NationalSupplyId", nationalSupplyId.Value));
                    }
                    else
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", supplyId.Value));
                    }
                }

                // Retourne un reader sur le résultat de la commande.
                return cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException ex)
            {
                // businessResult cannot be null here because one is created at the start. `throw;`
                // rethrows the exception with its original stack.
                new SqlDataExceptionHandler<Object>().Analyze(ex, businessResult);
                throw;
            }
        }
    }
}
