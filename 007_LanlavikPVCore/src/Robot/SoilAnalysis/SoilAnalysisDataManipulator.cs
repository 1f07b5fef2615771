/*
 * Adds, updates and deletes soil-analysis data within a set of farm groups through three worker
 * classes, each of which loads analyses with a farm-group filter and acts on part of them.
 * SoilAnalysisDataManipulator creates a worker per call, passes on BR, Logger and the requested
 * count, and records the ids each successful call touched. As a result, Update skips analyses it
 * added, and Delete skips those it added or updated. The copier duplicates analyses under new ids
 * and names, while the updater and deleter drop excluded ids, keep the first Count that remain,
 * and save or delete them. Every worker logs done-versus-requested counts at the end.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.Robot.Log;
using System.Linq;

namespace Lanlavik.PV.Core.Robot.SoilAnalysis
{
    /// <summary>
    /// Gestionnaire de données de relevé.
    /// </summary>
    public sealed class SoilAnalysisDataManipulator : IDataManipulator
    {
        /// <summary>
        /// Per-instance record of touched ids, grown only after a successful call; these lists feed
        /// the exclusion lists below.
        /// </summary>
        private readonly List<Guid> _addedIds = new List<Guid>();
        private readonly List<Guid> _updatedIds = new List<Guid>();
        private readonly List<Guid> _deletedIds = new List<Guid>();

        /// <summary>
        /// Groupements d'exploitation.
        /// </summary>
        public List<Guid> FarmGroupIds { get; } = new List<Guid>();

        /// <summary>
        /// Résultat métier.
        /// </summary>
        public Data.BusinessResult BR { get; set; }

        /// <summary>
        /// Journal.
        /// </summary>
        public ILogger Logger { get; set; }

        /// <inheritdoc />
        public void Add(int count)
        {
            var copier = new SoilAnalysisTestCopier
            {
                BR = BR,
                Count = count,
                Logger = Logger
            };
            // Soil analyses are scoped by farm groups only; there are no farm ids here.
            copier.FarmGroupIds.AddRange(FarmGroupIds);
            copier.Execute();

            if (BR.IsSuccess)
            {
                _addedIds.AddRange(copier.CopiedIds);
            }
        }

        /// <inheritdoc />
        public void Delete(int count)
        {
            var deleter = new SoilAnalysisTestDeleter
            {
                BR = BR,
                Count = count,
                Logger = Logger
            };
            deleter.FarmGroupIds.AddRange(FarmGroupIds);
            // Analyses added or updated by this instance are excluded so Delete does not remove
            // them.
            deleter.ExcludedIds.AddRange(_addedIds);
            deleter.ExcludedIds.AddRange(_updatedIds);
            deleter.Execute();

            if (BR.IsSuccess)
            {
                _deletedIds.AddRange(deleter.DeletedIds);
            }
        }

        /// <inheritdoc />
        public void Update(int count)
        {
            var updater = new SoilAnalysisTestUpdater
            {
                BR = BR,
                Count = count,
                Logger = Logger
            };
            updater.FarmGroupIds.AddRange(FarmGroupIds);
            // Only added analyses are excluded; analyses updated by an earlier call are not
            // excluded.
            updater.ExcludedIds.AddRange(_addedIds);
            updater.Execute();

            if (BR.IsSuccess)
            {
                _updatedIds.AddRange(updater.UpdatedIds);
            }
        }
    }

    /// <summary>
    /// Gestionnaire d'éléments de test de relevé.
    /// </summary>
    public sealed class SoilAnalysisTestCopier
    {
        /// <summary>
        /// Résultat métier.
        /// </summary>
        public Data.BusinessResult BR { get; set; }

        /// <summary>
        /// Groupements d'exploitation.
        /// </summary>
        public List<Guid> FarmGroupIds { get; } = new List<Guid>();

        /// <summary>
        /// Nombre maximum d'éléments.
        /// </summary>
        public int Count { get; set; } = -1;

        /// <summary>
        /// Identifiants des éléments copiés.
        /// </summary>
        public List<Guid> CopiedIds { get; } = new List<Guid>();

        /// <summary>
        /// Journal.
        /// </summary>
        public ILogger Logger { get; set; }

        /// <summary>
        /// Exécute.
        /// </summary>
        public void Execute()
        {
            // Count keeps its default of -1 unless it is set, so a worker used without a count
            // throws here before loading anything.
            if (Count <= 0)
                throw new InvalidOperationException("Count should be stricly positive.");

            var soilAnalysisDalService = new SoilAnalysisDalService();
            // All four info levels are loaded so that the copies carry description, sample, lines
            // and values.
            const SoilAnalysisInfoLevels soilAnalysisInfoLevel = SoilAnalysisInfoLevels.Description | SoilAnalysisInfoLevels.Sample | SoilAnalysisInfoLevels.Lines | SoilAnalysisInfoLevels.Values;

            // chargement
            var filter = new SoilAnalysisFilter
            {
                RespectThreshold = false,
                DefaultFilterSettings = new DefaultFilterSettings { FarmGroupIds = FarmGroupIds }
            };
            // The filter is limited only by FarmGroupIds, with RespectThreshold turned off.
            var soilAnalyses = soilAnalysisDalService.LoadSoilAnalyses(filter,
                Common.LoadingLevel.Full, null, filter.DefaultFilterSettings, soilAnalysisInfoLevel, BR);

            // On a failed or empty load nothing is copied, and the log line below reports 0 of
            // Count.
            if (BR.IsSuccess && soilAnalyses.Count > 0)
            {
                // sélection aléatoire
                var copied = new SoilAnalysisCollection(DataManipulatorHelper.GetEntities(soilAnalyses, Count));

                // modification des identifiants
                var random = new Random();
                // Each copy gets a new id so it does not share the source's id, a name suffix from
                // 0 to 999 (for example, Field A becomes Field A_417), and an empty MapObjectId.
                foreach (var soilAnalysis in copied)
                {
                    soilAnalysis.Id = Guid.NewGuid();
                    soilAnalysis.Description.Name += ("_" + random.Next(0, 1000));
                    soilAnalysis.MapObjectId = Guid.Empty;
                }

                // ajout
                filter = new SoilAnalysisFilter();
                soilAnalysisDalService.AddSoilAnalyses(filter, copied, new List<PVMapObject>(), Guid.Empty, BR);

                if (BR.IsSuccess)
                {
                    // Ids are recorded only if the add succeeded, so later exclusions only cover
                    // analyses that were saved.
                    CopiedIds.AddRange(copied.Select(item => item.Id));
                }
            }

            // Logs copied versus requested, for example 3/5 when the selection yielded three
            // analyses for a count of five.
            Logger.Log($"DataManipulator - SoilAnalysis - Add : {CopiedIds.Count}/{Count}");
        }
    }

    /// <summary>
    /// Gestionnaire d'éléments de test de relevé.
    /// </summary>
    public sealed class SoilAnalysisTestUpdater
    {
        /// <summary>
        /// Résultat métier.
        /// </summary>
        public Data.BusinessResult BR { get; set; }

        /// <summary>
        /// Groupements d'exploitation.
        /// </summary>
        public List<Guid> FarmGroupIds { get; } = new List<Guid>();

        /// <summary>
        /// Elements exclus.
        /// </summary>
        public List<Guid> ExcludedIds { get; } = new List<Guid>();

        /// <summary>
        /// Nombre maximum d'éléments.
        /// </summary>
        public int Count { get; set; } = -1;

        /// <summary>
        /// Identifiants des éléments mis à jour.
        /// </summary>
        public List<Guid> UpdatedIds { get; } = new List<Guid>();

        /// <summary>
        /// Journal.
        /// </summary>
        public ILogger Logger { get; set; }

        /// <summary>
        /// Exécute.
        /// </summary>
        public void Execute()
        {
            if (Count <= 0)
                throw new InvalidOperationException("Count should be stricly positive.");

            var soilAnalysisDalService = new SoilAnalysisDalService();
            // The same description-only level is used both for loading and for the update call
            // below.
            const SoilAnalysisInfoLevels soilAnalysisInfoLevel = SoilAnalysisInfoLevels.Description;

            // chargement
            var filter = new SoilAnalysisFilter
            {
                RespectThreshold = false,
                DefaultFilterSettings = new DefaultFilterSettings { FarmGroupIds = FarmGroupIds }
            };
            var selected = soilAnalysisDalService.LoadSoilAnalyses(filter,
                Common.LoadingLevel.Full, null, filter.DefaultFilterSettings, soilAnalysisInfoLevel, BR);

            // Example: 10 analyses are loaded, 2 of them are in ExcludedIds, and Count is 5. That
            // leaves 8, of which the first 5 are kept and updated; the cut follows list order.
            if (BR.IsSuccess && selected.Count > 0)
            {
                // suppression des ids à exclure de la liste
                selected.RemoveAll(item => ExcludedIds.Contains(item.Id));

                // si nombre de résultats supérieur au nombre demandé
                if (selected.Count > 0 && selected.Count > Count)
                {
                    // réduction du nombre pour respecter le Count
                    selected = new SoilAnalysisCollection(selected.GetRange(0, Count));
                }

                // mise à jour
                soilAnalysisDalService.UpdateSoilAnalyses(filter, selected, soilAnalysisInfoLevel,
                    new List<PVMapObject>(), new List<PVMapObject>(), Guid.Empty, BR);

                // UpdatedIds grows only on success; when every loaded analysis was excluded, the
                // update ran on an empty collection and adds nothing.
                if (BR.IsSuccess)
                {
                    UpdatedIds.AddRange(selected.Select(item => item.Id));
                }
            }

            // The reported count can be below Count when few analyses remain after exclusion.
            Logger.Log($"DataManipulator - SoilAnalysis - Update : {UpdatedIds.Count}/{Count}");
        }
    }

    /// <summary>
    /// Gestionnaire d'éléments de test de relevé.
    /// </summary>
    public sealed class SoilAnalysisTestDeleter
    {
        /// <summary>
        /// Résultat métier.
        /// </summary>
        public Data.BusinessResult BR { get; set; }

        /// <summary>
        /// Groupements d'exploitation.
        /// </summary>
        public List<Guid> FarmGroupIds { get; } = new List<Guid>();

        /// <summary>
        /// Elements exclus.
        /// </summary>
        public List<Guid> ExcludedIds { get; } = new List<Guid>();

        /// <summary>
        /// Nombre maximum d'éléments.
        /// </summary>
        public int Count { get; set; } = -1;

        /// <summary>
        /// Identifiants des éléments supprimés.
        /// </summary>
        public List<Guid> DeletedIds { get; } = new List<Guid>();

        /// <summary>
        /// Journal.
        /// </summary>
        public ILogger Logger { get; set; }

        /// <summary>
        /// Exécute.
        /// </summary>
        public void Execute()
        {
            // This is the same guard as in the copier: a non-positive or unset Count throws.
            if (Count <= 0)
                throw new InvalidOperationException("Count should be stricly positive.");

            var soilAnalysisDalService = new SoilAnalysisDalService();
            const SoilAnalysisInfoLevels soilAnalysisInfoLevel = SoilAnalysisInfoLevels.Description;

            // chargement
            var filter = new SoilAnalysisFilter
            {
                RespectThreshold = false,
                DefaultFilterSettings = new DefaultFilterSettings { FarmGroupIds = FarmGroupIds }
            };
            var selected = soilAnalysisDalService.LoadSoilAnalyses(filter,
                Common.LoadingLevel.Full, null, filter.DefaultFilterSettings, soilAnalysisInfoLevel, BR);

            // Selection mirrors the updater: excluded ids are removed first, then the list is cut
            // to its first Count items; for example, 4 remaining with a Count of 10 deletes all 4.
            if (BR.IsSuccess && selected.Count > 0)
            {
                // suppression des ids à exclure de la liste
                selected.RemoveAll(item => ExcludedIds.Contains(item.Id));

                // si nombre de résultats supérieur au nombre demandé
                if (selected.Count > 0 && selected.Count > Count)
                {
                    // réduction du nombre pour respecter le Count
                    selected = new SoilAnalysisCollection(selected.GetRange(0, Count));
                }

                // liste d'identifiants à supprimer
                var soilAnalysisIdsToDelete = selected.Select(item => item.Id).ToList();

                // suppression
                BR.Merge(soilAnalysisDalService.DeleteSoilAnalyses(filter, soilAnalysisIdsToDelete));

                // The delete result was merged into BR just before, so a failed delete keeps its
                // ids out of DeletedIds.
                if (BR.IsSuccess)
                {
                    DeletedIds.AddRange(soilAnalysisIdsToDelete);
                }
            }

            // Logs deleted versus requested, for example 0/5 when the load failed or found
            // nothing.
            Logger.Log($"DataManipulator - SoilAnalysis - Delete : {DeletedIds.Count}/{Count}");
        }
    }
}
