/*
 * Handles database access for city rows in PV.City: inserting, counting, loading for display or
 * for synchronisation, updating, deleting or hiding, and finding a city from a map geometry or
 * from a farm. Reads build their SQL with a CityQueryBuilder. SetFilter and, for paged loads,
 * SetThreshold configure the builder, and the query then runs inside a DataAccessSession that is
 * completed only when the BusinessResult reports success. AddCities, UpdateCities and DeleteCities
 * each open their own Connect inside a RequiresNew TransactionScope and commit only when no
 * blocking violation was recorded, so a failure rolls back the whole batch. GetCityIdForPlot
 * chains the lookups: geometry in user data, then geometry in the referential (optionally copied
 * in through AddCities), then the farm's own city.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Transactions;
using Microsoft.Data.SqlClient;

using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Data.Internal;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.City;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Location;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.Data.PostalAddress;

namespace Lanlavik.PV.Core.List.City
{
    /// <summary>
    /// Declares no fields, so the static and instance methods share no state beyond the constant
    /// SyncConcept; each method gets its connection from its caller or opens its own.
    /// </summary>
    public class CityPVDalService
    {

        /// <summary>
        /// Context de synchronisation appelant le service
        /// </summary>
        public static SyncConcept SyncConcept
        {
            get
            {
                // Passed to SyncSqlQueryService.UseContextInQuery on every insert, update and
                // delete command here, and to the AspectDalService built in UpdateCities, so those
                // writes are tagged with the City synchronisation concept.
                return SyncConcept.City;
            }
        }

        #region Ajout

        /// <summary>
        /// Insère une liste de villes
        /// </summary>
        /// <param name="cities">Liste des villes</param>
        /// <param name="businessResult">Résultat de l'action</param>
        public static void AddCities(IList<CityPV> cities, BusinessResult businessResult)
        {
            // cities must not be null, but a null businessResult is replaced by a local instance,
            // so a caller passing null cannot see any violation, even though rollback still
            // follows them.
            ParameterHelper.CheckNullParameter(cities, "cities");
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // RequiresNew keeps these inserts out of any ambient transaction; if Complete below is
            // not reached, all aspects and cities inserted in this call are rolled back together.
            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
            using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect())
            {
                connect.Open();
                // A single AspectDalService and a single open connection serve every city in the
                // loop, so aspect inserts and city inserts share the same transaction.
                AspectDalService aspectDalService = new AspectDalService();
                foreach (var city in cities)
                {
                    // Null entries in the list are skipped without recording anything.
                    if (city != null)
                    {
                        // The SQL text is rebuilt for each city because the region condition
                        // depends on that city's country code. The subquery resolves
                        // RegionLevel2LocationId from the regions of the Lanlavik domain
                        // (@LanlavikDomainId), while the new row itself is stamped with the
                        // current domain through @DomainId.
                        string querySpatialCoherence = @"INSERT INTO PV.City (Id, NationalCityId, DomainId, AspectId, RegionLevel2LocationId,
                                                                    Code, Name, PostalCode, IsVisible)
                                            VALUES (@Id, @NationalCityId, @DomainId, @AspectId, 
                                                        (   SELECT PV.RegionLevel2.LocationId 
                                                            FROM PV.RegionLevel2 
                                                            INNER JOIN PV_System.RegionLevel1 ON PV.RegionLevel2.RegionLevel1LocationId = PV_System.RegionLevel1.LocationId
                                                            INNER JOIN PV_System.Country ON PV_System.RegionLevel1.CountryLocationId = PV_System.Country.LocationId
                                                            WHERE PV.RegionLevel2.DomainId = @LanlavikDomainId
                                                            AND PV_System.RegionLevel1.DomainId = @LanlavikDomainId
                                                            AND PV_System.Country.DomainId = @LanlavikDomainId
                                                            AND PV_System.Country.Code = @CountryCode ";

                        // When the country code maps to a defined TargetCountries value, the
                        // region must also match RegionLevel2LocationCode. For any other code,
                        // GetValueOfEnum yields Undefined and the region is matched by country
                        // only.
                        if (EnumHelper.GetValueOfEnum<TargetCountries>(city.CountryCode) != TargetCountries.Undefined)
                            querySpatialCoherence += @"AND PV.RegionLevel2.Code = @RegionLevel2LocationCode ";

                        // Closes the region subquery and supplies the remaining column values in
                        // the order of the INSERT column list.
                        querySpatialCoherence += @" ), @Code, @Name, @PostalCode, @IsVisible);";

                        try
                        {
                            // A city with no aspect, or with an aspect whose id is empty, gets a
                            // random polygon aspect under a fresh Guid. The CityPV object owned by
                            // the caller is changed in place.
                            if (city.Aspect == null || city.Aspect.Id.IsNullOrEmpty())
                            {
                                city.Aspect = AspectRule.GetRandomAspect(Guid.NewGuid(), GeometryType.Polygon);
                            }

                            // The aspect is inserted before the city because the city row stores
                            // its AspectId. Aspect violations are merged rather than thrown, so
                            // the loop keeps going, but they later block the commit at the
                            // HasViolations check.
                            var response = aspectDalService.AddAspects(new AspectCollection() { city.Aspect }, connect);
                            businessResult.Merge(response);

                            using (SqlCommand cmdInsertSpatialCoherence = connect.CreateSqlCommand(querySpatialCoherence))
                            {
                                // The command is new, so Clear has nothing to remove; every
                                // parameter the SQL text names is added below.
                                cmdInsertSpatialCoherence.Parameters.Clear();
                                cmdInsertSpatialCoherence.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", city.Id));
                                // An empty NationalCityId becomes SQL NULL. Any other value is
                                // parsed with new Guid, which throws FormatException for non-Guid
                                // text. That exception is not a SqlException, so it leaves the
                                // method, and the scope is disposed without Complete.
                                cmdInsertSpatialCoherence.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@NationalCityId",
                                    string.IsNullOrEmpty(city.NationalCityId) ? default(Guid?) : new Guid(city.NationalCityId)));
                                // @DomainId stamps the row with the current domain, while
                                // @LanlavikDomainId scopes the region, region-level-1 and country
                                // lookups in the subquery.
                                cmdInsertSpatialCoherence.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                cmdInsertSpatialCoherence.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                                cmdInsertSpatialCoherence.Parameters.Add(SqlQueryService.CreateStringParameter("@CountryCode", city.CountryCode, false));

                                // This uses the same condition that added "AND
                                // PV.RegionLevel2.Code = …" to the text, so the parameter exists
                                // exactly when the query names it.
                                if (EnumHelper.GetValueOfEnum<TargetCountries>(city.CountryCode) != TargetCountries.Undefined)
                                    cmdInsertSpatialCoherence.Parameters.Add(SqlQueryService.CreateStringParameter("@RegionLevel2LocationCode", city.RegionLevel2LocationCode, false));

                                cmdInsertSpatialCoherence.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", city.Code, false));
                                cmdInsertSpatialCoherence.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", city.Name, false));
                                cmdInsertSpatialCoherence.Parameters.Add(SqlQueryService.CreateStringParameter("@PostalCode", city.PostalCode, false));
                                // IsVisible is cast to int for the parameter; LoadNoSync reads it
                                // back with GetSmallIntFromDataReader.
                                cmdInsertSpatialCoherence.Parameters.Add(SqlQueryService.CreateIntParameter("@IsVisible", (int)city.IsVisible));
                                // city.Aspect is never null here, because the block above either
                                // kept a non-empty aspect or assigned a random one.
                                cmdInsertSpatialCoherence.Parameters.Add(SqlQueryService.CreateGuidParameter("@AspectId", city.Aspect.Id));
                                SyncSqlQueryService.UseContextInQuery(SyncConcept, cmdInsertSpatialCoherence);
                                cmdInsertSpatialCoherence.ExecuteNonQuery();
                            }
                        }
                        catch (SqlException err)
                        {
                            // The handler maps the SQL error onto this city in businessResult, and
                            // break abandons the remaining cities. Whenever a violation was
                            // recorded, the check below skips Complete, so cities inserted earlier
                            // in the loop are rolled back too.
                            new SqlDataExceptionHandlerCityPV().Analyze(err, city, businessResult);
                            break;
                        }
                    }
                }

                // Covers violations merged from AddAspects as well as from the SQL handler. For
                // example, with three cities where only the second aspect reports a violation, all
                // three city inserts still run, but none is committed.
                if (!businessResult.HasViolations())
                {
                    ts.Complete();
                }
            }
        }

        #endregion Ajout


        #region Utilitaires

        /// <summary>
        /// Mettre à jour les attributs du builder sur la pagination passée fr abamétre
        /// </summary>
        /// <param name="qb">Query builder sur le modèle des villes</param>
        /// <param name="filter">Filtre contenant les informations de pagination</param>
        private static void SetThreshold(CityQueryBuilder qb, CityPVFilter filter, ConnectBase conn, BusinessResult br)
        {
            // Paging state is reset first, so a null filter, or one without RespectThreshold,
            // leaves no limit, start id or sort order from an earlier use of the builder.
            qb.MinId = null;
            qb.MaxRecord = -1;
            qb.SortingFields.Clear();

            if (filter == null)
                return;

            if (filter.RespectThreshold)
            {
                // The page size comes from the City threshold read on the caller's connection, and
                // rows are sorted by PV.City.Id starting after filter.LastLoadedId, so consecutive
                // calls can walk the table one page at a time.
                qb.MaxRecord = ThresholdService.GetThresholdValue(ThresholdConcept.City, conn, br);
                qb.MinId = filter.LastLoadedId;
                qb.SortingFields.Add("PV.City.Id");
            }
        }

        /// <summary>
        /// Réinitialiser les attributs de filtre du builder
        /// </summary>
        /// <param name="qb">Query builder sur le modèle des villes</param>
        private static void ClearFilter(CityQueryBuilder qb)
        {
            // Default state is no conditions and UserData = true, meaning that without further
            // settings the builder targets user cities, not the referential.
            qb.Ids = null;
            qb.MapObjectIds = null;
            qb.NationalCityIds = null;
            qb.Codes = null;
            qb.IsVisible = null;
            qb.UserData = true;
        }

        /// <summary>
        /// Mettre à jour les attributs du builder sur le filter passé en paramétre
        /// </summary>
        /// <param name="qb">Query builder sur le modèle des villes</param>
        /// <param name="filter">Filtre contenant les conditions de recherche</param>
        private static void SetFilter(CityQueryBuilder qb, CityPVFilter filter)
        {
            // Clearing first makes each call independent of earlier settings on the same builder;
            // with a null filter the query has no conditions and reads user data.
            ClearFilter(qb);

            if (filter == null)
            {
                return;
            }

            // Map object ids are only used when the map filter reports that it has some, so an
            // empty map filter does not restrict the query.
            if (filter.MapFilter != null && filter.MapFilter.HaveMapObjects)
            {
                qb.MapObjectIds = filter.MapFilter.MapObjectIds;
            }

            if (filter.Ids != null)
            {
                // A non-null but empty Ids set still becomes an empty list; what the builder does
                // with an empty list is left to CityQueryBuilder.
                qb.Ids = filter.Ids.ToList();
            }

            if (!string.IsNullOrEmpty(filter.Code))
            {
                // The filter carries a single code, which Yield turns into a one-element list for
                // the builder's list condition.
                qb.Codes = filter.Code.Yield().ToList();
            }

            if (!string.IsNullOrEmpty(filter.NationalCityId))
            {
                // The string is parsed with new Guid, so a malformed NationalCityId throws
                // FormatException instead of filtering to nothing.
                qb.NationalCityIds = new Guid(filter.NationalCityId).Yield().ToList();
            }

            // LoadFromReferential switches the builder from user cities to the referential
            // (UserData = false). GetCityIdForPlot relies on this to load a referential city by
            // id.
            qb.UserData = !filter.LoadFromReferential;

            // The visible-only restriction applies only to user data. For example,
            // LoadFromReferential = true with DisplayOnlyVisibleInList = true leaves IsVisible
            // null, so hidden referential cities are still returned.
            if (!filter.LoadFromReferential && filter.DefaultFilterSettings != null && filter.DefaultFilterSettings.DisplayOnlyVisibleInList)
            {
                qb.IsVisible = true;
            }
        }

        /// <summary>
        /// Mettre à jour les attributs du builder sur le filter passé en paramétre
        /// </summary>
        /// <param name="qb">Query builder sur le modèle des villes</param>
        /// <param name="filter">Filtre contenant les conditions de recherche</param>
        private static void SetFilter(CityQueryBuilder qb, SyncFilter filter)
        {
            // The sync filter is dereferenced without a check, so it must not be null; only its
            // IdsToLoad are applied, and the list is assigned as is, not copied.
            ClearFilter(qb);
            qb.UserData = true; // Toujours vrai en synchro
            qb.Ids = filter.IdsToLoad;
        }

        #endregion


        #region Calcul du nombre de villes

        /// <summary>
        /// Nombre de villes pour le filtre donnée
        /// </summary>
        /// <param name="filter">Filtre sur les villes à compter</param>
        /// <returns>Nombre de villes</returns>
        public static int Count(CityPVFilter filter, ConnectBase conn, BusinessResult br)
        {
            // The count uses the same SetFilter conditions as LoadNoSync but never calls
            // SetThreshold, so it counts every matching row and not just one page.
            CityQueryBuilder qb = new CityQueryBuilder();
            qb.Fields.Set("COUNT(*)");
            SetFilter(qb, filter);
            qb.Build();

            using (DataAccessSession<SqlDataExceptionHandlerCityPV> session = new DataAccessSession<SqlDataExceptionHandlerCityPV>(conn, br))
            using (DataAccessCommand cmd = session.CreateSqlCommand(qb.Query))
            {
                // The builder's parameters are copied onto the session command; the query text and
                // parameters must come from the same Build call.
                qb.CopyParams(cmd.Parameters);

                int res = cmd.ExecuteScalar().CommandResultAsInt.Value;

                // The session is completed only when br shows success, yet the count is returned
                // either way, so callers should check br before trusting it.
                if (br.IsSuccess)
                    session.Complete();

                return res;
            }
        }

        #endregion


        #region Chargement

        /// <summary>
        /// Charger une liste de villes
        /// </summary>
        /// <param name="filter">Filtre sur les villes à charger</param>
        /// <returns>Liste des villes</returns>
        public static List<CityPV> LoadNoSync(CityPVFilter filter, ConnectBase conn, BusinessResult br)
        {
            // GetCityIdForPlot calls this method with a null conn; threshold lookups and the query
            // both use session.Connection.
            using (DataAccessSession<SqlDataExceptionHandlerCityPV> session = new DataAccessSession<SqlDataExceptionHandlerCityPV>(conn, br))
            {

                CityQueryBuilder qb = new CityQueryBuilder();
                // The aliases (PVCityCode, RegionLevel2LocationId, NationalCityCode, CountryCode
                // and so on) must match the column names read from the reader below. NationalCity
                // and the region tables are expected to be joined by CityQueryBuilder.
                qb.Fields.Set(
                    "PV.City.Id",
                    "PV.City.NationalCityId",
                    "PV.City.Code AS PVCityCode", "PV.City.Name", "PV.City.PostalCode", "PV.City.IsVisible",
                    "PV.City.AspectId",
                    "PV.RegionLevel2.LocationId AS RegionLevel2LocationId", "PV.RegionLevel2.Code AS RegionLevel2LocationCode",
                    "PV_System.RegionLevel1.LocationId AS RegionLevel1LocationId", "PV_System.RegionLevel1.Code AS RegionLevel1LocationCode",
                    "NationalCity.Code AS NationalCityCode", "PV_System.Country.Code AS CountryCode"
                );
                SetFilter(qb, filter);
                // SetThreshold must run after SetFilter and before Build, because Build turns both
                // sets of settings into the final query.
                SetThreshold(qb, filter, session.Connection, br);
                qb.Build();

                List<CityPV> res = new List<CityPV>();

                using (DataAccessCommand cmd = session.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(cmd.Parameters);
                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            CityPV city = new CityPV();
                            city.Id = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                            city.NationalCityCode = SqlQueryService.GetStringFromDataReader(reader, "NationalCityCode");
                            // Nullable<Guid>.ToString returns an empty string when there is no
                            // value, so a NULL NationalCityId arrives as "". AddCities and
                            // UpdateCities map "" back to NULL.
                            city.NationalCityId = SqlQueryService.GetNullableGuidFromDataReader(reader, "NationalCityId").ToString();
                            city.Code = SqlQueryService.GetStringFromDataReader(reader, "PVCityCode");
                            city.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                            city.PostalCode = SqlQueryService.GetStringFromDataReader(reader, "PostalCode");
                            city.RegionLevel2LocationId = SqlQueryService.GetGuidFromDataReader(reader, "RegionLevel2LocationId");
                            city.RegionLevel2LocationCode = SqlQueryService.GetStringFromDataReader(reader, "RegionLevel2LocationCode");
                            city.RegionLevel1LocationId = SqlQueryService.GetGuidFromDataReader(reader, "RegionLevel1LocationId");
                            city.RegionLevel1LocationCode = SqlQueryService.GetStringFromDataReader(reader, "RegionLevel1LocationCode");
                            city.CountryCode = SqlQueryService.GetStringFromDataReader(reader, "CountryCode");
                            city.IsVisible = SqlQueryService.GetSmallIntFromDataReader(reader, "IsVisible");
                            // Only the aspect id is loaded here; callers that need full aspect
                            // data can pass the list to LoadAspects, which swaps in complete
                            // aspects.
                            city.Aspect = new Aspect();
                            city.Aspect.Id = SqlQueryService.GetGuidFromDataReader(reader, "AspectId");

                            res.Add(city);
                        }
                    }

                    // Completion happens inside the command block once all rows are read; the list
                    // is returned even when br is not successful.
                    if (br.IsSuccess)
                        session.Complete();
                }
                return res;
            }
        }

        /// <summary>
        /// Chargement synchronisation : récupérer la liste des villes ajoutés/modifiés
        /// </summary>
        /// <param name="filter">Filtre de synchro</param>
        /// <param name="conn">Connexion réseau</param>
        /// <param name="br">Liste des violations/erreurs métiers</param>
        /// <returns>Liste des villes ajoutés/modifiés</returns>
        public static List<CityPV> GetAddedUpdatedSync(SyncFilter filter, ConnectBase conn, BusinessResult br)
        {
            // Uses the same column list and reader mapping as LoadNoSync, but takes its conditions
            // from a SyncFilter and sizes its chunk through CompleteQuery instead of SetThreshold.
            CityQueryBuilder qb = new CityQueryBuilder();
            qb.KeywordsPrefix = "@"; // Utilisation préfix "@" pour les UNION 
            qb.Fields.Set(
                "PV.City.Id",
                "PV.City.NationalCityId",
                "PV.City.Code AS PVCityCode", "PV.City.Name", "PV.City.PostalCode", "PV.City.IsVisible",
                "PV.City.AspectId",
                "PV.RegionLevel2.LocationId AS RegionLevel2LocationId", "PV.RegionLevel2.Code AS RegionLevel2LocationCode",
                "PV_System.RegionLevel1.LocationId AS RegionLevel1LocationId", "PV_System.RegionLevel1.Code AS RegionLevel1LocationCode",
                "NationalCity.Code AS NationalCityCode", "PV_System.Country.Code AS CountryCode"
            );
            // Only IdsToLoad filters this query, and UserData is forced on by the SyncFilter
            // overload.
            SetFilter(qb, filter);
            qb.Build();

            List<CityPV> res = new List<CityPV>();

            using (DataAccessSession<SqlDataExceptionHandlerCityPV> session = new DataAccessSession<SqlDataExceptionHandlerCityPV>(conn, br))
            {
                // Récupération du chunk
                int threshold = ThresholdService.GetThresholdValue(ThresholdConcept.City, session.Connection, br);
                // The threshold is read before the command runs, because the same value sizes the
                // query and is later passed to SaveLastEntityId.
                using (DataAccessCommand cmd = session.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(cmd.Parameters);
                    // CompleteQuery receives the table, key column and threshold after the builder
                    // parameters are copied, so it works on the finished command.
                    SqlQueryService.CompleteQuery(cmd, "PV.City", "Id", threshold, null);
                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            CityPV city = new CityPV();
                            city.Id = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                            city.NationalCityCode = SqlQueryService.GetStringFromDataReader(reader, "NationalCityCode");
                            city.NationalCityId = SqlQueryService.GetNullableGuidFromDataReader(reader, "NationalCityId").ToString();
                            city.Code = SqlQueryService.GetStringFromDataReader(reader, "PVCityCode");
                            city.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                            city.PostalCode = SqlQueryService.GetStringFromDataReader(reader, "PostalCode");
                            city.RegionLevel2LocationId = SqlQueryService.GetGuidFromDataReader(reader, "RegionLevel2LocationId");
                            city.RegionLevel2LocationCode = SqlQueryService.GetStringFromDataReader(reader, "RegionLevel2LocationCode");
                            city.RegionLevel1LocationId = SqlQueryService.GetGuidFromDataReader(reader, "RegionLevel1LocationId");
                            city.RegionLevel1LocationCode = SqlQueryService.GetStringFromDataReader(reader, "RegionLevel1LocationCode");
                            city.CountryCode = SqlQueryService.GetStringFromDataReader(reader, "CountryCode");
                            city.IsVisible = SqlQueryService.GetSmallIntFromDataReader(reader, "IsVisible");
                            city.Aspect = new Aspect();
                            city.Aspect.Id = SqlQueryService.GetGuidFromDataReader(reader, "AspectId");

                            res.Add(city);
                        }
                    }
                }

                // Chargement des representations
                if (filter.LoadAspect)
                {
                    // session.Connection is passed with an "as Connect" cast, and the full aspects
                    // replace the id-only placeholders set in the reader loop.
                    LoadAspects(res, session.Connection as Connect, br);
                }

                // The ids of the rows just read are saved with the same threshold used for the
                // query, before Complete, so the record of the last entity follows this chunk.
                SyncSqlQueryService.SaveLastEntityId(res, c => c.Id, threshold);
                if (br.IsSuccess)
                    session.Complete();
            }

            return res;
        }

        /// <summary>
        /// Chargement synchronisation : récupérer la liste des villes supprimés
        /// </summary>
        /// <param name="filter">Filtre de synchro</param>
        /// <param name="conn">Connexion réseau</param>
        /// <param name="br">Liste des violations/erreurs métiers</param>
        /// <returns>Liste des villes supprimés</returns>
        public static List<Guid> GetDeletedSync(SyncFilter filter, ConnectBase conn, BusinessResult br)
        {
            // Reads only PV.City.Id with the same sync filter; the returned ids are what this
            // method reports as deleted cities.
            CityQueryBuilder qb = new CityQueryBuilder();
            qb.KeywordsPrefix = "@"; // Utilisation préfix "@" pour les UNION
            qb.Fields.Set("PV.City.Id");
            SetFilter(qb, filter);
            qb.Build();

            List<Guid> res = new List<Guid>();

            using (DataAccessSession<SqlDataExceptionHandlerCityPV> session = new DataAccessSession<SqlDataExceptionHandlerCityPV>(conn, br))
            using (DataAccessCommand cmd = session.CreateSqlCommand(qb.Query))
            {
                // Unlike GetAddedUpdatedSync, the threshold is read after the command is created,
                // but it still comes before CompleteQuery and SaveLastEntityId, which both need
                // it.
                int threshold = ThresholdService.GetThresholdValue(ThresholdConcept.City, session.Connection, br);
                qb.CopyParams(cmd.Parameters);
                SqlQueryService.CompleteQuery(cmd, "PV.City", "Id", threshold, null);
                using (DataAccessReaderResult reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Each row contributes its Id read as a Guid; no other columns are mapped.
                        res.Add(reader.GetValue<Guid>("Id"));
                    }
                }
                // This overload takes the Guid list directly, because the result here is ids, not
                // entities.
                SyncSqlQueryService.SaveLastEntityId(res, threshold);

                if (br.IsSuccess)
                    session.Complete();
            }

            return res;
        }

        /// <summary>
        /// Collects the aspect ids of cities that have a non-empty aspect, loads them all in one
        /// AspectDalService call, and indexes them by id. Cities whose aspect is not returned keep
        /// their id-only placeholder.
        /// </summary>
        public static void LoadAspects(IList<CityPV> cities, Connect connect, BusinessResult br)
        {
            List<Guid> aspectIds = cities.Where(item => item.Aspect != null && item.Aspect.Id != Guid.Empty).Select(item => item.Aspect.Id).ToList();
            if (aspectIds.Count == 0)
            {
                // S'il n'y a pas de représentation à charger on sort directement
                return;
            }

            // ToDictionary throws on duplicate keys, so this relies on LoadAspects returning each
            // aspect id only once.
            Dictionary<Guid, Aspect> aspectsById = new AspectDalService().
                LoadAspects(connect, aspectIds, br).ToDictionary(item => item.Id);

            // Affectation des representations aux villes
            foreach (CityPV city in cities)
            {
                Aspect aspect;
                // A null aspect is skipped; an aspect with Guid.Empty was never requested, so its
                // lookup simply fails.
                if (city.Aspect != null && aspectsById.TryGetValue(city.Aspect.Id, out aspect))
                {
                    city.Aspect = aspect;
                }
            }
        }

        /// <summary>
        /// Récupérer les identifiants des objets cartographiques des villes
        /// </summary>
        /// <param name="cityIds">Liste d'identifiants des villes</param>
        /// <param name="businessResult">Liste des violations/erreurs métiers</param>
        /// <returns>Liste des identifiants d'objets cartographiques</returns>
        public List<Guid> LoadCityMapObjectIds(List<Guid> cityIds, BusinessResult businessResult)
        {
            // Opens its own connection with no transaction scope; cityIds must not be null, and a
            // null businessResult is replaced by a local one that the caller never sees.
            ParameterHelper.CheckNullParameter(cityIds, "cityIds");
            List<Guid> cityMapObjectIds = new List<Guid>();

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            using (Connect connect = new Connect())
            {
                connect.Open();
                // The ids are passed as a table-valued parameter and joined with IN (SELECT id
                // FROM @cityIds), and the rows are limited to the Lanlavik domain.
                string querySpatialCoherence = @"SELECT PVCity.MapObjectId
                                    FROM PV.City as PVCity
                                    WHERE PVCity.DomainId = @LanlavikDomainId AND PVCity.Id IN (SELECT id FROM @cityIds)";

                try
                {
                    using (SqlCommand cmdSelSpatialCoherence = connect.CreateSqlCommand(querySpatialCoherence))
                    {
                        cmdSelSpatialCoherence.Parameters.Clear();
                        cmdSelSpatialCoherence.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // The result returned by GetLanlavikDomain is merged into the caller's
                        // businessResult, so all violations are recorded in one object.
                        BusinessResult domainResult;
                        cmdSelSpatialCoherence.Parameters.Add(SqlQueryService.CreateIntParameter("@LanlavikDomainId", PVContextService.GetLanlavikDomain(out domainResult)));
                        businessResult.Merge(domainResult);
                        // The Guid list is sent as the table parameter the query reads from.
                        cmdSelSpatialCoherence.Parameters.Add(SqlQueryService.CreateGuidTableParameter("cityIds", cityIds));

                        using (SqlDataReader reader = cmdSelSpatialCoherence.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                Guid? cityMapObjectId = SqlQueryService.GetNullableGuidFromDataReader(reader, "MapObjectId");

                                // Cities whose MapObjectId is NULL are skipped, so the result can
                                // be shorter than cityIds. For example, three ids with one NULL
                                // map object yield two Guids.
                                if (cityMapObjectId != null)
                                    cityMapObjectIds.Add(cityMapObjectId.Value);
                            }
                        }
                    }
                }
                catch (SqlException err)
                {
                    // After the handler records the SQL error, the ids read so far are returned,
                    // so the list may be partial when businessResult holds violations.
                    new SqlDataExceptionHandlerCityPV().Analyze(err, businessResult);
                    return cityMapObjectIds;
                }
            }

            return cityMapObjectIds;
        }

        #endregion


        #region Modification/suppression

        /// <summary>
        /// Modifier la liste de villes
        /// </summary>
        /// <param name="cityPVFilter">Filtre de chargement des villes à modifier</param>
        /// <param name="cities">Liste des villes à modifier</param>
        /// <param name="businessResult">Résultat de l'action</param>
        public void UpdateCities(CityPVFilter cityPVFilter, CityPVCollection cities, BusinessResult businessResult)
        {
            // Both arguments must be non-null. The filter's FilterInfoLevels decide, through
            // CheckSyncNullParameter, whether the sync info level is present for this update.
            ParameterHelper.CheckNullParameter(cities, "cities");
            ParameterHelper.CheckNullParameter(cityPVFilter, "cityPVFilter");

            SyncSqlQueryService.CheckSyncNullParameter(cityPVFilter.FilterInfoLevels.HasFlag(SyncPVManagerService.SyncInfoLevel));
            // Unlike AddCities, the aspect service here is built with SyncConcept, so aspect
            // updates carry the same sync context as the city updates.
            var aspectDalService = new AspectDalService(SyncConcept);
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
            using (Connect connect = new Connect())
            {
                connect.Open();
                foreach (var city in cities)
                {
                    if (city != null)
                    {

                        // The region subquery works as in AddCities: it looks the region up in the
                        // Lanlavik domain from the country code, and also from the region code
                        // when the country is a defined TargetCountries value.
                        string queryNationalCosistency = @"UPDATE PV.City SET 
                                                        NationalCityId = @NationalCityId,
                                                        RegionLevel2LocationId = (
                                                                SELECT PV.RegionLevel2.LocationId 
                                                                FROM PV.RegionLevel2 
                                                                INNER JOIN PV_System.RegionLevel1 ON PV.RegionLevel2.RegionLevel1LocationId = PV_System.RegionLevel1.LocationId
                                                                INNER JOIN PV_System.Country ON PV_System.RegionLevel1.CountryLocationId = PV_System.Country.LocationId
                                                                WHERE PV.RegionLevel2.DomainId = @LanlavikDomainId
                                                                AND PV_System.RegionLevel1.DomainId = @LanlavikDomainId
                                                                AND PV_System.Country.DomainId = @LanlavikDomainId
                                                                AND PV_System.Country.Code = @CountryCode ";

                        if (EnumHelper.GetValueOfEnum<TargetCountries>(city.CountryCode) != TargetCountries.Undefined)
                            queryNationalCosistency += @" AND PV.RegionLevel2.Code = @RegionLevel2LocationCode ";

                        // The WHERE clause limits the update to the given id within the current
                        // domain (@DomainId), so a matching id in another domain is left
                        // untouched.
                        queryNationalCosistency += @" ), Code = @Code,
                                                    Name = @Name,
                                                    PostalCode = @PostalCode,
                                                    IsVisible = @IsVisible
                                                WHERE PV.City.Id = @Id 
                                                AND PV.City.DomainId = @DomainId;";

                        try
                        {
                            // The aspect is updated first on the same connection and transaction,
                            // with violations written into businessResult. city.Aspect is passed
                            // as is, with no default assigned as in AddCities.
                            aspectDalService.UpdateAspects(false, new AspectCollection() { city.Aspect }, connect, businessResult);
                            using (SqlCommand cmdNationalConsistency = connect.CreateSqlCommand(queryNationalCosistency))
                            {
                                cmdNationalConsistency.Parameters.Clear();
                                cmdNationalConsistency.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", city.Id));
                                cmdNationalConsistency.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                cmdNationalConsistency.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                                cmdNationalConsistency.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@NationalCityId",
                                    string.IsNullOrEmpty(city.NationalCityId) ? default(Guid?) : new Guid(city.NationalCityId)));
                                // Adds a further Lanlavik domain parameter under the name
                                // @LanlavikDomain, next to @LanlavikDomainId above.
                                cmdNationalConsistency.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomain"));
                                cmdNationalConsistency.Parameters.Add(SqlQueryService.CreateStringParameter("@CountryCode", city.CountryCode, false));

                                // Kept in step with the conditional "AND PV.RegionLevel2.Code"
                                // clause added to the text above.
                                if (EnumHelper.GetValueOfEnum<TargetCountries>(city.CountryCode) != TargetCountries.Undefined)
                                    cmdNationalConsistency.Parameters.Add(SqlQueryService.CreateStringParameter("@RegionLevel2LocationCode", city.RegionLevel2LocationCode, false));

                                cmdNationalConsistency.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", city.Code, false));
                                cmdNationalConsistency.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", city.Name, false));
                                cmdNationalConsistency.Parameters.Add(SqlQueryService.CreateStringParameter("@PostalCode", city.PostalCode, false));
                                cmdNationalConsistency.Parameters.Add(SqlQueryService.CreateIntParameter("@IsVisible", (int)city.IsVisible));

                                SyncSqlQueryService.UseContextInQuery(SyncConcept, cmdNationalConsistency);
                                // The update runs through ExecuteUpdateQuery, which receives
                                // businessResult; any outcome it records feeds the HasViolations
                                // check before commit.
                                SqlQueryService.ExecuteUpdateQuery(cmdNationalConsistency, businessResult);
                            }
                        }
                        catch (SqlException err)
                        {
                            // A SQL error is recorded against this city and stops the loop. If
                            // that leaves violations, Complete is skipped and every city and
                            // aspect update made by this call is rolled back.
                            new SqlDataExceptionHandlerCityPV().Analyze(err, city, businessResult);
                            break;
                        }
                    }
                }

                // Any violation, from aspect updates, ExecuteUpdateQuery or the SQL handler, keeps
                // the whole batch uncommitted.
                if (!businessResult.HasViolations())
                {
                    ts.Complete();
                }
            }
        }

        /// <summary>
        /// Supprimer une liste de villes
        /// </summary>
        /// <param name="cityPVFilter">Filtre sur les villes à supprimer</param>
        /// <param name="cityIds">Liste d'identifiants des villes à modifier</param>
        /// <param name="businessResult">Résultat de l'action</param>
        public void DeleteCities(CityPVFilter cityPVFilter, List<Guid> cityIds, BusinessResult businessResult)
        {
            // Both arguments must be non-null, and the sync-level check works as in UpdateCities.
            ParameterHelper.CheckNullParameter(cityIds, "cityIds");
            ParameterHelper.CheckNullParameter(cityPVFilter, "cityPVFilter");
            SyncSqlQueryService.CheckSyncNullParameter(cityPVFilter.FilterInfoLevels.HasFlag(SyncPVManagerService.SyncInfoLevel));

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // An empty list opens no transaction or connection and leaves businessResult
            // untouched.
            if (cityIds.Count > 0)
            {
                using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
                using (Connect connect = new Connect())
                {
                    try
                    {
                        connect.Open();
                        // Returns each input id still referenced elsewhere: by one of four city
                        // columns in PV.Third, or by PV.Islet, PV.Plot, PV.FertiPlot or
                        // PV.CadastralPlot. UNION removes duplicates, so an id referenced by
                        // several tables comes back once.
                        string queryUsedSelect = @"SELECT id
                                                    FROM @cityIds
                                                    WHERE id IN (
                                                        SELECT CityId
                                                        FROM PV.Third
                                                        WHERE PV.Third.CityId IN (SELECT id FROM @cityIds)
                                                        AND DomainId = @DomainId
                                                        UNION
                                                        SELECT PostOfficePostalCodeCityId
                                                        FROM PV.Third
                                                        WHERE PV.Third.PostOfficePostalCodeCityId IN (SELECT id FROM @cityIds)
                                                        AND DomainId = @DomainId
                                                        UNION
                                                        SELECT PostOfficeCityId
                                                        FROM PV.Third
                                                        WHERE PV.Third.PostOfficeCityId IN (SELECT id FROM @cityIds)
                                                        AND DomainId = @DomainId
                                                        UNION
                                                        SELECT PostalCodeCityId
                                                        FROM PV.Third
                                                        WHERE PV.Third.PostalCodeCityId IN (SELECT id FROM @cityIds)
                                                        AND DomainId = @DomainId
                                                        UNION
                                                        SELECT CityId
                                                        FROM PV.Islet
                                                        WHERE PV.Islet.CityId IN (SELECT id FROM @cityIds)
                                                        AND DomainId = @DomainId
                                                        UNION
                                                        SELECT CityId
                                                        FROM PV.Plot
                                                        WHERE PV.Plot.CityId IN (SELECT id FROM @cityIds)
                                                        AND DomainId = @DomainId
                                                        UNION
                                                        SELECT PV.FertiPlot.CityId
                                                        FROM PV.FertiPlot
                                                        WHERE PV.FertiPlot.CityId IN (SELECT Id FROM @cityIds)
                                                        AND PV.FertiPlot.DomainId = @DomainId)
                                                        UNION
                                                        SELECT PV.CadastralPlot.CityId
                                                        FROM PV.CadastralPlot
                                                        WHERE PV.CadastralPlot.CityId IN (SELECT id FROM @cityIds)
                                                        AND DomainId = @DomainId;";

                        List<Guid> usedIds;
                        using (SqlCommand cmdUsed = connect.CreateSqlCommand(queryUsedSelect))
                        {
                            cmdUsed.Parameters.Clear();
                            cmdUsed.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            cmdUsed.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@cityIds", cityIds));
                            using (SqlDataReader readerUsed = cmdUsed.ExecuteReader())
                            {
                                usedIds = new List<Guid>();
                                while (readerUsed.Read())
                                {
                                    CityPV usedCity = new CityPV();
                                    usedCity.Id = SqlQueryService.GetGuidFromDataReader(readerUsed, "id");
                                    // Each referenced city gets a UsingError violation in
                                    // EntitiesRef, keyed by a CityPV that carries only the id;
                                    // this is the one violation kind the commit check ignores.
                                    businessResult.EntitiesRef[usedCity].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError);
                                    usedIds.Add(usedCity.Id);
                                }
                            }
                        }

                        if (usedIds.Count > 0)
                        {
                            // Referenced cities are not deleted; they are hidden by setting
                            // IsVisible to 0, so they stay available to the rows that point to
                            // them.
                            string queryUpdate = @"UPDATE PV.City
                                                         SET PV.City.IsVisible = 0
                                                         WHERE PV.City.Id IN (SELECT id FROM @usedCityIds)
                                                         AND PV.City.DomainId = @DomainId;";
                            using (SqlCommand cmdUpdate = connect.CreateSqlCommand(queryUpdate))
                            {
                                cmdUpdate.Parameters.Clear();
                                cmdUpdate.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@usedCityIds", usedIds));
                                cmdUpdate.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                cmdUpdate.ExecuteNonQuery();
                            }
                        }

                        // Deletion runs only when some ids are unreferenced. For example, with
                        // five ids of which two are used, those two are hidden and the other three
                        // are deleted.
                        if (usedIds.Count < cityIds.Count)
                        {
                            var unusedCityIds = cityIds.Except(usedIds).ToList();
                            // Aspect ids are read before the DELETE because the city rows that
                            // hold them are gone afterwards. GetAspectIds uses the open connection
                            // inside this transaction.
                            var aspectIds = GetAspectIds(unusedCityIds, connect);
                            string query = @"DELETE PV.City 
											        FROM PV.City 
											        WHERE PV.City.Id IN (SELECT id FROM @unusedCityIds) 
											        AND DomainId = @DomainId;";

                            using (SqlCommand cmdDelete = connect.CreateSqlCommand(query))
                            {
                                cmdDelete.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                cmdDelete.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@unusedCityIds", unusedCityIds));
                                // Pour remplir le champs node_id des tables de suppression en mode Synchro
                                SyncSqlQueryService.UseContextInQuery(SyncConcept, cmdDelete);
                                cmdDelete.ExecuteNonQuery();
                            }

                            // Aspects are deleted only after their cities are gone, and only when
                            // no violation other than UsingError exists. Their outcome goes to a
                            // separate BusinessResult that is then merged.
                            if (aspectIds != null && aspectIds.Any() && businessResult.AllViolationsExcept(
                                BusinessErrorKindsPV.EntityRef.UsingError).Count == 0)
                            {
                                BusinessResult aspectBusinessResult = new BusinessResult();
                                AspectDalService.DeleteAspects(aspectIds, connect, aspectBusinessResult);
                                businessResult.Merge(aspectBusinessResult);
                            }
                        }

                        // Commits when the only violations are UsingError ones, so hiding used
                        // cities and deleting unused ones are kept even though businessResult
                        // reports the usage to the caller.
                        if (businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError) != null &&
                            businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count == 0)
                        {
                            ts.Complete();
                        }
                    }
                    catch (SqlException err)
                    {
                        // On a SQL error the handler records it and Complete is never reached, so
                        // hiding, city deletion and aspect deletion are all rolled back.
                        new SqlDataExceptionHandlerCityPV().Analyze(err, businessResult);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the non-empty AspectIds of the given cities in the current domain. It works with
        /// a supplied Connect, and DalHelper decides whether a local connection stands in for it.
        /// </summary>
        public List<Guid> GetAspectIds(List<Guid> cityIds, Connect connect)
        {
            List<Guid> aspectIds;
            string queryAspectIdSelect =
                @"SELECT PV.City.AspectId FROM PV.City
                                    WHERE PV.City.Id IN (SELECT Id FROM @cityIds)
                                                    AND DomainId = @DomainId;";
            // GetConnectLocal and DisposeConnectLocal are paired around the query, and the finally
            // block makes sure the release runs even if the query throws.
            Connect localConnect = DalHelper.GetConnectLocal(connect);
            try
            {
                using (SqlCommand cmdAspectIdSelect = localConnect.CreateSqlCommand(queryAspectIdSelect))
                {
                    cmdAspectIdSelect.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmdAspectIdSelect.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@cityIds", cityIds));

                    using (SqlDataReader aspectIdReader = cmdAspectIdSelect.ExecuteReader())
                    {
                        aspectIds = new List<Guid>();
                        while (aspectIdReader.Read())
                        {
                            aspectIds.Add(SqlQueryService.GetGuidFromDataReader(aspectIdReader, "AspectId"));
                        }
                    }
                }
            }
            finally
            {
                DalHelper.DisposeConnectLocal(localConnect, connect);
            }

            // Null or empty aspect ids are filtered out, so cities without an aspect add nothing
            // and DeleteCities skips aspect deletion when none remain.
            return aspectIds.Where(guid => !guid.IsNullOrEmpty()).ToList();
        }

        #endregion

        #region Recherche de ville
        /// <summary>
        /// Récupérer l'identifiant de la ville la plus "recouvrante" avec le représentation
        /// </summary>
        /// <param name="mapObject">Objet cartographique</param>
        /// <param name="searchInReferential">Recherche dans le référentiel ?</param>
        /// <param name="br">Liste des violations/erreurs métiers</param>
        /// <returns>Identifiant de villes</returns>
        public static Guid GetCityId(PVMapObject mapObject, bool searchInReferential, BusinessResult br)
        {
            // Searches user cities, or referential cities when searchInReferential is true, whose
            // geometry bounding box fits mapObject.Bounding. It reads id, WKB and SRS so that
            // FindBestOverlap can compare real geometries.
            CityQueryBuilder qb = new CityQueryBuilder();
            qb.UserData = !searchInReferential;
            qb.GeometryBounding = mapObject.Bounding;
            qb.Fields.Set("PV.City.Id", "PV.MapObject.BellatroWKB AS Wkb", "PV_System.SpatialReferenceSystem.SrsId");
            qb.Build();

            // This session is opened without a caller connection, unlike the ConnectBase overloads
            // above.
            using (DataAccessSession<SqlDataExceptionHandlerCityPV> session = new DataAccessSession<SqlDataExceptionHandlerCityPV>(br))
            {
                // The plot geometry is rebuilt from its WKB and SRS, and overlap is measured with
                // the Intersect method against every candidate returned by the builder query.
                var dtCities = MapObjectDalService.FindBestOverlap(qb.Query, qb.Params,
                    GeometryBase.FromWKB(mapObject.Wkb, mapObject.SrsId), FindBestOverlapMethod.Intersect, session.Connection, br);

                // The id of the first tuple is taken; when no city overlaps, FirstOrDefault on a
                // Guid sequence yields Guid.Empty, which callers treat as "not found".
                Guid res = dtCities.Select(item => item.Item1).FirstOrDefault();

                if (br.IsSuccess)
                    session.Complete();

                return res;
            }
        }

        /// <summary>
        /// Récupérer l'identifiant de ville de l'exploitation
        /// </summary>
        /// <param name="farmId">Identifiant de l'exploitation</param>
        /// <param name="br">Liste des violations/erreurs métiers</param>
        /// <returns>Identifiant de ville</returns>
        public Guid GetCityId(Guid farmId, BusinessResult br)
        {
            // A null br is replaced locally, so violations then stay inside this method.
            if (br == null)
            {
                br = new BusinessResult();
            }

            // The farm id is matched against PV.Farm.FarmId and joined to the PV.Third row with
            // the same id, whose CityId is read in the current domain.
            string querySelectCity = @"SELECT PV.Third.CityId FROM PV.Third 
                                INNER JOIN PV.Farm ON PV.Third.Id = PV.Farm.FarmId 
                                WHERE PV.Farm.FarmId = @FarmId AND PV.Third.DomainId=@DomainId";

            using (Connect connect = new Connect())
            {
                connect.Open();
                using (SqlCommand cmdSelectCity = connect.CreateSqlCommand(querySelectCity))
                {
                    try
                    {
                        // The domain parameter is given an explicit name here, matching @DomainId
                        // in the query.
                        cmdSelectCity.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                        cmdSelectCity.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));

                        // ExecuteScalar returns null when the farm has no matching row; a NULL
                        // CityId comes back as DBNull and is treated as no city.
                        object result = cmdSelectCity.ExecuteScalar();
                        // Test que la ville de l'exploitation existe
                        if (result != null && result != DBNull.Value)
                        {
                            // Récupérer l'identifiant de la ville de l'exploitation
                            return (Guid)result;
                        }
                        else
                        {
                            //Sinon envoyer Guid.Empty pour créer la ville par défaut
                            return Guid.Empty;
                        }
                    }
                    catch (SqlException err)
                    {
                        // After a SQL error is recorded in br, Guid.Empty is returned, just as
                        // when the farm has no city.
                        new SqlDataExceptionHandlerCityPV().Analyze(err, br);
                        return Guid.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Récupérer l'identifiant de ville de la parcelle
        /// </summary>
        /// <param name="mapObject">Map objet</param>
        /// <param name="farmId">Identifiant de l'exploitation</param>
        /// <param name="canAddFromReferential">Autorise la recherche de villes dans le référentiel ?</param> 
        /// <param name="br">Liste des violations/erreurs métiers</param>
        /// <returns>Identifiant de la ville détectée</returns>
        public Guid GetCityIdForPlot(PVMapObject mapObject, Guid farmId, bool canAddFromReferential, BusinessResult br)
        {
            // A null br is replaced locally. The same br then collects violations from every
            // lookup below, so a violation from an early step can turn a later success into
            // Guid.Empty.
            if (br == null)
            {
                br = new BusinessResult();
            }

            Guid cityId = Guid.Empty;
            CityPVFilter cityFilter = new CityPVFilter();
            // The filter only serves the referential copy below: it loads info only and ignores
            // the threshold so that the single requested id is not cut off by paging.
            cityFilter.LoadingLevel = LoadingLevel.OnlyInfo;
            cityFilter.RespectThreshold = false;

            if (mapObject != null)
            {
                // On récupère l'identifiant de ville en fonction de la localisation de la parcelle
                cityId = GetCityId(mapObject, false, br);

                //Si pas d'erreur on retourne l'identifiant sinon on continue
                if (br.HasViolations() || !cityId.IsNullOrEmpty() )
                {
                    // Returns a user city found by geometry, or Guid.Empty with violations already
                    // in br; the referential search and the farm fallback are both skipped.
                    return cityId;
                }

                else
                {
                    // On cherche à trouver la ville du user dans le référentiel
                    cityId = GetCityId(mapObject, true, br);
                    
                    // A referential city was found under the plot; it is used only if it can be
                    // copied into the user's cities.
                    if (!cityId.IsNullOrEmpty())
                    {
                        if (canAddFromReferential)
                        {
                            // On ajoute la ville en copiant mais en lui affectant un nouvel identifant user
                            cityFilter.LoadFromReferential = true;
                            // The load is restricted to exactly the id found by geometry.
                            cityFilter.Ids = new HashSet<Guid>(cityId.Yield());
                            // A null connection is passed, so LoadNoSync's session supplies one
                            // outside any transaction held by the caller.
                            var cities = LoadNoSync(cityFilter, null, br);
                            // Anything other than exactly one row leaves cityId as Guid.Empty,
                            // which sends control to the farm fallback.
                            if (cities != null && cities.Count == 1)
                            {
                                // The copy gets a new Guid, is marked non-referential with
                                // IsReferential = 0, and keeps a link to its source through
                                // NationalCityId, which holds the referential city's id.
                                CityPV cityCopy = cities[0].DeepCopy();
                                cityId = Guid.NewGuid();
                                cityCopy.Id = cityId;
                                cityCopy.IsReferential = 0;
                                cityCopy.NationalCityId = cities[0].Id.ToString();
                                cities = new List<CityPV>();
                                cities.Add(cityCopy);

                                // AddCities runs in its own RequiresNew transaction with a fresh
                                // result that is merged into br. The new id is kept in cityId, so
                                // it is returned because it is not empty, while any insert
                                // violations reach the caller through br.
                                BusinessResult addBr = new BusinessResult();
                                AddCities(cities, addBr);
                                br.Merge(addBr);
                            }
                            else
                            {
                                // The referential load did not return a single city, so no copy is
                                // made and the farm's city is used instead.
                                cityId = Guid.Empty;
                            }
                        }
                        // Sinon, la ville trouvée dans le référentiel national ne peut pas être ajoutée dans les villes utilisateur
                        // => pas de ville pour AddPlot, on passera à AddFarm
                    }
                    // Sinon la zone est en vide sanitaire communautaire 
                }
            }

            // Reached when mapObject is null, when no city overlaps the plot in either source, or
            // when a referential city could not be copied in (canAddFromReferential false or load
            // mismatch).
            if (cityId.IsNullOrEmpty())
            {
                // Sinon, on récupère l'identifiant de ville de l'exploitation
                cityId = GetCityId(farmId, br);

                // S'il pas d'erreur on retourne l'identifiant sinon on retourne Guid.Empty
                if (br.HasViolations())
                {
                    // br also holds violations from the earlier geometry and copy steps, so any of
                    // them makes this return Guid.Empty even when the farm has a city.
                    return Guid.Empty;
                }
            }
            return cityId;
        }
        #endregion

        #region Inter-Services

        /// <summary>
        /// Swiche les identifiants des villes
        /// </summary>
        /// <param name="oldAndNewIds">Dictionnaire d'anciens et de nouveaux identifiants</param>
        /// <returns>Résultat de l'action</returns>
        public BusinessResult SwitchCities(Dictionary<Guid, Guid> oldAndNewIds)
        {
            // Points references at new city ids across several tables through CommonRuleService.
            // The one BusinessResult gathers violations from every call and is returned instead of
            // taking one as a parameter.
            ParameterHelper.CheckNullParameter(oldAndNewIds, "oldAndNewIds");
            BusinessResult businessResult = new BusinessResult();

            var ruleService = new CommonRuleService();

            // The map is keyed by table name, so each table can list only one column per call. The
            // four PV.Third columns therefore need four separate SwitchEntityIds calls, clearing
            // the map between them.
            Dictionary<string, string> entityTablesWithColumns = new Dictionary<string, string>();
            entityTablesWithColumns.Add("PV.FarmFilterSettings_City", "CityId");
            entityTablesWithColumns.Add("PV.Plot", "CityId");
            entityTablesWithColumns.Add("PV.Islet", "CityId");
            entityTablesWithColumns.Add("PV.FertiPlot", "CityId");
            entityTablesWithColumns.Add("PV.Third", "CityId");
            // The first pass covers the CityId column of five tables, PV.Third included; the later
            // passes handle PV.Third's other city columns.
            ruleService.SwitchEntityIds(entityTablesWithColumns, oldAndNewIds, DataKinds.City, null, businessResult);

            entityTablesWithColumns.Clear();
            entityTablesWithColumns.Add("PV.Third", "PostOfficePostalCodeCityId");
            ruleService.SwitchEntityIds(entityTablesWithColumns, oldAndNewIds, DataKinds.City, null, businessResult);

            entityTablesWithColumns.Clear();
            entityTablesWithColumns.Add("PV.Third", "PostOfficeCityId");
            ruleService.SwitchEntityIds(entityTablesWithColumns, oldAndNewIds, DataKinds.City, null, businessResult);

            entityTablesWithColumns.Clear();
            entityTablesWithColumns.Add("PV.Third", "PostalCodeCityId");
            ruleService.SwitchEntityIds(entityTablesWithColumns, oldAndNewIds, DataKinds.City, null, businessResult);

            // No transaction is opened here, so an earlier pass is not undone when a later pass
            // records violations; the caller reads the combined outcome from the returned result.
            return businessResult;
        }

        #endregion Inter-Services
    }
}
