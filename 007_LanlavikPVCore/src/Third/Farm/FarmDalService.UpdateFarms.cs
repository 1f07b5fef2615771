/*
 * Writes a batch of edited farms back to the database inside one data access session, sharing its
 * connection and one BusinessResult with every helper. Each non-null farm goes through the same
 * steps in order: it updates the farm's aspect, optionally resolves its farm group, and updates or
 * locks its third record. It then runs the PV.Farm UPDATE, replaces its PER rows and optional
 * PLVH, and rewrites its farmer links and benefits when the filter flags ask for them. Purchase
 * columns are read once for the whole batch before the loop and consulted for each farm. After the
 * loop, batch-wide steps refresh group names and save characteristics, cuaderno info,
 * specifications and OAD data. Helpers that return their own result are merged into the shared
 * one, and the session is completed only when that result holds no violations.
 */
using Lanlavik.Data;
using Lanlavik.Data.Constants;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Third.Farm.Cuaderno;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.Third.Farm.Cuaderno;
using Lanlavik.PV.Core.Third.FarmLabor;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Transactions;
using DataBusinessViolationLevel = Lanlavik.Data.BusinessViolationLevel;

namespace Lanlavik.PV.Core.Third.Farm
{
    /// <summary>
    /// Provides the database services of access to the farms
    /// </summary>
    public partial class FarmDalService : ThirdDalService, IFarmDataAccess
    {
        /// <summary>
        /// Add the given Farm PER
        /// </summary>
        /// <param name="connect">The connect to use</param>
        /// <param name="farmPERs">the farm PERs to add</param>
        /// <param name="br">the business result supporting the violations</param>
        public static void AddFarmPERs(ConnectBase connect, FarmPERCollection farmPERs, BusinessResult br)
        {
            // A null collection fails here, before any session is opened. An empty collection
            // opens a session, runs no insert and completes it if br is still successful.
            ParameterHelper.CheckNullParameter(farmPERs, nameof(farmPERs));
            // DomainId is not taken from the entity. It is bound from the current domain
            // parameter, so every PER row lands in the caller's domain.
            var query = @"INSERT INTO PV.FarmPER
                               (Id, FarmId, DomainId, HarvestYearId, AdvisorId, Elevation, HasSpecialCrop, HasLinearCorrection, HasIEBalance, HasFertiplot, HasDigestate, SolidProductNMethanisation, SolidProductPMethanisation, LiquidProductNMethanisation, LiquidProductPMethanisation, ConservationLoss, DryMatterBalanceMarginError, VegetablesFamilyNumber, VegetablesWasteMethanisation)
                                VALUES(@Id, @FarmId, @DomainId, @HarvestYearId, @AdvisorId, @Elevation, @HasSpecialCrop, @HasLinearCorrection, @HasIEBalance, @HasFertiplot, @HasDigestate, @SolidProductNMethanisation, @SolidProductPMethanisation, @LiquidProductNMethanisation, @LiquidProductPMethanisation, @ConservationLoss, @DryMatterBalanceMarginError, @VegetablesFamilyNumber, @VegetablesWasteMethanisation)";
            // All inserts share this session, which is completed only at the end of the method, so
            // a failure on one row leaves the whole batch uncompleted.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                foreach (var farmPER in farmPERs)
                {
                    // A new command is built for each PER, so each row gets a fresh parameter set
                    // instead of reusing the previous row's parameters.
                    using (var cmd = session.CreateSqlCommand(query))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", farmPER.Id));
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmPER.FarmId));
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", farmPER.HarvestYearId));
                        // AdvisorId is the only nullable guid in the row, so a farm PER without an
                        // advisor is stored with a NULL advisor.
                        cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@AdvisorId", farmPER.AdvisorId));
                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@Elevation", farmPER.Elevation));
                        // The boolean Has* flags are sent as small ints, one parameter per flag,
                        // in the same order as the column list.
                        cmd.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@HasSpecialCrop", farmPER.HasSpecialCrop));
                        cmd.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@HasLinearCorrection", farmPER.HasLinearCorrection));
                        cmd.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@HasIEBalance", farmPER.HasIEBalance));
                        cmd.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@HasFertiplot", farmPER.HasFertiplot));
                        cmd.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@HasDigestate", farmPER.HasDigestate));
                        cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SolidProductNMethanisation", farmPER.SolidProductNMethanisation));
                        cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SolidProductPMethanisation", farmPER.SolidProductPMethanisation));
                        cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@LiquidProductNMethanisation", farmPER.LiquidProductNMethanisation));
                        cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@LiquidProductPMethanisation", farmPER.LiquidProductPMethanisation));
                        cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@ConservationLoss", farmPER.ConservationLoss));
                        cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@DryMatterBalanceMarginError", farmPER.DryMatterBalanceMarginError));
                        cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@VegetablesFamilyNumber", farmPER.VegetablesFamilyNumber));
                        cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@VegetablesWasteMethanisation", farmPER.VegetablesWasteMethanisation));
                        cmd.ExecuteNonQuery();
                    }
                }

                // br can already carry violations from before this call, for example from
                // DeleteFarmPERs when called through UpdateFarmPERs. Any earlier failure also
                // stops this session from being completed.
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Modify the given farms
        /// </summary>
        /// <param name="farms">The farms to modify</param>
        /// <param name="farmFilter">the filter</param>
        /// <param name="connect">The connect to use</param>
        /// <returns>The business result supporting the violations</returns>
        public BusinessResult UpdateFarms(FarmCollection farms, FarmFilter farmFilter, ConnectBase connect)
        {
            // This result is returned to the caller. Helpers below either write into it directly
            // or return their own result, which is merged into it.
            var br = new BusinessResult();

            // The WHERE clause matches on both FarmId and DomainId. A farm id from another domain
            // therefore updates no row, and it is reported below as a missing entity.
            var query = @"UPDATE PV.Farm SET
                                        PV.Farm.Code = @Code,
                                        PV.Farm.JuridicalStatusId = @JuridicalStatusId,
                                        PV.Farm.PACIdentification = @PACIdentification,
                                        PV.Farm.NationalRegisterNumber = @NationalRegisterNumber,
                                        PV.Farm.ProvincialRegisterNumber = @ProvincialRegisterNumber,
                                        PV.Farm.LastModificationDate = @LastModificationDate,
                                        PV.Farm.RegionalOfficeKindId = @RegionalOfficeKindId,
                                        PV.Farm.OrganicFarmingControlsOrganism = @OrganicFarmingControlsOrganism,
                                        PV.Farm.IntegratedProdControlsOrganism = @IntegratedProdControlsOrganism,
                                        PV.Farm.OrganicFarmingControlsThird = @OrganicFarmingControlsThird,
                                        PV.Farm.IntegratedProdControlsThird = @IntegratedProdControlsThird,
                                        PV.Farm.IrrigationClassKindId = @IrrigationClassKindId,
                                        PV.Farm.IrrigationControlsOrganism = @IrrigationControlsOrganism,
                                        PV.Farm.IrrigationCertificateNumber = @IrrigationCertificateNumber,
                                        PV.Farm.FarmGroupId = @FarmGroupId,
                                        PV.Farm.IsBioProduction = @IsBioProduction,
                                        PV.Farm.PurchaseFarmId = @PurchaseFarmId,
                                        PV.Farm.PurchaseFarmIdLastChange = @PurchaseFarmIdLastChange,
                                        PV.Farm.IsOADPaperOption = @IsOADPaperOption,
                                        PV.Farm.EnvironmentalCertificationId = @EnvironmentalCertificationId
                                        WHERE PV.Farm.FarmId = @Id
                                        AND PV.Farm.DomainId = @DomainId;";

            // One session covers every farm and every batch-wide step after the loop, so
            // completing it is all-or-nothing for the whole collection.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerFarm>(connect, br))
            {
                // Purchase data for all farm ids is loaded once, before any update runs, so the
                // dictionary holds the values stored before this call. Ids with no PV.Farm row in
                // the current domain are simply absent from it.
                var purchaseFarmDataDictionary = LoadFarmsPurchaseDataOnly(farms.Select(farm => farm.Id), session.Connection as Connect, br);
                // The variable is shared across iterations and overwritten for each farm by the
                // out argument below, before it is bound to the UPDATE.
                DateTime? purchaseFarmIdLastChange = null;
                foreach (var farm in farms)
                {
                    // Null entries in the collection are skipped entirely and get no violation.
                    if (farm != null)
                    {
                        // The farm's description aspect is wrapped in a one-item collection and
                        // updated with useContext set to false, on the shared connection and
                        // result.
                        var aspectDalService = new AspectDalService(FarmDalService.SyncConcept);
                        bool useContext = false;
                        AspectCollection aspects = new AspectCollection();
                        aspects.Add(farm.Description.Aspect);
                        aspectDalService.UpdateAspects(useContext, aspects, session.Connection as Connect, br);

                        // The farm group is resolved only when a merge level is set. The FarmGroup
                        // passed to GetFarmGroup is built from the group fields of the farm
                        // description.
                        if (farmFilter.MergeLevel != Common.Third.MergeFarmGroup.MergeLevel.NO_MERGE)
                        {
                            // Ajout ou update du FARMGROUP dans la liste
                            var farmGroup = new Common.Third.Farm.FarmGroup();
                            farmGroup.Id = farm.Description.FarmGroupId;
                            farmGroup.Name = farm.Description.FarmGroupName;
                            farmGroup.CompanyId = farm.Description.CompanyId;
                            farmGroup.CustomerId = farm.Description.FarmGroupCustomerId;
                            farmGroup.OrganismClientKind = farm.Description.FarmGroupOrganismClientKind;
                            farmGroup = GetFarmGroup(farmGroup, session.Connection as Connect, br);
                        }

                        // Either branch touches the farm's third record before PV.Farm is written.
                        // With the Farm flag it is updated at the Third level; otherwise it is
                        // locked.
                        ThirdInfoLevels thirdInfoLevels = ThirdInfoLevels.None;
                        if ((farmFilter.FarmInfoLevels & FarmInfoLevels.Farm) == FarmInfoLevels.Farm)
                        {
                            thirdInfoLevels = thirdInfoLevels | ThirdInfoLevels.Third;
                            FarmDalService.UpdateThird(farm, thirdInfoLevels, session.Connection as Connect, br);
                        }
                        else
                        {
                            // Verrouillage du tiers.
                            FarmDalService.LockThird(farm.Id, session.Connection as Connect, br);
                        }

                        using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                        {
                            // This call runs before the parameters are built. It fills
                            // purchaseFarmIdLastChange for this farm from the preloaded
                            // dictionary, and that value is then bound to
                            // @PurchaseFarmIdLastChange.
                            FarmDalService.GetPurchaseFarmIdLastChangeAndInvalidate(farm, purchaseFarmDataDictionary, session.Connection as Connect, br, out purchaseFarmIdLastChange);
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", farm.Id));
                            cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", farm.Description.FarmCode));
                            // None is stored as NULL. Any other kind has its string value
                            // converted to an int with the invariant culture, so such a kind whose
                            // string value is not numeric makes Convert throw.
                            if (farm.ThirdDescription.JuridicalStatusId == Common.Third.JuridicalStatusKinds.None)
                            {
                                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@JuridicalStatusId", null));
                            }
                            else
                            {
                                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@JuridicalStatusId", Convert.ToInt32(EnumHelperPV.StringValueOf(farm.ThirdDescription.JuridicalStatusId), CultureInfo.InvariantCulture)));
                            }

                            cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@PACIdentification", farm.Description.PACIdentification));
                            cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@NationalRegisterNumber", farm.Description.NationalRegisterNumber));
                            cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@ProvincialRegisterNumber", farm.Description.ProvincialRegisterNumber));
                            // DateTime.Now is read separately for each farm, so farms in one batch
                            // can get slightly different modification times.
                            cmd.Parameters.Add(SqlQueryService.CreateDateParameter("@LastModificationDate", DateTime.Now)); // Doit être égal à la valeur dans PV.Entity
                            cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@PurchaseFarmId", farm.Description.PurchaseFarmId));
                            cmd.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@PurchaseFarmIdLastChange", purchaseFarmIdLastChange));
                            cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@RegionalOfficeKindId", farm.Description.RegionalOfficeKindId));
                            cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@OrganicFarmingControlsOrganism", farm.Description.OrganicFarmingControlsOrganism));
                            cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@IntegratedProdControlsOrganism", farm.Description.IntegratedProductionControlsOrganism));
                            cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@OrganicFarmingControlsThird", farm.Description.OrganicFarmingControlsThird));
                            cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@IntegratedProdControlsThird", farm.Description.IntegratedProductionControlsThird));
                            cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IrrigationClassKindId", farm.Description.IrrigationClassKindId));
                            cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@IrrigationControlsOrganism", farm.Description.IrrigationControlsOrganism));
                            cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@IrrigationCertificateNumber", farm.Description.IrrigationCertificateNumber));
                            // FarmGroupId is bound as a non-nullable guid, unlike PurchaseFarmId
                            // just above.
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farm.Description.FarmGroupId));
                            cmd.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsBioProduction", farm.Description.IsBioProduction));
                            cmd.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsOADPaperOption", farm.Description.IsOADPaperOption));
                            cmd.Parameters.Add(SqlQueryService.CreateNullableSmallIntParameter("@EnvironmentalCertificationId", farm.Description.EnvironmentalCertificationId));

                            // The sync context for SyncConcept is applied to the command after all
                            // business parameters have been added.
                            SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                            // When no row is affected, a NotExistError is attached to this farm's
                            // entity ref. The loop still goes on with the PER, PLVH, farmer and
                            // benefit steps for the same farm.
                            if (cmd.ExecuteNonQuery().CommandResult == 0)
                            {
                                br.EntitiesRef[farm].Violations.Add(BusinessErrorKindsPV.EntityRef.NotExistError, DataBusinessViolationLevel.Error, "Common.Message.ErrorEntityNotExist");
                            }
                        }

                        // UpdateFarmPERs opens its own result and session on the session
                        // connection. Its violations reach br only through
                        // Merge, after the fact.
                        br.Merge(UpdateFarmPERs(farm.FarmPERs, session.Connection));

                        // PLVH data is saved only when the farm carries it. Its own result is
                        // merged into br.
                        if (farm.FarmPLVH != null)
                        {
                            br.Merge(UpdateFarmPLVH(farm.Id, farm.FarmPLVH, session.Connection));
                        }

                        // With ThirdFarmer, the farm's farmer links are replaced wholesale: all
                        // are deleted, then the given list is added. For example, stored {A,B}
                        // with given {B,C} ends as {B,C}.
                        if ((farmFilter.FarmInfoLevels & FarmInfoLevels.ThirdFarmer) == FarmInfoLevels.ThirdFarmer)
                        {
                            List<Guid> farmerIds = new List<Guid>();
                            FarmLaborDalService farmLaborDalService = new FarmLaborDalService();
                            List<Guid> ids = null;

                            // Only the Id of each farmer entry is kept for the link insert.
                            foreach (var farmer in farm.FarmerIds)
                            {
                                farmerIds.Add(farmer.Id);
                            }

                            ids = new List<Guid>();
                            ids.Add(farm.Id);
                            farmLaborDalService.DeleteFarmers(ids, null, session.Connection as Connect, br);
                            farmLaborDalService.AddFarmers(farm.Id, farmerIds, session.Connection as Connect, br);
                        }
                        else if (((farmFilter.FilterInfoLevels & FilterInfoLevels.FORCE_THIRD_UPDATE_WITH_MERGE) == FilterInfoLevels.FORCE_THIRD_UPDATE_WITH_MERGE)
                            && farm.FarmerIds != null && farm.FarmerIds.Count > 0)
                        {
                            // This branch runs only under FORCE_THIRD_UPDATE_WITH_MERGE with a
                            // non-empty FarmerIds. The given farmer ids are compared against the
                            // list fetched for the farm's group.
                            List<Guid> farmFarmLaborIds = GetFarmFarmLaborIds(farm.Description.FarmGroupId);

                            // Nothing changes when br has already failed or the fetched list is
                            // empty, so the stored links are left as they are in those cases.
                            if ((br.IsSuccess) && (farmFarmLaborIds.Count > 0))
                            {
                                var ids = new List<Guid>();
                                FarmLaborDalService farmLaborDalService = new FarmLaborDalService();

                                // Ne garde que les FarmerIds qui sont déjà enregistrés pour la farmlabor en cours donc qui ne sont pas des ajouts.
                                foreach (var item in farm.FarmerIds)
                                {
                                    // This keeps the intersection of the two lists. With given
                                    // {A,B,C} and fetched {A,C,D}, ids becomes {A,C}, and after
                                    // the delete and add the farm is linked to exactly A and C.
                                    if (farmFarmLaborIds.Exists(guid => guid == item.Id))
                                    {
                                        ids.Add(item.Id);
                                    }
                                }

                                var filterFarmLaborIds = new List<Guid>();

                                filterFarmLaborIds.Add(farm.Id);
                                // As in the ThirdFarmer branch, every link of the farm is deleted
                                // first, so the add below leaves only the filtered ids.
                                farmLaborDalService.DeleteFarmers(filterFarmLaborIds, null, session.Connection as Connect, br);
                                farmLaborDalService.AddFarmers(farm.Id, ids, session.Connection as Connect, br);
                            }
                        }

                        if (farmFilter.FarmInfoLevels.HasFlag(FarmInfoLevels.FarmBenefit))
                        {
                            // Under FORCE_THIRD_UPDATE_WITH_MERGE the benefit save is skipped for
                            // this farm. Because this is the last step of the loop body, continue
                            // skips nothing else.
                            if ((farmFilter.FilterInfoLevels & FilterInfoLevels.FORCE_THIRD_UPDATE_WITH_MERGE) == FilterInfoLevels.FORCE_THIRD_UPDATE_WITH_MERGE)
                            {
                                continue;
                            }

                            // Benefits are saved one farm at a time through a one-item collection,
                            // and each result is merged into br.
                            br.Merge(FarmBenefitDalService.SaveFarmBenefits(new FarmCollection { farm }, session.Connection));
                        }
                    }
                }

                // Mise a jour des noms des FarmGroup
                FarmDalService.UpdateFarmGroupName(farms.Select(farm => farm.Description.FarmGroupId).ToList(), session.Connection as Connect, br);

                // Characteristics are saved once for the whole collection after the loop, not for
                // each farm.
                if (farmFilter.FarmInfoLevels.HasFlag(FarmInfoLevels.FarmCharacteristic))
                {
                    br.Merge(FarmDalService.SaveFarmCharacteristics(farms, session.Connection));
                }

                // UpdateCuadernoInfo checks both its flag and br.IsSuccess itself, so it is called
                // unconditionally here.
                UpdateCuadernoInfo(farms, farmFilter, session.Connection, br);
                // Any set Specifications bit enables the specification save for the whole
                // collection.
                if ((farmFilter.FarmInfoLevels & FarmInfoLevels.Specifications) != FarmInfoLevels.None)
                {
                    FarmDalService.SaveSpecifications(farms, session.Connection, br);
                }

                // AddOrUpdateOAD returns without writing anything when br has already failed.
                if (farmFilter.FarmInfoLevels.HasFlag(FarmInfoLevels.FarmOAD))
                {
                    AddOrUpdateOAD(farms, session.Connection, br);
                }

                // Completion depends on HasViolations, so a NotExistError raised for a single farm
                // keeps the session for the whole batch from being completed.
                if (!br.HasViolations())
                {
                    session.Complete();
                }
            }

            // The result is returned whether or not the session was completed; callers read its
            // violations to find out which happened.
            return br;
        }

        /// <summary>
        /// Saves the OAD entries of every farm in one call, and only while the shared result is
        /// still successful.
        /// </summary>
        private static void AddOrUpdateOAD(FarmCollection farms, ConnectBase connect, BusinessResult br)
        {
            if (!br.IsSuccess)
            {
                return;
            }

            // OADs are flattened from all non-null farms whose FarmOADs is set, and passed as one
            // list with the shared connect and result. An empty list is still passed on.
            new FarmOADDal
            {
                Connect = connect,
                Br = br
            }.AddOrUpdate(farms
                            .Where(f => f?.FarmOADs is not null)
                            .SelectMany(f => f.FarmOADs)
                            .ToList());
        }

        /// <summary>
        /// Merges cuadernos for farms that carry one, only when the CuadernoInfo flag is set and
        /// the shared result has no failure yet.
        /// </summary>
        private static void UpdateCuadernoInfo(FarmCollection farms, FarmFilter filter, ConnectBase connect, BusinessResult br)
        {
            if (br.IsSuccess && filter.FarmInfoLevels.HasFlag(FarmInfoLevels.CuadernoInfo))
            {
                // The dictionary is keyed by farm id, so two farms with the same Id in the
                // collection make ToDictionary throw an ArgumentException.
                Dictionary<Guid, CuadernoInfo> dictionary = farms.Where(item => item.CuadernoInfo != null).ToDictionary(item => item.Id, item => item.CuadernoInfo);
                // No DAL object is created when no farm carries cuaderno info.
                if (dictionary.Count > 0)
                {
                    new CuadernoInfoDAL
                    {
                        Connect = connect,
                        BR = br
                    }.Merge(dictionary);
                }
            }
        }

        /// <summary>
        /// Update the given farm PERs
        /// </summary>
        /// <param name="farmPERs">The farm PERs</param>
        /// <param name="connect">The connect</param>
        /// <returns>The Business Result</returns>
        private static BusinessResult UpdateFarmPERs(FarmPERCollection farmPERs, ConnectBase connect)
        {
            // The result is a fresh one that the caller merges. Delete and add below write into
            // this same result, so a failed delete also stops the add from completing its session.
            var br = new BusinessResult();
            // A null or empty collection returns an empty result without touching the database.
            if (farmPERs != null && farmPERs.Count > 0)
            {
                var ids = new List<Guid>();
                foreach (var farmPER in farmPERs)
                {
                    ids.Add(farmPER.Id);
                }

                // Deletion uses the PER ids from the collection and runs first because the inserts
                // reuse the same Id values. Stored PER rows whose ids are not in the collection
                // are not part of this delete.
                DeleteFarmPERs(connect, ids, br);
                AddFarmPERs(connect, farmPERs, br);
            }

            return br;
        }

        /// <summary>
        /// Update farm group names based on number of farms.
        /// </summary>
        /// <param name="farmGroupIds">The ids of the groups to update.</param>
        /// <param name="connect">the sql connection</param>
        /// <param name="businessResult">business result to update with errors if any</param>
        /// <exception cref="ParameterException">if a parameter is null</exception>
        private static void UpdateFarmGroupName(List<Guid> farmGroupIds, Connect connect, BusinessResult businessResult)
        {
            // A null list raises the documented ParameterException. An empty list passes and does
            // no database work below.
            ParameterHelper.CheckNullParameter(farmGroupIds, nameof(farmGroupIds));

            var query = new StringBuilder();
            // For each targeted group, a group with fewer than two farms in the domain takes the
            // third name of one of its farms (TOP 1 with no ORDER BY), while larger groups keep
            // their name. For example, a single-farm group gets that farm's name, and a three-farm
            // group is unchanged.
            query.Append(" UPDATE PV.FarmGroup SET PV.FarmGroup.Name = (SELECT CASE WHEN Count(PV.Farm.FarmId) < 2 ");
            query.Append("                                                                                           THEN (SELECT TOP 1 PV.Third.Name FROM PV.Farm INNER JOIN PV.Third ON PV.Third.Id = PV.Farm.FarmId WHERE PV.Farm.FarmGroupId = PV.FarmGroup.Id AND PV.Farm.DomainId = @DomainId)");
            query.Append("                                                                                           ELSE PV.FarmGroup.Name ");
            query.Append("                                                                                           END");
            query.Append("                                                                                    FROM PV.Farm");
            query.Append("                                                                                    INNER JOIN PV.Third ON PV.Third.Id = PV.Farm.FarmId");
            query.Append("                                                                                    WHERE PV.Farm.FarmGroupId = PV.FarmGroup.Id");
            query.Append("                                                                                    AND PV.Farm.DomainId = @DomainId )");
            query.Append("                                       FROM PV.FarmGroup");
            // Because of the INNER JOIN to PV.Farm, a group with no farm is not matched and keeps
            // its current name.
            query.Append("                                       INNER JOIN PV.Farm ON PV.Farm.FarmGroupId = PV.FarmGroup.Id");
            // The group ids arrive as a guid table parameter, so the whole list is handled by one
            // statement.
            query.Append("                                       WHERE PV.FarmGroup.Id IN (SELECT Id FROM @FarmGroupIds)");
            query.Append("                                       AND PV.FarmGroup.DomainId = @DomainId;");

            if (farmGroupIds.Count > 0)
            {
                // The scope option is derived from the given connect. The using declaration keeps
                // the scope alive until the end of the method, and it is completed only below.
                using var transactionScopeLocal = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect));

                Connect connectLocal = null;
                try
                {
                    // A local connection is obtained here and always handed back in the finally
                    // block together with the original connect.
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    using (SqlCommand command = connectLocal.CreateSqlCommand(query.ToString()))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupIds));
                        command.ExecuteNonQuery();
                    }

                    // The shared result includes violations from the caller's earlier steps, so
                    // any earlier violation also leaves this scope uncompleted.
                    if (!businessResult.HasViolations())
                    {
                        transactionScopeLocal.Complete();
                    }
                }
                catch (SqlException ex)
                {
                    var sqlDataExceptionHandler = new SqlDataExceptionHandlerFarmGroup();
                    sqlDataExceptionHandler.Analyze(ex, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }

        /// <summary>
        /// Loads dictionary with all farms data corresondding to the given farmIds.
        /// </summary>
        /// <param name="farmIds">The Ids of farms to retrieve.</param>
        /// <param name="connect">The connect.</param>
        /// <param name="businessResult">The result of business.</param>
        private static Dictionary<Guid, Common.Third.Farm.Farm> LoadFarmsPurchaseDataOnly(IEnumerable<System.Guid> farmIds, Connect connect, BusinessResult businessResult)
        {
            // Farms are keyed by Id. Ids with no matching row in the current domain are missing
            // from the result rather than mapped to null.
            Dictionary<Guid, Common.Third.Farm.Farm> farms = new Dictionary<Guid, Common.Third.Farm.Farm>();

            // This nested session uses the caller's connection and result.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerFarm>(connect, businessResult))
            {
                var query = @"SELECT FarmId, PurchaseFarmId, PurchaseFarmIdLastChange
                                FROM PV.Farm
                                WHERE PV.Farm.DomainId = @DomainId
                                AND PV.Farm.Farmid in (SELECT Id FROM @FarmIds);";

                using (var command = session.CreateSqlCommand(query))
                {
                    // The domain id is set with SetParam from the current domain id, while the
                    // other queries here add it through CreateDomainIdParameter.
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Only Id, PurchaseFarmId and PurchaseFarmIdLastChange are filled.
                            // Every other property of these farm objects keeps its default value.
                            var farm = new Common.Third.Farm.Farm();
                            {
                                farm.Id = reader.GetGuidValue("FarmId");
                                farm.Description.PurchaseFarmId = reader.GetNullableValue<Guid>("PurchaseFarmId");
                                farm.Description.PurchaseFarmIdLastChange = reader.GetNullableValue<DateTime>("PurchaseFarmIdLastChange");
                            }

                            farms.Add(farm.Id, farm);
                        }
                    }
                }

                // The read session is completed only while the shared result is successful, so an
                // earlier failure in the caller also prevents this completion.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            // The dictionary is returned even when reading failed, in which case it may be partial
            // or empty.
            return farms;
        }
    }
}
