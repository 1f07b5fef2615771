/*
 * Generates, updates and deletes load-test data through a list module, with the abstract hooks
 * supplying the per-module work of building views, setting filters and loading items. Each public
 * operation first calls InitializeModule, which creates the module only when the parameters hold
 * none, then runs the filter and loading hooks in that order. The parameters object is the shared
 * state between calls: a module created by one call is reused by the next, and Iteration tells
 * InitializeAddingView which item is being built. The add and update paths make their changes in
 * memory and save them all at once through the module's manager. The filter helpers give each test
 * user one farm group chosen by the user id, derive the farm ids from that group, and resolve a
 * harvest year by its YearId.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.UITestUtils;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Lanlavik.PV.Core.TestUtils
{
    /// <summary>
    /// Classe de helper de génération de données qui permet d'exécuter des opérations de type ajout/modification/suppression sur tout type d'entités
    /// </summary>
    /// <typeparam name="TModule">Type du module</typeparam>
    /// <typeparam name="TEntity">Type de l'enité</typeparam>
    /// <typeparam name="TEntityView">Type de la vue de l'entité</typeparam>
    /// <typeparam name="TDataGenerationParameters">Type de la classe contenenant les paramètres d'exécution du helper</typeparam>
    public abstract class DataGenerationHelper<TModule, TEntity, TEntityView, TDataGenerationParameters>
        where TModule : UIListModule<TEntity, TEntityView>, IPVModule, new()
        where TEntity : class
        where TEntityView : ViewBase<TEntity>
        where TDataGenerationParameters : DataGenerationParameters<TModule, TEntity, TEntityView>
    {
        /// <summary>
        /// Méthode d'initialisation de la vue d'ajout
        /// </summary>
        /// <param name="dataGenerationParameters">Paramètres d'exécution du helper</param>
        public abstract TEntityView InitializeAddingView(TDataGenerationParameters dataGenerationParameters);

        /// <summary>
        /// Méthode d'initialisation de la vue de mise à jour
        /// </summary>
        /// <param name="dataGenerationParameters">Paramètres d'exécution du helper</param>
        public abstract TEntityView InitializeUpdatingView(TDataGenerationParameters dataGenerationParameters, TEntityView entityView);

        /// <summary>
        /// Méthode d'initialisation les filtres
        /// </summary>
        /// <param name="dataGenerationParameters">Paramètres d'exécution du helper</param>
        public abstract void InitializeFilters(TDataGenerationParameters dataGenerationParameters);

        /// <summary>
        /// Méthode de chargement de la saisie
        /// </summary>
        /// <param name="dataGenerationParameters">Paramètres d'exécution du helper</param>
        public abstract void LoadEntities(TDataGenerationParameters dataGenerationParameters);

        /// <summary>
        /// Méthode de filtre des éléments à modifier
        /// </summary>
        /// <param name="dataGenerationParameters">Paramètres d'exécution du helper</param>
        public virtual List<TEntityView> FilterUpdatingEntities(TDataGenerationParameters dataGenerationParameters)
        {
            // The default returns every current item in list order. An override can narrow the
            // set, and UpdateEntities reads the result by position, so its order decides which
            // items are updated first.
            return dataGenerationParameters.Module.CurrentItems.ToList();
        }

        /// <summary>
        /// Méthode de génération de données pour les entités de type TEntity 
        /// </summary>
        /// <param name="dataGenerationParameters">Paramètres d'exécution du helper</param>
        public virtual void AddEntities(TDataGenerationParameters dataGenerationParameters)
        {
            // Taken before module initialization so that the total-time trace at the end also
            // covers filtering and loading.
            DateTime startedAt = DateTime.Now;
            UILoadTestHelper.WriteTraceInUnitTestCode(dataGenerationParameters.UnitTestBase, "[AddEntities] - Lancement");
            try
            {
                // Does nothing when the parameters already hold a module, so calling this after
                // another operation adds to the items that module already has.
                InitializeModule(dataGenerationParameters);

                for (int i = 0; i < dataGenerationParameters.EntitiesCount; i++)
                {
                    UILoadTestHelper.WriteTraceInUnitTestCode(dataGenerationParameters.UnitTestBase, "[AddEntities] - Avant ajout de l'élément " + i);
                    // Set before the hook so an override can vary values per item. For example,
                    // with EntitiesCount 3 the hook sees Iteration 0, 1 and 2. With a count of
                    // zero or less no item is built, but the save below still runs.
                    dataGenerationParameters.Iteration = i;
                    // The returned view is not used here, so the hook itself must put the new item
                    // into the module.
                    InitializeAddingView(dataGenerationParameters);
                    UILoadTestHelper.WriteTraceInUnitTestCode(dataGenerationParameters.UnitTestBase, "[AddEntities] - Après ajout de l'élément " + i);
                }

                UILoadTestHelper.WriteTraceInUnitTestCode(dataGenerationParameters.UnitTestBase, "[AddEntities] - Avant Sauvegarde");

                // A single save covers every item added by the loop. On failure the module's
                // errors are analyzed before the exception is raised, so they appear in the test
                // output.
                if (!dataGenerationParameters.Module.Manager.SaveExecutedDefault(dataGenerationParameters.Module))
                {
                    UILoadTestHelper.AnalyzeErrors(dataGenerationParameters.Module);
                    throw new Exception("Erreur en sauvegarde");
                }

                UILoadTestHelper.WriteTraceInUnitTestCode(dataGenerationParameters.UnitTestBase, "[AddEntities] - Après Sauvegarde");

                UILoadTestHelper.WriteTraceInUnitTestCode(dataGenerationParameters.UnitTestBase, string.Format("Total des ajouts : {0} secondes", (DateTime.Now - startedAt).Seconds));
            }
            catch (Exception exception)
            {
                UILoadTestHelper.WriteTraceInUnitTestCode(dataGenerationParameters.UnitTestBase, "Exception[AddEntities] : ", exception);
                // The exception is traced first and then raised again, so the caller still sees
                // the failure.
                throw exception;
            }
        }

        /// <summary>
        /// Méthode de génération de données pour les entités de type TEntity 
        /// </summary>
        /// <param name="dataGenerationParameters">Paramètres d'exécution du helper</param>
        public virtual void UpdateEntities(TDataGenerationParameters dataGenerationParameters)
        {
            // Counts the views passed to the update hook. The trace before saving uses it to
            // compare the work done with EntitiesCount.
            int iUpdate = 0;
            UILoadTestHelper.WriteTraceInUnitTestCode(dataGenerationParameters.UnitTestBase, "[UpdateEntities] - Debut");
            try
            {
                InitializeModule(dataGenerationParameters);

                TModule module = dataGenerationParameters.Module;

                UILoadTestHelper.WriteTraceInUnitTestCode(dataGenerationParameters.UnitTestBase, "[UpdateEntities] - " + module.CurrentItems.Count + " elements dans la saisie - " + dataGenerationParameters.EntitiesCount + " elements a modifier");

                // When the module has no items, nothing is filtered, updated or saved, and the
                // method returns without an error.
                if (module.CurrentItems.Count > 0)
                {
                    var filteredEntities = FilterUpdatingEntities(dataGenerationParameters);

                    UILoadTestHelper.WriteTraceInUnitTestCode(dataGenerationParameters.UnitTestBase, "[UpdateEntities] - " + filteredEntities.Count + " elements filtrés dans la saisie - " + dataGenerationParameters.EntitiesCount + " elements a modifier");

                    // Updates at most EntitiesCount items from the start of the filtered list. For
                    // example, with 5 filtered items and 3 requested, indexes 0 to 2 are updated.
                    // With 2 filtered items and 3 requested, both are updated and iUpdate ends at
                    // 2.
                    if (filteredEntities.Count < dataGenerationParameters.EntitiesCount)
                    {
                        foreach (var item in filteredEntities)
                        {
                            // The module's current position is moved to the view before the hook
                            // runs, so module logic that works on the current item sees the view
                            // being edited.
                            module.CurrentItems.MoveCurrentTo(item);
                            InitializeUpdatingView(dataGenerationParameters, item);
                            iUpdate++;
                        }
                    }
                    else
                    {
                        for (int i = 0; i < dataGenerationParameters.EntitiesCount; i++)
                        {
                            // Indexing is in range because this branch runs only when the filtered
                            // list holds at least EntitiesCount items.
                            module.CurrentItems.MoveCurrentTo(filteredEntities[i]);
                            InitializeUpdatingView(dataGenerationParameters, filteredEntities[i]);
                            iUpdate++;
                        }
                    }

                    UILoadTestHelper.WriteTraceInUnitTestCode(dataGenerationParameters.UnitTestBase, string.Format(System.Globalization.CultureInfo.CurrentCulture, "[UpdateEntities] - Avant sauvegarde de {0} elements sur {1} demandés", iUpdate, dataGenerationParameters.EntitiesCount));

                    // One save for all updated items, with the same error analysis and exception
                    // as the add path.
                    if (!module.Manager.SaveExecutedDefault(module))
                    {
                        UILoadTestHelper.AnalyzeErrors(module);
                        throw new Exception("Erreur en sauvegarde");
                    }

                    UILoadTestHelper.WriteTraceInUnitTestCode(dataGenerationParameters.UnitTestBase, "[UpdateEntities] - Après sauvegarde");
                }
            }
            catch (Exception exception)
            {
                UILoadTestHelper.WriteTraceInUnitTestCode(dataGenerationParameters.UnitTestBase, "[UpdateEntities] - Exception : ", exception);
                throw exception;
            }
        }

        /// <summary>
        /// Marks up to EntitiesCount items, taken from the start of CurrentItems, as selected, then
        /// removes the selected items with the confirmation answered Yes. No filter hook is used
        /// here, and an empty module is left untouched.
        /// </summary>
        public virtual void DeleteEntities(TDataGenerationParameters dataGenerationParameters)
        {
            InitializeModule(dataGenerationParameters);
            TModule module = dataGenerationParameters.Module;

            if (module.CurrentItems.Count > 0)
            {
                // Makes sure a current item exists before selection and removal when none is set.
                if (module.CurrentItems.CurrentItem == null)
                {
                    module.CurrentItems.MoveCurrentToFirst();
                }


                // Same count rule as the update path: every item when there are fewer than
                // requested, otherwise the first EntitiesCount. Each item must derive from
                // EntityViewBase<TEntity> for IsSelected to be set.
                if (module.CurrentItems.Count < dataGenerationParameters.EntitiesCount)
                {
                    foreach (var item in module.CurrentItems)
                    {
                        (item as EntityViewBase<TEntity>).IsSelected = true;
                    }
                }
                else
                {
                    for (int i = 0; i < dataGenerationParameters.EntitiesCount; i++)
                    {
                        (module.CurrentItems[i] as EntityViewBase<TEntity>).IsSelected = true;
                    }
                }

                UILoadTestHelper.WriteTraceInUnitTestCode(dataGenerationParameters.UnitTestBase, string.Format(System.Globalization.CultureInfo.CurrentCulture, "[DeleteEntities] - Avant suppression - {0} éléments sélectionnés sur {1}", module.CurrentItems.SelectedItems.Count, module.CurrentItems.Count));


                // A Yes answer is set while trace mode is on, so the confirmation raised by
                // RemoveSelectedItems is answered without a user. The finally block turns trace
                // mode off even when removal throws, so later dialogs are not answered
                // automatically.
                DialogBox.EnableTraceMode();
                try
                {
                    DialogBox.Trace.CurrentAnswer = MessageBoxResult.Yes;
                    module.CurrentItems.RemoveSelectedItems();
                }
                finally
                {
                    DialogBox.DisableTraceMode();
                }
                UILoadTestHelper.WriteTraceInUnitTestCode(dataGenerationParameters.UnitTestBase, string.Format(System.Globalization.CultureInfo.CurrentCulture, "[DeleteEntities] - Après suppression - {0} éléments restants", module.CurrentItems.Count));
            }
        }

        /// <summary>
        /// Starts from the global default filter settings and fills in per-user farm and farm group
        /// ids only where those settings have none. A harvest year is resolved only when the
        /// parameters ask for one.
        /// </summary>
        internal void InitializeDefaultFilterSettings(DefaultFilterSettings defaultFilterSettings, TDataGenerationParameters dataGenerationParameters)
        {
            if (defaultFilterSettings == null)
            {
                defaultFilterSettings = new DefaultFilterSettings();
            }

            // The copy comes first, so the checks below see the global values and only fill gaps
            // left by them.
            defaultFilterSettings.Copy(PVContextManager.DefaultFilterSettings);

            if (defaultFilterSettings.FarmIds == null || !defaultFilterSettings.FarmIds.Any())
            {
                // GetUserFarmIds computes the user's farm groups itself, so the farm lookup runs
                // again when the group ids are filled just below.
                defaultFilterSettings.FarmIds = GetUserFarmIds(dataGenerationParameters);
                UILoadTestHelper.WriteTraceInUnitTestCode(dataGenerationParameters.UnitTestBase, "[InitializeFilters] : FarmIds = " + string.Join(" : ", defaultFilterSettings.FarmIds.Select(item => item.ToString()).ToArray()));
            }

            if (defaultFilterSettings.FarmGroupIds == null || !defaultFilterSettings.FarmGroupIds.Any())
            {
                defaultFilterSettings.FarmGroupIds = GetUserFarmGroupIds(dataGenerationParameters);
                UILoadTestHelper.WriteTraceInUnitTestCode(dataGenerationParameters.UnitTestBase, "[InitializeFilters] : FarmGroupIds = " + string.Join(" : ", defaultFilterSettings.FarmGroupIds.Select(item => item.ToString()).ToArray()));
            }

            // When a year is requested but not found, the filter receives Guid.Empty from
            // GetUserHarvestYearId.
            if (dataGenerationParameters.HarvestYearId != null)
            {
                defaultFilterSettings.HarvestYearId = GetUserHarvestYearId(dataGenerationParameters);
                UILoadTestHelper.WriteTraceInUnitTestCode(dataGenerationParameters.UnitTestBase, "[InitializeFilters] : HarvestYearId = " + defaultFilterSettings.HarvestYearId.ToString());
            }
        }

        /// <summary>
        /// Returns the ids of every farm whose FarmGroupId is among the user's farm groups. The
        /// result is null when GetUserFarmGroupIds yields null. The farm lookup is fetched again
        /// here rather than reused from the group lookup.
        /// </summary>
        public List<Guid> GetUserFarmIds(TDataGenerationParameters dataGenerationParameters)
        {
            List<Guid> result = null;
            var farmGroupIds = GetUserFarmGroupIds(dataGenerationParameters);

            if (farmGroupIds != null)
            {
                LookupFarmDataProvider lookupFarmDataProvider = dataGenerationParameters.Module.InstanceFor(LookupFarmDataProvider.Description);

                LookupFarmFilter filter = new LookupFarmFilter();
                filter.LoadingLevel = LoadingLevel.SimpleLabelLoading;

                BusinessResult businessResult;
                var farms = lookupFarmDataProvider.GetEntities(filter, out businessResult);
                // Contains is checked per farm against the user's group list, which here holds one
                // element.
                result = farms.Where(item => farmGroupIds.Contains(item.FarmGroupId)).Select(item => item.Id).ToList();
            }

            return result;
        }

        /// <summary>
        /// Returns a one-element list holding the user's farm group. The result is null when the
        /// farm lookup reports violations or returns no farms.
        /// </summary>
        public List<Guid> GetUserFarmGroupIds(TDataGenerationParameters dataGenerationParameters)
        {
            List<Guid> result = null;
            LookupFarmDataProvider lookupFarmDataProvider = dataGenerationParameters.Module.InstanceFor(LookupFarmDataProvider.Description);

            LookupFarmFilter filter = new LookupFarmFilter();
            filter.LoadingLevel = LoadingLevel.SimpleLabelLoading;

            BusinessResult businessResult;
            var farms = lookupFarmDataProvider.GetEntities(filter, out businessResult);

            if (!businessResult.HasViolations() && farms.Any())
            {
                var allFarmIds = farms.Select(item => item.Id).ToList();

                // Distinct keeps the order in which groups first appear in the lookup result, so
                // the group a user gets depends on that order.
                var allGroupIds = farms.Select(item => item.FarmGroupId).Distinct().ToList();

                // CurrentUserId must be at least 1. A value of 0 gives -1, and in C# -1 % n is
                // negative, which GetRange rejects.
                int idUtilisateur = dataGenerationParameters.UnitTestBase.CurrentUserId;
                // Pour eviter de supprimer tous les éléments créés par les tests de charge pour nos tests unitaires
                idUtilisateur--;

                // GetRange needs start plus count to stay within the list. With one group per
                // user, the modulo keeps the start below the group count, so this always holds.
                int nombreDeGroupesParUtilisateurs = 1;

                // Users wrap around the groups. For example, with 4 groups and CurrentUserId 6,
                // idUtilisateur is 5, 5 * 1 % 4 = 1, and GetRange(1, 1) returns the second group.
                // User 2 also gets index 1.
                result = allGroupIds.GetRange(idUtilisateur * nombreDeGroupesParUtilisateurs % allGroupIds.Count, nombreDeGroupesParUtilisateurs);
                UILoadTestHelper.WriteTraceInUnitTestCode(dataGenerationParameters.UnitTestBase, "[GetUserFarmIds] : Initialisation liste farmGroupIds - Groupe" +
                                                ".Range(" + (idUtilisateur * nombreDeGroupesParUtilisateurs % allGroupIds.Count) + "/" + nombreDeGroupesParUtilisateurs + ")");
            }

            return result;
        }

        /// <summary>
        /// Returns the Id of the harvest year whose YearId equals the requested HarvestYearId. It
        /// returns Guid.Empty when the lookup reports violations, returns nothing, or has no
        /// matching year.
        /// </summary>
        public Guid GetUserHarvestYearId(TDataGenerationParameters dataGenerationParameters)
        {
            Guid result = Guid.Empty;
            LookupHarvestYearDataProvider lookupHarvestYearDataProvider = dataGenerationParameters.Module.InstanceFor(LookupHarvestYearDataProvider.ApplicationDescription);

            LookupHarvestYearFilter filter = new LookupHarvestYearFilter();
            filter.LoadingLevel = LoadingLevel.SimpleLabelLoading;

            BusinessResult businessResult;

            var harvestYears = lookupHarvestYearDataProvider.GetEntities(filter, out businessResult);

            if (!businessResult.HasViolations() && harvestYears.Any())
            {
                // FirstOrDefault takes the first match in lookup order if several harvest years
                // share the same YearId.
                LookupHarvestYear harvestYear = harvestYears.FirstOrDefault(item => item.YearId == dataGenerationParameters.HarvestYearId);

                if (harvestYear != null)
                {
                    result = harvestYear.Id;
                    UILoadTestHelper.WriteTraceInUnitTestCode(dataGenerationParameters.UnitTestBase, "[GetUserHarvestYearId] : HarvestYearId = " + harvestYear.YearId.ToString());
                }
                else
                {
                    UILoadTestHelper.WriteTraceInUnitTestCode(dataGenerationParameters.UnitTestBase, "[GetUserHarvestYearId] : Impossible de trouver une campagne");
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the module at most once per parameters object. Filters are applied before loading
        /// so the loading hook sees the filter settings.
        /// </summary>
        internal void InitializeModule(TDataGenerationParameters dataGenerationParameters)
        {
            if (dataGenerationParameters.Module == null)
            {
                UILoadTestHelper.WriteTraceInUnitTestCode(dataGenerationParameters.UnitTestBase, "[InitializeModule] - Debut");
                dataGenerationParameters.Module = new TModule();

                if (dataGenerationParameters.IsDefaultFilterSettingsInitializing)
                {
                    UILoadTestHelper.WriteTraceInUnitTestCode(dataGenerationParameters.UnitTestBase, "[InitializeModule] - Init Filtre généraux");
                    InitializeFilters(dataGenerationParameters);
                }

                // Loading is skipped when AreEntitiesLoading is false or when the new module
                // already holds items.
                if (dataGenerationParameters.AreEntitiesLoading && (dataGenerationParameters.Module.CurrentItems == null || !dataGenerationParameters.Module.CurrentItems.Any()))
                {
                    UILoadTestHelper.WriteTraceInUnitTestCode(dataGenerationParameters.UnitTestBase, "[InitializeModule] - Chargement saisie");
                    LoadEntities(dataGenerationParameters);
                }
            }
            else
            {
                UILoadTestHelper.WriteTraceInUnitTestCode(dataGenerationParameters.UnitTestBase, "[InitializeModule] - Module déja initialisé");
            }
        }

        /// <summary>
        /// Méthode pour appliquer le temps de lecture
        /// </summary>
        /// <param name="applyThinkTime">booléen permettant d'appliquer ou non le temps de lecture</param>
        public void ApplyThinkTime(bool applyThinkTime, ref int number, ref int milliseconds)
        {
            // Increments the caller's pause count and adds the Milliseconds part of the elapsed
            // pause to its running total. When applyThinkTime is false, both values are left
            // unchanged.
            if (applyThinkTime)
            {
                number++;
                DateTime start = DateTime.Now;
                UILoadTestHelper.ApplyThinkTime();
                milliseconds += (DateTime.Now - start).Milliseconds;
            }
        }

        /// <summary>
        /// Méthode pour appliquer le temps de lecture
        /// </summary>
        /// <param name="applyThinkTime">booléen permettant d'appliquer ou non le temps de lecture</param>
        public void ApplyThinkTime(bool applyThinkTime, int thinkTime)
        {
            // Passes thinkTime as both arguments of UILoadTestHelper.ApplyThinkTime. Unlike the
            // other overload, it counts and times nothing.
            if (applyThinkTime)
            {
                UILoadTestHelper.ApplyThinkTime(thinkTime, thinkTime);
            }
        }
    }
}
