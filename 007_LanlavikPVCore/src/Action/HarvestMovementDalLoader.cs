/*
 * Loads harvest movements matching a filter and returns them with their invoiced flag and
 * characteristic values filled in. Load fills the query builder from the filter and its fixed
 * field list, reads one HarvestMovement per row into _movements, then flags invoiced movements
 * over the same session, and finally fetches characteristic values and attaches them by movement
 * id. _movements, _filter and _connect are shared between these steps, so LoadIsInvoiced and
 * Dispatch only make sense after Load has read the rows. All queries report errors into the one
 * BusinessResult given at construction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Lanlavik.PV.Core.Action
{
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Action;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.Characteristic;
    using Lanlavik.PV.Common.DalTools;

    /// <summary>
    /// Classe qui permet de charger la liste des mouvements de récolte
    /// </summary>
    public class HarvestMovementDalLoader
    {
        /// <summary>
        /// Shared by every session this loader opens; its IsSuccess decides whether each session is
        /// completed.
        /// </summary>
        private readonly BusinessResult _businessResult;

        /// <summary>
        /// Rebuilt by each Load call and filled by Read; LoadIsInvoiced and Dispatch change the
        /// movements in place.
        /// </summary>
        private List<HarvestMovement> _movements;
        private HarvestMovementFilter _filter;
        /// <summary>
        /// May be null at construction; Load then takes the first session's connection so later
        /// queries use that connection too.
        /// </summary>
        private ConnectBase _connect;

        /// <summary>
        /// Initialise une nouvelle instance de la classe HarvestMovementDalLoader
        /// </summary>
        public HarvestMovementDalLoader(BusinessResult businessResult, ConnectBase connect)
        {
            this._businessResult = businessResult;
            this._connect = connect;
        }

        /// <summary>
        /// Charge la liste des mouvements de récolte en fonction du filtre fourni.
        /// </summary>
        public List<HarvestMovement> Load(HarvestMovementFilter filter)
        {
            HarvestMovementQueryBuilder qb = new HarvestMovementQueryBuilder();
            this._filter = filter;
            // A fresh list per call, so reusing the loader never mixes results from an earlier
            // Load.
            this._movements = new List<HarvestMovement>();

            this.SetFilter(qb);
            SetFields(qb);

            // Build reads the ids and fields set just above, so it must come after SetFilter and
            // SetFields.
            qb.Build();

            IEnumerable<Guid> movementIds;

            using (DataAccessSession<SqlDataExceptionHandlerHarvestMovement> session = new DataAccessSession<SqlDataExceptionHandlerHarvestMovement>(this._connect, this._businessResult))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(qb.Query))
                {
                    // Keeps the session's connection when none was given, so LoadIsInvoiced and
                    // LoadCharacteristicValues run on that same connection.
                    if (this._connect == null)
                    {
                        this._connect = session.Connection;
                    }

                    // Parameters exist only after Build, which may add some while writing the FROM
                    // clause, so they are copied here and not earlier.
                    qb.CopyParams(cmd.Parameters);
                    using (DataAccessReaderResult readerResult = cmd.ExecuteReader())
                    {
                        this.Read(readerResult); ;
                    }
                }

                // Load is invoiced
                this.LoadIsInvoiced();

                // Covers both the movement read and the invoiced lookup run above inside this
                // session, so a failure in either leaves the session not completed.
                if (this._businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            // Load characteristicValues
            movementIds = this._movements.Select(item => item.Id);
            // The flag is true, which adds the C.IsVisible = 1 condition, unless the filter asks
            // for CharacteristicValueDetail. A null filter therefore gives only visible
            // characteristics, and only the detail level also returns hidden ones. An empty
            // movement list yields an empty dictionary.
            Dictionary<Guid, List<CharacteristicValue>> characterictValueByMovementId = this.LoadCharacteristicValues(new HashSet<Guid>(movementIds.ToList()), filter == null || filter.FilterInfoLevels != FilterInfoLevels.CharacteristicValueDetail);
            this.Dispatch(characterictValueByMovementId);

            return this._movements;
        }

        /// <summary>
        /// Charge les caractéristiques des mouvements de récolte en base
        /// </summary>
        /// <param name="ids">Les ids des mouvements de récolte</param>
        /// <param name="loadVisible">Si vrai chargement des caractéristiques masquées se fait aussi, sinon non</param>
        /// <returns>Dictionnaire contenant les caractéristiques par Id de mouvement</returns>
        public Dictionary<Guid, List<CharacteristicValue>> LoadCharacteristicValues(HashSet<Guid> ids, bool loadVisible)
        {
            // Holds only movements that have at least one characteristic row, so callers must not
            // expect a key for every requested id.
            Dictionary<Guid, List<CharacteristicValue>> characterictValueByMovementId = new Dictionary<Guid, List<CharacteristicValue>>();
            string query = @"SELECT MC.CharacteristicVariableId AS CharacteristicVariableId,
                                    MC.ActionSupport_HarvestMovementId AS MovementId,
                                    MC.Value AS Value,                                                        
                                    C.CharacteristicOrder AS CharacteristicOrder,
                                    V.VariableTypeKindId As Kind
                                FROM PV.Movement_Characteristic MC                                        
                                INNER JOIN PV.Characteristic C ON MC.CharacteristicVariableId = C.VariableId AND  MC.DomainId = C.DomainId
                                INNER JOIN PV.Variable V ON V.Id = C.VariableId AND V.DomainId = C.DomainId
                                WHERE MC.ActionSupport_HarvestMovementId IN (SELECT Id FROM @MovementIds) AND MC.DomainId=@DomainId";
            // When true, rows are limited to visible characteristics; when false, no visibility
            // condition is added.
            if (loadVisible)
            {
                query += " AND C.IsVisible = 1";
            }

            // Ordering by movement then CharacteristicOrder makes each movement's list come out in
            // characteristic order.
            query += " ORDER BY MC.ActionSupport_HarvestMovementId, C.CharacteristicOrder";

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(this._connect, this._businessResult))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // The ids go in as a table parameter that the query reads with SELECT Id FROM
                    // @MovementIds.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@MovementIds", ids));
                    using (DataAccessReaderResult readerResult = cmd.ExecuteReader())
                    {
                        while (readerResult.Read())
                        {
                            CharacteristicValue characteristicValue = new CharacteristicValue();
                            characteristicValue.CharacteristicId = readerResult.GetGuidFromDataReader("CharacteristicVariableId");
                            characteristicValue.MovementId = readerResult.GetGuidFromDataReader("MovementId");
                            string value = readerResult.GetStringFromDataReader("Value");
                            // The variable kind is read as an int and turned into a
                            // CharacteristicKind. Quality values are stored as text and parsed
                            // into a Guid. Every other kind keeps the raw string.
                            if (readerResult.GetValue<int>("Kind").ToString(CultureInfo.InvariantCulture).EnumValueOf<CharacteristicKind>() == CharacteristicKind.Quality)
                            {
                                // A null Quality value leaves Value unset. A non-null string that
                                // is not a Guid makes the Guid constructor throw FormatException.
                                if (value != null)
                                {
                                    characteristicValue.Value = new Guid(value);
                                }
                            }
                            else
                            {
                                characteristicValue.Value = value;
                            }

                            // Creates the list the first time a movement id appears, so the lists
                            // group rows by movement.
                            if (!characterictValueByMovementId.ContainsKey(characteristicValue.MovementId))
                            {
                                characterictValueByMovementId.Add(characteristicValue.MovementId, new List<CharacteristicValue>());
                            }

                            characterictValueByMovementId[characteristicValue.MovementId].Add(characteristicValue);
                        }
                    }

                    if (this._businessResult.IsSuccess)
                    {
                        session.Complete();
                    }

                    // The dictionary is returned even when businessResult reports failure, and it
                    // may then be partial.
                    return characterictValueByMovementId;
                }
            }
        }

        /// <summary>
        /// Dispatch les caractéristiques par Mouvement
        /// </summary>
        /// <param name="characterictValues">Caractéristiques à distribuer</param>
        private void Dispatch(Dictionary<Guid, List<CharacteristicValue>> characterictValues)
        {
            // A movement with no entry in the dictionary keeps whatever CharacteristicValues it
            // already had.
            foreach (HarvestMovement m in this._movements)
            {
                if (characterictValues.TryGetValue(m.Id, out List<CharacteristicValue> cv))
                {
                    m.CharacteristicValues = cv;
                }
            }
        }

        /// <summary>
        /// Charge si les mouvements de récolte sont facturés ou non
        /// </summary>
        private void LoadIsInvoiced()
        {
            // Returns one row per invoice line that points to one of the loaded movements, so a
            // movement can appear more than once.
            string query = @"SELECT PV.HarvestInvoiceLine.HarvestMovementId FROM PV.HarvestInvoiceLine
WHERE PV.HarvestInvoiceLine.DomainId = @DomainId
AND PV.HarvestInvoiceLine.HarvestMovementId IN (SELECT Id FROM @harvestMovementIds)";

            // ToDictionary throws ArgumentException if two loaded movements share an Id.
            Dictionary<Guid, HarvestMovement> movementById = this._movements.ToDictionary(movement => movement.Id);

            using (DataAccessSession<SqlDataExceptionHandlerHarvestMovement> session = new DataAccessSession<SqlDataExceptionHandlerHarvestMovement>(this._connect, this._businessResult))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    // The loaded ids are both the parameter and the lookup keys, so every returned
                    // HarvestMovementId is found in movementById.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@harvestMovementIds", movementById.Keys));
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    using (DataAccessReaderResult readerResult = cmd.ExecuteReader())
                    {
                        while (readerResult.Read())
                        {
                            Guid harvestMovementId = readerResult.GetValue<Guid>("HarvestMovementId");
                            // Repeated invoice lines for one movement just set the flag again.
                            // Movements with no invoice line keep their default IsInvoiced.
                            movementById[harvestMovementId].IsInvoiced = true;
                        }
                    }

                    if (this._businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
        }

        private void SetFilter(HarvestMovementQueryBuilder qb)
        {
            // The four id lists start as null, so a null filter or a null list leaves that column
            // unrestricted by this loader.
            qb.Ids = null;
            qb.ActionIds = null;
            qb.HarvestIds = null;
            qb.SupportIds = null;

            if (this._filter == null)
            {
                return;
            }

            if (this._filter.IdsToLoad != null)
            {
                qb.Ids = this._filter.IdsToLoad;
            }

            if (this._filter.ActionIds != null)
            {
                qb.ActionIds = this._filter.ActionIds;
            }

            if (this._filter.HarvestIds != null)
            {
                qb.HarvestIds = this._filter.HarvestIds;
            }

            if (this._filter.SupportIds != null)
            {
                qb.SupportIds = this._filter.SupportIds;
            }
        }

        /// <summary>
        /// Paramètre des champs pour la requête SQL
        /// </summary>
        private static void SetFields(HarvestMovementQueryBuilder qb)
        {
            // These names are the columns Read expects, with Id aliased as HarvestMovementId.
            // UnitId comes from PV.ActionSupport_Harvest, which the builder joins when its
            // NeedTable check finds that table among the fields.
            qb.Fields.Add(
                //PV.ActionSupport_HarvestMovement
                "PV.ActionSupport_HarvestMovement.Id as HarvestMovementId",
                "PV.ActionSupport_HarvestMovement.ActionId",
                "PV.ActionSupport_HarvestMovement.SupportId",
                "PV.ActionSupport_HarvestMovement.HarvestId",
                "PV.ActionSupport_HarvestMovement.ThirdId",
                "PV.ActionSupport_HarvestMovement.Code",
                "PV.ActionSupport_HarvestMovement.Quantity",
                //PV.ActionSupport_Harvest
                "PV.ActionSupport_Harvest.UnitId"
            );
        }

        /// <summary>
        /// Lecture des informations issues de la base de données
        /// transfert des données dans la liste this._movements
        /// </summary>
        private void Read(DataAccessReaderResult reader)
        {
            // A null reader gives an empty list rather than an exception.
            while (reader != null && reader.Read())
            {
                HarvestMovement movement = new HarvestMovement();
                // Id is read with GetValue, unlike the other columns read through the helper
                // methods.
                movement.Id = reader.GetValue<Guid>("HarvestMovementId");
                movement.ActionId = reader.GetGuidFromDataReader("ActionId");
                movement.UnitId = reader.GetGuidFromDataReader("UnitId");
                movement.SupportId = reader.GetGuidFromDataReader("SupportId");
                movement.HarvestId = reader.GetGuidFromDataReader("HarvestId");
                // ThirdId is the only column read as nullable; a movement without a third gets
                // null here.
                movement.ThirdId = reader.GetNullableGuidFromDataReader("ThirdId");
                movement.Code = reader.GetStringFromDataReader("Code");
                movement.Quantity = reader.GetDecimalFromDataReader("Quantity");
                this._movements.Add(movement);
            }
        }
    }
}
