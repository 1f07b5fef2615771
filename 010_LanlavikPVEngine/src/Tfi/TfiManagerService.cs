/*
 * Updates the cached treatment-frequency (IFT) values for plot supports. Compute fetches invalid
 * support ids, groups them by harvest year and marks non-applicable rows. When the year is
 * reported available, it loads parameters, sends them to the ministry web service and writes the
 * returned values back through TfiDal. Each step appends a timed entry to a log string through
 * AddStepLog, and the full line is written to Trace at the end of each operation. The other public
 * members pass straight through to TfiDal or to MinistryWebService.
 */
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Tfi;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data.SqlClient;
using System.Globalization;
using System.Net.NetworkInformation;
using Lanlavik.Progiciel.Data.SqlClient;
using Lanlavik.PV.Common.Rules;

namespace Lanlavik.PV.Engine.Tfi
{
    /// <summary>
    /// Service de gestion des calculs d'IFT
    /// </summary>
    public class TfiManagerService : ITfiManagerService, IServiceBase
    {

        /// <summary>
        /// Recherche des revendications à traiter pour la campagne donnée
        /// </summary>
        /// <param name="harvestyear"></param>
        /// <returns></returns>
        public BusinessResult<Dictionary<Guid, List<Guid>>> FindSupplyActions(HarvestYear harvestyear, List<Guid> farmIds)
        {
            // No connection is passed, so TfiDal chooses how to connect.
            return TfiDal.FindSupplyActions(harvestyear, farmIds, null);
        }

        /// <summary>
        /// Ajour des SupportIds
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="isHarvestYearValid"></param>
        /// <param name="connect"></param>
        /// <returns></returns>
        public BusinessResult UpdateNotApplicableTfis(PlotFilter filter, bool isHarvestYearValid, ConnectBase connect)
        {
            BusinessResult result = new BusinessResult();
            string log = "";
            DateTime dtLastStep = DateTime.Now;
            DateTime dt = DateTime.Now;

            // Only the second element of each tuple is kept. Errors from the lookup are recorded
            // in `result`.
            List<Guid> supportIds = TfiDal.GetSupportIds(filter, connect, result).Select(x => x.Item2).ToList();
            
            // This method never asks the web service. The caller decides whether the harvest year
            // is valid.
            BusinessResult<int> updateResult = TfiDal.UpdateNotApplicableTfis(supportIds, isHarvestYearValid, connect);
            result.Merge(updateResult);
            // No row count is passed as the total, so the step is logged as "n en Xs".
            AddStepLog(ref log, ref dtLastStep, updateResult?.Value, default, $"Traitement_non_applicables");

            // The step entries are prefixed with the domain, user, support count and total elapsed
            // time, all formatted with the invariant culture.
            log = $"IFT [DomainId = {ServiceContext.Current.DomainId} / UserId = {ServiceContext.Current.UserId} / {supportIds.Count} SupportIds / Temps = {(DateTime.Now - dt).TotalSeconds.ToString("0.000", CultureInfo.InvariantCulture)}s] {log}";
            Trace.WriteLine(log);
            return result;
        }

        /// <summary>
        /// Mise à jour du cache pour une exploitation et une campagne donnée
        /// </summary>
        /// <param name="filter">Filtre</param>
        /// <returns>Résultat</returns>
        public BusinessResult Compute(PlotFilter filter, bool checkHarvestYear, ConnectBase connect, int? domainId = null, Guid? userId = null)
        {
            BusinessResult result = new BusinessResult();
            // Each tuple pairs a support id (Item1) with its harvest year (Item2).
            List<Tuple<Guid, int>> supportIdsHarvestYearGroup = TfiDal.GetInvalidSupportIds(filter, connect, result, domainId);

            // With nothing invalid, the method returns an empty successful result, and nothing is
            // logged or sent to the web service.
            if (supportIdsHarvestYearGroup.Count == 0)
            {
                return result;
            }
            // Supports are processed one harvest year at a time. Each year gets its own log line
            // and its own web-service check, but all years share `result`.
            foreach (var item in supportIdsHarvestYearGroup.GroupBy(item => item.Item2))
            {
                int harvestYearStr = item.Key;

                List<Guid> supportIds = item.Select(item => item.Item1).ToList();

                string log = "";
                DateTime dtLastStep = DateTime.Now;
                DateTime dt = DateTime.Now;
                // This stays null unless parameters were loaded and sent, and the database update
                // below is skipped while it is null.
                List<ActionSupportSupplyTfi> result_Swift = null;
                // If `checkHarvestYear` is false, this keeps its default value, and the later
                // steps run only if that default equals Success.
                TfiHarvestYearState isHarvestYearAccessibleState = default;
                BusinessResult<int> updateResult;

                if (checkHarvestYear)
                {
                    isHarvestYearAccessibleState = MinistryWebService.CheckHarvestYear(harvestYearStr.ToString(CultureInfo.InvariantCulture));
                    AddStepLog(ref log, ref dtLastStep, default, default, $"Verif_dispo_campagne_Swift / {harvestYearStr} / {isHarvestYearAccessibleState}");

                }

                // The non-applicable update runs for every year, accessible or not, and receives
                // whether the year was reported as Success.
                updateResult = TfiDal.UpdateNotApplicableTfis(supportIds, isHarvestYearAccessibleState == TfiHarvestYearState.Success, connect, domainId);
                result.Merge(updateResult);

                AddStepLog(ref log, ref dtLastStep, updateResult?.Value, default, $"Traitement_non_applicables");
                // Because `result` accumulates across years, a failure in an earlier year also
                // stops parameter loading for every later year.
                if (result.IsSuccess && isHarvestYearAccessibleState == TfiHarvestYearState.Success)
                {
                    BusinessResult<List<GlobalTfi>> loadParamsResult = TfiDal.LoadParams(supportIds, connect, domainId);
                    AddStepLog(ref log, ref dtLastStep, loadParamsResult?.Value?.Count, default, $"Chargement_paramètres");
                    result.Merge(loadParamsResult);

                    if (result.IsSuccess)
                    {
                        // An empty or null parameter list skips the web call, so `result_Swift`
                        // stays null and no update is made.
                        if (loadParamsResult != null && !EnumerableHelper.IsNullOrEmpty(loadParamsResult.Value))
                        {
                            // The returned list may hold fewer entries than were sent, and the log
                            // shows both counts, for example "8/10".
                            result_Swift = MinistryWebService.UpdateTfiAsync(loadParamsResult.Value);
                            AddStepLog(ref log, ref dtLastStep, result_Swift?.Count, loadParamsResult.Value?.Count, $"Récupération_Ift_Swift");
                        }


                        if (result_Swift != null)
                        {
                            // `updateResult` is reused, so the count logged from here on is the
                            // count from this update.
                            updateResult = TfiDal.Update(result_Swift, connect, domainId);

                            result.Merge(updateResult);
                            AddStepLog(ref log, ref dtLastStep, updateResult?.Value, result_Swift?.Count, $"Maj_IFT_bdd");
                        }
                    }
                }
                // The final entry records whether the accumulated result is still successful after
                // this year's steps.
                AddStepLog(ref log, ref dtLastStep, default, default, $"Br_Sucess : {result.IsSuccess}");
                // Explicit `domainId` and `userId` values take priority over the current service
                // context in the log prefix.
                log = $"IFT [DomainId = {domainId ?? ServiceContext.Current.DomainId} / UserId = {userId?.ToString() ?? ServiceContext.Current.UserId} / {supportIds.Count} SupportIds / Campagne = {harvestYearStr} / Temps = {(DateTime.Now - dt).TotalSeconds.ToString("0.000", CultureInfo.InvariantCulture)}s] {log}";
                Trace.WriteLine(log);
            }
            return result;
        }

        /// <summary>
        /// Appends one " - step : [timing] " entry to `log`. For example, with log "", step "X", 3
        /// affected rows of 5, and 1.5s since the last step, log becomes " - X : [3/5 en 1.500s] ".
        /// </summary>
        private static void AddStepLog(ref string log, ref DateTime lastDateTime, int? affectedRows, int? initalRows, string step, params object[] args)
        {
            string seconde = "";
            // `step` is treated as a format string only when `args` are given. Otherwise any
            // braces in it are kept literally.
            if (!EnumerableHelper.IsNullOrEmpty(args))
            {
                step = string.Format(CultureInfo.InvariantCulture, step, args);
            }
            // The elapsed time is measured from the previous step, or from the caller's start time
            // for the first step, and is rounded to milliseconds.
            seconde = (DateTime.Now - lastDateTime).TotalSeconds.ToString("0.000", CultureInfo.InvariantCulture);
            // The form depends on the counts: both counts give "a/b en Xs", only affected rows
            // gives "a en Xs", and neither gives "Xs". An initial count alone is ignored.
            if (affectedRows.HasValue && initalRows.HasValue)
            {
                seconde = string.Format(CultureInfo.InvariantCulture, "{0}/{1} en {2}s", affectedRows, initalRows, seconde);
            }
            else if (affectedRows.HasValue)
            {
                seconde = string.Format(CultureInfo.InvariantCulture, "{0} en {1}s", affectedRows, seconde);
            }
            else
            {
                seconde = string.Format(CultureInfo.InvariantCulture, "{0}s", seconde);
            }
            log = string.Format(CultureInfo.InvariantCulture, "{0} - {1} : [{2}] ", log, step, seconde);
            // The clock is reset so that the next step's time covers only that step.
            lastDateTime = DateTime.Now;
        }


        /// <summary>
        /// Vérifie si une campagne donnée est accessible dans Swift 
        /// </summary>
        /// <param name="yearId"></param>
        /// <returns></returns>
        public BusinessResult<TfiHarvestYearState> CheckHarvestYear(string yearId)
        {
            BusinessResult<TfiHarvestYearState> result = new BusinessResult<TfiHarvestYearState>();

            string log = "";
            DateTime dtLastStep = DateTime.Now;
            DateTime dt = DateTime.Now;

            // The state comes straight from the web service. No error is merged into `result`
            // here.
            result.Value = MinistryWebService.CheckHarvestYear(yearId);
            // The log shows HarvestYearNotAvailable in place of the returned state whenever
            // `result` does not report success.
            AddStepLog(ref log, ref dtLastStep, default, default, $"Verif_dispo_campagne_Swift / {yearId} / { (result.IsSuccess ? result.Value : TfiHarvestYearState.HarvestYearNotAvailable) }");

            log = $"IFT [DomainId = {ServiceContext.Current.DomainId} / UserId = {ServiceContext.Current.UserId} / Temps = {(DateTime.Now - dt).TotalSeconds.ToString("0.000", CultureInfo.InvariantCulture)}s] {log}";
            Trace.WriteLine(log);

            return result;
        }

        /// <summary>
        /// Recherche des revendications à traiter pour la campagne donnée
        /// </summary>
        /// <param name="harvesYearIds"></param>
        /// <param name="farmGroupIds"></param>
        /// <returns></returns>
        public BusinessResult<Dictionary<Guid, List<Guid>>> FindTfiToCompute(List<Guid> harvesYearIds, List<Guid> farmGroupIds)
        {
            return TfiDal.FindTfiToCompute(harvesYearIds, farmGroupIds);
        }


        /// <summary>
        /// Re-initialise les boites aux lettres d'avertissement IFT
        /// </summary>
        /// <returns></returns>
        public BusinessResult<int> ResetWarnings()
        {
            // The reset is delegated to TfiDal without a connection.
            BusinessResult<int> result = TfiDal.ResetWarnings(true, null);

            return result;
        }
    }



}
