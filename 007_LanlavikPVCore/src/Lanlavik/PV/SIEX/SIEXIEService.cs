namespace Lanlavik.PV.SIEX
{
    using System;
    using System.Collections.Generic;

    using Lanlavik.Data;
    using Lanlavik.PV.Common.SIEX;
    using Lanlavik.PV.Core.SIEX;

    /// <summary>
    ///  Service pour les SIEXIE (Import/Export)
    /// </summary>
    public class SIEXIEService : ISIEXIEService
    {
        private readonly ISIEXIEDataAccess _sIEXDataAccess;
        private readonly ISIEXIEAPIClient _sIEXAPIClient;
        private readonly ISiexRuleService _siexRuleService;

        public SIEXIEService(ISIEXIEDataAccess sIEXDataAccess, ISIEXIEAPIClient sIEXAPIClient, ISiexRuleService siexRuleService)
        {
            this._sIEXDataAccess = sIEXDataAccess;
            this._sIEXAPIClient = sIEXAPIClient;
            this._siexRuleService = siexRuleService;
        }

        /// <summary>
        /// Builds the concrete data access, API client and rule service, for callers without
        /// dependency injection.
        /// </summary>
        public SIEXIEService() : this(new SIEXIEDataAccess(), new SIEXIEAPIClient(), new SiexRuleService()) { }

        /// <summary>
        /// Ajoute les datas SIEX.
        /// </summary>
        /// <param name="exportHistoryId">ID de l'export.</param>
        /// <param name="trackerId">ID pour le suivi de l'export.</param>
        /// <returns>Rend le résultat de l'action.</returns>
        public BusinessResult AddExportHistroySiexTrackingData(Guid exportHistoryId, string trackerId)
        {
            BusinessResult br = new BusinessResult();

            BusinessResult br1 = this._sIEXDataAccess.AddExportHistroySiexTrackingData(exportHistoryId, trackerId);
            br.Merge(br1);
            // The pending state is recorded only when the tracker id was saved, so no export is
            // left pending without a tracker to poll.
            if (br1.IsSuccess)
            {
                br.Merge(this._sIEXDataAccess.AddExportHistoryTrackerStateOnPending(exportHistoryId));
            }
            return br;
        }

        /// <summary>
        /// Met à jour les datas SIEX.
        /// </summary>
        /// <param name="farmIds">Ids des exploitations.</param>
        /// <returns>Le résultat de l'action.</returns>
        public BusinessResult UpdateSiexTrackingData(List<Guid> farmIds)
        {
            BusinessResult br = new BusinessResult();

            BusinessResult<List<Tuple<Guid, Guid, string>>> br1 = this._sIEXDataAccess.GetSiexTrackerIdsOnPending(farmIds);

            br.Merge(br1);
            if (!br.IsSuccess)
            {
                return br;
            }

            BusinessResult<Dictionary<Guid, string>> br2 = this._siexRuleService.GetManagementUnits(farmIds);
            br.Merge(br2);
            if (!br.IsSuccess)
            {
                return br;
            }


            // The loop is skipped when the pending lookup succeeded but returned null, and the
            // method then returns success.
            if (br1.IsSuccessAndNotNull)
            {
                foreach (Tuple<Guid, Guid, string> exportHistroyIdAndFarmIdAndTrackerId in br1.Value)
                {
                    Guid farmId = exportHistroyIdAndFarmIdAndTrackerId.Item2;
                    // A farm whose CUE address lookup fails or returns nothing is skipped, and the
                    // lookup result is merged into the batch result.
                    BusinessResult<AutonomousCommunity> brUrl = this.GetUrlFromFarmId(farmId, SiexWebServiceKind.CUE);
                    br.Merge(brUrl);
                    if (!brUrl.IsSuccessAndNotNull) { continue; }
                    AutonomousCommunity autonomousCommunity = brUrl.Value;

                    // The API client is shared and stateful, so every property must be reset for
                    // each farm before the call, or the previous farm's community and URLs would
                    // be reused.
                    this._sIEXAPIClient.CommunityId = autonomousCommunity.Id;
                    this._sIEXAPIClient.CommunityName = autonomousCommunity.Name;
                    // Throws KeyNotFoundException when GetManagementUnits returned no entry for
                    // this farm, which aborts the whole batch.
                    this._sIEXAPIClient.ManagementUnit = br2.Value[farmId];
                    this._sIEXAPIClient.TokenUrl = autonomousCommunity.Adress;
                    BusinessResult<AutonomousCommunity> brCheckStateUrl = this.GetUrlFromFarmId(farmId, SiexWebServiceKind.CheckState);
                    br.Merge(brCheckStateUrl);
                    if (!brCheckStateUrl.IsSuccessAndNotNull) { continue; }
                    this._sIEXAPIClient.CheckStateUrl = brCheckStateUrl.Value.Adress;

                    BusinessResult<SiexTrackingDatas> br3 = this._sIEXAPIClient.GetInProgressSiexTrackingData(exportHistroyIdAndFarmIdAndTrackerId.Item3);
                    br.Merge(br3);
                    // The tracker state is written only when the registry returned a non-empty
                    // state code, so a pending export with no answer stays pending for the next
                    // run.
                    if (br3.IsSuccess && br3.Value is not null && br3.Value.SiexTrackingDataResult is not null
                        && !br3.Value.SiexTrackingDataResult.TrackerStateCodeDetailsId.IsNullOrEmpty())
                    {
                        BusinessResult br4 = this._sIEXDataAccess.UpdateExportHistoryTrackerState(br3.Value.SiexTrackingDataResult.TrackerStateCodeDetailsId,
                                                                                                  exportHistroyIdAndFarmIdAndTrackerId.Item1);
                        br.Merge(br4);
                        // Detail rows are stored only after the state update succeeded, which
                        // keeps results from being attached to a tracker whose state was not
                        // written.
                        if (br4.IsSuccess && br3.Value.SiexTrackingDataResult.SiexTrackingDataDetails.IsNotNullOrEmpty())
                        {
                            br.Merge(this._sIEXDataAccess.UpdateExportHistoryTrackerResult(br3.Value.SiexTrackingDataResult.SiexTrackingDataDetails, exportHistroyIdAndFarmIdAndTrackerId.Item1));
                        }
                    }
                }
            }

            return br;
        }


        internal BusinessResult<string> LoadCadastralPlotsJSONFromREA(string farmerId, Guid farmId)
        {
            BusinessResult<string> br = new BusinessResult<string>();

            BusinessResult<AutonomousCommunity> br1 = this.GetUrlFromFarmId(farmId, SiexWebServiceKind.CUE);
            br.Merge(br1);
            if (!br1.IsSuccessAndNotNull) { return br; }
            AutonomousCommunity autonomousCommunity = br1.Value;

            BusinessResult<Dictionary<Guid, string>> br2 = this._siexRuleService.GetManagementUnits(new List<Guid>() { farmId });
            br.Merge(br2);
            if (!br.IsSuccess) { return br; }

            this._sIEXAPIClient.CommunityId = autonomousCommunity.Id;
            this._sIEXAPIClient.CommunityName = autonomousCommunity.Name;
            // Throws KeyNotFoundException if no management unit was returned for the farm.
            this._sIEXAPIClient.ManagementUnit = br2.Value[farmId];
            this._sIEXAPIClient.TokenUrl = autonomousCommunity.Adress;
            // Like the CUE lookup above, the ImportREA address result is checked before use.
            BusinessResult<AutonomousCommunity> br3 = this.GetUrlFromFarmId(farmId, SiexWebServiceKind.ImportREA);
            br.Merge(br3);
            if (!br3.IsSuccessAndNotNull) { return br; }
            this._sIEXAPIClient.ImportReaUrl = br3.Value.Adress;
            // A separate id read from the farm's data and passed to the import, distinct from the
            // ManagementUnit set on the client.
            string managementUnitId = this._sIEXDataAccess.GetFarmManagementUnitId(farmId).Value;

            return this._sIEXAPIClient.LoadCadastralPlotsJSONFromREA(farmerId, managementUnitId);
        }

        /// <summary>
        /// Met à jour les datas SIEX.
        /// </summary>
        /// <param name="jsonDatas">Datas en Json</param>
        /// <returns>Le résultat de l'action.</returns>
        public BusinessResult UpdateSiexDepositErrorDatas(string jsonDatas)
        {
            BusinessResult br = new BusinessResult();

            br.Merge(this.DeleteSiexDepositErrorDatas());
            if (br.IsSuccess)
            {
                br.Merge(this._sIEXDataAccess.AddSiexDepositErrorDatas(jsonDatas));
            }

            return br;
        }

        /// <summary>
        /// Supprime les datas SIEX.
        /// </summary>
        /// <returns>Rend le résultat de l'action.</returns>
        public BusinessResult DeleteSiexDepositErrorDatas()
        {
            return this._sIEXDataAccess.DeleteSiexDepositErrorDatas();
        }

        /// <summary>
        /// Récupère l'URL d'une communauté Autonomes à partir de son identifiant d'exploitation.
        /// </summary>
        /// <param name="farmId">Identifiant d'exploitation.</param>
        /// <param name="webServiceKind">Type de service web SIEX.</param>
        /// <returns>L'URL de la communauté Autonomes.</returns>
        public BusinessResult<AutonomousCommunity> GetUrlFromFarmId(Guid farmId, SiexWebServiceKind webServiceKind)
        {
            return this._sIEXDataAccess.GetUrlFromFarmId(farmId, webServiceKind);
        }

        /// <summary>
        /// Lance l'export CUE.
        /// </summary>
        /// <param name="jsonFile">Contenu du fichier JSON en base 64.</param>
        /// <param name="communityId">Identifiant de la communauté autonome.</param>
        /// <param name="communityName">Nom de la communauté autonome.</param>
        /// <param name="managementUnit">UG (unité de gestion ou PAC).</param>
        /// <param name="tokenUrl">Lien de connexion au serveur.</param>
        /// <param name="exportCueUrl">L'url de la communauté autonome.</param>
        /// <returns>Identifiant pour le suivi.</returns>
        public BusinessResult<string> ExportCUE(string jsonFile, int communityId, string communityName, string managementUnit, string tokenUrl, string exportCueUrl)
        {
            return this._sIEXAPIClient.ExportCUE(jsonFile, communityId, communityName, managementUnit, tokenUrl, exportCueUrl);
        }
    }
}
