/*
 * Drives the screen where average livestock rows are listed, edited and saved for the farms and
 * harvest year held in the module's filter settings. Each row carries an animal category, a
 * quantity, N and P figures, presence times and a list of linked fertilizers. LoadData fetches the
 * rows through IInputAverageLivestockService, fills the lookup providers for categories, supplies,
 * category kinds and livestock kinds in batches, then sets the derived display fields of each row.
 * The constructor wires property Changing and Changed handlers that validate input and keep
 * dependent values in step, such as building presence and each fertilizer line's produced
 * quantity. Saving goes through Manager_SaveExecuted, which handles deletions first and then adds
 * or updates the current row. Commands open the generation, effluent stock, meadow presence and
 * fertilizer forms, and the PER right properties are recomputed from the display flags of the
 * selected category.
 */
using Lanlavik.Windows;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing.AverageLivestock;
using Lanlavik.PV.Core.Fertilizing.AverageLivestock.InputAverageLivestock;
using Lanlavik.PV.Common.List.AnimalCategory;
using Lanlavik.PV.Core.List.AnimalCategory;
using Lanlavik.PV.Core.List.HarvestYear;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Lanlavik.Data.Query;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.Supply;
using Lanlavik.Rights;
using Lanlavik.PV.Common.Settings;
using System.Windows;
using Lanlavik.PV.Core.Supply.Fertilizer;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.ServiceModel;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Fertilizing.EffluentStock;
using Lanlavik.PV.Core.UIEntityForm;
using System.Windows.Media;
using System;
using Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer;
using UIModalForm = Lanlavik.PV.Common.UIModalForm;

namespace Lanlavik.PV.Core.Fertilizing.AverageLivestock
{
    /// <summary>
    ///Classe représentant le module associée à la Vue InputAverageLivestock
    /// </summary>
    public class InputAverageLivestockModule : PVModule<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView>
    {
        #region Commands
        /// <summary>
        /// Propriété de la commande de génération des besoins moyens du troupeau
        /// </summary>
        public static readonly ViewCommandProperty<InputAverageLivestockModule> SelectHarvestYearCommandProperty = new ViewCommandProperty<InputAverageLivestockModule>(nameof(SelectHarvestYearCommand), SelectHarvestYearCommandProperty_Execute);

        /// <summary>
        /// Propriété de la commande d'ouverture des stocks d'effluents
        /// </summary>
        public static readonly ViewCommandProperty<InputAverageLivestockModule> EffluentStockCommandProperty = new ViewCommandProperty<InputAverageLivestockModule>(nameof(EffluentStockCommand), EffluentStockCommandProperty_Execute);

        /// <summary>
        /// Propriété de la commande d'information du N maîtrisable
        /// </summary>
        public static readonly ViewCommandProperty<InputAverageLivestockModule> GetNManageableInfoCommandProperty = new ViewCommandProperty<InputAverageLivestockModule>(nameof(GetNManageableInfoCommand), GetNManageableInfoCommandProperty_Executed);

        /// <summary>
        /// Propriété de la commande d'ouverture de la présence quinzaine en prairie
        /// </summary>
        public static readonly ViewCommandProperty<InputAverageLivestockModule> OpenFortnightMeadowPresenceCommandProperty = new ViewCommandProperty<InputAverageLivestockModule>(nameof(OpenFortnightMeadowPresenceCommand), OpenFortnightMeadowPresenceCommandProperty_Execute, OpenFortnightMeadowPresenceCommandProperty_CanExecute);

        /// <summary>
        /// Propriété de l'année de récolte en cours
        /// </summary>
        public static readonly ViewValueProperty<ListOfEntities<Common.Fertilizing.AverageLivestock.AverageLivestock>, InputAverageLivestockModule, int> CurrentHarvestYearProperty = new ViewValueProperty<ListOfEntities<Common.Fertilizing.AverageLivestock.AverageLivestock>, InputAverageLivestockModule, int>(nameof(CurrentHarvestYear));

        /// <summary>
        /// Commande de génération des besoins moyens du troupeau
        /// </summary>
        public ViewCommand SelectHarvestYearCommand
        {
            // Resolved through SelectHarvestYearCommandProperty, which binds the command to
            // SelectHarvestYearCommandProperty_Execute.
            get { return GetValue(SelectHarvestYearCommandProperty); }
        }

        /// <summary>
        /// Exécution de la commande de génération
        /// </summary>
        /// <param name="sender">Emetteur</param>
        /// <param name="e">Paramètres</param>
        private static void SelectHarvestYearCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputAverageLivestockModule> e)
        {
            // Pending edits must first be saved through the manager. A false return stops the
            // command before any dialog opens, so the reload that follows a generation cannot
            // throw away unsaved changes.
            if (e.EntityView.Manager.SaveExecutedDefault(e.EntityView))
            {
                // The generation form is built with this module's filter settings, and its module
                // is put in edit mode before it is shown, so the harvest year can be chosen in the
                // dialog.
                var form = new Lanlavik.PV.Core.Fertilizing.AverageLivestock.AverageLivestocksGenerationForm(e.EntityView.AverageLivestockDefaultFilterSettings);
                form.Module.BeginEdit();
                if (form.ShowDialog() == DialogResult.OK)
                {
                    // The generation keeps the farm ids of the screen's filter but targets the
                    // year picked in the dialog. The screen's own harvest year id is passed
                    // separately as the second argument.
                    var returnObj = ServiceProviderHelper<IInputAverageLivestockService>.Instance.GenerateAverageLivestocks(new DefaultFilterSettings { FarmIds = e.EntityView.AverageLivestockDefaultFilterSettings.FarmIds, HarvestYearId = form.Module.SelectedHarvestYear.Id }, e.EntityView.AverageLivestockDefaultFilterSettings.HarvestYearId);
                    // Only a successful call that returns a count above zero reloads the list and
                    // moves to its first row. A successful call that returns 0 falls into the else
                    // branch and is raised through ThrowBusinessResult in the same way as a
                    // failure.
                    if (returnObj.IsSuccess && returnObj.Value > 0)
                    {
                        e.EntityView.LoadData();
                        e.EntityView.CurrentItems.MoveCurrentToFirst();
                    }
                    else
                    {
                        e.EntityView.ThrowBusinessResult(returnObj);
                    }
                }
            }
        }

        /// <summary>
        /// Execute Effluent Stock Form
        /// </summary>
        public ViewCommand EffluentStockCommand
        {
            // Resolved through EffluentStockCommandProperty. It has no CanExecute handler, so it
            // is enabled whatever the selection.
            get { return GetValue(EffluentStockCommandProperty); }
        }

        /// <summary>
        /// Exécute la commande du module
        /// </summary>
        /// <param name="sender">Emetteur</param>
        /// <param name="e">Paramètres</param>
        private static void EffluentStockCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputAverageLivestockModule> e)
        {
            // Shows the effluent stock form through its shared proxy. No row, filter or year from
            // this module is passed along.
            InputEffluentStockFormProxy.Instance.Show();
        }

        /// <summary>
        /// Commande d'ouverture du message d'information du N maîtrisable
        /// </summary>
        public ViewCommand GetNManageableInfoCommand
        {
            // Resolved through GetNManageableInfoCommandProperty. The command only shows a message
            // and changes no data.
            get { return GetValue(GetNManageableInfoCommandProperty); }
        }

        /// <summary>
        /// Exécute la commande d'ouverture du message d'information du N maîtrisable
        /// </summary>
        /// <param name="sender">Emetteur</param>
        /// <param name="e">Paramètres</param>
        private static void GetNManageableInfoCommandProperty_Executed(object sender, ViewCommandExecutedEventArgs<InputAverageLivestockModule> e)
        {
            // The N manageable tooltip text is read from the application resources and shown in a
            // message box with a single OK button.
            DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Fertilizing.AverageLivestock.InputAverageLivestockForm.NManageableToolTip"), System.Windows.MessageBoxButton.OK);
        }

        /// <summary>
        /// Ouvre la form de présence quinzaine en prairie
        /// </summary>
        public ViewCommand OpenFortnightMeadowPresenceCommand
        {
            // Resolved through OpenFortnightMeadowPresenceCommandProperty, which also wires the
            // CanExecute handler below.
            get { return GetValue(OpenFortnightMeadowPresenceCommandProperty); }
        }

        /// <summary>
        /// Exécute la commande OpenFortnightMeadowPresenceCommand
        /// </summary>
        /// <param name="sender">Emetteur</param>
        /// <param name="e">Paramètres</param>
        private static void OpenFortnightMeadowPresenceCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputAverageLivestockModule> e)
        {
            Guid? averageLivestockEntityId;
            decimal meadowPresence;
            string animalCategoryName = null;
            // Launched from the ribbon (parameter "FromRibon") with more than one row selected,
            // the dialog opens with no row id, a null category name and meadow presence 0. In
            // every other case, including a ribbon launch with a single selected row, the current
            // row seeds the dialog.
            if (e.Parameter?.ToString() == "FromRibon" && e.EntityView.CurrentItems.SelectedItems.Count > 1)
            {
                averageLivestockEntityId = null;
                meadowPresence = 0;
            }
            else
            {
                // The category name comes from the cached category provider. When the category is
                // not cached, the name stays null and the dialog opens without it.
                var averageLivestockEntity = e.EntityView.CurrentItems.CurrentItem.UpdatingEntity;
                var animalCategory = e.EntityView.InstanceFor<LookupAnimalCategoryDataProvider>(LookupAnimalCategoryDataProvider.Description).GetEntity(averageLivestockEntity.AnimalCategoryId);
                if (animalCategory != null)
                {
                    animalCategoryName = animalCategory.Name;
                }
                averageLivestockEntityId = averageLivestockEntity.Id;
                meadowPresence = averageLivestockEntity.MeadowPresence;
            }
            BusinessResult result = null;
            using (var inputDailyDurationMeadowPresenceForm = new InputDailyDurationMeadowPresenceForm())
            {
                // Collects the livestock kind ids of every selected row. If any of them is the
                // poultry kind, recalculateTimeInBarn is false. For example, a selection of two
                // rows where one is poultry turns it off for the whole dialog.
                var selectedItems = new HashSet<int>(e.EntityView.CurrentItems.SelectedItems.Select(item => item.LivestockKindId));
                var recalculateTimeInBarn = !selectedItems.Contains((int)Common.List.AnimalCategory.AnimalCategoryKinds.Poultry);
                // The dialog receives the seed values and the barn flag. Nothing is written back
                // unless it closes with OK.
                var dialogResult = inputDailyDurationMeadowPresenceForm.ShowModal(animalCategoryName, averageLivestockEntityId, meadowPresence, recalculateTimeInBarn);
                if (dialogResult == DialogResult.OK)
                {
                    // Every selected row receives the same values from the dialog's current item,
                    // written with SetValueWithoutEdit. Each row is then sent to
                    // UpdateAverageLivestock with the Full info level, so this command persists
                    // directly rather than waiting for Manager_SaveExecuted.
                    foreach (var averageLivestock in e.EntityView.CurrentItems.SelectedItems)
                    {
                        // The fortnight views are unwrapped to their entities. A new list is built
                        // for each row, but each of these lists holds the same fortnight entity
                        // objects.
                        averageLivestock.SetValueWithoutEdit(AverageLivestockView.FortnightMeadowPresencesProperty, inputDailyDurationMeadowPresenceForm.Module.CurrentItem.FortnightMeadowPresences.Select(view => view.Entity).ToList());
                        // Attendance, meadow, building and course times take the dialog's farm,
                        // meadow, barn and course month counts, in that pairing.
                        averageLivestock.SetValueWithoutEdit(AverageLivestockView.AttendanceTimeProperty, inputDailyDurationMeadowPresenceForm.Module.CurrentItem.FarmPresenceMonthCount);
                        averageLivestock.SetValueWithoutEdit(AverageLivestockView.MeadowPresenceProperty, inputDailyDurationMeadowPresenceForm.Module.CurrentItem.MeadowPresenceMonthCount);
                        averageLivestock.SetValueWithoutEdit(AverageLivestockView.BuildingPresenceProperty, inputDailyDurationMeadowPresenceForm.Module.CurrentItem.BarnPresenceMonthCount);
                        averageLivestock.SetValueWithoutEdit(AverageLivestockView.CourseTimeProperty, inputDailyDurationMeadowPresenceForm.Module.CurrentItem.CourseTimeMonthCount);

                        // The same result variable is reused for each row's update, so after the
                        // loop it holds only the last row's outcome.
                        ServiceProviderHelper<IInputAverageLivestockService>.Instance.UpdateAverageLivestock(new AverageLivestockFilter
                        {
                            AverageLivestockInfoLevel = AverageLivestockInfoLevel.Full
                        }, averageLivestock.Entity, out result);
                        // Checked against the module after each row's update rather than once at
                        // the end.
                        e.EntityView.CheckBusinessResult(result);
                    }
                }
            }
        }

        /// <summary>
        /// Détermine si la commande OpenFortnightMeadowPresenceCommand peut s'exécuter
        /// </summary>
        /// <param name="sender">Emetteur</param>
        /// <param name="e">Paramètres</param>
        private static void OpenFortnightMeadowPresenceCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputAverageLivestockModule> e)
        {
            // Enabled only when there is a current row, because the single-row branch of the
            // execute handler reads CurrentItems.CurrentItem.UpdatingEntity.
            e.CanExecute = e.EntityView.CurrentItem != null;
        }
        #endregion

        #region Actions

        /// <summary>
        /// Commande d'affichage de la fiche engrais
        /// </summary>
        public DelegateCommand ShowFertilizerInputCommand
        {
            get
            {
                // Built lazily on first read and cached in _showFertilizerInputCommand, so every
                // binding receives the same command instance.
                if (_showFertilizerInputCommand is null)
                {
                    _showFertilizerInputCommand = new DelegateCommand(nameof(ShowFertilizerInputCommand), typeof(InputAverageLivestockModule), ShowFertilizerInputCommand_Execute);
                }
                return _showFertilizerInputCommand;
            }
        }

        /// <summary>
        /// Backing field of ShowFertilizerInputCommand. It stays null until the getter first runs.
        /// </summary>
        DelegateCommand _showFertilizerInputCommand;

        /// <summary>
        /// Exécute la commande d'affichage de la fiche engrais
        /// </summary>
        /// <param name="parameter"></param>
        private void ShowFertilizerInputCommand_Execute(object parameter)
        {
            // Opens the fertilizer of the current line of the current row. Both a current row and
            // a current fertilizer line are needed here.
            DisplaySupplyForm(CurrentItems.CurrentItem.AverageLivestockFertilizers.CurrentItem.FertilizerId);
        }

        /// <summary>
        /// Permet d'afficher le fiche d'un engrais
        /// </summary>
        /// <param name="supplyId">Id de l'engrais</param>
        private void DisplaySupplyForm(Guid supplyId)
        {
            // A separate InputFertilizerModule is built just to show one fertilizer. It gets a new
            // filter, loads its business filter module, takes this screen's DefaultFilter as the
            // filter's default settings, and only then loads the fertilizer.
            var fertilizerModule = new InputFertilizerModule();
            fertilizerModule.FertilizerFilter = new Common.Supply.Fertilizer.FertilizerFilter();
            fertilizerModule.LoadBusinessFilterModule();
            // DefaultFilter returns this module's own settings object, so the fertilizer module
            // shares it rather than receiving a copy.
            fertilizerModule.FertilizerFilter.DefaultFilterSettings = DefaultFilter;
            fertilizerModule.LoadFertilizer(supplyId);
            // The detail control binds to the fertilizer module's items, so it shows the
            // fertilizer loaded just above.
            var detailControl = new InputFertilizerDetailControl();
            detailControl.DataContext = fertilizerModule.CurrentItems;
            // The modal form takes its title from the application resources. The using block
            // disposes of it once ShowDialog returns.
            using (var modalForm = new UIModalForm(fertilizerModule, detailControl, ApplicationResources.Instance.GetString("Core.Supply.Fertilizer.InputFertilizerForm.FertilizerListTitle")))
            {
                modalForm.ShowDialog(false);
            }
        }


        #endregion

        #region Properties

        /// <summary>
        /// Année de récolte en cours
        /// </summary>
        public int CurrentHarvestYear
        {
            // Set by LoadData from the YearId of the harvest year found in the lookup.
            // AverageLivestockGenerationLabel depends on it.
            get { return GetValue(CurrentHarvestYearProperty); }
            set { SetValue(CurrentHarvestYearProperty, value); }
        }

        /// <summary>
        /// Droit de l'onglet "Détail de la campagne"
        /// </summary>
        [DependOn(nameof(CurrentItems) + "[AnyItems]." + nameof(AverageLivestockView.IsSelected))]
        [DependOn(nameof(CurrentItems) + "." + nameof(ListViewBase<AverageLivestockView>.CurrentPosition))]
        public RightType DetailTabRightType
        {
            get
            {
                // ReadWrite only when exactly one row is selected. No selection or a
                // multi-selection gives Read, so the detail tab becomes read-only. It is
                // re-evaluated when any row's IsSelected flag or the current position changes.
                return CurrentItems.SelectedItems.Count == 1 ? RightType.ReadWrite : RightType.Read;
            }
        }

        /// <summary>
        /// Retourne le droit en lecture ou lecture/ecriture de la fiche produit engrais
        /// </summary>
        [DependOn(nameof(CurrentItems) + "." + nameof(CurrentItem) + "." + nameof(AverageLivestockView.AverageLivestockFertilizers) + "." + nameof(ListViewBase<AverageLivestockFertilizerView>.Count))]
        public RightType LookupFertilizerProductionRightType
        {
            get
            {
                // ReadWrite when there is a current row with at least one fertilizer line. No
                // current row, or an empty fertilizer list, gives Read.
                if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.AverageLivestockFertilizers.Count >= 1)
                {
                    return RightType.ReadWrite;
                }
                else
                {
                    return RightType.Read;
                }
            }
        }

        /// <summary>
        /// Filtre par défaut associé aux données de moyens besoins troupeaux
        /// </summary>
        public DefaultFilterSettings AverageLivestockDefaultFilterSettings
        {
            get { return _averageLivestockDefaultFilterSettings; }
            // A new value is stored and two change notifications are raised, one for this property
            // and one for AverageLivestockGenerationLabel. The DefaultFilter override writes the
            // same field without raising anything.
            set
            {
                _averageLivestockDefaultFilterSettings = value;
                RaisePropertyChanged("AverageLivestockDefaultFilterSettings");
                RaisePropertyChanged("AverageLivestockGenerationLabel");
            }
        }

        /// <summary>
        /// Filtre par défaut associé aux données de moyens besoins troupeaux override
        /// </summary>
        public override DefaultFilterSettings DefaultFilter
        {
            // Shares _averageLivestockDefaultFilterSettings with
            // AverageLivestockDefaultFilterSettings, so the base module's DefaultFilter and the
            // screen's filter are always the same object. Assigning through this setter raises no
            // change notification.
            get { return _averageLivestockDefaultFilterSettings; }
            set { _averageLivestockDefaultFilterSettings = value; }
        }
        /// <summary>
        /// Détermine si des moyens troupeaux existent en base pour le filtre (utilisé par le PER)
        /// </summary>
        public bool HasExistingAverageLivestock
        {
            // Set by LoadData from the load result. The setter raises no change notification of
            // its own.
            get { return _hasExistingAverageLivestock; }
            set { _hasExistingAverageLivestock = value; }
        }

        /// <summary>
        /// Droit du lien selon l'existence de moyens troupeaux pour le filtre (utilisé par le PER)
        /// </summary>
        [DependOn(nameof(CurrentItems) + "." + nameof(ListViewBase<AverageLivestockView>.Count))]
        [DependOn("AverageLivestockDefaultFilterSettings.FarmIds.Count")]
        [DependOn(nameof(HasExistingAverageLivestock))]
        public RightType ExistAverageLivestockLinkRightType
        {
            get
            {
                // None when nothing is stored for the filter, when the list already shows rows, or
                // when the filter has no farm. ReadWrite only when data is stored but the list is
                // empty and at least one farm is selected. For example,
                // HasExistingAverageLivestock true with 0 rows and 2 farms gives ReadWrite, while
                // the same case with 1 row gives None.
                if (!HasExistingAverageLivestock || CurrentItems.Any() || AverageLivestockDefaultFilterSettings.FarmIds.Count == 0)
                    return RightType.None;
                return RightType.ReadWrite;
            }
        }

        /// <summary>
        /// Droit du ruban selon l'existence de moyens troupeaux pour le filtre (utilisé par le PER)
        /// </summary>
        [DependOn(nameof(CurrentItems) + "." + nameof(ListViewBase<AverageLivestockView>.Count))]
        [DependOn("AverageLivestockDefaultFilterSettings.FarmIds.Count")]
        [DependOn(nameof(HasExistingAverageLivestock))]
        public RightType ExistAverageLivestockRibbonRightType
        {
            get
            {
                // Uses the same three tests as ExistAverageLivestockLinkRightType, but returns
                // Read instead of None when any of them holds.
                if (!HasExistingAverageLivestock || CurrentItems.Any() || AverageLivestockDefaultFilterSettings.FarmIds.Count == 0)
                    return RightType.Read;
                return RightType.ReadWrite;
            }
        }

        /// <summary>
        /// Droit selon la présence de moyens troupeaux dans la liste (utilisé par le PER)
        /// </summary>
        [DependOn(nameof(CurrentItems) + "." + nameof(ListViewBase<AverageLivestockView>.Count))]
        public RightType ExistAverageLivestockRightType
        {
            get
            {
                // An empty list gives Read. One row or more gives ReadWrite.
                if (!CurrentItems.Any())
                    return RightType.Read;
                return RightType.ReadWrite;
            }
        }

        /// <summary>
        /// Libéllé de la commande de génération
        /// </summary>
        [DependOn(nameof(CurrentHarvestYear))]
        public string AverageLivestockGenerationLabel
        {
            get
            {
                // Returns an empty string until a year above 0 has been loaded. Otherwise the
                // resource text is formatted with CurrentHarvestYear as its argument.
                return CurrentHarvestYear > 0 ? ApplicationResources.Instance.GetString("Core.Fertilizing.AverageLivestock.%Activity%.InputAverageLivestockForm.AverageLivestockGeneration", CurrentHarvestYear) : "";
            }
        }

        /// <summary>
        /// Renvoi la somme des N Ferme des lignes sélectionnées
        /// </summary>
        [DependOn(nameof(CurrentItems) + "." + nameof(CurrentItem) + "." + nameof(AverageLivestockView.NFarm))]
        [DependOn(nameof(CurrentItems) + "." + nameof(ListViewBase<AverageLivestockView>.Count))]
        public decimal NFarmSum
        {
            get
            {
                // Adds NFarm over every row in CurrentItems, whatever the selection, and an empty
                // list gives 0. For example, rows with 10.5 and 4 give 14.5. The sum is recomputed
                // when the current row's NFarm or the row count changes.
                decimal result = default(decimal);
                foreach (var averageLivestockView in CurrentItems)
                {
                    result += averageLivestockView.NFarm;
                }
                return result;
            }
        }

        /// <summary>
        /// Adds AnnualNManageable over every row, 0 for an empty list. It is refreshed when the
        /// current row's value or the row count changes.
        /// </summary>
        [DependOn(nameof(CurrentItems) + "." + nameof(CurrentItem) + "." + nameof(AverageLivestockView.AnnualNManageable))]
        [DependOn(nameof(CurrentItems) + "." + nameof(ListViewBase<AverageLivestockView>.Count))]
        public decimal AnnualNManageableSum
        {
            get
            {
                decimal result = default(decimal);
                foreach (var averageLivestockView in CurrentItems)
                {
                    result += averageLivestockView.AnnualNManageable;
                }
                return result;
            }
        }

        /// <summary>
        /// Adds AnnualNNotManageable over every row in the same way as AnnualNManageableSum. For
        /// example, rows with 3 and 7 give 10.
        /// </summary>
        [DependOn(nameof(CurrentItems) + "." + nameof(CurrentItem) + "." + nameof(AverageLivestockView.AnnualNNotManageable))]
        [DependOn(nameof(CurrentItems) + "." + nameof(ListViewBase<AverageLivestockView>.Count))]
        public decimal AnnualNNotManageableSum
        {
            get
            {
                decimal result = default(decimal);
                foreach (var averageLivestockView in CurrentItems)
                {
                    result += averageLivestockView.AnnualNNotManageable;
                }
                return result;
            }
        }

        /// <summary>
        /// Adds PFarm over every row in CurrentItems, 0 for an empty list. It has the same refresh
        /// triggers as the other sums.
        /// </summary>
        [DependOn(nameof(CurrentItems) + "." + nameof(CurrentItem) + "." + nameof(AverageLivestockView.PFarm))]
        [DependOn(nameof(CurrentItems) + "." + nameof(ListViewBase<AverageLivestockView>.Count))]
        public decimal PFarmSum
        {
            get
            {
                decimal result = default(decimal);
                foreach (var averageLivestockView in CurrentItems)
                {
                    result += averageLivestockView.PFarm;
                }
                return result;
            }
        }

        /// <summary>
        /// Adds AnnualPManageable over every row. It is refreshed when the current row's value or
        /// the row count changes.
        /// </summary>
        [DependOn(nameof(CurrentItems) + "." + nameof(CurrentItem) + "." + nameof(AverageLivestockView.AnnualPManageable))]
        [DependOn(nameof(CurrentItems) + "." + nameof(ListViewBase<AverageLivestockView>.Count))]
        public decimal AnnualPManageableSum
        {
            get
            {
                decimal result = default(decimal);
                foreach (var averageLivestockView in CurrentItems)
                {
                    result += averageLivestockView.AnnualPManageable;
                }
                return result;
            }
        }

        /// <summary>
        /// Adds AnnualPNotManageable over every row in CurrentItems, 0 for an empty list.
        /// </summary>
        [DependOn(nameof(CurrentItems) + "." + nameof(CurrentItem) + "." + nameof(AverageLivestockView.AnnualPNotManageable))]
        [DependOn(nameof(CurrentItems) + "." + nameof(ListViewBase<AverageLivestockView>.Count))]
        public decimal AnnualPNotManageableSum
        {
            get
            {
                decimal result = default(decimal);
                foreach (var averageLivestockView in CurrentItems)
                {
                    result += averageLivestockView.AnnualPNotManageable;
                }
                return result;
            }
        }

        /// <summary>
        /// Adds LivestockUnit over every row and counts a null as 0. For example, rows with 3, null
        /// and 2 give 5.
        /// </summary>
        [DependOn(nameof(CurrentItems) + "." + nameof(CurrentItem) + "." + nameof(AverageLivestockView.LivestockUnit))]
        [DependOn(nameof(CurrentItems) + "." + nameof(ListViewBase<AverageLivestockView>.Count))]
        public decimal LivestockUnitSum
        {
            get
            {
                decimal result = default(decimal);
                foreach (var averageLivestockView in CurrentItems)
                {
                    result += averageLivestockView.LivestockUnit ?? 0;
                }
                return result;
            }
        }

        /// <summary>
        /// Droit associé au groupe des informations complémentaires PER
        /// </summary>
        RightType _pERAdditionalInfosGroupboxRightType;
        /// <summary>
        /// ReadWrite when at least one of the eight PER field rights is ReadWrite, otherwise None.
        /// It is set only through the private setter, which raises its own change notification.
        /// </summary>
        public RightType PERAdditionalInfosGroupboxRightType
        {
            get
            {
                return _pERAdditionalInfosGroupboxRightType;
            }
            private set
            {
                _pERAdditionalInfosGroupboxRightType = value;
                RaisePropertyChanged(nameof(PERAdditionalInfosGroupboxRightType));
            }
        }

        /// <summary>
        /// Backing field of PERMilkProductionRightType, written only through the private setter
        /// that EvaluatePERRights and ResetPERRights call.
        /// </summary>
        RightType _pERMilkProductionRightType;
        /// <summary>
        /// AnimalCategoryIdProperty_Changed also reads this right to decide whether to copy
        /// MilkProduction and TotalConcentrate from the category.
        /// </summary>
        public RightType PERMilkProductionRightType
        {
            get
            {
                return _pERMilkProductionRightType;
            }
            private set
            {
                _pERMilkProductionRightType = value;
                RaisePropertyChanged(nameof(PERMilkProductionRightType));
            }
        }
        /// <summary>
        /// Backing field of PERTotalConcentrateRightType, written only through its private setter.
        /// </summary>
        RightType _pERTotalConcentrateRightType;
        public RightType PERTotalConcentrateRightType
        {
            get
            {
                return _pERTotalConcentrateRightType;
            }
            private set
            {
                _pERTotalConcentrateRightType = value;
                RaisePropertyChanged(nameof(PERTotalConcentrateRightType));
            }
        }
        /// <summary>
        /// Backing field of PERFreeStallRightType, written only through its private setter.
        /// </summary>
        RightType _pERFreeStallRightType;
        public RightType PERFreeStallRightType
        {
            get
            {
                return _pERFreeStallRightType;
            }
            private set
            {
                _pERFreeStallRightType = value;
                RaisePropertyChanged(nameof(PERFreeStallRightType));
            }
        }
        /// <summary>
        /// Backing field of PERAverageDailyGainRightType, written only through its private setter.
        /// </summary>
        RightType _pERAverageDailyGainRightType;
        public RightType PERAverageDailyGainRightType
        {
            get
            {
                return _pERAverageDailyGainRightType;
            }
            private set
            {
                _pERAverageDailyGainRightType = value;
                RaisePropertyChanged(nameof(PERAverageDailyGainRightType));
            }
        }
        /// <summary>
        /// Backing field of PERLiveWeightRightType, written only through its private setter.
        /// </summary>
        RightType _pERLiveWeightRightType;
        public RightType PERLiveWeightRightType
        {
            get
            {
                return _pERLiveWeightRightType;
            }
            private set
            {
                _pERLiveWeightRightType = value;
                RaisePropertyChanged(nameof(PERLiveWeightRightType));
            }
        }
        /// <summary>
        /// Backing field of PERCustomFodderConsumptionRightType, written only through its private
        /// setter.
        /// </summary>
        RightType _pERCustomFodderConsumptionRightType;
        public RightType PERCustomFodderConsumptionRightType
        {
            get
            {
                return _pERCustomFodderConsumptionRightType;
            }
            private set
            {
                _pERCustomFodderConsumptionRightType = value;
                RaisePropertyChanged(nameof(PERCustomFodderConsumptionRightType));
            }
        }
        /// <summary>
        /// Backing field of PERSummeringConcentrateRightType, written only through its private
        /// setter.
        /// </summary>
        RightType _pERSummeringConcentrateRightType;
        public RightType PERSummeringConcentrateRightType
        {
            get
            {
                return _pERSummeringConcentrateRightType;
            }
            private set
            {
                _pERSummeringConcentrateRightType = value;
                RaisePropertyChanged(nameof(PERSummeringConcentrateRightType));
            }
        }
        /// <summary>
        /// Backing field of PERGrassConsumptionRightType, written only through its private setter.
        /// </summary>
        RightType _pERGrassConsumptionRightType;
        public RightType PERGrassConsumptionRightType
        {
            get
            {
                return _pERGrassConsumptionRightType;
            }
            private set
            {
                _pERGrassConsumptionRightType = value;
                RaisePropertyChanged(nameof(PERGrassConsumptionRightType));
            }
        }
        /// <summary>
        /// Droit associé au tabItem
        /// </summary>
        public static Visibility PERTabItemVisibility
        {
            get
            {
                // Visible only when function "275" exists and grants ReadWrite, otherwise
                // collapsed. The property is static, so FunctionManager is read each time it is
                // evaluated and no change notification is raised.
                if (FunctionManager.Instance.GetFunction("275") != null && FunctionManager.Instance.GetFunction("275").RightType == RightType.ReadWrite)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }
        #endregion

        /// <summary>
        /// Paramètre du filtre par défaut pour la vue
        /// </summary>
        DefaultFilterSettings _averageLivestockDefaultFilterSettings;

        /// <summary>
        /// Indicateur d'existence de document de mesure population animale
        /// </summary>
        bool _hasExistingAverageLivestock;
        /// <summary>
        /// Constructeur de InputAverageLivestockModule
        /// </summary>
        public InputAverageLivestockModule() : base(UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable)
        {
            // Lookup initializers let this module shape the filters of the category and farm
            // combos on rows and the supply combo on fertilizer lines.
            LookupAnimalCategoryModule.LookupEvents[AverageLivestockView.AnimalCategoryIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupAnimalCategoryFilter>>(InitializeLookupAnimalCategory);
            LookupFarmModule.LookupEvents[AverageLivestockView.FarmIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupFarmFilter>>(InitializeLookupFarm);
            LookupSupplyModule.LookupEvents[AverageLivestockFertilizerView.FertilizerIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupSupplyFilter>>(InitializeLookupSupply);
            // Saves run through Manager_SaveExecuted, which calls the service and reports success
            // back on the event arguments.
            Manager.SaveExecuted += Manager_SaveExecuted;
            // The delete confirmation text and the default values of new rows and new fertilizer
            // lines are supplied by the handlers below.
            CurrentItemsProperty.DeleteRequestMessage += new EventHandler<Lanlavik.Windows.Data.PropertyDescription.DeleteRequestMessageEventArgs<AverageLivestockView>>(CurrentItemsProperty_DeleteRequestMessage);
            AverageLivestockView.AverageLivestockViewInstance.SetDefaultValues += new EventHandler<Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertySetDefaultValuesEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView>>(AverageLivestockViewInstance_SetDefaultValues);
            AverageLivestockFertilizerView.AverageLivestockFertilizerViewInstance.SetDefaultValues += new EventHandler<Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertySetDefaultValuesEventArgs<AverageLivestockFertilizer, AverageLivestockFertilizerView>>(AverageLivestockFertilizerViewInstance_SetDefaultValues);
            AverageLivestockView.AnimalCategoryIdProperty.Changed += new EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, Guid>>(AnimalCategoryIdProperty_Changed);
            AverageLivestockView.FarmIdProperty.Changed += new EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, Guid>>(FarmIdProperty_Changed);
            // Changes to quantity, N, NManageable, attendance time and building presence all end
            // in UpdateAverageLivestockFertilizer, so the produced quantities of the fertilizer
            // lines follow them.
            AverageLivestockView.QuantityProperty.Changing += new EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?>>(QuantityProperty_Changing);
            CurrentItemsProperty.AddItem += new EventHandler<AddItemEventArgs<AverageLivestockView>>(CurrentItemsProperty_AddItem);
            AverageLivestockView.QuantityProperty.Changed += new EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?>>(QuantityProperty_Changed);
            AverageLivestockView.NProperty.Changing += new EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?>>(NProperty_Changing);
            AverageLivestockView.NProperty.Changed += new EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?>>(NProperty_Changed);
            AverageLivestockView.NManageableProperty.Changing += new EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?>>(NManageableProperty_Changing);
            AverageLivestockView.NManageableProperty.Changed += new EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?>>(NManageableProperty_Changed);
            AverageLivestockView.AttendanceTimeProperty.Changing += new EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?>>(AttendanceTimeProperty_Changing);
            AverageLivestockView.AttendanceTimeProperty.Changed += new EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?>>(AttendanceTimeProperty_Changed);
            AverageLivestockView.BuildingPresenceProperty.Changed += new EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?>>(BuildingPresenceProperty_Changed);
            AverageLivestockView.MeadowPresenceProperty.Changing += new EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?>>(MeadowPresenceProperty_Changing);
            AverageLivestockView.MeadowPresenceProperty.Changed += new EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?>>(MeadowPresenceProperty_Changed);
            AverageLivestockView.MeadowPresenceHourProperty.Changed += new EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?>>(MeadowPresenceHourProperty_Changed);
            AverageLivestockView.CourseTimeProperty.Changing += new EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?>>(CourseTimeProperty_Changing);
            AverageLivestockFertilizerView.FertilizerIdProperty.Changed += new EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<AverageLivestockFertilizer, AverageLivestockFertilizerView, Guid>>(FertilizerIdProperty_Changed);
            AverageLivestockFertilizerView.DistributionProperty.Changing += new EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<AverageLivestockFertilizer, AverageLivestockFertilizerView, decimal?>>(DistributionProperty_Changing);
            AverageLivestockFertilizerView.DistributionProperty.Changed += new EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<AverageLivestockFertilizer, AverageLivestockFertilizerView, decimal?>>(DistributionProperty_Changed);
            AverageLivestockView.AverageLivestockViewInstance.Initialized += new EventHandler<Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertyInitializedEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView>>(AverageLivestockViewInstance_Initialized);
            AverageLivestockView.AverageLivestockViewInstance.Validating += new EventHandler<Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertyValidatingEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView>>(AverageLivestockViewInstance_Validating);
            // The three notifier subscriptions share the overloaded name
            // InputAverageLivestockModule_Notified. The compiler picks each overload from the
            // event argument type.
            InstanceFor<UINotifier<AnimalCategoryChangedNotifierEventArgs>>(ListDataChangedNotifierDescriptions.AnimalCategoryNotifierChangedDescription).Notified += new EventHandler<AnimalCategoryChangedNotifierEventArgs>(InputAverageLivestockModule_Notified);
            InstanceFor<UINotifier<AnimalCategoryFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.AnimalCategoryFooterNotifierDescription).Notified += new EventHandler<AnimalCategoryFooterNotifierEventArgs>(InputAverageLivestockModule_Notified);
            InstanceFor<UINotifier<SupplyFooterNotifierEventArgs>>(SupplyFooterNotifierDescriptions.SupplyFooterNotifierDescription).Notified += new EventHandler<SupplyFooterNotifierEventArgs>(InputAverageLivestockModule_Notified);
            // A change of current row re-evaluates the PER rights from the new row's category.
            CurrentItemsProperty.CurrentItemChange += new EventHandler<CurrentItemChangeEventArgs<AverageLivestockView>>(CurrentItemsProperty_CurrentItemChange);
            // The PER absence, course, meadow and summering day and number fields are each checked
            // by a matching AverageLivestockRule method.
            AverageLivestockView.AbsentUGBProperty.Changing += new EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?>>(AbsentUGBProperty_Changing);
            AverageLivestockView.AbsentDayProperty.Changing += new EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?>>(AbsentDayProperty_Changing);
            AverageLivestockView.CourseTimeNumberProperty.Changing += new EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?>>(CourseTimeNumberProperty_Changing);
            AverageLivestockView.CourseTimeDayProperty.Changing += new EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?>>(CourseTimeDayProperty_Changing);
            AverageLivestockView.MeadowPresenceNumberProperty.Changing += new EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?>>(MeadowPresenceNumberProperty_Changing);
            AverageLivestockView.MeadowPresenceDayProperty.Changing += new EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?>>(MeadowPresenceDayProperty_Changing);
            AverageLivestockView.SummeringNumberProperty.Changing += new EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?>>(SummeringNumberProperty_Changing);
            // SummeringDaysProperty is handled by SummeringDayProperty_Changing.
            AverageLivestockView.SummeringDaysProperty.Changing += new EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?>>(SummeringDayProperty_Changing);
        }

        void CurrentItemsProperty_AddItem(object sender, AddItemEventArgs<AverageLivestockView> e)
        {
            // Adding a row resets every PER right to None, so no field from a previous category
            // stays editable until a category is chosen and AnimalCategoryIdProperty_Changed
            // evaluates the rights again.
            ResetPERRights();
        }

        private void CurrentItemsProperty_CurrentItemChange(object sender, CurrentItemChangeEventArgs<AverageLivestockView> e)
        {
            // Rights are re-evaluated only when the new current row's category is in the cache.
            // Moving to no row, or to a row whose category is not cached, leaves the previous
            // rights in place.
            if (e.NewCurrentItem != null)
            {
                var animalCategory = InstanceFor<LookupAnimalCategoryDataProvider>(LookupAnimalCategoryDataProvider.Description).GetEntity(e.NewCurrentItem.AnimalCategoryId);
                if (animalCategory != null)
                {
                    EvaluatePERRights(animalCategory.Display);
                }
            }
        }

        void AverageLivestockViewInstance_Validating(object sender, Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertyValidatingEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView> e)
        {
            // Violations from the rule's row check are merged into the validation result only when
            // there are any.
            var result = new Lanlavik.Data.BusinessResult();
            new AverageLivestockRule().CheckAverageLivestock(e.EntityView.UpdatingEntity, result);
            if (result.HasViolations())
                e.BusinessResult.Merge(result);
            // When functions "275" and "125" both grant ReadWrite, the PER required-field check
            // also runs. Its result goes to the row view through CheckBusinessResult, not into
            // e.BusinessResult.
            if (FunctionManager.Instance.GetFunction("275").RightType == RightType.ReadWrite && FunctionManager.Instance.GetFunction("125").RightType == RightType.ReadWrite)
            {
                BusinessResult resultCheckPER = AverageLivestockRule.CheckRequiredPERFields(e.EntityView.UpdatingEntity);
                e.EntityView.CheckBusinessResult(resultCheckPER);
            }
        }

        void InitializeLookupAnimalCategory(object sender, InitializeLookupModuleEventArgs<LookupAnimalCategoryFilter> e)
        {
            // A non-null FilterParams means the user is searching. Loading is then medium with the
            // typed criteria and referential data only, unless function "116" grants creation or
            // add-from-referential, which adds user data and allows creating it from the
            // referential.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Medium;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                e.Params.DataKinds = DataKinds.Referential;
                e.Params.CanCreateUserDataFromReferential = false;
                if (Common.Right.FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "116") ||
                    Common.Right.FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "116"))
                {
                    e.Params.DataKinds = DataKinds.Referential | DataKinds.User;
                    e.Params.CanCreateUserDataFromReferential = true;
                }
            }
            else if (e.CurrentTrigger == Lanlavik.Windows.Controls.InitializeTrigger.Formatting)
            {
                // Formatting without search criteria loads referential categories at the full
                // level.
                e.Params.LoadingLevel = LoadingLevel.Full;
                e.Params.DataKinds = DataKinds.Referential;
            }
            // The categories used by other rows of the current row's farm are passed as affected
            // ids, and the current row's own category is preselected. For example, with rows (farm
            // 1, category A) current, (farm 1, category B) and (farm 2, category C), the affected
            // list is {B}.
            if (CurrentItems.CurrentItem != null && CurrentItems.FirstOrDefault() != null)
            {
                List<Guid> affectedAnimalCategoryIds = null;
                if (!GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.FarmId))
                {
                    affectedAnimalCategoryIds = (from item in CurrentItems
                                                 where item.AnimalCategoryId != CurrentItems.CurrentItem.AnimalCategoryId && item.FarmId == CurrentItems.CurrentItem.FarmId
                                                 select item.AnimalCategoryId).ToList();
                }
                else
                {
                    // A row without a farm gets an empty affected list, so no category is marked
                    // as used.
                    affectedAnimalCategoryIds = new List<Guid>();
                }
                e.Params.AffectedAnimalCategoryIds = affectedAnimalCategoryIds;
                e.Params.SelectedKeys = new HashSet<Guid>() { CurrentItems.CurrentItem.AnimalCategoryId };
            }
        }

        void InitializeLookupFarm(object sender, InitializeLookupModuleEventArgs<LookupFarmFilter> e)
        {
            // The farm combo loads only the farms of the screen's filter. When the filter, or its
            // farm id list, is null or empty, an empty IdsToLoad set is passed instead.
            if (AverageLivestockDefaultFilterSettings != null && AverageLivestockDefaultFilterSettings.FarmIds != null && AverageLivestockDefaultFilterSettings.FarmIds.Any())
            {
                e.Params.IdsToLoad = new HashSet<Guid>(AverageLivestockDefaultFilterSettings.FarmIds);
            }
            else
            {
                e.Params.IdsToLoad = new HashSet<Guid>();
            }
            // A search uses the medium level with the typed criteria. Any other trigger loads at
            // the full level.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Medium;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else
            {
                e.Params.LoadingLevel = LoadingLevel.Full;
            }
        }

        void InitializeLookupSupply(object sender, InitializeLookupModuleEventArgs<LookupSupplyFilter> e)
        {
            // Supplies are limited to those usable in quantity management within the filter's farm
            // groups.
            e.Params.SupplyKinds = Common.SupplyKinds.AvailableInQuantityManagement;
            e.Params.FarmGroupIds = AverageLivestockDefaultFilterSettings.FarmGroupIds;
            // FarmGroupId becomes the current row's farm group when that farm is cached, and
            // Guid.Empty when there is no current row or the row has no farm. It keeps its
            // previous value when the farm is not cached.
            if (CurrentItems.CurrentItem != null && !GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.FarmId))
            {
                var farm = InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntity(CurrentItems.CurrentItem.FarmId);
                if (farm != null)
                {
                    e.Params.FarmGroupId = farm.FarmGroupId;
                }
            }
            else
            {
                e.Params.FarmGroupId = Guid.Empty;
            }
            // The screen's harvest year is passed to the lookup as the current year.
            e.Params.CurrentHarvestYearId = AverageLivestockDefaultFilterSettings.HarvestYearId;
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Medium;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                e.Params.DataKinds = DataKinds.Referential;
                e.Params.CanCreateUserDataFromReferential = false;
                // Rights on function "41" are checked first. Function "42" is checked only when
                // "41" grants neither creation nor add-from-referential, and in that case
                // FarmGroupId is cleared to null whenever there is a current row.
                if (Common.Right.FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "41")
                    || Common.Right.FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "41"))
                {
                    e.Params.DataKinds = DataKinds.Referential | DataKinds.User;
                    e.Params.CanCreateUserDataFromReferential = true;
                }
                else if (Common.Right.FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "42")
                    || Common.Right.FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "42"))
                {
                    e.Params.DataKinds = DataKinds.Referential | DataKinds.User;
                    e.Params.CanCreateUserDataFromReferential = true;
                    if (CurrentItems.CurrentItem != null)
                    {
                        e.Params.FarmGroupId = null;
                    }                    
                }
            }
            else if (e.CurrentTrigger == Lanlavik.Windows.Controls.InitializeTrigger.Formatting)
            {
                // Formatting without search criteria loads referential supplies at the full level.
                e.Params.LoadingLevel = LoadingLevel.Full;
                e.Params.DataKinds = DataKinds.Referential;
            }
            //Mise à jour de l'id du fertilisant chimique
            if (CurrentItems.CurrentItem != null && CurrentItems.Any() && CurrentItems.CurrentItem.AverageLivestockFertilizers != null && CurrentItems.CurrentItem.AverageLivestockFertilizers.Any())
            {
                // Fertilizers already on the current row are passed as affected ids, skipping
                // lines with an empty fertilizer id.
                var affectedSupplyIds = (from item in CurrentItems.CurrentItem.AverageLivestockFertilizers
                                         where !GuidHelper.IsNullOrEmpty(item.FertilizerId)
                                         select item.FertilizerId).ToList();
                //On met le fertilisant en cours en non disponible dans la liste
                e.Params.AffectedSupplyIds = affectedSupplyIds;

                // Only the current fertilizer line's supply is preselected. With no current line,
                // an empty key set is passed.
                var selectedKeys = new HashSet<Guid>();
                //On force la séléction dans la combo celle synchronisée
                if (CurrentItems.CurrentItem.AverageLivestockFertilizers.CurrentItem != null)
                {
                    selectedKeys.Add(CurrentItems.CurrentItem.AverageLivestockFertilizers.CurrentItem.FertilizerId);
                }

                e.Params.SelectedKeys = selectedKeys;
            }
        }

        void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            // Starts with an empty result so that a save without deletions still has something to
            // merge into.
            var result = new Lanlavik.Data.BusinessResult();
            // Deletions are processed before the add or update, whose result is merged into
            // theirs.
            if (DeletedEntities.Any())
            {
                // The out parameter replaces the empty result created above with the result of the
                // deletions.
                new AverageLivestockDeleteManager(this).TryDeleteEntities(out result);
            }

            // Only the current row is sent to the service here. It is added when new, or updated
            // when modified.
            if (CurrentItems.CurrentItem != null)
            {
                if (CurrentItems.CurrentItem.IsAdded)
                {
                    // The row's farm is stored through SetDefaultFarmId on the same settings
                    // object from which new rows later take GetDefaultFarmId.
                    AverageLivestockDefaultFilterSettings.SetDefaultFarmId(CurrentItems.CurrentItem.FarmId);
                    ServiceProviderHelper<IInputAverageLivestockService>.Instance.AddAverageLivestock(CurrentItems.CurrentItem.Entity, out BusinessResult addResult);
                    result.Merge(addResult);
                }
                else if (CurrentItems.CurrentItem.IsModified)
                {
                    // Updates are sent with a plain AverageLivestockFilter, whereas the meadow
                    // presence command uses the Full info level.
                    ServiceProviderHelper<IInputAverageLivestockService>.Instance.UpdateAverageLivestock(new AverageLivestockFilter(), CurrentItems.CurrentItem.Entity, out BusinessResult updateResult);
                    result.Merge(updateResult);
                }
            }
            // Any violation, whether from deletion, addition or update, is raised on the current
            // row and marks the save as failed.
            if (result.HasViolations())
            {
                CurrentItems.CurrentItem.ThrowBusinessResult(result);
            }
            e.Success = !result.HasViolations();
        }

        void CurrentItemsProperty_DeleteRequestMessage(object sender, Lanlavik.Windows.Data.PropertyDescription.DeleteRequestMessageEventArgs<AverageLivestockView> e)
        {
            // The confirmation text comes from AverageLivestockDeleteManager, called with false.
            e.Message = new AverageLivestockDeleteManager(this).GetDeleteRequestMessage(false);
        }

        void AverageLivestockViewInstance_SetDefaultValues(object sender, Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertySetDefaultValuesEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView> e)
        {
            // New rows take their rule defaults from the filter's default farm id and harvest
            // year, and any violation is raised on the module.
            var result = new Lanlavik.Data.BusinessResult();
            new AverageLivestockRule().InitializeDefaultValues(e.NewEntity, AverageLivestockDefaultFilterSettings.GetDefaultFarmId(), AverageLivestockDefaultFilterSettings.HarvestYearId, result);
            if (result.HasViolations())
            {
                ThrowBusinessResult(result);
            }
        }

        void AverageLivestockFertilizerViewInstance_SetDefaultValues(object sender, Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertySetDefaultValuesEventArgs<AverageLivestockFertilizer, AverageLivestockFertilizerView> e)
        {
            var result = new Lanlavik.Data.BusinessResult();
            // A new fertilizer line defaults to the share still unassigned on the current row,
            // floored at 0. For example, a DistributionSum of 70 leaves 30, and 120 leaves 0.
            decimal distribution = 100 - CurrentItems.CurrentItem.DistributionSum;
            if (distribution < 0)
                distribution = 0;
            new AverageLivestockFertilizerRule().InitializeDefaultValues(e.NewEntity, distribution, result);
            // The distribution is raised so the view shows the rule's default. ProducedQuantity is
            // then the new share of the row's AnnualNManageable, for example 30 / 100 × 200 = 60.
            AverageLivestockFertilizerView.DistributionProperty.RaiseProperty(e.EntityView);
            e.EntityView.ProducedQuantity = (e.NewEntity.Distribution / 100) * CurrentItems.CurrentItem.AnnualNManageable;
            if (result.HasViolations())
            {
                ThrowBusinessResult(result);
            }
        }

        void AnimalCategoryIdProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, Guid> e)
        {
            // This is the value written to AttendanceTime for poultry rows. It is also the upper
            // bound accepted by AttendanceTimeProperty_Changing.
            int orderHourAttandanceTime = 12;
            if (CurrentItems.CurrentItem == null)
                return;
            // Reads the category from the cached provider. When it is not cached, the row is left
            // unchanged.
            var animalCategory = InstanceFor<LookupAnimalCategoryDataProvider>(LookupAnimalCategoryDataProvider.Description).GetEntity(CurrentItems.CurrentItem.AnimalCategoryId);
            if (animalCategory != null)
            {
                var dataprovider = InstanceFor<LookupAnimalCategoryKindDataProvider>(LookupAnimalCategoryKindDataProvider.ContextDescription);
                var filter = new LookupAnimalCategoryKindFilter();
                filter.IdsToLoad = new HashSet<int>() { animalCategory.AnimalCategoryKindId };
                filter.LoadingLevel = Common.LoadingLevel.Minimum;
                BusinessResult result;
                // The category kind is loaded into its provider first, so the GetEntity call for
                // the image below can find it. A failure is raised and stops the handler before
                // any field is copied.
                dataprovider.InitEntities(filter, out result);
                if (result.HasViolations())
                {
                    ThrowBusinessResult(result);
                    return;
                }

                // Copies the category data onto the row. A null N becomes 0, while P, K and
                // NManageable keep their nulls.
                CurrentItems.CurrentItem.Name = animalCategory.Name;
                CurrentItems.CurrentItem.AnimalCategoryKindId = animalCategory.AnimalCategoryKindId;
                CurrentItems.CurrentItem.LivestockKindId = animalCategory.LivestockKindId;
                // Only poultry rows get AttendanceTime forced to 12. The other kinds keep their
                // current value.
                if (animalCategory.LivestockKindId == (int)Common.List.AnimalCategory.AnimalCategoryKinds.Poultry)
                {
                    CurrentItems.CurrentItem.AttendanceTime = orderHourAttandanceTime;
                }
                CurrentItems.CurrentItem.N = animalCategory.N ?? 0;
                CurrentItems.CurrentItem.P = animalCategory.P;
                CurrentItems.CurrentItem.K = animalCategory.K;
                CurrentItems.CurrentItem.NManageable = animalCategory.NManageable;
                CurrentItems.CurrentItem.IsNManageableUsed = animalCategory.IsNManageableUsed;
                // LivestockUnit is the category unit times the quantity, with nulls counted as 0.
                // For example, a unit of 0.8 and a quantity of 50 give 40.
                CurrentItems.CurrentItem.LivestockUnit = (animalCategory.LivestockUnit ?? 0) * (CurrentItems.CurrentItem.Quantity ?? 0);
                CurrentItems.CurrentItem.IsLocked = animalCategory.IsLocked;
                var definition = InstanceFor<LookupAnimalCategoryKindDataProvider>(LookupAnimalCategoryKindDataProvider.ContextDescription).GetEntity(animalCategory.AnimalCategoryKindId);
                if (definition != null && !StringHelper.IsNullOrEmpty(definition.ImageResourceId))
                {
                    // The image is looked up by its resource key in the application resources. A
                    // kind with no key leaves the row's image unchanged.
                    CurrentItems.CurrentItem.ImageSource = (ImageSource)Application.Current.FindResource(definition.ImageResourceId);
                }
                // PER rights are evaluated before MilkProduction and TotalConcentrate are copied,
                // because the copy happens only when PERMilkProductionRightType comes out
                // ReadWrite. TotalConcentrate follows the milk production right, not its own.
                EvaluatePERRights(animalCategory.Display);
                if (PERMilkProductionRightType == RightType.ReadWrite)
                {
                    CurrentItems.CurrentItem.MilkProduction = animalCategory.MilkProduction;
                    CurrentItems.CurrentItem.TotalConcentrate = animalCategory.TotalConcentrate;
                }

                // The livestock kind is loaded into its own provider so its name can be read back
                // just below. A failure is raised and stops the handler.
                var dataproviderlivestock = InstanceFor<LookupLivestockKindDataProvider>(LookupLivestockKindDataProvider.ContextDescription);
                var filterlivestock = new LookupLivestockKindFilter();
                filterlivestock.IdsToLoad = new HashSet<int>() { animalCategory.LivestockKindId };
                filterlivestock.LoadingLevel = Common.LoadingLevel.Minimum;
                dataproviderlivestock.InitEntities(filterlivestock, out result);
                if (result.HasViolations())
                {
                    ThrowBusinessResult(result);
                    return;
                }

                var livestock = InstanceFor<LookupLivestockKindDataProvider>(LookupLivestockKindDataProvider.ContextDescription).GetEntity(CurrentItems.CurrentItem.LivestockKindId);
                if (livestock != null)
                {
                    CurrentItems.CurrentItem.LivestockKind = livestock.Name;
                }
            }
        }

        void FertilizerIdProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<AverageLivestockFertilizer, AverageLivestockFertilizerView, Guid> e)
        {
            //On met à jour le groupe de ferme
            var supply = InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description).GetEntity(e.CurrentValue);
            // Copies the chosen supply's farm group onto the current fertilizer line. A supply
            // missing from the cache leaves the line unchanged.
            if (supply != null)
            {
                CurrentItems.CurrentItem.AverageLivestockFertilizers.CurrentItem.FarmGroupId = supply.FarmGroupId;
            }
        }

        private void FarmIdProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, Guid> e)
        {
            // Category violations on the row are cleared whenever the farm changes.
            AverageLivestockView.AnimalCategoryIdProperty.ClearViolations(e.EntityView);
            // Nothing else happens when the filter holds no farm ids.
            if (DefaultFilter.FarmIds != null && DefaultFilter.FarmIds.Any())
            {
                var dataprovider = InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description);
                var filter = new LookupFarmFilter();
                filter.LoadingLevel = Common.LoadingLevel.Minimum;
                filter.IdsToLoad = new HashSet<Guid>(DefaultFilter.FarmIds);
                BusinessResult result;
                var farms = dataprovider.GetEntities(filter, out result);
                if (farms != null && farms.Any())
                {
                    // The groups of the old and new farms are looked up among the filter's farms,
                    // and a farm outside them yields the default value. When the groups differ,
                    // every fertilizer line that carries a farm group is removed, and lines with
                    // an empty farm group are kept.
                    var selectedFarmGroupId = farms.Where(farm => e.OldValue == farm.Id).Select(farm => farm.FarmGroupId).FirstOrDefault();
                    var newSelectedFarmGroupId = farms.Where(farm => e.CurrentValue == farm.Id).Select(farm => farm.FarmGroupId).FirstOrDefault();
                    if (selectedFarmGroupId != newSelectedFarmGroupId)
                    {
                        CurrentItems.CurrentItem.AverageLivestockFertilizers.BeginEdit();
                        // ToList copies the matching lines first, so that removing them does not
                        // change the sequence being enumerated.
                        foreach (var averageLivestockFertilizer in CurrentItems.CurrentItem.AverageLivestockFertilizers.Where(averageLivestockFertilizer => !GuidHelper.IsNullOrEmpty(averageLivestockFertilizer.FarmGroupId)).ToList())
                        {
                            CurrentItems.CurrentItem.AverageLivestockFertilizers.Remove(averageLivestockFertilizer);
                        }
                        CurrentItems.CurrentItem.AverageLivestockFertilizers.EndEdit();
                    }
                }
            }
        }

        void QuantityProperty_Changing(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?> e)
        {
            // A negative quantity adds a warning-level violation, not an error, so it does not
            // block the entry the way an error would.
            if (e.ProposedValue < 0)
            {
                e.BusinessResult.EntitiesRef[e.EntityView].PropertiesRef["Quantity"].Violations.Add(Lanlavik.Data.BusinessErrorKindsPV.FieldRef.Consistency, Lanlavik.Data.BusinessViolationLevel.Warning, "Core.Fertilizing.AverageLivestock.Message.QuantityRangeError");
            }
            // With functions "275" and "125" both at ReadWrite, a quantity below AbsentUGB,
            // CourseTimeNumber or MeadowPresenceNumber shows one warning and then lowers each
            // offending field to the new quantity. For example, quantity 10 with
            // MeadowPresenceNumber 15 sets that field to 10. Null values never trigger this.
            if (FunctionManager.Instance.GetFunction("275").RightType == RightType.ReadWrite && FunctionManager.Instance.GetFunction("125").RightType == RightType.ReadWrite)
            {
                if (e.ProposedValue < e.EntityView.AbsentUGB || e.ProposedValue < e.EntityView.CourseTimeNumber || e.ProposedValue < e.EntityView.MeadowPresenceNumber)
                {
                    DialogBox.Warning("Core.Fertilizing.AverageLivestock.Message.QuantityChangedPERConstitencyWarning", System.Windows.MessageBoxButton.OK);
                    if (e.ProposedValue < e.EntityView.AbsentUGB)
                    {
                        e.EntityView.AbsentUGB = e.ProposedValue;
                    }
                    if (e.ProposedValue < e.EntityView.CourseTimeNumber)
                    {
                        e.EntityView.CourseTimeNumber = e.ProposedValue;
                    }
                    if (e.ProposedValue < e.EntityView.MeadowPresenceNumber)
                    {
                        e.EntityView.MeadowPresenceNumber = e.ProposedValue;
                    }
                }
            }
        }

        void QuantityProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?> e)
        {
            // LivestockUnit is recomputed as the category unit times the quantity. A category
            // missing from the cache counts as unit 0, which makes LivestockUnit 0. The quantity
            // is read from CurrentItems.CurrentItem.
            var animalCategory = InstanceFor<LookupAnimalCategoryDataProvider>(LookupAnimalCategoryDataProvider.Description).GetEntity(e.EntityView.AnimalCategoryId);
            e.EntityView.LivestockUnit = (animalCategory?.LivestockUnit ?? 0) * (CurrentItems.CurrentItem.Quantity ?? 0);
            // The fertilizer lines' produced quantities are then refreshed from the row's values.
            UpdateAverageLivestockFertilizer();
        }

        void NProperty_Changing(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?> e)
        {
            // Only programmatic changes are checked. An N below a set NManageable adds an error,
            // with a null N counting as 0. For example, NManageable 80 with N set to 60 fails.
            // Values typed by the user are not checked here.
            if (e.EntityView.NManageable.HasValue && e.ProposedValue.GetValueOrDefault() < e.EntityView.NManageable.Value && e.PropertyChangeTrigger == Lanlavik.Windows.Data.PropertyDescription.PropertyChangeTrigger.Programmatic)
            {
                e.BusinessResult.AddError(() => e.EntityView.N, Lanlavik.Data.BusinessErrorKindsPV.FieldRef.Consistency, "Core.Fertilizing.AverageLivestock.Message.NLessThanNManageable");
            }
        }

        void NProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?> e)
        {
            UpdateAverageLivestockFertilizer();
        }

        void NManageableProperty_Changing(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?> e)
        {
            // An NManageable above N is an error, with nulls counting as 0. For example,
            // NManageable 50 with N unset fails, and NManageable 50 with N 50 passes.
            if (e.ProposedValue.GetValueOrDefault() > e.EntityView.N.GetValueOrDefault())
            {
                e.BusinessResult.AddError(() => e.EntityView.NManageable, Lanlavik.Data.BusinessErrorKindsPV.FieldRef.Consistency, "Core.Fertilizing.AverageLivestock.Message.NManageableGreaterThanN");
            }
        }

        void NManageableProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?> e)
        {
            UpdateAverageLivestockFertilizer();
        }

        void AttendanceTimeProperty_Changing(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?> e)
        {
            // Accepts values from 0 to 12 inclusive. A null value passes, and any value outside
            // the range adds a consistency error.
            int lowThreshold = 0;
            int highThreshold = 12;
            var bizResult = new Lanlavik.Data.BusinessResult();
            if (e.ProposedValue.HasValue)
            {
                if (e.ProposedValue.Value < lowThreshold || e.ProposedValue.Value > highThreshold)
                {
                    bizResult.AddError(Lanlavik.Data.BusinessErrorKindsPV.FieldRef.Consistency, "Core.Fertilizing.AverageLivestock.Message.AttendanceTimeRangeError");
                }
            }
            e.EntityView.CheckBusinessResult(bizResult);
        }

        void AttendanceTimeProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?> e)
        {
            UpdateAverageLivestockFertilizer();
            // Meadow presence is capped at the new attendance time, and building presence takes
            // the remainder. For example, attendance 8 with meadow 10 gives meadow 8 and building
            // 0, while attendance 8 with meadow 5 gives building 3.
            if (e.EntityView.MeadowPresence > e.CurrentValue)
            {
                e.EntityView.MeadowPresence = e.CurrentValue;
            }
            e.EntityView.BuildingPresence = e.CurrentValue - e.EntityView.MeadowPresence;
        }

        void MeadowPresenceProperty_Changing(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?> e)
        {
            // The check is skipped when either the proposed meadow presence or the attendance time
            // is null.
            if (!e.ProposedValue.HasValue || !e.EntityView.AttendanceTime.HasValue)
                return;
            // The rule receives the proposed meadow value together with the current attendance and
            // course times.
            Lanlavik.Data.BusinessResult businessResult = AverageLivestockRule.CheckPresenceTimeConsistency(e.EntityView.Entity, e.ProposedValue.Value, e.EntityView.AttendanceTime.Value, e.EntityView.CourseTime);
            e.EntityView.CheckBusinessResult(businessResult);
        }

        void MeadowPresenceProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?> e)
        {
            var entityView = e.EntityView;
            var attendanceTime = e.EntityView.AttendanceTime;
            var currentValue = e.CurrentValue;
            // Building presence is attendance minus meadow, and a null on either side makes it
            // null.
            entityView.BuildingPresence = attendanceTime - currentValue;
        }

        void MeadowPresenceHourProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?> e)
        {
            int maxDailyHour = 24;
            // Values above 24 are clamped to 24, with the current row put in edit before the
            // write. There is no lower bound here.
            if (e.EntityView.MeadowPresenceHour.HasValue)
            {
                if (e.EntityView.MeadowPresenceHour.Value > maxDailyHour)
                {
                    CurrentItems.CurrentItem.BeginEdit();
                    e.EntityView.MeadowPresenceHour = maxDailyHour;
                }
            }
        }

        void CourseTimeProperty_Changing(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?> e)
        {
            // Needs MeadowPresence and AttendanceTime to have values. The proposed course time is
            // checked against both of them by the same rule as meadow presence.
            Lanlavik.Data.BusinessResult businessResult = AverageLivestockRule.CheckPresenceTimeConsistency(e.EntityView.Entity, e.EntityView.MeadowPresence.Value, e.EntityView.AttendanceTime.Value, e.ProposedValue);
            e.EntityView.CheckBusinessResult(businessResult);
        }

        void BuildingPresenceProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?> e)
        {
            // Building presence also drives the produced quantities of the fertilizer lines.
            UpdateAverageLivestockFertilizer();
        }

        void DistributionProperty_Changing(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<AverageLivestockFertilizer, AverageLivestockFertilizerView, decimal?> e)
        {
            int distributionPercentage = 100;
            // A distribution outside 0 to 100 gets a warning only, so it does not block the entry
            // the way an error would.
            if (e.ProposedValue < 0 || e.ProposedValue > distributionPercentage)
            {
                e.BusinessResult.EntitiesRef[e.EntityView].PropertiesRef["Distribution"].Violations.Add(Lanlavik.Data.BusinessErrorKindsPV.FieldRef.Consistency, Lanlavik.Data.BusinessViolationLevel.Warning, "Core.Fertilizing.AverageLivestock.Message.DistributionRangeError");
            }
        }

        void DistributionProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<AverageLivestockFertilizer, AverageLivestockFertilizerView, decimal?> e)
        {
            // The business results of all fertilizer lines are cleared first.
            foreach (var item in CurrentItems.CurrentItem.AverageLivestockFertilizers)
            {
                item.ClearBusinessResult();
            }
            // With exactly two lines, the other one, found by fertilizer id, gets 100 minus the
            // new share, and its produced quantity is recomputed. For example, 30 leaves the other
            // line at 70. With one line, or three or more, no other line is adjusted.
            if (CurrentItems.CurrentItem.AverageLivestockFertilizers.Count == 2)
            {
                var otherItem = CurrentItems.CurrentItem.AverageLivestockFertilizers.FirstOrDefault(averageLivestockFertilizer => averageLivestockFertilizer.FertilizerId != e.EntityView.FertilizerId);
                if (otherItem != null)
                {
                    otherItem.BeginEdit();
                    // The other line's share is written on its entity rather than through its view
                    // property.
                    otherItem.Entity.Distribution = 100 - e.CurrentValue.Value;
                    otherItem.ProducedQuantity = otherItem.Entity.Distribution / 100 * CurrentItems.CurrentItem.AnnualNManageable;
                    otherItem.EndEdit();
                }
            }
            e.EntityView.BeginEdit();
            // The edited line's produced quantity is its share of AnnualNManageable, with a null
            // share giving 0. For example, 25 / 100 × 200 = 50.
            e.EntityView.ProducedQuantity = ((e.EntityView.Distribution ?? 0) / 100) * CurrentItems.CurrentItem.AnnualNManageable;
            e.EntityView.EndEdit();
        }

        void InputAverageLivestockModule_Notified(object sender, AnimalCategoryFooterNotifierEventArgs e)
        {
            // The CanExecute level always answers true. The Execute level puts the newly added
            // category on the current row, and all other levels are ignored.
            if (e != null)
            {
                if (e.NotifierLevel != FooterNotifierLevel.None)
                {
                    switch (e.NotifierLevel)
                    {
                        case FooterNotifierLevel.CanExecute:
                            e.CanExecute = true;
                            break;
                        case FooterNotifierLevel.Execute:
                            AddAverageLivestock(e.AddedEntityId);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        private void InputAverageLivestockModule_Notified(object sender, AnimalCategoryChangedNotifierEventArgs e)
        {
            // Every row with the changed category is updated.
            var animalCategories = CurrentItems.Where(x => x.AnimalCategoryId == e.AnimalCategoryChanged.Id).ToList();
            foreach (var animalCategory in animalCategories)
            {
                // N, P, K and NManageable are copied only when the changed category's IsLocked
                // equals 1, with null N and NManageable turned into 0. The lock flag,
                // IsNManageableUsed and LivestockUnit are refreshed in every case.
                if (e.AnimalCategoryChanged.IsLocked == 1)
                {
                    animalCategory.Entity.N = e.AnimalCategoryChanged.N ?? 0;
                    animalCategory.Entity.P = e.AnimalCategoryChanged.P;
                    animalCategory.Entity.K = e.AnimalCategoryChanged.K;
                    animalCategory.Entity.NManageable = e.AnimalCategoryChanged.NManageable ?? 0;
                }
                animalCategory.Entity.IsNManageableUsed = e.AnimalCategoryChanged.IsNManageableUsed;
                animalCategory.Entity.IsLocked = e.AnimalCategoryChanged.IsLocked;
                animalCategory.LivestockUnit = (e.AnimalCategoryChanged.LivestockUnit ?? 0) * (animalCategory.Quantity ?? 0);
                // The values were written to the entity, so Refresh is needed for the row view to
                // show them.
                animalCategory.Refresh();
            }
        }


        private void InputAverageLivestockModule_Notified(object sender, SupplyFooterNotifierEventArgs e)
        {
            if (e != null)
            {
                if (e.NotifierLevel != FooterNotifierLevel.None)
                {
                    // CanExecute depends only on creation rights on function "41" or "42". Unlike
                    // InitializeLookupSupply, add-from-referential is not counted here.
                    if ((Common.Right.FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "41")
                        || Common.Right.FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "42")))
                    {
                        e.CanExecute = true;
                    }
                    else
                    {
                        e.CanExecute = false;
                    }
                    switch (e.NotifierLevel)
                    {
                        case FooterNotifierLevel.Initializing:
                            // A separate settings object, copied from the screen's filter, is
                            // handed to the footer.
                            e.DefaultFilter = new DefaultFilterSettings();
                            e.DefaultFilter.Copy(AverageLivestockDefaultFilterSettings);
                            // The farm group comes from the current row's farm, so this level
                            // needs a current row. A farm missing from the cache gives a null
                            // group and leaves FarmGroupIds unset.
                            var farm = InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntity(CurrentItems.CurrentItem.FarmId);
                            if (farm != null)
                            {
                                e.CurrentFarmGroupId = farm.FarmGroupId;
                                e.FarmGroupIds = new List<Guid>() { farm.FarmGroupId };
                            }
                            else
                            {
                                e.CurrentFarmGroupId = null;
                            }
                            e.SupplyKinds = Common.SupplyKinds.AvailableInQuantityManagement;
                            e.SupplyCategories = SupplyCategories.FertilizerTreatment;
                            break;
                        case FooterNotifierLevel.Execute:
                            // The added supply becomes the current line's fertilizer. Every
                            // fertilizer id on the row is then loaded into the supply provider,
                            // and FertilizerId is raised so the combo can show the new entry.
                            CurrentItems.CurrentItem.AverageLivestockFertilizers.CurrentItem.BeginEdit();
                            CurrentItems.CurrentItem.AverageLivestockFertilizers.CurrentItem.FertilizerId = e.AddedEntityId;
                            var filter = new LookupSupplyFilter();
                            filter.IdsToLoad = new HashSet<Guid>(from averageLivestockFertilizer in CurrentItems.CurrentItem.AverageLivestockFertilizers
                                                                 where averageLivestockFertilizer != null && !GuidHelper.IsNullOrEmpty(averageLivestockFertilizer.FertilizerId)
                                                                 select averageLivestockFertilizer.FertilizerId);
                            filter.LoadingLevel = LoadingLevel.Minimum;
                            filter.DataKinds = DataKinds.Referential;
                            filter.MustAddTextToWaterSupplies = false;
                            filter.SupplyCategories = SupplyCategories.FertilizerTreatment;
                            var dataProvider = InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description);
                            BusinessResult result;
                            dataProvider.GetEntities(filter, out result);
                            ThrowBusinessResult(result);
                            AverageLivestockFertilizerView.FertilizerIdProperty.RaiseProperty(CurrentItems.CurrentItem.AverageLivestockFertilizers.CurrentItem);
                            break;
                        default:
                            break;
                    }

                }
            }
        }

        void AverageLivestockViewInstance_Initialized(object sender, Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertyInitializedEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView> e)
        {
            // Skipped when the trigger is Item. For any other trigger, the row's fertilizer list
            // is allowed to navigate on error.
            if (e.Trigger == Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertyInitializedTrigger.Item)
                return;

            e.EntityView.AverageLivestockFertilizers.CanNavigateOnError = true;
        }

        void AddAverageLivestock(Guid animalCategoryId)
        {
            // Nothing happens without a current row.
            if (CurrentItems.CurrentItem != null)
            {
                //On recharge les données de catégorie
                var idsToReload = new HashSet<Guid>();
                // The category provider is invalidated, then the new category is reloaded together
                // with every category already in the list, so the cache holds fresh data for all
                // of them.
                idsToReload.Add(animalCategoryId);
                foreach (var item in CurrentItems)
                {
                    idsToReload.Add(item.AnimalCategoryId);
                }
                if (idsToReload.Any())
                {
                    InstanceFor<LookupAnimalCategoryDataProvider>(LookupAnimalCategoryDataProvider.Description).Invalidate();
                    var animalCategoryFilter = new LookupAnimalCategoryFilter();
                    animalCategoryFilter.IdsToLoad = idsToReload;
                    animalCategoryFilter.LoadingLevel = LoadingLevel.Minimum;
                    animalCategoryFilter.DataKinds = DataKinds.Referential;
                    BusinessResult resultLAC;
                    InstanceFor<LookupAnimalCategoryDataProvider>(LookupAnimalCategoryDataProvider.Description).GetEntities(animalCategoryFilter, out resultLAC);
                    ThrowBusinessResult(resultLAC);
                }
                // The new category is assigned to the current row inside an edit. The assignment
                // goes through the view property whose Changed event is handled by
                // AnimalCategoryIdProperty_Changed.
                CurrentItems.CurrentItem.BeginEdit();
                CurrentItems.CurrentItem.AnimalCategoryId = animalCategoryId;
            }
        }

        /// <summary>
        /// Charge les moyens des besoins troupeaux
        /// </summary>
        public void LoadData()
        {
            // Category and supply ids come from the loaded entities. The kind ids are gathered
            // later, once the category labels are set.
            var allKindIds = new HashSet<Guid>();
            var allSupplyIds = new HashSet<Guid>();

            var allLivestockKindIdsSameSupply = new HashSet<int>();
            var allLivestockKindIds = new HashSet<int>();

            //Récupération de l'année de récolte en cours
            var harvestYear = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(AverageLivestockDefaultFilterSettings.HarvestYearId);
            // Needs the harvest year of the filter to be in the lookup cache. Its YearId drives
            // the generation label.
            CurrentHarvestYear = harvestYear.YearId;

            AverageLivestockFilter filter = new AverageLivestockFilter()
            {
                DefaultFilterSettings = AverageLivestockDefaultFilterSettings,
                AverageLivestockInfoLevel = AverageLivestockInfoLevel.Complete,
            };
            // Loads at the Complete info level. The HasExistingAverageLivestock flag from the
            // result feeds the PER link and ribbon rights.
            BusinessResult<LoadAverageLivestockResult> result = ServiceProviderHelper<IInputAverageLivestockService>.Instance.LoadAverageLivestocks(filter);
            if (result.IsSuccess && result.Value != null)
            {
                HasExistingAverageLivestock = result.Value.HasExistingAverageLivestock;

                if (result.Value != null)
                {
                    foreach (var averageLivestock in result.Value.AverageLivestocks)
                    {
                        allKindIds.Add(averageLivestock.AnimalCategoryId);
                        foreach (var averageLivestockFertilizer in averageLivestock.AverageLivestockFertilizers)
                        {
                            allSupplyIds.Add(averageLivestockFertilizer.FertilizerId);
                        }
                    }
                    // Categories and supplies are loaded into their providers in batches, so the
                    // per-row GetEntity calls below find them in the cache.
                    if (allKindIds.Any())
                    {
                        //On charge les catégories afin de charger les libellés
                        var dataprovider = InstanceFor<LookupAnimalCategoryDataProvider>(LookupAnimalCategoryDataProvider.Description);
                        var filterKind = new LookupAnimalCategoryFilter();
                        filterKind.DataKinds = DataKinds.Referential;
                        filterKind.IdsToLoad = allKindIds;
                        filterKind.LoadingLevel = LoadingLevel.Minimum;
                        BusinessResult resultLAC;
                        dataprovider.GetEntities(filterKind, out resultLAC);
                        if (resultLAC.HasViolations())
                        {
                            result.Merge(resultLAC);
                        }
                    }
                    // Supplies are loaded only when the category load added no violations, limited
                    // to the filter's farm groups and to fertilizer treatments.
                    if (!result.HasViolations() && allSupplyIds.Any())
                    {
                        //On charge les produits afin de charger les libellés
                        var dataprovider = InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description);
                        var filterSupply = new LookupSupplyFilter();
                        filterSupply.DataKinds = DataKinds.Referential;
                        filterSupply.IdsToLoad = allSupplyIds;
                        filterSupply.LoadingLevel = LoadingLevel.Minimum;
                        filterSupply.FarmGroupIds = _averageLivestockDefaultFilterSettings.FarmGroupIds;
                        filterSupply.SupplyCategories = SupplyCategories.FertilizerTreatment;
                        BusinessResult resultS;
                        dataprovider.GetEntities(filterSupply, out resultS);
                        if (resultS.HasViolations())
                        {
                            result.Merge(resultS);
                        }
                    }
                }

                // The rows are replaced only after a successful load. On failure the previous rows
                // stay, the loop below runs over them, and the violations are raised at the end.
                CurrentEntities.LoadFrom(result.Value.AverageLivestocks);
            }
            //On recalcule les critères fonctions des valeurs chargées
            foreach (var averageLivestock in CurrentItems)
            {
                //On met à jour les libéllés des catégories
                var animalCategory = InstanceFor<LookupAnimalCategoryDataProvider>(LookupAnimalCategoryDataProvider.Description).GetEntity(averageLivestock.AnimalCategoryId);
                if (animalCategory != null)
                {
                    averageLivestock.Name = animalCategory.Name;
                    averageLivestock.AnimalCategoryKindId = animalCategory.AnimalCategoryKindId;
                    averageLivestock.LivestockKindId = animalCategory.LivestockKindId;
                    // LivestockUnit is the category unit times the quantity, with nulls counted as
                    // 0. Each fertilizer line's produced quantity is then its share of
                    // AnnualNManageable, for example 40 / 100 × 150 = 60.
                    averageLivestock.LivestockUnit = (animalCategory.LivestockUnit ?? 0) * (averageLivestock.Quantity ?? 0);
                    allLivestockKindIdsSameSupply.Add(averageLivestock.AnimalCategoryKindId);
                    allLivestockKindIds.Add(averageLivestock.LivestockKindId);
                    foreach (var averageLivestockFertilizer in averageLivestock.AverageLivestockFertilizers)
                    {
                        averageLivestockFertilizer.ProducedQuantity = (averageLivestockFertilizer.Distribution ?? 0) / 100 * averageLivestock.AnnualNManageable;
                    }
                }
            }

            // Category kinds and livestock kinds are loaded only when nothing has failed so far,
            // so the image and kind-name pass below can read them from the cache.
            if (!result.HasViolations())
            {
                //On recherche les types de catgéorie
                if (allLivestockKindIdsSameSupply.Any())
                {
                    var dataproviderLivestock = InstanceFor<LookupAnimalCategoryKindDataProvider>(LookupAnimalCategoryKindDataProvider.ContextDescription);
                    var filterLivestock = new LookupAnimalCategoryKindFilter();
                    filterLivestock.IdsToLoad = allLivestockKindIdsSameSupply;
                    filterLivestock.LoadingLevel = LoadingLevel.Minimum;
                    BusinessResult resultAC;
                    dataproviderLivestock.InitEntities(filterLivestock, out resultAC);

                    if (resultAC.HasViolations())
                    {
                        result.Merge(resultAC);
                    }
                }
                //On charge les familles de catégories
                if (allLivestockKindIds.Any())
                {
                    var dataprovider = InstanceFor<LookupLivestockKindDataProvider>(LookupLivestockKindDataProvider.ContextDescription);
                    var filterLivestock = new LookupLivestockKindFilter();
                    filterLivestock.IdsToLoad = allLivestockKindIds;
                    filterLivestock.LoadingLevel = LoadingLevel.Minimum;
                    BusinessResult resultLK;
                    dataprovider.InitEntities(filterLivestock, out resultLK);
                    if (resultLK.HasViolations())
                    {
                        result.Merge(resultLK);
                    }
                }
            }
            // The image and livestock kind name are set only when every load succeeded. A row
            // whose kind has no image key keeps its current image.
            if (!result.HasViolations())
            {
                foreach (var averageLivestock in CurrentItems)
                {
                    var definition = InstanceFor<LookupAnimalCategoryKindDataProvider>(LookupAnimalCategoryKindDataProvider.ContextDescription).GetEntity(averageLivestock.AnimalCategoryKindId);
                    if (definition != null && !StringHelper.IsNullOrEmpty(definition.ImageResourceId))
                    {
                        averageLivestock.ImageSource = (ImageSource)Application.Current.FindResource(definition.ImageResourceId);
                    }
                    var livestock = InstanceFor<LookupLivestockKindDataProvider>(LookupLivestockKindDataProvider.ContextDescription).GetEntity(averageLivestock.LivestockKindId);
                    if (livestock != null)
                    {
                        averageLivestock.LivestockKind = livestock.Name;
                    }
                }
            }
            // The list is refreshed before any violation is raised, so the rows already loaded are
            // shown.
            CurrentItems.Refresh();
            if (result.HasViolations())
            {
                ThrowBusinessResult(result);
            }
        }
        void UpdateAverageLivestockFertilizer()
        {
            // Needs a current row. A current fertilizer line still in the Added state gets
            // CancelEdit before the loop.
            var averageLivestockFertilizers = CurrentItems.CurrentItem.AverageLivestockFertilizers;
            if (averageLivestockFertilizers.CurrentItem != null && averageLivestockFertilizers.CurrentItem.EditState == Lanlavik.Data.EditState.Added)
            {
                averageLivestockFertilizers.CurrentItem.CancelEdit();
            }
            foreach (var averageLivestockFertilizer in averageLivestockFertilizers)
            {
                averageLivestockFertilizer.BeginEdit();
                // The produced quantity is AnnualNManageable times the share, with a null share
                // giving 0. For example, 200 × 25 / 100 = 50.
                averageLivestockFertilizer.ProducedQuantity = CurrentItems.CurrentItem.AnnualNManageable * (averageLivestockFertilizer.Distribution.GetValueOrDefault() / 100);
                averageLivestockFertilizer.EndEdit();
                AverageLivestockFertilizerView.AverageLivestockFertilizerViewInstance.RaisePropertiesChanged(averageLivestockFertilizer);
            }
        }

        /// <summary>
        /// Evaluation des droits des informations PER
        /// </summary>
        /// <param name="display">Information Display PER</param>
        void EvaluatePERRights(AnimalCategoryPERDisplay display)
        {
            // A null display leaves every right unchanged.
            if (display == null)
                return;
            PERMilkProductionRightType = GetRightType(display.MilkProductionDisplay);
            PERTotalConcentrateRightType = GetRightType(display.TotalConcentrateDisplay);
            PERFreeStallRightType = GetRightType(display.FreeStallDisplay);
            PERAverageDailyGainRightType = GetRightType(display.AverageDailyGainDisplay);
            PERLiveWeightRightType = GetRightType(display.LiveWeightDisplay);
            PERCustomFodderConsumptionRightType = GetRightType(display.CustomFodderConsumptionDisplay);
            PERSummeringConcentrateRightType = GetRightType(display.SummeringConcentrateDisplay);
            PERGrassConsumptionRightType = GetRightType(display.GrassConsumptionDisplay);
            // The groupbox becomes ReadWrite when any of the eight rights is ReadWrite, and None
            // otherwise.
            PERAdditionalInfosGroupboxRightType = HasAnyReadWrite(PERMilkProductionRightType, PERTotalConcentrateRightType, PERFreeStallRightType,
                PERAverageDailyGainRightType, PERLiveWeightRightType, PERCustomFodderConsumptionRightType,
                PERSummeringConcentrateRightType, PERGrassConsumptionRightType) ? RightType.ReadWrite : RightType.None;
        }

        private static RightType GetRightType(bool? displayValue)
        {
            // Only true gives ReadWrite. Both false and null give None.
            return displayValue.HasValue && displayValue.Value ? RightType.ReadWrite : RightType.None;
        }

        private static bool HasAnyReadWrite(params RightType[] rights)
        {
            // Returns true as soon as one right is ReadWrite. An empty array gives false.
            return rights.Any(r => r == RightType.ReadWrite);
        }
        /// <summary>
        /// Réinitialisation des droits
        /// </summary>
        void ResetPERRights()
        {
            // Every PER right goes back to None, each setter raising its own change notification.
            PERAdditionalInfosGroupboxRightType = RightType.None;
            PERMilkProductionRightType = RightType.None;
            PERTotalConcentrateRightType = RightType.None;
            PERFreeStallRightType = RightType.None;
            PERAverageDailyGainRightType = RightType.None;
            PERLiveWeightRightType = RightType.None;
            PERCustomFodderConsumptionRightType = RightType.None;
            PERSummeringConcentrateRightType = RightType.None;
            PERGrassConsumptionRightType = RightType.None;
            PERAdditionalInfosGroupboxRightType = RightType.None;
        }

        void MeadowPresenceDayProperty_Changing(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?> e)
        {
            // Each PER day or number field is checked against the entity being edited, using the
            // proposed value and the matching AverageLivestockRule method.
            Lanlavik.Data.BusinessResult businessResult = AverageLivestockRule.CheckMeadowDayValue(e.EntityView.UpdatingEntity, e.ProposedValue);
            e.EntityView.CheckBusinessResult(businessResult);
        }

        void MeadowPresenceNumberProperty_Changing(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?> e)
        {
            // Same pattern for the meadow presence number, using CheckMeadowNumberValue.
            Lanlavik.Data.BusinessResult businessResult = AverageLivestockRule.CheckMeadowNumberValue(e.EntityView.UpdatingEntity, e.ProposedValue);
            e.EntityView.CheckBusinessResult(businessResult);
        }

        void CourseTimeDayProperty_Changing(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?> e)
        {
            // Same pattern for the course time day value, using CheckCourseTimeDayValue.
            Lanlavik.Data.BusinessResult businessResult = AverageLivestockRule.CheckCourseTimeDayValue(e.EntityView.UpdatingEntity, e.ProposedValue);
            e.EntityView.CheckBusinessResult(businessResult);
        }

        void CourseTimeNumberProperty_Changing(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?> e)
        {
            // Same pattern for the course time number, using CheckCourseTimeNumberValue.
            Lanlavik.Data.BusinessResult businessResult = AverageLivestockRule.CheckCourseTimeNumberValue(e.EntityView.UpdatingEntity, e.ProposedValue);
            e.EntityView.CheckBusinessResult(businessResult);
        }

        void AbsentDayProperty_Changing(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?> e)
        {
            // Same pattern for the absence day value, using CheckAbsentDayValue.
            Lanlavik.Data.BusinessResult businessResult = AverageLivestockRule.CheckAbsentDayValue(e.EntityView.UpdatingEntity, e.ProposedValue);
            e.EntityView.CheckBusinessResult(businessResult);
        }

        void AbsentUGBProperty_Changing(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?> e)
        {
            // The AbsentUGB field is checked by CheckAbsentNumberValue.
            Lanlavik.Data.BusinessResult businessResult = AverageLivestockRule.CheckAbsentNumberValue(e.EntityView.UpdatingEntity, e.ProposedValue);
            e.EntityView.CheckBusinessResult(businessResult);
        }

        void SummeringDayProperty_Changing(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?> e)
        {
            // Same pattern for the summering day value, using CheckSummeringDayValue.
            var businessResult = AverageLivestockRule.CheckSummeringDayValue(e.EntityView.UpdatingEntity, e.ProposedValue);
            e.EntityView.CheckBusinessResult(businessResult);
        }

        void SummeringNumberProperty_Changing(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<Common.Fertilizing.AverageLivestock.AverageLivestock, AverageLivestockView, decimal?> e)
        {
            // Same pattern for the summering number, using CheckSummeringNumberValue.
            var businessResult = AverageLivestockRule.CheckSummeringNumberValue(e.EntityView.UpdatingEntity, e.ProposedValue);
            e.EntityView.CheckBusinessResult(businessResult);
        }

        internal void ClearCache()
        {
            // Empties the four lookup caches this module fills: category kinds, livestock kinds,
            // supplies and categories.
            InstanceFor<LookupAnimalCategoryKindDataProvider>(LookupAnimalCategoryKindDataProvider.ContextDescription).Clear();
            InstanceFor<LookupLivestockKindDataProvider>(LookupLivestockKindDataProvider.ContextDescription).Clear();
            InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description).Clear();
            InstanceFor<LookupAnimalCategoryDataProvider>(LookupAnimalCategoryDataProvider.Description).Clear();

        }
    }
}
