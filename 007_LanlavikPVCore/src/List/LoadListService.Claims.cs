/*
 * Loads lookup lists, each reporting errors through a BusinessResult. Three methods build a
 * domain-filtered SQL query and read its rows into lookup objects; the others forward to DAL
 * services and return or merge their results. The OAD command kind and claim loaders open a
 * DataAccessSession bound to the result object and call Complete only when that result shows no
 * failure. A LoadingLevel of AllCheckedUser limits them to an explicit id list passed as a
 * table-valued parameter; claims can also be filtered by name. The Wanaka offer loader can
 * initialize the domain offers when none are found.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.Claim;
using Lanlavik.PV.Common.List.ZNT;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Resources;
using Lanlavik.PV.Common.Wanaka;
using Lanlavik.PV.Common.Wanaka.Device;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Core.List.Device;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Wanaka;
using Lanlavik.Progiciel.Data;
using Lanlavik.ServiceModel;
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using DataAccessSession = Lanlavik.PV.Common.DalTools.DataAccessSession<Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<object>>;

namespace Lanlavik.PV.Core.List
{
	public partial class LoadListService : ServiceBase, ILoadListService
	{
		private static string _isCropUsed = @"
			SELECT Distinct(C.CropId) FROM PV.Crop C
			INNER JOIN PV.Plot P ON P.CropId = C.CropId AND P.DomainId = C.DomainId       
			INNER JOIN PV.Farm F ON F.FarmId = P.FarmId AND F.DomainId = P.DomainId                       
			WHERE C.IsVisible=1 AND F.FarmGroupId IN (SELECT id FROM @FarmGroupIds)              
			AND F.DomainId = @DomainId ";

        #region Fertilizing
        /// <summary>
        /// Charge les types de commande OAD
        /// </summary>
        /// <param name="lookupOADCommandKindFilter">Filtre des types de commande OAD</param>
        /// <returns>Liste des types de commande OAD spécifiés par le filtre</returns>
        public BusinessResult<List<LookupOADCommandKind>> LoadOADCommandKinds(LookupOADCommandKindFilter lookupOADCommandKindFilter)
        {
            BusinessResult<List<LookupOADCommandKind>> loadBusinessResult = new BusinessResult<List<LookupOADCommandKind>>();
            List<LookupOADCommandKind> LookupOADCommandKinds = new List<LookupOADCommandKind>();

            string resourceJoin;
          
            // Returns the join clause that supplies the localized name under the alias
            // OadKindName, and sets isAssigned, which decides below how the name column is read.
            resourceJoin = SqlQueryService.GetResourceStringJoin("PV_System.OADCommandKind", "OadKindName", out var isAssigned);

            string req = "SELECT PV_System.OADCommandKind.Id, ";
            // When isAssigned is true, ISNULL makes the name fall back to OadKindName_fr.Text
            // wherever OadKindName.Text is NULL; otherwise only OadKindName.Text is read.
            if (isAssigned)
            {
                req += "ISNULL(OadKindName.Text, OadKindName_fr.Text) ";
            }
            else
            {
                req += "OadKindName.Text ";
            }
            req += @" AS Name
							 FROM PV_System.OADCommandKind" + resourceJoin +
                                                    "WHERE PV_System.OADCommandKind.DomainId = @LanlavikDomainId";

            // Only AllCheckedUser narrows the result to explicit ids; every other level returns
            // all kinds of the domain. The @IdsToLoad parameter is added under the same condition
            // further down, so the two checks must stay in step.
            if (lookupOADCommandKindFilter.LoadingLevel == LoadingLevel.AllCheckedUser)
                req += @" AND PV_System.OADCommandKind.Id IN (SELECT Id FROM @IdsToLoad)";

            using (DataAccessSession session = new DataAccessSession(loadBusinessResult))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(req))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    if (lookupOADCommandKindFilter.LoadingLevel == LoadingLevel.AllCheckedUser)
                        cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@IdsToLoad", lookupOADCommandKindFilter.IdsToLoad));
                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            LookupOADCommandKind obj = new LookupOADCommandKind();
							obj.Id = reader.GetValue<int>("Id");
							obj.Name = reader.GetStringValue("Name");
                            LookupOADCommandKinds.Add(obj);
                        }
                    }
                }
                // Value is assigned and the session completed only on success; on failure the
                // result keeps its errors and Value is not set here.
                if (loadBusinessResult.IsSuccess)
                {
                    loadBusinessResult.Value = LookupOADCommandKinds;
                    session.Complete();
                }
            }
            return loadBusinessResult;
        }
        #endregion Fertilizing

        public BusinessResult<LookupClaimCollection> LoadClaims(LookupClaimFilter lookupClaimFilter)
        {
            // Inputs are checked before any query is built: IdsToLoad is required for
            // AllCheckedUser and FilterValue for ByFilter.
            ParameterHelper.CheckNullParameter(lookupClaimFilter, "lookupClaimFilter");
            if (lookupClaimFilter.LoadingLevel == LoadingLevel.AllCheckedUser)
            {
                ParameterHelper.CheckNullParameter(lookupClaimFilter.IdsToLoad, "claimIds");
            }
            if (lookupClaimFilter.LoadingLevel == LoadingLevel.ByFilter)
            {
                ParameterHelper.CheckNullParameter(lookupClaimFilter.FilterValue, "FilterValue");
            }

            BusinessResult<LookupClaimCollection> businessResult = new BusinessResult<LookupClaimCollection>();
            // The collection exists before the query runs, so a failed read still returns an empty
            // or partly filled collection, not a null Value.
            businessResult.Value = new LookupClaimCollection();
            using (DataAccessSession session = new DataAccessSession(businessResult))
            {
                #region Requête sql
                string request = @"SELECT 
                                        PV.Claim.Id as ClaimId,
										PV.Claim.Name as Name,
										PV.Claim.IsVisible as IsVisible,
                                        PV.Claim.AspectId
									FROM PV.Claim
                                    WHERE PV.Claim.DomainId = @DomainId ";
                // AllCheckedUser returns the listed claims whatever their visibility; every other
                // level keeps only visible claims, and ByFilter also matches names with LIKE and
                // the collation clause from GetCollate.
                if (lookupClaimFilter.LoadingLevel == LoadingLevel.AllCheckedUser)
                {
                    request +=
                        @" 
                                    AND PV.Claim.Id in (SELECT Id FROM @Ids)";
                }
                else
                {
                    request += @" 
                                    AND PV.Claim.IsVisible = 1";
                    if (lookupClaimFilter.LoadingLevel == LoadingLevel.ByFilter)
                    {
                        request += @" 
                                    AND PV.Claim.Name LIKE @FilterValue";
                        request += SqlQueryService.GetCollate();
                    }
                }
                // Rows come back sorted by name for every loading level.
                request += " ORDER BY PV.Claim.Name;";
                #endregion

                try
                {
                    using (DataAccessCommand cmd = session.CreateSqlCommand(request))
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                        if(lookupClaimFilter.LoadingLevel == LoadingLevel.AllCheckedUser)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", lookupClaimFilter.IdsToLoad));
                        }
                        if (lookupClaimFilter.LoadingLevel == LoadingLevel.ByFilter)
                        {
                            // The filter text is bound through CreateStartsWithStringParameter
                            // rather than being written into the SQL text.
                            cmd.Parameters.Add(SqlQueryService.CreateStartsWithStringParameter("@FilterValue", lookupClaimFilter.FilterValue));
                        }

                        using (DataAccessReaderResult reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                LookupClaim claim = new LookupClaim();
                                claim.Id = reader.GetGuidValue("ClaimId");
                                claim.Name = reader.GetStringValue("Name");
                                // IsVisible is read as a short, not a bool.
                                claim.IsVisible = reader.GetValue<short>("IsVisible");
                                claim.Aspect = new Aspect();
                                // Only the aspect id comes from this query; the rest of the Aspect
                                // object is left unset.
                                claim.Aspect.Id = reader.GetGuidValue("AspectId");

                                businessResult.Value.Add(claim);
                            }
                        }
                    }
                }
                catch (SqlException ex)
                {
                    // SQL errors become violations on businessResult instead of propagating; the
                    // HasViolations check below then keeps the session from being completed.
                    new SqlDataExceptionHandler<LookupClaim>().Analyze(ex, businessResult);
                }
                if (!businessResult.HasViolations())
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        public List<LookupEquipmentMaintenanceStatus> LoadEquipmentMaintenanceStatus(LookupEquipmentMaintenanceStatusFilter filter, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            List<LookupEquipmentMaintenanceStatus> statuses = null;
            // This loader uses a plain Connect instead of a session and reports through the out
            // result; it returns null after a SQL error and a list, possibly empty, otherwise.
            using (Connect cn = new Connect())
            {
                cn.Open();
                // The INNER JOIN on PV.Image within the same domain drops any status whose image
                // row is missing; the name column is built by GetResourceString from
                // NameResourceId.
                string request = @"SELECT PV_System.EquipmentMaintenanceStatus.Id,
                                    " + SqlQueryService.GetResourceString("PV_System.EquipmentMaintenanceStatus.NameResourceId", "Name") + @",
                                    PV.Image.ResourceId as ImageResourceId
                                FROM Pv_System.EquipmentMaintenanceStatus
                                INNER JOIN PV.Image ON (PV_System.EquipmentMaintenanceStatus.ImageResourceId = PV.Image.Id AND PV_System.EquipmentMaintenanceStatus.DomainId = PV.Image.DomainId)
                                WHERE PV_System.EquipmentMaintenanceStatus.DomainId = @DomainId;";

                try
                {
                    using (SqlCommand cmd = cn.CreateSqlCommand(request))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                        using (SqlDataReader rd = cmd.ExecuteReader())
                        {
                            statuses = new List<LookupEquipmentMaintenanceStatus>();
                            while (rd.Read())
                            {
                                LookupEquipmentMaintenanceStatus status = new LookupEquipmentMaintenanceStatus()
                                {
                                    Id = SqlQueryService.GetIntFromDataReader(rd, "Id"),
                                    Name = SqlQueryService.GetStringFromDataReader(rd, "Name"),
                                    ResourceId = SqlQueryService.GetStringFromDataReader(rd, "ImageResourceId")
                                };

                                statuses.Add(status);
                            }
                        }
                    }
                }
                catch (SqlException ex)
                {
                    SqlDataExceptionHandlerEquipmentMaintenance handler = new SqlDataExceptionHandlerEquipmentMaintenance();
                    handler.Analyze(ex, businessResult);
                    // Null tells the caller the query failed, unlike an empty list, which means it
                    // succeeded with no rows.
                    return null;
                }
            }

            return statuses;
        }
        
        public BusinessResult<List<LookupWaterOrigin>> LoadWaterOrigins(LookupWaterOriginFilter filter)
        {
            var loadBusinessResult = new BusinessResult<List<LookupWaterOrigin>>();
            LoadOperationCuadernoListDal dal = new LoadOperationCuadernoListDal();

            // Value is set before dal.BR is merged, so it is filled even when the DAL reported
            // errors; callers must check the merged result.
            loadBusinessResult.Value = dal.LoadWaterOrigins(filter);

            loadBusinessResult.Merge(dal.BR);
            return loadBusinessResult;
        }
        
        public BusinessResult<List<LookupRenewableEnergy>> LoadRenewableEnergies(LookupRenewableEnergyFilter filter)
        {
            var loadBusinessResult = new BusinessResult<List<LookupRenewableEnergy>>();
            LoadOperationCuadernoListDal dal = new LoadOperationCuadernoListDal();

            // Same pattern as LoadWaterOrigins: the value is kept even if dal.BR carries errors.
            loadBusinessResult.Value = dal.LoadRenewableEnergys(filter);

            loadBusinessResult.Merge(dal.BR);
            return loadBusinessResult;
        }

        #region Wanaka

        public BusinessResult<List<LookupDevice>> LoadWanakaDevices()
        {
            // These Wanaka loaders pass null to the DAL services and return their results
            // unchanged.
            return DeviceDalService.LoadDevices(null);
        }

        public BusinessResult<List<LookupDeviceBrand>> LoadWanakaDeviceBrands()
        {
            return DeviceDalService.LoadDeviceBrands(null);
        }

        public BusinessResult<List<LookupFileFormat>> LoadWanakaFileFormats()
        {
            return DeviceDalService.LoadFileFormats(null);
        }

        public BusinessResult<List<WanakaStageGrowth>> LoadWanakaStageGrowths()
        {
            return WanakaOrderDalService.LoadWanakaStageGrowths(null);
        }

        public BusinessResult<List<WanakaOffer>> LoadWanakaOffers(WanakaOfferLookupFilter filter)
        {
            // LoadingDomainOffers picks DomainData; otherwise only UserData offers are loaded.
            var result = WanakaOfferDalService.LoadOffers(new WanakaOfferFilter() { DataKinds = (filter.LoadingDomainOffers ? DataKinds.DomainData : DataKinds.UserData) }, null);
            if (filter.LoadingDomainOffers && result.Value.Count == 0)
            {
                // Si on charge les DataKinds.DomainData et qu'il n'y en a pas,
                // initialiser les offres du domaine puis les renvoyer
                result = (new InputWanakaOfferService()).InitializeDomainOffers();
            }
            // If initialization ran, its result fully replaces the empty load result, errors
            // included.
            return result;
        }

        public BusinessResult<List<WanakaOrganicIntakeFreq>> LoadWanakaOrganicIntakeFreqs()
        {
            return WanakaOrderDalService.LoadWanakaOrganicIntakeFreqs(null);
        }

        public BusinessResult<List<WanakaOrganicFertilizer>> LoadWanakaOrganicFertilizers()
        {
            return WanakaOrderDalService.LoadWanakaOrganicFertilizers(null);
        }

        #endregion
    }
}
