/*
 * A WPF form for entering leaf analyses. The constructor builds the XAML tree, installs an
 * InputLeafAnalysisModule and hooks a grid handler that screens copies of the laboratory id from
 * the previous row. Data loading goes to the module, and the Loaded/Closed pair times the session
 * in UTC for a trace event.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data.Internal;

using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Core.Rules;

using Lanlavik.PV.Core.Analysis.Leaf.InputLeafAnalysis;
using IFW = Lanlavik.Windows;
using Lanlavik.Diagnostics;

namespace Lanlavik.PV.Core.Analysis.Leaf {
  /// <summary>
  /// Logique d'interaction pour InputLeafAnalysisForm.xaml
  /// </summary>
  public partial class InputLeafAnalysisForm : UIEntityForm.UIEntityForm {

    /// <summary>
    /// Written in Loaded and read in Closed; stays DateTime.MinValue if Closed runs without Loaded.
    /// </summary>
    private DateTime _openTimestamp;

    #region Init module

    void InitializeModule() {
      Module = new InputLeafAnalysisModule( );
    }

    #endregion

    #region Properties

    /// <summary>
    /// Get the view model
    /// </summary>
    public InputLeafAnalysisModule Module {
      get {
        return ( InputLeafAnalysisModule )InternalModule;
      }
      set {
        InternalPVModule = value;
        // Map mode is turned off before the module is stored as InternalModule, which the getter
        // casts back.
        InternalPVModule.IsModeMapAllowed = false;
        InternalModule = value;
      }
    }

    #endregion

    #region Ctor

    /// <summary>
    /// Default constructor
    /// </summary>
    public InputLeafAnalysisForm() {
      InitializeComponent( );
      InitializeModule( );
      // xLeafAnalysisList is created by InitializeComponent, so this subscription must come after
      // it.
      this.xLeafAnalysisList.PreviousDataValueCopying += XLeafAnalysisList_PreviousDataValueCopying;

      Loaded += InputLeafAnalysisForm_Loaded;
      Closed += InputLeafAnalysisForm_Closed;
    }

    #endregion

    #region Eventhandlers

    private void XLeafAnalysisList_PreviousDataValueCopying( object sender, PreviousDataValueCopyingEventArgs e ) {
      // Only the laboratory column is screened; every rejection below sets Handled and returns,
      // while other columns pass untouched.
      if( e.CurrentColumn.GetBindingPath() == "Description.LaboratoryId" ) {
        var pLeafAnalysisView = (LeafAnalysisView)e.PreviousItem;
        if( pLeafAnalysisView != null ) {
          if( pLeafAnalysisView.Description.LaboratoryId == null ) {
            e.Handled = true;
            return;
          }

        }
        else {
          e.Handled = true;
          return;
        }
        var leafAnalysisView = e.CurrentItem as LeafAnalysisView;
        // A row without a farm group gives nothing to check the laboratory against, so it is
        // rejected.
        if( leafAnalysisView.Description.FarmGroupId.IsNullOrEmpty( ) ) {
          e.Handled = true;
          return;
        }
        // The Guid cast cannot fail because a null LaboratoryId was rejected above; a laboratory
        // outside the current row's farm group is refused.
        if( !( leafAnalysisView.Module as InputLeafAnalysisModule ).IsLaboratoryInFarmGroup( (Guid)pLeafAnalysisView.Description.LaboratoryId,
          leafAnalysisView.Description.FarmGroupId ) ) {
          e.Handled = true;
          return;
        }
      }
    }

    private void InputLeafAnalysisForm_Loaded( object sender, RoutedEventArgs e ) {
      _openTimestamp = DateTime.UtcNow;
    }

    private void InputLeafAnalysisForm_Closed( object sender, EventArgs e ) {
      DateTime closeTimestamp = DateTime.UtcNow;
      var traceEventParameters = new Diagnostics.Tracing.TraceEventParameters( );
      // The "O" format gives a round-trip string that keeps the UTC marker.
      traceEventParameters.SetProperty( "OpenTimestamp", this._openTimestamp.ToString( "O" ) );
      traceEventParameters.SetProperty( "CloseTimestamp", closeTimestamp.ToString( "O" ) );
      Diagnostics.Trace.TrackEvent( "Lanlavik.PV.Core.Analysis.Leaf.InputLeafAnalysisForm.InputLeafAnalysisForm_Closed", traceEventParameters );
    }
    #endregion

    #region Methods

    /// <summary>
    /// Load data
    /// </summary>
    /// <returns>True if successful, false if not</returns>
    protected override bool LoadData() {
      return Module.LoadData();
    }
    #endregion

  }
}
