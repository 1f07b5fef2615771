using System.Windows;
using System.Windows.Controls;

using Lanlavik.IC.Core.Geometries;
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.Spreading.CauseCopying;

/// <summary>
///   Contrôle de l'outil de copie des causes.
/// </summary>
public partial class CauseCopyToolControl
{
  #region Deklarasi Constructor

  /// <summary>
  ///   Constructeur de CauseCopyToolControl.
  /// </summary>
  public CauseCopyToolControl()
  {
    // Builds the controls declared in the XAML, including xDistanceTextBox, whose initial text is
    // 0. The copy command and the cause count are bound there.
    InitializeComponent();
  }

  #endregion
}
