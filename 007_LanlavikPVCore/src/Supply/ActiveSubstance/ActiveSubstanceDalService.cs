using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Supply.ActiveSubstance;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Supply.Phyto;
using Lanlavik.Progiciel.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Supply.ActiveSubstance
{
    using ActiveSubstance = Lanlavik.PV.Common.Supply.ActiveSubstance.ActiveSubstance;

    /// <summary>
    /// Service d'accès aux données des substances actives.
    /// </summary>
    public static class ActiveSubstanceDalService
    {
        #region ActiveSubstance 

        #region LoadActiveSubstances
        /// <summary>
        /// Permet d'obtenir la liste des substances actives
        /// </summary>
        /// <param name="filter">Filtre sur le résultat</param>
        /// <param name="connect">Connexion sur laquelle doit s'exécuter la méthode</param>
        /// <returns>Liste des substances actives en session</returns>
        public static BusinessResult<ActiveSubstanceCollection> LoadActiveSubstances(ActiveSubstanceFilter filter, ConnectBase connect = null)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");

            BusinessResult<ActiveSubstanceCollection> businessResult = new BusinessResult<ActiveSubstanceCollection>();

            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            // Session de connexion et d'accès aux données
            using (DataAccessSession<SqlDataExceptionHandlerActiveSubstance> session = new DataAccessSession<SqlDataExceptionHandlerActiveSubstance>(connect, businessResult))
            {
                // Référence de synchronisation des entités
                int? syncReference = null;

                // Si on est en synchronisation...
                if ((filter.FilterInfoLevels & FilterInfoLevels.Synchronization) == FilterInfoLevels.Synchronization || filter.RespectThreshold)
                {
                    // ...récupération de la référence de synchronisation avec le trigger
                    BusinessResult thresholdResult = new BusinessResult();
                    // The threshold reference is read when the Synchronization flag is set or when
                    // RespectThreshold is true. It is passed to CompleteQuery to limit the rows
                    // returned.
                    syncReference = ThresholdService.GetThresholdValue(ThresholdConcept.HarvestAndActiveSubstances, (session.Connection as Progiciel.Data.Connect), thresholdResult);
                    businessResult.Merge(thresholdResult);
                }
                if (!businessResult.IsSuccess)
                    return businessResult;

                // Requête
                string command = @"
@SELECT
    PV.ActiveSubstance.Id AS Id,
    PV.ActiveSubstance.Name AS Name,
    PV.ActiveSubstance.Code AS Code,
    PV.ActiveSubstance.NationalActiveSubstanceId AS NationalActiveSubstanceId,
    PV.ActiveSubstance.MaxQuantity AS MaxQuantity,
    PV.ActiveSubstance.IsLocked AS IsLocked,
    PV.ActiveSubstance.SiexCode AS SiexCode
@FROM PV.ActiveSubstance
@WHERE PV.ActiveSubstance.DomainId = @DomainId ;";

                Dictionary<Guid, decimal> unitConversions = null;
                Guid maxPlotQuantityUnitId = Guid.Empty;

                // Unité de référence pour la parcelle en cas de conversion des unités
                if (filter.UnitConversionMode == UnitConversionMode.ToReferenceUnit)
                {
                    // In reference-unit mode, every quantity is expressed in the surface unit
                    // configured for user crop information. That unit is read once for the whole
                    // load.
                    BusinessResult<PlotKindSurfaceUnit> plotKindSurfaceUnitResult = SettingsManager.GetPlotKindSurfaceUnitSettings(PlotKindSurfaceUnitType.UserCropInformation, session.Connection);
                    businessResult.Merge(plotKindSurfaceUnitResult);
                    if (!businessResult.IsSuccess)
                        return businessResult;
                    maxPlotQuantityUnitId = plotKindSurfaceUnitResult.Value.UnitId;

                    BusinessResult conversionResult = new BusinessResult();
                    // The conversion table is loaded once and reused for every row. It is only
                    // needed in reference-unit mode; otherwise it stays null.
                    unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.PhytoApplication, session.Connection, conversionResult);
                    businessResult.Merge(conversionResult);
                    if (!businessResult.IsSuccess)
                        return businessResult;
                }

                using (DataAccessCommand command4Reader = session.CreateSqlCommand(command))
                {
                    // Default data is read from the reference domain. Any other data kind is read
                    // from the current domain.
                    if (filter.DataKinds == DataKinds.Default)
                        command4Reader.SetParam("@DomainId", SqlQueryService.GetLanlavikDomainId());
                    else
                        command4Reader.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    // Filtre sur la requête
                    SqlQueryService.CompleteQuery(command4Reader, "PV.ActiveSubstance", "Id", syncReference, filter);

                    using (DataAccessReaderResult dataReader = command4Reader.ExecuteReader())
                    {
                        businessResult.Value = new ActiveSubstanceCollection();
                        while (dataReader.Read())
                        {
                            ActiveSubstance activeSubstance = ReadActiveSubstance(filter, syncAction, unitConversions, maxPlotQuantityUnitId, dataReader);
                            businessResult.Value.Add(activeSubstance);
                        }
                    }
                }

                // Récupération des plafonds d'emploi + substances actives idoines + synchronisation des substances actives récupérées
                if (businessResult.IsSuccess && syncAction != SyncAction.OnReferenceDelete)
                    ReadCeilings(filter, businessResult, session);

                // Si on est en synchronisation, on sauvegarde l'identifiant de la dernière ligne retournée
                if (businessResult.IsSuccess && syncReference.HasValue && filter.FilterInfoLevels == FilterInfoLevels.Synchronization)
                {
                    SyncSqlQueryService.SaveLastEntityId(businessResult.Value, item => item.Id, syncReference.Value);
                }

                // The session is completed only when every step succeeded, including the ceiling
                // reads.
                if (businessResult.IsSuccess)
                    session.Complete();
            }
            return businessResult;
        }

        /// <summary>
        /// Permet de lire une substance active
        /// </summary>
        /// <param name="filter">Filtre sur le résultat</param>
        /// <param name="syncAction">Action de synchronisation en cours</param>
        /// <param name="unitConversions">Conversions des unités</param>
        /// <param name="maxPlotQuantityUnitId">Identifiant unité pour exprimer la quantité maximum à l'hectare</param>
        /// <param name="dataReader">Résultat de la requête</param>
        /// <returns></returns>
        private static ActiveSubstance ReadActiveSubstance(ActiveSubstanceFilter filter, SyncAction syncAction, Dictionary<Guid, decimal> unitConversions, Guid maxPlotQuantityUnitId, DataAccessReaderResult dataReader)
        {
            ActiveSubstance activeSubstance = new ActiveSubstance();

            activeSubstance.Id = SyncSqlQueryService.GetEntityId<Guid>(dataReader, "Id");

            // Champs optionnels suivant la synchronisation
            if (syncAction != SyncAction.OnReferenceDelete)
            {
                activeSubstance.Name = dataReader.GetStringValue("Name");
                activeSubstance.Code = dataReader.GetStringValue("Code");
                activeSubstance.ReferentialActiveSubstanceId = dataReader.GetNullableValue<Guid>("NationalActiveSubstanceId");
                decimal? maxPlotQuantity = dataReader.GetNullableValue<decimal>("MaxQuantity");
                // In reference-unit mode the stored quantity is converted into the configured
                // unit, and that unit id is recorded with it. Otherwise the raw stored value is
                // kept and MaxPlotQuantityUnitId is left untouched.
                if (filter.UnitConversionMode == UnitConversionMode.ToReferenceUnit)
                {
                    // Si besoin, conversion de l'unité de la quantité maximum des substances actives dans l'unité de référence
                    activeSubstance.MaxPlotQuantity = CommonUnitRuleDalService.ConvertToReferenceUnit(maxPlotQuantityUnitId, maxPlotQuantity, unitConversions);
                    activeSubstance.MaxPlotQuantityUnitId = maxPlotQuantityUnitId;
                }
                else activeSubstance.MaxPlotQuantity = maxPlotQuantity;
                // Seule la base Lanlavik est autorisée à avoir un 1 IsLocked.
                // Cala dit, recopie aveugle ici en semi robotation
                activeSubstance.IsLocked = dataReader.GetValue<short>("IsLocked");

                activeSubstance.SiexCode = dataReader.GetStringValue("SiexCode");
            }

            return activeSubstance;
        }

        /// <summary>
        /// Permet de récupérer les plafonds d'emploi des substances actives
        /// </summary>
        /// <param name="filter">Filtre sur le résultat</param>
        /// <param name="businessResult">Liste des substances actives</param>
        /// <param name="session">Session d'accès aux données</param>
        private static void ReadCeilings(ActiveSubstanceFilter filter, BusinessResult<ActiveSubstanceCollection> businessResult, DataAccessSession<SqlDataExceptionHandlerActiveSubstance> session)
        {
            foreach (ActiveSubstance activeSubstance in businessResult.Value)
            {
                BusinessResult<ActiveSubstanceCeilingCollection> ceilingResult = null;

                // Les substances actives locales sont categorisées dans les substances actives utilisées par des supports
                if (activeSubstance.IsLocked == 1)
                {
                    //	  Si locale et qu'elle est liée au référentiel et qu'on n'est pas en synchro, on recopie les plafonds d'emploi de ladite substance active nationale
                    if (!GuidHelper.IsNullOrEmpty(activeSubstance.ReferentialActiveSubstanceId) && (filter.FilterInfoLevels & FilterInfoLevels.Synchronization) != FilterInfoLevels.Synchronization)
                    {
                        // The copied ceilings get new ids and are mapped onto the current domain's
                        // crops through NationalCropId. A national ceiling whose crop has no
                        // counterpart in the domain is dropped by the inner join.
                        ceilingResult = LoadActiveSubstanceCeilingsFromReferentialActiveSubstance(activeSubstance.ReferentialActiveSubstanceId.GetValueOrDefault(), session.Connection);
                    }
                    //    Sinon, si locale, pas de plafond d'emploi
                    else ceilingResult = new BusinessResult<ActiveSubstanceCeilingCollection>() { Value = new ActiveSubstanceCeilingCollection() };

                    // Fusion des résultats
                    businessResult.Merge(ceilingResult);
                }
                //	Sinon, ce sont les plafonds d'emploi propres
                else
                {
                    // Unlocked substances read their own ceiling rows. The caller's sync level and
                    // sync filter are passed on so the ceilings follow the same sync rules.
                    ceilingResult = LoadActiveSubstanceCeilings(activeSubstance.Id, new ActiveSubstanceCeilingFilter() { FilterInfoLevels = filter.FilterInfoLevels, SyncFilter = filter.SyncFilter }, session.Connection);
                    // Fusion des résultats
                    businessResult.Merge(ceilingResult);
                }
                // The loop stops at the first failing ceiling load. Substances after it keep their
                // Ceilings unset, and the caller's session is not completed.
                if (!businessResult.IsSuccess)
                    return;

                activeSubstance.Ceilings = ceilingResult.Value;
            }
        }

        #endregion LoadActiveSubstances

        #region AddActiveSubstances
        /// <summary>
        /// Permet d'ajouter des substances actives en session.
        /// </summary>
        /// <param name="activeSubstances">Liste des substances actives à ajouter en session</param>
        /// <param name="filter">Filtre pour les plafonds d'emploi</param>
        /// <param name="connect">Connexion sur laquelle doit s'exécuter la méthode</param>
        /// <returns>Données métiers</returns>
        public static BusinessResult AddActiveSubstances(ActiveSubstanceCollection activeSubstances, ActiveSubstanceFilter filter, ConnectBase connect = null)
        {
            ParameterHelper.CheckNullParameter(activeSubstances, "activeSubstances");
            ParameterHelper.CheckNullParameter(filter, "filter");

            BusinessResult businessResult = new BusinessResult();

            // Si on a rien, inutile d'aller plus loin
            if (!activeSubstances.Any())
                return businessResult;

            // Session de connexion et d'accès aux données
            using (DataAccessSession<SqlDataExceptionHandlerActiveSubstance> session = new DataAccessSession<SqlDataExceptionHandlerActiveSubstance>(connect, businessResult))
            {
                // Requête
                string command = @"INSERT INTO PV.ActiveSubstance (Id, Name, Code, NationalActiveSubstanceId, MaxQuantity, IsLocked, SiexCode, DomainId) 
                                            VALUES (@Id, @Name, @Code, @NationalActiveSubstanceId, @MaxQuantity, @IsLocked, @SiexCode, @DomainId);";

                // The conversion table is loaded only in reference-unit mode. Each quantity is
                // converted back from its own unit into the unit used for storage before writing.
                Dictionary<Guid, decimal> unitConversions = null;
                // Conversion des unités de références en saisie pour la quantité maximum à l'hectare d'une substance active
                if (filter.UnitConversionMode == UnitConversionMode.ToReferenceUnit)
                {
                    BusinessResult conversionResult = new BusinessResult();
                    unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.PhytoApplication, session.Connection, conversionResult);
                    businessResult.Merge(conversionResult);
                }
                if (!businessResult.IsSuccess)
                    return businessResult;

                foreach (ActiveSubstance activeSubstance in activeSubstances)
                {
                    // Null entries in the list are skipped silently.
                    if (activeSubstance == null)
                        continue;

                    using (DataAccessCommand command4Execute = session.CreateSqlCommand(command))
                    {
                        // Set des paramètres
                        command4Execute.SetParam("@Id", activeSubstance.Id);
                        command4Execute.SetParam("@Name", activeSubstance.Name);
                        command4Execute.SetParam("@Code", activeSubstance.Code);
                        command4Execute.SetParam("@NationalActiveSubstanceId", activeSubstance.ReferentialActiveSubstanceId);
                        // Conversion des quantités dans l'unité de saisie
                        if (filter.UnitConversionMode == UnitConversionMode.ToReferenceUnit)
                            command4Execute.SetParam("@MaxQuantity", CommonUnitRuleDalService.ConvertFromReferenceUnit(activeSubstance.MaxPlotQuantityUnitId, activeSubstance.MaxPlotQuantity, unitConversions));
                        else
                            command4Execute.SetParam("@MaxQuantity", activeSubstance.MaxPlotQuantity);
                        // IsLocked is widened to int for the parameter.
                        command4Execute.SetParam("@IsLocked", (int)activeSubstance.IsLocked);
                        command4Execute.SetParam("@SiexCode", activeSubstance.SiexCode);
                        // Rows are always inserted into the current domain, whatever the filter's
                        // data kind.
                        command4Execute.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                        SyncSqlQueryService.UseContextInQuery(SyncConcept.ActiveSubstance, command4Execute);

                        // Exécution de la requête
                        command4Execute.ExecuteNonQuery();

                        // Arrêt immédiat dès qu'un résultat est en erreur
                        if (!businessResult.IsSuccess)
                            break;
                    }

                    // Si ok et local, ajout des plafonds d'emploi
                    if (businessResult.IsSuccess && activeSubstance.IsLocked == 0 && filter.SaveCeilings)
                        businessResult.Merge(AddActiveSubstanceCeilings(activeSubstance.Id, activeSubstance.Ceilings, new ActiveSubstanceCeilingFilter() { FilterInfoLevels = filter.FilterInfoLevels, SyncFilter = filter.SyncFilter }, session.Connection));
                }
                if (businessResult.IsSuccess)
                    session.Complete();
            }
            return businessResult;
        }
        #endregion AddActiveSubstances

        #region UpdateActiveSubstances
        /// <summary>
        /// Permet de mettre à jour des substances actives en session.
        /// </summary>
        /// <param name="activeSubstances">Liste des substances actives à mettre à jour en session</param>
        /// <param name="filter">Filtre pour les plafonds d'emploi</param>
        /// <param name="connect">Connexion sur laquelle doit s'exécuter la méthode</param>
        /// <returns>Données métiers</returns>
        public static BusinessResult UpdateActiveSubstances(ActiveSubstanceCollection activeSubstances, ActiveSubstanceFilter filter, ConnectBase connect = null)
        {
            ParameterHelper.CheckNullParameter(activeSubstances, "activeSubstances");
            ParameterHelper.CheckNullParameter(filter, "filter");

            BusinessResult businessResult = new BusinessResult();

            // Si on a rien, inutile d'aller plus loin
            if (!activeSubstances.Any())
                return businessResult;

            // Session de connexion et d'accès aux données
            using (DataAccessSession<SqlDataExceptionHandlerActiveSubstance> session = new DataAccessSession<SqlDataExceptionHandlerActiveSubstance>(connect, businessResult))
            {
                // Requête
                string command = @"UPDATE PV.ActiveSubstance 
                                                SET PV.ActiveSubstance.Name = @Name,
                                                    PV.ActiveSubstance.Code = @Code,
                                                    PV.ActiveSubstance.NationalActiveSubstanceId = @NationalActiveSubstanceId,
                                                    PV.ActiveSubstance.MaxQuantity = @MaxQuantity,
                                                    PV.ActiveSubstance.IsLocked = @IsLocked,
                                                    PV.ActiveSubstance.SiexCode = @SiexCode
                                                WHERE PV.ActiveSubstance.Id = @Id
                                                AND PV.ActiveSubstance.DomainId = @DomainId ;";

                Dictionary<Guid, decimal> unitConversions = null;
                // Conversion des unités de références en saisie pour la quantité maximum à l'hectare d'une substance active
                if (filter.UnitConversionMode == UnitConversionMode.ToReferenceUnit)
                {
                    BusinessResult conversionResult = new BusinessResult();
                    unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.PhytoApplication, session.Connection, conversionResult);
                    businessResult.Merge(conversionResult);
                }
                if (!businessResult.IsSuccess)
                    return businessResult;


                foreach (ActiveSubstance activeSubstance in activeSubstances)
                {
                    if (activeSubstance == null)
                        continue;

                    using (DataAccessCommand command4Execute = session.CreateSqlCommand(command))
                    {
                        // Set des paramètres
                        command4Execute.SetParam("@Name", activeSubstance.Name);
                        command4Execute.SetParam("@Code", activeSubstance.Code);
                        command4Execute.SetParam("@NationalActiveSubstanceId", activeSubstance.ReferentialActiveSubstanceId);
                        // Conversion des quantités dans l'unité de saisie
                        if (filter.UnitConversionMode == UnitConversionMode.ToReferenceUnit)
                            command4Execute.SetParam("@MaxQuantity", CommonUnitRuleDalService.ConvertFromReferenceUnit(activeSubstance.MaxPlotQuantityUnitId, activeSubstance.MaxPlotQuantity, unitConversions));
                        else
                            command4Execute.SetParam("@MaxQuantity", activeSubstance.MaxPlotQuantity);
                        command4Execute.SetParam("@IsLocked", (int)activeSubstance.IsLocked);
                        command4Execute.SetParam("@SiexCode", activeSubstance.SiexCode);
                        command4Execute.SetParam("@Id", activeSubstance.Id);
                        command4Execute.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                        SyncSqlQueryService.UseContextInQuery(SyncConcept.ActiveSubstance, command4Execute);

                        // Exécution de la requête
                        if (command4Execute.ExecuteNonQuery().CommandResult == 0)
                        {
                            // Violation lors d'un update qui ne modifie pas de ligne
                            businessResult.EntitiesRef[activeSubstance].Violations.Add(BusinessErrorKindsPV.EntityRef.NotExistError, BusinessViolationLevel.ELEVEL_ERROR, "Common.Message.ErrorEntityNotExist");
                        }

                        // Arrêt immédiat dès qu'un résultat est en erreur
                        if (!businessResult.IsSuccess)
                            break;
                    }

                    // Si ok, mise à jour des plafonds d'emploi
                    if (businessResult.IsSuccess && filter.SaveCeilings)
                    {
                        // Ceilings are replaced by deleting all of the substance's rows and
                        // inserting the new set again.
                        ActiveSubstanceCeilingFilter ceilingFilter = new ActiveSubstanceCeilingFilter() { ActiveSubstanceIds = new List<Guid>() { activeSubstance.Id }, FilterInfoLevels = filter.FilterInfoLevels, SyncFilter = filter.SyncFilter };
                        businessResult.Merge(DeleteActiveSubstanceCeilings(ceilingFilter, session.Connection));

                        //…et re-insertion
                        if (businessResult.IsSuccess && activeSubstance.IsLocked == 0)
                            businessResult.Merge(AddActiveSubstanceCeilings(activeSubstance.Id, activeSubstance.Ceilings, ceilingFilter, session.Connection));
                    }
                }

                if (businessResult.IsSuccess)
                    session.Complete();
            }

            return businessResult;
        }
        #endregion UpdateActiveSubstances

        #region DeleteActiveSubstances
        /// <summary>
        /// Permet de supprimer des substances actives en session.
        /// </summary>
        /// <param name="activeSubstanceIds">Liste des identifiants de substances actives à supprimer de la session</param>
        /// <param name="filter">Filtre pour les plafonds d'emploi</param>
        /// <param name="connect">Connexion sur laquelle doit s'exécuter la méthode</param>
        /// <returns>Données métiers</returns>
        public static BusinessResult DeleteActiveSubstances(List<Guid> activeSubstanceIds, ActiveSubstanceFilter filter, ConnectBase connect = null)
        {
            ParameterHelper.CheckNullParameter(activeSubstanceIds, "activeSubstanceIds");
            ParameterHelper.CheckNullParameter(filter, "filter");

            BusinessResult businessResult = new BusinessResult();

            // Si on a rien, inutile d'aller plus loin
            if (activeSubstanceIds.Count == 0)
                return businessResult;

            // Session de connexion et d'accès aux données
            using (DataAccessSession<SqlDataExceptionHandlerActiveSubstance> session = new DataAccessSession<SqlDataExceptionHandlerActiveSubstance>(connect, businessResult))
            {
                // Parmi les substances actives à supprimer, on sélectionne celles qui peuvent l'être 
                List<Guid> removableIds = new List<Guid>();

                // Substances still referenced are reported as UsingError violations. Those
                // violations are tolerated: only the unused ids are deleted, and the call can
                // still complete.
                BusinessResult<List<Guid>> checkUsedResult = ActiveSubstanceRuleService.CheckActiveSubstancesUsed(activeSubstanceIds, session.Connection);
                businessResult.Merge(checkUsedResult);//on ajoute les violations dû au fait que la pa soit référencé

                // Any violation other than UsingError stops every remaining step, and the session
                // is not completed.
                if (businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError) == null
                    || !businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Any())
                {
                    // If the check returns no list of used ids, removableIds stays empty and
                    // nothing is deleted.
                    if (checkUsedResult.Value != null)
                        removableIds = activeSubstanceIds.Except(checkUsedResult.Value).ToList();
                }

                // Suppression des substances actives des phytos
                if (businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError) == null
                    || !businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Any())
                {
                    // Composition rows, then ceilings, are removed before the substance rows they
                    // point to.
                    businessResult.Merge(new PhytoDalService().DeletePhytoCompositions(removableIds, session.Connection));
                }
                if (businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError) == null || !businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Any())
                {
                    // Suppression des plafonds d'emploi des substances actives
                    businessResult.Merge(DeleteActiveSubstanceCeilings(new ActiveSubstanceCeilingFilter() { ActiveSubstanceIds = removableIds, FilterInfoLevels = filter.FilterInfoLevels, SyncFilter = filter.SyncFilter }, session.Connection));

                    if (businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError) == null || !businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Any())
                    {
                        // Requête
                        string command = @"DELETE PV.ActiveSubstance 
							                                    FROM PV.ActiveSubstance 
							                                    WHERE PV.ActiveSubstance.Id IN (SELECT Id FROM @ActiveSubstanceIds)
							                                    AND PV.ActiveSubstance.DomainId = @DomainId;";

                        using (DataAccessCommand command4Execute = session.CreateSqlCommand(command))
                        {
                            command4Execute.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                            // The ids are passed as a table-valued parameter, so the statement
                            // holds no size limit of its own on the list.
                            command4Execute.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActiveSubstanceIds", removableIds));

                            SyncSqlQueryService.UseContextInQuery(SyncConcept.ActiveSubstance, command4Execute);

                            // Exécution de la requête
                            command4Execute.ExecuteNonQuery();
                        }
                    }
                    if (businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError) == null || !businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Any())
                        session.Complete();
                }
            }
            return businessResult;
        }
        #endregion DeleteActiveSubstances

        #endregion ActiveSubstance

        #region LoadActiveSubstanceFromReferentialActiveSubstance
        /// <summary>
        /// Permet d'obtenir la substance active projetée à partir de la substance active referentielle
        /// </summary>
        /// <param name="referentialActiveSubstanceId">Identifiant de la substance active référencielle</param>
        /// <param name="connect">Connexion sur laquelle doit s'exécuter la méthode</param>
        /// <returns>Instance de substance active projetée à partir de la substance active référencielle</returns>
        public static BusinessResult<ActiveSubstance> LoadActiveSubstanceFromReferentialActiveSubstance(Guid referentialActiveSubstanceId, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(referentialActiveSubstanceId, "referentialActiveSubstanceId");

            BusinessResult<ActiveSubstance> businessResult = new BusinessResult<ActiveSubstance>();
            BusinessResult conversionResult = new BusinessResult();
            Dictionary<Guid, decimal> unitConversions = null;

            // Session de connexion et d'accès aux données
            using (DataAccessSession<SqlDataExceptionHandlerActiveSubstance> session = new DataAccessSession<SqlDataExceptionHandlerActiveSubstance>(connect, businessResult))
            {
                // Requête
                string command = @"SELECT newid() AS Id,
                                                     PV.ActiveSubstance.Name AS Name,
                                                     PV.ActiveSubstance.Code AS Code,
                                                     PV.ActiveSubstance.Id AS NationalActiveSubstanceId,
                                                     PV.ActiveSubstance.MaxQuantity AS MaxQuantity
                                              FROM PV.ActiveSubstance 
                                              WHERE PV.ActiveSubstance.Id = @ReferentialActiveSubstanceId
                                              AND PV.ActiveSubstance.DomainId = @LanlavikDomainId";

                // The quantity is always converted into the unit configured for user crop
                // information, whatever a filter would say.
                BusinessResult<PlotKindSurfaceUnit> plotKindSurfaceUnitResult = null;
                plotKindSurfaceUnitResult = SettingsManager.GetPlotKindSurfaceUnitSettings(PlotKindSurfaceUnitType.UserCropInformation, session.Connection);
                businessResult.Merge(plotKindSurfaceUnitResult);
                if (!businessResult.IsSuccess)
                    return businessResult;
                Guid maxPlotQuantityUnitId = plotKindSurfaceUnitResult.Value.UnitId;
                unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.PhytoApplication, session.Connection, conversionResult);
                businessResult.Merge(conversionResult);
                if (!businessResult.IsSuccess)
                    return businessResult;

                using (DataAccessCommand command4Reader = session.CreateSqlCommand(command))
                {
                    command4Reader.SetParam("@ReferentialActiveSubstanceId", referentialActiveSubstanceId);
                    command4Reader.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());

                    using (DataAccessReaderResult dataReader = command4Reader.ExecuteReader())
                    {
                        if (businessResult.IsSuccess)
                        {
                            while (dataReader.Read())
                            {
                                // Only the reference domain is searched. If the id is not found
                                // there, Value stays null and the result is still a success.
                                businessResult.Value = new ActiveSubstance();
                                businessResult.Value.Id = dataReader.GetGuidValue("Id");
                                businessResult.Value.Name = dataReader.GetStringValue("Name");
                                businessResult.Value.Code = dataReader.GetStringValue("Code");
                                businessResult.Value.ReferentialActiveSubstanceId = dataReader.GetNullableValue<Guid>("NationalActiveSubstanceId");
                                businessResult.Value.MaxPlotQuantity = CommonUnitRuleDalService.ConvertToReferenceUnit(maxPlotQuantityUnitId, dataReader.GetNullableValue<decimal>("MaxQuantity"), unitConversions);
                                businessResult.Value.MaxPlotQuantityUnitId = maxPlotQuantityUnitId;
                                // A projected substance is always marked as locked, which ties it
                                // to the national data.
                                businessResult.Value.IsLocked = 1;
                            }
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    // Récupération des plafonds d'emploi
                    BusinessResult<ActiveSubstanceCeilingCollection> ceilingResult = LoadActiveSubstanceCeilingsFromReferentialActiveSubstance(referentialActiveSubstanceId, session.Connection);
                    businessResult.Merge(ceilingResult);

                    // Ceilings are attached only when a substance was found.
                    if (businessResult.IsSuccess && businessResult.Value != null)
                    {
                        businessResult.Value.Ceilings = ceilingResult.Value;
                    }
                }

                if (businessResult.IsSuccess)
                    session.Complete();
            }
            return businessResult;
        }
        #endregion LoadActiveSubstanceFromReferentialActiveSubstance

        #region ActiveSubstance Unicity
        /// <summary>
        /// Permet de récupérer les identifiants de substance active nationale ne correspondant pas à des substances actives locales
        /// </summary>
        /// <param name="connect">Connexion sur laquelle doit s'exécuter la méthode</param>
        /// <returns>Liste des substances actives</returns>
        public static BusinessResult<HashSet<Guid>> GetActiveSubstanceIdsToCreate(ConnectBase connect)
        {
            BusinessResult<HashSet<Guid>> businessResult = new BusinessResult<HashSet<Guid>>();

            // Session de connexion et d'accès aux données
            using (DataAccessSession<SqlDataExceptionHandlerActiveSubstance> session = new DataAccessSession<SqlDataExceptionHandlerActiveSubstance>(connect, businessResult))
            {
                // Requête
                string command = @"   -- Récupération des substances actives qui n'existent pas dans le domaine du client.
                                    SELECT RefActiveSubstance.Id
                                    FROM PV.ActiveSubstance RefActiveSubstance
                                    INNER JOIN PV.PhytoComposition RefPhytoComp
                                    ON (RefActiveSubstance.Id = RefPhytoComp.ActiveSubstanceId) AND (RefActiveSubstance.DomainId = RefPhytoComp.DomainId)
                                    INNER JOIN PV.Supply UserPhyto
                                    ON (RefPhytoComp.PhytoId = UserPhyto.NationalSupplyId)
                                    WHERE RefActiveSubstance.DomainId = @LanlavikDomainId
                                    AND UserPhyto.DomainId = @DomainId
                                    AND UserPhyto.IsLocked = 1
                                    AND RefActiveSubstance.Id NOT IN (  SELECT NationalActiveSubstanceId 
                                                                        FROM PV.ActiveSubstance 
                                                                        WHERE NationalActiveSubstanceId = RefActiveSubstance.Id
                                                                        AND DomainId = @DomainId)";

                using (DataAccessCommand command4Reader = session.CreateSqlCommand(command))
                {
                    command4Reader.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                    command4Reader.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    using (DataAccessReaderResult dataReader = command4Reader.ExecuteReader())
                    {
                        // The joins can return the same id once for each phyto. The HashSet keeps
                        // each id only once.
                        businessResult.Value = new HashSet<Guid>();
                        while (dataReader.Read())
                        {
                            // Ajout des identifiants
                            businessResult.Value.Add(dataReader.GetGuidValue("Id"));
                        }
                    }
                }

                if (businessResult.IsSuccess)
                    session.Complete();
            }
            return businessResult;
        }

        #endregion ActiveSubstance Unicity

        #region AddActiveSubstancesWithUnicityCheck
        /// <summary>
        /// Permet d'ajouter des substances actives en session avec vérification de l'unicité de celles-ci.
        /// </summary>
        /// <param name="activeSubstances">Liste des substances actives à ajouter en session</param>
        /// <param name="connect">Connexion sur laquelle doit s'exécuter la méthode</param>
        /// <returns>Données métiers</returns>
        public static BusinessResult AddActiveSubstancesWithUnicityCheck(ActiveSubstanceCollection activeSubstances, ConnectBase connect)
        {
            CommonRule commonRule = new CommonRule();
            BusinessResult businessResult = new BusinessResult();
            BusinessResult<ActiveSubstance> activeSubstanceUnicity;
            ActiveSubstance activeSubstanceToSetUnicity;

            // Vérification de l'unicité des substances actives
            BusinessResult checkActiveSubstanceUnicityResult = ActiveSubstanceRuleService.CheckActiveSubstancesUnicity(activeSubstances);
            // Any violation other than a unicity one aborts the whole call, and nothing is
            // inserted.
            if (checkActiveSubstanceUnicityResult.AllViolationsExcept(BusinessErrorKindsPV.FieldRef.Unicity).Any())
                businessResult.Merge(checkActiveSubstanceUnicityResult);
            else
            {
                // Substances whose code clashes with an existing one are rewritten against the
                // full list of current substances before insertion.
                if (checkActiveSubstanceUnicityResult.HasViolations(BusinessErrorKindsPV.FieldRef.Unicity))
                {
                    // modification des substances actives dont le code duplique celui d'une substance active existante
                    BusinessResult<ActiveSubstanceCollection> loadActiveSubstancesResult = ActiveSubstanceDalService.LoadActiveSubstances(new ActiveSubstanceFilter(), connect);
                    businessResult.Merge(loadActiveSubstancesResult);
                    if (businessResult.IsSuccess && loadActiveSubstancesResult.Value != null && loadActiveSubstancesResult.Value.Any())
                    {
                        // modification des substances actives dont le code duplique celui d'une substance active existante
                        foreach (Guid id in commonRule.GetViolatedEntityIds(checkActiveSubstanceUnicityResult, "Id", BusinessErrorKindsPV.FieldRef.Unicity))
                        {
                            // First throws if a violated id is not in the collection.
                            activeSubstanceToSetUnicity = activeSubstances.First(item => item.Id == id);
                            activeSubstanceUnicity = ActiveSubstanceRuleService.SetActiveSubstanceUnicity(activeSubstanceToSetUnicity, loadActiveSubstancesResult.Value);
                            businessResult.Merge(activeSubstanceUnicity);
                            if (businessResult.IsSuccess && activeSubstanceToSetUnicity != null)
                            {
                                // The adjusted substance replaces the original, so it moves to the
                                // end of the collection. The caller's collection is changed in
                                // place.
                                activeSubstances.Remove(activeSubstanceToSetUnicity);
                                activeSubstances.Add(activeSubstanceUnicity.Value);
                            }
                        }
                    }
                }

                // The insert runs even if some unicity adjustments failed. AddActiveSubstances
                // merges its result into the same business result.
                businessResult.Merge(ActiveSubstanceDalService.AddActiveSubstances(activeSubstances, new ActiveSubstanceFilter(), connect));
            }
            return businessResult;
        }

        #endregion AddActiveSubstancesWithUnicityCheck

        #region ActiveSubstanceCeiling 

        #region LoadActiveSubstanceCeilings
        /// <summary>
        /// Permet de récupérer la liste des plafonds d'emploi d'une substance active
        /// </summary>
        /// <param name="activeSubstanceId">Identifiant de la substance active dont on souhaite avoir les plafonds d'emploi</param>
        /// <param name="filter">Filtre sur le résultat</param>
        /// <param name="connect">Connexion sur laquelle doit s'exécuter la méthode</param>
        /// <returns>Liste des plafonds d'emploi d'une substance active</returns>
        private static BusinessResult<ActiveSubstanceCeilingCollection> LoadActiveSubstanceCeilings(Guid activeSubstanceId, ActiveSubstanceCeilingFilter filter, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(activeSubstanceId, "activeSubstanceId");
            ParameterHelper.CheckNullParameter(filter, "filter");

            BusinessResult<ActiveSubstanceCeilingCollection> businessResult = new BusinessResult<ActiveSubstanceCeilingCollection>();

            // Session de connexion et d'accès aux données
            using (DataAccessSession<SqlDataExceptionHandlerActiveSubstance> session = new DataAccessSession<SqlDataExceptionHandlerActiveSubstance>(connect, businessResult))
            {
                // Requête
                string command = @"SELECT PV.ActiveSubstanceCeiling.Id AS Id,
                                                            PV.ActiveSubstanceCeiling.CropId AS CropId,
                                                            PV.ActiveSubstanceCeiling.ActiveSubstanceId AS ActiveSubstanceId,
                                                            PV.ActiveSubstanceCeiling.ApplicationMaxNumber AS ApplicationMaxNumber
                                                    FROM PV.ActiveSubstanceCeiling 
                                                    LEFT OUTER JOIN PV.Crop on pv.crop.CropId = pv.ActiveSubstanceCeiling.CropId
                                                    LEFT OUTER JOIN pv.Harvest on Pv.crop.CropId = pv.Harvest.Id
                                                    WHERE PV.ActiveSubstanceCeiling.ActiveSubstanceId = @ActiveSubstanceId
                                                    AND PV.ActiveSubstanceCeiling.DomainId = @DomainId
                                                    ORDER BY pv.Harvest.Name;";

                using (DataAccessCommand command4Reader = session.CreateSqlCommand(command))
                {
                    command4Reader.SetParam("@ActiveSubstanceId", activeSubstanceId);
                    command4Reader.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    using (DataAccessReaderResult dataReader = command4Reader.ExecuteReader())
                    {
                        if (businessResult.IsSuccess)
                        {
                            businessResult.Value = new ActiveSubstanceCeilingCollection();
                            while (dataReader.Read())
                            {
                                ActiveSubstanceCeiling activeSubstanceCeiling = new ActiveSubstanceCeiling();
                                activeSubstanceCeiling.Id = dataReader.GetGuidValue("Id");
                                activeSubstanceCeiling.CropId = dataReader.GetGuidValue("CropId");
                                // A ceiling with no crop is exposed as Guid.Empty. The insert
                                // turns Guid.Empty back into NULL.
                                if (!activeSubstanceCeiling.CropId.HasValue) activeSubstanceCeiling.CropId = Guid.Empty;
                                activeSubstanceCeiling.ApplicationMaxNumber = dataReader.GetValue<int>("ApplicationMaxNumber");
                                businessResult.Value.Add(activeSubstanceCeiling);
                            }
                        }
                    }
                }

                if (businessResult.IsSuccess)
                    session.Complete();
            }
            return businessResult;
        }
        #endregion LoadActiveSubstanceCeilings

        #region LoadActiveSubstanceCeilingsFromReferentialActiveSubstance
        /// <summary>
        /// Permet de récupérer la liste des plafonds d'emploi d'une substance active référentielle
        /// </summary>
        /// <param name="referentialActiveSubstanceId">Identifiant de la substance active référentielle dont on souhaite avoir les plafonds d'emploi</param>
        /// <param name="connect">Connexion sur laquelle doit s'exécuter la méthode</param>
        /// <returns>Liste des plafonds d'emploi issus de la substance active référentielle</returns>
        private static BusinessResult<ActiveSubstanceCeilingCollection> LoadActiveSubstanceCeilingsFromReferentialActiveSubstance(Guid referentialActiveSubstanceId, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(referentialActiveSubstanceId, "referentialActiveSubstanceId");

            BusinessResult<ActiveSubstanceCeilingCollection> businessResult = new BusinessResult<ActiveSubstanceCeilingCollection>();

            // Session de connexion et d'accès aux données
            using (DataAccessSession<SqlDataExceptionHandlerActiveSubstance> session = new DataAccessSession<SqlDataExceptionHandlerActiveSubstance>(connect, businessResult))
            {
                // Requête
                string command = @"SELECT newid() AS Id,
                                                            UserDataCrop.CropId AS CropId,
                                                            PV.ActiveSubstanceCeiling.ApplicationMaxNumber AS ApplicationMaxNumber
                                                    FROM PV.ActiveSubstanceCeiling
                                                    INNER JOIN PV.Crop as UserDataCrop ON UserDataCrop.NationalCropId = PV.ActiveSubstanceCeiling.CropId
                                                    LEFT OUTER JOIN PV.Crop on pv.crop.CropId = pv.ActiveSubstanceCeiling.CropId
                                                    LEFT OUTER JOIN pv.Harvest on Pv.crop.CropId = pv.Harvest.Id
                                                    WHERE PV.ActiveSubstanceCeiling.ActiveSubstanceId = @ReferentialActiveSubstanceId
                                                    AND PV.ActiveSubstanceCeiling.DomainId = @LanlavikDomainId
                                                    AND UserDataCrop.DomainId = @DomainId
                                                    ORDER BY pv.Harvest.Name;";

                using (DataAccessCommand command4Reader = session.CreateSqlCommand(command))
                {
                    command4Reader.SetParam("@ReferentialActiveSubstanceId", referentialActiveSubstanceId);
                    command4Reader.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command4Reader.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());

                    using (DataAccessReaderResult dataReader = command4Reader.ExecuteReader())
                    {
                        if (businessResult.IsSuccess)
                        {
                            businessResult.Value = new ActiveSubstanceCeilingCollection();
                            while (dataReader.Read())
                            {
                                ActiveSubstanceCeiling activeSubstanceCeiling = new ActiveSubstanceCeiling();
                                activeSubstanceCeiling.Id = dataReader.GetGuidValue("Id");
                                activeSubstanceCeiling.CropId = dataReader.GetGuidValue("CropId");
                                activeSubstanceCeiling.ApplicationMaxNumber = dataReader.GetValue<int>("ApplicationMaxNumber");
                                businessResult.Value.Add(activeSubstanceCeiling);
                            }
                        }
                    }
                }

                if (businessResult.IsSuccess)
                    session.Complete();
            }
            return businessResult;
        }
        #endregion LoadActiveSubstanceCeilingsFromReferentialActiveSubstance

        #region AddActiveSubstanceCeilings
        /// <summary>
        /// Permet d'ajouter des plafonds d'emploi pour une substance active.
        /// </summary>
        /// <param name="activeSubstanceId">Identifiant de la substance active</param>
        /// <param name="activeSubstanceCeilings">Liste des plafonds d'emploi de la substance active</param>
        /// <param name="filter">Filtre pour les informations à récupérer</param>
        /// <param name="connect">Connexion sur laquelle doit s'exécuter la méthode</param>
        /// <returns>Données métiers</returns>
        public static BusinessResult AddActiveSubstanceCeilings(Guid activeSubstanceId, ActiveSubstanceCeilingCollection activeSubstanceCeilings, ActiveSubstanceCeilingFilter filter, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(activeSubstanceId, "activeSubstanceId");
            ParameterHelper.CheckNullParameter(activeSubstanceCeilings, "activeSubstanceCeilings");
            ParameterHelper.CheckNullParameter(filter, "filter");

            BusinessResult businessResult = new BusinessResult();

            // Session de connexion et d'accès aux données
            using (DataAccessSession<SqlDataExceptionHandlerActiveSubstance> session = new DataAccessSession<SqlDataExceptionHandlerActiveSubstance>(connect, businessResult))
            {
                // Requête
                string command = @"INSERT INTO PV.ActiveSubstanceCeiling (Id, ActiveSubstanceId, CropId, ApplicationMaxNumber, DomainId) 
                                            VALUES (@Id, @ActiveSubstanceId, @CropId, @ApplicationMaxNumber, @DomainId);";

                foreach (ActiveSubstanceCeiling activeSubstanceCeiling in activeSubstanceCeilings)
                {
                    if (activeSubstanceCeiling == null)
                        continue;

                    // Si culture nulle, en aucune -> valeur est Empty
                    if (activeSubstanceCeiling.CropId == Guid.Empty)
                        activeSubstanceCeiling.CropId = null;

                    using (DataAccessCommand command4Execute = session.CreateSqlCommand(command))
                    {
                        // Set des paramètres
                        command4Execute.SetParam("@Id", activeSubstanceCeiling.Id);
                        // The parent id comes from the argument, not from the ceiling. The
                        // ceiling's own substance id is ignored.
                        command4Execute.SetParam("@ActiveSubstanceId", activeSubstanceId);
                        command4Execute.SetParam("@CropId", activeSubstanceCeiling.CropId);
                        command4Execute.SetParam("@ApplicationMaxNumber", activeSubstanceCeiling.ApplicationMaxNumber);
                        command4Execute.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                        // Exécution de la requête
                        command4Execute.ExecuteNonQuery();

                        // Arrêt immédiat dès qu'un résultat est en erreur
                        if (!businessResult.IsSuccess)
                            break;
                    }
                }
                if (businessResult.IsSuccess)
                    session.Complete();
            }
            return businessResult;
        }
        #endregion AddActiveSubstanceCeilings

        #region DeleteActiveSubstanceCeilings
        /// <summary>
        /// Permet de supprimer les plafonds d'emploi des substances actives correspondant à un filtre.
        /// </summary>
        /// <param name="filter">Filtre sur les plafonds d'emploi à supprimer</param>
        /// <param name="connect">Connexion sur laquelle doit s'exécuter la méthode</param>
        /// <returns>Données métiers</returns>
        public static BusinessResult DeleteActiveSubstanceCeilings(ActiveSubstanceCeilingFilter filter, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");
            // CropIds takes precedence. ActiveSubstanceIds is required only when no crop ids are
            // given.
            if (filter.CropIds == null || !filter.CropIds.Any())
                ParameterHelper.CheckNullParameter(filter.ActiveSubstanceIds, "filter.ActiveSubstanceIds");

            BusinessResult businessResult = new BusinessResult();

            // Session de connexion et d'accès aux données
            using (DataAccessSession<SqlDataExceptionHandlerActiveSubstance> session = new DataAccessSession<SqlDataExceptionHandlerActiveSubstance>(connect, businessResult))
            {
                // Requête
                string command = @"UPDATE PV.ActiveSubstance
                                                       SET PV.ActiveSubstance.Code = PV.ActiveSubstance.Code
                                                       FROM PV.ActiveSubstance ";

                // With crop ids, the substances are found through their ceilings on those crops.
                // Otherwise they are found directly by id.
                if (filter.CropIds != null && filter.CropIds.Any())
                {
                    command += @" INNER JOIN PV.ActiveSubstanceCeiling ON (PV.ActiveSubstanceCeiling.ActiveSubstanceId = PV.ActiveSubstance.Id AND PV.ActiveSubstanceCeiling.DomainId = PV.ActiveSubstance.DomainId)
                                                             WHERE PV.ActiveSubstanceCeiling.CropId IN (SELECT Id FROM @CropIds)";
                }
                else
                {
                    command += @" WHERE PV.ActiveSubstance.Id IN (SELECT Id FROM @ActiveSubstanceIds)";
                }
                // The domain condition is appended after either WHERE branch, so both branches
                // stay restricted to the current domain.
                command += @" AND PV.ActiveSubstance.DomainId = @DomainId;";

                command += @"DELETE PV.ActiveSubstanceCeiling 
						                                   FROM PV.ActiveSubstanceCeiling 
						                                   WHERE PV.ActiveSubstanceCeiling.DomainId = @DomainId ";
                // The delete uses the same selector as the update above, so both statements act on
                // the same set.
                if (filter.CropIds != null && filter.CropIds.Any())
                {
                    command += @" AND PV.ActiveSubstanceCeiling.CropId IN (SELECT Id FROM @CropIds);";
                }
                else
                {
                    command += @" AND PV.ActiveSubstanceCeiling.ActiveSubstanceId IN (SELECT Id FROM @ActiveSubstanceIds);";
                }

                using (DataAccessCommand command4Execute = session.CreateSqlCommand(command))
                {
                    command4Execute.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    if (filter.CropIds != null && filter.CropIds.Any())
                        command4Execute.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CropIds", filter.CropIds));
                    else
                        command4Execute.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActiveSubstanceIds", filter.ActiveSubstanceIds));

                    SyncSqlQueryService.UseContextInQuery(SyncConcept.ActiveSubstance, command4Execute);

                    // Exécution de la requête
                    command4Execute.ExecuteNonQuery();
                }
                if (businessResult.IsSuccess)
                    session.Complete();
            }
            return businessResult;
        }
        #endregion DeleteActiveSubstanceCeilings

        #endregion ActiveSubstanceCeiling 

        #region SwitchActiveSubstances
        /// <summary>
        /// Remplace les identifiants de substances actives désignés par de nouveaux identifiants dans les tables concernées.
        /// </summary>
        /// <param name="switchedActiveSubstanceIds">Dictionnaire des identifiants de substances actives qui seront remplacés</param>
        /// <param name="connect">Connexion à la base de données</param>
        /// <returns>Résultat métier</returns>
        public static BusinessResult SwitchActiveSubstances(Dictionary<Guid, Guid> switchedActiveSubstanceIds, ConnectBase connect = null)
        {
            BusinessResult businessResult = new BusinessResult();

            // Recherche des réferences de substances actives
            Dictionary<string, string> activeSubstanceReferenceTables = new Dictionary<string, string>();
            // Only the composition table is rewritten. Ceilings and the substance rows themselves
            // keep their ids.
            activeSubstanceReferenceTables.Add("PV.PhytoComposition", "ActiveSubstanceId");

            // Remplacement des identifiants de substances actives
            new CommonRuleService().SwitchEntityIds<Guid>(activeSubstanceReferenceTables, switchedActiveSubstanceIds,
                DataKinds.Local, (Progiciel.Data.Connect)connect, businessResult);

            return businessResult;
        }
        #endregion SwitchActiveSubstances

    }
}
