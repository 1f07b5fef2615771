using System.Windows;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Map.SideBar
{
	/// <summary>
	/// Contrôle de l'outil d'affichage de la barre latérale de la carte.
	/// </summary>
	public partial class ManipulationDisplayControl : Windows.UIControl
	{
		private PVMapEngine PVMapEngine
		{
			get
			{
				// Possibilité que le data context ne soit pas un module de la carte, par exemple les gestionnaires d'écran
				if (DataContext is IMapModule && ((IMapModule)DataContext).PVMapEngine != null)
				{
					return ((IMapModule)DataContext).PVMapEngine;
				}
				return null;
			}
		}

		/// <summary>
		/// Constructeur
		/// </summary>
		public ManipulationDisplayControl()
		{
			InitializeComponent();
			this.IsVisibleChanged += ManipulationDisplayControl_IsVisibleChanged;
		}

		private void ManipulationDisplayControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			PVMapEngine mapEngine = PVMapEngine;
			// With no engine the label button keeps its last override visibility.
			if (mapEngine == null)
			{
				return;
			}

			// Pas de bouton libellé dans l'outil de découpe, on masque alors tout le block de libellés
			if (mapEngine.ActiveTool as CutBandTool != null || mapEngine.ActiveTool as CutLineTool != null)
			{
				// The override hides the whole label block while a cut tool is active, since
				// cutting has no label option.
				FunctionManager.SetOverrideVisibility(xLabelsButton, Visibility.Collapsed);
			}
			else
			{
				FunctionManager.SetOverrideVisibility(xLabelsButton, Visibility.Visible);
			}
		}
	}
}
