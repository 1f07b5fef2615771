using Lanlavik;
using Lanlavik.Data;
using Lanlavik.Data.MWC;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Core.List;
namespace Lanlavik.PV.Core.Equipment
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// Classe du service métier de synchronisation (PC) d'une <see cref="EquipmentMaintenance"/>.
    /// </summary>
    public sealed class SyncEquipmentMaintenanceRuleService : SyncRuleService<EquipmentMaintenance, SyncMessageParameters>
    {
        /// <summary>
        /// Message indiquant qu'une année agricole liée a été supprimée côté CM.
        /// </summary>
        private const string DeletedHarvestYearMessage = "Core.Equipment.EquipmentMaintenance.SyncDeletedHarvestYearMessage";

        /// <summary>
        /// Message indiquant qu'un équipement lié a été supprimé côté CM.
        /// </summary>
        private const string DeletedEquipmentMessage = "Core.Equipment.EquipmentMaintenance.SyncDeletedEquipmentMessage";

        /// <summary>
        /// Message indiquant qu'une opération liée a été supprimée côté CM.
        /// </summary>
        private const string DeletedOperationMessage = "Core.Equipment.EquipmentMaintenance.SyncDeletedOperationMessage";

        /// <summary>
        /// Message indiquant qu'un fournisseur lié a été supprimé côté CM.
        /// </summary>
        private const string DeletedSupplierMessage = "Core.Equipment.EquipmentMaintenance.SyncDeletedSupplierMessage";

        /// <summary>
        /// Message indiquant qu'une main d'oeuvre liée a été supprimée côté CM.
        /// </summary>
        private const string DeletedFarmLaborMessage = "Core.Equipment.EquipmentMaintenance.SyncDeletedFarmLaborMessage";

        /// <summary>
        /// Message indiquant qu'un fourniture liée a été supprimée côté CM.
        /// </summary>
        private const string DeletedSupplyMessage = "Core.Equipment.EquipmentMaintenance.SyncDeletedSupplyMessage";

        /// <summary>
        /// Message indiquant qu'un numéro de lot lié a été supprimé côté CM.
        /// </summary>
        private const string DeletedSupplyBatchNumberMessage = "Core.Equipment.EquipmentMaintenance.SyncDeletedSupplyBatchNumberMessage";

        /// <inheritdoc />
        protected override string GetSyncMessage(EquipmentMaintenance entity, SyncMessageParameters syncMessageParameters, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            object p0 = string.Empty;
            object p1 = string.Empty;
            object p2 = string.Empty;
            LoadEquipmentService equipmentService = new LoadEquipmentService();
            // p0, p1 and p2 default to empty strings so that any placeholder a message does not
            // use, or a branch does not fill, formats as blank. Each branch looks up only the
            // references that still exist, because the one named by the message id is the deleted
            // one and looking it up would fail.
            if (syncMessageParameters.MessageId == DeletedHarvestYearMessage)
            {
                // For a deleted harvest year, p0 is the equipment name and p1 the operation name.
                // The resource text for this message is expected to place its arguments in that
                // order.
                p0 = equipmentService.GetEquipment(entity.EquipmentId, this.GetLookupCache<LookupEquipment>(), businessResult).Name;
                p1 = LoadListService.GetOperation(entity.OperationId, this.GetLookupCache<LookupOperation>(), connect, businessResult).Name;
            }
            else if (syncMessageParameters.MessageId == DeletedEquipmentMessage)
            {
                // For a deleted equipment, p0 is the harvest year's YearId and p1 the operation
                // name. The equipment lookup is skipped.
                p0 = LoadListService.GetHarvestYear(entity.HarvestYearId, this.GetLookupCache<LookupHarvestYear>(), connect, businessResult).YearId;
                p1 = LoadListService.GetOperation(entity.OperationId, this.GetLookupCache<LookupOperation>(), connect, businessResult).Name;
            }
            else if (syncMessageParameters.MessageId == DeletedOperationMessage)
            {
                // For a deleted operation, p0 is the harvest year and p1 the equipment name. The
                // operation lookup is skipped.
                p0 = LoadListService.GetHarvestYear(entity.HarvestYearId, this.GetLookupCache<LookupHarvestYear>(), connect, businessResult).YearId;
                p1 = equipmentService.GetEquipment(entity.EquipmentId, this.GetLookupCache<LookupEquipment>(), businessResult).Name;
            }
            else
            {
                // Supplier, farm labour, supply and batch number messages all land here. Year,
                // equipment and operation are all still present, so all three go into p0, p1 and
                // p2.
                p0 = LoadListService.GetHarvestYear(entity.HarvestYearId, this.GetLookupCache<LookupHarvestYear>(), connect, businessResult).YearId;
                p1 = equipmentService.GetEquipment(entity.EquipmentId, this.GetLookupCache<LookupEquipment>(), businessResult).Name;
                p2 = LoadListService.GetOperation(entity.OperationId, this.GetLookupCache<LookupOperation>(), connect, businessResult).Name;
            }

            // The message id doubles as the resource key, and the formatted text follows the
            // user's current culture. Extra arguments beyond the placeholders in the resource are
            // ignored by string.Format.
            return string.Format(CultureInfo.CurrentCulture, Lanlavik.ApplicationResources.Instance.GetString(syncMessageParameters.MessageId), p0, p1, p2);
        }

        /// <summary>
        /// Effectue les vérifications des relations de données.
        /// </summary>
        /// <param name="entities">Les entités.</param>
        /// <returns>Le résultat de la vérification des données liées.</returns>
        public BusinessResult CheckLinkedData(IEnumerable<EquipmentMaintenance> entities)
        {
            // Every check writes into this one result, so a record with several broken references
            // collects one message per broken kind.
            BusinessResult totalBusinessResult = new BusinessResult();

            // The checks run in a fixed order, which also fixes the order of the messages. Each
            // check enumerates entities again, so the sequence passed in must be safe to enumerate
            // several times.
            this.CheckHarvestYears(entities, totalBusinessResult);
            this.CheckEquipments(entities, totalBusinessResult);
            this.CheckOperations(entities, totalBusinessResult);
            this.CheckSuppliers(entities, totalBusinessResult);
            this.CheckFarmLabors(entities, totalBusinessResult);
            this.CheckSupplies(entities, totalBusinessResult);
            this.CheckSupplyBatchNumbers(entities, totalBusinessResult);

            return totalBusinessResult;
        }

        /// <summary>
        /// Vérifie si les données liées à l'année agricole existent côté PC.
        /// </summary>
        /// <param name="entities">Les entités.</param>
        /// <param name="br">Le résultat de la loi métier.</param>
        private void CheckHarvestYears(IEnumerable<EquipmentMaintenance> entities, BusinessResult br)
        {
            BusinessResult totalBusinessResult = br;
            List<EquipmentMaintenance> entityList = entities.ToList();
            // The harvest year is checked against PV.HarvestYear.Id for every entity, with no
            // filter on empty ids, unlike the supplier check.
            Func<EquipmentMaintenance, Guid?> getFK = entity => entity.HarvestYearId;
            totalBusinessResult.Merge(this.CheckExistingData(entityList, getFK, new SyncMessageParameters { MessageId = DeletedHarvestYearMessage, ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, "PV.HarvestYear", "Id"));
        }

        /// <summary>
        /// Vérifie si les données liées à l'équipement existent côté PC.
        /// </summary>
        /// <param name="entities">Les entités.</param>
        /// <param name="br">Le résultat de la loi métier.</param>
        private void CheckEquipments(IEnumerable<EquipmentMaintenance> entities, BusinessResult br)
        {
            BusinessResult totalBusinessResult = br;
            List<EquipmentMaintenance> entityList = entities.ToList();
            Func<EquipmentMaintenance, Guid?> getFK = entity => entity.EquipmentId;
            totalBusinessResult.Merge(this.CheckExistingData(entityList, getFK, new SyncMessageParameters { MessageId = DeletedEquipmentMessage, ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, "PV.Equipment", "Id"));
        }

        /// <summary>
        /// Vérifie si les données liées aux opérations existent côté PC.
        /// </summary>
        /// <param name="entities">Les entités.</param>
        /// <param name="br">Le résultat de la loi métier.</param>
        private void CheckOperations(IEnumerable<EquipmentMaintenance> entities, BusinessResult br)
        {
            BusinessResult totalBusinessResult = br;
            List<EquipmentMaintenance> entityList = entities.ToList();
            Func<EquipmentMaintenance, Guid?> getFK = entity => entity.OperationId;
            totalBusinessResult.Merge(this.CheckExistingData(entityList, getFK, new SyncMessageParameters { MessageId = DeletedOperationMessage, ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, "PV.Operation", "Id"));
        }

        /// <summary>
        /// Vérifie si les données liées aux fournisseurs existent côté PC.
        /// </summary>
        /// <param name="entities">Les entités.</param>
        /// <param name="br">Le résultat de la loi métier.</param>
        private void CheckSuppliers(IEnumerable<EquipmentMaintenance> entities, BusinessResult br)
        {
            BusinessResult totalBusinessResult = br;
            // Records without a supplier, whether null or empty, are left out first. Otherwise an
            // empty id would be looked up in PV.Third and reported as deleted. Supplier must
            // itself be non-null here.
            List<EquipmentMaintenance> entityList = entities.Where(item => !GuidHelper.IsNullOrEmpty(item.Supplier.SupplierId)).ToList();
            Func<EquipmentMaintenance, Guid?> getFK = entity => entity.Supplier.SupplierId;
            // Suppliers are checked against PV.Third, the same table used for farm labour.
            totalBusinessResult.Merge(this.CheckExistingData(entityList, getFK, new SyncMessageParameters { MessageId = DeletedSupplierMessage, ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, "PV.Third", "Id"));
        }

        /// <summary>
        /// Vérifie si les données liées à la main d'oeuvre existent côté PC.
        /// </summary>
        /// <param name="entities">Les entités.</param>
        /// <param name="br">Le résultat de la loi métier.</param>
        private void CheckFarmLabors(IEnumerable<EquipmentMaintenance> entities, BusinessResult br)
        {
            CommonRuleService commonRuleService = new CommonRuleService();
            foreach (EquipmentMaintenance entity in entities)
            {
                // Every farm labour id of the entity is checked in one call. One or more missing
                // ids produce a single message for the entity, not one per id. An empty FarmLabors
                // list yields no missing ids and so no message.
                if (commonRuleService.GetUnexistingIds(entity.FarmLabors.Select(item => item.FarmLaborId).ToList(), "PV.Third", "Id", null, br).Count > 0)
                {
                    this.AddBusinessSyncMessage(entity, new SyncMessageParameters { MessageId = DeletedFarmLaborMessage, ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, null, br);
                }
            }
        }

        /// <summary>
        /// Vérifie si les données liées aux fournitures existent côté PC.
        /// </summary>
        /// <param name="entities">Les entités.</param>
        /// <param name="br">Le résultat de la loi métier.</param>
        private void CheckSupplies(IEnumerable<EquipmentMaintenance> entities, BusinessResult br)
        {
            CommonRuleService commonRuleService = new CommonRuleService();
            foreach (EquipmentMaintenance entity in entities)
            {
                // A supply that no longer exists adds at most one message per entity, however many
                // of its supplies are missing.
                if (commonRuleService.GetUnexistingIds(entity.Supplies.Select(item => item.SupplyId).ToList(), "PV.Supply", "Id", null, br).Count > 0)
                {
                    this.AddBusinessSyncMessage(entity, new SyncMessageParameters { MessageId = DeletedSupplyMessage, ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, null, br);
                }
            }
        }

        /// <summary>
        /// Vérifie si les données liées aux numéros de lots existent côté PC.
        /// </summary>
        /// <param name="entities">Les entités.</param>
        /// <param name="br">Le résultat de la loi métier.</param>
        private void CheckSupplyBatchNumbers(IEnumerable<EquipmentMaintenance> entities, BusinessResult br)
        {
            CommonRuleService commonRuleService = new CommonRuleService();
            foreach (EquipmentMaintenance entity in entities)
            {
                // The batch numbers of all the entity's supplies are gathered into one list, and
                // null or empty ids are dropped first. A supply without a batch number therefore
                // never counts as deleted.
                if (commonRuleService.GetUnexistingIds(entity.Supplies.SelectMany(item => item.SupplyBatchNumberIds).Where(item => !GuidHelper.IsNullOrEmpty(item)).ToList(), "PV.SupplyBatchNumber", "Id", null, br).Count > 0)
                {
                    this.AddBusinessSyncMessage(entity, new SyncMessageParameters { MessageId = DeletedSupplyBatchNumberMessage, ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, null, br);
                }
            }
        }
    }
} // namespace
