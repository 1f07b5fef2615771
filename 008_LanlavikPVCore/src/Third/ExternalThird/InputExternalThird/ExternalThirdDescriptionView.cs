using System;
using Lanlavik.Data;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common;
using Lanlavik.Windows.Lookups;
using Lanlavik.ServiceModel;
using System.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Rights;
using Lanlavik.Windows;
using System.Windows.Controls;
using Lanlavik.PV.Common.Right;

namespace Lanlavik.PV.Core.Third.ExternalThird.InputExternalThird
{
  /// <summary>
  /// Classe <see cref="ExternalThirdDescriptionView"/>
  ///  Interface de description de : Description du tiers externe
  /// </summary>
  public class ExternalThirdDescriptionView : EntityViewBase<ExternalThirdDescription>
  {
    #region Declaration des intances des property
    /// <summary>
    /// Description de la propriété <see cref="ExternalThirdDescription "/>
    /// </summary>
    public static readonly EntityInstanceProperty<ExternalThirdDescription, ExternalThirdDescriptionView> ExternalThirdDescriptionViewInstance = new EntityInstanceProperty<ExternalThirdDescription, ExternalThirdDescriptionView>();

    #endregion

    #region Property definitions

    /// <summary>
    /// Description du numéro d'agrément
    /// </summary>
    public static readonly EntityValueProperty<ExternalThirdDescription, ExternalThirdDescriptionView, string> ApprovalNumberProperty = new EntityValueProperty<ExternalThirdDescription, ExternalThirdDescriptionView, string>("ApprovalNumber");

    /// <summary>
    /// Description de l'identifiant de la Companie
    /// </summary>
    public static readonly EntityValueProperty<ExternalThirdDescription, ExternalThirdDescriptionView, Guid?> CompanyIdProperty = new EntityValueProperty<ExternalThirdDescription, ExternalThirdDescriptionView, Guid?>("CompanyId")
    {
      IsNullable = false
    };

    /// <summary>
    /// Description de l'identifiant du groupe d'exploitation
    /// </summary>
    public static readonly EntityValueProperty<ExternalThirdDescription, ExternalThirdDescriptionView, Guid?> FarmGroupIdProperty = new EntityValueProperty<ExternalThirdDescription, ExternalThirdDescriptionView, Guid?>("FarmGroupId")
    {
      IsNullable = false
    };

    /// <summary>
    /// Description de la visibilité du tiers
    /// </summary>
    public static readonly EntityValueProperty<ExternalThirdDescription, ExternalThirdDescriptionView, short> IsVisibleProperty = new EntityValueProperty<ExternalThirdDescription, ExternalThirdDescriptionView, short>("IsVisible");

    /// <summary>
    /// Description de type  tiers            
    /// </summary>
    public static readonly EntityValueProperty<ExternalThirdDescription, ExternalThirdDescriptionView, ExternalThirdKind> KindProperty = new EntityValueProperty<ExternalThirdDescription, ExternalThirdDescriptionView, ExternalThirdKind>("Kind");



    #endregion

    #region Property

    /// <summary>
    /// Obtient ou definit le numéro d'agrément
    /// </summary>
    public string ApprovalNumber
    {
      get
      {
        // Reads through ApprovalNumberProperty, so the value comes from the wrapped
        // ExternalThirdDescription entity and not from a field of this view.
        return GetValue(ApprovalNumberProperty);
      }
      set
      {
        // Writing through the property descriptor rather than a field is what lets bindings on
        // ApprovalNumber see the change.
        SetValue(ApprovalNumberProperty, value);
      }
    }

    /// <summary>
    /// Obtient ou définit l'identifiant de la Companie
    /// </summary>
    public Guid? CompanyId
    {
      get
      {
        // The type is Guid?, but CompanyIdProperty is declared with IsNullable = false, so null
        // stays representable here while the descriptor treats it as not allowed.
        return GetValue(CompanyIdProperty);
      }
      set
      {
        SetValue(CompanyIdProperty, value);
      }
    }

    /// <summary>
    /// Obtient ou définit l'identifiant du groupe d'exploitation
    /// </summary>
    public Guid? FarmGroupId
    {
      get
      {
        // Same rule as CompanyId: FarmGroupIdProperty is declared non-nullable even though the
        // type is Guid?.
        return GetValue(FarmGroupIdProperty);
      }
      set
      {
        SetValue(FarmGroupIdProperty, value);
      }
    }

    /// <summary>
    /// Obtient ou définit la visibilité du tiers
    /// </summary>
    public short IsVisible
    {
      get
      {
        // Visibility is held as a short code, not a bool, so any value beyond 0 or 1 passes
        // through unchanged.
        return GetValue(IsVisibleProperty);
      }
      set
      {
        SetValue(IsVisibleProperty, value);
      }
    }

    /// <summary>
    /// Obtient ou définit le type de  tiers 
    /// </summary>
    public ExternalThirdKind Kind
    {
      get
      {
        // Kind is typed as ExternalThirdKind, so bindings get the enum value itself.
        return GetValue(KindProperty);
      }
      set
      {
        SetValue(KindProperty, value);
      }
    }

    #endregion
  }
}
