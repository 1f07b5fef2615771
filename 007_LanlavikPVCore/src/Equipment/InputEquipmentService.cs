/*
 * Writes equipment through rule checks and the data layer. Adding runs EquipmentRuleService checks
 * and stores the item only when no violation was found. Updating, which both UpdateEquipment and
 * MergeData reach, can run checks first and then does every database write inside one
 * DataAccessSession, completed only when the shared BusinessResult is still successful. Each step
 * merges its outcome into that one BusinessResult, and later steps read IsSuccess to decide
 * whether to go on. MergeData first settles name unicity conflicts by renaming, then updates
 * without checks, while LoadData repackages the DAL load as a list.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Equipment
{
    /// <inheritdoc cref="IInputEquipmentService" />
    [DataExceptionHandler(typeof(SqlDataExceptionHandlerEquipment))]
    public class InputEquipmentService : Lanlavik.ServiceModel.ServiceBase, IInputEquipmentService
    {
        #region IInputEquipmentService Members

        #region Add

        /// <inheritdoc/>
        /// <param name="isWarningTestNeeded">Indique si on lance les controles de type message </param>
        ///
        public BusinessResult AddEquipment(Lanlavik.PV.Common.Equipment.Equipment equipment, bool isWarningTestNeeded)
        {
            // A null equipment is rejected here, before any rule check or data access.
            ParameterHelper.CheckNullParameter(equipment, "equipment");
            BusinessResult br = new BusinessResult();
            EquipmentRuleService rule = new EquipmentRuleService();
            BusinessResult res;
            // isWarningTestNeeded is passed straight to CheckEquipment; the DAL add below runs
            // only when the merged result has no violations.
            res = rule.CheckEquipment(equipment, isWarningTestNeeded);
            br.Merge(res);
            if (!br.HasViolations())
            {
                EquipmentCollection equipments = new EquipmentCollection();
                EquipmentDalService dal = new EquipmentDalService();
                // The DAL works on collections, so the single item is wrapped in a one-element
                // collection and saved with unit conversion turned off.
                equipments.Add(equipment);
                BusinessResult dalresult;
                dalresult = dal.AddEquipments(new EquipmentFilter() { UnitConversionMode = UnitConversionMode.None }, equipments);
                br.Merge(dalresult);
            }
            return br;
        }
        #endregion


        #region Load

        /// <inheritdoc/>
        public BusinessResult<EquipmentCollection> LoadEquipments(EquipmentFilter equipmentFilter)
        {
            EquipmentDalService dal = new EquipmentDalService();
            // The filter supplies both the selection and its own EquipmentInfoLevels, so callers
            // choose how much detail comes back through the filter alone.
            return dal.LoadEquipments(equipmentFilter, equipmentFilter.EquipmentInfoLevels);
        }

        #endregion


        #region Update

        /// <inheritdoc/>
        public BusinessResult UpdateEquipment(Lanlavik.PV.Common.Equipment.Equipment equipment, EquipmentInfoLevels infoLevels, bool withCheck)
        {
            // Delegates to the static batch update with a one-item list and a filter without unit
            // conversion, so single and batch updates share the same checks and the same session
            // handling.
            return UpdateEquipments(new EquipmentFilter() { UnitConversionMode = UnitConversionMode.None }, new List<Lanlavik.PV.Common.Equipment.Equipment>() { equipment }, infoLevels, withCheck);
        }

        /// <inheritdoc cref="IInputEquipmentService.UpdateEquipments(EquipmentFilter, IEnumerable{Equipment}, EquipmentInfoLevels, bool)"/>

        public static BusinessResult UpdateEquipments(EquipmentFilter filter, IEnumerable<Lanlavik.PV.Common.Equipment.Equipment> equipments, EquipmentInfoLevels infoLevels, bool withCheck)
        {
            ParameterHelper.CheckNullParameter(equipments, "equipments");
            BusinessResult br = new BusinessResult();
            EquipmentRuleService rule = new EquipmentRuleService();

            if (withCheck)
            {
                foreach (var equipment in equipments)
                {
                    br.Merge(rule.CheckEquipment(equipment, false));
                }

                // The ids returned here are the equipments used in guidance, and only those are
                // then checked for changes to self-propelled status and category. Example:
                // updating A and B where only B is returned makes both change checks look at B
                // alone.
                BusinessResult<List<Guid>> result = EquipmentRuleService.CheckEquipmentUsedInGuidance(new List<Guid>(equipments.Select(item => item.Id)));
                br.Merge(result);
                if (result != null && result.Value != null && result.Value.Any())
                {
                    br.Merge(EquipmentRuleService.CheckIsSelfPropelledChanged(new EquipmentCollection(equipments.Where(item => result.Value.Contains(item.Id)))));
                    br.Merge(EquipmentRuleService.CheckEquimentCategoryChanged(new EquipmentCollection(equipments.Where(item => result.Value.Contains(item.Id)))));
                }
            }
            // Any violation from the checks stops the update before a database session is opened.
            if (!br.IsSuccess)
            {
                return br;
            }

            // Every write below shares this session's connection and reports into br; the session
            // is completed only at the end, and only when br is still successful.
            using (var dataSession = new DataAccessSession<SqlDataExceptionHandlerEquipment>(null, br))
            {
                if (infoLevels.HasFlag(EquipmentInfoLevels.Base) == true)
                {
                    br.Merge(EquipmentDalService.UpdateEquipments(filter, equipments, dataSession.Connection));
                }
                else
                {
                    // Without the Base flag the equipment row itself is not rewritten, but the
                    // simulated update still runs when guidance or repartition data change.
                    // Example: infoLevels of Guidance alone takes this path and then updates the
                    // guidances.
                    if (infoLevels.HasFlag(EquipmentInfoLevels.Guidance) == true || infoLevels.HasFlag(EquipmentInfoLevels.Repartition) == true)
                    {
                        //on verrouille l'enregistrement de l'équipement
                        br.Merge(EquipmentDalService.SimulateEquipmentUpdates(equipments.Select(item => item.Id), dataSession.Connection));
                    }
                }
                if (!br.IsSuccess)
                {
                    return br;
                }

                // Each equipment contributes its EquipmentGuidance object to one collection, which
                // is written in a single call.
                if (infoLevels.HasFlag(EquipmentInfoLevels.Guidance) == true)
                {
                    br.Merge(EquipmentDalService.UpdateEquipmentGuidances(new EquipmentGuidanceCollection(equipments.Select(item => item.EquipmentGuidance)), (Lanlavik.Progiciel.Data.Connect)dataSession.Connection));
                }

                if (infoLevels.HasFlag(EquipmentInfoLevels.Repartition) == true)
                {
                    EquipmentRepartitionDAL dal = new EquipmentRepartitionDAL()
                    {
                        BR = br,
                        Connect = dataSession.Connection
                    };
                    //suppression des répartitions pour les équipements n'en ayant plus
                    dal.DeleteFromEquipmentIds(equipments.Where(item => item.EquipmentRepartitions == null || item.EquipmentRepartitions.Count == 0).Select(item => item.Id), Guid.Empty);
                    // A failed delete ends the update here and leaves the session uncompleted.
                    if (!br.IsSuccess)
                    {
                        return br;
                    }
                    //puis mise à jour en cumul des répartitions pour les autres

                    dal.Merge(equipments.Where(item => item.EquipmentRepartitions != null && item.EquipmentRepartitions.Count > 0).SelectMany(item => item.EquipmentRepartitions));
                }
                //Achat par domaine
                EquipmentDalService.MergeEquipmentPurchases(equipments, dataSession.Connection, br);
                //Invalidation des régimes
                EquipmentDalService.InvalidateEconomic(equipments.Select(item => item.Id), dataSession.Connection, br);

                // The purchase merge and the economic invalidation above run for every info level;
                // completion happens only if all steps, those included, left br successful.
                if (br.IsSuccess)
                {
                    dataSession.Complete();
                }
            }

            return br;
        }

        #endregion


        #region Delete

        /// <inheritdoc/>
        public BusinessResult DeleteEquipments(List<Guid> equipmentIds)
        {
            // Deletion uses an empty EquipmentFilter; only a null id list is rejected here, and an
            // empty list goes on to the DAL.
            ParameterHelper.CheckNullParameter(equipmentIds, "equipmentIds");
            EquipmentDalService dal = new EquipmentDalService();
            return dal.DeleteEquipments(new EquipmentFilter(), equipmentIds);
        }

        #endregion


        #endregion IInputEquipmentService Members

        #region ILoader<Equipment> Members

        /// <inheritdoc/>
        public BusinessResult<List<Lanlavik.PV.Common.Equipment.Equipment>> LoadData(EquipmentFilter filter)
        {
            BusinessResult<List<Lanlavik.PV.Common.Equipment.Equipment>> retour = new BusinessResult<List<Lanlavik.PV.Common.Equipment.Equipment>>();
            BusinessResult<EquipmentCollection> equipments = LoadEquipments(filter);
            retour.Merge(equipments);
            // The list is copied over only on success, so a failed load returns the merged
            // violations without the list being assigned.
            if (retour.IsSuccess)
            {
                retour.Value = equipments.Value;
            }
            return retour;
        }

        #endregion ILoader<Equipment> Members

        #region IMerger<Equipment> Members

        /// <inheritdoc/>
        public BusinessResult MergeData(List<Lanlavik.PV.Common.Equipment.Equipment> entities, EquipmentFilter filter)
        {
            BusinessResult br = new BusinessResult();
            EquipmentRuleService rule = new EquipmentRuleService();
            // 1 - Gère la vérification de l'unicité sur Equipment.Name
            foreach (Lanlavik.PV.Common.Equipment.Equipment equipment in entities)
            {
                // Unicity is checked with the warning flag off; the result decides between
                // renaming the item and stopping the merge.
                BusinessResult check = rule.CheckEquipmentUnicity(equipment, false);

                if (check.AllViolations(BusinessErrorKindsPV.EntityRef.Unicity) != null && check.AllViolations(BusinessErrorKindsPV.EntityRef.Unicity).Any())
                {
                    // Violation de l'unicité sur le nom, as-t-on une autre violation ?
                    if (check.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.Unicity) == null || !check.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.Unicity).Any())
                    {
                        // Non un simple warning, on prend donc la décision de rajouter un rang
                        var resultRank = rule.SetEquipmentUnicity(equipment, new EquipmentCollection(entities));
                        // SetEquipmentUnicity is given the whole incoming batch, so the new name
                        // is chosen against the other entities too. On failure or a null value the
                        // loop stops, and a null value also adds the original unicity violations
                        // to br.
                        br.Merge(resultRank);
                        if (!br.IsSuccess || resultRank.Value == null)
                        {
                            if (resultRank.Value == null)
                            {
                                br.Merge(check);
                            }
                            break;
                        }

                        // The item takes the suggested name and skips the other-violations test,
                        // so a pure unicity conflict never blocks the merge. Example: a name clash
                        // with no other violation is renamed and processing moves on to the next
                        // entity.
                        equipment.Name = resultRank.Value.Name;
                        continue;
                    }
                }

                // Any violation other than unicity is merged and ends the loop, so later entities
                // are not checked.
                if (check.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.Unicity) != null && check.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.Unicity).Any())
                {
                    br.Merge(check);
                    break;
                }
            }

            // 2 - Update des équipements
            if (br.IsSuccess)
            {
                // Checks are off here because name unicity was handled above; the filter's
                // EquipmentInfoLevels decide which parts are written.
                br.Merge(UpdateEquipments(filter, entities, filter.EquipmentInfoLevels, false));
            }

            return br;
        }

        #endregion IMerger<Equipment> Members

        /// <inheritdoc />
        public BusinessResult ComputeRepartition(EquipmentRepartitionFilter filter)
        {
            // The filter, its harvest year and its equipment ids must all be present; the DAL gets
            // a new BusinessResult, and its outcome comes back through dal.BR.
            ParameterHelper.CheckNullParameter(filter, "filter");
            ParameterHelper.CheckNullParameter(filter.HarvestYearId, "filter.HarvestYearId");
            ParameterHelper.CheckNullParameter(filter.EquipmentIds, "filter.EquipmentIds");

            EquipmentRepartitionDAL dal = new EquipmentRepartitionDAL() { BR = new BusinessResult() };
            dal.ComputeRepartition(filter);

            return dal.BR;
        }
    }
}
