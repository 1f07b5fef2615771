using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.POI;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Map.POI
{
    /// <summary>
    /// Accès aux données des types d'informations (PV.InformationType) et des informations qui les portent
    /// (PV.PieceOfInformation). Toutes les lectures et écritures sont limitées au domaine courant.
    /// </summary>
    public class InformationTypeDalService
    {
        public ConnectBase Connect { get; set; }

        public BusinessResult Br { get; set; }

        #region Sync

        /// <summary>
        /// Charge les types ajoutés ou mis à jour depuis la dernière synchro (la synchro les filtre par les groupes
        /// d'exploitations de leur exploitation, d'où la jointure sur PV.Farm).
        /// </summary>
        /// <param name="filter">Filtre de synchro</param>
        /// <returns>Les types à synchroniser</returns>
        public List<InformationTypeSync> GetAddedOrUpdatedSync(SyncFilter filter)
        {
            string query = @"
@SELECT
    PV.InformationType.Id,
    PV.InformationType.FarmId,
    PV.InformationType.Name
@FROM PV.InformationType
    INNER JOIN PV.Farm ON (PV.Farm.FarmId = PV.InformationType.FarmId AND PV.Farm.DomainId = PV.InformationType.DomainId)
@WHERE PV.InformationType.DomainId = @DomainId";

            List<InformationTypeSync> types = new List<InformationTypeSync>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (DataAccessCommand cmd = session.CreateSqlCommand(query))
            {
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                SqlQueryService.CompleteQuery(cmd, InformationType.EntityName, "Id", null);
                using (DataAccessReaderResult reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        types.Add(new InformationTypeSync
                        {
                            Id = reader.GetValue<Guid>("Id"),
                            FarmId = reader.GetValue<Guid>("FarmId"),
                            Name = reader.GetStringValue("Name")
                        });
                    }
                }

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return types;
        }

        /// <summary>
        /// Charge les identifiants des types supprimés depuis la dernière synchro.
        /// </summary>
        /// <param name="filter">Filtre de synchro</param>
        /// <returns>Les identifiants des types supprimés</returns>
        public List<Guid> GetDeletedSync(SyncFilter filter)
        {
            string query = @"
@SELECT
    PV.InformationType.Id
@FROM PV.InformationType
    INNER JOIN PV.Farm ON (PV.Farm.FarmId = PV.InformationType.FarmId AND PV.Farm.DomainId = PV.InformationType.DomainId)
@WHERE PV.InformationType.DomainId = @DomainId";

            List<Guid> typeIds = new List<Guid>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (DataAccessCommand cmd = session.CreateSqlCommand(query))
            {
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                SqlQueryService.CompleteQuery(cmd, InformationType.EntityName, "Id", null);
                using (DataAccessReaderResult reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        typeIds.Add(reader.GetValue<Guid>("Id"));
                    }
                }

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return typeIds;
        }

        #endregion

        /// <summary>
        /// Ajoute des types d'informations dans la base.
        /// </summary>
        /// <param name="types">Les types à ajouter</param>
        public void Add(IEnumerable<InformationType> types)
        {
            string query = @"
INSERT INTO PV.InformationType (Id, DomainId, FarmId, Name)
VALUES (@Id, @DomainId, @FarmId, @Name)";

            Write(query, types);
        }

        /// <summary>
        /// Met à jour des types d'informations de la base.
        /// </summary>
        /// <param name="types">Les types à mettre à jour</param>
        public void Update(IEnumerable<InformationType> types)
        {
            string query = @"
UPDATE PV.InformationType
SET FarmId = @FarmId, Name = @Name
WHERE Id = @Id AND DomainId = @DomainId";

            Write(query, types);
        }

        /// <summary>
        /// Runs the query once a type, with its id, farm and name and the current domain.
        /// </summary>
        private void Write(string query, IEnumerable<InformationType> types)
        {
            int domainId = SqlQueryService.GetCurrentDomainId(true);
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (DataAccessCommand cmd = session.CreateSqlCommand(query))
            {
                UseSyncContext(cmd, out SyncConcept? concept);

                foreach (InformationType type in types)
                {
                    cmd.ClearParams();
                    cmd.SetParam("@Id", type.Id);
                    cmd.SetParam("@DomainId", domainId);
                    cmd.SetParam("@FarmId", type.FarmId);
                    cmd.SetParam("@Name", type.Name);
                    if (concept.HasValue)
                    {
                        SyncSqlQueryService.AddContextParameter(concept.Value, cmd);
                    }

                    cmd.ExecuteNonQuery();
                }

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Supprime les types d'informations qui répondent aux filtres (chaque filtre : son type, ou tous les types du
        /// domaine sans type).
        /// </summary>
        /// <param name="filters">Les filtres des types à supprimer</param>
        public void Delete(IEnumerable<InformationTypeFilter> filters)
        {
            ParameterHelper.CheckNullParameter(filters, "filters");
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                foreach (InformationTypeFilter filter in filters)
                {
                    Delete(GetIds(filter));
                }

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Supprime des types d'informations de la base par leurs identifiants (leurs informations doivent avoir été
        /// supprimées avant : le lien des informations vers leur type est restreint).
        /// </summary>
        /// <param name="ids">Les identifiants des types à supprimer</param>
        public void Delete(IList<Guid> ids)
        {
            if (ids == null || ids.Count == 0)
            {
                return;
            }

            string query = @"
DELETE IT
FROM PV.InformationType IT
    INNER JOIN @Ids I ON (IT.DomainId = @DomainId AND IT.Id = I.Id);";

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (DataAccessCommand cmd = session.CreateSqlCommand(query))
            {
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateTableParameter("@Ids", ids));
                UseSyncContext(cmd, out SyncConcept? concept);
                if (concept.HasValue)
                {
                    SyncSqlQueryService.AddContextParameter(concept.Value, cmd);
                }

                cmd.ExecuteNonQuery();

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Supprime les informations données par leurs identifiants et celles qui portent un des types donnés.
        /// </summary>
        /// <param name="pieceOfInformationIds">Les identifiants des informations à supprimer (null : aucune par identifiant)</param>
        /// <param name="informationTypeIds">Les types dont les informations sont à supprimer (null : aucun)</param>
        public void DeletePiecesOfInformation(IList<Guid> pieceOfInformationIds, IList<Guid> informationTypeIds)
        {
            pieceOfInformationIds = pieceOfInformationIds ?? new List<Guid>();
            informationTypeIds = informationTypeIds ?? new List<Guid>();
            if (pieceOfInformationIds.Count == 0 && informationTypeIds.Count == 0)
            {
                return;
            }

            string query = @"
DELETE POI
FROM PV.PieceOfInformation POI
WHERE POI.DomainId = @DomainId
    AND (POI.Id IN (SELECT Id FROM @Ids) OR POI.InformationTypeId IN (SELECT Id FROM @InformationTypeIds));";

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (DataAccessCommand cmd = session.CreateSqlCommand(query))
            {
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateTableParameter("@Ids", pieceOfInformationIds));
                cmd.Parameters.Add(SqlQueryService.CreateTableParameter("@InformationTypeIds", informationTypeIds));
                UseSyncContext(cmd, out SyncConcept? concept);
                if (concept.HasValue)
                {
                    SyncSqlQueryService.AddContextParameter(concept.Value, cmd);
                }

                cmd.ExecuteNonQuery();

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Les identifiants des types du domaine qui répondent au filtre.
        /// </summary>
        private List<Guid> GetIds(InformationTypeFilter filter)
        {
            string query = @"
SELECT PV.InformationType.Id
FROM PV.InformationType
WHERE PV.InformationType.DomainId = @DomainId";
            if (filter.Id.HasValue)
            {
                query += " AND PV.InformationType.Id = @Id";
            }

            List<Guid> ids = new List<Guid>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (DataAccessCommand cmd = session.CreateSqlCommand(query))
            {
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                if (filter.Id.HasValue)
                {
                    cmd.SetParam("@Id", filter.Id.Value);
                }

                using (DataAccessReaderResult reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ids.Add(reader.GetValue<Guid>("Id"));
                    }
                }

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return ids;
        }

        /// <summary>
        /// Inside a synchronisation, the writes carry its context (its concept), so that they are not sent back to
        /// the site they come from.
        /// </summary>
        private static void UseSyncContext(DataAccessCommand cmd, out SyncConcept? concept)
        {
            concept = SyncSqlQueryService.CurrentSyncContext?.SyncConcept;
            if (concept.HasValue)
            {
                SyncSqlQueryService.AddContextQuery(cmd);
            }
        }
    }
}
