using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.ServiceModel;
using System.Windows;
using System.Windows.Documents;
using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Progiciel.Windows.Input;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.Action.Document;
using Lanlavik.PV.Core.Action.HarvestMovement;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Advice;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Action
{
    /*
     * This class defines the Action Module Objects and its behaviour
     * 
     */
    public partial class InputActionModule : PVModule<Common.Action.Action, Core.Action.InputAction.ActionView>, ICropProvider
    {
        #region Command ActionTrackerDiagnosis

        private static void ActionTrackerDiagnosisCommand_Execute(object sender, ViewCommandExecutedEventArgs<InputActionModule> e)
        {
            // The supply diagnosis runs only in text display mode; any other mode shows a message
            // instead.
            if (e.Parameter == DisplayDataModesAvailables.Text)
            {
                // Diagnosis starts only after a successful save; the result dictionary is reset so
                // results from a previous run are not reused.
                if (((UIModuleManager)e.EntityView.Manager).SaveExecutedDefault(sender))
                {
                    e.EntityView._isSupplyDiagnosisActive = true;
                    e.EntityView._dicDiagnosisBrByAction = new Dictionary<Guid, BusinessResult>();
                    e.EntityView.RunDiagnosisWithDispatcher(DiagnosisCategory.Supply);
                }
            }
            else
            {
                DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Action.InputActionForm.DiagnosisOnlyAvailableText"), MessageBoxButton.OK);
            }
        }

        #endregion

        #region Property UpdateFertilizerEquivalenceCoeffCommand

        /// <summary>
        /// The UpdateFertilizerEquivalenceCoeffCommand <br />
        /// Note: Gets the UpdateFertilizerEquivalenceCoeffCommand
        /// </summary>
        [DependOn("CurrentItems[AnyItems].ActionSupplies.CurrentItem.ProdFactId")]
        public ViewCommand UpdateFertilizerEquivalenceCoeffCommand
        {
            get { return GetValue(UpdateFertilizerEquivalenceCoeffCommandProperty); }
        }

        /// <summary>
        /// UpdateFertilizerEquivalenceCoeffCommandProperty's event handler. (Execute Implementation)
        /// </summary>
        private static void UpdateFertilizerEquivalenceCoeffCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputActionModule> e)
        {
            var actionView  = e.EntityView.CurrentItems.CurrentItem;

            //Mise à jour des supplyCompute nécessaire pour les action créer avant les modif sur le calcul des fertilisant. tâche (PV.NET-1704) 
            if (actionView.IsFertiComputeNeededRightType == RightType.Modification)
            {
                actionView.UpdateFertiCompute();
            }

            Lanlavik.PV.Common.Action.Action entityClone;
            // UpdatingEntity is cloned only once its supplies are loaded; otherwise the stored
            // entity is used. The clone keeps the view from being altered by the filtering below.
            if (actionView.UpdatingEntity.ActionSupplies == null)
            {
                entityClone = CloneableManager.DeepCopy(actionView.Entity);
            }
            else
            {
                entityClone = CloneableManager.DeepCopy(actionView.UpdatingEntity);
            }
            //On conserve uniquement l'action du produit concerné
            entityClone.ActionSupplies.RemoveAll(item => item.ProdFactId != (Guid)e.Parameter);

            var args = new FertilizerCoeffEventArgs();
            args.Action = entityClone;
            // ValidatedProcess false makes the dialog compute the coefficient without validating
            // it.
            args.ValidatedProcess = false; //On calculera juste la valeur
            e.EntityView.OnShowFertilizerCoeffModale(sender, args);
        }

        /// <summary>
        /// UpdateFertilizerEquivalenceCoeffCommandProperty's event handler. (CanExecute Implementation)
        /// </summary>
        private static void UpdateFertilizerEquivalenceCoeffCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputActionModule> e)
        {
            var currentActionSupplies = e.EntityView.CurrentItems?.CurrentItem?.ActionSupplies;
            // Requires a current supply with a non-empty product id, the Guid cast in Execute
            // relies on it.
            e.CanExecute =  currentActionSupplies?.CurrentItem != null && !GuidHelper.IsNullOrEmpty(currentActionSupplies.CurrentItem.ProdFactId);
        }

        #endregion

        #region Command UpdateWeatherData

        [DependOn("CurrentItems[AnyItems].IsSelected")]
        [DependOn("CurrentItems.CurrentItem.ActionPlots.IsEmpty")]
        public DelegateCommand UpdateWeatherDataCommand
        {
            get
            {
                return _updateWeatherDataCommand ?? (_updateWeatherDataCommand = new DelegateCommand("UpdateWeatherDataCommand", typeof(InputActionModule), UpdateWeatherDataCommand_Execute, UpdateWeatherDataCommand_CanExecute));
            }
        }

        private bool UpdateWeatherDataCommand_CanExecute(object parameter)
        {
            // Enabled only with at least one selected action, none validated, and at least one
            // having plots.
            var actions = CurrentItems.Where(x => x.IsSelected);

            if (!actions.Any())
                return false;

            if (actions.Any(x => x.ActionDescription.ActionStatusId == (int)ActionStatus.Validated))
                return false;

            if (!actions.Any(x => x.ActionPlots.IsNotNullOrEmpty()))
                return false;

            return true;
        }

        private void UpdateWeatherDataCommand_Execute(object parameter)
        {
            try
            {
                BusinessResult brUpdateWeatherData = new BusinessResult();

                var actions = CurrentItems.SelectedItems.ToList();

                // Wait dialog step count: one step per five actions, at least one, plus one, e.g.
                // 12 actions gives 12 / 5 = 2, so 3 steps; 3 actions gives 0, raised to 1, so 2
                // steps.
                int stepQuantity = actions.Count / 5;
                if (stepQuantity == 0) stepQuantity = 1;
                stepQuantity += 1;

                Wait.DefaultWaitService.Start(WaitDialogMode.Standard, WaitOptions.VisualWaitForEver, stepQuantity, string.Empty, ApplicationResources.Instance.GetString("Core.Action.Message.UpdateMeteusWeatherInProgressMessage"));
                Wait.DefaultWaitService.ShowWaitStatus();
                // Actions whose plots were not loaded are fetched fully loaded so weather data can
                // be computed from their plots.
                if (actions.Any(x => x.ActionPlots == null))
                {
                    var actionIds = actions
                        .Where(x => x.ActionPlots == null)
                        .Select(x => x.Id)
                        .ToList();

                    var actionCollection = ServiceProviderHelper<IInputActionService>.Instance.LoadActions(actionIds, LoadingLevel.FullyLoaded, ActionInfoLevels.Management, ActionFilter, out brUpdateWeatherData);
                    // Every selected action is matched, but only those found with plots are
                    // updated; SetValueWithoutEdit attaches the plots without putting the action
                    // into edit mode.
                    foreach (var actionWithoutPlot in actions)
                    {
                        var actionWithPlot = actionCollection.Find(x => GuidHelper.IsEqual(x.Id, actionWithoutPlot.Id));
                        if (actionWithPlot?.ActionPlots != null)
                        {
                            actionWithoutPlot.SetValueWithoutEdit(InputAction.ActionView.ActionPlotsProperty, actionWithPlot.ActionPlots);
                        }
                    }
                }
                // First pass, for computing purpose :
                if (brUpdateWeatherData.IsSuccess) //en erreur, on arrete le traitement, le message sera affiché après
                    brUpdateWeatherData.Merge(
                        UpdateWeatherData(actions, deepRefresh: true));

                CheckBusinessResult(brUpdateWeatherData);
            }
            finally
            {
                // Stop only when still active, since the wait service may already have been
                // stopped during the update.
                if (Wait.DefaultWaitService.Active) // garder le try..finally pour la sécurité d'un appel à ShowWait
                    Wait.DefaultWaitService.Stop();
            }
        }

        #endregion

        #region HarvestMovement

        /// <summary>
        /// Occurs when ShowMovementCommand is executed
        /// </summary>
        public DelegateCommand ShowHarvestMovementCommand
        {
            get
            {
                if (_showHarvestMovementCommand == null)
                    _showHarvestMovementCommand = new DelegateCommand("ShowMovementCommand", typeof(InputActionModule), ShowMovementCommand_Execute);
                return _showHarvestMovementCommand;
            }
        }

        private void ShowMovementCommand_Execute(object parameter)
        {
            // The harvest movement module gets a back reference to this module before opening, so
            // it works on the current action.
            var harvestMovementModule = InstanceFor<InputHarvestMovementModule>(InputHarvestMovementModule.Description);
            harvestMovementModule.ActionModule = this;
            harvestMovementModule.OpenCurrentSupport();
        }

        #endregion

        #region Command ShowDocumentCommand

        /// <summary>
        /// Occurs when ShowDocumentCommand is executed
        /// </summary>
        public DelegateCommand ShowDocumentCommand
        {
            get
            {
                if (_showDocumentCommand == null)
                    _showDocumentCommand = new DelegateCommand("ShowDocumentCommand", typeof(InputActionModule), ShowDocumentCommand_Execute, ShowDocumentCommand_CanExecute);
                return _showDocumentCommand;
            }
        }

        private bool ShowDocumentCommand_CanExecute(object parameter)
        {
            if (CurrentItems?.CurrentItem?.ActionDocuments?.CurrentItem == null)
            {
                return false;
            }

            return true;
        }

        private void ShowDocumentCommand_Execute(object parameter)
        {
            // An empty platform id means a local file opened by its path; otherwise it is
            // downloaded from the document platform.
            if (string.IsNullOrEmpty(CurrentItems.CurrentItem.ActionDocuments.CurrentItem.PlateformId)) // Document local
            {
                if (!System.IO.File.Exists(CurrentItems.CurrentItem.ActionDocuments.CurrentItem.Path))
                {
                    DialogBox.ShowInformation(ApplicationResources.Instance.GetString("Core.Action.Message.DocumentShowException", System.IO.Path.GetFileName(CurrentItems.CurrentItem.ActionDocuments.CurrentItem.Path)), MessageBoxButton.OK);
                    return;
                }
                // Shell execution opens the file in whatever application is registered for its
                // type.
                System.Diagnostics.Process.Start(CurrentItems.CurrentItem.ActionDocuments.CurrentItem.Path); //suivant le cas acroread, iexplorer, ...
            }
            else // Document de type PFD
            {
                using (var actionPfdProxy = new PfdClient())
                {
                    try
                    {
                        // Downloads go to a Data\Documents folder two levels above the entry
                        // assembly; CreateDirectory does nothing if it already exists.
                        string pathFolder = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + @"\..\..\Data\Documents\");
                        Directory.CreateDirectory(pathFolder);
                        string pathFile = System.IO.Path.Combine(pathFolder, CurrentItems.CurrentItem.ActionDocuments.CurrentItem.Name);
                        if (File.Exists(pathFile))
                        {
                            // Answering No opens the existing copy without downloading; Yes
                            // downloads again under a new numbered name.
                            if (DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Action.Message.DocumentFileAlreadyExist", System.IO.Path.GetFullPath(pathFile)), MessageBoxButton.YesNo) == MessageBoxResult.No)
                            {
                                if (!File.Exists(pathFile))
                                {
                                    DialogBox.ShowInformation(ApplicationResources.Instance.GetString("Core.Action.Message.DocumentShowException", System.IO.Path.GetFileName(pathFile)), MessageBoxButton.OK);
                                    return;
                                }
                                Process.Start(new ProcessStartInfo { FileName = pathFile, UseShellExecute = true });
                                return;
                            }
                        }

                        using (new Map.Spreading.Wait(0, null))
                        {
                            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                            actionPfdProxy.ClientId = ClientContext.Current.ClientId;
                            actionPfdProxy.UserLogin = ClientContext.Current.AuthenticatedUser.Login;
                            // Client id, login and access token are set on the proxy before the
                            // request so it is authenticated.
                            actionPfdProxy.AccessToken = PVContextManager.ReadAccessToken(this);

                            var tuple = TaskAsyncHelper.RunAsync(() => actionPfdProxy.GetFileAsync(CurrentItems.CurrentItem.ActionDocuments.CurrentItem.PlateformId));
                            PfdData pfdData = tuple.Item1;
                            var stream = tuple.Item2;

                            // A unique numbered name keeps an earlier download of the same file
                            // from being overwritten.
                            pathFile = PVFileHelper.GetUniqueNumberedFilename(pathFolder, pfdData.DisplayName);

                            //Copie du stream dans un fichier
                            using (var destinationStream = File.Create(pathFile))
                            {
                                // Rewinds the stream before copying, in case it was read while
                                // being fetched.
                                stream.Position = 0;
                                stream.CopyTo(destinationStream);
                            }

                            Process.Start(new ProcessStartInfo { FileName = pathFile, UseShellExecute = true });
                        }
                        return;
                    }
                    catch (HttpRequestException)
                    {
                        DialogBox.ShowInformation(ApplicationResources.Instance.GetString("Core.Action.Message.DocumentDownloadFileException"), MessageBoxButton.OK);
                        return;
                    }
                }
            }
        }

        #endregion

        #region Command ShowOpenFileDialogDocumentCommand

        /// <summary>
        /// Occurs when ShowOpenFileDialogDocumentCommand is executed
        /// </summary>
        public DelegateCommand ShowOpenFileDialogDocumentCommand
        {
            get
            {
                if (_showOpenFileDialogDocumentCommand == null)
                    _showOpenFileDialogDocumentCommand = new DelegateCommand("ShowOpenFileDialogDocumentCommand", typeof(InputActionModule), ShowOpenFileDialogDocumentCommand_Execute);
                return _showOpenFileDialogDocumentCommand;
            }
        }

        private void ShowOpenFileDialogDocumentCommand_Execute(object parameter)
        {
            // Pase par une méthode pour appeler le dialog avec le STA pour éviter le syndrome des fichiers renommés en (tmp).

            var fileDialog = OpenDialogHelper.GetOpenFileDialog(
                ApplicationResources.Instance.GetString("Common.Common.SelectSomeFiles"), 
                true, 
                String.Empty, 
                string.Format("{1} (*.*) |{0};{2};{3};{4};{5};{6};{7};{8};{9};{10};{11};{12};{13};{14};{15};{16}", 
                                "*.bmp",
                                ApplicationResources.Instance.GetString("Common.Common.AllowedFiles"),
                                "*.csv",
                                "*.doc",
                                "*.docx",
                                "*.jpeg",
                                "*.jpg",
                                "*.odp",
                                "*.ods",
                                "*.odt",
                                "*.pdf",
                                "*.png",
                                "*.ppt",
                                "*.pptx",
                                "*.txt",
                                "*.xls",
                                "*.xlsx"),
                String.Empty, 
                String.Empty);

            if (fileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;
            // With multiselect, an OK with no files is treated as cancelled.
            if (fileDialog.FileNames.Length == 0)
                return;

            AddActionDocuments(fileDialog.FileNames);
        }

        /// <summary>
        /// Méthode appellée depuis la méthode de drag and drop
        /// </summary>
        private void AddActionDocuments(string[] files)
        {
            var actionDocumentList = new List<ActionDocument>();
            var actionErrodDocumentList = new List<ActionDocument>();
            BusinessResult brTemp = new BusinessResult();
            foreach (string filepath in files)
            {
                FileInfo fileInfo = new FileInfo(filepath);
                ActionDocument item = new ActionDocument(CurrentItems.CurrentItem.Id, filepath, fileInfo.Name, fileInfo.LastWriteTimeUtc, fileInfo.Length);
                
                if (ActionDocumentRule.CheckFile(item, brTemp))
                { actionDocumentList.Add(item); }
                else { actionErrodDocumentList.Add(item); }
            }
            if (actionDocumentList.Any())
            {
                // The documents view is created empty when the action has none, so AddRangeEntity
                // has a list to add to.
                if (CurrentItems.CurrentItem.ActionDocuments == null)
                    InputAction.ActionView.ActionDocumentsProperty.CreateViewFromEntity(CurrentItems.CurrentItem, new List<ActionDocument>());
                
                CurrentItems.CurrentItem.ActionDocuments.AddRangeEntity(actionDocumentList);
                // Raised explicitly because adding to the range does not notify listeners of the
                // documents property.
                CurrentItems.CurrentItem.RaiseActionDocumentsChanged();
                
            }
            if (actionErrodDocumentList.Any())
            { CheckBusinessResult(brTemp); }
        }

        #endregion

        #region Command ShowGroupingMovementCommand

        /// <summary>
        /// Occurs when ShowGroupingMovementCommand is executed
        /// </summary>
        public DelegateCommand ShowGroupingMovementCommand
        {
            get
            {
                if (_showGroupingMovementCommand == null)
                    _showGroupingMovementCommand = new DelegateCommand("ShowGroupingMovementCommand", typeof(InputActionModule), ShowGroupingMovementCommand_Execute);
                return _showGroupingMovementCommand;
            }
        }

        private void ShowGroupingMovementCommand_Execute(object parameter)
        {
            var harvestMovementModule = InstanceFor<InputHarvestMovementModule>(InputHarvestMovementModule.Description);
            harvestMovementModule.ActionModule = this;
            harvestMovementModule.OpenGrouping();
        }

        #endregion

        #region Command ShowSupplyInputCommand (Supply = Intrant)

        public DelegateCommand ShowSupplyInputCommand
        {
            get
            {
                if (_showSupplyInputCommand == null)
                    _showSupplyInputCommand = new DelegateCommand("ShowSupplyInputCommand", typeof(InputActionModule), ShowSupplyInputCommand_Execute);
                return _showSupplyInputCommand;
            }
        }

        private void ShowSupplyInputCommand_Execute(object parameter)
        {
            // Reading CurrentSupply forces recomputation of the units available for the product; a
            // null supply means there is no form to open.
            var supply = CurrentItems.CurrentItem.ActionSupplies.CurrentItem.CurrentSupply; //Oblige le recalcul du unités disponible pour ce produit
            if(supply == null)
                return;

            var category = supply.SupplyCategory;
            var supplyId = supply.Id;
            // The conversion is captured before the form opens so UpdateCurrentAction can rescale
            // against it; with no support it defaults to 1.
            var conversion = CurrentItems.CurrentItem.ActionSupplies.CurrentItem.ActionSupportProdFacts.FirstOrDefault()?.SupplyLookupUnit.Conversion ?? 1;

            //Affichage de la fiche produit
            if (DisplaySupplyForm(supplyId, category, parameter))
            {
                UpdateCurrentAction(conversion);
                ModifiedSupplyIds.Add(supplyId);                
            }
        }

        private void UpdateCurrentAction(decimal newConversion)
        {
            int supplyPosition = CurrentItems.CurrentItem.ActionSupplies.CurrentPosition;
            int supportPosition = CurrentItems.CurrentItem.ActionSupplies.CurrentItem.ActionSupportProdFacts.CurrentPosition;

            //Restore l'état de la dernière version du calcul produit si il y en a eu un 
            var needToResetupdatePendingState = CurrentItems.CurrentItem.UpdatesPendingState;
            // Snapshot the pending and edit states before CancelEdit below, because CancelEdit
            // resets the item to Standard and the branch taken afterwards depends on the state it
            // had before.
            var resetEditState = CurrentItems.CurrentItem.EditState;

            // Deep copy of UpdatingEntity taken before CancelEdit so the user's unsaved edits
            // survive the reset and can be re-added or re-applied afterwards.
            var cloneAction = CloneableManager.DeepCopy(CurrentItems.CurrentItem.UpdatingEntity);
            // The flag is cleared only around CancelEdit so the cancel does not trigger a total
            // ratio refresh, then restored so later cancels behave as before.
            var needToRefreshTotalRatioIfCancelEditBackup = _needToRefreshTotalRatioIfCancelEdit;
            //On passe en CancelEdit pour remettre les données dans leur était initial (Sauf pour la dose administrée qui n'est pas dépendant d'un supply)
            _needToRefreshTotalRatioIfCancelEdit = false;
            CancelEdit();
            _needToRefreshTotalRatioIfCancelEdit = needToRefreshTotalRatioIfCancelEditBackup;


            // Added or user-recalculated actions are re-added from the clone instead of reloaded,
            // since after CancelEdit their item would be left non-editable.
            if (needToResetupdatePendingState == UpdatesPendingState.Added ||
                needToResetupdatePendingState == UpdatesPendingState.RecalculateByUser)
            {
                //Correction problème d'affichage de l'action aprés calcul d'intrant
                //Modification car l'itemView se met standard avec la méthode de cancel edit : L'UpdatingState prend la valeur "Standard" non éditable.
                CurrentItems.AddEntity(cloneAction, ListViewAddState.MovePosition);

                // The caution flag is recomputed for the re-added supply because the new item does
                // not carry the previously computed value.
                CurrentItems.CurrentItem.ActionSupplies.CurrentItem.UpdateHasCaution();
            }
            else
            { 
                // Il ne faut pas mettre le SetValues sur le CancelEdit UpdatingEntity.ActionSupplies sinon il considère que c'est chargé et on a plus les données de la base !
                CurrentItems.CurrentItem.Entity.ActionSupplies = null;

                // With Entity.ActionSupplies nulled first, this reloads the supplies from the
                // service; setting them on UpdatingEntity instead would mark them as loaded and
                // skip the database read.
                ActionSuppliesProperty_LoadingValueOnVisible(this, null);


                // The clone is pushed back before the quantities are adjusted, otherwise the later
                // writes would land in both the entity and the updating entity.
                if (resetEditState != EditState.NotEditing)
                {
                    //On resync le fils entieres si il etait en edition (Il faut le faire avant l'action sinon le setval dans l'entity et le updatingEntity sont associé)
                    CurrentItems.CurrentItem.SetValues(cloneAction, true);
                }

                //On repositionne sur le bon record (ClearItems a leur curpos a 0)
                CurrentItems.CurrentItem.ActionSupplies.MoveCurrentToPosition(supplyPosition);

                // Quantities are only rescaled when the action was being edited; a non-edited
                // action keeps the freshly loaded values.
                if(resetEditState != EditState.NotEditing)
                {
                    //Après l'édition Fabrication (Passage en ProdFactType.Supply pour que calcul de la quantité se fasse )
                    foreach (var actionSupplies in CurrentItems.CurrentItem.ActionSupplies)
                    {
                        foreach (var actionSupportSupplyView in actionSupplies.ActionSupportProdFacts)
                        {
                            // Only supports of the product whose form was opened are rescaled; the
                            // others just get their ratios refreshed below.
                            if (actionSupplies.ProdFactId == CurrentItems.CurrentItem.ActionSupplies.CurrentItem.ProdFactId) //On ne change que le support supply concerner
                            {
                                //Il faut recalculer la quantity
                                //On effectue le changement d'unitlookup sans passer par CalculateAndUpdateSelectedSupplyUnitLookupConversionPriority qui fini par un ReEditSupply qui créait des problèmes d'édition en fils
                                //CalculateAndUpdateSelectedSupplyUnitLookupConversionPriority pour la mise a jour de la quantité
                                decimal actualConvertion = actionSupportSupplyView.SupplyLookupUnit.Conversion;
                                // Rescale keeps the physical amount when the unit conversion
                                // changed, e.g. quantity 10 at conversion 1 becomes 10 × (1000 /
                                // 1) = 10000 if the new conversion is 1000. Equal conversions are
                                // skipped, which also avoids dividing when nothing changed.
                                if (actualConvertion != newConversion)
                                {
                                    // BeginEdit is required before writing Quantity, otherwise the
                                    // quantity computation leaves it unchanged.
                                    if (!actionSupportSupplyView.IsEditing)
                                        actionSupportSupplyView.BeginEdit(); //Permet de Modifier unités autrement dans CalculeQuantity ne change pas la quantité
                                    actionSupportSupplyView.Quantity *= (newConversion / actualConvertion);
                                }                                
                            }
                            //Calcul du ratio et dose administré
                            actionSupportSupplyView.UpdateRatio();
                            actionSupportSupplyView.UpdateSupplyDrenchRatio();
                        }
                    }
                }
            }

            //Retourne sur l'onglet intrant (Le curpos des listViewCtrl est restauré dans le Action.xaml view)
            CurrentTabControlIndex = 1;


            //On repositionne sur le bon record (ClearItems a leur curpos a 0)
            if(CurrentItems.CurrentItem.ActionSupplies.CurrentItem.ActionSupportProdFacts != null)
                CurrentItems.CurrentItem.ActionSupplies.CurrentItem.ActionSupportProdFacts.MoveCurrentToPosition(supportPosition);
                       
            // Runs after positions are restored so intake updates work on the current supply and
            // support.
            UpdateCurrentActionIntakes();
        }

        private void UpdateCurrentActionIntakes()
        {
            //On ne fait l'opération que s'il y a des conseils et qu'ils ne sont pas traités
            if(Advice == null) // pas de conseil valide en statut edit, ni déja, ni en validation immédiate (c'est le même test que dans QualifiedSelectableAdvices)
            {
                var filter = new AdviceFilter();
                filter.DefaultFilterSettings = new DefaultFilterSettings();
                filter.DefaultFilterSettings.HarvestYearId = DefaultFilter.HarvestYearId; //Pas besoin d'autre filtre sur le périmétre
                // FarmIds are distinct so each farm is sent once even when several plots share a
                // farm.
                filter.DefaultFilterSettings.FarmIds = CurrentItems.CurrentItem.ActionPlots.Select(ap => ap.FarmId).Distinct().ToList();
                filter.AdviceKind = AdviceKind.Miscellaneous;
                var adviceCollectionResult = ServiceProviderHelper<IAdviceService>.Instance.LoadAdvices(filter);
                CheckBusinessResult(adviceCollectionResult);
                var listAdvice = adviceCollectionResult.Value;
                if (listAdvice != null)
                {
                     foreach(var advice in listAdvice)
                     {
                         if(advice.IsClosed == 1) // on trouve un conseil en edit dans le périmétre dans lequel on se trouve
                         {
                             return; // on sort pour ne rien faire
                         }
                     }
                     UpdateActionsIntakes(this);
                } 
            } 
            else if(Advice.IsClosed != 1) // on a deja un conseil, s'il n'est pas en statut edit
            {    
                UpdateActionsIntakes(this);
            }            
        }
        #endregion
    }
}
