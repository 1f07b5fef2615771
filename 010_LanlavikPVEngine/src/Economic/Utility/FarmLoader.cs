/*
 * Loads farms and their attachment links into an id-indexed Farms collection. Loading by group id
 * first reads the group's farm ids for the current domain, then delegates to loading by ids.
 * Loading by ids reads each farm together with its purchase farm, adds that purchase farm to the
 * collection as well, and then calls LoadManagedFarms. LoadManagedFarms reads every farm whose
 * purchase farm is in the collection and adds it to that purchase farm's ManagedFarms. Every query
 * runs in its own DataAccessSession on the shared Connect, reports errors into the shared
 * BusinessResult, and commits only if that result is still successful.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Engine.Economic.Utility
{
    /// <summary>
    /// Holds the connection and result shared by all its queries; each loading method opens and
    /// disposes its own session on them.
    /// </summary>
    public class FarmLoader
    {
        public BusinessResult BusinessResult { get; set; }
        public ConnectBase Connect { get; set; }

        public FarmLoader(BusinessResult businessResult, ConnectBase connect)
        {
            BusinessResult = businessResult;
            Connect = connect;
        }

        /// <summary>
        /// Goes through the id-based GetFarms, so purchase and managed farms are loaded too, but
        /// only the requested farm is returned. Returns null when no farm with that id exists in
        /// the current domain.
        /// </summary>
        public Farm GetFarm(Guid farmId)
        {
            var farms = GetFarms(new List<Guid> { farmId });
            return farms.Get(farmId);
        }

        public Farms GetFarms(Guid farmGroupId)
        {
            var farmIds = new List<Guid>();

            var sql =
                "SELECT FarmId FROM PV.Farm WHERE FarmGroupId = @FarmGroupId AND PV.Farm.DomainId = @DomainId";

            // This session covers only the id lookup and is disposed before GetFarms(farmIds)
            // opens a session of its own.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, BusinessResult))
            {
                using (var command = session.CreateSqlCommand(sql))
                {
                    command.SetParam("@FarmGroupId", farmGroupId);
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            farmIds.Add(reader.GetGuidValue("FarmId"));
                        }
                    }
                }

                // The session is committed only while the shared result is successful, including
                // errors left by earlier calls on the same BusinessResult.
                if (BusinessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            // An unknown or empty group gives an empty id list, which returns an empty Farms
            // without a second query.
            return GetFarms(farmIds);
        }

        public Farms GetFarms(IEnumerable<Guid> farmIds)
        {
            var farms = new Farms();

            // Empty input returns an empty collection, with no query and no managed-farm loading.
            if (!farmIds.Any())
            {
                return farms;
            }

            // The LEFT JOINs keep farms that have no purchase farm; their purchase columns come
            // back null. The INNER JOIN on Third drops any farm without a matching third in the
            // same domain.
            var sql =
                @"SELECT 
    PV.Farm.FarmId,
    PV.Third.Name,
    PV.Farm.PurchaseFarmId,
    PV.Farm.FarmGroupId,
    PV.Farm.PurchaseFarmIdLastChange,
    PurchaseFarm.FarmGroupId as PurchaseFarmGroupId,
    PurchaseThird.Name as PurchaseFarmName
FROM PV.Farm
INNER JOIN PV.Third ON PV.Third.Id = PV.Farm.FarmId AND PV.Third.DomainId = PV.Farm.DomainId

LEFT JOIN PV.Farm PurchaseFarm ON PV.Farm.PurchaseFarmId = PurchaseFarm.FarmId
    AND PV.Farm.DomainId = PurchaseFarm.DomainId
LEFT JOIN PV.Third PurchaseThird ON PurchaseThird.Id = PurchaseFarm.FarmId
    AND PurchaseThird.DomainId = PurchaseFarm.DomainId
WHERE PV.Farm.DomainId = @DomainId
AND PV.Farm.FarmId IN (SELECT Id FROM @Ids);";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, BusinessResult))
            {
                using (var command = session.CreateSqlCommand(sql))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", farmIds));

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var currentFarmId = reader.GetValue<Guid>("FarmId");

                            // A row is skipped when its farm is already in the collection. This
                            // includes a farm first created as another row's purchase farm, which
                            // then keeps only the id, name and group read from the purchase
                            // columns.
                            if (farms.Get(currentFarmId) == null)
                            {
                                var farm = new Farm();
                                farm.Id = reader.GetValue<Guid>("FarmId");
                                farm.Name = reader.GetStringValue("Name");
                                farm.FarmGroupId = reader.GetValue<Guid>("FarmGroupId");
                                farm.RattachementDate = reader.GetNullableValue<DateTime>("PurchaseFarmIdLastChange");

                                // Identifiant de l'exploitation qui gère l'exploitation actuelle
                                var purchaseFarmId = reader.GetNullableValue<Guid>("PurchaseFarmId");
                                if (purchaseFarmId != null)
                                {
                                    // An existing purchase farm is reused, so farms attached to
                                    // the same purchase farm share one instance. For example, if B
                                    // and C are both attached to A, A is added once and both
                                    // PurchaseFarm properties point to it.
                                    var purchaseFarm = farms.Get(purchaseFarmId.Value);
                                    if (purchaseFarm == null)
                                    {
                                        purchaseFarm = new Farm();
                                        purchaseFarm.FarmGroupId = reader.GetValue<Guid>("PurchaseFarmGroupId");
                                        purchaseFarm.Id = purchaseFarmId.Value;
                                        purchaseFarm.Name = reader.GetStringValue("PurchaseFarmName");

                                        farms.Add(purchaseFarm);

                                    }
                                    farm.PurchaseFarm = purchaseFarm;
                                }

                                farms.Add(farm);
                            }
                        }
                    }
                }

                if (BusinessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            // Runs after this session is disposed, with its own session. Purchase farms added
            // above are included in its id list.
            LoadManagedFarms(farms);

            return farms;
        }

        /// <summary>
        /// Charge les exploitations dont <code>farms</code> est responsable.
        /// </summary>
        private void LoadManagedFarms(Farms farms)
        {
            // Selects every farm of the domain whose purchase farm is one of the farms now in the
            // collection. The links are resolved one level deep only: farms managed by the farms
            // found here are not loaded.
            var sql = @"
SELECT
    PV.Farm.FarmId, 
    PV.Farm.PurchaseFarmId,
    PV.Farm.FarmGroupId,
    PV.Farm.PurchaseFarmIdLastChange,
    PV.Third.Name
FROM PV.Farm 
INNER JOIN PV.Third ON PV.Third.Id = PV.Farm.FarmId AND PV.Third.DomainId = PV.Farm.DomainId
WHERE PV.Farm.DomainId = @DomainId
AND PV.Farm.PurchaseFarmId IN (SELECT Id FROM @Ids);";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, BusinessResult))
            {
                using (var command = session.CreateSqlCommand(sql))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", farms.Content.Select(item => item.Id)));

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var currentFarmId = reader.GetValue<Guid>("FarmId");

                            var farm = farms.Get(currentFarmId);
                            // PurchaseFarmId is filtered to ids taken from the collection, so this
                            // lookup finds a farm.
                            var purchase = farms.Get(reader.GetValue<Guid>("PurchaseFarmId"));

                            // A farm already loaded keeps its existing fields and PurchaseFarm. A
                            // farm not yet loaded is created here, linked to its purchase farm and
                            // added to the collection.
                            if (farm == null)
                            {
                                farm = new Farm();
                                farm.Id = currentFarmId;
                                farm.Name = reader.GetStringValue("Name");
                                farm.FarmGroupId = reader.GetValue<Guid>("FarmGroupId");
                                farm.PurchaseFarm = purchase;
                                farm.RattachementDate = reader.GetNullableValue<DateTime>("PurchaseFarmIdLastChange");

                                farms.Add(farm);
                            }

                            // Farm does not override equality, so the set compares references and
                            // adding the same instance twice has no effect.
                            purchase.ManagedFarms.Add(farm);
                        }
                    }
                }

                if (BusinessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }
    }

    /// <summary>
    /// Contient une liste d'exploitations, indexée par <code>Guid</code>
    /// </summary>
    public class Farms
    {
        /// <summary>
        /// Holds one entry per farm id.
        /// </summary>
        private readonly Dictionary<Guid, Farm> _indexIdFarm;

        public Farms()
        {
            _indexIdFarm = new Dictionary<Guid, Farm>();
        }

        // <summary>
        // Ajoute une exploitation
        // </summary>
        public void Add(Farm toAdd)
        {
            // Adding a farm with an id already present replaces the stored instance; farms that
            // already reference the old instance keep pointing to it.
            _indexIdFarm[toAdd.Id] = toAdd;
        }

        // <summary>
        // Retourne l'exploitation correspondant à l'identifiant <code>farmId</code>
        // </summary>
        public Farm Get(Guid farmId)
        {
            // Returns null when the id is absent, since TryGetValue leaves the out value at its
            // default.
            _indexIdFarm.TryGetValue(farmId, out var farm);
            return farm;
        }

        // <summary>
        // Retourne toutes les exploitations
        // </summary>
        public IEnumerable<Farm> Content { get { return _indexIdFarm.Values; } }

        /// <summary>
        /// Yields the stored farms in the order of farmIds and skips unknown ids; a repeated id is
        /// yielded again. The lookup is lazy, so each id is resolved only when the sequence is
        /// enumerated.
        /// </summary>
        internal IEnumerable<Farm> Get(List<Guid> farmIds)
        {
            foreach (var id in farmIds)
            {
                if (_indexIdFarm.ContainsKey(id))
                {
                    yield return _indexIdFarm[id];
                }
            }
        }
    }

    public class PurchaseFarmInfo
    {
        /// <summary>
        /// Identifiant de l'exploitation
        /// </summary>
        public Guid FarmId { get; set; }

        /// <summary>
        /// Nom de l'exploitation
        /// </summary>
        public string FarmName { get; set; }

        /// <summary>
        /// Identifiant de l'exploitation de rattachement
        /// </summary>
        public Guid? PurchaseFarmId { get; set; }

        /// <summary>
        /// Denomination de l'exploitation de rattachement
        /// </summary>
        public string PurchaseFarmName { get; set; }
    }


    /// <summary>
    /// Node of the attachment graph: PurchaseFarm points up to the managing farm and ManagedFarms
    /// points down to the farms it manages.
    /// </summary>
    public class Farm
    {
        /// <summary>
        /// Identifiant unique du tiers correspondant à cette exploitation
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Liste des exploitations gérées par cette dernière
        /// </summary>
        public HashSet<Farm> ManagedFarms { get; set; }

        /// <summary>
        /// Identifiant de l'élément regroupant les exploitations de même exploitation de rattachement
        /// </summary>
        public Guid FarmGroupId { get; set; }

        /// <summary>
        /// Denomination de l'exploitation
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Exploitation de rattachement. Peut être nul si cette exploitation n'est pas rattachée à une autre exploitation
        /// </summary>
        public Farm PurchaseFarm { get; set; }

        /// <summary>
        /// Date du dernier rattachement
        /// </summary>
        public DateTime? RattachementDate { get; set; }

        public Farm()
        {
            // Starts as an empty set, so IsPurchaseFarm and ManagedFarmsIds work before any
            // managed farm has been linked.
            ManagedFarms = new HashSet<Farm>();
        }

        /// <summary>
        /// Retourne un tableau d'identifiants de cette exploitation et de celles gérées par cette dernière
        /// </summary>
        public List<Guid> ManagedFarmsIds()
        {
            var ids = ManagedFarms.Select(item => item.Id).ToList();
            // The farm's own id comes after the managed ones. For example, A managing B and C
            // gives [B, C, A], with B and C in set-enumeration order.
            ids.Add(Id);
            return ids;
        }
        
        public List<Guid> ManagedFarmsIds(DateTime date)
        {
            var ids = new List<Guid>();
            foreach (var farm in ManagedFarms)
            {
                // A managed farm is kept only when DateHelper.IsGreaterThan(date, its
                // RattachementDate) holds.
                if (IsFarmRattachedDate(date, farm.RattachementDate))
                {
                    ids.Add(farm.Id);
                }
            }
            // The farm's own id is added whatever the date.
            ids.Add(Id);
            return ids;
        }

        public static bool IsFarmRattachedDate(DateTime date, DateTime? rattachementDate)
        {
            // Passes the reference date first and the attachment date second; the comparison rules
            // for a null attachment date are those of DateHelper.
            return DateHelper.IsGreaterThan(date, rattachementDate);
        }

        /// <summary>
        /// Identifiant de l'exploitation de rattachement. Si nulle, retourne l'identifiant de cette exploitation
        /// </summary>
        public Guid PurchaseFarmId => PurchaseFarm != null ? PurchaseFarm.Id : Id;

        /// <summary>
        /// Indique si l'exploitation est une exploitation de rattachement, c'est à dire qu'elle gère d'autres exploitations
        /// </summary>
        public bool IsPurchaseFarm=> ManagedFarms.Any();
    }
}
