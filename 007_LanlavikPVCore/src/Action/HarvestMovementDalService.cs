/*
 * Writes and queries rows of PV.ActionSupport_HarvestMovement in bulk: insert, update, delete by
 * id, and lookup of action ids. Each method opens its own DataAccessSession on the given
 * connection and BusinessResult. Each one limits rows to the current domain id and completes the
 * session only when the BusinessResult still reports success.
 */
namespace Lanlavik.PV.Core.Action
{
    using System;
    using System.Collections.Generic;
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.PV.Common.Action;
    using Lanlavik.PV.Common.DalTools;

    /// <summary>
    /// Classe en charge des interactions entre les Movements et la base de données
    /// </summary>
    public static class HarvestMovementDalService
    {
        /// <summary>
        /// Ajoute de nouvelles lignes de récoltes dans la table ActionSupport_HarvestMovement
        /// </summary>
        public static void Add(List<HarvestMovement> harvestMovements, BusinessResult businessResult, ConnectBase connect)
        {
            // Runs once per movement with the same command text; UnitId is not a column here.
            string query = @"INSERT INTO PV.ActionSupport_HarvestMovement (Id, ActionId, DomainId, SupportId, HarvestId, ThirdId, Code, Quantity)
                        VALUES (@Id, @ActionId, @DomainId, @SupportId, @HarvestId, @ThirdId, @Code, @Quantity);";

            // SQL errors are routed through SqlDataExceptionHandlerHarvestMovement, which turns
            // known foreign key violations into business messages.
            using (DataAccessSession<SqlDataExceptionHandlerHarvestMovement> session = new DataAccessSession<SqlDataExceptionHandlerHarvestMovement>(connect, businessResult))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    foreach (HarvestMovement movement in harvestMovements)
                    {
                        // Parameters are cleared on each pass so that values from the previous
                        // movement never carry over.
                        cmd.ClearParams();
                        cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        cmd.SetParam("@Id", movement.Id);
                        cmd.SetParam("@ActionId", movement.ActionId);
                        cmd.SetParam("@SupportId", movement.SupportId);
                        cmd.SetParam("@HarvestId", movement.HarvestId);
                        // A ThirdId that is null or empty is written as DBNull instead of the Guid
                        // value.
                        if (!movement.ThirdId.IsNullOrEmpty())
                        {
                            cmd.SetParam("@ThirdId", movement.ThirdId);
                        }
                        else
                        {
                            cmd.SetParam("ThirdId", DBNull.Value);
                        }

                        cmd.SetParam("@Code", movement.Code);
                        cmd.SetParam("@Quantity", movement.Quantity);
                        // One statement runs per movement. If any of them fails, businessResult
                        // stops reporting success and the session is not completed.
                        cmd.ExecuteNonQuery();
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Met à jour des lignes de récoltes dans la table ActionSupport_HarvestMovement
        /// </summary>
        public static void Update(List<HarvestMovement> harvestMovements, BusinessResult businessResult, ConnectBase connect)
        {
            // DomainId is set to the same value the WHERE clause matches on, so the domain of a
            // row does not change. Rows whose Id is not in the current domain are not touched.
            string query = @"UPDATE PV.ActionSupport_HarvestMovement 
                                SET ActionId = @ActionId, 
                                    DomainId = @DomainId, 
                                    SupportId = @SupportId, 
                                    HarvestId = @HarvestId, 
                                    ThirdId = @ThirdId, 
                                    Code = @Code, 
                                    Quantity = @Quantity
                                WHERE PV.ActionSupport_HarvestMovement.Id = @Id
                                AND PV.ActionSupport_HarvestMovement.DomainId = @DomainId ;";

            using (DataAccessSession<SqlDataExceptionHandlerHarvestMovement> session = new DataAccessSession<SqlDataExceptionHandlerHarvestMovement>(connect, businessResult))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    foreach (HarvestMovement movement in harvestMovements)
                    {
                        cmd.ClearParams();
                        cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        cmd.SetParam("@Id", movement.Id);
                        cmd.SetParam("@ActionId", movement.ActionId);
                        cmd.SetParam("@SupportId", movement.SupportId);
                        cmd.SetParam("@HarvestId", movement.HarvestId);
                        // ThirdId is passed as it stands, with no DBNull substitution for an empty
                        // value.
                        cmd.SetParam("@ThirdId", movement.ThirdId);
                        cmd.SetParam("@Code", movement.Code);
                        cmd.SetParam("@Quantity", movement.Quantity);
                        cmd.ExecuteNonQuery();
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Supprime des lignes de récoltes dans la base à partir des ids
        /// </summary>
        /// <param name="harvestMovementIds">Identifiants des mouvements à supprimer</param>
        public static void Delete(List<Guid> harvestMovementIds, BusinessResult businessResult, ConnectBase connect)
        {
            // A null or empty list returns at once without opening a session.
            if (harvestMovementIds.IsNullOrEmpty())
            {
                return;
            }

            string query = @"DELETE ActionSupport_HarvestMovement 
                       FROM PV.ActionSupport_HarvestMovement
                       WHERE PV.ActionSupport_HarvestMovement.Id IN (SELECT Id FROM @harvestMovementIds)
                       AND PV.ActionSupport_HarvestMovement.DomainId = @DomainId;";
            using (DataAccessSession<SqlDataExceptionHandlerHarvestMovement> session = new DataAccessSession<SqlDataExceptionHandlerHarvestMovement>(connect, businessResult))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    // All ids are removed in a single statement through a table parameter.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@harvestMovementIds", harvestMovementIds));
                    cmd.ExecuteNonQuery();
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Permet de récupérer les identifiants d'actions d'une liste d'identifiants de mouvements de récolte
        /// </summary>
        /// <param name="ids">Liste des identifiants de mouvements de récolte</param>
        /// <param name="connect">Connexion à la base de données</param>
        /// <param name="businessResult">Résulat métier</param>
        /// <returns>Liste des identifiants d'action</returns>
        public static List<Guid> GetActionFromHarvestMovementIds(IEnumerable<Guid> ids, ConnectBase connect, BusinessResult businessResult)
        {
            // The result is an empty list, not null, for null or empty input.
            List<Guid> actionIds = new List<Guid>();
            if (ids.IsNullOrEmpty())
            {
                return actionIds;
            }

            // Returns one ActionId per matching movement, so two movements of one action give the
            // same id twice. Unknown ids add nothing.
            string query = @"SELECT ASHM.ActionId AS ActionId FROM PV.ActionSupport_HarvestMovement ASHM 
                       WHERE  ASHM.Id IN (SELECT Id FROM @harvestMovementIds)
                       AND ASHM.DomainId = @DomainId;";
            using (DataAccessSession<SqlDataExceptionHandlerHarvestMovement> session = new DataAccessSession<SqlDataExceptionHandlerHarvestMovement>(connect, businessResult))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@harvestMovementIds", ids));
                    using (DataAccessReaderResult readerResult = cmd.ExecuteReader())
                    {
                        while (readerResult.Read())
                        {
                            actionIds.Add(readerResult.GetGuidFromDataReader("ActionId"));
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            // The list is returned even when businessResult reports failure.
            return actionIds;
        }
    }
}
