/*
 * Loads the SPE or spreading-plan settings of one farm through the settings service and wraps
 * them, with the farm name and field count, in an entity that the module shows read-only. It
 * writes the settings back whenever the module manager raises its save event. Load must run first:
 * it sets CurrentEntity, then Init picks a resource-key prefix from the settings kind and fills
 * the title, the selection and SNA-subtract labels, and the SNA-subtract visibility. The view
 * class exposes the entity's three members as typed properties, with Settings reached through a
 * nested settings view.
 */
using System;
using System.Globalization;
using System.Text;using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Settings.InputSpeSettings;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.Windows;

namespace Lanlavik.PV.Core.Map.Spreading {
  /// <summary>
  /// Tool class used as module to manage spreading/SPE settings UI.
  /// </summary>
  public class SpeToolModule : UIItemModule<SpeToolParameter, SpeToolParameterView>, IDistanceProvider {
    #region Fields

    private string _title;
    private string _selectionLabel;
    private string _snaSubstractLabel;

    /// <summary>
    /// Holds Visibility.Visible, the enum's zero value, until Init assigns it.
    /// </summary>
    private Visibility _snaSubstractVisibility;

    #endregion

    internal static ObjectDescription<SpeToolModule> Description = new ObjectDescription<SpeToolModule>(ObjectScope.Transient);
    
    #region Properties

    /// <inheritdoc />
    public LookupUnit DistanceLookupUnit { get; set; }

    /// <inheritdoc />
    public string DistanceFormat { get; set; }

    /// <summary>
    /// Each label setter raises PropertyChanged only when the value really changes, so bound
    /// controls are not refreshed for a repeated value.
    /// </summary>
    public string Title {
      get {
        return _title;
      }
      private set {
        if (_title == value) {
          return;
        }
        _title = value;
        RaisePropertyChanged("Title");
      }
    }

    public string SelectionLabel {
      get {
        return _selectionLabel;
      }
      private set {
        if (_selectionLabel == value) {
          return;
        }
        _selectionLabel = value;
        RaisePropertyChanged("SelectionLabel");
      }
    }

    public string SnaSubstractLabel {
      get {
        return _snaSubstractLabel;
      }
      private set {
        if (_snaSubstractLabel == value) {
          return;
        }
        _snaSubstractLabel = value;
        RaisePropertyChanged("SnaSubstractLabel");
      }
    }

    public Visibility SnaSubstractVisibility {
      get {
        return _snaSubstractVisibility;
      }
      private set {
        if (_snaSubstractVisibility == value) {
          return;
        }
        _snaSubstractVisibility = value;
        RaisePropertyChanged("SnaSubstractVisibility");
      }
    }

    #endregion

    /// <summary>
    /// The cast requires the base class's Manager to be a UIModuleManager, otherwise the
    /// constructor throws InvalidCastException; from here on every save executed by the manager
    /// reaches Manager_SaveExecuted.
    /// </summary>
    public SpeToolModule()
      : base(UIModuleBaseOptions.ReadOnly) {
      ((UIModuleManager)Manager).SaveExecuted += Manager_SaveExecuted;
    }

    /// <summary>
    /// Requests settings for a one-element array holding only farmId and keeps element 0; the
    /// result is checked before Value is read.
    /// </summary>
    public void Load(SPESettingsKind speSettingsKind, Guid farmId, string farmName, int fieldCount) {
      var speToolParameter = new SpeToolParameter();

      var result = ServiceProviderHelper<ISettingsService>.Instance.LoadSpeSettings(new[] { farmId }, speSettingsKind);
      CheckBusinessResult(result);
      speToolParameter.Settings = result.Value[0];
      speToolParameter.Farm = farmName;
      speToolParameter.FieldCount = fieldCount;

      // Init reads Settings, FieldCount and Farm through CurrentItem, so the entity is assigned
      // before Init runs.
      CurrentEntity = speToolParameter;

      Init();
    }

    private void Init() {
      string stringKey;
      // Only these two kinds are handled; any other kind throws NotSupportedException after
      // CurrentEntity has already been replaced.
      switch(CurrentItem.Settings.SPESettingsKind) {
        case SPESettingsKind.ProductApplication:
          stringKey = "Core.Map.Spreading.SpeToolForm.Spe";
          break;
        case SPESettingsKind.SpreadingPlan:
          stringKey = "Core.Map.Spreading.SpeToolForm.SpreadingPlan";
          break;
        default:
          throw new NotSupportedException();
      }

      // Keys are the prefix and suffix joined with no separator, so a spreading plan reads
      // "Core.Map.Spreading.SpeToolForm.SpreadingPlanTitle".
      Title = ApplicationResources.Instance.GetString(stringKey + "Title");
      SnaSubstractLabel = ApplicationResources.Instance.GetString(stringKey + "SnaSubstract");
      // The resource string is a composite format taking the field count as {0} and the farm name
      // as {1}; for 3 fields on farm "North", both values go into the localized text.
      SelectionLabel = string.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString(stringKey + "Selection"), CurrentItem.FieldCount, CurrentItem.Farm);

      // Collapsed takes the control out of the layout instead of leaving empty space.
      SnaSubstractVisibility = SpeToolHelper.IsSubstractSnaAvailable() ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Sends CurrentEntity.Settings, the object obtained in Load, back to the settings service, and
    /// checks the result the same way as the load.
    /// </summary>
    private void Manager_SaveExecuted(object sender, ExecutedEventArgs e) {
      var result = ServiceProviderHelper<ISettingsService>.Instance.SaveSpeSettings(CurrentEntity.Settings);
      CheckBusinessResult(result);
    }
  }

  /// <summary>
  /// Entity class for SpeToolModule. A SpeToolParameter entity wraps all input params of spreading plan / SPE settings tool.
  /// </summary>
  public class SpeToolParameter {
    #region Properties

    /// <summary>
    /// Gets or sets the field count.
    /// </summary>
    public int FieldCount { get; set; }

    /// <summary>
    /// Gets or sets the farm.
    /// </summary>
    public string Farm { get; set; }

    /// <summary>
    /// Gets or sets the SPE settings.
    /// </summary>
    public SpeSettings Settings { get; set; }

    #endregion
  }

  /// <summary>
  /// EntityView class for SpeToolModule. View (MVVM) for the SpeToolParameter.
  /// </summary>
  public class SpeToolParameterView : EntityViewBase<SpeToolParameter> {
    #region Static properties

    /// <summary>
    /// The string given to each descriptor below is the name of the matching SpeToolParameter
    /// property.
    /// </summary>
    public static readonly EntityInstanceProperty<SpeToolParameter, SpeToolParameterView> SpeToolParameterViewInstance = 
      new EntityInstanceProperty<SpeToolParameter, SpeToolParameterView>();

    public static readonly EntityValueProperty<SpeToolParameter, SpeToolParameterView, string> FarmProperty =
      new EntityValueProperty<SpeToolParameter, SpeToolParameterView, string>("Farm");

    public static readonly EntityValueProperty<SpeToolParameter, SpeToolParameterView, int> FieldCountProperty =
      new EntityValueProperty<SpeToolParameter, SpeToolParameterView, int>("FieldCount");

    public static readonly EntityReferenceProperty<SpeToolParameter, SpeToolParameterView, SpeSettings, SpeSettingsView> SettingsProperty =
      new EntityReferenceProperty<SpeToolParameter, SpeToolParameterView, SpeSettings, SpeSettingsView>("Settings");

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the farm.
    /// </summary>
    public string Farm {
      get {
        return GetValue(FarmProperty);
      }
      set {
        SetValue(FarmProperty, value);
      }
    }

    /// <summary>
    /// Gets or sets the field count.
    /// </summary>
    public int FieldCount {
      get {
        return GetValue(FieldCountProperty);
      }
      set {
        SetValue(FieldCountProperty, value);
      }
    }

    /// <summary>
    /// Gets the settings.
    /// </summary>
    public SpeSettingsView Settings {
      // There is no setter, so the nested settings view can only be reached here, not replaced.
      get {
        return GetValue(SettingsProperty);
      }
    }

    #endregion
  }
}
