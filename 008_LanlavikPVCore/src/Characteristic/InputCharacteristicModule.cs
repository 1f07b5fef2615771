/*
 * Drives the screen where users enter the characteristics of one concept (product destination,
 * parcel, crop zone or machinery), from loading through editing to saving. The constructor wires
 * every handler: lookup initializers, delete-confirmation texts, the 100-item add limit, default
 * values and the save hook. It also creates the filter module that the CharacteristicFilter
 * property and Load depend on. CurrentConcept is the shared state read by nearly every handler, so
 * it must be set before Load and before the user starts editing. Load fetches characteristics
 * through the service, and ManagerSaveExecuted writes deletions, then the addition, then the
 * update of the selected characteristic.
 */
#region using

using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Characteristic.Filter;
using Lanlavik.PV.Core.Characteristic.InputCharacteristic;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

#endregion

namespace Lanlavik.PV.Core.Characteristic
{
    /// <summary>Module de saisie des caractéristiques</summary> 
    public class InputCharacteristicModule : PVModule<Common.Characteristic.Characteristic, InputCharacteristic.CharacteristicView>
    {
        /// <summary>
        /// Passed as KindId when the multi-selection species lookup is opened by
        /// ShowBotanicalSpeciesLookupCommandExecute.
        /// </summary>
        private const string LookupBotSpeKindModal = "LookupBotanicalSpeciesKind"; // Code de l'aide de recherche pour le choix des espèces botaniques lors de l'ajout d'une caractéristique  

        /// <summary>
        /// Set by the first successful pass through Load so that the filter is loaded and given its
        /// concept only once for the module's lifetime.
        /// </summary>
        private bool _isFilterLoaded;

        #region Properties

        /// <summary>
        /// Read by the title, rights, defaults, lookups, delete manager and service calls; setting
        /// it after the first Load does not update the filter's concept.
        /// </summary>
        public Concept CurrentConcept { get; set; }

        /// <summary>
        /// Only product destinations and parcels get Modify on botanical species; any other concept
        /// yields NoRight.
        /// </summary>
        public Lanlavik.Rights.RightType BotanicalSpeciesRightType => CurrentConcept == Concept.ProductDestination ||
            CurrentConcept == Concept.Parcel ? RightType.Modify : RightType.NoRight;

        /// <summary>
        /// The resource key is built from the enum name, e.g. Concept.Parcel reads
        /// "Core.Characteristic.InputCharacteristicForm.ParcelTitle".
        /// </summary>
        public string Title => ApplicationResources.Instance.GetString($"Core.Characteristic.InputCharacteristicForm.{CurrentConcept.ToString()}Title");

        /// <summary> Droit du bouton de Navigation </summary>
        [DependOn("CurrentConcept")]
        public RightType ExtButtonNavigatorRight => CurrentItems.CurrentItem == null ||
                                                    FunctionManagerClientHelper.IsRightTypeConsultation(Lanlavik.Windows.Rights.FunctionManager.Instance, GetRightTypeId())
            ? RightType.NoRight
            : RightType.Modify;

        /// <summary>
        /// Récupère la fonction en fonction de la concept
        /// </summary>
        /// <returns>Code riktype</returns>
        public string GetRightTypeId()
        {
            // Any concept not handled by the switch leaves this empty string as the result.
            var rTId = "";
            // Each of the four concepts maps to its own fixed code, which ExtButtonNavigatorRight
            // passes to the function manager.
            switch (CurrentConcept)
            {
                case Concept.ProductDestination:
                    rTId = "267";
                    break;

                case Concept.Parcel:
                    rTId = "311";
                    break;

                case Concept.CropZone:
                    rTId = "309";
                    break;

                case Concept.Machinery:
                    rTId = "313";
                    break;
            }

            return rTId;
        }

        /// <summary> Critère de filtre </summary>
        public CharacteristicFilter CharacteristicFilter
        {
            // The cast relies on the constructor having assigned a CharacteristicFilterModule; any
            // other module type would throw here.
            get => ((CharacteristicFilterModule)BusinessFilterModule).CurrentEntity;
            set => ((CharacteristicFilterModule)BusinessFilterModule).CurrentEntity = value;
        }

        #endregion
       
        #region Constructors

        /// <summary> Constructeur </summary>
        public InputCharacteristicModule() : base(UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable)
        {
            //Evénement pour filtrer les noms d'espèces botanique
            LookupBotanicalSpeciesModule.LookupEvents[BotaSpeView.IdProperty].Initialize += LookupBotanicalSpeciesInitialize;
            //Evénement pour filtrer le type des caractéristiques lors d'une ajout
            LookupCharacteristicKindModule.LookupEvents[CharacteristicView.KindProperty].Initialize += LookupCharacteristicKindsInitialize;

            #region CurrentItemsPropertyDeleteRequestMessage Event

            // Evénement permettant de modifier la message pour la suppression d'une caractéristique
            CurrentItemsProperty.DeleteRequestMessage += CurrentItemsPropertyDeleteRequestMessage;

            #endregion

            #region CurrentItemsPropertyCurrentItemChange Event

            // Evénement permettant de surveiller le changement de l'item sélectionné
            CurrentItemsProperty.CurrentItemChange += CurrentItemsPropertyCurrentItemChange;

            // Evénement permettant de limiter le nombre de caractéristiques
            CurrentItemsProperty.PreviewAddItem += CurrentItemsProperty_PreviewAddItem;

            #endregion  
            

            // Evénement permettant d'initialiser les valeurs par défaut lors de l'ajout d'une caractéristique
            CharacteristicView.CharacteristicViewInstance.SetDefaultValues += CharacteristicViewInstance_SetDefaultValues;
                        
            //Evénement pour modifier le message de suppression des botanical species
            CharacteristicView.BotanicalSpeciesProperty.DeleteRequestMessage += BotanicalSpeciesPropertyDeleteRequestMessage;
            
            //Evénement pour modifier le message de suppression des listes de valeurs
            CharacteristicView.ItemListsProperty.DeleteRequestMessage += ItemListsPropertyDeleteRequestMessage;
           
            //Evénement pour modifier la visibilté du menu quand la caractéristique est modifié
            CharacteristicView.IsVisibleProperty.Changed += IsVisibleProperty_Changed;

            #region Gestion de la suppression et de l’ajout avec manager            
          
            //Evénement pour la gestion de la sauvegarde du manager
            Manager.SaveExecuted += ManagerSaveExecuted;

            #endregion

            // Must exist before Load or CharacteristicFilter are used, since both go through this
            // instance.
            BusinessFilterModule = new CharacteristicFilterModule();
            // Links the filter module back to this module as its host.
            BusinessFilterModule.HostModule = this;
        }

        private void CurrentItemsProperty_PreviewAddItem(object sender, PreviewAddItemEventArgs<CharacteristicView> e)
        {
            // The check runs before the add, so a list already holding 100 entries blocks the
            // 101st; a list of 99 still accepts one more.
            if (e.ListView.Count >= 100)
            {
                // The warning text is chosen per concept, e.g.
                // "...InputCharacteristicForm.MachineryAddWarning".
                DialogBox.Warning(ApplicationResources.Instance.GetString($"Core.Characteristic.InputCharacteristicForm.{CurrentConcept.ToString()}AddWarning"));
                // Marking the event handled keeps the new row from being added.
                e.Handled = true;
            }
        }


        /// <summary>Initialiser les valeurs par défaut</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CharacteristicViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<Common.Characteristic.Characteristic, CharacteristicView> e) => new CharacteristicInitializer
        {
            Characteristic = e.NewEntity,
            Concept = CurrentConcept
        }.Execute();

        /// <summary>
        /// enregistre une valeur modifiée
        /// </summary>
        /// <param name="sender">Contrôle pour lequel la propriété a changé d'état</param>
        /// <param name="e">donnnées de l'évènement</param>
        private void IsVisibleProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Characteristic.Characteristic, CharacteristicView, bool?> e)
        {

            // For product destinations IsVisibleInMaster tracks IsVisible exactly, with null
            // counting as false.
            if (CurrentConcept == Concept.ProductDestination)
            {
                e.EntityView.IsVisibleInMaster =
                    e.CurrentValue.HasValue && e.CurrentValue.Value;
            }
            else if (e.CurrentValue.HasValue && !e.CurrentValue.Value)
            {
                // For other concepts hiding a characteristic also hides it in the master, but
                // setting it visible or null leaves IsVisibleInMaster unchanged.
                e.EntityView.IsVisibleInMaster = false;
            }
        }
     

        #endregion

        #region LookupHandler

        /// <summary>Méthode pour initialiser le type des caractéristiques
        /// lors d'une ajout</summary>
        private void LookupCharacteristicKindsInitialize(object sender, InitializeLookupModuleEventArgs<LookupCharacteristicKindModuleParams> e)
        {
            // Hands the concept to the kind lookup so it can narrow the kinds offered.
            e.Params.Concept = CurrentConcept;
        }
       
        /// <summary>
        /// Méthode pour filtrer les noms d'espèce botanique
        /// </summary>
        private void LookupBotanicalSpeciesInitialize(object sender, InitializeLookupModuleEventArgs<LookupBotanicalSpeciesFilter> e)
        {
            // Without a selected characteristic AffectedBotaSpeIds is left as the lookup set it.
            if (CurrentItems.CurrentItem != null)
            {
                // Species rows without an Id, such as a row just added, are skipped; duplicates
                // collapse in the set.
                e.Params.AffectedBotaSpeIds = new HashSet<int>(CurrentItems
                    .CurrentItem
                    .BotanicalSpecies
                    .Where(item => item.Id.HasValue)
                    .Select(item => item.Id.Value)
                );
            }
            // A filtered search takes priority: it loads at DataKind level with the criteria text
            // and returns before the trigger is checked.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.DataKind;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                return;
            }
            // Only the list trigger switches to species level; other triggers keep the lookup's
            // default loading level.
            if (e.CurrentTrigger == InitializeTrigger.List)
            {
                e.Params.LoadingLevel = LoadingLevel.Speccies;
            }
        }

        #endregion

        #region PropertyDeleteRequestMessage

        /// <summary>
        /// Vérifier si on peut supprimer les caractéristiques
        /// </summary>
        private void CurrentItemsPropertyDeleteRequestMessage(object sender,DeleteRequestMessageEventArgs<CharacteristicView> e) => e.Message = new CharacteristicDeleteManager(this, InstanceOf<IInputCharacteristicService>(), CurrentConcept)
            .GetDeleteRequestMessage(e.DeleteItems.Any(item => item.Entity.IsSystem));


        /// <summary>
        /// Cette methode permet la mise à jour de la longueur maximum de caractères du prédéfini
        /// en fonction de la valeur saisie pour la taille
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CurrentItemsPropertyCurrentItemChange(object sender, CurrentItemChangeEventArgs<CharacteristicView> e)
        {
            // Only choice-list characteristics with a MaxLength change the limit; selecting any
            // other item leaves the last value in place.
            if (e.NewCurrentItem != null &&
                e.NewCurrentItem.Kind == CharacteristicKind.ChoicesList &&
                e.NewCurrentItem.MaxLength != null)
            {
                // The limit is set on the shared NameProperty, so it applies to every item-list
                // row edited afterwards.
                ItemListVariableView.NameProperty.MaxLength = (int) e.NewCurrentItem.MaxLength;
            }
        }

        /// <summary>
        /// Modifier le message pour la suppression de l'espèce botanique 
        /// </summary>
        private void BotanicalSpeciesPropertyDeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<BotaSpeView> e)
        {
            // A single row still being added with no species chosen (Id null or at most 0) gets a
            // null message, so no confirmation text is built for it.
            if (e.DeleteItems.Count == 1 && CurrentItems.CurrentItem.BotanicalSpecies.CurrentItem.IsAdding &&
                (CurrentItems.CurrentItem.BotanicalSpecies.CurrentItem.Id == null ||
                 CurrentItems.CurrentItem.BotanicalSpecies.CurrentItem.Id.Value <= 0))
            {
                e.Message = null;
            }
            else
            {
                // Any other case, including several rows, builds the text from the species names.
                e.Message = GetBotaSpeDeleteMessage(e.DeleteItems);
            }
        } 

        /// <summary>
        /// Picks the wording by count: 1 gives a sentence with that name, 2 to 5 a bulleted list,
        /// more than 5 only the number, e.g. 8 species give the large-list text with 8.
        /// </summary>
        public string GetBotaSpeDeleteMessage(IList<BotaSpeView> botaSpes)
        {
            if (botaSpes.Count == 1)
            {
                // A row without an Id shows an empty name instead of calling GetName.
                return string.Format(CultureInfo.CurrentCulture, ResourcesString.GetString("Core.Characteristic.Message.ConfirmBotaSpeDeleteOneEntityMessage"), botaSpes[0].Id.HasValue ? GetName(botaSpes[0].Id.Value) : string.Empty);
            }
            if (botaSpes.Count <= 5)
            {
                // For species A and B this builds "\n - A\n - B"; an empty list also lands here
                // and yields "\n - ".
                var message = "\n - " + string.Join("\n - ", botaSpes.Select(item => item.Id.HasValue ? GetName(item.Id.Value) : string.Empty));
                return string.Format(CultureInfo.CurrentCulture, ResourcesString.GetString("Core.Characteristic.Message.ConfirmBotaSpeDeleteSmallListMessage"), message);
            }
            if (botaSpes.Count > 5)
            {
                return string.Format(CultureInfo.CurrentCulture, ResourcesString.GetString("Core.Characteristic.Message.ConfirmBotaSpeDeleteLargeListMessage"), botaSpes.Count);
            }
            return string.Empty;
        }

        /// <summary>
        /// Modifier le message pour la suppression de la liste de valeur 
        /// </summary>
        private void ItemListsPropertyDeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<ItemListVariableView> e)
        {
            // As for species, a lone row being added with a blank or whitespace name gets a null
            // message.
            if (e.DeleteItems.Count == 1 && CurrentItems.CurrentItem.ItemLists.CurrentItem.IsAdding &&
                string.IsNullOrWhiteSpace(CurrentItems.CurrentItem.ItemLists.CurrentItem.Name))
            {
                e.Message = null;
            }
            else
            {
                e.Message = GetItemListVariableDeleteMessage(e.DeleteItems);
            }
        }

        /// <summary>
        /// Static twin of GetBotaSpeDeleteMessage using the entered names directly, with the same
        /// 1, 2 to 5 and over 5 thresholds.
        /// </summary>
        public static string GetItemListVariableDeleteMessage(IList<ItemListVariableView> itemLists)
        {
            if (itemLists.Count == 1)
            {
                return string.Format(CultureInfo.CurrentCulture, ResourcesString.GetString("Core.Characteristic.Message.ConfirmItemListVariableDeleteOneEntityMessage"), itemLists[0].Name);
            }
            if (itemLists.Count <= 5)
            {
                var message = "\n - " + string.Join("\n - ", itemLists.Select(item => item.Name));
                return string.Format(CultureInfo.CurrentCulture, ResourcesString.GetString("Core.Characteristic.Message.ConfirmItemListVariableDeleteSmallListMessage"), message);
            }
            if (itemLists.Count > 5)
            {
                return string.Format(CultureInfo.CurrentCulture, ResourcesString.GetString("Core.Characteristic.Message.ConfirmItemListVariableDeleteLargeListMessage"), itemLists.Count);
            }
            return string.Empty;
        }

        /// <summary>
        /// Each call resolves one id through the species data provider, so a list of five names
        /// makes five lookups.
        /// </summary>
        public string GetName(int botaSpeId) => InstanceFor(LookupBotanicalSpeciesDataProvider.ContextDescription).GetEntity(botaSpeId).Name;
        #endregion

        #region ShowBotanicalSpeciesLookup

        /// <summary>
        /// Commande pour afficher les espèces botaniques
        /// </summary>
        public ViewCommand ShowBotanicalSpeciesLookupCommand => GetValue(ShowBotanicalSpeciesLookupCommandProperty);

        /// <summary>
        /// Description de la commande pour afficher les espèces botaniques
        /// </summary>
        public static readonly ViewCommandProperty<InputCharacteristicModule> ShowBotanicalSpeciesLookupCommandProperty = new ViewCommandProperty<InputCharacteristicModule>("ShowBotanicalSpeciesLookupCommand", ShowBotanicalSpeciesLookupCommandExecute);

        /// <summary>
        /// Afficher l'aide de recherche pour les espèces botaniques
        /// </summary>
        private static void ShowBotanicalSpeciesLookupCommandExecute(object sender, ViewCommandExecutedEventArgs<InputCharacteristicModule> e)
        {
            // Does nothing unless a characteristic is selected and has a species list.
            if (e.EntityView.CurrentItems.CurrentItem != null && e.EntityView.CurrentItems.CurrentItem.BotanicalSpecies != null)
            {
                // First discards a lone species row that was added but never given an id, so it is
                // not read as a selection.
                if (e.EntityView.CurrentItems.CurrentItem.BotanicalSpecies.Count == 1 && e.EntityView.CurrentItems.CurrentItem.BotanicalSpecies[0].IsAdding)
                {
                    var id = e.EntityView.CurrentItems.CurrentItem.BotanicalSpecies[0].Id;
                    if (id == null || id <= 0)
                    {
                        // Cancelling on the list removes the pending new row.
                        e.EntityView.CurrentItems.CurrentItem.BotanicalSpecies.CancelEdit();
                    }
                }
                if (e.EntityView.CurrentItems.CurrentItem.BotanicalSpecies.CurrentItem != null)
                {
                    var id = e.EntityView.CurrentItems.CurrentItem.BotanicalSpecies.CurrentItem.Id;
                    // An unfinished new current row is cancelled; an existing or completed row
                    // must validate before the lookup may open.
                    if (e.EntityView.CurrentItems.CurrentItem.BotanicalSpecies.CurrentItem.IsAdding && (id == null || id <= 0))
                    {
                        e.EntityView.CurrentItems.CurrentItem.BotanicalSpecies.CurrentItem.CancelEdit();
                    }
                    else if (!e.EntityView.CurrentItems.CurrentItem.BotanicalSpecies.CurrentItem.Validate(CultureInfo.CurrentCulture))
                    {
                        return;// Si l'item en cours est invalide, on ne peut rien faire de plus...
                    }
                }

                // Reads Id.Value for every row, so rows without an id must have been cancelled
                // above, or this throws.
                var previousBotaSpes = e.EntityView.CurrentItems.CurrentItem.BotanicalSpecies.Select(item => item.Id.Value).ToList();

                var lookupHelper = LookupHelper.CreateHelper(e.EntityView);
                lookupHelper.KindId = LookupBotSpeKindModal;
                lookupHelper.IsMultiSelection = true;
                lookupHelper.SelectedKeys = new List<int>(previousBotaSpes);
                // The initializer is attached only around Show and detached right after, so it
                // applies to this lookup instance alone.
                LookupBotanicalSpeciesModule.LookupEvents[lookupHelper].Initialize += e.EntityView.LookupBotanicalSpeciesInitializeForSelector;
                // SelectedKeys is read as soon as Show returns, which is taken as the user's final
                // choice.
                lookupHelper.Show();
                LookupBotanicalSpeciesModule.LookupEvents[lookupHelper].Initialize -= e.EntityView.LookupBotanicalSpeciesInitializeForSelector;

                // Si la sélection a changé, il faut gérer l’ajout d'entitées
                if (!previousBotaSpes.SequenceEqual(lookupHelper.SelectedKeys.Cast<int>()))
                {
                    try
                    {
                        // Started inside the try so the finally always stops the wait cursor, even
                        // if adding or removing throws.
                        Lanlavik.PV.Common.Hourglass.StartWait();

                        bool containsNewId = lookupHelper.SelectedKeys.Cast<int>().Except(previousBotaSpes).Any();
                        if (containsNewId)
                        {
                            // Each newly picked id gets a fresh row, e.g. previous [3, 7] and
                            // selected [7, 9] add a row for 9.
                            foreach (int id in lookupHelper.SelectedKeys.Cast<int>().Except(previousBotaSpes))
                            {
                                e.EntityView.CurrentItems.CurrentItem.BotanicalSpecies.Add();
                                e.EntityView.CurrentItems.CurrentItem.BotanicalSpecies.CurrentItem.Id = id;
                            }
                        }
                        // The list is materialized with ToList before removing so the collection
                        // is not changed while enumerated; in the example the row for 3 goes.
                        foreach (var removedValue in e.EntityView.CurrentItems.CurrentItem.BotanicalSpecies.Where(item => !lookupHelper.SelectedKeys.Cast<int>().Contains(item.Id.Value)).ToList())
                        {
                            e.EntityView.CurrentItems.CurrentItem.BotanicalSpecies.Remove(removedValue);
                        }
                    }
                    finally
                    {
                        Hourglass.StopWait();
                    }
                }
            }
        }

        /// <summary>
        /// Evénement pour filtrer les espèces botanique pour un ajout (avec un état par défaut)
        /// </summary>
        private void LookupBotanicalSpeciesInitializeForSelector(object sender, InitializeLookupModuleEventArgs<LookupBotanicalSpeciesFilter> e)
        { 
            // Restricts the selector to species data and marks the rows already on the
            // characteristic as selected.
            e.Params.DataKinds = DataKinds.Speccies;
            e.Params.LoadingLevel = LoadingLevel.Speccies; 
            // Uses Id.Value on each row, relying on the caller having cancelled rows without ids.
            e.Params.SelectedKeys = new HashSet<int>(CurrentItems.CurrentItem.BotanicalSpecies.Select(item => item.Id.Value));
        }

        #endregion

        #region UI Load

        /// <summary>
        /// Méthode pour le chargement des caractéristiques etc
        /// </summary>
        public bool Load()
        {
            // The filter is loaded and bound to the concept on the first call only; later calls
            // reuse it as edited by the user.
            if (!_isFilterLoaded)
            {
                BusinessFilterModule.LoadFilter();
                CharacteristicFilter.Concept = CurrentConcept;
                _isFilterLoaded = true;
            }

            // Each call queries the service again with the current filter criteria.
            var result = InstanceOf<IInputCharacteristicService>().Load(CharacteristicFilter);
            if (!result.IsSuccess)
            {
                // On failure the result is reported and the entities already shown are left
                // untouched.
                CheckBusinessResult(result);
                return false;
            }
            // Sorting happens before LoadFrom so the views are built from ordered item lists.
            SortItemLists(result.Value);
            CurrentEntities.LoadFrom(result.Value);
            return true;
        }

        /// <summary>
        /// Trier les prédéfinis
        /// </summary>
        private static void SortItemLists(IEnumerable<Common.Characteristic.Characteristic> characs)
        {
            foreach (var item in characs)
            {
                // Sorts names case-insensitively in the current culture; when the second item is
                // null the first is placed after it.
                item.ItemLists.Sort((item1, item2) => item2 != null ? string.Compare(item1.Name, item2.Name, true, CultureInfo.CurrentCulture) : 1);
            }
        }

        #endregion

        #region ManagerSaveExecuted

        /// <summary>Méthode appelée lors de la sauvegarde : suppression, ajout et modification des caractéristiques</summary>
        private void ManagerSaveExecuted(object sender, ExecutedEventArgs e)
        {
            // Steps accumulate in one result, and each later step runs only while it is still
            // successful.
            var result = new BusinessResult();
            //Supprimer les items
            if (DeletedEntities.Any())
            {
                // Deletion comes first, so a failed delete stops the add and the update.
                result.Merge(new CharacteristicDeleteManager(this, InstanceOf<IInputCharacteristicService>(), CurrentConcept).TryDeleteEntities());
            }

            //Ajouter les  items
            if (result.IsSuccess && CurrentItems.CurrentItem != null &&
                CurrentItems.CurrentItem.IsAdded)
            {
                // Only the selected characteristic is sent, wrapped in a one-element list, and
                // only when it is new.
                result.Merge(InstanceOf<IInputCharacteristicService>().Add(CurrentConcept, new List<Common.Characteristic.Characteristic> { CurrentItems.CurrentItem.Entity }));
            }

            //Modifier les  items
            if (result.IsSuccess && CurrentItems.CurrentItem != null &&
                CurrentItems.CurrentItem.IsModified)
            {
                // The same selected item is sent for update if it is also marked modified.
                result.Merge(InstanceOf<IInputCharacteristicService>().Update(CurrentConcept, new List<Common.Characteristic.Characteristic> { CurrentItems.CurrentItem.Entity }));
            }
            
            if (!result.IsSuccess)
            {
                // Setting Success to false makes the manager treat the whole save as failed.
                e.Success = false; //Faire échec à la sauvegarde 
                CheckBusinessResult(result);
            }
        }
        #endregion

        #region BusinessFilter

        /// <summary>
        /// Etat du filtre 
        /// </summary>
        public override bool HasBusinessFilterApplied
        {
            // True when at least one species id is chosen or the used-species-only flag is set; &&
            // binds tighter than ||, so either condition alone is enough.
            get =>
                CharacteristicFilter.BotanicalSpeciesIds != null &&
                CharacteristicFilter.BotanicalSpeciesIds.Count > 0 ||
                CharacteristicFilter.DisplayOnlyUsedBotanicalSpecies;
            // The base value is stored but the getter above never reads it, so the state always
            // comes from the filter.
            set => base.HasBusinessFilterApplied = value;
        }
        #endregion

    }
}
