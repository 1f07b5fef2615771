namespace Lanlavik.PV.Core.Fertilizing
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Lanlavik;
    using Lanlavik.Diagnostics.Tracing;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Fertilizing;
    using Lanlavik.PV.Common.List.Crop;
    using Lanlavik.PV.Common.List.Unit;
    using Lanlavik.PV.Common.Location;
    using Lanlavik.PV.Common.Lookup;
    using Lanlavik.PV.Common.Parcels.Plot;
    using Lanlavik.PV.Common.Printing;
    using Lanlavik.PV.Common.Settings;
    using Lanlavik.PV.Core.BusinessFilter;
    using Lanlavik.PV.Core.Fertilizing.InputFerti;
    using Lanlavik.PV.Core.Fertilizing.Printing;
    using Lanlavik.PV.Core.Location;
    using Lanlavik.PV.Core.Parcels.Islet;
    using Lanlavik.PV.Core.Parcels.Plot;
    using Lanlavik.PV.Core.Settings;
    using Lanlavik.PV.Core.Video;
    using Lanlavik.Progiciel.Windows.Input;
    using Lanlavik.Windows;
    using Lanlavik.Windows.Controls;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Input;
    using Lanlavik.Windows.Rights;

    /// <summary>
    /// Module de saisie des plans de fumure.
    /// </summary>
    public partial class InputFertiForm : UIEntityForm.UIEntityForm
    {
        private bool _isSlaveExpanded;

        /// <summary>
        /// Constructeur
        /// </summary>
        public InputFertiForm()
        {
            // Started before InitializeComponent so the load metric written in
            // InputFertiForm_Loaded covers the whole construction and first load of the screen.
            this._stopWatch = Stopwatch.StartNew();
            InitializeComponent();
            this.InitializeModule();

            // The Map mode is offered only when function "114" exists and grants some right;
            // otherwise the allowed modes are set to null.
            if (FunctionManager.Instance.GetFunction("114") != null && FunctionManager.Instance.GetFunction("114").RightType != Lanlavik.Rights.RightType.None)
            {
                this.AllowedDisplayDataModes.Add(DisplayDataModesAvailables.Map);
            }
            else
            {
                this.AllowedDisplayDataModes = null;
            }

            Loaded += InputFertiForm_Loaded;
            Unloaded += InputFertiForm_Unloaded;

            // When the right is Full, Map is added a second time, so with Full the list holds it
            // twice. If the first check nulled the list this branch cannot run, because RightType
            // is then None or the function is absent.
            Lanlavik.Rights.Function function = FunctionManager.Instance.GetFunction("114");
            if (function != null && function.RightType == Lanlavik.Rights.RightType.Full)
            {
                this.AllowedDisplayDataModes.Add(DisplayDataModesAvailables.Map);
            }

            this.PrepareParamChanged += this.InputFertiForm_PrepareParamChanged;
            this.DisplayDataModeChanged += this.InputFertiForm_DisplayDataModeChanged;
            this.Module.ShowMessageGenerateFertilizingActionsDialogBox += InputFertiForm.Module_ShowMessageGenerateFertilizingActionsDialogBox;
            this.Module.NeedDisplayFertiGrassLandYieldCalculator += this.Module_NeedDisplayFertiGrassLandYieldCalculator;
            // These handlers subscribe to module events and are never removed, so the module stays
            // tied to this form for its whole life. Only ShowModal is detached on Unload.
            this.Module.CurrentItems.CollectionChanged += this.CurrentItems_CollectionChanged;
            this.Module.OpenedGroupedInputDialogBox += this.Module_OpenedGroupedInputDialogBox;
            this.Module.ClosedGroupedInputDialogBox += this.Module_ClosedGroupedInputDialogBox;
            this.Module.CurrentItems.SelectionChanged += this.CurrentItems_SelectionChanged;

            // Widths of the side panel in list mode. InputFertiForm_DisplayDataModeChanged sets
            // them back to these values when leaving Map mode, so change both places together.
            this.MinWidthSideControl = 253;
            this.MaximizedWidthSideControl = 265;

            // Each nutrient panel recomputes Module.CurrentFertiElement when it becomes visible,
            // so the module always follows the panel shown.
            this.xSidebarItemN.IsVisibleChanged += this.SidebarItem_IsVisibleChanged;
            this.xSidebarItemP.IsVisibleChanged += this.SidebarItem_IsVisibleChanged;
            this.xSidebarItemK.IsVisibleChanged += this.SidebarItem_IsVisibleChanged;
            this.xSideBarItemCaO.IsVisibleChanged += this.SidebarItem_IsVisibleChanged;
            this.xSidebarItemMG.IsVisibleChanged += this.SidebarItem_IsVisibleChanged;
            this.xSidebarItemS.IsVisibleChanged += this.SidebarItem_IsVisibleChanged;

            this.xFertiPlotList.PreviousDataValueCopying += XFertiPlotList_PreviousDataValueCopying;
            // The detail tab index is set before the command targets and key handling are wired.
            this.Module.CurrentTabControlIndex = 2;
            this.InitializeIECommandTargets();
            this.KeyDown += this.InputFertiForm_KeyDown;
        }

        /// <summary>
        /// Permet de propager correctement les actions liées a l'import/export par la RibbonForm aux modules concernés.
        /// </summary>
        private void InitializeIECommandTargets()
        {
            // Routing the ribbon import/export commands to this form lets the command handlers of
            // this module receive them.
            this.xImportSHPRPAIslet.CommandTarget = this;
            this.xImportTelepacIsletField_Islet.CommandTarget = this;
            this.xImportTelepacUpdatePlot_Islet.CommandTarget = this;
            this.xImportSHPIslet.CommandTarget = this;
            this.xImportDXFIslet.CommandTarget = this;

            this.xImportCadastralPlotCSV.CommandTarget = this;
            this.xImportCadastralPlotAndPlotCSV.CommandTarget = this;
            this.xImportCadastralPlotSHP.CommandTarget = this;
            this.xImportCadastralPlotDXF.CommandTarget = this;

            this.xImportSecondaryObjectSHP.CommandTarget = this;
            this.xImportSecondaryObjectDXF.CommandTarget = this;
            this.xImportWizardExclusionCause.CommandTarget = this;

            this.xExportSecondaryObjectSHP.CommandTarget = this;
        }

        private void InputFertiForm_KeyDown(object sender, KeyEventArgs e)
        {
            // Delete is swallowed at form level so the key never reaches the grid or any child
            // handler.
            if (e.Key == Key.Delete)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Gère le changement de DisplayDataMode
        /// </summary>
        /// <param name="sender">L'expéditeur de l'événement<see cref="object" /></param>
        /// <param name="e">Evénement<see cref="EventArgs" /></param>
        private void InputFertiForm_DisplayDataModeChanged(object sender, ValueChangedEventArgs e)
        {
            if (this.CurrentDisplayDataMode == DisplayDataModesAvailables.Map)
            {
                this.MinWidthSideControl = 330;
                this.MaximizedWidthSideControl = 400;

                // The ids are copied into a list before the filters are cleared, so the selection
                // survives the refresh that ClearUserFilters causes.
                IEnumerable<Guid> selectedItemIds = this.Module.CurrentItems.SelectedItems.Select(i => i.Id).ToList();
                this.xFertiPlotList.ClearUserFilters();

                // on sélectionne tous les éléments sélectionnés et ceux visible par le filtre mais pas ceux qui ne rentrent pas dans le filtre.
                this.Module.CurrentItems.UpdateSelection(this.Module.CurrentItems.Where(item => selectedItemIds.Contains(item.Id)).ToList(), Enumerable.Empty<FertiPlotView>());

                // on enlève de la sélection les fertiPlot pas sur la carte
                this.Module.CurrentItems.UpdateSelection(this.Module.CurrentItems.Where(item => selectedItemIds.Contains(item.Id) && !GuidHelper.IsNullOrEmpty(item.MapObjectId)), this.Module.CurrentItems.Where(item => selectedItemIds.Contains(item.Id) && GuidHelper.IsNullOrEmpty(item.MapObjectId)));
            }
            else
            {
                this.MinWidthSideControl = 253;
                this.MaximizedWidthSideControl = 265;
            }
        }

        /// <summary>
        /// Réalise des traitements lors du changement de sélection de la grille des parcelles.
        /// </summary>
        /// <param name="sender">L'expéditeur de l'événement<see cref="object" /></param>
        /// <param name="e">Evénement<see cref="EventArgs" /></param>
        private void CurrentItems_SelectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // With no current item in map mode the sidebar goes back to its first panel. IsMapMode
            // is read before the null-conditional, so a null Module would throw here.
            if (this.Module.IsMapMode && this.Module?.CurrentItems?.CurrentItem == null)
            {
                this.SidebarControl.IndexCurrentSidebarItem = 0;
            }
        }

        /// <summary>
        /// Gère les valeurs lors des copies des données précédentes de la grille 'Plans de fumure'
        /// </summary>
        /// <param name="sender">L'expéditeur de l'événement <see cref="object" />.</param>
        /// <param name="e">Données de l'évènement <see cref="PreviousDataValueCopyingEventArgs" />.</param>
        private void XFertiPlotList_PreviousDataValueCopying(object sender, PreviousDataValueCopyingEventArgs e)
        {
            // The soil kind is never copied from the previous row.
            if (e.LostFocusColumn == this.xFertiSoilKindColumn)
            {
                e.Handled = true;
            }
            else
            {
                FertiPlotView previousItem = (FertiPlotView)e.PreviousItem;
                FertiPlotView currentItem = (FertiPlotView)e.CurrentItem;

                // On arrive sur la colonne sur laquelle on va faire un colle
                if (e.LostFocusColumn == this.xCropColumn)
                {
                    currentItem.FertiPlotDescription.BeginEdit();

                    // On copie la culture, la variété et les PA que si la culture de l'item précédent est la même que pour l'item actuel.
                    currentItem.FertiPlotDescription.CropId = previousItem.FertiPlotDescription.CropId;

                    if (object.Equals(currentItem.FertiPlotDescription.CropId, previousItem.FertiPlotDescription.CropId))
                    {
                        // La propriété CropName Fait ensuite remonter toutes les autres données:
                        // variété, culture intermédiaire, autres données des colonnes PA1...
                        currentItem.FertiPlotDescription.CropName = previousItem.FertiPlotDescription.CropName;
                    }
                }

                // Colonne Variétés, on vérifie que la variété est dans la même espèce que la culture recalculée
                if (e.LostFocusColumn == this.xVarietyColumn)
                {
                    // On regarde si on prend comme précédente une ligne avec une culture
                    if (previousItem.FertiPlotDescription.CropId.HasValue)
                    {
                        // On a une culture en métadonnée, on va regarder si on a une culture sur la ligne actuelle
                        if (currentItem.FertiPlotDescription.CropId.HasValue)
                        {
                            // On cherche la culture précédente par sont ID
                            LookupCrop previousCrop = this.Module.LookupCropDataProvider.GetEntity(previousItem.FertiPlotDescription.CropId.Value);

                            // On cherche la culture actuelle par sont ID
                            LookupCrop currentCrop = this.Module.LookupCropDataProvider.GetEntity(currentItem.FertiPlotDescription.CropId.Value);

                            // On regarde si l'espèce est la même si ce n'est pas le cas on bloque
                            if (currentCrop == null || previousCrop == null || currentCrop.BotanicalSpeciesId != previousCrop.BotanicalSpeciesId)
                            {
                                e.Handled = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Méthode événementielle appelée lorsque la propriété Visibility de l'un des deux contrôles change.
        /// </summary>
        /// <param name="sender">l'expéditeur de l'évenement <see cref="object" /></param>
        /// <param name="e">Evenement <see cref="DependencyPropertyChangedEventArgs" /></param>
        private void SidebarItem_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the panel that becomes visible triggers the update; the one that is hidden is
            // ignored.
            if ((bool)e.NewValue)
            {
                this.UpdateCurrentFertiElement();
            }
        }

        /// <summary>
        /// Met à jour le suivi lorsqu'il y a le changement d'item en cours
        /// </summary>
        private void UpdateCurrentFertiElement()
        {
            if (this.Module?.CurrentItems == null)
            {
                return;
            }

            this.Module.CurrentFertiElement = this.GetSelectedFertiElement();
        }

        /// <summary>
        /// Récupère l'élément Ferti correspondant au XSidebarItem sélectionner
        /// </summary>
        /// <returns>Retourne l'élément Ferti correspondant au XSidebarItem sélectionner s'il en existe un sinon FertiElement.none</returns>
        private FertiElements GetSelectedFertiElement()
        {
            // With no sidebar, no current item or an unnamed item the result is None.
            if (this.SidebarControl == null || this.SidebarControl.CurrentSidebarItem == null || string.IsNullOrEmpty(this.SidebarControl.CurrentSidebarItem.Name))
            {
                return FertiElements.None;
            }

            string xSidebarItem = "XSIDEBARITEM";
            // The prefix is removed from the upper-cased control name, for example
            // "xSideBarItemCaO" becomes "CAO", which maps to CaO. Renaming a panel in XAML changes
            // this result.
            switch (StringHelper.RemoveTextPatternOccurences(this.SidebarControl.CurrentSidebarItem.Name.ToUpperInvariant(), xSidebarItem))
            {
                case "N":
                    return FertiElements.N;
                case "P":
                    return FertiElements.P;
                case "K":
                    return FertiElements.K;
                case "CAO":
                    return FertiElements.CaO;
                case "MG":
                    return FertiElements.Mg;
                case "S":
                    return FertiElements.S;
                default:
                    // In map mode an unknown panel falls back to N, so a nutrient is always
                    // selected there; in list mode the result is None.
                    if (this.Module.IsMapMode)
                    {
                        return FertiElements.N;
                    }

                    break;
            }

            return FertiElements.None;
        }

        /// <summary>
        /// Méthode événementielle déclenchée lorsqu'un changement est apporté à un paramètre de l'action.
        /// </summary>
        /// <param name="sender">l'expéditeur de l'événement <see cref="object" /></param>
        /// <param name="e">Evenement <see cref="ParamChangeEventArgs" /></param>
        private void InputFertiForm_PrepareParamChanged(object sender, ParamChangeEventArgs e)
        {
            // Only settings that hold at least one farm are applied; an empty farm list leaves the
            // current filter unchanged.
            if (e.Param is DefaultFilterSettings && ((DefaultFilterSettings)e.Param).FarmIds.Count > 0)
            {
                DefaultFilterSettings defaultFilterSettings = (DefaultFilterSettings)e.Param;
                var settings = this.GetCurrentFilter();
                settings.FarmIds = defaultFilterSettings.FarmIds;
                settings.FarmGroupIds = defaultFilterSettings.FarmGroupIds;

                // Companies are replaced only when the current filter already has some, so a
                // filter without companies stays without them.
                if (settings.CompanyIds.Count > 0)
                {
                    settings.CompanyIds = defaultFilterSettings.CompanyIds;
                }

                // The filter is applied to the screen, then pushed into the module filter so
                // printing uses the same farms, then saved.
                this.OverrideDefaultFilterSettings(settings, overrideSeason: true, partialOverride: true);

                if (this.Module.FertiPlotFilter != null)
                {
                    this.Module.FertiPlotFilter.DefaultFilterSettings = settings;
                }

                this.SaveDefaultFilterSettings(settings);
            }
        }

        /// <summary>
        /// Méthode d'affichage du message de confirmation
        /// </summary>
        /// <param name="sender">  The sender. </param>
        /// <param name="e">       The e. </param>
        internal static void Module_ShowMessageGenerateFertilizingActionsDialogBox(object sender, DialogBoxEventArgs e)
        {
            e.Result = DialogBox.ShowMessage(ApplicationResources.Instance.GetString(e.Resource), MessageBoxButton.OK);
        }

        /// <summary>
        /// Gérer le fait de mettre à jour l'expension ou le réduction du Slave en fonction de fenêtre de dialogue d'action groupé
        /// </summary>
        /// <param name="sender">  The sender. </param>
        /// <param name="e">       The e. </param>
        private void Module_ClosedGroupedInputDialogBox(object sender, EventArgs e)
        {
            // Restores the expansion state recorded when the grouped dialog opened. It relies on
            // Opened having run first.
            this.Module.IsSlaveExpanded = this._isSlaveExpanded;
        }

        /// <summary>
        /// Gérer le fait de mettre à jour l'expension ou le réduction du Slave en fonction de fenêtre de dialogue d'action groupé à l'identique au départ
        /// </summary>
        /// <param name="sender">  The sender. </param>
        /// <param name="e">       The e. </param>
        private void Module_OpenedGroupedInputDialogBox(object sender, EventArgs e)
        {
            // The state is recorded before collapsing so Closed can restore it exactly.
            this._isSlaveExpanded = this.Module.IsSlaveExpanded;

            if (this.Module.IsSlaveExpanded)
            {
                this.Module.IsSlaveExpanded = false;
            }
        }

        /// <summary>
        /// Evènement lancé par le chargement de la page
        /// </summary>
        /// <param name="sender">  The sender. </param>
        /// <param name="e">       The e. </param>
        private void InputFertiForm_Loaded(object sender, RoutedEventArgs e)
        {
            TraceMetricParameters parameters = new TraceMetricParameters();
            parameters.SetProperty("Mode", this.CurrentDisplayDataMode.ToString());

            if (this.Module != null)
            {
                this.Module.ShowModal += this.Module_ShowModal;

                this.xInputFertiDetailControl.Module = this.Module;

                this.UpdateCurrentFertiElement();

                // The plot count is written with the invariant culture so the metric does not
                // depend on the user's locale.
                parameters.SetProperty("NombreParcellesFumure", this.Module.CurrentItems.Count.ToString(CultureInfo.InvariantCulture));
            }

            // Gives "Fumure_Premiere_Init_PPF" or "Fumure_Ouverture_PPF". This line reads Module
            // without the null check used above.
            string metricTitle = "Fumure_{0}_PPF";
            if (this.Module.NeedShowInitializationMessage)
            {
                metricTitle = string.Format(CultureInfo.InvariantCulture, metricTitle, "Premiere_Init");
            }
            else
            {
                metricTitle = string.Format(CultureInfo.InvariantCulture, metricTitle, "Ouverture");
            }

            this.StopStopwatch(metricTitle, parameters);
        }

        /// <summary>
        /// Appeler la fenêtre permettant le calcul du rendement du pâturage de l'objectif en cours.
        /// </summary>
        /// <param name="sender">L'expéditeur de l'événement <see cref="object" />.</param>
        /// <param name="e">L'évenement <see cref="FertiAdviceEventArgs" />.</param>
        private void Module_NeedDisplayFertiGrassLandYieldCalculator(object sender, FertiAdviceEventArgs e)
        {
            FertiGrassLandYieldCalculatorForm pastureAverageYieldCalculatorForm = new FertiGrassLandYieldCalculatorForm(e.Advice, e.Settings, e.FertiPlotsToUpdateRange);
            if (pastureAverageYieldCalculatorForm.ShowDialog() == DialogResult.OK)
            {
                // On OK the computed yield and the choice to update are returned to the module.
                e.PastureAverageYield = pastureAverageYieldCalculatorForm.Module.CurrentItem.FertiAdvice.Pasture.PastureAverageYieldValue;
                e.Settings.UpdateAverageYield = pastureAverageYieldCalculatorForm.Module.WannaUpdatePastureAverageYield;
            }
            else
            {
                // Setting Settings to null is how cancellation is reported back to the module that
                // raised the event.
                e.Settings = null;
            }
        }

        /// <summary>
        /// Desabonnement des événements pour le bon fonctionnement du garbage collector.
        /// </summary>
        /// <param name="sender">  The sender. </param>
        /// <param name="e">       The e. </param>
        private void InputFertiForm_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this.Module != null)
            {
                this.Module.ShowModal -= this.Module_ShowModal;
            }
        }

        /// <summary>
        /// Cette méthode permet d'afficher un message lié à un contrôle de saisie bloquant.
        /// </summary>
        /// <param name="sender">Expéditeur<see cref="object" /></param>
        /// <param name="e">Argument de l'évenement<see cref="ShowModalEventArgs" /></param>
        private void Module_ShowModal(object sender, ShowModalEventArgs e)
        {
            this.Module.MessageBoxResult = DialogBox.Confirm(e.Message, MessageBoxButton.OKCancel);
        }

        /// <summary>
        /// Chargement des éléments.
        /// </summary>
        /// <returns>booléen vrai si le chargement s'est correctement passé.</returns>
        protected override bool LoadData()
        {
            bool noDataLoaded = this.Module.LoadData(FertiPlotInfoLevels.FertiPlotAndResidues | FertiPlotInfoLevels.Comment);

            // First() throws if the video settings have no FertilizingMap entry.
            if (!SettingsManager.GetSettings<VideoSettings>().VideoDatas.Where(item => item.Code == VideoCode.FertilizingMap).First().IsAlreadyPlayed)
            {
                VideoUIHelper.LaunchVideoWithSettings(VideoCode.FertilizingMap);
            }

            // Deferred to Loaded priority so the styles and the initialisation message run only
            // after the visual tree is built.
            Dispatcher.CurrentDispatcher.BeginInvoke(
                new System.Action(() =>
                {
                    this.xInputFertiDetailControl.UpdateFertiGridTextBoxStyle();
                    this.Module.ShowInitializationMessage();
                }),
                DispatcherPriority.Loaded,
                null);

            // The name says "noDataLoaded", but the summary says true means success; the value is
            // passed on from Module.LoadData as is.
            return noDataLoaded;
        }

        /// <summary>
        /// Gestion de la grille de saisie lorsque la liste des parcelles change.
        /// </summary>
        /// <param name="sender">  The sender. </param>
        /// <param name="e">       The e. </param>
        private void CurrentItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // An empty plot list sends the detail view back to its first tab.
            if (this.Module.CurrentItems.Count == 0)
            {
                this.xInputFertiDetailControl.xFertiTabControl.SelectedIndex = 0;
            }

            // The print commands are refreshed so their enabled state follows the plot list.
            FertiPrintingCommand.PrintingCommand.Refresh();
            FertiPrintingCommand.FertilizingSchemePrintingCommand.Refresh();
        }
    }
}
