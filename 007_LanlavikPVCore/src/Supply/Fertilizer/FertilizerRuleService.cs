/*
 * Runs the business-rule checks that apply when fertilizers are saved. Each check queries the PV
 * database for the current domain and collects blocking errors, warnings or sync messages in a
 * BusinessResult for the caller to merge. CheckFertilizers is the batch entry point: it runs a
 * duplicate scan within the batch, then the per-fertilizer name, unit and supply checks.
 * CheckEfficiencyCoefficient runs the CheckCoeff12 to CheckCoeff15 checks only after rights and a
 * PPF test allow them. CompleteEntity overrides the supply base to fill empty component values
 * from the referential fertilizer, converted to reference units. Most checks open their own
 * connection; sync messages go through a lazily created SyncFertilizerRuleService, which is used
 * only when the current service context is a synchronization call.
 */
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.Rights;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;

namespace Lanlavik.PV.Core.Supply.Fertilizer
{
    /// <summary>
    /// Classe regroupant les méthodes nécessaires aux contrôles des données lors de l'enregistrement des engrais.
    /// </summary>
    public class FertilizerRuleService : SupplyRuleService<Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer>
    {
        #region Private Members

        /// <summary>
        /// Variable contenant les messages de synchronisation liés aux engrais.
        /// </summary>
        private SyncFertilizerRuleService _syncFertilizerRuleService = null;

        #endregion

        # region Private Properties
        /// <summary>
        ///Permet d'accéder aux messages de synchronisation liés aux engrais.
        /// </summary>
        public SyncFertilizerRuleService SyncFertilizerRuleService
        {
            // Creates the sync rule service on the first read and stores it in the field, so later
            // reads on this instance get the same object; nothing in the class resets it.
            get
            {
                if (_syncFertilizerRuleService == null)
                {
                    _syncFertilizerRuleService = new SyncFertilizerRuleService();
                }
                return _syncFertilizerRuleService;
            }
        }

        /// <summary>
        /// Permet de savoir si un service est marqué appelé par la synchro
        /// </summary>
        /// <remarks>A utiliser pour vérifier si on doit effectuer les vérifications de synchronisation de PP ou de SelectionKunde</remarks>
        public bool IsSynchronizing
        {
            get
            {
                // Returns false when no service context is set, so a call made outside a context
                // is handled like an ordinary save, not a synchronization.
                return (ServiceContextPV.Current != null && ServiceContextPV.Current.CallerKind == ServiceCallerKind.Synchronize);
            }
        }
        #endregion

        # region Public Methods

        /// <summary>
        /// Methode de vérification des règles métiers spécifiques aux engrais.
        /// </summary>
        /// <param name="fertilizers">Liste des engrais à contrôler.</param>
        /// <param name="fertilizerInfoLevels">Le niveau de contrôle souhaité sur les engrais.</param>
        /// <param name="isWarningTestNeeded">Indique si on souhaite effectuer le test de l'unicité par pays international.</param>
        /// <returns><see cref="BusinessResult"/>Ensemble des violations des règles métiers.
        /// Ensemble des engrais devant être supprimé en cache.</returns>
        public BusinessResult CheckFertilizers(FertilizerCollection fertilizers, FertilizerInfoLevels fertilizerInfoLevels, bool isWarningTestNeeded)
        {
            // Both arguments are validated before any result is built, so a null argument stops
            // the whole batch before any query runs.
            ParameterHelper.CheckNullParameter(fertilizers, "fertilizers");
            ParameterHelper.CheckNullParameter(fertilizerInfoLevels, "fertilizerInfoLevels");

            // Collects the violations from the duplicate scan within the batch and from every
            // per-fertilizer database check; it is the only result returned.
            BusinessResult alertsViolations = new BusinessResult();
            BusinessResult businessResult;
            // Holds the first fertilizer seen for each combination of name, supply kind and farm
            // group; only the duplicate scan below uses it.
            FertilizerCollection tmpFertilizers = new FertilizerCollection();

            // The duplicate scan within the batch runs only when the BasicInfo bit is set in the
            // flags value. The per-fertilizer database checks after it run at every level.
            if ((fertilizerInfoLevels & FertilizerInfoLevels.BasicInfo) == FertilizerInfoLevels.BasicInfo)
            {
                foreach (Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer fertilizer in fertilizers)
                {
                    // A fertilizer counts as a duplicate when an earlier one in the same batch has
                    // the same name, SupplyKindId and FarmGroupId. Example: in a batch A, A, B
                    // where all share kind and farm group, the first A and B are kept and the
                    // second A is flagged. Names are compared with string ==, which is ordinal and
                    // case-sensitive, so "Urea" and "urea" are not duplicates.
                    if (tmpFertilizers.Find(ferti => ferti.SupplyDescription.Name == fertilizer.SupplyDescription.Name
                                                      && ferti.SupplyDescription.SupplyKindId == fertilizer.SupplyDescription.SupplyKindId
                                                      && fertilizer.Description.FarmGroupId == ferti.Description.FarmGroupId) == null)
                    {
                        tmpFertilizers.Add(fertilizer);
                        // A first occurrence is recorded and skips the violation.
                        continue;
                    }

                    // Each later copy gets a blocking unicity violation on SupplyDescription.Name,
                    // with the name as the message argument. The copy is still sent through the
                    // database checks below.
                    alertsViolations.EntitiesRef[fertilizer].PropertiesRef["SupplyDescription"].EntityChildRef[fertilizer.SupplyDescription].PropertiesRef["Name"].Violations.Add(
                            BusinessErrorKindsPV.FieldRef.Unicity,
                            BusinessViolationLevel.Blocking,
                            "Core.Supply.Fertilizer.Message.FertilizerUnicityError",
                            new string[] { fertilizer.SupplyDescription.Name });
                }
            }

            // Every fertilizer, duplicates included, is checked against stored data in this order:
            // name unicity in the domain, unit kind against its referential fertilizer, then the
            // inherited CheckSupply. Each result is merged into the batch result.
            foreach (Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer fertilizer in fertilizers)
            {
                businessResult = CheckNameUnicity(fertilizer, isWarningTestNeeded);
                alertsViolations.Merge(businessResult);

                businessResult = CheckFertilizerUnitReferential(fertilizer);
                alertsViolations.Merge(businessResult);

                businessResult = CheckSupply(fertilizer);
                alertsViolations.Merge(businessResult);
            }
            // Returns the merged violations of all fertilizers; an empty result means every check
            // passed.
            return alertsViolations;
        }

        /// <summary>
        /// Méthode de vérification de la cohérence des engrais azotés.
        /// </summary>
        /// <param name="fertilizers">Les engrais dont il faut vérifier la cohérence.</param>
        /// <returns>Les violations.</returns>
        public static BusinessResult CheckFertilizerNitrogenFertilizerKind(FertilizerCollection fertilizers)
        {
            ParameterHelper.CheckNullParameter(fertilizers, "fertilizers");

            BusinessResult alertsViolations = new BusinessResult();
            foreach (Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer fertilizer in fertilizers)
            {
                // Only fertilizers that carry a nitrogen fertilizer kind are checked; a fertilizer
                // without one never gets this error.
                if (fertilizer.Description.NitrogenFertilizerKindId != null)
                {
                    // The numeric SupplyKindId is turned into a string and parsed back as a
                    // SupplyKinds value. Any kind other than Nitrogen raises a consistency error
                    // keyed on the fertilizer Id, with the fertilizer name as the argument.
                    // Example: a fertilizer with NitrogenFertilizerKindId set whose kind parses to
                    // a non-Nitrogen value gets exactly one error.
                    if (EnumHelperPV.EnumValueOf<Lanlavik.PV.Common.SupplyKinds>(fertilizer.SupplyDescription.SupplyKindId.ToString(CultureInfo.CurrentCulture)) != Lanlavik.PV.Common.SupplyKinds.Nitrogen)
                    {
                        alertsViolations.AddError(() => fertilizer.Id, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Fertilizing.Message.FertilizerNitrogenKindError", fertilizer.SupplyDescription.Name);
                    }
                }
            }
            // Holds one error per inconsistent fertilizer; fertilizers that pass add nothing.
            return alertsViolations;
        }

        /// <summary>
        /// Methode de vérification de l'unité formulée par rapport au référentiel.
        /// </summary>
        /// <param name="fertilizer">Engrais à contrôler.</param>
        /// <returns><see cref="BusinessResult"/>Ensemble des violations des règles métiers.</returns>
        /// DBG-4838 : Cohérence unité engrais
        private static BusinessResult CheckFertilizerUnitReferential(Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer fertilizer)
        {
            ParameterHelper.CheckNullParameter(fertilizer, "fertilizer");

            // -- Le résultat à retourner
            BusinessResult businessResult = new BusinessResult();

            // Both kinds start as Unknown and keep that value when a query finds no row or fails.
            // Two Unknown values compare equal and raise no violation.
            UnitKinds referentialType = UnitKinds.Unknown;
            UnitKinds formulatedType = UnitKinds.Unknown;

            // Reads the unit kind of the referential fertilizer's unit, joining Fertilizer to
            // Supply to Unit, for the referential id in the domain bound as @DomainId.
            string typeOfReferentialSQL = @" SELECT PV.Unit.UnitKindCode
                                                        FROM PV.Fertilizer
                                                            INNER JOIN PV.Supply ON PV.Fertilizer.FertilizerId = PV.Supply.Id
                                                            INNER JOIN PV.Unit ON PV.Supply.UnitId = PV.Unit.Id
                                                        WHERE PV.Fertilizer.FertilizerId = @ReferentialSupplyId
                                                              AND PV.Fertilizer.DomainId = @DomainId;";

            // Reads the unit kind of the unit chosen on the formulated fertilizer. The IN clause
            // accepts a unit from either of the two bound domains.
            string typeOfFormulatedSQL = @"   SELECT PV.Unit.UnitKindCode 
                                                    FROM PV.Unit 
                                                    WHERE PV.Unit.Id = @Id 
                                                    AND PV.Unit.DomainId IN (@LanlavikDomainId, @DomainId);";

            // The comparison applies only to fertilizers linked to a referential fertilizer. A
            // null or empty ReferentialSupplyId returns an empty result without any database
            // access.
            if (fertilizer.SupplyDescription?.ReferentialSupplyId != null && fertilizer.SupplyDescription.ReferentialSupplyId != Guid.Empty)
            {
                // Each of the two queries uses its own connection, which is opened after its
                // command is created and disposed at the end of its using block.
                using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect())
                using (SqlCommand sqlCommand = connect.CreateSqlCommand(typeOfReferentialSQL))
                {
                    connect.Open();

                    try
                    {
                        // -- Renseigner les paramètres de la requête.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ReferentialSupplyId", fertilizer.SupplyDescription.ReferentialSupplyId));
                        // The reference fertilizer is read from the Lanlavik domain, so this
                        // parameter is bound as @DomainId in the first query.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());

                        // -- Exécuter la requête.
                        string result = (string)sqlCommand.ExecuteScalar();

                        if (result != null)
                        {
                            // Only a non-null scalar is parsed into UnitKinds; otherwise the kind
                            // stays Unknown.
                            referentialType = EnumHelper.GetValueOfEnum<UnitKinds>(result);
                        }
                    }
                    catch (SqlException ex)
                    {
                        // A SQL error is analysed into the result against this fertilizer and the
                        // referential kind stays Unknown. The second query and the comparison
                        // still run afterwards.
                        new SqlDataExceptionHandlerFertilizer().Analyze(ex, fertilizer, businessResult);
                    }
                }

                using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect())
                using (SqlCommand sqlCommand = connect.CreateSqlCommand(typeOfFormulatedSQL))
                {
                    connect.Open();

                    try
                    {
                        // -- Renseigner les paramètres de la requête.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", fertilizer.SupplyDescription.UnitId));
                        // The formulated unit may belong to either the Lanlavik domain or the
                        // current domain, so both ids are bound for the IN clause.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));

                        // -- Exécuter la requête.
                        string result = (string)sqlCommand.ExecuteScalar();

                        if (result != null)
                        {
                            formulatedType = EnumHelper.GetValueOfEnum<UnitKinds>(result);
                        }
                    }
                    catch (SqlException ex)
                    {
                        // As with the first query, the error is recorded and the formulated kind
                        // stays Unknown, so the comparison below still runs.
                        new SqlDataExceptionHandlerFertilizer().Analyze(ex, fertilizer, businessResult);
                    }
                }
                // Any difference raises the same blocking consistency message on both UnitId and
                // ReferentialSupplyId. Example: a referential unit of one kind and a formulated
                // unit of another give two violations; a referential unit found with a formulated
                // unit missing (Unknown) also gives them.
                if (referentialType != formulatedType)
                {
                    businessResult.EntitiesRef[fertilizer].PropertiesRef["SupplyDescription"].EntityChildRef[fertilizer.SupplyDescription].PropertiesRef["UnitId"].Violations.Add(
                        BusinessErrorKindsPV.FieldRef.Consistency,
                        BusinessViolationLevel.Blocking,
                        "Core.Supply.Fertilizer.Message.FertilizerUnitReferential");
                    businessResult.EntitiesRef[fertilizer].PropertiesRef["SupplyDescription"].EntityChildRef[fertilizer.SupplyDescription].PropertiesRef["ReferentialSupplyId"].Violations.Add(
                        BusinessErrorKindsPV.FieldRef.Consistency,
                        BusinessViolationLevel.Blocking,
                        "Core.Supply.Fertilizer.Message.FertilizerUnitReferential");
                }
            }
            // An empty result means the kinds match, a referential link is absent, or both lookups
            // returned nothing.
            return businessResult;
        }


        /// <summary>
        /// Vérifie si la ferme de l'engrais à changée
        /// </summary>
        /// <param name="fertilizer">Engrais à vérifier</param>
        /// <returns>Violation si la ferme de l'engrais a changée</returns>
        public BusinessResult<bool> CheckFertilizerFarmGroupChanged(Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer fertilizer)
        {
            // Value defaults to false. This method reports only through Value and never adds a
            // violation of its own.
            BusinessResult<bool> businessResult = new BusinessResult<bool>() { Value = false };
            ParameterHelper.CheckNullParameter(fertilizer, "fertilizer");

            string sql;

            using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect())
            {
                connect.Open();

                // The two extra OR branches make the comparison null-aware: in SQL a plain <> is
                // unknown when either side is NULL, so a change from a farm group to none, or from
                // none to one, would not match otherwise. A fertilizer not yet stored has no row
                // and returns 0.
                sql = @"IF EXISTS (SELECT PV.Fertilizer.FarmGroupId
                                                FROM PV.Fertilizer                                                    
                                                WHERE PV.Fertilizer.FertilizerId = @FertilizerId
                                                  AND PV.Fertilizer.DomainId = @DomainId
                                                  AND ((PV.Fertilizer.FarmGroupId <> @FarmGroupId) OR (PV.Fertilizer.FarmGroupId IS NOT NULL AND @FarmGroupId IS NULL) OR (PV.Fertilizer.FarmGroupId IS NULL AND @FarmGroupId IS NOT NULL)))                                                  
                                        SELECT 1
                                     ELSE
                                        SELECT 0;";

                try
                {
                    using (SqlCommand sqlCommand = connect.CreateSqlCommand(sql))
                    {
                        sqlCommand.Parameters.Clear();

                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertilizerId", fertilizer.Id));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmGroupId", fertilizer.Description.FarmGroupId));

                        // The batch always returns 0 or 1 from the IF EXISTS, so a result above 0
                        // means the stored farm group differs from the incoming one.
                        if ((int)sqlCommand.ExecuteScalar() > 0)
                        {
                            businessResult.Value = true;
                        }
                    }
                }
                catch (SqlException ex)
                {
                    // This overload of Analyze receives no entity, unlike the one used in the
                    // other checks. Value stays false after an error.
                    new SqlDataExceptionHandlerFertilizer().Analyze(ex, businessResult);
                }
            }
            // Callers read Value to learn whether the farm group moved; any violations come only
            // from SQL errors.
            return businessResult;
        }

        /// <summary>
        /// Vérifie si le type d'engrais utilisé par l'engrais à changée
        /// </summary>
        /// <param name="fertilizer">Engrais à vérifier</param>
        /// <returns>Violation si le type d'engrais utilisé par l'engrais a changée</returns>
        public BusinessResult<bool> CheckFertilizerSupplyKindChanged(Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer fertilizer)
        {
            // The fertilizer is validated before the result is created.
            // CheckFertilizerFarmGroupChanged does these two steps in the opposite order.
            ParameterHelper.CheckNullParameter(fertilizer, "fertilizer");

            BusinessResult<bool> businessResult = new BusinessResult<bool>() { Value = false };

            string sql;

            using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect())
            {
                connect.Open();

                // Matches only a stored supply with this id in the current domain whose kind
                // differs from the incoming kind. A new fertilizer, or one with an unchanged kind,
                // returns 0.
                sql = @"  IF EXISTS ( SELECT PV.Supply.SupplyKindId
                                                        FROM PV.Supply                                                
                                                        WHERE PV.Supply.Id = @FertilizerId
                                                        AND PV.Supply.DomainId = @DomainId
                                                        AND PV.Supply.SupplyKindId <> @SupplyKindId)
                                                SELECT 1
                                            ELSE
                                                SELECT 0;";

                try
                {
                    using (SqlCommand sqlCommand = connect.CreateSqlCommand(sql))
                    {
                        sqlCommand.Parameters.Clear();

                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertilizerId", fertilizer.Id));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyKindId", fertilizer.SupplyDescription.SupplyKindId));

                        // A changed kind sets Value to true and also adds a blocking consistency
                        // error on SupplyKindId. Callers can branch on Value or show the message.
                        if ((int)sqlCommand.ExecuteScalar() > 0)
                        {
                            businessResult.EntitiesRef[fertilizer].PropertiesRef["SupplyDescription"].EntityChildRef[fertilizer.SupplyDescription].PropertiesRef["SupplyKindId"].Violations.Add(
                                BusinessErrorKindsPV.FieldRef.Consistency,
                                BusinessViolationLevel.Blocking,
                                "Core.Supply.Fertilizer.Message.FertilizerUsedConsistencyError");

                            businessResult.Value = true;
                        }
                    }
                }
                catch (SqlException ex)
                {
                    // After a SQL error Value stays false and the error is analysed against the
                    // fertilizer.
                    new SqlDataExceptionHandlerFertilizer().Analyze(ex, fertilizer, businessResult);
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Recherche les engrais utilisés par le compte
        /// </summary>
        /// <param name="fertilizers">Engrais à vérifier</param>
        /// <returns>Le résultat de la recherche</returns>
        public BusinessResult<List<Guid>> CheckFertilizerUsed(FertilizerCollection fertilizers, Lanlavik.Progiciel.Data.Connect connect = null)
        {
            // Only the collection is validated here; each fertilizer must carry an Id and a
            // SupplyDescription for the loop below.
            ParameterHelper.CheckNullParameter(fertilizers, "fertilizers");

            BusinessResult<List<Guid>> businessResult = new BusinessResult<List<Guid>>();
            string sql = string.Empty, sqlSelect = string.Empty, symbol = string.Empty;

            // A single IF EXISTS over a UNION of seven usage tables: action supports, average
            // livestock, effluent stock, PPF previous inputs, supply invoice lines, sales invoice
            // destinations and delivery notes. One matching row in the current domain is enough
            // for the fertilizer to count as used.
            sql = @"IF EXISTS (SELECT PV.ActionSupport_Supply.SupplyId
                                                FROM PV.ActionSupport_Supply
                                                WHERE PV.ActionSupport_Supply.SupplyId = @SupplyId
                                                  AND PV.ActionSupport_Supply.DomainId = @DomainId                                                 
                                                
                                                UNION        
                                                
                                                -- Vérification de la non utilisation dans la saisie des effectifs moyens.
                                                SELECT PV.AverageLivestock_Fertilizer.FertilizerId
                                                FROM PV.AverageLivestock_Fertilizer
                                                WHERE PV.AverageLivestock_Fertilizer.FertilizerId = @SupplyId
                                                AND PV.AverageLivestock_Fertilizer.DomainId = @DomainId

                                                UNION

                                                -- Vérification de la non utilisation dans la saisie de gestion des stocks.
                                                SELECT PV.EffluentStock.FertilizerId
                                                FROM PV.EffluentStock
                                                WHERE PV.EffluentStock.FertilizerId = @SupplyId
                                                AND PV.EffluentStock.DomainId = @DomainId

                                                UNION

                                                -- Vérification de la non utilisation dans la saisie du PPF (Apports précédents).
                                                SELECT PV.FertiPlot_Fertilizer.FertilizerId
                                                FROM PV.FertiPlot_Fertilizer
                                                WHERE PV.FertiPlot_Fertilizer.FertilizerId = @SupplyId
                                                AND PV.FertiPlot_Fertilizer.DomainId = @DomainId

                                                UNION

                                                -- Vérification de la non utilisation dans les lignes de factures
                                                SELECT PV.ItemSupplyEntry.SupplyId
                                                FROM PV.ItemSupplyEntry
                                                WHERE PV.ItemSupplyEntry.SupplyId = @SupplyId
                                                AND PV.ItemSupplyEntry.DomainId = @DomainId

                                                UNION

                                                -- Vérification de la non utilisation dans les lignes de factures de vente
                                                SELECT PV.HarvestInvoiceLineDestination.SupplyId
                                                FROM PV.HarvestInvoiceLineDestination
                                                WHERE PV.HarvestInvoiceLineDestination.DomainId = @DomainId
                                                    AND PV.HarvestInvoiceLineDestination.SupplyId = @SupplyId

                                                UNION

                                                -- Vérification de la non utilisation dans les bordereaux de livraison
                                                SELECT PV.FertilizerDeliveryNote.FertilizerId
                                                FROM PV.FertilizerDeliveryNote
                                                WHERE PV.FertilizerDeliveryNote.FertilizerId = @SupplyId
                                                AND PV.FertilizerDeliveryNote.DomainId = @DomainId)
                                        SELECT 1
                                     ELSE
                                        SELECT 0;";

            // For a used fertilizer, fetches the symbol of its unit and its stored farm group. The
            // symbol becomes a message argument and the farm group is used in the sync comparison.
            sqlSelect = @" SELECT 
                                                PV.Unit.Symbol,
                                                PV.Fertilizer.FarmGroupId
                                            FROM PV.Unit
                                                INNER JOIN PV.Supply ON PV.Supply.UnitId = PV.Unit.Id
                                                INNER JOIN PV.Fertilizer ON (PV.Fertilizer.DomainId = PV.Supply.DomainId AND PV.Fertilizer.FertilizerId = PV.Supply.Id)
                                            WHERE PV.Supply.Id = @SupplyId
                                            AND PV.Supply.DomainId = @DomainId;";

            // Gets the connection to work on from the optional caller connection.
            // DisposeConnectLocal in the finally block receives it together with the caller's
            // value, on success and on failure alike.
            Lanlavik.Progiciel.Data.Connect localConnect = DalHelper.GetConnectLocal(connect);
            try
            {
                using (SqlCommand sqlCommand = localConnect.CreateSqlCommand(sql))
                {
                    // Parcourir les Engrais
                    Rights.FunctionManager functions = ComputeRightDalService.GetFunctions(localConnect, businessResult, false);

                    // Collects the ids of all fertilizers found in use, whether or not a message
                    // is produced for them; this list becomes Value.
                    List<Guid> fertilizerToCache = new List<Guid>();

                    foreach (Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer fertilizer in fertilizers)
                    {
                        // The usage command is reused for every fertilizer, so its parameters are
                        // cleared before the current id and domain are bound.
                        sqlCommand.Parameters.Clear();

                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", fertilizer.Id));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        // In the used branch the id is always recorded first, even during
                        // synchronization when no message may follow.
                        if ((int)sqlCommand.ExecuteScalar() > 0)
                        {
                            fertilizerToCache.Add(fertilizer.Id);
                            using (SqlCommand sqlCommandSelect = localConnect.CreateSqlCommand(sqlSelect))
                            {
                                Guid? selectedFelectFarmGroupId = null;

                                sqlCommandSelect.Parameters.Clear();

                                sqlCommandSelect.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", fertilizer.Id));
                                sqlCommandSelect.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                using (SqlDataReader reader = sqlCommandSelect.ExecuteReader())
                                {
                                    // Only the first row is read. When no row comes back, the farm
                                    // group stays null.
                                    if (reader.Read())
                                    {
                                        symbol = SqlQueryService.GetStringFromDataReader(reader, "Symbol");
                                        selectedFelectFarmGroupId = SqlQueryService.GetNullableGuidFromDataReader(reader, "FarmGroupId");
                                    }
                                }

                                // The message arguments are the incoming fertilizer name and the
                                // unit symbol.
                                string[] strings = new string[] { fertilizer.SupplyDescription.Name, symbol };

                                string messageId;
                                if (functions == null)
                                {
                                    messageId = "Core.Supply.Fertilizer.Message.FertilizerUsedError";
                                }
                                else
                                {
                                    // When rights are available, the message key embeds the
                                    // FarmGroupResourceKind returned for function "41". Example: a
                                    // resource kind K gives
                                    // "Core.Supply.Fertilizer.Message.KFertilizerUsedError".
                                    messageId = "Core.Supply.Fertilizer.Message." + Lanlavik.PV.Common.Right.FunctionManagerServerHelper.GetFarmGroupDisplayInfo(functions, "41", businessResult).FarmGroupResourceKind + "FertilizerUsedError";
                                }

                                // During synchronization a used fertilizer is reported only when
                                // its farm group is moving. Both the stored and the incoming farm
                                // group must be non-empty and different, and the report is a sync
                                // message through SyncFertilizerRuleService, not a violation.
                                if (ServiceContextPV.Current != null && ServiceContextPV.Current.CallerKind == ServiceCallerKind.Synchronize)
                                {
                                    if (!GuidHelper.IsNullOrEmpty(selectedFelectFarmGroupId) && !GuidHelper.IsNullOrEmpty(fertilizer.Description.FarmGroupId))
                                    {
                                        if (selectedFelectFarmGroupId != fertilizer.Description.FarmGroupId)
                                        {
                                            SyncFertilizerRuleService.AddBusinessSyncMessage(fertilizer,
                                            new SyncFertilizerMessageParameters() { MessageId = "Core.Supply.Fertilizer.Message.GenericFertilizerSyncMessage", ErrorKind = BusinessErrorKindsPV.Sync.SupplyRef.ActionUsedSupply },
                                            localConnect, businessResult);
                                        }
                                    }
                                }
                                else
                                {
                                    // Outside synchronization, every used fertilizer gets a
                                    // blocking consistency violation on Description.FarmGroupId,
                                    // whether or not its farm group changed, with the messageId
                                    // and arguments built above.
                                    businessResult.EntitiesRef[fertilizer].PropertiesRef["Description"].EntityChildRef[fertilizer.Description].PropertiesRef["FarmGroupId"].Violations.Add(
                                    BusinessErrorKindsPV.FieldRef.Consistency,
                                    BusinessViolationLevel.Blocking,
                                    messageId,
                                    strings);
                                }
                            }
                        }
                    }

                    // Value is assigned only after the whole loop succeeds, so a SQL error leaves
                    // it unset.
                    businessResult.Value = fertilizerToCache;
                }
            }
            catch (SqlException ex)
            {
                // The SQL error is attached to the first fertilizer of the collection, or to none
                // when the collection is empty.
                new SqlDataExceptionHandlerFertilizer().Analyze(ex, fertilizers.FirstOrDefault(), businessResult);
            }
            finally
            {
                DalHelper.DisposeConnectLocal(localConnect, connect);
            }

            return businessResult;
        }

        /// <summary>
        /// Vérifie que les données liées existent
        /// </summary>
        public BusinessResult CheckLinkedData(FertilizerCollection fertilizers)
        {
            // After validation, the checks run only for a non-empty collection during
            // synchronization. The sync service verifies that each fertilizer's unit exists in
            // PV.Unit, read as DataKinds.Lanlavik data, and that its farm group exists in
            // PV.FarmGroup. Each missing reference is reported as deleted description data.
            // Outside synchronization the result is always empty.
            ParameterHelper.CheckNullParameter(fertilizers, "fertilizers");

            // -- Le résultat à retourner
            BusinessResult businessResult = new BusinessResult();

            // Vérifier la cohérence des données liées uniquement avec le synchro de suivi cultural
            if (fertilizers.Any() && IsSynchronizing)
            {
                // -- Check unit
                SyncFertilizerRuleService.CheckExistingData(fertilizers,
                    fertilizer => fertilizer.SupplyDescription.UnitId as Guid?,
                    new SyncFertilizerMessageParameters()
                    {
                        MessageId = "Core.Supply.Fertilizer.Message.FertilizerUnitSyncMessage",
                        ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted
                    },
                    "PV.Unit", "Id", DataKinds.Lanlavik,
                    null, businessResult);

                // -- Check FarmGroup
                SyncFertilizerRuleService.CheckExistingData(fertilizers,
                       fertilizer => fertilizer.Description.FarmGroupId,
                       new SyncFertilizerMessageParameters()
                       {
                           MessageId = "Core.Supply.Fertilizer.Message.ShortFertilizerSyncMessage",
                           ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted
                       },
                       "PV.FarmGroup", "Id",
                       businessResult);
            }
            return businessResult;
        }

        /// <summary>
        /// Warns that a fertilization calculation is needed when a stored fertilizer that has at
        /// least one FertilizerDataSet is saved with a different FertiFertilizerId. In SQL a NULL
        /// on either side makes &lt;&gt; unknown, so the warning needs non-null values on both
        /// sides. A new fertilizer has no row and never warns.
        /// </summary>
        public BusinessResult CheckFertiCalcNeed(Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer fertilizer)
        {
            ParameterHelper.CheckNullParameter(fertilizer, "fertilizer");

            string sql;
            BusinessResult businessResult = new BusinessResult();

            sql = @"IF EXISTS(SELECT PV.Fertilizer.FertilizerId
                                FROM PV.Fertilizer
                                INNER JOIN PV.FertilizerDataSet ON (PV.FertilizerDataSet.FertilizerSupplyId = PV.Fertilizer.FertilizerId AND PV.FertilizerDataSet.DomainId = PV.Fertilizer.DomainId)                                
                                WHERE PV.Fertilizer.FertilizerId = @FertilizerId
                                AND PV.Fertilizer.DomainId = @DomainId 
                                AND PV.Fertilizer.FertiFertilizerId <> @FertiFertilizerId
                                )

                            SELECT 1
                        ELSE
                            SELECT 0;";

            using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect())
            {
                connect.Open();

                try
                {
                    using (SqlCommand sqlCommand = connect.CreateSqlCommand(sql))
                    {
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertilizerId", fertilizer.Id));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FertiFertilizerId", fertilizer.Description.FertiFertilizerId));

                        // The scalar is 1 or 0. On 1, a warning is added with the fertilizer id as
                        // text as its argument.
                        if ((int)sqlCommand.ExecuteScalar() == 1)
                        {
                            businessResult.AddWarning(BusinessErrorKindsPV.Sync.FertiRef.FertiCalcForFertilizer, "Core.Supply.Fertilizer.Message.FertiCalcNeededWarning", fertilizer.Id.ToString());
                        }
                    }
                }
                catch (SqlException ex)
                {
                    // A SQL error is analysed without an entity and no warning is added.
                    new SqlDataExceptionHandlerFertilizer().Analyze(ex, businessResult);
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Warns when any of eight stored component values (N, NH4, P2O5, K2O, MgO, SO3, CaO,
        /// DryMatter) of this data set, for its harvest year, differs from the incoming
        /// description. Example: stored N 10 and incoming N 12 gives 1 and a warning; if all eight
        /// are equal, no warning. In SQL a NULL on either side of a comparison, or a NULL harvest
        /// year, matches nothing.
        /// </summary>
        public BusinessResult CheckFertiCalcNeedForComponentDataSets(FertilizerDataSet fertilizerDataSet)
        {
            ParameterHelper.CheckNullParameter(fertilizerDataSet, "fertilizerDataSet");

            string sql;
            BusinessResult businessResult = new BusinessResult();

            sql = @"IF EXISTS(SELECT PV.FertilizerDataSet.Id
                                FROM PV.FertilizerDataSet
                                WHERE PV.FertilizerDataSet.Id = @FertilizerDataSetId
                                AND PV.FertilizerDataSet.DomainId = @DomainId 
                                AND PV.FertilizerDataSet.HarvestYearId = @HarvestYearId
                                AND (PV.FertilizerDataSet.N <> @N
                                        OR PV.FertilizerDataSet.NH4 <> @NH4
                                        OR PV.FertilizerDataSet.P2O5 <> @P2O5
                                        OR PV.FertilizerDataSet.K2O <> @K2O
                                        OR PV.FertilizerDataSet.MgO <> @MgO
                                        OR PV.FertilizerDataSet.SO3 <> @SO3
                                        OR PV.FertilizerDataSet.CaO <> @CaO
                                        OR PV.FertilizerDataSet.DryMatter <> @DryMatter
                                    )
                                )

                            SELECT 1
                        ELSE
                            SELECT 0;";

            using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect())
            {
                connect.Open();

                try
                {
                    using (SqlCommand sqlCommand = connect.CreateSqlCommand(sql))
                    {
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertilizerDataSetId", fertilizerDataSet.Id));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@HarvestYearId", fertilizerDataSet.HarvestYearId));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@N", fertilizerDataSet.Description.N));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@NH4", fertilizerDataSet.Description.NH4));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@P2O5", fertilizerDataSet.Description.P2O5));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@K2O", fertilizerDataSet.Description.K2O));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@MgO", fertilizerDataSet.Description.MgO));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SO3", fertilizerDataSet.Description.SO3));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@CaO", fertilizerDataSet.Description.CaO));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@DryMatter", fertilizerDataSet.Description.DryMatter));

                        // The message argument is the owning fertilizer id, so the warnings from
                        // this method and from CheckFertiCalcNeed are keyed the same way.
                        if ((int)sqlCommand.ExecuteScalar() == 1)
                        {
                            businessResult.AddWarning(BusinessErrorKindsPV.Sync.FertiRef.FertiCalcForFertilizer, "Core.Supply.Fertilizer.Message.FertiCalcNeededWarning", fertilizerDataSet.FertilizerId.ToString());
                        }
                    }
                }
                catch (SqlException ex)
                {
                    new SqlDataExceptionHandlerFertilizer().Analyze(ex, businessResult);
                }
            }
            return businessResult;
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Permet de compléter les données d'un engrais à partir des données liées du référentiel si elles n'existent pas.
        /// </summary>
        /// <param name="supply">Description de l'engrais si les données sont manquantes.</param>
        /// <param name="lookupSupply">Description du Supply dans le référentiel.</param>
        /// <param name="referentialId">Identifiant de l'engrais dans le référentiel.</param>
        /// <returns><see cref="BusinessResult"/>Ensemble des violations des règles métiers.</returns>
        protected override BusinessResult CompleteEntity(Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer supply, Lanlavik.PV.Common.Supply.LookupSupply lookupSupply, Guid referentialId)
        {
            // Base completion runs first. The two referential links below are copied from the
            // lookup even when the base reported violations, because the copy happens before that
            // test.
            var result = base.CompleteEntity(supply, lookupSupply, referentialId);

            supply.Description.NitrogenFertilizerKindId = lookupSupply.NitrogenFertilizerKindId;
            supply.Description.FertiFertilizerId = lookupSupply.FertiFertilizerId;

            // Stops before any database work when base completion failed, returning the base
            // violations.
            if (result.HasViolations())
            {
                return result;
            }

            // The session records data-access errors into result. It is completed only at the end
            // when no violation was found; the early return below leaves it without Complete.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerFertilizer>(result))
            {
                BusinessResult businessResult = new BusinessResult();
                // Unit conversions for fertilizers are loaded into a separate result and then
                // merged. Errors from that load stop completion before any component value
                // changes.
                var unitsConversion = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.Fertilizer, session.Connection, businessResult);
                result.Merge(businessResult);

                if (result.HasViolations())
                {
                    return result;
                }

                // The unit in which the referential component values are expressed. It is
                // Guid.Empty when the referential supply or its supply kind is not found.
                Guid unitComponentDataSetId = GetUnitComponentDataSetId(referentialId, session);

                decimal? newValueToDecimal;

                // Every component data set of the fertilizer receives values from the same single
                // lookup data set, whatever its harvest year.
                foreach (FertilizerComponentDataSet fertilizerComponentDataSet in supply.ComponentDataSets)
                {
                    // The main components N, P2O5, K2O, MgO, CaO and SO3 are converted to the
                    // reference unit and written only when the local value is 0, so non-zero local
                    // values are kept. Example: lookup N converts to 12 and local N is 0, so N
                    // becomes 12; with local N at 5 it stays 5. A null conversion writes nothing.
                    newValueToDecimal = CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, (decimal?)lookupSupply.FertilizerComponentDataSet.Description.N,unitsConversion);

                    if (newValueToDecimal != null && fertilizerComponentDataSet.Description.N == 0)
                    {
                        fertilizerComponentDataSet.Description.N = newValueToDecimal.Value;
                    }

                    newValueToDecimal = CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, (decimal?)lookupSupply.FertilizerComponentDataSet.Description.P2O5, unitsConversion);

                    if (newValueToDecimal != null && fertilizerComponentDataSet.Description.P2O5 == 0)
                    {
                        fertilizerComponentDataSet.Description.P2O5 = newValueToDecimal.Value;
                    }

                    newValueToDecimal = CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, (decimal?)lookupSupply.FertilizerComponentDataSet.Description.K2O, unitsConversion);

                    if (newValueToDecimal != null && fertilizerComponentDataSet.Description.K2O == 0)
                    {
                        fertilizerComponentDataSet.Description.K2O = newValueToDecimal.Value;
                    }

                    newValueToDecimal = CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, (decimal?)lookupSupply.FertilizerComponentDataSet.Description.MgO, unitsConversion);

                    if (newValueToDecimal != null && fertilizerComponentDataSet.Description.MgO == 0)
                    {
                        fertilizerComponentDataSet.Description.MgO = newValueToDecimal.Value;
                    }

                    newValueToDecimal = CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, (decimal?)lookupSupply.FertilizerComponentDataSet.Description.CaO, unitsConversion);

                    if (newValueToDecimal != null && fertilizerComponentDataSet.Description.CaO == 0)
                    {
                        fertilizerComponentDataSet.Description.CaO = newValueToDecimal.Value;
                    }

                    newValueToDecimal = CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, (decimal?)lookupSupply.FertilizerComponentDataSet.Description.SO3, unitsConversion);

                    if (newValueToDecimal != null && fertilizerComponentDataSet.Description.SO3 == 0)
                    {
                        fertilizerComponentDataSet.Description.SO3 = newValueToDecimal.Value;
                    }

                    // -- ENH 138 - Nouveaux composants pour les engrais

                    newValueToDecimal = CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, (decimal?)lookupSupply.FertilizerComponentDataSet.Description.Na2O, unitsConversion);

                    // Na2O, NH4 and the trace elements B, Cu, Zn, Mn, Fe, Mo and Co replace the
                    // local value whenever the conversion gives a value, even over a non-zero
                    // local entry.
                    if (newValueToDecimal != null)
                    {
                        fertilizerComponentDataSet.Description.Na2O = newValueToDecimal.Value;
                    }

                    newValueToDecimal = CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, (decimal?)lookupSupply.FertilizerComponentDataSet.Description.NH4, unitsConversion);

                    if (newValueToDecimal != null)
                    {
                        fertilizerComponentDataSet.Description.NH4 = newValueToDecimal.Value;
                    }

                    newValueToDecimal = CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, (decimal?)lookupSupply.FertilizerComponentDataSet.Description.B, unitsConversion);

                    if (newValueToDecimal != null)
                    {
                        fertilizerComponentDataSet.Description.B = newValueToDecimal.Value;
                    }

                    newValueToDecimal = CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, (decimal?)lookupSupply.FertilizerComponentDataSet.Description.Cu, unitsConversion);

                    if (newValueToDecimal != null)
                    {
                        fertilizerComponentDataSet.Description.Cu = newValueToDecimal.Value;
                    }

                    newValueToDecimal = CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, (decimal?)lookupSupply.FertilizerComponentDataSet.Description.Zn, unitsConversion);

                    if (newValueToDecimal != null)
                    {
                        fertilizerComponentDataSet.Description.Zn = newValueToDecimal.Value;
                    }

                    newValueToDecimal = CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, (decimal?)lookupSupply.FertilizerComponentDataSet.Description.Mn, unitsConversion);

                    if (newValueToDecimal != null)
                    {
                        fertilizerComponentDataSet.Description.Mn = newValueToDecimal.Value;
                    }

                    newValueToDecimal = CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, (decimal?)lookupSupply.FertilizerComponentDataSet.Description.Fe, unitsConversion);

                    if (newValueToDecimal != null)
                    {
                        fertilizerComponentDataSet.Description.Fe = newValueToDecimal.Value;
                    }

                    newValueToDecimal = CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, (decimal?)lookupSupply.FertilizerComponentDataSet.Description.Mo, unitsConversion);

                    if (newValueToDecimal != null)
                    {
                        fertilizerComponentDataSet.Description.Mo = newValueToDecimal.Value;
                    }

                    newValueToDecimal = CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, (decimal?)lookupSupply.FertilizerComponentDataSet.Description.Co, unitsConversion);

                    if (newValueToDecimal != null)
                    {
                        fertilizerComponentDataSet.Description.Co = newValueToDecimal.Value;
                    }

                    // C_N, DryMatter, OrganicMatter and LivestockOrigin are copied as they are,
                    // with no unit conversion or null test, and always replace the local values.
                    fertilizerComponentDataSet.Description.C_N = lookupSupply.FertilizerComponentDataSet.Description.C_N;
                    fertilizerComponentDataSet.Description.DryMatter = lookupSupply.FertilizerComponentDataSet.Description.DryMatter;
                    fertilizerComponentDataSet.Description.OrganicMatter = lookupSupply.FertilizerComponentDataSet.Description.OrganicMatter;
                    fertilizerComponentDataSet.Description.LivestockOrigin = lookupSupply.FertilizerComponentDataSet.Description.LivestockOrigin;
                }

                // Violations are tested again because the session can record data-access errors
                // into result during the lookups. Complete is reached only when nothing failed.
                if (!result.HasViolations())
                {
                    session.Complete();
                }
            }
            // Returns the base violations merged with any conversion or data-access errors; an
            // empty result means the fertilizer was completed in place.
            return result;
        }

        #region Private Methods

        /// <summary>
        /// Permet de récupérer l'identifiant de l'unité d'affichage des composants à partir du référenciel.
        /// </summary>
        /// <param name="referentialId">Identifiant de l'engrais dans le référentiel.</param>
        /// <param name="session"><see cref="DataAccessSession"/>Session.</param>
        /// <returns>Identifiant de l'unité d'affichage des composants.</returns>
        private static Guid GetUnitComponentDataSetId(Guid referentialId, DataAccessSession<SqlDataExceptionHandlerFertilizer> session)
        {
            // Stays Guid.Empty when the query returns no value.
            Guid unitComponentDataSetId = Guid.Empty;
            // Both the referential supply and its supply kind are read from the domain bound as
            // @LanlavikDomainId, one parameter used twice. The current domain is not consulted.
            const string componentDataSetQuery = @"Select PV_System.SupplyKind.ComponentDataUnitId
                                                FROM PV_System.SupplyKind 
                                                INNER JOIN PV.Supply ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId
                                                WHERE PV.Supply.Id = @fertilizerId
                                                AND PV.Supply.DomainId = @LanlavikDomainId
                                                AND PV_System.SupplyKind.DomainId = @LanlavikDomainId;";

            using (var command = session.CreateSqlCommand(componentDataSetQuery))
            {
                command.Parameters.Clear();
                // referentialId identifies the referential fertilizer, not the fertilizer being
                // completed.
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@fertilizerId", referentialId));
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@LanlavikDomainId", Lanlavik.PV.Common.DalTools.SqlQueryService.GetLanlavikDomainId()));

                using (var result = command.ExecuteScalar())
                {
                    if (result.CommandResultAsGuid.HasValue)
                    {
                        unitComponentDataSetId = result.CommandResultAsGuid.Value;
                    }
                }
            }
            // The caller passes this id to ConvertToReferenceUnit for every component.
            return unitComponentDataSetId;
        }
        #endregion

        #region Supply Unique
        /// <summary>
        /// Vérifier l'unicité des engrais
        /// </summary>
        /// <param name="fertilizers">Engrais à vérifier</param>
        /// <param name="isWarningTestNeeded">Indique si on souhaite effectuer le test de l'unicité par pays international.</param>
        /// <returns>Le résultat de la recherche</returns>
        public static BusinessResult CheckUnicity(FertilizerCollection fertilizers, bool isWarningTestNeeded)
        {
            ParameterHelper.CheckNullParameter(fertilizers, "fertilizers");
            ParameterHelper.CheckNullParameter(isWarningTestNeeded, "isWarningTestNeeded");

            BusinessResult result = new BusinessResult();

            // Only the database name check runs here. Unlike CheckFertilizers there is no
            // duplicate scan within the batch, so two unsaved fertilizers with the same name both
            // pass this check.
            foreach (Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer fertilizer in fertilizers)
            {
                result.Merge(CheckNameUnicity(fertilizer, isWarningTestNeeded));
            }
            return result;
        }

        /// <summary>
        /// Vérifie l'unicité des noms d'engrais saisis et retournent une liste de messages d'erreurs.
        /// </summary>
        /// <param name="fertilizer">Engrais à contrôler.</param>
        /// <param name="isWarningTestNeeded">Indique si on souhaite effectuer le test de l'unicité par pays international.</param>
        /// <returns>Le résultat de la recherche</returns>
        private static BusinessResult CheckNameUnicity(Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer fertilizer, bool isWarningTestNeeded)
        {
            // Only the fertilizer is validated; a missing description or name is handled by the
            // early return below.
            ParameterHelper.CheckNullParameter(fertilizer, "fertilizer");

            // -- Le résultat à retourner
            BusinessResult businessResult = new BusinessResult();

            // -- On doit avoir un nom saisi
            string sql;
            string sqlSelectFarmGroup;
            string sqlWarning;
            string farmGroupName = string.Empty;

            // Rights are fetched before the empty-name exit, so this call runs even when no check
            // follows. They feed the farm-group message key and the warning test.
            Rights.FunctionManager functions = ComputeRightDalService.GetFunctions(null, businessResult, false);

            // A fertilizer without a supply description or a name gets no unicity violation.
            if (fertilizer.SupplyDescription == null || string.IsNullOrEmpty(fertilizer.SupplyDescription.Name))
            {
                return businessResult;
            }

            // Reads the farm group name, used as the second message argument in the
            // farm-group-specific unicity message.
            sqlSelectFarmGroup = @"SELECT PV.FarmGroup.Name AS FarmGroupName  
                                            FROM PV.FarmGroup
                                            WHERE PV.FarmGroup.Id = @FarmGroupId AND
                                                  PV.FarmGroup.DomainId = @DomainId;";

            // -- Requête SQL.
            sql = @"IF EXISTS (SELECT PV.Supply.Id
                                                FROM 
                                                     PV.Fertilizer 
                                                     INNER JOIN PV.Supply ON (PV.Fertilizer.FertilizerId = PV.Supply.Id AND PV.Fertilizer.DomainId = PV.Supply.DomainId)
                                                WHERE 
                                                     PV.Supply.Name = @Name
                                                     AND PV.Fertilizer.DomainId = @DomainId
                                                     AND PV.Fertilizer.FertilizerId <> @SupplyId";

            // DBG-15319 : Erreur 500 lors de la tentative de modification du rayon d'épandage d'un engrais utilisé
            // Cela arrivait lorsqu'on voulait changer le FarmGroupId d'un engrais (gestion de fermes)
            //En effet cela arrivait que le FarmGroupId soit null dans certains cas car des engrais avaient dans le dataset une ferme différente de l'engrais
            //On a donc sécurisé (mise a jour de l'engrais pour avoir le bon FarmGroupId) et
            //Modification dans le where:"AND Supply.FarmGroupId" soit remplacer par "AND " +  isFarmGroup ? "Supply.FarmGroupId" : "Supply.FarmGroupId is null".
            if (!GuidHelper.IsNullOrEmpty(fertilizer.Description.FarmGroupId))
            {
                // With a farm group, the name must be unique within that group: another stored
                // fertilizer of the domain with the same name in the same farm group is a
                // conflict. Example: X in farm group G clashes with another X in G but not with X
                // in a different group.
                sql += " AND PV.Fertilizer.FarmGroupId = @FarmGroupId";
            }
            else
            {
                // Without a farm group, only other fertilizers that also have no farm group are
                // compared. IS NULL is needed here because = NULL never matches in SQL.
                sql += " AND PV.Fertilizer.FarmGroupId IS NULL";
            }

            // Closes the EXISTS opened in the base string so the batch returns 1 or 0.
            sql += @"   )
                                                SELECT 1
                                              ELSE
                                                SELECT 0;";

            // Both commands share one connection, which is opened once after the commands are
            // created.
            using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect())
            using (SqlCommand sqlCommand = connect.CreateSqlCommand(sql))
            using (SqlCommand sqlCommandSelect = connect.CreateSqlCommand(sqlSelectFarmGroup))
            {
                connect.Open();

                try
                {
                    // The farm group name is looked up only for the WineOrchards customer kind and
                    // a non-empty farm group. Otherwise farmGroupName stays empty and the
                    // domain-level message is used.
                    if (FunctionManagerServerHelper.GetSolutionCustomerKind() == CustomerKind.WineOrchards
                        && !GuidHelper.IsNullOrEmpty(fertilizer.Description.FarmGroupId))
                    {
                        sqlCommandSelect.Parameters.Clear();

                        sqlCommandSelect.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmGroupId", fertilizer.Description.FarmGroupId));
                        sqlCommandSelect.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // When no farm group row is found, the scalar is null and the cast keeps
                        // it null, which also leads to the domain-level message.
                        farmGroupName = (string)sqlCommandSelect.ExecuteScalar();
                    }

                    sqlCommand.Parameters.Clear();

                    sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", fertilizer.SupplyDescription.Name, false));
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", fertilizer.Id));

                    // @FarmGroupId is bound when the id has a value; the IS NULL form of the SQL
                    // needs no parameter.
                    if (fertilizer.Description.FarmGroupId.HasValue)
                    {
                        sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmGroupId", fertilizer.Description.FarmGroupId));
                    }

                    if ((int)sqlCommand.ExecuteScalar() > 0)
                    {
                        string[] strings;
                        // A non-empty farm group name selects the key built from the
                        // FarmGroupResourceKind of function "41", with the name and farm group
                        // name as arguments. Otherwise a fixed domain-level key is used with only
                        // the name.
                        if (!string.IsNullOrEmpty(farmGroupName))
                        {
                            strings = new string[] { fertilizer.SupplyDescription.Name, farmGroupName };
                            string messageId = "Core.Supply.Fertilizer.Message." + Lanlavik.PV.Common.Right.FunctionManagerServerHelper.GetFarmGroupDisplayInfo(functions, "41", businessResult).FarmGroupResourceKind + "FertilizerUnicityError";
                            businessResult.EntitiesRef[fertilizer].PropertiesRef["SupplyDescription"].EntityChildRef[fertilizer.SupplyDescription].PropertiesRef["Name"].Violations.Add(
                            BusinessErrorKindsPV.FieldRef.Unicity,
                            BusinessViolationLevel.Blocking,
                            messageId,
                            strings);
                        }
                        else
                        {
                            strings = new string[] { fertilizer.SupplyDescription.Name };
                            businessResult.EntitiesRef[fertilizer].PropertiesRef["SupplyDescription"].EntityChildRef[fertilizer.SupplyDescription].PropertiesRef["Name"].Violations.Add(
                            BusinessErrorKindsPV.FieldRef.Unicity,
                            BusinessViolationLevel.Blocking,
                            "Core.Supply.Fertilizer.Message.DomainFertilizerUnicityError",
                                strings);
                        }
                    }

                    // The warning test runs only when no violation was found so far, the caller
                    // asked for it, function "42" exists without NoAccess, and the fertilizer has
                    // a farm group.
                    if (!businessResult.HasViolations() && isWarningTestNeeded && functions.GetFunction("42") != null
                        && functions.GetFunction("42").RightType != RightType.NoAccess
                        && !GuidHelper.IsNullOrEmpty(fertilizer.Description.FarmGroupId))
                    {
                        // Looks for another stored fertilizer with the same name and no farm
                        // group. Example: X in farm group G gets a warning when a domain-level X
                        // with no farm group exists.
                        sqlWarning = @"IF EXISTS (SELECT PV.Supply.Id
                                                                               FROM 
                                                                                   PV.Fertilizer 
                                                                                   INNER JOIN PV.Supply ON (PV.Fertilizer.FertilizerId = PV.Supply.Id AND PV.Fertilizer.DomainId = PV.Supply.DomainId)
                                                                               WHERE 
                                                                                   PV.Supply.Name = @Name
                                                                                   AND PV.Fertilizer.DomainId = @DomainId
                                                                                   AND PV.Fertilizer.FertilizerId <> @SupplyId
                                                                                   AND PV.Fertilizer.FarmGroupId IS NULL)                                                                    
                                                                    SELECT 1
                                                                  ELSE
                                                                    SELECT 0;";
                        using (SqlCommand sqlCommandWarning = connect.CreateSqlCommand(sqlWarning))
                        {
                            sqlCommandWarning.Parameters.Clear();

                            sqlCommandWarning.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", fertilizer.SupplyDescription.Name, false));
                            sqlCommandWarning.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            sqlCommandWarning.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", fertilizer.Id));

                            if ((int)sqlCommandWarning.ExecuteScalar() > 0)
                            {
                                // Added on the same Name property as the blocking violations
                                // above, but at Warning level.
                                businessResult.EntitiesRef[fertilizer].PropertiesRef["SupplyDescription"].EntityChildRef[fertilizer.SupplyDescription].PropertiesRef["Name"].Violations.Add(
                                BusinessErrorKindsPV.FieldRef.Unicity,
                                BusinessViolationLevel.Warning,
                                "Core.Supply.Fertilizer.Message.FertilizerUnicityWarning");
                            }
                        }
                    }
                }
                catch (SqlException ex)
                {
                    // A SQL error in any of the three queries is analysed against the fertilizer,
                    // and the queries after the failing one are skipped.
                    new SqlDataExceptionHandlerFertilizer().Analyze(ex, fertilizer, businessResult);
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Griser le Nom de l'Engrais Formulé si l’Engrais Formulé utilisé dans l’engrais de Référence à déjà son nom utilisé pour le même domaine client.
        /// </summary>
        public BusinessResult SetUnicity(FertilizerCollection fertilizers, FertilizerCollection dbFertilizers)
        {
            // A null or empty batch returns an empty result at once, before dbFertilizers is
            // validated.
            if (fertilizers.IsNullOrEmpty())
            {
                return new BusinessResult();
            }

            // -- Contrôler les paramètres d'entrée.
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(dbFertilizers, "dbFertilizers");

            CommonRule commonRule = new CommonRule();
            BusinessResult businessResult = new BusinessResult();
            BusinessResult<HashSet<string>> fertilizerNamesResult;

            HashSet<string> namesInUse = new HashSet<string>();
            // Names already used in a farm group are loaded only for the first fertilizer's farm
            // group; the farm groups of the other fertilizers are not read.
            if (fertilizers.First().Description != null && !GuidHelper.IsNullOrEmpty(fertilizers.First().Description.FarmGroupId))
            {
                fertilizerNamesResult = FertilizerHelperService.GetFertilizerNames(new HashSet<Guid>() { fertilizers.First().Description.FarmGroupId.Value });
                businessResult.Merge(fertilizerNamesResult);
                namesInUse = fertilizerNamesResult.Value;
            }

            // The names of the stored fertilizers passed by the caller are always reserved, with
            // or without a farm group.
            namesInUse.UnionWith(dbFertilizers.Select(item => item.SupplyDescription.Name));

            foreach (Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer supply in fertilizers)
            {
                // Each incoming name is replaced by CommonRule.FindAvailableName and then
                // reserved, so two fertilizers of the batch with the same name cannot receive the
                // same result. The fertilizers are renamed in place.
                supply.SupplyDescription.Name = commonRule.FindAvailableName(supply.SupplyDescription.Name, namesInUse);
                namesInUse.Add(supply.SupplyDescription.Name);
            }

            return businessResult;
        }
        #endregion
        #region Tabs visibility
        /// <summary>
        /// Vérifie le rayon d'épandage fertimiel en fonction de l'engrais.
        /// </summary>
        /// <param name="fertilizer">Engrais à contrôler.</param>
        /// <param name="harvestYearId">Identifiant de l'année.</param>
        /// <returns><see cref="BusinessResult"/>Ensemble des violations des règles métiers.</returns>
        public static BusinessResult CheckEfficiencyCoefficient(Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer fertilizer, Guid harvestYearId)
        {
            // After the null check, the coefficient rules apply when function "10237" has
            // RightActivationWithWrite, or when function "241" is accessible and CheckPPF finds a
            // PPF. Because of short-circuit evaluation, CheckPPF hits the database only in the
            // second case, and its own result is not merged.
            ParameterHelper.CheckNullParameter(fertilizer, "fertilizer");

            // -- Le résultat à retourner
            BusinessResult businessResult = new BusinessResult();

            // -- Récupérer le droit sur la gestion des engrais organiques 
            Lanlavik.Rights.FunctionManager functions = ComputeRightDalService.GetFunctions(null, businessResult, false);

            // 3.1.2. Règles de contrôle spécifiques à ''FERTIMIEL''
            if ((functions.GetFunction("10237") != null && functions.GetFunction("10237").RightType == RightType.RightActivationWithWrite)
                || (functions.GetFunction("241") != null && functions.GetFunction("241").RightType != RightType.NoAccess
                    && CheckPPF(fertilizer).Value))
            {
                BusinessResult tmpResult;
                // The domain id bound as @LanlavikDomainId is read once and passed to the
                // coefficient checks. Errors from that read are merged but do not stop the checks.
                int lanlavikDomain = PVContextService.GetLanlavikDomain(out tmpResult);
                businessResult.Merge(tmpResult);

                // Nothing more is checked without a supply description, though the domain id has
                // already been read.
                if (fertilizer.SupplyDescription != null)
                {
                    // The three formulated organic effluent kinds (conventional, wine and fruit)
                    // take this path; every other kind goes to CheckCoeff15.
                    if (fertilizer.SupplyDescription.SupplyKindId == (int)Lanlavik.PV.Common.List.Fertiliser.SupplyKindFormulated.OrganicConventionnalEffluent
                        || fertilizer.SupplyDescription.SupplyKindId == (int)Lanlavik.PV.Common.List.Fertiliser.SupplyKindFormulated.OrganicConventionnalEffluentWine
                        || fertilizer.SupplyDescription.SupplyKindId == (int)Lanlavik.PV.Common.List.Fertiliser.SupplyKindFormulated.OrganicConventionnalEffluentFruit)
                    {
                        // 3.1.2. a) Si le champ "engrais organique référence" est renseigné alors les champ "efficacité(1-2)" ne sont pas obligatoires.
                        businessResult.Merge(CheckCoeff12(fertilizer, lanlavikDomain));

                        // The year-specific checks need a harvest year. With an empty id, only
                        // CheckCoeff12 runs.
                        if (!GuidHelper.IsNullOrEmpty(harvestYearId))
                        {
                            // 3.1.2. c) Si le champ "coefficient N engrais de ferme" est à zéro et que le champ "coefficient N engrais de ferme" de l'onglet "Composants et paramètres" de l'engrais de référence n'est pas à zéro, alors le champ "efficacité(3)" est obligatoire.
                            businessResult.Merge(CheckCoeff13(fertilizer, harvestYearId, lanlavikDomain));
                            // 3.1.2. c) Si le champ "coefficient NH4" est à zéro et que le champ "coefficient NH4" de l'onglet "Composants et paramètres" de l'engrais de référence n'est pas à zéro, alors le champ "efficacité(4)" est obligatoire.
                            businessResult.Merge(CheckCoeff14(fertilizer, harvestYearId, lanlavikDomain));
                        }
                    }
                    else // 3.1.2.b) Si le champ "catégorie binaire" n'est pas une valeur "Engrais de ferme" alors les champs "efficacité(3-4)" ne sont pas obligatoires et ne peuvent pas être saisis.
                    {
                        businessResult.Merge(CheckCoeff15(fertilizer));
                    }
                }
            }
            // Returns the merged warnings. With neither right condition met, the result stays
            // empty apart from errors from the rights lookup.
            return businessResult;
        }

        /// <summary>
        /// Vérifie si un engrais est définit dans un PPF 
        /// </summary>
        public static BusinessResult<bool> CheckPPF(Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer fertilizer)
        {
            // Value starts false and becomes true only when the query returns 1.
            BusinessResult<bool> result = new BusinessResult<bool>();
            result.Value = false;

            string sql;
            string tmpSql;
            // With a farm group, only PPF plots on farms of that group count. Otherwise, including
            // for a null fertilizer, any plot in the current domain counts.
            if (fertilizer != null && !GuidHelper.IsNullOrEmpty(fertilizer.Description.FarmGroupId))
            {
                tmpSql = @"SELECT PV.FertiPlot.Id
                            FROM PV.FertiPlot
                            INNER JOIN PV.Farm ON PV.Farm.FarmId = PV.FertiPlot.FarmId AND PV.Farm.DomainId = PV.FertiPlot.DomainId
                            WHERE
                                PV.FertiPlot.DomainId = @DomainId
                                AND PV.Farm.FarmGroupId = @FarmGroupId";
            }
            else
            {
                tmpSql = @"SELECT PV.FertiPlot.Id
                            FROM PV.FertiPlot
                            WHERE
                            PV.FertiPlot.DomainId = @DomainId";
            }

            // Wraps the chosen SELECT in IF EXISTS so the scalar is 1 or 0.
            sql = @"IF EXISTS(" + tmpSql + @")
                                SELECT 1	
                            ELSE
                                SELECT 0;";

            using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect())
            {
                connect.Open();
                // The session wraps the already open connection and sends data-access errors into
                // result.
                using (DataAccessSession<SqlDataExceptionHandlerFertilizer> session = new DataAccessSession<SqlDataExceptionHandlerFertilizer>(connect, result))
                using (DataAccessCommand sqlCommand = session.CreateSqlCommand(sql))
                {
                    sqlCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    // @FarmGroupId is set under the same condition that put it into the SQL, so
                    // the parameter list always matches the query text.
                    if (fertilizer != null && !GuidHelper.IsNullOrEmpty(fertilizer.Description.FarmGroupId))
                    {
                        sqlCommand.SetParam("@FarmGroupId", fertilizer.Description.FarmGroupId);
                    }
                    // The int result is read through .Value, so the scalar must come back as an
                    // int here; the IF EXISTS batch returns 1 or 0.
                    if (sqlCommand.ExecuteScalar().CommandResultAsInt.Value == 1)
                    {
                        result.Value = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Vérifier si on peut saisir efficacite ferti minael 1 = composants et parametres : Coefficient N engrais Référence
        /// </summary>
        private static BusinessResult CheckCoeff12(Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer fertilizer, int lanlavikDomain)
        {
            BusinessResult result = new BusinessResult();

            // Returns 1 when the stored fertilizer references a FertiFertilizer in the
            // @LanlavikDomainId domain. The Supply join also requires a supply row for it in the
            // current domain, so an unsaved fertilizer returns 0.
            string sql = @"IF EXISTS(SELECT 
                                            PV.FertiFertilizer.Id
                                        FROM PV.Fertilizer
                                        INNER JOIN PV.Supply ON PV.Supply.Id = PV.Fertilizer.FertilizerId 
                                                                AND PV.Supply.DomainId = PV.Fertilizer.DomainId
                                        INNER JOIN PV.FertiFertilizer ON    PV.FertiFertilizer.Id = PV.Fertilizer.FertiFertilizerId 
                                                                            AND PV.FertiFertilizer.DomainId = @LanlavikDomainId
                                        WHERE
                                            PV.Fertilizer.DomainId = @DomainId
                                            AND PV.Fertilizer.FertilizerId = @FertilizerId)
                                SELECT 1	
                            ELSE
                                SELECT 0;";

            using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect())
            {
                connect.Open();
                using (DataAccessSession<SqlDataExceptionHandlerFertilizer> session = new DataAccessSession<SqlDataExceptionHandlerFertilizer>(connect, result))
                using (DataAccessCommand sqlCommand = session.CreateSqlCommand(sql))
                {
                    sqlCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    sqlCommand.SetParam("@LanlavikDomainId", lanlavikDomain);
                    sqlCommand.SetParam("@FertilizerId", fertilizer.Id);

                    // The warning is raised when the fertilizer has no FertiFertilizer in the
                    // Lanlavik domain, including when the fertilizer is not stored yet.
                    if (sqlCommand.ExecuteScalar().CommandResultAsInt.Value == 0)
                    {
                        result.EntitiesRef[fertilizer].PropertiesRef["Description"].EntityChildRef[fertilizer.Description].PropertiesRef["FertiFertilizerId"].Violations.Add(
                                BusinessErrorKindsPV.FieldRef.Required,
                                BusinessViolationLevel.Warning,
                                "Core.Supply.Fertilizer.Message.FertilizerCoeff12");
                    }
                }
            }
            // Holds at most one warning, on FertiFertilizerId.
            return result;
        }

        /// <summary>
        /// Vérifier si on peut saisir efficacite ferti minael 2 = composants et parametres : Coefficient N engrais de ferme
        /// </summary>
        private static BusinessResult CheckCoeff13(Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer fertilizer, Guid harvestYearId, int lanlavikDomain)
        {
            BusinessResult result = new BusinessResult();

            // The stored fertilizer and the supply its NationalSupplyId points to in the
            // @LanlavikDomainId domain must both belong to the SupplyFertilizerKind with code
            // @Code. The fertilizer's data set for the given year must have N = 0 while some
            // referential data set, of any year, has N > 0. Example: referential N 3 and year N 0
            // returns 1; year N 2 returns 0.
            string sql = @"IF EXISTS(SELECT 
                                            F.FertilizerId
                                        FROM PV.Fertilizer F
                                            INNER JOIN PV.Supply S ON S.Id = F.FertilizerId AND S.DomainId = F.DomainId
                                            INNER JOIN PV_System.SupplyKind SK ON SK.Id = S.SupplyKindId  
                                            INNER JOIN PV_System.SupplyFertilizerKind SFK ON SFK.Id = SK.SupplyFertilizerKindId
                                            INNER JOIN PV.HarvestYear Y ON Y.DomainId = F.DomainId
                                            INNER JOIN PV.FertilizerDataSet FDS ON FDS.FertilizerSupplyId = F.FertilizerId AND FDS.DomainId = F.DomainId AND FDS.HarvestYearId = Y.Id
  
                                            INNER JOIN PV.Supply S_R ON S_R.Id = S.NationalSupplyId AND S_R.DomainId = @LanlavikDomainId
                                            INNER JOIN PV_System.SupplyKind SK_R ON SK_R.Id = S_R.SupplyKindId  
                                            INNER JOIN PV_System.SupplyFertilizerKind SFK_R ON SFK_R.Id = SK_R.SupplyFertilizerKindId
                                            INNER JOIN PV.FertilizerDataSet FDS_R ON FDS_R.FertilizerSupplyId = S_R.Id AND FDS_R.DomainId = S_R.DomainId
                                        WHERE 
                                            F.DomainId = @DomainId
                                            AND Y.Id = @HarvestYearId
                                            AND SFK.Code = @Code
                                            AND SFK_R.Code = @Code
                                            AND (FDS_R.N > 0 AND FDS.N = 0)
                                            AND F.FertilizerId = @FertilizerId)
                                SELECT 1	
                            ELSE
                                SELECT 0;";

            using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect())
            {
                connect.Open();
                using (DataAccessSession<SqlDataExceptionHandlerFertilizer> session = new DataAccessSession<SqlDataExceptionHandlerFertilizer>(connect, result))
                using (DataAccessCommand sqlCommand = session.CreateSqlCommand(sql))
                {
                    sqlCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    sqlCommand.SetParam("@LanlavikDomainId", lanlavikDomain);
                    sqlCommand.SetParam("@FertilizerId", fertilizer.Id);
                    sqlCommand.SetParam("@HarvestYearId", harvestYearId);
                    sqlCommand.SetParam("@Code", "ORG");
                    if (sqlCommand.ExecuteScalar().CommandResultAsInt.Value == 1)
                    {
                        //3.1.2. c) Si le champ "coefficient N engrais de ferme" est à zéro et que le champ "coefficient N engrais de ferme" de l'onglet "Composants et paramètres" de l'engrais de référence n'est pas à zéro, alors le champ "efficacité(3)" est obligatoire.
                        EntityRef componentDataSets = result.EntitiesRef[fertilizer].PropertiesRef["ComponentDataSets"].EntityChildRef[fertilizer.ComponentDataSets.FirstOrDefault(item => item.HarvestYearId == harvestYearId)];
                        // The warning goes on the N property of the in-memory component data set
                        // for the same harvest year. The condition was tested on stored values,
                        // not on these in-memory ones.
                        if (componentDataSets != null)
                        {
                            FertilizerComponentDataSet item = fertilizer.ComponentDataSets.FirstOrDefault(item => item.HarvestYearId == harvestYearId);
                            if (item != null)
                            {
                                EntityRef fertilizerComponentDataSet = componentDataSets.PropertiesRef["Description"].EntityChildRef[item.Description];
                                if (fertilizerComponentDataSet != null)
                                {
                                    fertilizerComponentDataSet.PropertiesRef["N"].Violations.Add(
                                        BusinessErrorKindsPV.FieldRef.Required,
                                        BusinessViolationLevel.Warning,
                                        "Core.Supply.Fertilizer.Message.FertilizerCoeff13");
                                }
                            }
                        }
                    }
                }
            }
            // Holds at most one warning, on the N of the matching year's data set.
            return result;
        }

        /// <summary>
        /// Vérifier si on peut saisir efficacite ferti minael 3 = composants et parametres : Coefficient NH4 engrais de ferme
        /// </summary>
        private static BusinessResult CheckCoeff14(Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer fertilizer, Guid harvestYearId, int lanlavikDomain)
        {
            BusinessResult result = new BusinessResult();

            // The same query as CheckCoeff13 with NH4 in place of N: a zero NH4 in the year's data
            // set against a positive NH4 in some referential data set.
            string sql = @"IF EXISTS(SELECT 
                                            F.FertilizerId
                                        FROM PV.Fertilizer F
                                            INNER JOIN PV.Supply S ON S.Id = F.FertilizerId AND S.DomainId = F.DomainId
                                            INNER JOIN PV_System.SupplyKind SK ON SK.Id = S.SupplyKindId  
                                            INNER JOIN PV_System.SupplyFertilizerKind SFK ON SFK.Id = SK.SupplyFertilizerKindId
                                            INNER JOIN PV.HarvestYear Y ON Y.DomainId = F.DomainId
                                            INNER JOIN PV.FertilizerDataSet FDS ON FDS.FertilizerSupplyId = F.FertilizerId AND FDS.DomainId = F.DomainId AND FDS.HarvestYearId = Y.Id
  
                                            INNER JOIN PV.Supply S_R ON S_R.Id = S.NationalSupplyId AND S_R.DomainId = @LanlavikDomainId
                                            INNER JOIN PV_System.SupplyKind SK_R ON SK_R.Id = S_R.SupplyKindId  
                                            INNER JOIN PV_System.SupplyFertilizerKind SFK_R ON SFK_R.Id = SK_R.SupplyFertilizerKindId
                                            INNER JOIN PV.FertilizerDataSet FDS_R ON FDS_R.FertilizerSupplyId = S_R.Id AND FDS_R.DomainId = S_R.DomainId
                                        WHERE 
                                            F.DomainId = @DomainId
                                            AND Y.Id = @HarvestYearId
                                            AND SFK.Code = @Code
                                            AND SFK_R.Code = @Code
                                            AND (FDS_R.NH4 > 0 AND FDS.NH4 = 0)
                                            AND F.FertilizerId = @FertilizerId)
                                SELECT 1	
                            ELSE
                                SELECT 0;";

            using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect())
            {
                connect.Open();
                using (DataAccessSession<SqlDataExceptionHandlerFertilizer> session = new DataAccessSession<SqlDataExceptionHandlerFertilizer>(connect, result))
                using (DataAccessCommand sqlCommand = session.CreateSqlCommand(sql))
                {
                    sqlCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    sqlCommand.SetParam("@LanlavikDomainId", lanlavikDomain);
                    sqlCommand.SetParam("@FertilizerId", fertilizer.Id);
                    sqlCommand.SetParam("@HarvestYearId", harvestYearId);
                    sqlCommand.SetParam("@Code", "ORG");

                    if (sqlCommand.ExecuteScalar().CommandResultAsInt.Value == 1)
                    {
                        // 3.1.2. c) Si le champ "coefficient NH4" est à zéro et que le champ "coefficient NH4" de l'onglet "Composants et paramètres" de l'engrais de référence n'est pas à zéro, alors le champ "efficacité(4)" est obligatoire.
                        EntityRef componentDataSets = result.EntitiesRef[fertilizer].PropertiesRef["ComponentDataSets"].EntityChildRef[fertilizer.ComponentDataSets.FirstOrDefault(item => item.HarvestYearId == harvestYearId)];
                        // Attaches the warning to NH4 of the in-memory data set for that year, by
                        // the same path as CheckCoeff13.
                        if (componentDataSets != null)
                        {
                            FertilizerComponentDataSet item = fertilizer.ComponentDataSets.FirstOrDefault(item => item.HarvestYearId == harvestYearId);
                            if (item != null)
                            {
                                EntityRef fertilizerComponentDataSet = componentDataSets.PropertiesRef["Description"].EntityChildRef[item.Description];
                                if (fertilizerComponentDataSet != null)
                                {
                                    fertilizerComponentDataSet.PropertiesRef["NH4"].Violations.Add(
                                        BusinessErrorKindsPV.FieldRef.Required,
                                        BusinessViolationLevel.Warning,
                                        "Core.Supply.Fertilizer.Message.FertilizerCoeff14");
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Vérifier si on peut saisir efficacite ferti minael 1 et 2 = composants et paramètres : Coefficient N engrais de référence
        /// </summary>
        private static BusinessResult CheckCoeff15(Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer fertilizer)
        {
            BusinessResult result = new BusinessResult();

            // Matches a stored fertilizer whose supply kind id is 7, with no nitrogen fertilizer
            // kind and at least one data set, of any year, where N > 0.
            string sql = @"IF EXISTS(SELECT 
                                            PV.Fertilizer.FertilizerId
                                        FROM PV.Fertilizer 
                                            INNER JOIN PV.Supply S ON S.Id = PV.Fertilizer.FertilizerId AND S.DomainId = PV.Fertilizer.DomainId
                                            INNER JOIN PV_System.SupplyKind ON PV_System.SupplyKind.Id = S.SupplyKindId  
                                            --INNER JOIN PV_System.SupplyFertilizerKind ON PV_System.SupplyFertilizerKind.Id = PV_System.SupplyKind.SupplyFertilizerKindId
                                            INNER JOIN PV.FertilizerDataSet ON PV.FertilizerDataSet.FertilizerSupplyId = PV.Fertilizer.FertilizerId AND PV.FertilizerDataSet.DomainId = PV.Fertilizer.DomainId
                                        WHERE 
                                            PV.Fertilizer.DomainId = @DomainId
                                            AND PV_System.SupplyKind.Id = 7
                                            --AND PV_System.SupplyFertilizerKind.Code = @Code
                                            AND PV.Fertilizer.NitrogenFertilizerKindId IS NULL
                                            AND PV.FertilizerDataSet.N > 0
                                            AND PV.Fertilizer.FertilizerId = @FertilizerId)
                                SELECT 1	
                            ELSE
                                SELECT 0;";

            using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect())
            {
                connect.Open();
                using (DataAccessSession<SqlDataExceptionHandlerFertilizer> session = new DataAccessSession<SqlDataExceptionHandlerFertilizer>(connect, result))
                using (DataAccessCommand sqlCommand = session.CreateSqlCommand(sql))
                {
                    sqlCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    sqlCommand.SetParam("@FertilizerId", fertilizer.Id);

                    // A match adds a Warning on Description.NitrogenFertilizerKindId, the field
                    // the message points to.
                    if (sqlCommand.ExecuteScalar().CommandResultAsInt.Value == 1)
                    {
                        result.EntitiesRef[fertilizer].PropertiesRef["Description"].EntityChildRef[fertilizer.Description].PropertiesRef["NitrogenFertilizerKindId"].Violations.Add(
                                BusinessErrorKindsPV.FieldRef.Required,
                                BusinessViolationLevel.Warning,
                                "Core.Supply.Fertilizer.Message.FertilizerCoeff15");
                    }
                }
            }
            return result;
        }
        #endregion
        #endregion
    }
}
