/*
 * Code-behind for the crop tab of a plot form, which forwards control events to the
 * InputPlotModule in the DataContext, where all state lives. Focus on the main/secondary or
 * previous/next undersown controls sets the module's current plot kind and moves its current plot.
 * Committing an undersown crop lookup adds an undersown plot, and closing a lookup raises a
 * creating flag that a lookup's loss of focus clears. On load, the timeline is filled from the
 * module when the modal form state is active, and a mouse press on it takes focus.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lanlavik.PV.Core.Parcels.Plot.TabItemControl
{
    /// <summary>
    /// Logique d'interaction pour CropTabContent.xaml
    /// </summary>
    public partial class CropTabContent : Lanlavik.Windows.UIControl
    {
        /// <summary>
        /// Contructor.
        /// </summary>
        public CropTabContent()
        {
            InitializeComponent();

            // Loaded can fire again each time the control re-enters the visual tree, so the
            // timeline is rebound each time.
            Loaded += CropTabData_Loaded;

            // Both undersown crop lookups share one Initialize handler, which tags their filter
            // with the plot attachment kind.
            LookupCropModule.LookupEvents[xPreviousUndersownPlotLookupCrop].Initialize += CropTabContent_Initialize;
            LookupCropModule.LookupEvents[xNextUndersownPlotLookupCrop].Initialize += CropTabContent_Initialize;

            xPreviousUndersownPlotLookupCrop.Commited += PreviousUndersownPlotLookupCrop_Commited;
            xNextUndersownPlotLookupCrop.Commited += NextUndersownPlotLookupCrop_Commited;

            // Closing a lookup without a selected plot marks the matching creating flag; the
            // LostFocus handlers below reset these flags.
            xPreviousUndersownPlotLookupCrop.Closed += PreviousUndersownPlotLookupCrop_Closed;
            xNextUndersownPlotLookupCrop.Closed += NextUndersownPlotLookupCrop_Closed;

            xNextCropLookup.Closed += NextCropLookup_Closed;

            xPreviousUndersownPlotLookupCrop.LostFocus += UndersownPlotLookupCrop_LostFocus;
            xNextUndersownPlotLookupCrop.LostFocus += UndersownPlotLookupCrop_LostFocus;
            xNextCropLookup.LostFocus += UndersownPlotLookupCrop_LostFocus;

            // GotFocus is a bubbling routed event, so handlers on the panels also receive focus
            // from their descendants. The individual controls are registered as well.
            xPreviousUndersownCropTabPanel.GotFocus += PreviousUndersownPlot_GotFocus;
            xNextUndersownCropTabPanel.GotFocus += NextUndersownPlot_GotFocus;

            xMainAndSecondaryPlotTabPanel.GotFocus += MainAndSecondaryPlot_GotFocus;
            xMainAndSecondaryPlotTabControl.GotFocus += MainAndSecondaryPlot_GotFocus;

            xPreviousUndersownPlotLookupCrop.GotFocus += PreviousUndersownPlot_GotFocus;
            xPreviousUndersownPlotLookupVariety.GotFocus += PreviousUndersownPlot_GotFocus;
            xPreviousUndersownPlotSowingDate.GotFocus += PreviousUndersownPlot_GotFocus;
            xPreviousUndersownPlotDestructionDate.GotFocus += PreviousUndersownPlot_GotFocus;
            xPreviousUndersownPlotDestructionMode.GotFocus += PreviousUndersownPlot_GotFocus;

            xNextUndersownPlotLookupCrop.GotFocus += NextUndersownPlot_GotFocus;
            xNextUndersownPlotLookupVariety.GotFocus += NextUndersownPlot_GotFocus;
            xNextUndersownPlotSowingDate.GotFocus += NextUndersownPlot_GotFocus;
            xNextUndersownPlotDestructionDate.GotFocus += NextUndersownPlot_GotFocus;
            xNextUndersownPlotDestructionMode.GotFocus += NextUndersownPlot_GotFocus;

            xMainOrSecondaryLookupCrop.GotFocus += MainAndSecondaryPlot_GotFocus;
            xMainOrSecondaryLookupVariety.GotFocus += MainAndSecondaryPlot_GotFocus;
            xMainOrSecondaryDestination.GotFocus += MainAndSecondaryPlot_GotFocus;
            xMainOrSecondaryObjectiveYield.GotFocus += MainAndSecondaryPlot_GotFocus;
            xMainOrSecondaryObjectiveYieldUnit.GotFocus += MainAndSecondaryPlot_GotFocus;
            xMainOrSecondarySowingDate.GotFocus += MainAndSecondaryPlot_GotFocus;
            xMainOrSecondaryHarvestDate.GotFocus += MainAndSecondaryPlot_GotFocus;
            xMainOrSecondaryDestructionDate.GotFocus += MainAndSecondaryPlot_GotFocus;
            xMainOrSecondarySurface.GotFocus += MainAndSecondaryPlot_GotFocus;
            xMainOrSecondaryRegrowth.GotFocus += MainAndSecondaryPlot_GotFocus;
            xMainOrSecondaryResidues.GotFocus += MainAndSecondaryPlot_GotFocus;

            // Pressing on the timeline moves focus to it, so a lookup that had focus loses it and
            // its creating flags are cleared.
            xTimeLine.PreviewMouseDown += TimeLine_PreviewMouseDown;
        }

        private void CropTabContent_Initialize(object sender, InitializeLookupModuleEventArgs<Common.List.Crop.LookupCropFilter> e)
        {
            // Module is a direct cast, so it throws if the DataContext holds another type and is
            // null only when the DataContext is null.
            if (Module != null)
            {
                //Attachment kind
                e.Params.AttachmentKind = AttachmentKind.Plot;

                // The attachment kind must be set before the module's own initialization reads the
                // filter parameters.
                Module.InputPlotModule_Initialize(sender, e);
            }
        }

        /// <summary>
        /// Get Module
        /// </summary>
        public InputPlotModule Module => (InputPlotModule)DataContext;

        #region Timelime

        /// <summary>
        /// Display timeline.
        /// </summary>
        /// <param name="sender">Source</param>
        /// <param name="e">e</param>
        private void CropTabData_Loaded(object sender, RoutedEventArgs e)
        {
            // The DataContext may still be unset at load time, so nothing is bound then.
            if (Module == null)
            {
                return;
            }

            // Outside the modal form state the timeline keeps whatever dates and items it already
            // had.
            if (Module.States.IsActive(CommonStates.UIModaleFormState))
            {
                xTimeLine.StartDate = Module.TimeLineStartDate;
                xTimeLine.EndDate = Module.TimeLineEndDate;
                xTimeLine.ItemsSource = Module.CurrentPlots;
            }
        }

        #endregion Timelime

        #region Undersown plot

        private void PreviousUndersownPlotLookupCrop_Commited(object sender, EventArgs e)
        {
            // Short-circuit order matters: AddUndersownPlot runs only when a key is selected, no
            // previous undersown plot exists and no deletion is under way. If AddUndersownPlot
            // returns false, the selection is cleared so the lookup does not show an unsaved crop;
            // if it returns true, the key stays.
            if ((sender as Lookup).SelectedKey != null
                && Module.CurrentPreviousUndersownPlot == null
                && !Module.IsUndersownPlotDeleting
                && !Module.AddUndersownPlot((Guid)(sender as Lookup).SelectedKey, PVPlotKinds.PreviousUndersownPlot))
            {
                (sender as Lookup).SelectedKey = null;
            }
        }

        /// <summary>
        /// Same rule as the previous-undersown handler, but checks and adds the next undersown
        /// plot.
        /// </summary>
        private void NextUndersownPlotLookupCrop_Commited(object sender, EventArgs e)
        {
            if ((sender as Lookup).SelectedKey != null
                && Module.CurrentNextUndersownPlot == null
                && !Module.IsUndersownPlotDeleting
                && !Module.AddUndersownPlot((Guid)(sender as Lookup).SelectedKey, PVPlotKinds.NextUndersownPlot))
            {
                (sender as Lookup).SelectedKey = null;
            }
        }

        private void PreviousUndersownPlotLookupCrop_Closed(object sender, EventArgs e)
        {
            // The flag is raised only when no plot of this kind exists yet and no deletion is
            // running.
            if (Module.CurrentPreviousUndersownPlot == null
                && !Module.IsUndersownPlotDeleting)
            {
                Module.IsPreviousUndersownPlotCreating = true;
            }
        }

        private void NextUndersownPlotLookupCrop_Closed(object sender, EventArgs e)
        {
            if (Module.CurrentNextUndersownPlot == null
                && !Module.IsUndersownPlotDeleting)
            {
                Module.IsNextUndersownPlotCreating = true;
            }
        }

        /// <summary>
        /// Unlike the undersown handlers, this sets the flag with no check on existing plots or
        /// deletion.
        /// </summary>
        private void NextCropLookup_Closed(object sender, EventArgs e)
        {
            Module.IsNextCropCreating = true;
        }


        /// <summary>
        /// Fonction qui annule la création d'un lookup si l'on quitte le Group box.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UndersownPlotLookupCrop_LostFocus(object sender, RoutedEventArgs e)
        {
            // Module is null-checked here; it can be null when the DataContext is unset.
            if (Module != null)
            {
                // The effect is the same as setting both flags to false. A flag is written only
                // when it is currently true.
                if (Module.IsPreviousUndersownPlotCreating)
                {
                    Module.IsPreviousUndersownPlotCreating = false;
                }
                if (Module.IsNextUndersownPlotCreating)
                {
                    Module.IsNextUndersownPlotCreating = false;
                }

                // Cleared unconditionally, whichever lookup lost focus.
                Module.IsNextCropCreating = false;
            }
        }

        /// <summary>
        /// Fonction qui se passe lorsque l'on visualise la culture sous couvert précédente.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>       
        private void PreviousUndersownPlot_GotFocus(object sender, RoutedEventArgs e)
        {
            // si le champ ne possède pas de culture, il n'y a pas de changement d'échelle temporel.
            // change current pv kind
            Module.CurrentPVPlotKind = PVPlotKinds.PreviousUndersownPlot;

            // change current plot
            if (Module.CurrentPreviousUndersownPlot != null)
            {
                // CurrentPVPlotKind is set even when no previous undersown plot exists. The
                // current plot only moves when one does.
                Module.MoveCurrentToPlot(PVPlotKinds.PreviousUndersownPlot);
            }
        }

        #endregion Undersown Plot

        #region Time line

        private void TimeLine_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Moving focus here lets a focused lookup raise LostFocus before the timeline handles
            // the press.
            xTimeLine.Focus();
        }

        private void MainAndSecondaryPlot_GotFocus(object sender, RoutedEventArgs e)
        {
            // With no current item, neither the plot kind nor the current plot changes.
            if (Module.CurrentItems.CurrentItem == null)
                return;

            // Only Second maps to Second; every other kind on the current item, including
            // undersown kinds, gives Main. For example, a current item whose PlotCrop kind is
            // NextUndersownPlot sets CurrentPVPlotKind to Main.
            if (Module.CurrentItems.CurrentItem.PlotCrop.PVPlotKind == PVPlotKinds.Second)
            {
                Module.CurrentPVPlotKind = PVPlotKinds.Second;
            }
            else
            {
                Module.CurrentPVPlotKind = PVPlotKinds.Main;
            }

            // The move always passes Main, even when the current kind was just set to Second.
            Module.MoveCurrentToPlot(PVPlotKinds.Main);
        }

        /// <summary>
        /// Fonction qui se passe lorsque l'on visualise la culture sous couvert.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>      
        private void NextUndersownPlot_GotFocus(object sender, RoutedEventArgs e)
        {
            // si le champ ne possède pas de culture, il n'y a pas de changement d'échelle temporel.
            // change current pv kind
            Module.CurrentPVPlotKind = PVPlotKinds.NextUndersownPlot;

            // change current plot
            if (Module.CurrentNextUndersownPlot != null)
            {
                // As with the previous undersown plot, the kind changes first, and the current
                // plot moves only if a next undersown plot exists.
                Module.MoveCurrentToPlot(PVPlotKinds.NextUndersownPlot);
            }
        }
        #endregion Time Line

    }
}
