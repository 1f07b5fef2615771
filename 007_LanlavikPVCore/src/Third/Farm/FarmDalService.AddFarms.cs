/*
 * Inserts a batch of new farms and their dependent rows inside one new transaction scope, using a
 * single shared connection. The public AddFarms runs a fixed chain of steps: supports, thirds,
 * aspects, farm rows, farmers, rights, PER data, PLVH data, benefits, group names,
 * characteristics, cuaderno data, specifications and OAD. Each step merges into the caller's
 * BusinessResult, and any violation ends the method before the scope is completed. Most private
 * steps build their own BusinessResult, loop over the farms and stop at the first SqlException
 * after SqlDataExceptionHandlerFarm has recorded it against that farm. The order matters:
 * AddAspects may create the aspect whose Id the farm insert later reads, and AddThirds, AddAspects
 * and AddFarms each rebuild the farm group from the description and resolve it through
 * GetFarmGroup.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Third.Farm.Cuaderno;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Third.Farm.Cuaderno;
using Lanlavik.PV.Core.Third.FarmLabor;
using Lanlavik.Data;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Third.Farm
{
    public partial class FarmDalService : ThirdDalService, IFarmDataAccess
    {
        #region AddFarms

        /// <summary>
        /// Ajouter la liste des exploitations en fonction de de certaines requétes
        /// </summary>
        /// <param name="farmFilter"></param>
        /// <param name="farms"></param>
        /// <param name="businessResult"></param>
        public void AddFarms( FarmFilter farmFilter, FarmCollection farms, BusinessResult businessResult )
        {
            // All three arguments are checked before the sync check, the transaction or the
            // connection is touched.
            ParameterHelper.CheckNullParameter( farms, "farms" );
            ParameterHelper.CheckNullParameter( farmFilter, "farmFilter" );
            ParameterHelper.CheckNullParameter( businessResult, "businessResult" );

            // Pour synchro => pas d'insert depuis le Share
            SyncSqlQueryService.CheckSyncNullParameter( (farmFilter.FilterInfoLevels & FilterInfoLevels.Update) == FilterInfoLevels.Update );

            // RequiresNew gives these inserts their own transaction, separate from any ambient
            // one. Every early return below leaves without calling Complete, so the scope is
            // disposed uncompleted and none of the earlier inserts are committed.
            using (var scope = TransactionScopeHelper.GetNewTransactionScope( System.Transactions.TransactionScopeOption.RequiresNew ))
            {
                // One connection is opened for the whole chain, and every step receives it, so all
                // of their commands run inside the same scope.
                using (var connect = new Progiciel.Data.Connect())
                {
                    connect.Open();
                    // Support rows come first because the farm insert later writes
                    // farm.Description.SupportId into PV.Farm.
                    businessResult.Merge( AddSupports( farms, connect ) );
                    if (businessResult.HasViolations())
                    {
                        return;
                    }

                    // AddThirds creates third records only for farms whose group resolves to a
                    // non-empty id. Farms with an empty group are skipped here without any
                    // violation, and AddFarms raises the error for them later.
                    businessResult.Merge( AddThirds( farms, connect ) );
                    if (businessResult.HasViolations())
                    {
                        return;
                    }

                    // AddAspects can assign a generated aspect to farm.Description.Aspect. It must
                    // run before AddFarms, which reads Aspect.Id for every farm row it inserts.
                    businessResult.Merge( AddAspects( farms, connect ) );
                    if (businessResult.HasViolations())
                    {
                        return;
                    }

                    businessResult.Merge( AddFarms( farms, connect ) );
                    if (businessResult.HasViolations())
                    {
                        return;
                    }

                    // The filter is passed on because, in Update mode, AddFarmers keeps only
                    // farmers already linked to the farm's group.
                    businessResult.Merge( AddFarmers( farmFilter, farms, connect ) );
                    if (businessResult.HasViolations())
                    {
                        return;
                    }

                    businessResult.Merge( AddRights( farms, connect ) );
                    if (businessResult.HasViolations())
                    {
                        return;
                    }

                    // AddFarmPERs writes straight into businessResult instead of returning a
                    // result. Violations are therefore checked only after every non-null FarmPERs
                    // collection has been processed, so a failure in one farm does not stop the
                    // remaining ones.
                    foreach (Common.Third.Farm.FarmPERCollection farmPer in farms.Select( item => item.FarmPERs ).Where( item => item != null ))
                    {
                        AddFarmPERs( connect, farmPer, businessResult );
                    }

                    if (businessResult.HasViolations())
                    {
                        return;
                    }

                    businessResult.Merge( AddFarmPLVH( farms, connect ) );
                    if (businessResult.HasViolations())
                    {
                        return;
                    }

                    // Benefits are skipped only when FilterInfoLevels is exactly Update. A value
                    // that combines Update with other flags still saves benefits, unlike the
                    // bitwise test used for the sync check above.
                    if (farmFilter.FilterInfoLevels != FilterInfoLevels.Update)
                    {
                        // Ne pas faire la mise à jour des benefices lors de la synchronisation SHAREWEB
                        businessResult.Merge( FarmBenefitDalService.SaveFarmBenefits( farms, connect ) );
                        if (businessResult.HasViolations())
                        {
                            return;
                        }
                    }

                    // Mettre à jour le nom du Groupe d'exploitation
                    UpdateFarmGroupName( farms.Select( farm => farm.Description.FarmGroupId ).ToList(), connect, businessResult );
                    // UpdateFarmGroupName reports into businessResult directly, so this check
                    // reads what it added. The id list has one entry per farm, so farms that share
                    // a group repeat the same id.
                    if (businessResult.HasViolations())
                    {
                        return;
                    }

                    // Enregistrer les caractéristiques OAD
                    businessResult.Merge( SaveFarmCharacteristics( farms, connect ) );

                    // Enregistrer les informations du Cuaderno de pature
                    AddCuadernoInfo( farms, businessResult, connect );

                    // enregistrer les indication de speceficité
                    SaveSpecifications( farms, connect, businessResult );

                    // Enregistrer les O.A.D. de l'exploitation
                    AddOrUpdateOAD( farms, connect, businessResult );

                    // C'est tout bon : valider les actions de persistance            
                    if (!businessResult.HasViolations())
                    {
                        // SaveFarmCharacteristics, AddCuadernoInfo, SaveSpecifications and
                        // AddOrUpdateOAD run without checks in between. A violation from any of
                        // them still blocks the commit here, because Complete is called only when
                        // the combined result holds no violation.
                        scope.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Add info cuaderno
        /// </summary>
        /// <param name="farms"></param>
        /// <param name="br"></param>
        /// <param name="connect"></param>
        static void AddCuadernoInfo( FarmCollection farms, BusinessResult br, Lanlavik.Progiciel.Data.Connect connect )
        {
            // Returns immediately when an earlier step has already failed, for example
            // SaveFarmCharacteristics, whose result is merged just before this call.
            if (!br.IsSuccess)
            {
                return;
            }

            // A farm is kept only when it has a CuadernoInfo with at least one populated part: a
            // code, a preventive measure, a management unit or a community id. Entries are keyed
            // by farm Id, so two farms in the batch with the same Id make ToDictionary throw.
            var dic =
                farms.Where( item => item.CuadernoInfo != null && (item.CuadernoInfo.Code != null ||
                                                                   item.CuadernoInfo.PreventiveMeasureInfo.Count > 0 ||
                                                                   item.CuadernoInfo.ManagementUnit != null || item.CuadernoInfo.AutonomousCommunityId != null) )
                     .ToDictionary( item => item.Id, item => item.CuadernoInfo );

            // The DAL object is created only when there is something to save. An empty batch, or
            // one where no farm has cuaderno data, writes nothing.
            if (dic.Count > 0)
            {
                // save info cuaderno
                var cuadernoInfoDAL = new CuadernoInfoDAL { Connect = connect, BR = br };
                // CuadernoInfoDAL receives the connection and this br through its properties, so
                // it runs in the same transaction and reports into the caller's result.
                cuadernoInfoDAL.Merge( dic );
            }
        }

        /// <summary>
        /// Inserts one PV.Farm row per farm. It first resolves the farm group, then binds every
        /// column from the farm's Description and ThirdDescription.
        /// </summary>
        private BusinessResult AddFarms( FarmCollection farms, Lanlavik.Progiciel.Data.Connect connect )
        {
            var br = new BusinessResult();

            // The SQL text is fixed, and a new command with fresh parameters is built for each
            // farm.
            const string sql =
                @"INSERT INTO PV.Farm (FarmId, DomainId, SupportId, AspectId, Code, FarmGroupId, JuridicalStatusId, PACIdentification, NationalRegisterNumber, ProvincialRegisterNumber, LastModificationDate
                                    , RegionalOfficeKindId, OrganicFarmingControlsOrganism, IntegratedProdControlsOrganism, OrganicFarmingControlsThird, IntegratedProdControlsThird, IrrigationClassKindId
                                    , IrrigationControlsOrganism, IrrigationCertificateNumber, IsBioProduction, PurchaseFarmId, PurchaseFarmIdLastChange, IsOADPaperOption, EnvironmentalCertificationId)
                                     VALUES (@FarmId, @DomainId, @SupportId, @AspectId, @Code, @FarmGroupId, @JuridicalStatusId, @PACIdentification, @NationalRegisterNumber, @ProvincialRegisterNumber, @LastModificationDate
                                    , @RegionalOfficeKindId, @OrganicFarmingControlsOrganism, @IntegratedProdControlsOrganism, @OrganicFarmingControlsThird, @IntegratedProdControlsThird, @IrrigationClassKindId
                                    , @IrrigationControlsOrganism, @IrrigationCertificateNumber, @IsBioProduction, @PurchaseFarmId, @PurchaseFarmIdLastChange, @IsOADPaperOption, @EnvironmentalCertificationId);";

            foreach (Common.Third.Farm.Farm farm in farms)
            {
                try
                {
                    // Ajouter le groupe d'exploitation s'il n'existe pas
                    var farmGroup = new FarmGroup
                    {
                        Id = farm.Description.FarmGroupId,
                        Name = farm.Description.FarmGroupName,
                        CompanyId = farm.Description.CompanyId,
                        CustomerId = farm.Description.FarmGroupCustomerId,
                        OrganismClientKind = farm.Description.FarmGroupOrganismClientKind
                    };

                    // When no group name is supplied, the third's name is used as the group name.
                    // For example, a farm with an empty FarmGroupName and a third named "North"
                    // resolves a group named "North".
                    if (string.IsNullOrEmpty( farmGroup.Name ))
                    {
                        farmGroup.Name = farm.ThirdDescription.Name;
                    }
                    // GetFarmGroup reports into br, so a violation it records ends the loop at
                    // once, before any insert for this farm.
                    var groupId = GetFarmGroup( farmGroup, connect, br ).Id;
                    if (br.HasViolations())
                    {
                        break;
                    }

                    // An empty group id does not raise a SqlException. It throws a plain
                    // Exception, which the catch below does not handle, so the exception leaves
                    // AddFarms and the uncompleted scope discards everything inserted so far.
                    if (groupId != Guid.Empty)
                    {
                        // Ajouter l'exploitation
                        using (var command = connect.CreateSqlCommand( sql ))
                        {
                            // The command has just been created, so clearing its parameters only
                            // guarantees that the list holds exactly those added below.
                            command.Parameters.Clear();

                            command.Parameters.Add( SqlQueryService.CreateGuidParameter( "@FarmId", farm.Id ) );
                            command.Parameters.Add( SqlQueryService.CreateDomainIdParameter() );
                            command.Parameters.Add( SqlQueryService.CreateGuidParameter( "@SupportId", farm.Description.SupportId ) );


                            command.Parameters.Add( SqlQueryService.CreateStringParameter( "@Code", farm.Description.FarmCode, false ) );
                            command.Parameters.Add( SqlQueryService.CreateGuidParameter( "@FarmGroupId", groupId ) );

                            // JuridicalStatusKinds.None is stored as NULL. Any other value is
                            // stored as the enum's string value, parsed as an integer with the
                            // invariant culture.
                            if (farm.ThirdDescription.JuridicalStatusId == JuridicalStatusKinds.None)
                            {
                                command.Parameters.Add( SqlQueryService.CreateIntParameter( "@JuridicalStatusId", null ) );
                            }
                            else
                            {
                                command.Parameters.Add( SqlQueryService.CreateIntParameter( "@JuridicalStatusId", Convert.ToInt32( EnumHelperPV.StringValueOf( farm.ThirdDescription.JuridicalStatusId ), CultureInfo.InvariantCulture ) ) );
                            }

                            command.Parameters.Add( SqlQueryService.CreateStringParameter( "@PACIdentification", farm.Description.PACIdentification, false ) );
                            command.Parameters.Add( SqlQueryService.CreateStringParameter( "@NationalRegisterNumber", farm.Description.NationalRegisterNumber, false ) );
                            command.Parameters.Add( SqlQueryService.CreateStringParameter( "@ProvincialRegisterNumber", farm.Description.ProvincialRegisterNumber, false ) );
                            // The modification date is the server's local time at insert, not a
                            // value taken from the farm.
                            command.Parameters.Add( SqlQueryService.CreateDateParameter( "@LastModificationDate", DateTime.Now ) );
                            // This reads Aspect.Id without a null check. It relies on AddAspects
                            // having filled a missing aspect, which it does under the same
                            // non-empty group condition that guards this insert.
                            command.Parameters.Add( SqlQueryService.CreateGuidParameter( "@AspectId", farm.Description.Aspect.Id ) );
                            command.Parameters.Add( SqlQueryService.CreateNullableGuidParameter( "@PurchaseFarmId", farm.Description.PurchaseFarmId ) );

                            // The purchase-farm change date is stamped with the current time only
                            // when a PurchaseFarmId is supplied, so a farm without one stores NULL
                            // in both columns.
                            DateTime? purchaseFarmIdLastChange = null;
                            if (farm.Description.PurchaseFarmId != null)
                            {
                                purchaseFarmIdLastChange = DateTime.Now;
                            }
                            command.Parameters.Add( SqlQueryService.CreateNullableDateParameter("@PurchaseFarmIdLastChange", purchaseFarmIdLastChange));
                            command.Parameters.Add( SqlQueryService.CreateIntParameter( "@RegionalOfficeKindId", farm.Description.RegionalOfficeKindId ) );
                            command.Parameters.Add( SqlQueryService.CreateStringParameter( "@OrganicFarmingControlsOrganism", farm.Description.OrganicFarmingControlsOrganism, false ) );
                            command.Parameters.Add( SqlQueryService.CreateStringParameter( "@IntegratedProdControlsOrganism", farm.Description.IntegratedProductionControlsOrganism, false ) );
                            command.Parameters.Add( SqlQueryService.CreateStringParameter( "@OrganicFarmingControlsThird", farm.Description.OrganicFarmingControlsThird, false ) );
                            command.Parameters.Add( SqlQueryService.CreateStringParameter( "@IntegratedProdControlsThird", farm.Description.IntegratedProductionControlsThird, false ) );
                            command.Parameters.Add( SqlQueryService.CreateIntParameter( "@IrrigationClassKindId", farm.Description.IrrigationClassKindId ) );
                            command.Parameters.Add( SqlQueryService.CreateStringParameter( "@IrrigationControlsOrganism", farm.Description.IrrigationControlsOrganism, false ) );
                            command.Parameters.Add( SqlQueryService.CreateStringParameter( "@IrrigationCertificateNumber", farm.Description.IrrigationCertificateNumber, false ) );
                            command.Parameters.Add( SqlQueryService.CreateSmallIntParameter( "@IsBioProduction", farm.Description.IsBioProduction ) );
                            command.Parameters.Add( SqlQueryService.CreateNullableSmallIntParameter( "@EnvironmentalCertificationId", farm.Description.EnvironmentalCertificationId ) );
                            command.Parameters.Add( SqlQueryService.CreateSmallIntParameter( "@IsOADPaperOption", farm.Description.IsOADPaperOption ) );

                            // The sync context is applied after all parameters are bound and just
                            // before the command executes.
                            SyncSqlQueryService.UseContextInQuery(SyncConcept, command);  

                            command.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        // Exploitation avec un groupe d'exploitation vide
                        string errMessage = ApplicationResources.Instance.GetString("Core.Third.Farm.Message.FarmInvalidGroupId");
                        // The message is built from a resource string and formatted with the
                        // third's name and the farm code, so the caller can identify which farm
                        // had no group.
                        throw new Exception( string.Format( CultureInfo.CurrentCulture, errMessage, farm.ThirdDescription.Name, farm.Description.FarmCode ) );
                    }
                }
                catch (SqlException sqlException)
                {
                    // The SQL error is turned into a violation tied to this farm, and the loop
                    // stops, so later farms in the batch are not attempted.
                    new SqlDataExceptionHandlerFarm().Analyze( sqlException, farm, br );
                    break;
                }
            }

            return br;
        }

        /// <summary>
        /// For each farm, gives the current third a right on the farm's group. Nothing is added
        /// when the third already has every group right or already holds a link to this group.
        /// </summary>
        private static BusinessResult AddRights( FarmCollection farms, Lanlavik.Progiciel.Data.Connect connect )
        {
            var br = new BusinessResult();

            foreach (Common.Third.Farm.Farm farm in farms)
            {
                try
                {
                    var rights = new ThirdFarmGroupRightCollection();
                    var right = new ThirdFarmGroupRight { Id = farm.Description.FarmGroupId };
                    rights.Add( right );
                    var branchBr = new BusinessResult();
                    // The current third is looked up once per farm, into its own branchBr.
                    // Messages in branchBr reach br only on the path that actually adds the right.
                    var thirdId = PVContextService.GetCurrentThird( connect, branchBr );
                    // The query returns 1 only when HasAllFarmGroupRights equals 1. A NULL flag,
                    // or no matching third in the domain, returns 0.
                    const string sql2 = @"IF ((SELECT HasAllFarmGroupRights
                                                FROM PV.Third
                                                WHERE PV.Third.Id = @thirdId
                                                AND PV.Third.DomainId = @DomainId) = 1)
                                                SELECT 1
                                            ELSE
                                                SELECT 0;";
                    int hasAllGroups = 0;

                    using (var command = connect.CreateSqlCommand( sql2 ))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add( SqlQueryService.CreateDomainIdParameter() );
                        command.Parameters.Add( SqlQueryService.CreateGuidParameter( "@thirdId", thirdId ) );
                        // Both branches of the query select an integer literal, so ExecuteScalar
                        // returns an Int32 and the cast holds.
                        hasAllGroups = (Int32)command.ExecuteScalar();
                    }

                    // Only a third without blanket rights needs an explicit link to the group.
                    if (hasAllGroups == 0)
                    {
                        const string sql3 = @"IF EXISTS (SELECT ThirdId
                                                    FROM PV.Third_FarmGroup
                                                    WHERE ThirdId = @ThirdId
                                                    AND FarmGroupId = @FarmGroupId
                                                    AND DomainId = @DomainId)
                                                SELECT 1
                                               ELSE 
                                                SELECT 0;";

                        // if group can't be fetch or don't exists in thirdId rights
                        int grpExist = 0;
                        // This checks PV.Third_FarmGroup for an existing link for this third,
                        // group and domain, so that an existing link is not added again.
                        using (var command = connect.CreateSqlCommand( sql3 ))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add( SqlQueryService.CreateDomainIdParameter() );
                            command.Parameters.Add( SqlQueryService.CreateGuidParameter( "@ThirdId", thirdId ) );
                            command.Parameters.Add( SqlQueryService.CreateGuidParameter( "@FarmGroupId", farm.Description.FarmGroupId ) );
                            grpExist = (Int32)command.ExecuteScalar();
                        }
                        if (grpExist == 0)
                        {
                            // The collection holds a single right carrying this farm's group id,
                            // so only that group is granted.
                            AddThirdFarmGroupRights( thirdId, rights, connect, br );
                            br.Merge( branchBr );
                        }
                    }
                }
                catch (SqlException sqlException)
                {
                    new SqlDataExceptionHandlerFarm().Analyze( sqlException, farm, br );
                    break;
                }
            }

            return br;
        }

        /// <summary>
        /// Replaces the farmer links of each farm that has a non-null FarmerIds list. Farms with a
        /// null list keep their links untouched.
        /// </summary>
        private static BusinessResult AddFarmers( FarmFilter farmFilter, FarmCollection farms, Lanlavik.Progiciel.Data.Connect connect )
        {
            var br = new BusinessResult();
            var farmLaborDAL = new FarmLaborDalService();

            foreach (Common.Third.Farm.Farm farm in farms)
            {
                if (farm.FarmerIds == null)
                {
                    continue;
                }
                var farmFarmLaborIds = new List<Guid>();
                // In Update mode, only farmers already linked to the farm's group are kept. For
                // example, with FarmerIds {A, B, C} and group farmers {B, C, D}, the farm is
                // linked to B and C.
                if ((farmFilter.FilterInfoLevels & FilterInfoLevels.Update) == FilterInfoLevels.Update)
                {
                    // If the group has no farmers, or br already holds a failure from an earlier
                    // farm, the list stays empty. The delete below then leaves the farm with no
                    // farmers.
                    var existingFarmerIds = GetFarmFarmLaborIds( farm.Description.FarmGroupId );
                    if (br.IsSuccess && existingFarmerIds.Count > 0)
                        farmFarmLaborIds.AddRange( farm.FarmerIds.Where( item => existingFarmerIds.Exists( guid => guid == item.Id ) ).Select( item => item.Id ) );
                }
                else
                {
                    farmFarmLaborIds.AddRange( farm.FarmerIds.Select( item => item.Id ) );
                }

                // Existing links are deleted before adding, even when the new list is empty, so
                // the farm ends with exactly the computed farmer set.
                farmLaborDAL.DeleteFarmers( new List<Guid> { farm.Id }, null, connect, br );
                farmLaborDAL.AddFarmers( farm.Id, farmFarmLaborIds, connect, br );
                // Both DAL calls report into br, and the first failure ends the loop.
                if (!br.IsSuccess)
                {
                    break;
                }
            }

            return br;
        }
        /// <summary>
        /// Inserts one PV.FarmPLVH row for each farm whose FarmPLVH is set. Farms without PLVH data
        /// are skipped and do not count as an error.
        /// </summary>
        private static BusinessResult AddFarmPLVH( FarmCollection farms, Lanlavik.Progiciel.Data.Connect connect )
        {
            var br = new BusinessResult();

            const string sql = @"INSERT INTO PV.FarmPLVH (FarmId, DomainId, CommunityId, FarmModeId, RegionKindId, Comment)
                                        VALUES (@FarmId, @DomainId, @CommunityId, @FarmModeId, @RegionKindId, @Comment);";

            foreach (Common.Third.Farm.Farm farm in farms)
            {
                try
                {
                    if (farm.FarmPLVH != null)
                    {
                        using (var command = connect.CreateSqlCommand( sql ))
                        {
                            command.Parameters.Clear();

                            command.Parameters.Add( SqlQueryService.CreateGuidParameter( "@FarmId", farm.Id ) );
                            command.Parameters.Add( SqlQueryService.CreateDomainIdParameter() );
                            command.Parameters.Add( SqlQueryService.CreateIntParameter( "@CommunityId", farm.FarmPLVH.CommunityId ) );
                            command.Parameters.Add( SqlQueryService.CreateIntParameter( "@FarmModeId", farm.FarmPLVH.FarmModeId ) );
                            command.Parameters.Add( SqlQueryService.CreateIntParameter( "@RegionKindId", farm.FarmPLVH.RegionKindId ) );
                            command.Parameters.Add( SqlQueryService.CreateStringParameter( "@Comment", farm.FarmPLVH.Comment, false ) );
                            command.ExecuteNonQuery();
                        }
                    }
                }
                catch (SqlException sqlException)
                {
                    // The SQL error is recorded against this farm, and the remaining farms are not
                    // inserted.
                    new SqlDataExceptionHandlerFarm().Analyze( sqlException, farm, br );
                    break;
                }
            }

            return br;
        }

        /// <summary>
        /// Updates a farm's PLVH row and falls back to inserting it when no row exists. A null
        /// farmPLVH does nothing and returns an empty result.
        /// </summary>
        private static BusinessResult UpdateFarmPLVH( Guid farmId, FarmPLVH farmPLVH, Lanlavik.Data.ConnectBase connect )
        {
            var rows = 0;

            var br = new BusinessResult();

            const string sql =
                @"UPDATE PV.FarmPLVH
                                    SET CommunityId = @CommunityId,
                                        FarmModeId = @FarmModeId,
                                        RegionKindId = @RegionKindId,
                                        Comment = @Comment
                                    WHERE FarmId = @FarmId
                                    AND DomainId = @DomainId";

            if (farmPLVH != null)
            {
                using (var command = connect.CreateSqlCommand( sql ))
                {
                    command.Parameters.Clear();
                    command.Parameters.Add( SqlQueryService.CreateGuidParameter( "@FarmId", farmId ) );
                    command.Parameters.Add( SqlQueryService.CreateDomainIdParameter() );
                    command.Parameters.Add( SqlQueryService.CreateIntParameter( "@CommunityId", farmPLVH.CommunityId ) );
                    command.Parameters.Add( SqlQueryService.CreateIntParameter( "@FarmModeId", farmPLVH.FarmModeId ) );
                    command.Parameters.Add( SqlQueryService.CreateIntParameter( "@RegionKindId", farmPLVH.RegionKindId ) );
                    command.Parameters.Add( SqlQueryService.CreateStringParameter( "@Comment", farmPLVH.Comment, false ) );

                    rows = command.ExecuteNonQuery();
                }
                // Zero affected rows means no PLVH row exists for this FarmId and DomainId, so the
                // data is inserted instead.
                if (rows == 0)
                {
                    var listFarms = new FarmCollection();
                    listFarms.Add( new Common.Third.Farm.Farm { Id = farmId, FarmPLVH = farmPLVH } );

                    // A one-farm collection is built so that the batch insert can be reused. The
                    // base connection is cast down because AddFarmPLVH takes the Progiciel Connect
                    // type.
                    BusinessResult blocBr = AddFarmPLVH( listFarms, connect as Lanlavik.Progiciel.Data.Connect );
                    br.Merge( blocBr );
                }
            }

            return br;
        }

        /// <summary>
        /// Makes sure each farm with a resolvable group has an aspect and inserts it. This step
        /// changes farm.Description.Aspect in place, and the farm insert depends on that change.
        /// </summary>
        private BusinessResult AddAspects( FarmCollection farms, Lanlavik.Progiciel.Data.Connect connect )
        {
            var br = new BusinessResult();

            var aspectDAL = new AspectDalService();

            foreach (Common.Third.Farm.Farm farm in farms)
            {
                    // Ajouter le groupe d'exploitation s'il n'existe pas
                var farmGroup = new FarmGroup
                {
                    Id = farm.Description.FarmGroupId,
                    Name = farm.Description.FarmGroupName,
                    CompanyId = farm.Description.CompanyId,
                    CustomerId = farm.Description.FarmGroupCustomerId
                };

                if (string.IsNullOrEmpty( farmGroup.Name ))
                {
                    farmGroup.Name = farm.ThirdDescription.Name;
                }
                // Unlike in AddFarms, this FarmGroup carries no OrganismClientKind. The group is
                // still resolved from the same id, name, company and customer.
                var groupId = GetFarmGroup( farmGroup, connect, br ).Id;

                if (groupId != Guid.Empty)
                {
                    // L'aspect doit être crée s'il n'existe pas
                    if (farm.Description.Aspect == null)
                    {
                        // A farm without an aspect gets a generated polygon aspect with a new
                        // Guid, completed as a closed aspect before it is inserted.
                        farm.Description.Aspect = AspectRule.GetRandomAspect( Guid.NewGuid(), Lanlavik.IC.Core.Geometries.GeometryType.Polygon );
                        AspectRule.CompleteAspect( farm.Description.Aspect, AspectType.Closed, AspectType.HaveAlreadyClose );
                    }
                    br.Merge( aspectDAL.AddAspects( new AspectCollection { farm.Description.Aspect }, connect ) );
                }

                // The first failure stops the loop. This includes violations that GetFarmGroup
                // recorded in br, even when no aspect was added.
                if (br.IsSuccess) continue;
                break;
            }

            return br;
        }
        /// <summary>
        /// Creates the third record for each farm whose group resolves to a non-empty id,
        /// rebuilding the group the same way AddAspects does.
        /// </summary>
        private BusinessResult AddThirds( FarmCollection farms, Lanlavik.Progiciel.Data.Connect connect )
        {
            var br = new BusinessResult();

            foreach (var farm in farms)
            {

                    // Ajouter le groupe d'exploitation s'il n'existe pas
                    var farmGroup = new FarmGroup
                                        {
                                            Id = farm.Description.FarmGroupId,
                                            Name = farm.Description.FarmGroupName,
                                            CompanyId = farm.Description.CompanyId,
                                            CustomerId = farm.Description.FarmGroupCustomerId
                                        };
                    
                    if (string.IsNullOrEmpty( farmGroup.Name ))
                    {
                        farmGroup.Name = farm.ThirdDescription.Name;
                    }

                    // GetFarmGroup reports into br, so a failure while resolving the group ends
                    // the loop through the IsSuccess check below.
                    var groupId = GetFarmGroup( farmGroup, connect, br ).Id;

                    // exploitation avec un groupe d'exploitation vide
                    if (groupId != Guid.Empty)
                    {
                        AddThird( farm, connect, br );
                    }

                // Any failure, from group resolution or from AddThird, stops processing of the
                // remaining farms.
                if (br.IsSuccess) continue;
                break;
            }

            return br;
        }
        /// <summary>
        /// Inserts one PV.Support row for each farm, using its Description.SupportId. Unlike the
        /// other steps, it does no group check.
        /// </summary>
        private static BusinessResult AddSupports( FarmCollection farms, Lanlavik.Progiciel.Data.Connect connect )
        {
            var br = new BusinessResult();

            const string sql = @" INSERT INTO PV.Support (Id, SupportKindId, DomainId)
                                                VALUES
                                               (@Id, @SupportKindId, @DomainId);";

            foreach (Common.Third.Farm.Farm farm in farms)
            {
                try
                {
                    using (var command = connect.CreateSqlCommand( sql ))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add( SqlQueryService.CreateGuidParameter( "@Id", farm.Description.SupportId ) );
                        // Every support is stored with the Terrestrial kind. Its number comes from
                        // the enum's string value, parsed with the invariant culture.
                        command.Parameters.Add( SqlQueryService.CreateIntParameter( "@SupportKindId",
                                                                                    Convert.ToInt32(
                                                                                        EnumHelperPV.StringValueOf(
                                                                                            Common.Action.Support.SupportKinds.Terrestrial ),
                                                                                        CultureInfo.InvariantCulture ) ) );

                        command.Parameters.Add( SqlQueryService.CreateDomainIdParameter() );
                        command.ExecuteNonQuery();
                    }
                }
                catch (SqlException sqlException)
                {
                    // The SQL error is recorded against this farm, and the loop stops. The caller
                    // then returns before any third, aspect or farm row is written.
                    new SqlDataExceptionHandlerFarm().Analyze( sqlException, farm, br );
                    break;
                }
            }

            return br;
        }

        #endregion
    }


}
