using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Map.SideBar.Localize;
using Lanlavik.PV.Core.Map.SideBar.Cut;
using Lanlavik.PV.Core.Map.SideBar.Create;
using Lanlavik.PV.Core.Map.SideBar.Hole;
using Lanlavik.PV.Core.Map.SideBar.Trace;
using Lanlavik.PV.Core.Map.SideBar.Modify;
using Lanlavik.PV.Core.Map.Labels;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Map.PrintingZone;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Map.Secondary;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.IsletExtension;
using Lanlavik.PV.Core.Parcels.Plot.OverlapCorrection;
using Lanlavik.PV.Core.Parcels.Islet.OverlapCorrection;
using Lanlavik.PV.Core.Map.Spreading.CauseCopying;

namespace Lanlavik.PV.Core.Map.SideBar
{
	/// <summary>
	/// Outil de la barre latérale dans lequel sont contenus les outils du menu outils
	/// </summary>
	public partial class MapToolsSidebarItem : Windows.UIControl
	{

		/// <summary>
		/// Last map mode a panel was built for; MapModeChanged does nothing while the mode is
		/// unchanged, so a new active tool within the same mode does not swap the panel.
		/// </summary>
		private MapMode _previousMapMode;

		/// <summary>
		/// Bound in the constructor to DataContext.CurrentModule.ToolLocalizeStep with this control
		/// as source, so the binding follows DataContext changes; each new value runs the instance
		/// ToolLocalizeStepChanged.
		/// </summary>
		private static readonly DependencyProperty ToolLocalizeStepProperty =
		DependencyProperty.Register("ToolLocalizeStep", typeof(LocalizeStep), typeof(MapToolsSidebarItem),
			new PropertyMetadata(LocalizeStep.Undefined, ToolLocalizeStepChanged));

		/// <summary>
		/// Last localize step handled; it starts as Undefined, so the initial Undefined value
		/// builds nothing.
		/// </summary>
		private LocalizeStep _previousToolLocalizeStep = LocalizeStep.Undefined;

		IMapModule _mapModule;

		/// <summary>
		/// Constructeur
		/// </summary>
		public MapToolsSidebarItem()
		{
			InitializeComponent();
			// Setup waits for Loaded because the DataContext may not be set yet in the
			// constructor.
			Loaded += new RoutedEventHandler(MapToolsSidebarItem_Loaded);

			BindingOperations.SetBinding(this, ToolLocalizeStepProperty,
				new Binding("DataContext.CurrentModule.ToolLocalizeStep")
				{
					Source = this,
					Mode = BindingMode.OneWay
				});
		}

		private void MapToolsSidebarItem_Loaded(object sender, RoutedEventArgs e)
		{
			// Pour éviter l'erreur null pointer lorsque la fenêtre est initialisée mais hors contexte d'utilité.
			if (this.DataContext == null)
			{
				return;
			}

			// Stays null if the DataContext is not an IMapModule, and both refresh methods then
			// return early.
			_mapModule = this.DataContext as IMapModule;

			// On connecte l'évènement PropertyChanged du map module
			(DataContext as INotifyPropertyChanged).PropertyChanged -= MapToolsSidebarItem_PropertyChanged;
			(DataContext as INotifyPropertyChanged).PropertyChanged += MapToolsSidebarItem_PropertyChanged;

			// On effectue la mise à jour des outils
			MapModeChanged();
			// Runs after MapModeChanged so that a localize step already under way replaces the
			// panel built for the map mode.
			ToolLocalizeStepChanged();
		}

		private void MapToolsSidebarItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Changement de mode carte
			switch (e.PropertyName)
			{
				case "MapMode":
					MapModeChanged();
					break;
				default:
					break;
			}
		}


		private LocalizeStep ToolLocalizeStep
		{
			get { return (LocalizeStep)GetValue(ToolLocalizeStepProperty); }
			set { SetValue(ToolLocalizeStepProperty, value); }
		}

		private static void ToolLocalizeStepChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Dans le dependencyProperty le premier objet est le propriétaire de la propriété modifiée.
			// On cast l'objet dans le type MapToolsSidebarItem
			MapToolsSidebarItem mapToolsSidebarItem = (MapToolsSidebarItem)d;

			// On appelle la méthode non static de l'instance.
			// De cette façon la classe MapToolsSidebarItem est capable de gérer la modification des valeurs qui
			// proviennent du DesignObject
			mapToolsSidebarItem.ToolLocalizeStepChanged();
		}


		/// <summary>
		/// Méthode générique pour changer selon le mode dans lequel se trouve la carte, bouton et fonctionnalité accessible dans ce mode.
		/// </summary>
		private void MapModeChanged()
		{
			if (_mapModule == null)
			{
				return;
			}

			// On teste si le mode de la carte n'a pas déjà été traité. On évite ainsi de charger plusieurs fois les
			// mêmes interfaces qui font tout ramer sinon.
			if (_previousMapMode == _mapModule.MapMode)
			{
				return;
			}
			_previousMapMode = _mapModule.MapMode;

			// Suppression de l'interface en cours. L'index zéro est le bouton d'appel des outils.
			if (xDockPanelTools.Children.Count > 1)
			{
				// The dock panel holds at most the tools button plus one option panel, so removing
				// the last child drops only the previous panel.
				xDockPanelTools.Children.RemoveAt(xDockPanelTools.Children.Count - 1);
			}

			// Si le mode n'est pas d'un mode d'édition de la carte, on n'affiche aucun outil dans la bar latérale.
			if (_mapModule.MapMode == MapMode.View)
			{
				// View mode leaves only the tools button, because the old panel was removed just
				// above.
				return;
			}

			var toolManager = _mapModule.MapEngine.ToolManager;
			// Order matters: the first match wins, so the tool checks on the map engine come
			// before the trace mode, the measure tool and the current module's editing tasks.
			if (_mapModule.PVMapEngine.ActiveTool as CreatePolygonTool != null)
			{
				xDockPanelTools.Children.Add(new CreatePolygonToolControl());
			}
			else if (_mapModule.PVMapEngine.ActiveTool as CreatePointTool != null)
			{
				xDockPanelTools.Children.Add(new CreatePointToolControl());
			}
			else if (_mapModule.PVMapEngine.ActiveTool as CreateLineTool != null)
			{
				xDockPanelTools.Children.Add(new CreateLineToolControl());
			}
			else if (_mapModule.PVMapEngine.ActiveTool as CutBandTool != null)
			{
				xDockPanelTools.Children.Add(new CutBandToolControl());
			}
			else if (_mapModule.PVMapEngine.ActiveTool as CutLineTool != null)
			{
				xDockPanelTools.Children.Add(new CutLineToolControl());
			}
			else if (_mapModule.PVMapEngine.ActiveTool as CreateHoleTool != null)
			{
				xDockPanelTools.Children.Add(new CreatingHoleControl());
			}
			else if (_mapModule.PVMapEngine.ActiveTool as DeleteHoleTool != null)
			{
				xDockPanelTools.Children.Add(new DeletingHoleControl());
			}
			// Mode Trace GPS
			else if (_mapModule.MapMode == MapMode.Trace)
			{
				xDockPanelTools.Children.Add(new ManageTraceControl());
			}
			// Outil de mesure
			else if (toolManager.Measure.Active)
			{
				xDockPanelTools.Children.Add(new DistanceMeasureControl());
			}
			// Outil de visualisation des coordonnées
			else if (_mapModule.PVMapEngine.ActiveTool as ViewCoordinateTool != null)
			{
				xDockPanelTools.Children.Add(new ViewCoordinateToolControl());
			}
			else
			{
				// The tools checked from here on sit on the current module's engine, not on the
				// map module's own engine.
				IMapModule currentModule = _mapModule.CurrentModule;
				if (currentModule != null)
				{
					if (currentModule.PVMapEngine.ActiveTool as ModificationTool != null)
					{
						xDockPanelTools.Children.Add(new ModifyToolControl());
					}
					else if (currentModule.PVMapEngine.ActiveTool as MoveTool != null)
					{
						AddMoveControl();
					}
					else if (currentModule.PVMapEngine.ActiveTool as MoveLabelTool != null)
					{
						xDockPanelTools.Children.Add(new MoveLabelControl());
					}
					else
					{
						// Cas du module d'îlot
						if (currentModule is InputIsletModule)
						{
							// Cas d'une correction d'îlot
							InputIsletModule inputIsletModule = (InputIsletModule)currentModule;
							if (inputIsletModule.IsIsletOverlapCorrecting == true)
							{
								xDockPanelTools.Children.Add(new IsletOverlapCorrectControl());
							}
						}
						// Cas du module de création de zone d'impression
						if (currentModule is InputPrintingZoneModule)
						{
							// Cas d'une création de zone d'impression
							InputPrintingZoneModule inputPrintingZoneModule = (InputPrintingZoneModule)currentModule;
							if (inputPrintingZoneModule.IsPrintingZoneCreating == true)
							{
								xDockPanelTools.Children.Add(new CreatePrintingZoneControl());
							}
						}
						// Cas du module de copie de cause sanitaire
						if (currentModule is InputExclusionCauseModule)
						{
							// Cas d'une copie de cause
							InputExclusionCauseModule inputExclusionCauseModule = (InputExclusionCauseModule)currentModule;
							if (inputExclusionCauseModule.IsCauseCopying == true)
							{
								xDockPanelTools.Children.Add(new CauseCopyToolControl());
							}
						}
						// Cas du module de création des objects secondaires (cercle/carré/rectangle)
						if (currentModule is InputSecondaryObjectModule)
						{
							var obj = (InputSecondaryObjectModule)currentModule;
							if (obj.CircleTool != null)
								xDockPanelTools.Children.Add(new CreateCircleToolControl());
							else if (obj.SquareTool != null)
								xDockPanelTools.Children.Add(new CreateSquareToolControl());
							else if (obj.RectangleTool != null)
								xDockPanelTools.Children.Add(new CreateRectangleToolControl());
						}
						// Cas du module de parcelle
						if (currentModule is InputPlotModule)
						{
							InputPlotModule inputPlotModule = (InputPlotModule)currentModule;
							// Cas d'une correction de parcelle
							if (inputPlotModule.IsPlotOverlapCorrecting == true)
							{
								xDockPanelTools.Children.Add(new PlotOverlapCorrectControl());
							}
							// Cas d'une extension d'îlot
							else if (inputPlotModule.IsPlotIsletExtending == true)
							{
								xDockPanelTools.Children.Add(new PlotIsletExtensionControl());
							}
						}
					}
				}
			}
		}

		private void AddMoveControl()
		{
			// Centre coordinates and move distance are shown only when exactly one item is
			// selected and it is a point.
			bool displayCoordinates = (_mapModule.PVMapEngine.Selection.SelectedPointsCount == 1 && _mapModule.PVMapEngine.Selection.TotalCount == 1);
			xDockPanelTools.Children.Add(new Lanlavik.PV.Core.Map.SideBar.Move.MoveToolControl()
			{
				ShowCenterCoordinates = displayCoordinates,
				ShowMoveDistance = displayCoordinates,
			});
		}

		/// <summary>
		/// Méthode qui gère les changements dans le processus de localisation GPS de la parcelle.
		/// </summary>
		private void ToolLocalizeStepChanged()
		{
			// Called from the dependency property callback before Loaded too, when _mapModule is
			// still null.
			if (_mapModule == null)
			{
				return;
			}

			if (this.DataContext == null)
			{
				return;
			}

			// On teste si l'étape de la localisation n'a pas déjà été traité. On évite ainsi de charger plusieurs fois
			// les mêmes interfaces qui font tout ramer sinon.
			if (_previousToolLocalizeStep == ToolLocalizeStep)
			{
				return;
			}
			// Recorded before the Stop and Undefined check, so a later return to Selecting or
			// Localizing rebuilds the panel.
			_previousToolLocalizeStep = ToolLocalizeStep;

			// Aucune interaction si on n'est pas une sélection d'un outil de localisation.
			if (ToolLocalizeStep == LocalizeStep.Stop || ToolLocalizeStep == LocalizeStep.Undefined)
			{
				// Stop and Undefined leave whatever panel the map mode built in place.
				return;
			}

			// Suppression de l'interface en cours. L'index zéro est le bouton d'appel des outils.
			if (xDockPanelTools.Children.Count > 1)
			{
				xDockPanelTools.Children.RemoveAt(xDockPanelTools.Children.Count - 1);
			}

			if (ToolLocalizeStep == LocalizeStep.Selecting)
			{
				xDockPanelTools.Children.Add(new LocalizeControl());
			}
			else if (ToolLocalizeStep == LocalizeStep.Localizing)
			{
				// The localizing step uses the point creation panel.
				xDockPanelTools.Children.Add(new CreatePointToolControl());
			}

		}
	}
}
