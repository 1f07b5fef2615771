using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using System.Windows.Controls;
using Lanlavik.PV.Common.Third;
using Lanlavik.ComponentModel;
using Lanlavik.Reporting.Rendering;

namespace Lanlavik.PV.Core.Third.ExternalThird.InputExternalThird
{
  /// <summary>
  /// Classe <see cref="ExternalThirdView"/>
  /// Interface de description de : Classe des tiers
  /// </summary>
  public class ExternalThirdView : ThirdView<Common.Third.ExternalThird.ExternalThird>
  {
    #region Declaration des intances des property
    /// <summary>
    /// Description de la propriété <see cref="ExternalThird"/>
    /// </summary>
    public static readonly EntityInstanceProperty<Common.Third.ExternalThird.ExternalThird, ExternalThirdView> ExternalThirdViewInstance = new EntityInstanceProperty<Common.Third.ExternalThird.ExternalThird, ExternalThirdView>();

    /// <summary>
    /// Description de la propriété:<see cref="DescriptionProperty"/>
    /// </summary>
    public static readonly EntityReferenceProperty<Common.Third.ExternalThird.ExternalThird, ExternalThirdView, Common.Third.ExternalThird.ExternalThirdDescription, ExternalThirdDescriptionView>
          DescriptionProperty = new EntityReferenceProperty<Common.Third.ExternalThird.ExternalThird, ExternalThirdView, Common.Third.ExternalThird.ExternalThirdDescription, ExternalThirdDescriptionView>("Description");
    #endregion

    #region Property
    /// <summary>
    /// récupère la valeur de <see cref="ExternalThirdDescriptionView"/>
    /// </summary>
    public ExternalThirdDescriptionView Description
    {
      get
      {
        // There is no setter; the description view comes from the Description reference on the
        // entity through DescriptionProperty.
        return GetValue(DescriptionProperty);
      }
    }

    /// <summary>
    /// Type de droit utilisé selon que la vue est en lecture seule ou non
    /// </summary>
    public override RightType UrlAddressOverrideRightType
    {
      get
      {
        // A read-only view asks for the Update right and an editable view asks for Create;
        // swapping the branches changes which right grants access.
        return IsReadOnly ? RightType.Update : RightType.Create;
      }
    }

    /// <summary>
    /// Résultat à afficher dans le bandeau/titre.
    /// </summary>
    [DependOn("ThirdDescription.Name")]
    [DependOn("ThirdDescription.FirstName")]
    public string TitleImage
    {
      get
      {
        // The DependOn attributes on Name and FirstName make the title refresh when either
        // changes. With an empty FirstName the result still ends in a trailing space, e.g. "Martin
        // ".
        return ThirdDescription.Name + " " + ThirdDescription.FirstName;
      }
    }
    #endregion

    #region Methodes protegées
    /// <summary>
    /// Propriété à lire pour récupérer l'icone.
    /// </summary>
    protected override string DefaultPathImage
    {
      // A resource key, not a file path; renaming it here loses the icon unless the resource is
      // renamed too.
      get { return "IconeTiersExternes"; }
    }
    #endregion
  }
}
