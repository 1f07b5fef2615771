/*
 * Hosts a SelectedEquipmentModule in a form and lets the user change which equipment it lists. The
 * constructor builds the module with an optional format state, and the Loaded handler calls
 * LoadData only once the form has a parent. The selection command opens a multi-select equipment
 * lookup that starts from the module's SelectedIds. It shapes the lookup's filter through an
 * Initialize handler that stays attached only while Show runs, then reloads the module when the
 * returned keys differ from the current ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Core.Equipment.InputEquipment;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.Rights;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Printing
{
  public partial class SelectedEquipmentForm : Lanlavik.Progiciel.Windows.UIForm
  {
    
    #region Constructor

    public SelectedEquipmentForm() : this(null)
    {
    }

    public SelectedEquipmentForm(MainFormatState mainFormatState)
    {
      this.InitializeComponent();
      this.InitializeModule(mainFormatState);
      Loaded += this.SelectedEquipmentForm_Loaded;
    }

    #endregion


    #region LoadData


    private void SelectedEquipmentForm_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
      // A form that raises Loaded without a parent element leaves the module unloaded.
      if (Parent != null)
      {
        this.Module.LoadData();
      }
    }

    #endregion

    #region Properties
    public SelectedEquipmentModule Module
    {
      get => (SelectedEquipmentModule)this.InternalModule;
      set => this.InternalModule = value;
    }
    #endregion

    #region Command

    /// <summary>
    /// Gets the equipment selection command
    /// </summary>
    public DelegateCommand ShowSelectionLookupCommand
    {
      get
      {
        // Created on first access and cached, so every binding shares one command instance.
        if (this._showSelectionLookupCommand is null)
        {
          this._showSelectionLookupCommand = new DelegateCommand("ShowSelectionLookupCommand", typeof(SelectedSupplyForm), this.ShowSelectionLookupCommand_Execute);
        }

        return this._showSelectionLookupCommand;
      }
    }

    /// <summary>
    /// Gets the _show selection lookup command.
    /// </summary>
    private DelegateCommand _showSelectionLookupCommand;

    private void ShowSelectionLookupCommand_Execute(object parameter)
    {
      LookupHelper helper = LookupHelper.CreateHelper(this.Module);
      helper.KindId = "EquipmentModalLookupKind";
      helper.IsMultiSelection = true;
      helper.SelectedKeys = this.Module.SelectedIds;
      // The handler is attached just before Show and removed right after, so it shapes only this
      // lookup; the selected keys are read once Show has returned.
      LookupEquipmentModule.LookupEvents[helper].Initialize += this.SelectedEquipmentForm_Initialize;
      helper.Show();
      LookupEquipmentModule.LookupEvents[helper].Initialize -= this.SelectedEquipmentForm_Initialize;
      // SequenceEqual compares order as well as content, so the same ids returned in another order
      // also trigger a reload.
      if (!this.Module.SelectedIds.SequenceEqual(helper.SelectedKeys as List<Guid>))
      {
        this.Module.SelectedIds = helper.SelectedKeys as List<Guid>;
        this.Module.LoadData();
      }
    }

    /// <summary>
    /// Copies the module's year, farm groups, selection and company-name rule into the lookup's
    /// filter before the lookup loads.
    /// </summary>
    private void SelectedEquipmentForm_Initialize(object sender, InitializeLookupModuleEventArgs<LookupEquipmentFilter> e)
    {
      e.Params.LoadingLevel = LoadingLevel.ToLoad;
      e.Params.IsFilterShown = true;
      e.Params.InputKind = InputKinds.Input;
      e.Params.HarvestYearId = this.Module.HarvestYearId;
      e.Params.EquipmentKindKinds = EquipmentKindKinds.All;

      if (this.Module.IsExport)
      {
        //Seulement en export
        e.Params.CompanyNameOverrideRightType = this.Module.CompagnyColumnRightType;
      }
      else
      {
        //Par défaut l'utilisateur peut visualiser les noms des sociétés des tiers
        e.Params.CompanyNameOverrideRightType = RightType.MasterOnLine;
      }
      // SelectedIds must be non-null by now; LoadData replaces a null selection with an empty
      // list.
      e.Params.FarmGroupIds = this.Module.FarmGroupIds;

      e.Params.SelectedKeys = new HashSet<Guid>(this.Module.SelectedIds);
      // Runs last, so its company-name right and InputKind override the values set above.
      if (this.Module.NotShowCompanyEquipment)
      {
        SelectedEquipmentModule.NotShowCompanyInfilter(e.Params);
      }
      

    }
    #endregion

    #region Initialization


    private void InitializeModule(MainFormatState mainFormatState)
    {
      this.Module = new SelectedEquipmentModule(mainFormatState);
      this.Module.ControlWidth = 734;
    }
    #endregion
  }
}
