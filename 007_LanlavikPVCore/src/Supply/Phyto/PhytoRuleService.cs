namespace Lanlavik.PV.Core.Supply.Phyto
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Lanlavik.Data;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.List.Crop;
    using Lanlavik.PV.Common.List.Target;
    using Lanlavik.PV.Common.List.TreatmentKind;
    using Lanlavik.PV.Common.Supply.Phyto;
    using Lanlavik.PV.Core.List;
    using Microsoft.Data.SqlClient;
    using Phyto = Lanlavik.PV.Common.Supply.Phyto.Phyto;

    /// <summary>
    /// Services métier des produits phytos, appelés avant les méthodes des services DAL (saisie, synchro et import)
    /// </summary>
    public class PhytoRuleService : SupplyRuleService<Phyto>
    {
        private SyncPhytoUseRuleService _syncPhytoUseRuleService;

        /// <summary>
        /// Le service des messages de synchro des utilisations de phytos
        /// </summary>
        public SyncPhytoUseRuleService SyncPhytoUseRuleService
        {
            get
            {
                if (_syncPhytoUseRuleService == null)
                {
                    _syncPhytoUseRuleService = new SyncPhytoUseRuleService();
                }

                return _syncPhytoUseRuleService;
            }
        }

        #region CheckPhyto
        /// <summary>
        /// Vérifications métiers d'un produit phyto avant l'enregistrement : ses données obligatoires, celles de la
        /// fourniture (unité d'achat, caractères interdits) et, pour chacune de ses utilisations, ses données
        /// obligatoires et la cohérence de sa dose minimale.
        /// </summary>
        /// <param name="phyto">Le produit phyto à enregistrer</param>
        /// <returns>Résultat métier avec les violations du produit</returns>
        public BusinessResult CheckPhyto(Phyto phyto)
        {
            ParameterHelper.CheckNullParameter(phyto, "phyto");
            BusinessResult result = new BusinessResult();

            result.Merge(new PhytoRule().CheckPhytoRequiredFields(phyto));
            result.Merge(CheckSupply(phyto));

            if (phyto.PhytoUses != null)
            {
                foreach (PhytoUse phytoUse in phyto.PhytoUses.Where(item => item != null))
                {
                    result.Merge(PhytoRule.CheckRequiredPhytoUseFields(phytoUse));
                    result.Merge(PhytoRule.CheckPhytoUseMinimalDose(phytoUse));
                }
            }

            return result;
        }

        /// <summary>
        /// Un produit lié à un produit du référentiel garde le type d'unité du référentiel : son unité doit être du
        /// même type que celle du produit référentiel.
        /// </summary>
        /// <param name="phyto">Le produit phyto</param>
        /// <returns>Une violation bloquante sur l'unité et le référentiel quand les types d'unité diffèrent</returns>
        public BusinessResult CheckCanUnitKindBeChanged(Phyto phyto)
        {
            ParameterHelper.CheckNullParameter(phyto, "phyto");
            ParameterHelper.CheckNullParameter(phyto.SupplyDescription, "phyto.SupplyDescription");
            BusinessResult result = new BusinessResult();

            if (GuidHelper.IsNullOrEmpty(phyto.SupplyDescription.ReferentialSupplyId))
            {
                return result;
            }

            BusinessResult<bool> sameUnitKind = CheckSupplyReferentialUnit(phyto, phyto.SupplyDescription.ReferentialSupplyId.Value);
            result.Merge(sameUnitKind);
            // The unit kinds are compared only once both could be read.
            if (!sameUnitKind.HasViolations() && !sameUnitKind.Value)
            {
                result.EntitiesRef[phyto].PropertiesRef["SupplyDescription"].EntityChildRef[phyto.SupplyDescription].PropertiesRef["UnitId"].Violations.Add(
                    BusinessErrorKindsPV.FieldRef.Consistency,
                    BusinessViolationLevel.Blocking,
                    "Core.Supply.Phyto.Message.PhytoUnitReferential");
                result.EntitiesRef[phyto].PropertiesRef["SupplyDescription"].EntityChildRef[phyto.SupplyDescription].PropertiesRef["ReferentialSupplyId"].Violations.Add(
                    BusinessErrorKindsPV.FieldRef.Consistency,
                    BusinessViolationLevel.Blocking,
                    "Core.Supply.Phyto.Message.PhytoUnitReferential");
            }

            return result;
        }
        #endregion CheckPhyto

        #region Unicity
        /// <summary>
        /// Vérifie l'unicité des utilisations du produit (même culture, cible et type de soin), avec les noms de la
        /// culture, de la cible et du type de soin dans le message.
        /// </summary>
        /// <param name="phyto">Le produit phyto, avec ses utilisations</param>
        /// <param name="connect">La connexion à utiliser (null : une connexion propre)</param>
        /// <returns>Résultat métier avec les violations d'unicité des utilisations</returns>
        public static BusinessResult CheckPhytoUsesUnicity(Phyto phyto, Connect connect)
        {
            ParameterHelper.CheckNullParameter(phyto, "phyto");
            BusinessResult result = new BusinessResult();

            if (phyto.PhytoUses == null || !phyto.PhytoUses.Any())
            {
                return result;
            }

            LoadListService loadListService = new LoadListService();
            LoadSupplyService loadSupplyService = new LoadSupplyService();
            Dictionary<Guid, LookupCrop> crops = new Dictionary<Guid, LookupCrop>();
            Dictionary<Guid, LookupTarget> targets = new Dictionary<Guid, LookupTarget>();
            Dictionary<Guid, LookupTreatmentKind> treatmentKinds = new Dictionary<Guid, LookupTreatmentKind>();
            string phytoName = phyto.SupplyDescription?.Name;

            foreach (PhytoUse phytoUse in phyto.PhytoUses.Where(item => item != null))
            {
                string cropName = string.Empty;
                string targetName = string.Empty;
                string treatmentKindName = string.Empty;

                // A support or a target is named only for its matching kind: the same property can hold an id of
                // another kind.
                if (!GuidHelper.IsNullOrEmpty(phytoUse.PhytoUseSupportId) && phytoUse.PhytoUseSupportKind == PhytoUseSupportKinds.Crop)
                {
                    cropName = loadListService.GetCrop(phytoUse.PhytoUseSupportId, crops, connect, result)?.Name ?? string.Empty;
                }

                if (!GuidHelper.IsNullOrEmpty(phytoUse.PhytoUseTargetId) && phytoUse.PhytoUseTargetKind == PhytoUseTargetKinds.Target)
                {
                    targetName = loadListService.GetTarget(phytoUse.PhytoUseTargetId, targets, result)?.Name ?? string.Empty;
                }

                if (phytoUse.TreatmentKindId.HasValue && !GuidHelper.IsNullOrEmpty(phytoUse.TreatmentKindId.Value))
                {
                    treatmentKindName = loadSupplyService.GetTreatmentKind(phytoUse.TreatmentKindId.Value, treatmentKinds, result)?.Name ?? string.Empty;
                }

                result.Merge(PhytoRule.CheckPhytoUseUnicity(phytoUse, phyto, phytoName, cropName, targetName, treatmentKindName));
            }

            return result;
        }

        /// <summary>
        /// Vérifie l'unicité des noms des produits phytos, entre eux et avec les produits phytos du domaine : un nom
        /// déjà pris donne un avertissement d'unicité sur le nom (la synchro renomme ces produits plutôt que de les
        /// refuser).
        /// </summary>
        /// <param name="phytos">Les produits phytos à vérifier</param>
        /// <returns>Résultat métier avec les avertissements d'unicité</returns>
        public BusinessResult CheckPhytoNamesUnicity(IEnumerable<Phyto> phytos)
        {
            BusinessResult result = new BusinessResult();
            List<Phyto> phytoList = phytos == null ? new List<Phyto>() : phytos.Where(item => item?.SupplyDescription != null && !string.IsNullOrEmpty(item.SupplyDescription.Name)).ToList();

            if (phytoList.Count == 0)
            {
                return result;
            }

            // Within the list, names are compared case-insensitively; only the first of each duplicate group gets the
            // warning.
            foreach (Phyto phyto in phytoList.GroupBy(item => item.SupplyDescription.Name.ToUpper(CultureInfo.InvariantCulture))
                                             .Where(group => group.Count() > 1)
                                             .Select(group => group.First()))
            {
                AddNameUnicityWarning(result, phyto);
            }

            // The phyto's own row is excluded through its id, so an update does not clash with itself.
            const string sqlCheckUnicity = @"IF EXISTS (SELECT PV.Supply.Id
                                                FROM PV.Phyto
                                                     INNER JOIN PV.Supply ON (PV.Phyto.PhytoId = PV.Supply.Id AND PV.Phyto.DomainId = PV.Supply.DomainId)
                                                WHERE PV.Supply.Name = @Name
                                                     AND PV.Supply.DomainId = @DomainId
                                                     AND PV.Supply.Id <> @SupplyId)
                                                SELECT 1
                                              ELSE
                                                SELECT 0;";

            using (Connect connect = new Connect())
            {
                connect.Open();
                foreach (Phyto phyto in phytoList)
                {
                    try
                    {
                        using (SqlCommand command = connect.CreateSqlCommand(sqlCheckUnicity))
                        {
                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", phyto.SupplyDescription.Name, false));
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", phyto.Id));

                            if ((int)command.ExecuteScalar() > 0)
                            {
                                AddNameUnicityWarning(result, phyto);
                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        new SqlDataExceptionHandlerPhyto().Analyze(ex, phyto, result);
                    }
                }
            }

            return result;
        }

        private static void AddNameUnicityWarning(BusinessResult result, Phyto phyto)
        {
            result.EntitiesRef[phyto].PropertiesRef["SupplyDescription"].EntityChildRef[phyto.SupplyDescription].PropertiesRef["Name"].Violations.Add(
                BusinessErrorKindsPV.FieldRef.Unicity,
                BusinessViolationLevel.Warning,
                "Core.Supply.Phyto.Message.PhytoNameUnicity",
                new object[] { phyto.SupplyDescription.Name });
        }
        #endregion Unicity

        #region CheckLinkedData
        /// <summary>
        /// Vérifie, à la synchro, que les données liées des utilisations existent encore : le produit, la culture, la
        /// cible, le type de soin (données du domaine) et l'unité de dose (du domaine ou du référentiel). Une
        /// utilisation dont une donnée liée a disparu reçoit un message de donnée de description supprimée.
        /// </summary>
        /// <param name="phytoUses">Les utilisations à vérifier</param>
        /// <returns>Résultat métier avec les messages de synchro</returns>
        public BusinessResult CheckPhytoUseLinkedData(PhytoUseCollection phytoUses)
        {
            ParameterHelper.CheckNullParameter(phytoUses, "phytoUses");
            BusinessResult result = new BusinessResult();

            if (!phytoUses.Any())
            {
                return result;
            }

            List<PhytoUse> uses = phytoUses.ToList();
            CheckPhytoUseExistingData(uses, phytoUse => phytoUse.PhytoId, "PV.Phyto", "PhytoId", DataKinds.Database, result);
            CheckPhytoUseExistingData(uses, phytoUse => phytoUse.PhytoUseSupportKind == PhytoUseSupportKinds.Crop ? phytoUse.PhytoUseSupportId : (Guid?)null, "PV.Crop", "CropId", DataKinds.Database, result);
            CheckPhytoUseExistingData(uses, phytoUse => phytoUse.PhytoUseTargetKind == PhytoUseTargetKinds.Target ? phytoUse.PhytoUseTargetId : (Guid?)null, "PV.Target", "Id", DataKinds.Database, result);
            CheckPhytoUseExistingData(uses, phytoUse => phytoUse.TreatmentKindId, "PV.TreatmentKind", "Id", DataKinds.Database, result);
            CheckPhytoUseExistingData(uses, phytoUse => phytoUse.DenominatorUnitId, "PV.Unit", "Id", DataKinds.Database | DataKinds.Dictionary, result);

            return result;
        }

        /// <summary>
        /// Vérifie, à la synchro, que l'utilisation du référentiel dont vient chaque utilisation (son identifiant
        /// national) existe encore ; sinon l'utilisation reçoit un message de donnée de description supprimée.
        /// </summary>
        /// <param name="phytoUses">Les utilisations à vérifier</param>
        /// <returns>Résultat métier avec les messages de synchro</returns>
        public BusinessResult CheckPhytoUseNationalId(PhytoUseCollection phytoUses)
        {
            ParameterHelper.CheckNullParameter(phytoUses, "phytoUses");
            BusinessResult result = new BusinessResult();

            if (phytoUses.Any(item => item.NationalId.HasValue))
            {
                // The referential's uses are in the Lanlavik domain.
                CheckPhytoUseExistingData(phytoUses.ToList(), phytoUse => phytoUse.NationalId, "PV.PhytoUse", "Id", DataKinds.Dictionary, result);
            }

            return result;
        }

        private void CheckPhytoUseExistingData(List<PhytoUse> phytoUses, Func<PhytoUse, Guid?> selector, string tableName, string tableId, DataKinds dataKinds, BusinessResult result)
        {
            this.SyncPhytoUseRuleService.CheckExistingData(
                phytoUses,
                selector,
                new SyncPhytoUseMessageParameters
                {
                    MessageId = "Core.Supply.Phyto.Message.PhytoUseSyncMessage",
                    ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted
                },
                tableName, tableId, dataKinds, null, result);
        }
        #endregion CheckLinkedData
    }
}
