using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.Reflection;

using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Rights;

using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

using Lanlavik.Windows.Lookups;

using Lanlavik.Windows.Host;

using Lanlavik.PV.Common.Settings;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Configuration;

using Lanlavik.PV.Common.Advice;

using Lanlavik.PV.Common.Fertilizing;
using System.Windows.Media.Animation;
using Microsoft.Windows.Controls;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.PV.Core.Action.InputAction;
using System.ServiceModel;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Fertilizing.EffluentStock;
using Lanlavik.PV.Core.Fertilizing.Action;
using Lanlavik.PV.Common.Parcels;

using Microsoft.Win32;
using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Fertilizing
{
    public partial class InputFertiDetailControl : UIControl
    {
        /// <summary>
        /// Gets the module current.
        /// </summary>
        /// <value>The module current.</value>
        public InputFertiModule Module
        {
            get;
            set;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public InputFertiDetailControl()
        {
            InitializeComponent();

            this.xFertiTabControl.SelectionChanged += FertiTabControl_SelectionChanged;

            // Edition action depuis le tableau récap du control Action
            this.xFertiActionTabContent.xSummaryDataGrid.MouseDoubleClick += SummaryDataGrid_MouseDoubleClick;
        }

        private void SummaryDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The row is found from the clicked element, so a double-click on a header or an empty
            // area finds no row and does nothing.
            var row = e.OriginalSource.SearchInVisualTree<Microsoft.Windows.Controls.DataGridRow>();
            if (row?.Item is ActionView actionView)
            {
                // The control's own module is used first; the row's module is used only when none
                // is set.
                var fertiModule = this.Module ?? actionView.Module as InputFertiModule;
                if (fertiModule?.CurrentItems?.CurrentItem != null)
                {
                    // The action that gets updated is the current action of the current plot, not
                    // the row object that was clicked.
                    fertiModule.ActionModalExecute(ActionModes.Update, new Lanlavik.PV.Core.Action.ActionModalHelper.UpdateActionModalHelper<InputFertiModule, FertiPlot, InputFerti.FertiPlotView>(), fertiModule.CurrentItems.CurrentItem.Actions.CurrentItem.Entity);
                }
            }
        }

        /// <summary>
        /// Appelé lorsqu'un changement sur le onglet des itk fait passer le platform en état ComputeNeeded
        /// Cela déclenchera un calcul sur du ferti pour ne pas retourner sur un résultat pas à jour sous le prétexte qu'il y avait un console ouverte.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event</param>
        private void FertiTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // FDT 541
            // Si c'est Json on fait du calcul local.
            if (this.Module?.CurrentItems?.CurrentItem != null && this.Module.CurrentItems.CurrentItem.FertiPlotDescription.IsComputeNeeded && Module.GetCurrentConfigurationType() != ConfigurationType.Json)
            {
                // Switching tabs while the plot needs computing starts a computation and save
                // first, so no tab shows a stale result; this is skipped for a Json configuration.
                this.Module.CalcAndSaveAndUpdate(false, this.Module.CurrentItems.CurrentItem.UpdatingEntity, default(PVPlotKinds));
            }
        }

        /// <summary>
        /// Updates the style of the grid text box.
        /// </summary>
        public void UpdateFertiGridTextBoxStyle()
        {
            var dict = new ResourceDictionary();
            // The dictionary is loaded again on every call, and all six dose boxes get the same
            // style key; a missing key sets their style to null.
            dict.Source = new Uri("/PV.Core.UI;component/Fertilizing/Resources_Ferti.xaml", UriKind.Relative);

            this.xNInclusiveDoseBeforeIntakeCrop.Style = dict["FertiGridTextBoxStyle"] as Style;
            this.xPInclusiveDoseBeforeIntakeCrop.Style = dict["FertiGridTextBoxStyle"] as Style;
            this.xKInclusiveDoseBeforeIntakeCrop.Style = dict["FertiGridTextBoxStyle"] as Style;
            this.xCaOInclusiveDoseBeforeIntakeCrop.Style = dict["FertiGridTextBoxStyle"] as Style;
            this.xMGInclusiveDoseBeforeIntakeCrop.Style = dict["FertiGridTextBoxStyle"] as Style;
            this.xSInclusiveDoseBeforeIntakeCrop.Style = dict["FertiGridTextBoxStyle"] as Style;
        }
    }
}
