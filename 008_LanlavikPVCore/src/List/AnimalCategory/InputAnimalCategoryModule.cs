/*
 * Edits a list of animal categories one at a time and keeps a category that is tied to a national
 * reference entry in step with that entry. The constructor attaches handlers to lookup-module
 * events and to view property events, and every handler works on CurrentItems.CurrentItem. Setting
 * a national id on a new item sets IsLocked to 1, and the IsLocked Changing handler then copies
 * the reference values through UpdateAnimalCategoryView; clearing the id unlocks the item. Saving
 * sends pending deletions first, then adds or updates the current item, and remembers the kind id
 * that defaults the next new item. LoadData fetches the categories and preloads the three lookups
 * they point to before filling CurrentEntities.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.AnimalCategory;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;

namespace Lanlavik.PV.Core.List.AnimalCategory
{
    /// <summary>
    /// Generic over the stored entity and its view; the base constructor receives
    /// UIListModuleOptions.ItemSaveMode and UIModuleBaseOptions.ValidationScopeStable.
    /// </summary>
    public class InputAnimalCategoryModule : PVModule<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView>
    {
        /// <summary>
        /// Kind id of the item most recently sent for adding, copied just before the add call
        /// whether or not the call succeeds; new views take it as their default kind, and 0 is
        /// passed while it is still null.
        /// </summary>
        private int? _lastAnimalCategoryKindId = null;

        /// <summary>
        /// Accès aux filtres par défaut
        /// </summary>
        public DefaultFilterSettings DefaultFilterSettings
        {
            get
            {
                // Read through to the shared context on every access; nothing is cached in this
                // module.
                return PVContextManager.DefaultFilterSettings;
            }
        }

        public InputAnimalCategoryModule()
            : base(UIListModuleOptions.ItemSaveMode,
            UIModuleBaseOptions.ValidationScopeStable)
        {
            // Handlers are registered on the lookup modules' event tables, keyed by the view
            // property each lookup serves; the national id lookup and the name referential lookup
            // share one handler because both use LookupAnimalCategoryFilter.
            LookupAnimalCategoryModule.LookupEvents[AnimalCategoryView.NationalIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupAnimalCategoryFilter>>(LookupAnimalCategory_Initialize);
            // The two InputAnimalCategoryModule_Initialize overloads are told apart by the filter
            // type argument of the EventHandler, so kind and livestock kind each get their own.
            LookupAnimalCategoryKindModule.LookupEvents[AnimalCategoryView.AnimalCategoryKindIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupAnimalCategoryKindFilter>>(InputAnimalCategoryModule_Initialize);
            LookupLivestockKindModule.LookupEvents[AnimalCategoryView.LivestockKindIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupLivestockKindFilter>>(InputAnimalCategoryModule_Initialize);
            LookupAnimalCategoryReferentialModule.LookupEvents[AnimalCategoryView.NameProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupAnimalCategoryFilter>>(LookupAnimalCategory_Initialize);

            // Changed runs after NationalId has a new value, while the Changing hooks for
            // IsLocked, N and NManageable can cancel the value or attach errors before it is
            // stored.
            AnimalCategoryView.AnimalCategoryViewInstance.SetDefaultValues += AnimalCategoryViewInstance_SetDefaultValues;
            AnimalCategoryView.NationalIdProperty.Changed += NationalIdProperty_Changed;
            AnimalCategoryView.IsLockedProperty.Changing += IsLockedProperty_Changing;
            AnimalCategoryView.NProperty.Changing += NProperty_Changing;
            AnimalCategoryView.NManageableProperty.Changing += NManageableProperty_Changing;
            // Save and delete prompts are routed here too, so the saving and the confirmation text
            // stay inside this module.
            Manager.SaveExecuted += Manager_SaveExecuted;
            CurrentItemsProperty.DeleteRequestMessage += CurrentItemsProperty_DeleteRequestMessage;
        }

        /// <summary>
        /// Initialisation des filtres de recherche pour le catalogue national de catégories animales
        /// </summary>
        private void LookupAnimalCategory_Initialize(object sender, InitializeLookupModuleEventArgs<LookupAnimalCategoryFilter> e)
        {
            // Si le module n'est pas initialisé, les filtres sont créés directement lors de l'accès au module
            if (CurrentItems.CurrentItem != null)
            {
                // Every branch below reads the current item, so nothing is set when no item is
                // current.
                e.Params.DataKinds = DataKinds.FromRefSiteStandardReferential;
                // Typed search criteria take priority: when FilterParams exist the lookup filters
                // only on their text, and the set-value branch is skipped.
                if (e.FilterParams != null)
                {
                    e.Params.LoadingLevel = LoadingLevel.FilterOnly;
                    e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                }
                else if (e.CurrentTrigger == InitializeTrigger.SetValueCalled)
                {
                    // A programmatic set limits loading to what the input needs, narrowed by the
                    // item's own kind when that id is neither null nor 0.
                    e.Params.LoadingLevel = LoadingLevel.FilterOnlyForInputOnSetCurrent;
                    if (CurrentItems.CurrentItem.AnimalCategoryKindId != null && CurrentItems.CurrentItem.AnimalCategoryKindId != 0)
                    {
                        // The numeric kind id reaches the enum through its text form.
                        e.Params.AnimalCategoryKinds = EnumHelper.GetValueOfEnum<AnimalCategoryKinds>(CurrentItems.CurrentItem.AnimalCategoryKindId.ToString());
                    }
                    if (!GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.NationalId))
                    {
                        Common.List.AnimalCategory.LookupAnimalCategory lookupAnimalCategoryLN = InstanceFor<LookupAnimalCategoryDataProvider>(LookupAnimalCategoryDataProvider.Description).GetEntity(CurrentItems.CurrentItem.NationalId.Value);
                        // OR-combines the reference entry's kind with any kind set above, so
                        // either kind passes the filter, and preselects the current national id in
                        // the lookup.
                        e.Params.AnimalCategoryKinds = e.Params.AnimalCategoryKinds | EnumHelper.GetValueOfEnum<AnimalCategoryKinds>(lookupAnimalCategoryLN.AnimalCategoryKindId.ToString(CultureInfo.InvariantCulture));
                        e.Params.SelectedKeys = new HashSet<Guid>
                        {
                            CurrentItems.CurrentItem.NationalId.Value
                        };
                    }
                }
                // Computed for every trigger, including the typed-filter branch, from the current
                // item and its national id.
                e.Params.IsFilterEnable = PVLookupHelper.GetIsFilterEnable(CurrentItems.CurrentItem, CurrentItems.CurrentItem.NationalId);
            }
        }

        /// <summary>
        /// Initialisation des filtres de recherche pour les types de catégories animales
        /// </summary>
        private void InputAnimalCategoryModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupAnimalCategoryKindFilter> e)
        {
            // Same two-way rule as the national lookup, but with no current-item condition and no
            // kind or preselection narrowing.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.FilterOnly;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.SetValueCalled)
            {
                e.Params.LoadingLevel = LoadingLevel.FilterOnlyForInputOnSetCurrent;
            }
        }

        /// <summary>
        /// Initialisation des filtres de recherche pour les types d'élevage
        /// </summary>
        private void InputAnimalCategoryModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupLivestockKindFilter> e)
        {
            // Identical rule for livestock kinds: typed criteria filter by text, and a
            // programmatic set loads only what the input needs.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.FilterOnly;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.SetValueCalled)
            {
                e.Params.LoadingLevel = LoadingLevel.FilterOnlyForInputOnSetCurrent;
            }
        }

        /// <summary>
        /// Evènement lors de la création d'une nouvelle instance d'AnimalCategoryView, valorisation de certains éléments à la création
        /// </summary>
        private void AnimalCategoryViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView> e)
        {
            // Defaults come from AnimalCategoryRule, seeded with the remembered kind, so
            // consecutive additions start with the kind of the previously added item.
            AnimalCategoryRule.InitializeDefaultValues(e.NewEntity, _lastAnimalCategoryKindId.HasValue ? _lastAnimalCategoryKindId.Value : 0);
        }

        /// <summary>
        /// Lors du changement de catalogue national, mise à jour de l'animalCategory en input
        /// </summary>
        private void NationalIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView, Guid?> e)
        {
            // A non-null id reloads the reference entry. A locked item is refreshed directly, a
            // new unlocked item is locked (its Changing handler then copies the values), and an
            // existing unlocked item keeps its own values.
            if (e.CurrentValue != null)
            {
                Common.List.AnimalCategory.LookupAnimalCategory lookupAnimalCategoryLN = InstanceFor<LookupAnimalCategoryDataProvider>(LookupAnimalCategoryDataProvider.Description).GetEntity((Guid)e.CurrentValue);
                // Mise à jour IsNManageableUsed
                CurrentItems.CurrentItem.IsNManageableUsed = (short)lookupAnimalCategoryLN.IsNManageableUsed;
                // Réinitialisation du N enrichissant si IsNManageableUsed = 0
                if (lookupAnimalCategoryLN.IsNManageableUsed == 0)
                {
                    // An NManageable value is kept only when the reference entry uses it.
                    CurrentItems.CurrentItem.NManageable = null;
                }
                // Suppression du message de confirmation, on met à jour directement l'entité au changement de catégorie de référence
                if (CurrentItems.CurrentItem.IsLocked == 1)
                {
                    // No confirmation is asked here, because the item is already tied to the
                    // national catalogue.
                    UpdateAnimalCategoryView(CurrentItems.CurrentItem, lookupAnimalCategoryLN);
                }
                else if (CurrentItems.CurrentItem.IsAdding)
                {
                    // Setting IsLocked triggers IsLockedProperty_Changing with ProposedValue 1;
                    // because the item is adding, it copies the reference values without a dialog.
                    CurrentItems.CurrentItem.IsLocked = 1;
                }
            }
            else
            {
                // Clearing the national id always unlocks, whatever the previous lock state was.
                CurrentItems.CurrentItem.IsLocked = 0;
            }
        }

        /// <summary>
        /// Avant le changement de la valeur de AnimalCategoryView.IsLocked
        /// </summary>
        private void IsLockedProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView, short?> e)
        {
            // Si la catégorie est verrouillée (liée à la catégorie de référence nationale)
            if (e.ProposedValue == 1)
            {
                // Si la catégorie de l'exploitation est en ajout, pas de message de confirmation de remplacement des champs non éditables
                // par les champs du catalogue national
                string confirmLockAnimalCategory = Lanlavik.ApplicationResources.Instance.GetString("Core.List.AnimalCategory.Message.ConfirmLockAnimalCategory");
                // New items accept the lock without asking; existing items must confirm, because
                // locking overwrites fields they already have.
                bool lockAnimalCategoryAccepted = true;
                if (!e.EntityView.IsAdding)
                {
                    // Any answer other than OK counts as a refusal.
                    lockAnimalCategoryAccepted = DialogBox.Confirm(confirmLockAnimalCategory) == MessageBoxResult.OK;
                }
                if (lockAnimalCategoryAccepted)
                {
                    // Locking relies on NationalId already being set, because .Value is read
                    // directly.
                    Common.List.AnimalCategory.LookupAnimalCategory lookupAnimalCategory = InstanceFor<LookupAnimalCategoryDataProvider>(LookupAnimalCategoryDataProvider.Description).GetEntity(CurrentItems.CurrentItem.NationalId.Value);
                    UpdateAnimalCategoryView(CurrentItems.CurrentItem, lookupAnimalCategory);
                }
                else
                {
                    // A refused confirmation cancels the change, so IsLocked keeps its previous
                    // value and no fields are copied.
                    e.CancelValue = true;
                }
            }
        }

        /// <summary>
        /// Avant le changement de la valeur de N
        /// </summary>
        private void NProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView, decimal?> e)
        {
            // Applies only when an NManageable value exists and the change comes from user input,
            // so values copied in by UpdateAnimalCategoryView are not blocked here.
            if (e.EntityView.NManageable != null)
            {
                // Si un N enrichissant a été saisi et que le N (minéral) est inférieur au N enrichissant, on bloque la saisie de la valeur de N.
                if (e.ProposedValue.GetValueOrDefault() < e.EntityView.NManageable.Value && e.PropertyChangeTrigger == PropertyChangeTrigger.UserInput)
                {
                    e.BusinessResult.AddError(() => e.EntityView.N, BusinessErrorKindsPV.FieldRef.Consistency, "Core.List.AnimalCategory.Message.NLessThanNManageable");
                }
            }
        }

        /// <summary>
        /// Avant le changement de la valeur de NManageable
        /// </summary>
        private void NManageableProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView, decimal?> e)
        {
            // Runs for every trigger, and both nulls read as 0. A proposed 8 with N null gives 8 >
            // 0 and an error, while a null proposal becomes 0 and passes against any non-negative
            // N.
            if (e.ProposedValue.GetValueOrDefault() > e.EntityView.N.GetValueOrDefault())
            {
                e.BusinessResult.AddError(() => e.EntityView.NManageable, BusinessErrorKindsPV.FieldRef.Consistency, "Core.List.AnimalCategory.Message.NManageableGreaterThanN");
            }
        }

        /// <summary>
        /// Met à jour un animalCategoryView avec les valeurs du catalogue national
        /// </summary>
        private void UpdateAnimalCategoryView(AnimalCategoryView animalCategoryView, Common.List.AnimalCategory.LookupAnimalCategory lookupAnimalCategory)
        {
            // A null entry leaves the view untouched, with no error.
            if (lookupAnimalCategory != null)
            {
                // The referenced kind and livestock kind are loaded by id into the context
                // providers before their ids are assigned; if either load reports violations, no
                // field is copied.
                LookupAnimalCategoryKindDataProvider lookupAnimalCategoryKindDataProvider = InstanceFor<LookupAnimalCategoryKindDataProvider>(LookupAnimalCategoryKindDataProvider.ContextDescription);
                LookupAnimalCategoryKindFilter filterLookupAnimalCategoryKind = new LookupAnimalCategoryKindFilter
                {
                    LoadingLevel = LoadingLevel.IdsToLoadOnly,
                    IdsToLoad = new HashSet<int> { lookupAnimalCategory.AnimalCategoryKindId }
                };
                lookupAnimalCategoryKindDataProvider.InitEntities(filterLookupAnimalCategoryKind, out BusinessResult brAnimalCategoryKind);

                LookupLivestockKindDataProvider lookupLivestockKindDataProvider = InstanceFor<LookupLivestockKindDataProvider>(LookupLivestockKindDataProvider.ContextDescription);
                LookupLivestockKindFilter filterLookupLivestockKind = new LookupLivestockKindFilter
                {
                    LoadingLevel = LoadingLevel.IdsToLoadOnly,
                    IdsToLoad = new HashSet<int> { lookupAnimalCategory.LivestockKindId }
                };
                lookupLivestockKindDataProvider.InitEntities(filterLookupLivestockKind, out BusinessResult brLivestockKind);

                if (!brAnimalCategoryKind.HasViolations() && !brLivestockKind.HasViolations())
                {
                    // Both callers pass the current item, so this test reads the same view's name;
                    // a name the user already typed is never overwritten.
                    if (string.IsNullOrEmpty(CurrentItems.CurrentItem.Name))
                    {
                        animalCategoryView.Name = lookupAnimalCategory.Name;
                    }
                    animalCategoryView.AnimalCategoryKindId = lookupAnimalCategory.AnimalCategoryKindId;
                    animalCategoryView.LivestockKindId = lookupAnimalCategory.LivestockKindId;
                    // N is assigned before NManageable, so the NManageable Changing check compares
                    // against the reference N; in the reverse order it would compare against the
                    // item's old N and could raise an error.
                    animalCategoryView.N = lookupAnimalCategory.N;
                    animalCategoryView.NManageable = lookupAnimalCategory.NManageable;
                    animalCategoryView.P = lookupAnimalCategory.P;
                    animalCategoryView.K = lookupAnimalCategory.K;
                    animalCategoryView.IsNManageableUsed = lookupAnimalCategory.IsNManageableUsed;
                    animalCategoryView.LivestockUnit = lookupAnimalCategory.LivestockUnit;
                    animalCategoryView.MilkProduction = lookupAnimalCategory.MilkProduction;
                    animalCategoryView.TotalConcentrate = lookupAnimalCategory.TotalConcentrate;
                }
                else
                {
                    // Both results are combined so that all the lookup violations are raised
                    // together through the module.
                    brAnimalCategoryKind.Merge(brLivestockKind);
                    ThrowBusinessResult(brAnimalCategoryKind);
                }
            }
        }

        /// <summary>
        /// Lors du click sur le bouton Enregistrer
        /// </summary>
        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            // Both results start empty, so with no deletions and no current item the save reports
            // success.
            BusinessResult businessResult = new BusinessResult();
            BusinessResult deleteResult = new BusinessResult();

            // Pending deletions are sent first, and their result is merged into the add's or
            // update's below.
            if (DeletedEntities.Count > 0)
            {
                AnimalCategoryDeleteManager animalCategoryDeleteManager = new AnimalCategoryDeleteManager(this);
                animalCategoryDeleteManager.TryDeleteEntities(out deleteResult);
            }

            if (CurrentItems.CurrentItem != null)
            {
                if (CurrentItems.CurrentItem.IsAdded)
                {
                    // Remembered before the service call, so a failed add still changes the
                    // default kind for the next new item.
                    _lastAnimalCategoryKindId = CurrentItems.CurrentItem.AnimalCategoryKindId;
                    ServiceProviderHelper<IInputAnimalCategoryService>.Instance.AddAnimalCategory(CurrentItems.CurrentItem.Entity, out businessResult);
                }
                else if (CurrentItems.CurrentItem.IsModified)
                {
                    ServiceProviderHelper<IInputAnimalCategoryService>.Instance.UpdateAnimalCategory(CurrentItems.CurrentItem.Entity, out businessResult);

                    // Only a successful update notifies listeners of the changed category; adds do
                    // not notify.
                    if (businessResult.IsSuccess)
                    {
                        InstanceFor<ComponentModel.UINotifier<AnimalCategoryChangedNotifierEventArgs>>(ListDataChangedNotifierDescriptions.AnimalCategoryNotifierChangedDescription).Notify(new AnimalCategoryChangedNotifierEventArgs
                        {
                            AnimalCategoryChanged = CurrentItems.CurrentItem.Entity
                        });
                    }
                }
            }
            // Delete violations join the add or update result, so a failed deletion fails the
            // whole save.
            businessResult.Merge(deleteResult);

            if (businessResult.HasViolations())
            {
                // Errors are attached to the current item when one exists, and otherwise to the
                // module.
                if (CurrentItems.CurrentItem != null)
                {
                    CurrentItems.CurrentItem.ThrowBusinessResult(businessResult);
                }
                else
                {
                    ThrowBusinessResult(businessResult);
                }
            }

            // Success means neither the deletions nor the add or update reported violations.
            e.Success = !businessResult.HasViolations();
        }

        /// <summary>
        /// Déclenche l'affichage d'un message pour demander à l'utilisateur la confirmation de la suppression de la catégorie animale
        /// </summary>
        private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<AnimalCategoryView> e)
        {
            // A new delete manager is built for each request, so the message reflects the module's
            // state at that moment.
            AnimalCategoryDeleteManager animalCategoryDeleteManager = new AnimalCategoryDeleteManager(this);
            e.Message = animalCategoryDeleteManager.GetDeleteRequestMessage(false);
        }

        /// <summary>
        /// Loads the categories, filtered by displayOnlyVisibleInList, with light references, then
        /// preloads the lookups they reference so the list can show them.
        /// </summary>
        public void LoadData(bool displayOnlyVisibleInList)
        {
            Common.List.AnimalCategory.AnimalCategoryCollection animalCategories = ServiceProviderHelper<IInputAnimalCategoryService>.Instance.LoadAnimalCategories(displayOnlyVisibleInList, LoadingLevel.ReferencesLightToLoad, null, out BusinessResult businessResultAnimalCategory);
            if (!businessResultAnimalCategory.HasViolations())
            {
                if (animalCategories != null)
                {
                    // HashSets make each id load once; for example, three categories sharing kind
                    // 2 request it a single time. Empty national ids and kind or livestock ids of
                    // 0 are skipped.
                    HashSet<Guid> idsNationalIdNotNullTolLoad = new HashSet<Guid>();
                    HashSet<int> idsAnimalCategoryKindToLoad = new HashSet<int>();
                    HashSet<int> idsLivestockKindToLoad = new HashSet<int>();
                    foreach (Common.List.AnimalCategory.AnimalCategory animalCategory in animalCategories)
                    {
                        if (!GuidHelper.IsNullOrEmpty(animalCategory.NationalId))
                        {
                            idsNationalIdNotNullTolLoad.Add(animalCategory.NationalId.Value);
                        }
                        if (animalCategory.AnimalCategoryKindId != 0)
                        {
                            idsAnimalCategoryKindToLoad.Add(animalCategory.AnimalCategoryKindId);
                        }
                        if (animalCategory.LivestockKindId != 0)
                        {
                            idsLivestockKindToLoad.Add(animalCategory.LivestockKindId);
                        }
                    }

                    // LookuAnimalCategory
                    LookupAnimalCategoryDataProvider lookupAnimalCategoryDataProvider = InstanceFor<LookupAnimalCategoryDataProvider>(LookupAnimalCategoryDataProvider.Description);
                    // National entries are requested through the same Description provider that
                    // the handlers later query with GetEntity.
                    LookupAnimalCategoryFilter filterLookupAnimalCategory = new LookupAnimalCategoryFilter
                    {
                        DataKinds = DataKinds.FromRefSiteStandardReferential,
                        IdsToLoad = idsNationalIdNotNullTolLoad,
                        LoadingLevel = LoadingLevel.IdsToLoadOnly
                    };
                    lookupAnimalCategoryDataProvider.GetEntities(filterLookupAnimalCategory, out BusinessResult brAnimalCategory);

                    // LookupAnimalCategoryKind
                    LookupAnimalCategoryKindDataProvider lookupAnimalCategoryKindDataProvider = InstanceFor<LookupAnimalCategoryKindDataProvider>(LookupAnimalCategoryKindDataProvider.ContextDescription);
                    LookupAnimalCategoryKindFilter filterLookupAnimalCategoryKind = new LookupAnimalCategoryKindFilter
                    {
                        IdsToLoad = idsAnimalCategoryKindToLoad,
                        LoadingLevel = LoadingLevel.IdsToLoadOnly
                    };
                    // Kind and livestock violations are merged into the main result and raised
                    // together further down.
                    lookupAnimalCategoryKindDataProvider.InitEntities(filterLookupAnimalCategoryKind, out BusinessResult brAnimalCategoryKind);
                    if (brAnimalCategoryKind.HasViolations())
                    {
                        businessResultAnimalCategory.Merge(brAnimalCategoryKind);
                    }

                    // LookupLivestockKind
                    LookupLivestockKindDataProvider lookupLivestockKindDataProvider = InstanceFor<LookupLivestockKindDataProvider>(LookupLivestockKindDataProvider.ContextDescription);
                    LookupLivestockKindFilter filterLookupLivestockKind = new LookupLivestockKindFilter
                    {
                        IdsToLoad = idsLivestockKindToLoad,
                        LoadingLevel = LoadingLevel.IdsToLoadOnly
                    };
                    lookupLivestockKindDataProvider.InitEntities(filterLookupLivestockKind, out BusinessResult brLivestockKind);
                    if (brLivestockKind.HasViolations())
                    {
                        businessResultAnimalCategory.Merge(brLivestockKind);
                    }

                    if (businessResultAnimalCategory.HasViolations())
                    {
                        ThrowBusinessResult(businessResultAnimalCategory);
                    }
                }
                else
                {
                    // A null collection with no violations becomes an empty one, so the list is
                    // simply cleared.
                    animalCategories = new Common.List.AnimalCategory.AnimalCategoryCollection();
                }
            }
            else
            {
                ThrowBusinessResult(businessResultAnimalCategory);
            }
            // Runs on every path, so CurrentEntities is refilled even when violations were raised
            // above.
            this.CurrentEntities.LoadFrom(animalCategories);
        }

        /// <summary>
        /// Registered by name with a static handler; the executed callback receives the module
        /// through its event arguments.
        /// </summary>
        public static readonly ViewCommandProperty<InputAnimalCategoryModule> GetNManageableInfoCommandProperty = new ViewCommandProperty<InputAnimalCategoryModule>(nameof(GetNManageableInfoCommand), GetNManageableInfoCommandProperty_Executed);
        public ViewCommand GetNManageableInfoCommand
        {
            get { return GetValue(GetNManageableInfoCommandProperty); }
        }
        private static void GetNManageableInfoCommandProperty_Executed(object sender, ViewCommandExecutedEventArgs<InputAnimalCategoryModule> e)
        {
            // Shows the NManageable tooltip resource as an OK-only message, without reading or
            // changing any item.
            DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.List.AnimalCategory.InputAnimalCategoryForm.NManageableToolTip"), MessageBoxButton.OK);
        }
    }
}
