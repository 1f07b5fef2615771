/*
 * Reads equipment lookup data with hand-built SQL over a Progiciel Connect: equipment kinds with
 * their default image, and equipment rows filtered by domain, ids, a name prefix, rights and use
 * in field operations. Both loaders open their own connection and hand back a fresh BusinessResult
 * through an out parameter. On a SqlException they let SqlDataExceptionHandlerEquipment fill that
 * result and return null instead of a collection. GetEquipment builds on LoadEquipments, loading
 * one equipment by id and keeping it in a caller-owned dictionary so that repeated lookups skip
 * the database.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Right;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Equipment
{
    /// <inheritdoc cref="ILoadEquipmentService" />
    [DataExceptionHandler(typeof(SqlDataExceptionHandlerEquipment))]
    public class LoadEquipmentService : Lanlavik.ServiceModel.ServiceBase, ILoadEquipmentService
    {
        #region ILoadEquipmentService Members

        /// <inheritdoc/>
        public LookupEquipmentKindCollection LoadEquipmentKinds(out BusinessResult businessResult)
        {
            // A successful read with no rows yields an empty collection, while a SqlException
            // yields null with the violations in businessResult.
            LookupEquipmentKindCollection retour = null;
            LookupEquipmentKind lookupEquipmentKind = null;
            businessResult = new BusinessResult();

            // The INNER JOIN keeps only kinds that have an image row in the same domain, and the
            // Name column comes from the resource string helper applied to NameResourceId.
            string query =
                      " SELECT PV_System.EquipmentKind.Id as EquipmentKindId\r\n" +
                                              @", PV.EquipmentKind_Image.ImageId as DefaultImageId 
                                              ," + SqlQueryService.GetResourceStringFromTarget("NameResourceId", "Name") + @"
                                         FROM PV_System.EquipmentKind 
                                         INNER JOIN PV.EquipmentKind_Image ON (PV.EquipmentKind_Image.EquipmentKindId = PV_System.EquipmentKind.Id
                                                                                    AND PV.EquipmentKind_Image.DomainId = PV_System.EquipmentKind.DomainId)
                                         WHERE PV_System.EquipmentKind.DomainId = @DomainId;";

            using (Lanlavik.Progiciel.Data.Connect connect = new Progiciel.Data.Connect())
            {
                connect.Open();
                try
                {
                    using (var cmd = connect.CreateSqlCommand(query))
                    {
                        cmd.Parameters.Clear();
                        // @DomainId is the only parameter; it comes from
                        // CreateLanlavikDomainIdParameter, not the CreateDomainIdParameter used
                        // for equipment below.
                        cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                        using (var dr = cmd.ExecuteReader())
                        {
                            retour = new LookupEquipmentKindCollection();
                            while (dr.Read())
                            {
                                lookupEquipmentKind = new LookupEquipmentKind();
                                lookupEquipmentKind.Id = SqlQueryService.GetIntFromDataReader(dr, "EquipmentKindId");
                                lookupEquipmentKind.Name = SqlQueryService.GetStringFromDataReader(dr, "Name");
                                lookupEquipmentKind.DefaultImageId = SqlQueryService.GetGuidFromDataReader(dr, "DefaultImageId");

                                retour.Add(lookupEquipmentKind);
                            }
                        }
                    }
                }
                catch (Microsoft.Data.SqlClient.SqlException ex)
                {
                    // Only SqlException is caught and turned into violations in businessResult;
                    // other exceptions, including a failing Open outside the try, propagate to the
                    // caller.
                    new SqlDataExceptionHandlerEquipment().Analyze(ex, businessResult);
                    return null;
                }
            }

            return retour;
        }

        /// <inheritdoc/>
        public LookupEquipmentCollection LoadEquipments(LookupEquipmentFilter lookupEquipmentFilter, out BusinessResult businessResult)
        {
            LookupEquipmentCollection retour = null;
            businessResult = new BusinessResult();

            // LoadingLevel must be set, and the level it names decides which other filter value
            // must be non-null: IdsToLoad for WithIds, FilterValue for StartWithFilter.
            ParameterHelper.CheckNullParameter(lookupEquipmentFilter.LoadingLevel, "LoadingLevel");
            if (lookupEquipmentFilter.LoadingLevel == Common.LoadingLevel.WithIds)
            {
                ParameterHelper.CheckNullParameter(lookupEquipmentFilter.IdsToLoad, "IdsToLoad");
            }
            if (lookupEquipmentFilter.LoadingLevel == Common.LoadingLevel.StartWithFilter)
            {
                ParameterHelper.CheckNullParameter(lookupEquipmentFilter.FilterValue, "FilterValue");
            }

            // Both flags are assigned and read only in the non-WithIds branch below.
            bool isDroitsAssignesEnLecture;
            bool isPropriétaireGroupeCulture;
            using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect())
            {
                connect.Open();

                // The base query limits rows to the current domain, and every clause appended
                // later starts with AND, so it can only narrow this result. The LEFT JOIN keeps
                // equipment without a company, whose CompanyName then reads as null.
                string query =
                    " SELECT\r\n" +
                    @"  PV.Equipment.Id as Id,
                        PV.Equipment.Name as Name,
                        PV.Equipment.EquipmentKindId as EquipmentKindId,
                        PV.Equipment.FarmGroupId as FarmGroupId,
                        PV.Equipment.CompanyId as CompanyId,
                        PV.Equipment.IsVisible as IsVisible,
                        PV.Third.Name as CompanyName, " + SqlQueryService.GetResourceStringFromTarget("NameResourceId", "EquipmentKindName") + @"
                    FROM
                        PV.Equipment
                        INNER JOIN PV_System.EquipmentKind
                        ON PV_System.EquipmentKind.Id = PV.Equipment.EquipmentKindId
                        LEFT OUTER JOIN PV.Third 
                        ON PV.Third.Id = PV.Equipment.CompanyId                 
                    WHERE
                        PV.Equipment.DomainId = @DomainId ";

                if (lookupEquipmentFilter.LoadingLevel == Common.LoadingLevel.WithIds)
                {
                    // Loading by ids skips the rights lookup and all other filters, returning
                    // every listed id found in the domain.
                    query += " AND PV.Equipment.Id IN (SELECT id FROM @EquipmentIds) ";
                }
                else
                {
                    // Rights are read on the same open connection; function "29" or "30" being
                    // present with a RightType other than None sets the matching flag.
                    FunctionManager functionsManager = ComputeRightDalService.GetFunctions(connect, businessResult, false);

                    if (functionsManager.GetFunction("29") != null && functionsManager.GetFunction("29").RightType != Lanlavik.Rights.RightType.None)
                    {
                        isDroitsAssignesEnLecture = true;
                    }
                    else
                    {
                        isDroitsAssignesEnLecture = false;
                    }
                    if (functionsManager.GetFunction("30") != null && functionsManager.GetFunction("30").RightType != Lanlavik.Rights.RightType.None)
                    {
                        isPropriétaireGroupeCulture = true;
                    }
                    else
                    {
                        isPropriétaireGroupeCulture = false;
                    }

                    if (lookupEquipmentFilter.LoadingLevel == Common.LoadingLevel.StartWithFilter)
                    {
                        query += " AND PV.Equipment.Name LIKE @FilterValue ";

                        // The prefix pattern itself is built by CreateStartsWithStringParameter
                        // below, and GetCollate's text is appended directly after the LIKE
                        // comparison.
                        query += SqlQueryService.GetCollate();
                    }
                    // The farm-group restriction needs a non-empty id list, UsedActionOnly off and
                    // at least one of the two rights; with neither right no restriction is added
                    // at all. Example: both flags true give AND ( FarmGroupId IN (...) OR
                    // CompanyId IN (...) ), while isDroitsAssignesEnLecture alone keeps only the
                    // company test.
                    if (lookupEquipmentFilter.FarmGroupIds != null && lookupEquipmentFilter.FarmGroupIds.Any() && lookupEquipmentFilter.UsedActionOnly == false && (isPropriétaireGroupeCulture || isDroitsAssignesEnLecture))
                    {
                        query += " AND ( ";
                        if (isPropriétaireGroupeCulture)
                        {
                            query += " PV.Equipment.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)";
                        }
                        if (isPropriétaireGroupeCulture && isDroitsAssignesEnLecture)
                        {
                            query += " OR";
                        }
                        if (isDroitsAssignesEnLecture)
                        {
                            // Equipment matches when its CompanyId is the CompanyId of one of the
                            // listed farm groups.
                            query += @" PV.Equipment.CompanyId IN (SELECT PV.FarmGroup.CompanyId
					                                                    FROM PV.FarmGroup
					                                                    WHERE PV.FarmGroup.Id IN (SELECT Id FROM @FarmGroupIds))";
                        }
                        query += " )";
                    }
                    if (lookupEquipmentFilter.UsedActionOnly == true)
                    {
                        // When farm groups are given, equipment in those groups or in no group is
                        // kept; with an empty list this restriction is skipped.
                        if (lookupEquipmentFilter.FarmGroupIds.Any() == true)
                        {
                            query +=
                                @" AND (PV.Equipment.FarmGroupId IN (SELECT id FROM @FarmGroupIds) 
                                                           OR PV.Equipment.FarmGroupId IS NULL) ";
                        }

                        // This keeps equipment linked to at least one field operation of the
                        // harvest year that is in scope.
                        query +=
                             @" AND EXISTS
	                                        (
	                                        SELECT 1
	                                        FROM PV.ActionSupport_Equipment
	                                        WHERE PV.ActionSupport_Equipment.EquipmentId = PV.Equipment.Id
	                                        AND EXISTS
		                                        (
		                                        SELECT 1
		                                        FROM PV.Action
		                                        WHERE PV.Action.Id = PV.ActionSupport_Equipment.ActionId
		                                        AND PV.Action.HarvestYearId = @HarvestYearId
                                                AND PV.Action.DomainId = @DomainId";
                        // The action's farm group must be in the list, or must be null when the
                        // list is empty, so equipment used only in other groups' actions is left
                        // out.
                        if (lookupEquipmentFilter.FarmGroupIds.Any() == true)
                        {
                            query += @" AND PV.Action.FarmGroupId IN (SELECT id FROM @FarmGroupIds)";
                        }
                        else
                        {
                            query += " AND PV.Action.FarmGroupId IS NULL ";
                        }
                        // Closes the inner and then the outer EXISTS opened above.
                        query += " ) )";
                    }
                }
                query += " ; ";

                try
                {
                    using (var cmd = connect.CreateSqlCommand(query))
                    {
                        cmd.Parameters.Clear();
                        // Parameters are added under the same conditions that appended their
                        // placeholders, so each placeholder in the text gets a value.
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        if (lookupEquipmentFilter.LoadingLevel == Common.LoadingLevel.WithIds)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EquipmentIds", lookupEquipmentFilter.IdsToLoad));
                        }
                        if (lookupEquipmentFilter.LoadingLevel == Common.LoadingLevel.StartWithFilter)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateStartsWithStringParameter("@FilterValue", lookupEquipmentFilter.FilterValue));
                        }

                        // @FarmGroupIds is added whenever ids are given, even on paths that did
                        // not put it into the query, such as WithIds.
                        if (lookupEquipmentFilter.FarmGroupIds != null && lookupEquipmentFilter.FarmGroupIds.Any())
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", lookupEquipmentFilter.FarmGroupIds));
                        }
                        if (lookupEquipmentFilter.UsedActionOnly == true)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", lookupEquipmentFilter.HarvestYearId));
                        }

                        using (var dr = cmd.ExecuteReader())
                        {
                            retour = new LookupEquipmentCollection();
                            while (dr.Read())
                            {
                                LookupEquipment lookupEquipment = new LookupEquipment();
                                lookupEquipment.Id = SqlQueryService.GetGuidFromDataReader(dr, "Id");
                                lookupEquipment.Name = SqlQueryService.GetStringFromDataReader(dr, "Name");
                                // The stored kind id is cast straight to EquipmentKindKinds, so
                                // each id maps onto that enum by its number.
                                lookupEquipment.EquipmentKindKind = (EquipmentKindKinds)SqlQueryService.GetIntFromDataReader(dr, "EquipmentKindId");
                                lookupEquipment.EquipmentKindName = SqlQueryService.GetStringFromDataReader(dr, "EquipmentKindName");
                                lookupEquipment.FarmGroupId = SqlQueryService.GetNullableGuidFromDataReader(dr, "FarmGroupId");
                                lookupEquipment.CompanyId = SqlQueryService.GetNullableGuidFromDataReader(dr, "CompanyId");
                                lookupEquipment.IsVisible = SqlQueryService.GetSmallIntFromDataReader(dr, "IsVisible");
                                // CompanyName falls back to an empty string when the LEFT JOIN
                                // found no company.
                                lookupEquipment.CompanyName = SqlQueryService.GetStringFromDataReader(dr, "CompanyName") ?? string.Empty;

                                retour.Add(lookupEquipment);
                            }
                        }
                    }
                }
                catch (Microsoft.Data.SqlClient.SqlException ex)
                {
                    new SqlDataExceptionHandlerEquipment().Analyze(ex, businessResult);
                    return null;
                }
            }

            return retour;
        }

        /// <inheritdoc/>
        public LookupEquipment GetEquipment(Guid equipmentId, Dictionary<Guid, LookupEquipment> cache, BusinessResult br)
        {
            LookupEquipment equipment;
            // The cache is consulted first and must not be null; a cached entry is returned
            // without any database call.
            cache.TryGetValue(equipmentId, out equipment);
            if (equipment == null)
            {
                LookupEquipmentFilter filter = new LookupEquipmentFilter();
                filter.IdsToLoad = new HashSet<Guid> { equipmentId };
                filter.LoadingLevel = Common.LoadingLevel.WithIds;
                // A cache miss loads by id alone, which bypasses the rights and farm-group filters
                // of the other loading levels.
                LookupEquipmentCollection equipments = LoadEquipments(filter, out br);
                // Only a found equipment is cached. When nothing matches, null is returned and
                // nothing is stored, so the next call for that id queries the database again.
                if (br.IsSuccess && equipments.Any())
                {
                    equipment = equipments.First();
                    cache.Add(equipmentId, equipment);
                }
            }
            return equipment;
        }

        #endregion ILoadEquipmentService Members
    }
}
