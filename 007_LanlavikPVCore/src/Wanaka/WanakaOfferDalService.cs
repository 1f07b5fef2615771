/*
 * Provides static data access for offer rows in PV.WanakaOffer: loading them with their botanical
 * species links, and inserting, updating and deleting them. Each method runs inside a
 * DataAccessSession that records errors into a BusinessResult and calls Complete only when that
 * result is still successful. LoadOffers builds its SQL from the filter's data kind, which decides
 * which offer column is joined to the species link table, then folds the one-row-per-species
 * result into one entity per offer. The write methods share one parameter set and attach the sync
 * context for SyncConcept before executing. DeleteOffers first finds offers referenced by orders,
 * hides and flags those, and deletes only the rest, passing con.Connection to each helper.
 */
using System;
using Entities = Lanlavik.PV.Common.Wanaka;
using GlobalEntities = Lanlavik.PV.Common;
using GlobalDal = Lanlavik.PV.Common.DalTools;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Wanaka
{
    public static class WanakaOfferDalService
    {
        /// <summary>
        /// Sync concept passed with each write command; SetIsVisibleForOffer names the same enum
        /// value directly.
        /// </summary>
        public static SyncConcept SyncConcept => SyncConcept.WanakaOffer;

        private static void SetCmdParameters(Entities.WanakaOffer offer, DataAccessCommand cmd, int domainId)
        {
            cmd.SetParam("@Id", offer.Id);
            cmd.SetParam("@DomainId", domainId);
            cmd.SetParam("@NationalId", offer.NationalOfferId);
            cmd.SetParam("@Name", offer.Name);
            cmd.SetParam("@Code", offer.Code);
            cmd.SetParam("@IsVisible", offer.IsVisible);
            cmd.SetParam("@NeedStageGrowthInfo", offer.NeedStageGrowthInfo);
            cmd.SetParam("@NeedRiskOfLodgingInfo", offer.NeedRiskOfLodgingInfo);
            cmd.SetParam("@NumberOfDeliveries", offer.NumberOfDeliveries);
            cmd.SetParam("@NeedOrganicIntakeFertiInfo", offer.NeedOrganicIntakeFertilizingInfo);
        }

        public static BusinessResult<List<Entities.WanakaOffer>> LoadOffers(Entities.WanakaOfferFilter filter, ConnectBase connect = null)
        {
            var br = new BusinessResult<List<Entities.WanakaOffer>>() { Value = new List<Entities.WanakaOffer>() };
            // The sync action is read once up front; it decides below whether offers get their
            // full columns or only their Id and species ids.
            var sa = SyncSqlQueryService.GetSyncAction();

            var query = @"   SELECT  PV.WanakaOffer.Id, 
                                        PV.WanakaOffer.NationalId,
                                        PV.WanakaOffer.Name,
                                        PV.WanakaOffer.Code,
                                        PV.WanakaOffer.IsVisible,
                                        PV.WanakaOffer.NeedStageGrowthInfo,
                                        PV.WanakaOffer.NeedRiskOfLodgingInfo,
                                        PV.WanakaOffer.NumberOfDeliveries,
                                        PV.WanakaOffer.NeedOrganicIntakeFertiInfo,
                                        WO_B.BotanicalSpeciesId
                                FROM PV.WanakaOffer ";

            // The callers name the national offers National or UserData, and the domain's own
            // offers (copies linked to a national offer) User, DomainData or Pro.
            bool nationalOffers = filter != null && (filter.DataKinds == GlobalEntities.DataKinds.Lanlavik || filter.DataKinds == GlobalEntities.DataKinds.National || filter.DataKinds == GlobalEntities.DataKinds.UserData);
            // A filter with any other data kind sets neither flag and falls through to the Id join
            // further down.
            bool liveOffers = filter != null && (filter.DataKinds == GlobalEntities.DataKinds.Live || filter.DataKinds == GlobalEntities.DataKinds.User || filter.DataKinds == GlobalEntities.DataKinds.DomainData || filter.DataKinds == GlobalEntities.DataKinds.Pro);

            if (filter != null)
            {
                if (nationalOffers)
                {
                    // Lanlavik offers hold their own species links, joined by Id inside the Lanlavik
                    // domain.
                    query += " INNER JOIN PV.WanakaOffer_BotanicalSpecies WO_B ON WO_B.WanakaOfferId = PV.WanakaOffer.Id AND WO_B.DomainId = @LanlavikDomainId ";
                    // A Lightweight filter leaves out this domain WHERE; the command is instead
                    // passed to SqlQueryService.CompleteQuery further down.
                    if (filter.FilterInfoLevels != Common.BusinessFilter.FilterInfoLevels.Lightweight)
                        query += " WHERE PV.WanakaOffer.DomainId = @LanlavikDomainId";
                }
                else if (liveOffers)
                {
                    // Live offers carry species links through their national offer, so the join
                    // matches NationalId, not Id, and still reads links from the Lanlavik domain.
                    query += " INNER JOIN PV.WanakaOffer_BotanicalSpecies WO_B ON WO_B.WanakaOfferId = PV.WanakaOffer.NationalId AND WO_B.DomainId = @LanlavikDomainId ";
                    if (filter.FilterInfoLevels != Common.BusinessFilter.FilterInfoLevels.Lightweight)
                        query += " WHERE PV.WanakaOffer.DomainId = @DomainId";
                }
            }
            // Without a handled data kind, offers still need their species links, joined by Id.
            if (!nationalOffers && !liveOffers)
                query += " INNER JOIN PV.WanakaOffer_BotanicalSpecies WO_B ON WO_B.WanakaOfferId = PV.WanakaOffer.Id AND WO_B.DomainId = @LanlavikDomainId ";

            using (var con = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                using (DataAccessCommand cmd = con.CreateSqlCommand(query))
                {
                    if (filter != null)
                    {
                        // Only the live-offer WHERE references @DomainId, so it is bound only in
                        // that case.
                        if (liveOffers)
                            cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                        if (filter.FilterInfoLevels == Common.BusinessFilter.FilterInfoLevels.Lightweight)
                            SqlQueryService.CompleteQuery(cmd, "PV.WanakaOffer", "Id", filter);
                    }
                    // Always set, because both join forms use @LanlavikDomainId even when the
                    // domain WHERE is left out.
                    cmd.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Rows come one per species link, so an offer appears once per
                            // species. For example, rows (A,1), (A,2), (B,1) give two offers: A
                            // with [1,2] and B with [1].
                            var id = reader.GetGuidValue("Id");
                            // Find scans the whole list for every row, so the work grows with the
                            // number of loaded offers times the number of rows.
                            var offer = br.Value.Find(x => GuidHelper.IsEqual(x.Id, id));
                            if (offer != null) // IF THE OFFER IS ALREADY LOADED -> ADD THE BOTANICAL SPECIES ID
                                offer.BotanicalSpeciesIds.Add(reader.GetValue<int>("BotanicalSpeciesId"));
                            else // IF THE OFFER IS NEW -> FULFIL IT AND ADD THE BOTANICAL SPECIES ID
                            {
                                var theOffer = new Entities.WanakaOffer
                                {
                                    Id = id,
                                    BotanicalSpeciesIds = new List<int>{ reader.GetValue<int>("BotanicalSpeciesId") }
                                };

                                // Under a Delete sync action only Id and species ids are filled;
                                // every other property keeps its default.
                                if (sa != SyncAction.Delete)
                                {
                                    theOffer.NationalOfferId = reader.GetNullableValue<Guid>("NationalId");
                                    theOffer.Name = reader.GetStringValue("Name");
                                    theOffer.Code = reader.GetStringValue("Code");
                                    // Flags are stored as short; only 1 reads as true, and any
                                    // other value reads as false.
                                    theOffer.IsVisible = reader.GetValue<short>("IsVisible") == 1;
                                    theOffer.NeedStageGrowthInfo = reader.GetValue<short>("NeedStageGrowthInfo") == 1;
                                    theOffer.NeedRiskOfLodgingInfo = reader.GetValue<short>("NeedRiskOfLodgingInfo") == 1;
                                    theOffer.NumberOfDeliveries = reader.GetValue<Int32>("NumberOfDeliveries");
                                    theOffer.NeedOrganicIntakeFertilizingInfo = reader.GetValue<short>("NeedOrganicIntakeFertiInfo") == 1;
                                }

                                br.Value.Add(theOffer);
                            }
                        }
                    }
                }
                // The session completes only if no error was recorded in br during the read.
                if (br.IsSuccess)
                    con.Complete();
            }
            return br;
        }

        /// <summary>
        /// Inserts the offer under the current domain, whatever domain the offer object came from.
        /// A null offer executes nothing and still returns a successful result.
        /// </summary>
        public static BusinessResult AddOffer(Entities.WanakaOffer offer, ConnectBase connect = null)
        {
            var br = new BusinessResult();

            using (var con = new DataAccessSession<SqlDataExceptionHandlerOrder>(connect, br))
            {
                var query =
@"INSERT INTO PV.WanakaOffer 
								(Id, DomainId, NationalId, Name, Code, IsVisible, NeedStageGrowthInfo, NeedRiskOfLodgingInfo, NumberOfDeliveries, NeedOrganicIntakeFertiInfo) 
								VALUES (@Id, @DomainId, @NationalId, @Name, @Code, @IsVisible, @NeedStageGrowthInfo, @NeedRiskOfLodgingInfo, @NumberOfDeliveries, @NeedOrganicIntakeFertiInfo);";

                if (offer != null)
                {
                    using (DataAccessCommand cmd = con.CreateSqlCommand(query))
                    {
                        SetCmdParameters(offer, cmd, SqlQueryService.GetCurrentDomainId());

                        // Attaches the sync context to this command before it executes, as every
                        // write in this class does.
                        SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                        cmd.ExecuteNonQuery();
                    }
                }

                if (br.IsSuccess)
                    con.Complete();
            }
            return br;
        }

        /// <summary>
        /// Matches the row by Id within the current domain only. Rows of other domains are
        /// untouched, and an update that matches no row is not reported as an error.
        /// </summary>
        public static BusinessResult UpdateOffer(Entities.WanakaOffer offer, ConnectBase connect = null)
        {
            var br = new BusinessResult();
            using (var con = new DataAccessSession<SqlDataExceptionHandler<Object>>(connect, br))
            {
                // br is checked before any work, so if it already holds an error at this point, no
                // update runs.
                if (br.IsSuccess)
                {
                    int domainId = SqlQueryService.GetCurrentDomainId();

                    string query = @"UPDATE PV.WanakaOffer 
					            SET NationalId = @NationalId,
                                    Name = @Name,
                                    Code = @Code,
                                    IsVisible = @IsVisible,
                                    NeedStageGrowthInfo = @NeedStageGrowthInfo,
                                    NeedRiskOfLodgingInfo = @NeedRiskOfLodgingInfo,
                                    NumberOfDeliveries = @NumberOfDeliveries,
                                    NeedOrganicIntakeFertiInfo = @NeedOrganicIntakeFertiInfo

					            WHERE PV.WanakaOffer.DomainId = @DomainId 
                                  AND PV.WanakaOffer.Id = @Id;";

                    using (DataAccessCommand cmd = con.CreateSqlCommand(query))
                    {
                        SetCmdParameters(offer, cmd, domainId);

                        SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                        cmd.ExecuteNonQuery();
                    }

                    if (br.IsSuccess)
                        con.Complete();
                }
            }
            return br;
        }

        public static BusinessResult DeleteOffers(List<Guid> offerIds, ConnectBase connect = null)
        {
            var br = new BusinessResult();

            using (var con = new DataAccessSession<SqlDataExceptionHandler<Object>>(connect, br))
            {
                // The usage check runs on this session's connection, so it and the delete below
                // share it.
                var brToVerify = IsOffersUsed(offerIds, con.Connection);
                // Errors from the usage check flow into the returned result, which can block the
                // final Complete.
                br.Merge(brToVerify);

                // FILTER OFFERS TO DELETE ACCORDING TO BR RESULT
                foreach (var offerId in brToVerify.Value)
                {
                    var offerToDelete = new Entities.WanakaOffer { Id = offerId };
                    // Each used offer gets a UsingError violation, keyed by a new entity that
                    // carries only its Id.
                    br.EntitiesRef[offerToDelete].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError);
                }
                // Offers still referenced by orders are hidden by setting IsVisible to false
                // rather than deleted.
                if (brToVerify.Value.Count > 0)
                    SetIsVisibleForOffer(brToVerify.Value, false, con.Connection, br);
                // Only unused ids are deleted. For example, ids [A, B, C] with {B} used leave [A,
                // C]. Except also drops duplicate ids.
                var offersToDelete = offerIds.Except(brToVerify.Value).ToList();

                // DELETE THE FOLLOWING OFFERS
                if (offersToDelete.Count > 0)
                {
                    // The DomainId condition means ids belonging to other domains are never
                    // deleted here.
                    var query = @"DELETE FROM PV.WanakaOffer
									WHERE PV.WanakaOffer.Id IN (SELECT Id FROM @Ids)
									AND PV.WanakaOffer.DomainId = @DomainId;";

                    using (DataAccessCommand cmd = con.CreateSqlCommand(query))
                    {
                        cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", offersToDelete));

                        SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                        cmd.ExecuteNonQuery();
                    }
                }

                if (br.IsSuccess)
                    con.Complete();
            }
            return br;
        }

        /// <summary>
        /// Returns the ids of the given offers that have at least one order in the same domain as
        /// the offer row.
        /// </summary>
        private static BusinessResult<HashSet<Guid>> IsOffersUsed(IEnumerable<Guid> offerIds, ConnectBase connect)
        {
            var br = new BusinessResult<HashSet<Guid>>();
            br.Value = new HashSet<Guid>();

            string query = @"
SELECT WOF.Id AS WanakaOfferId
  FROM PV.WanakaOffer WOF
  INNER JOIN PV.WanakaOrder WO ON WO.WanakaOfferId = WOF.Id AND WO.DomainId = WOF.DomainId
  WHERE WOF.Id IN (SELECT Id FROM @OfferIds)
";

            using (var con = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                using (var cmd = con.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@OfferIds", offerIds));
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The HashSet keeps one entry per offer, even when several orders
                            // reference it.
                            br.Value.Add(SqlQueryService.GetGuidFromDataReader(reader, "WanakaOfferId"));
                        }
                    }
                }

                if (br.IsSuccess)
                    con.Complete();
            }

            return br;
        }

        /// <summary>
        /// Sets IsVisible on the listed offers of the current domain. Errors go into the caller's
        /// br, so they affect the caller's outcome.
        /// </summary>
        private static void SetIsVisibleForOffer(IEnumerable<Guid> offerIds, bool isVisible, ConnectBase connect, BusinessResult br)
        {
            var query = @"
UPDATE WOF
SET WOF.IsVisible = @Visibility
FROM @OfferIds WOFIds
INNER JOIN PV.WanakaOffer WOF ON WOFIds.Id = WOF.Id AND WOF.DomainId = @DomainId;";
            using (var con = new DataAccessSession<SqlDataExceptionHandlerOffer>(connect, br))
            {
                using (var cmd = con.CreateSqlCommand(query))
                {
                    // The bool is written as a short, which matches the "== 1" read in LoadOffers.
                    cmd.Parameters.Add(SqlQueryService.CreateShortWithBoolParameter("@Visibility", isVisible));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@OfferIds", offerIds));
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    // Sets the sync context on this visibility update as well, so it is tagged the
                    // same way as the other writes.
                    SyncSqlQueryService.UseContextInQuery(SyncConcept.WanakaOffer, cmd);
                    cmd.ExecuteNonQuery();
                }

                if (br.IsSuccess)
                    con.Complete();
            }
        }
    }
}
