using Lanlavik.IC.Core.UI;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Rights;
using System.Linq;
using System.Windows;

namespace Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape
{
    /// <summary>
    /// Interaction logic for CutPlantedGrapeControl.xaml
    /// </summary>
    public partial class CutPlantedGrapeControl : UIControl
    {
        public InputPlantedGrapeModule Module { get { return DataContext as InputPlantedGrapeModule; } }

        public CutPlantedGrapeControl()
        {
            InitializeComponent();

            Loaded += CutPlantedGrapeControl_Loaded;

            Unloaded += CutPlantedGrapeControl_Unloaded;

            xCutMapControl.Dpi = UIMapHelper.GetScreenDpi();

            // Map contents are shrunk by the inverse of the total UI scale factor so that, with
            // Dpi set from the screen, zones are drawn at true screen size.
            xCutMapControl.LayoutTransform = new System.Windows.Media.ScaleTransform(Lanlavik.Windows.Scaling.ScalingHelper.InverseTotalScaleFactor, Lanlavik.Windows.Scaling.ScalingHelper.InverseTotalScaleFactor);
        }

        private void CutPlantedGrapeControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (Module != null && Module.CurrentItems != null)
            {
                // Navigation on error is turned back off when the control leaves the tree, undoing
                // the opt-in made on load.
                Module.CurrentItems.CanNavigateOnError = false;
            }
        }

        private void CutPlantedGrapeControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Module is read without a null check, so DataContext must already be an
            // InputPlantedGrapeModule when the control loads.
            if (!Module.IsMapMode)
            {
                FunctionManager.SetOverrideVisibility(xImageBorder, Visibility.Collapsed);
                FunctionManager.SetOverrideVisibility(xPlanSurfaceTableRow, Visibility.Collapsed);
            }
            else
            {
                //Coordonner l' item courrant de la grille et la selection dans la map
                xCutPlantedGrapeGrid.Items.CurrentChanged += Items_CurrentChanged;

                //Charger le conteni de la carte, les zones qui appartiennent à la vue sont mises en gras, le reste en transparence 
                UIMapHelper.SetupCutMapControl(xCutMapControl, Module.MapEngine.Content, Module.CutViews.Select(item => item.MapObjectId).Where(id => id != System.Guid.Empty));
            }

            // Reactive end edit to be able to save CurrentItem
            if( Module.CurrentItems != null)
            {
                Module.CurrentItems.CanNavigateOnError = true;
            }

            //Valeur de la surface reelle
            if (Module.CuttingView.Surface.HasValue)
            {
                // The text is only set when a value exists, so a null surface leaves it blank.
                xSurfaceTextBlock.Text = GetFormatedSurface(Module.CuttingView.Surface);
            }
            //Valeur de la surface palntée
            if (Module.CuttingView.PlanSurface.HasValue)
            {
                xPlanSurfaceTextBlock.Text = GetFormatedSurface(Module.CuttingView.PlanSurface);
            }

            if (xCutPlantedGrapeGrid.Items.CurrentItem != null)
            {
                System.Guid guid = (xCutPlantedGrapeGrid.Items.CurrentItem as IMapObjectView).MapObjectId;
                if (!GuidHelper.IsEqual(guid, System.Guid.Empty))
                {
                    // Only a non-empty id is selected on load, because parts not yet linked to a
                    // map zone carry Guid.Empty.
                    xCutMapControl.ToolManager.Select.Select(guid);
                }
            }
        }

        private string GetFormatedSurface(decimal? surface)
        {
            // Module.SurfaceFormat is inserted as the numeric format, e.g. "N2" gives "1,234.50
            // (ha)" under an English culture when the unit symbol is "ha".
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:" + Module.SurfaceFormat + "} ({1})", surface, Module.SurfaceLookupUnit.Symbol);
        }

        private void Items_CurrentChanged(object sender, System.EventArgs e)
        {
            if (Module.IsMapMode)
            {
                //Les items ont changes, on change la mise en gras des zone dans la carte.
                xCutMapControl.ToolManager.Select.UnselectAll();
                if (xCutPlantedGrapeGrid.Items.CurrentItem != null)
                {
                    // Unlike the load path, the id is not checked against Guid.Empty here, and a
                    // row not implementing IMapObjectView makes the cast null and throws.
                    xCutMapControl.ToolManager.Select.Select((xCutPlantedGrapeGrid.Items.CurrentItem as IMapObjectView).MapObjectId);
                }
            }
        }
    }
}
