/*
 * Prunes plots whose crop and variety are not linked in the database, looks up supply ids by code
 * across the current and Lanlavik domains, validates and stores added or updated Phyto entities,
 * and rewrites safety phrases and toxicities for batches of phytos. ImportSafetyPhrases and
 * ImportToxicities each return the id of the last phyto of their batch. A later call takes that id
 * back as lastPhytoIdImported and leaves it out of its delete. The crop check and the code lookups
 * each open their own Connect inside a transaction scope. The only state shared between methods is
 * the domain context read through ServiceContext and the Lanlavik domain id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.Data.MWC;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Supply.Phyto;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.List;
using Microsoft.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.ServiceModel;
using ServiceContext = Lanlavik.Progiciel.ServiceModel.ServiceContext;

namespace Lanlavik.PV.Core.Import
{
    using Plot = Lanlavik.PV.Common.Parcels.Plot.Plot;
    public partial class ImportService : ServiceBase, IImportService
    {
        #region -CheckLinkBetweenCropAndVariety

        /// <summary>
        /// Vérifie les liens entre les cultures et les variétés définies pour des parcelles.
        /// </summary>
        /// <param name="plots">Liste des parcelles</param>
        /// <param name="br">Rapport de types d'erreurs</param>
        public void CheckLinkBetweenCropAndVariety(List<Plot> plots, out BusinessResult br)
        {
            // Only the list itself is checked; every plot's PlotCrop is read in the filters below,
            // and PlotDescription is read when a plot fails.
            ParameterHelper.CheckNullParameter(plots, "plots");

            // br gathers one generic message per failing plot, followed by whatever detail the
            // private check reported for it.
            br = new BusinessResult();

            //Parcelle courante - culture principale
            foreach (Plot mp in plots.Where<Plot>(item => item.PlotCrop.PVPlotKindId == (int)LookupPlotKind.Current && item.PlotCrop.VarietyId.HasValue).ToList())
            {
                // The first loop handles current plots only, over a ToList copy so the removals
                // below do not disturb the enumeration. The Where already requires
                // VarietyId.HasValue; these tests additionally skip ids that
                // GuidHelper.IsNullOrEmpty flags.
                if (mp.PlotCrop.CropId.HasValue && !GuidHelper.IsNullOrEmpty(mp.PlotCrop.CropId))
                {
                    if (mp.PlotCrop.VarietyId.HasValue && !GuidHelper.IsNullOrEmpty(mp.PlotCrop.VarietyId))
                    {
                        BusinessResult localBr;
                        // Calls the private overload, which runs one query per plot; a SQL error
                        // also makes it return false, with the error detail in localBr.
                        if (!this.CheckLinkBetweenCropAndVariety(mp.PlotCrop.CropId.Value, mp.PlotCrop.VarietyId.Value, out localBr))
                        {
                            // A failing current plot is dropped together with every plot whose
                            // MainPlotId points to it. Example: current plot P with previous plot
                            // Q where Q.PlotCrop.MainPlotId == P.Id; both leave the list, so the
                            // second loop never sees Q and only P is reported.
                            plots.Remove(mp);
                            plots.RemoveAll(item => item.PlotCrop.MainPlotId == mp.Id);

                            // The message is the plot name followed by a resource text chosen for
                            // a current plot; the previous and next cases below use their own
                            // resource keys.
                            br.AddError(BusinessErrorKindsPV.EntityRef.NotExistError, mp.PlotDescription.Name + " " + ResourcesString.GetString("Core.Import.%Activity%.WizardImportForm.LogPlotVarietyHarvestMain"));

                            if (localBr.HasViolations())
                            {
                                br.Merge(localBr);
                            }
                        }
                    }
                }
            }

            //Parcelle précédente et suivante
            foreach (Plot mp in plots.Where(item => item.PlotCrop.PVPlotKindId != (int)LookupPlotKind.Current && item.PlotCrop.VarietyId.HasValue).ToList())
            {
                // The second loop runs on the list left after the removals above, so it only
                // covers plots not attached to a rejected current plot. Unlike the first loop it
                // only reports: failing plots stay in the list.
                if (mp.PlotCrop.CropId.HasValue && !GuidHelper.IsNullOrEmpty(mp.PlotCrop.CropId))
                {
                    if (mp.PlotCrop.VarietyId.HasValue && !GuidHelper.IsNullOrEmpty(mp.PlotCrop.VarietyId))
                    {
                        BusinessResult localBr;
                        if (!this.CheckLinkBetweenCropAndVariety(mp.PlotCrop.CropId.Value, mp.PlotCrop.VarietyId.Value, out localBr))
                        {
                            // A kind other than Previous or Next gets no message of its own here,
                            // though the detail from localBr is still merged below.
                            if (mp.PlotCrop.PVPlotKindId == (int)LookupPlotKind.Previous)
                            {
                                br.AddError(BusinessErrorKindsPV.EntityRef.NotExistError,
                                    mp.PlotDescription.Name + " " + ResourcesString.GetString("Core.Import.%Activity%.WizardImportForm.LogPlotVarietyHarvestPrevious"));
                            }
                            else if (mp.PlotCrop.PVPlotKindId == (int)LookupPlotKind.Next)
                            {
                                br.AddError(BusinessErrorKindsPV.EntityRef.NotExistError,
                                    mp.PlotDescription.Name + " " + ResourcesString.GetString("Core.Import.%Activity%.WizardImportForm.LogPlotVarietyHarvestNext"));
                            }

                            if (localBr.HasViolations())
                            {
                                br.Merge(localBr);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Vérifie les liens entre une culture et une variété.
        /// </summary>
        /// <param name="cropId">Identifiant de la culture.</param>
        /// <param name="varietyId">Identifiant de la variété.</param>
        /// <param name="br">Rapport de types d'erreurs.</param>
        private bool CheckLinkBetweenCropAndVariety(Guid cropId, Guid varietyId, out BusinessResult br)
        {
            // br is always a fresh report; it stays empty unless the SQL handler records an error.
            br = new BusinessResult();
            // result is only set once ExecuteScalar returns, so every failure path leaves it at 0
            // and the method returns false.
            int result = 0;

            // Returns a single row holding 1 or 0. It yields 1 only when the variety is a harvest
            // of the same botanical species as the crop, both in the current domain, and that
            // species belongs to the Lanlavik domain.
            const string query = @"IF EXISTS 
                                (   SELECT HarvestCrop.Id 
                                    FROM PV.Harvest AS HarvestCrop
                                    INNER JOIN PV_System.BotanicalSpecies ON (PV_System.BotanicalSpecies.Id = HarvestCrop.BotanicalSpeciesId)
                                    INNER JOIN PV.Harvest AS HarvestVariety ON (HarvestVariety.BotanicalSpeciesId = PV_System.BotanicalSpecies.Id AND HarvestVariety.DomainId = HarvestCrop.DomainId)
                                    INNER JOIN PV.Variety ON (PV.Variety.VarietyId = HarvestVariety.Id AND PV.Variety.DomainId = HarvestCrop.DomainId)
                                    WHERE PV.Variety.VarietyId = @VarietyId 
                                    AND HarvestCrop.Id = @CropId
                                    AND HarvestCrop.DomainId = @DomainId
                                    AND PV_System.BotanicalSpecies.DomainId = @LanlavikDomainId
                                    
                                )
                                SELECT 1	  
                            ELSE
                                SELECT 0";


            // TransactionScopeOption.Required lets the query join a transaction already in
            // progress rather than start a separate one.
            using (var ts = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.Required))
            {
                using (var connect = new Connect())
                {
                    try
                    {
                        connect.Open();

                        using (var cmd = connect.CreateSqlCommand(query))
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            // The Lanlavik domain id only constrains the botanical species; the
                            // crop harvest, the variety harvest and the variety are all tied to
                            // @DomainId.
                            cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@VarietyId", varietyId));
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", cropId));

                            // The query always yields exactly one row holding an int literal, so
                            // the direct cast to int holds.
                            result = (int)cmd.ExecuteScalar();
                        }
                    }
                    catch (SqlException ex)
                    {
                        // The handler writes the SQL error into br; returning from inside the
                        // using blocks disposes the scope without calling Complete.
                        new SqlDataExceptionHandlerVariety().Analyze(ex, br);
                        return result != 0;
                    }
                }
                // Reached only when no SqlException occurred; any other exception propagates out
                // of the method.
                ts.Complete();
            }

            return result != 0;
        }

        #endregion


        #region -Importation
        #region -Get phytos keys

        /// <summary>
        /// Looks up supply ids for many codes in one query and returns a map from each code found
        /// to its ids; codes with no row are absent. Example: codes {"X","Y"} where X exists in
        /// both the current and Lanlavik domains and Y nowhere gives {"X": [id1, id2]}.
        /// </summary>
        public Dictionary<string, List<Guid>> FindPhytoIdsFromCodeAMMs(List<string> codes, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(codes, "Codes");

            Dictionary<string, List<Guid>> result = new Dictionary<string, List<Guid>>();
            businessResult = new BusinessResult();

            // Codes are matched in both the current domain and the Lanlavik domain, so one code can
            // return several ids.
            const string query = @"SELECT PV.Supply.Code as Code , PV.Supply.Id as Id FROM PV.Supply 
            WHERE (DomainId = @DomainId Or DomainId= @LanlavikDomainId) AND PV.Supply.Code IN(SELECT code FROM @CodeAMMs) ORDER BY Code;";

            // RequiresNew runs this read in its own transaction, apart from any transaction the
            // caller has open.
            using (var ts = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (var connect = new Connect())
                {
                    try
                    {
                        connect.Open();

                        using (SqlCommand cmd = connect.CreateSqlCommand(query))
                        {
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                            cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                            // The whole list travels as one table-valued parameter, so the query
                            // text is the same whatever the number of codes.
                            cmd.Parameters.Add(SqlQueryService.CreateStringTableParameter("@CodeAMMs", codes));

                            using (SqlDataReader reader = cmd.ExecuteReader())
                            {
                                string codeAMM = string.Empty;
                                while (reader.Read())
                                {
                                    // Récupèration CodeAMM, Id
                                    codeAMM = SqlQueryService.GetStringFromDataReader(reader, "Code");
                                    Guid id = SqlQueryService.GetGuidFromDataReader(reader, "Id");

                                    // Ajout d'une cléf dans le dictionnaire (CodeAMM, sllist d'Id)
                                    if (!result.ContainsKey(codeAMM))
                                    {
                                        // The first row for a code creates its list and later rows
                                        // append to it; ORDER BY keeps rows of one code together,
                                        // though the dictionary works in any order.
                                        result.Add(codeAMM, new List<Guid> { id });
                                    }
                                    else
                                    {
                                        // Ajout Id dans la list de phytos
                                        result[codeAMM].Add(id);
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        // On a SQL error the entries read so far are kept and returned alongside
                        // the error in businessResult, and the scope is still completed below.
                        new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);
                    }
                }
                ts.Complete();
            }
            return result;
        }

        /// <summary>
        /// Single-code form of the lookup above: returns every id whose Code equals code in the
        /// current or Lanlavik domain, and an empty list when none match.
        /// </summary>
        public List<Guid> FindPhytoIdsFromCodeAMM(string code, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(code, "Code");

            List<Guid> result = new List<Guid>();
            businessResult = new BusinessResult();

            const string query = @"SELECT Id FROM PV.Supply WHERE (DomainId = @DomainId Or DomainId= @LanlavikDomainId) AND PV.Supply.Code = @CodeAMM;";

            using (var ts = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (var connect = new Connect())
                {
                    try
                    {
                        connect.Open();

                        using (SqlCommand cmd = connect.CreateSqlCommand(query))
                        {
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                            cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                            cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@CodeAMM", code, false));

                            using (SqlDataReader reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // Récupèration Id
                                    result.Add(SqlQueryService.GetGuidFromDataReader(reader, "Id"));
                                }
                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        // As in the batch lookup, a SQL error still returns the ids read so far,
                        // with the error in businessResult.
                        new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);
                    }
                }
                ts.Complete();
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Stores updates first, then additions, one phyto per DAL call so each gets its own
        /// report. reallyImported counts the phytos whose own report has no violations, and every
        /// per-phyto report is merged into businessResult.
        /// </summary>
        public void ImportPhytos(List<Phyto> addedEntities, List<Phyto> updatedEntities, out int reallyImported, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            PhytoDalService phytoDalService = new PhytoDalService();
            PhytoCollection phytos;
            BusinessResult localBr;
            BusinessResult br;
            PhytoRuleService objPhytoRuleBase = new PhytoRuleService();
            // Compared with the Lanlavik domain below to decide whether an added phyto may get a
            // default use.
            int currentDomainId = ServiceContext.Current.DomainId;
            // This replaces the businessResult created just above, so any error from loading the
            // Lanlavik domain goes into the final report.
            int lanlavikDomainId = PVContextService.GetLanlavikDomain(out businessResult);

            reallyImported = 0;
            // Supply kinds are loaded at most once per call, on the first added phyto that passes
            // the rules and names a kind, and the list is reused afterwards.
            LookupSupplyKindCollection supplyKindList = null;

            if (updatedEntities != null && updatedEntities.Count > 0)
            {
                foreach (Phyto phytoToUpdate in updatedEntities)
                {
                    // CheckPhyto gates the write; a phyto that fails it is not counted and only
                    // its rule errors are merged.
                    br = objPhytoRuleBase.CheckPhyto(phytoToUpdate);

                    if (!br.HasViolations())
                    {
                        phytos = new PhytoCollection { phytoToUpdate };
                        // The update is sent as a one-item collection with
                        // PhytoInfoLevels.General, and its report replaces br.
                        br = phytoDalService.UpdatePhytos(phytos, new PhytoFilter() { PhytoInfoLevels = PhytoInfoLevels.General });
                    }

                    if (!br.HasViolations())
                    {
                        reallyImported++;
                    }

                    businessResult.Merge(br);
                }
            }

            if (addedEntities != null && addedEntities.Count > 0)
            {
                foreach (Phyto phytoToAdd in addedEntities)
                {
                    localBr = objPhytoRuleBase.CheckPhyto(phytoToAdd);
                    if (!localBr.HasViolations())
                    {
                        // A SupplyKindId of 0 skips the kind lookup, so the phyto keeps the
                        // ImageId it came with.
                        if (phytoToAdd.SupplyDescription.SupplyKindId != 0)
                        {
                            if (supplyKindList == null)
                            {
                                LookupSupplyKindFilter lookupSupplyKindFilter = new LookupSupplyKindFilter();
                                lookupSupplyKindFilter.LoadingLevel = LoadingLevel.FULL;
                                lookupSupplyKindFilter.SupplyCategories = SupplyCategories.Phyto;
                                // The load writes its report into localBr, so a load error stops
                                // this phyto from being added.
                                supplyKindList = new LoadSupplyService().LoadSupplyKinds(lookupSupplyKindFilter, out localBr);
                            }

                            // Kinds are matched by Id; the matching kind's ImageId is copied onto
                            // the phyto before the insert.
                            LookupSupplyKind supplyKind = supplyKindList.FirstOrDefault(supplyKind => supplyKind.Id == phytoToAdd.SupplyDescription.SupplyKindId);
                            if (supplyKind != null)
                            {
                                phytoToAdd.SupplyDescription.ImageId = supplyKind.ImageId;
                            }
                            else
                            {
                                // An unknown kind becomes an error on localBr, which blocks the
                                // insert below for this phyto only.
                                localBr.AddError(BusinessErrorKindsPV.EntityRef.NotExistError,
                                    phytoToAdd.SupplyDescription.Name + "            " + ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.LogErrorSupplyKind"));
                            }
                        }
                        if (!localBr.HasViolations())
                        {
                            phytos = new PhytoCollection();
                            //Si la ligne de la table Domain n’appartient pas au domaine courant et n’est pas vérouillé
                            //Si une utilisation culturale est nécessaire, on l'ajoute
                            if (currentDomainId != lanlavikDomainId && phytoToAdd.SupplyDescription.IsLocked == 0)
                            {
                                // A default use is added only when the import runs outside the
                                // Lanlavik domain, the phyto has IsLocked == 0 and it has no
                                // ReferentialSupplyId. The defaults are reloaded for each such
                                // phyto.
                                if (!phytoToAdd.SupplyDescription.ReferentialSupplyId.HasValue)
                                {
                                    Guid denominatorUnitId;
                                    Guid phytoUseSupportId;
                                    Guid phytoUseTargetId;
                                    // The defaults are loaded into their own report, which is then
                                    // merged into the accumulated businessResult. Only a failure
                                    // while loading them prevents the default use.
                                    BusinessResult defaultsBr = GetPhytoUseDefaultValues(new BusinessResult(), out denominatorUnitId, out phytoUseSupportId, out phytoUseTargetId);
                                    businessResult.Merge(defaultsBr);
                                    if (defaultsBr.IsSuccess)
                                    {
                                        // CheckPhytoUseForImport receives the three default ids,
                                        // Guid.Empty for any that were not found. Its Value is
                                        // added to PhytoUses only when its result counts as
                                        // success.
                                        var res = PhytoRule.CheckPhytoUseForImport(phytoToAdd, denominatorUnitId, phytoUseSupportId, phytoUseTargetId);
                                        // These messages go into businessResult rather than
                                        // localBr, so a rejected default use blocks neither the
                                        // insert nor the count.
                                        businessResult.Merge(res);
                                        if (res.IsSuccess)
                                        {
                                            phytoToAdd.PhytoUses.Add(res.Value);
                                        }
                                    }
                                }
                            }
                            phytos.Add(phytoToAdd);
                            // localBr is replaced by the insert's report, which alone decides
                            // whether this phyto is counted.
                            localBr = phytoDalService.AddPhytos(phytos, new PhytoFilter());
                        }
                    }

                    if (!localBr.HasViolations())
                    {
                        reallyImported++;
                    }

                    businessResult.Merge(localBr);
                }
            }
        }

        /// <summary>
        /// Chargement des valeurs par défaut des données d'une utilisation produit
        /// </summary>
        /// <param name="businessResult">Rapport d'erreurs</param>
        /// <param name="denominatorUnitId">Identifiant de l'unité de la valeur utilisée en dénominateur si données manquantes</param>
        /// <param name="phytoUseSupportId">Identifiant du support de cible si données manquantes</param>
        /// <param name="phytoUseTargetId">Identifiant de la cible si données manquantes</param>
        private static BusinessResult GetPhytoUseDefaultValues(BusinessResult businessResult, out Guid denominatorUnitId, out Guid phytoUseSupportId, out Guid phytoUseTargetId)
        {
            LookupUnit lookupUnit = null;
            LookupPhytoUseSupport lookupPhytoUseSupport = null;
            LookupPhytoUseTarget lookupPhytoUseTarget = null;
            // Each out id starts as Guid.Empty and stays so when its item is missing, has an empty
            // Id, or its load fails.
            denominatorUnitId = Guid.Empty;
            phytoUseSupportId = Guid.Empty;
            phytoUseTargetId = Guid.Empty;

            // Chargement de l'unité "Ha"
            LoadListService loadListService = new LoadListService();
            LookupUnitFilter lookupUnitFilter = new LookupUnitFilter();
            lookupUnitFilter.LoadingLevel = LoadingLevel.FULL;
            LookupUnitCollection unitCollection = loadListService.LoadUnits(lookupUnitFilter, out var br);
            // Every load report is merged into the same businessResult, which is also the object
            // returned.
            businessResult.Merge(br);

            // IsSuccess is read on the accumulated report, so a failed unit load also stops the
            // support and target searches below, although those loads still run.
            if (businessResult.IsSuccess)
            {
                // The unit is matched on its Code against the string value of UnitCodes.Ha given
                // by EnumHelperPV.StringValueOf.
                lookupUnit = unitCollection.Find(item => item.Code == EnumHelperPV.StringValueOf(UnitCodes.Ha));
                if (lookupUnit != null && !GuidHelper.IsNullOrEmpty(lookupUnit.Id))
                {
                    denominatorUnitId = lookupUnit.Id;
                }
            }

            // Chargement du support de cible "Plante"
            LoadSupplyService loadSupplyService = new LoadSupplyService();
            LookupPhytoUseSupportFilter lookupPhytoUseSupportFilter = new LookupPhytoUseSupportFilter();
            lookupPhytoUseSupportFilter.LoadingLevel = LoadingLevel.FULL;
            LookupPhytoUseSupportCollection phytoUseSupportCollection = loadSupplyService.LoadPhytoUseSupports(lookupPhytoUseSupportFilter, out br);
            businessResult.Merge(br);

            if (businessResult.IsSuccess)
            {
                // Takes the first support whose kind is Plant.
                lookupPhytoUseSupport = phytoUseSupportCollection.Find(item => item.PhytoUseSupportKind == PhytoUseSupportKinds.Plant);
                if (lookupPhytoUseSupport != null && !GuidHelper.IsNullOrEmpty(lookupPhytoUseSupport.Id))
                {
                    phytoUseSupportId = lookupPhytoUseSupport.Id;
                }
            }

            // Chargement de la cible "Mauvaises herbes"
            loadSupplyService = new LoadSupplyService();
            LookupPhytoUseTargetFilter lookupPhytoUseTargetFilter = new LookupPhytoUseTargetFilter();
            lookupPhytoUseTargetFilter.LoadingLevel = LoadingLevel.FULL;
            LookupPhytoUseTargetCollection phytoUseTargetCollection = loadSupplyService.LoadPhytoUseTargets(lookupPhytoUseTargetFilter, out br);
            businessResult.Merge(br);

            if (businessResult.IsSuccess)
            {
                // Takes the first target whose kind is Weed.
                lookupPhytoUseTarget = phytoUseTargetCollection.Find(item => item.PhytoUseTargetKind == PhytoUseTargetKinds.Weed);
                if (lookupPhytoUseTarget != null && !GuidHelper.IsNullOrEmpty(lookupPhytoUseTarget.Id))
                {
                    phytoUseTargetId = lookupPhytoUseTarget.Id;
                }
            }

            // The caller passes a fresh report, so the returned object holds only the messages
            // from these three loads.
            return businessResult;
        }

        /// <summary>
        /// Rewrites safety phrases for one batch of phytos inside a single RequiresNew transaction,
        /// committed only if no step reported a violation. It returns the id of the batch's last
        /// phyto, or the incoming lastPhytoIdImported when no last id was set.
        /// </summary>
        public Guid ImportSafetyPhrases(List<Phyto> addedEntities, List<Phyto> updatedEntities, Guid lastPhytoIdImported, out int reallyImported, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            SupplyDalService supplyDalService = new SupplyDalService();
            BusinessResult localBr;
            Guid lastPhytoId = Guid.Empty;

            reallyImported = 0;
            CommonDalService commonDalService = new CommonDalService();

            using (var ts = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (var connect = new Connect())
                {
                    // One connection serves the delete, the locks and the adds, so all of them run
                    // in the same transaction.
                    connect.Open();

                    // Existing phrases are deleted for every phyto of the batch except the one
                    // passed in. Example: batch [A,B] with an empty incoming id deletes A and B
                    // and returns B. A next batch [B,C] passed B deletes only C, so B's earlier
                    // rows stay and its new phrases are added to them.
                    localBr = supplyDalService.DeleteSafetyPhrases(
                        addedEntities.Where(item => item.Id != lastPhytoIdImported).Select(item => item.Id).ToList(),
                        connect);
                    businessResult.Merge(localBr);

                    if (!businessResult.HasViolations())
                    {
                        // Taken from the last element before the loop runs.
                        lastPhytoId = addedEntities[addedEntities.Count - 1].Id;

                        // The loop stops at the first pass whose merged reports hold a violation.
                        for (int i = 0; i < addedEntities.Count && !businessResult.HasViolations(); i++)
                        {
                            localBr = new BusinessResult();
                            // Locks the PV.Phyto row keyed by PhytoId on the shared connection
                            // before its phrases are written.
                            commonDalService.LockRecord("PV.Phyto", new List<TableKeyColumn>() { new TableKeyColumn() { Name = "PhytoId", Value = addedEntities[i].Id.ToString() } }, connect, localBr);
                            businessResult.Merge(localBr);

                            // Only the Ids of the phyto's SafetyPhrases are passed to the DAL.
                            localBr = supplyDalService.AddSafetyPhrases(addedEntities[i].Id, addedEntities[i].RiskAndSafetyPhrasesDescription.SafetyPhrases.Select(item => item.Id).ToList(), connect);
                            businessResult.Merge(localBr);

                            reallyImported++;
                        }

                        if (!businessResult.HasViolations())
                        {
                            // Without Complete the scope is disposed uncommitted, so the batch's
                            // deletes and adds are rolled back together.
                            ts.Complete();
                        }
                    }
                }
            }

            // lastPhytoId stays empty when the delete reported a violation, and the incoming id is
            // then returned unchanged.
            if (!GuidHelper.IsNullOrEmpty(lastPhytoId))
            {
                lastPhytoIdImported = lastPhytoId;
            }

            return lastPhytoIdImported;
        }

        /// <summary>
        /// Follows the same batch pattern as ImportSafetyPhrases for toxicities. It deletes rows
        /// for all phytos except the carried-over one, then locks each phyto and adds its rows. The
        /// transaction commits only when no step reports a violation, and the id returned is passed
        /// into the next call.
        /// </summary>
        public Guid ImportToxicities(List<Phyto> addedEntities, List<Phyto> updatedEntities, Guid lastPhytoIdImported, out int reallyImported, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            SupplyDalService supplyDalService = new SupplyDalService();
            CommonDalService commonDalService = new CommonDalService();
            BusinessResult localBr;
            Guid lastPhytoId = Guid.Empty;

            reallyImported = 0;
            using (var ts = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();

                    // As with safety phrases, the phyto whose id was passed in keeps its existing
                    // toxicity rows.
                    localBr = supplyDalService.DeleteToxicities(
                       addedEntities.Where(item => item.Id != lastPhytoIdImported).Select(item => item.Id).ToList(),
                       connect);
                    businessResult.Merge(localBr);

                    if (!businessResult.HasViolations())
                    {
                        lastPhytoId = addedEntities[addedEntities.Count - 1].Id;
                        for (int i = 0; i < addedEntities.Count && !businessResult.HasViolations(); i++)
                        {
                            localBr = new BusinessResult();
                            commonDalService.LockRecord("PV.Phyto", new List<TableKeyColumn>() { new TableKeyColumn() { Name = "PhytoId", Value = addedEntities[i].Id.ToString() } }, connect, localBr);
                            businessResult.Merge(localBr);

                            // A phyto whose Toxicities equals Toxicities.None is still locked but
                            // gets no row and is not counted in reallyImported.
                            if (addedEntities[i].ToxicityDescription.Toxicities != Toxicities.None)
                            {
                                localBr = supplyDalService.AddToxicities(addedEntities[i].Id, addedEntities[i].ToxicityDescription.Toxicities, connect);
                                businessResult.Merge(localBr);

                                reallyImported++;
                            }
                        }

                        if (!businessResult.HasViolations())
                        {
                            // Completing here commits the delete, the locks and every add of the
                            // batch at once.
                            ts.Complete();
                        }
                    }
                }
            }

            // An empty lastPhytoId means the delete failed, so the caller gets back the id it
            // passed in.
            if (!GuidHelper.IsNullOrEmpty(lastPhytoId))
            {
                lastPhytoIdImported = lastPhytoId;
            }

            return lastPhytoIdImported;
        }
        #endregion
    }
}
