/*
 * WPF user control for exclusion zone details whose code-behind only loads its XAML-defined layout
 * when constructed.
 */
using System.Windows;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Core.Contracts;
using Lanlavik.PV.Engine.Contracts;
using Lanlavik.Windows;
using IWDDataModel = Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Map.Spreading
{
   public partial class InputExclusionZoneDetailControl : UIControl
   {
      /// <summary>
      /// Constructeur
      /// </summary>
      public InputExclusionZoneDetailControl()
      {
         // Builds the XAML content; named markup elements stay null until this call returns.
         InitializeComponent();
      }
   }
}
