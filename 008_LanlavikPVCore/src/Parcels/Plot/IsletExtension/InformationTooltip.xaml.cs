/*
 * A WPF user control whose only state is the MapModule dependency property, which bindings can
 * set; the constructor loads its XAML layout.
 */
using Lanlavik.PV.Core.Map.UIMapForm;
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Parcels.Plot.IsletExtension
{
	/// <summary>
	/// Défini le comportement du tooltip au survol d'un îlot.
	/// </summary>
	public partial class InformationTooltip : UserControl
	{
		#region Properties

		public IMapModule MapModule
		{
			get { return (IMapModule)GetValue(MapModuleProperty); }
			set { SetValue(MapModuleProperty, value); }
		}

		/// <summary>
		/// Registered with null metadata, so the default is null and no change callback runs.
		/// </summary>
		public static readonly DependencyProperty MapModuleProperty =
			DependencyProperty.Register("MapModule", typeof(IMapModule), typeof(InformationTooltip), null);
		
		#endregion


		#region Constructeur

		public InformationTooltip()
		{
			// Builds the XAML-defined content, so it must run first.
			this.InitializeComponent();
		}

		#endregion
	}
}
