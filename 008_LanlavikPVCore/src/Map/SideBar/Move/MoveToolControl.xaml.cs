/*
 * Side-bar panel for the map's move tool: it shows the tool's rounded center in a coordinate input
 * and recenters the view on coordinates the user types. When the DataContext changes, it takes the
 * engine's active tool as a MoveTool and subscribes to its PropertyChanged. It then copies the
 * tool's SrsId to the input and writes the current center. Later CenterRounded changes refresh the
 * input. Recentering runs from the button or when the input loses focus, and only after the input
 * validates.
 */
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.Windows;
using System.ComponentModel;
using System.Windows;

namespace Lanlavik.PV.Core.Map.SideBar.Move
{
    /// <summary>
    /// Logique d'interaction pour MoveToolControl.xaml
    /// </summary>
    public partial class MoveToolControl
    {
        /// <summary>
        /// Move tool being observed; replaced on each DataContext change after its handler is
        /// removed.
        /// </summary>
        private MoveTool _moveTool;

        #region Dependency properties

        /// <summary>
        /// Dependency properties pour les coordonnées du centre de contenu
        /// </summary>
        public static readonly DependencyProperty ShowCenterCoordinatesProperty =
            DependencyProperty.Register("ShowCenterCoordinates", typeof(bool), typeof(MoveToolControl),
                new PropertyMetadata(false));

        /// <summary>
        /// ShowMoveDistance
        /// </summary>
        public static readonly DependencyProperty ShowMoveDistanceProperty =
            DependencyProperty.Register("ShowMoveDistance", typeof(bool), typeof(MoveToolControl),
                new PropertyMetadata(false));
        #endregion

        #region Properties

        /// <summary>
        /// Affiche ou masque le bloc des coordonnées du centre
        /// </summary>
        public bool ShowCenterCoordinates
        {
            get { return (bool)GetValue(ShowCenterCoordinatesProperty); }
            set { SetValue(ShowCenterCoordinatesProperty, value); }
        }

        /// <summary>
        /// Affiche ou masque le bloc de déplacement du contenu
        /// </summary>
        public bool ShowMoveDistance
        {
            get { return (bool)GetValue(ShowMoveDistanceProperty); }
            set { SetValue(ShowMoveDistanceProperty, value); }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Constructeur
        /// </summary>
        public MoveToolControl()
        {
            InitializeComponent();
            DataContextChanged += MoveToolControl_DataContextChanged;
        }

        #endregion

        #region Events

        private void MoveToolControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Initialisation
            if (e.OldValue != null)
            {
                // Detaching before replacing stops the previous tool from pushing center updates
                // into this control.
                _moveTool.PropertyChanged -= MoveTool_PropertyChanged;
                _moveTool = null;
            }
            if (e.NewValue != null)
            {
                // The tool is read once, when the DataContext is set; if the engine's active tool
                // changes later, this control keeps the one captured here.
                _moveTool = (DataContext as IMapModule).CurrentModule.PVMapEngine.ActiveTool as MoveTool;
                _moveTool.PropertyChanged += MoveTool_PropertyChanged;

                // The reference system is set before the first coordinate is written into the
                // input.
                xInputCoordinates.CoordinateSrsId = _moveTool.Tool.SrsId;
                UpdateCoordinate();
            }
        }

        private void MoveTool_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only CenterRounded notifications refresh the input; other property changes are
            // ignored.
            if (e.PropertyName == nameof(MoveTool.CenterRounded))
            {
                UpdateCoordinate();
            }
        }
        /// <summary>
        /// Mettre à jour les coordonnées
        /// </summary>
        private void UpdateCoordinate()
        {
            xInputCoordinates.Coordinate = _moveTool.CenterRounded;
        }

        private void Positionnate_Click(object sender, RoutedEventArgs e)
        {
            MoveCenter();
        }

        /// <summary>
        /// Click and LostFocus both call MoveCenter, so leaving the field and then pressing the
        /// button moves to the same coordinate twice.
        /// </summary>
        private void InputCoordinates_LostFocus(object sender, RoutedEventArgs e)
        {
            MoveCenter();
        }

        /// <summary>
        /// Recentre la vue sur le centre identifié par les coordonnées en saisie
        /// </summary>
        private void MoveCenter()
        {
            // Invalid input shows a localized warning and returns without moving. Because
            // LostFocus also runs this, leaving an invalid field shows the warning too.
            if (!xInputCoordinates.CoordinateIsValid())
            {
                DialogBox.Warning(ApplicationResources.Instance.GetString("Core.Map.SideBar.SideBar.CoordinatesNotValid"), MessageBoxButton.OK);
                return;
            }
            _moveTool.MoveCenter(xInputCoordinates.Coordinate);
        }
        #endregion
    }
}
