using System;
using System.Windows;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.IC.Common;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Styles.Aspects;
using Lanlavik.IC.Core.Tools;
using Lanlavik.IC.Core.Tools.Creation;
using Lanlavik.IC.Projections;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Core.Map.SideBar.Create;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// Map tool that drops a single pin and lets its coordinates be copied, pasted or typed. Start
    /// creates the pin's aspect, label style and icon, and Stop removes them, so Stop must only
    /// follow a Start.
    /// </summary>
    public class ViewCoordinateTool : ToolBase
    {
        #region Données internes

        private ProjSystemType _projSystemType;
        private Guid _aspectId;
        private Guid _labelStyleId;
        private bool _cursorPositionWasShown;
        private DateTime _startTimestamp;
        private int _copyCount;
        private int _pasteCount;
        private int _manualCount;

        #endregion Données internes

        #region Constructeur et Destructeur

        public ViewCoordinateTool(IMapModule hostModule)
        {
            HostModule = hostModule;
            // The aspect and label style get fresh ids per instance so that two tools never share
            // or remove each other's marker.
            _aspectId = Guid.NewGuid();
            _labelStyleId = Guid.NewGuid();

            // Initialisation des commandes
            CopyCommand = new ViewCoordinateCopyCommand(this);
            PasteCommand = new ViewCoordinatePasteCommand(this);
        }

        #endregion

        #region Requêtes générales et paramètres

        public IMapModule HostModule { get; }

        public ToolPoint Tool { get; private set; }

        public ViewCoordinateCopyCommand CopyCommand { get; private set; }

        public ViewCoordinatePasteCommand PasteCommand { get; private set; }

        /// <summary>
        /// Système de projection des coordonnées
        /// </summary>
        public ProjSystemType ProjSystemType
        {
            get { return _projSystemType; }
            set
            {
                if (_projSystemType == value)
                {
                    return;
                }

                _projSystemType = value;
                OnPropertyChanged("ProjSystemType");
            }
        }

        /// <summary>
        /// Indique si l'outil est actif.
        /// </summary>
        public bool IsActive => (Tool != null);

        /// <summary>
        /// Icône pour le drop down "Créer --> marqueur".
        /// </summary>
        private static string IconICName => "ViewCoordinateTool_Icon";

        #endregion

        #region Méthodes publiques de base de l’objet

        /// <summary>
        /// Démarrer l'outil
        /// </summary>
        public override void Start()
        {
            // Usage counters restart on every Start and are reported once, by the trace event
            // raised in Stop.
            _startTimestamp = DateTime.UtcNow;
            _copyCount = 0;
            _pasteCount = 0;
            _manualCount = 0;

            PVMapEngine engine = HostModule.PVMapEngine;
            ToolManager toolManager = engine.ToolManager;

            // Création du marqueur (Aspect et LabelStyle)
            using (System.Drawing.Bitmap iconeImage = UIMapHelper.GetIcon("IconePunaiseRouge", 256, 256))
            {
                engine.Content.Images.Add(IconICName, iconeImage);
            }

            var aspect = engine.Content.Aspects.Add(_aspectId);
            aspect.Point = new AspectPointRef();
            aspect.Point.Color = System.Drawing.Color.Transparent;
            aspect.Point.IconId = IconICName;
            // A zero width with a height of 100 makes the icon set the pin size. The relative
            // position (0.5, 0) anchors the pin tip, at the bottom centre, on the point.
            aspect.Point.Width = 0d;
            aspect.Point.Height = 100d;
            aspect.Point.IconBlendColor = System.Drawing.Color.White;
            aspect.Point.IconRelativePos = new Point2d(0.5, 0d);

            var labelStyle = engine.Content.LabelStyles.Add(_labelStyleId);
            labelStyle.Tag = new LabelAspectRendererAttribs();
            // The label style is placed from the aspect height, so it must be updated after that
            // height is set.
            engine.LabelStyles.UpdateAspectPoint3d(labelStyle, aspect.Point.Height);

            // Création de l'outil
            Tool = new ToolPoint(toolManager);
            // With no cancel or validate keys the pin stays until Stop is called, and CanValidate
            // also returns false.
            Tool.CancelKey = Keys.None;
            Tool.CancelAllKey = Keys.None;
            Tool.ValidateKey = Keys.None;
            Tool.AspectOverSource = AspectOverSources.None;
            Tool.AspectId = _aspectId;
            Tool.LabelStyleId = _labelStyleId;
            Tool.Label = new Label();
            Tool.AllowDragMove = true;
            Tool.AllowClickReposition = true;
            Tool.PositionSrsId = toolManager.General.DefaultMapSrs;

            toolManager.Add(Tool);
            // The tool is added to the manager before being activated. OnPropertyChanged then lets
            // the copy command subscribe to the new tool.
            Tool.Active = true;
            OnPropertyChanged(nameof(Tool));

            // On permet d'afficher la position du curseur
            _cursorPositionWasShown = engine.ShowCursorPosition;
            engine.ShowCursorPosition = true;

            // Modification du mode de la carte
            HostModule.MainModule.MapMode = MapMode.View;
        }

        /// <summary>
        /// Modifier l'état de l'outil
        /// </summary>
        public override void Stop()
        {
            PVMapEngine engine = HostModule.PVMapEngine;
            ToolManager toolManager = engine.ToolManager;
            HostModule.MainModule.MapMode = MapMode.Modeling;
            engine.ShowCursorPosition = _cursorPositionWasShown;

            // The tool is deactivated and removed before its aspect, label style and icon are
            // deleted, so that it never draws with missing resources.
            Tool.AspectOverSource = AspectOverSources.Temporary;
            Tool.Active = false;
            toolManager.Remove(Tool);

            // Suppression du marqueur (Aspect et LabelStyle)
            engine.Content.Aspects.Remove(_aspectId);
            engine.Content.LabelStyles.Remove(_labelStyleId);
            engine.Content.Images.Remove(IconICName);

            // Tool becomes null here, so IsActive turns false and the copy command unsubscribes
            // through the Tool change notification.
            Tool.Dispose();
            Tool = null;
            OnPropertyChanged(nameof(Tool));

            DateTime stopTimestamp = DateTime.UtcNow;
            TraceEventParameters parameters = new TraceEventParameters();
            parameters.SetProperty("StartTimestamp", _startTimestamp.ToString("O"));
            parameters.SetProperty("StopTimestamp", stopTimestamp.ToString("O"));
            // Invariant formatting keeps the trace values independent of the user's culture.
            parameters.SetProperty("CopyCount", FormattableString.Invariant($"{_copyCount}"));
            parameters.SetProperty("PasteCount", FormattableString.Invariant($"{_pasteCount}"));
            parameters.SetProperty("ManualCount", FormattableString.Invariant($"{_manualCount}"));
            Trace.TrackEvent("Lanlavik.PV.Core.Map.ViewCoordinateTool_Stop", parameters);
        }

        public override bool CanValidate()
        {
            return false;
        }

        /// <summary>
        /// Copier les coordonnées par rapport au type de système de projecton demandé
        /// </summary>
        public void Copy()
        {
            _copyCount++;
            System.Windows.Clipboard.SetText(CoordinateToString());
        }

        /// <summary>
        /// Throws if the tool is not started, because Tool is null. Geographic output is latitude
        /// first, then longitude, while planar output is X then Y in the map SRS.
        /// </summary>
        private string CoordinateToString()
        {
            TransformationCache transformations = HostModule.PVMapEngine.ToolManager.Transformations;
            Point2d coordinate = Tool.Position;

            switch (ProjSystemType)
            {
                case ProjSystemType.GeographicDecimal:
                    // En degrés décimaux : "{Latitude} {Longitude}" (Unité : degré)
                    coordinate = transformations.Get(Tool.PositionSrsId, "EPSG:4326").Forward(coordinate);
                    // With "#.00000", a value of 0.5 prints as ".50000", because the integer part
                    // has no forced digit.
                    return FormattableString.Invariant($"{coordinate.Y:#.00000} {coordinate.X:#.00000}");

                case ProjSystemType.GeographicDms:
                    // En degrés minutes secondes : sexagésimal
                    coordinate = transformations.Get(Tool.PositionSrsId, "EPSG:4326").Forward(coordinate);
                    // GeographicCoordinate takes radians, with longitude (X) first.
                    GeographicCoordinate coord = new GeographicCoordinate(Angular.DegToRad(coordinate.X), Angular.DegToRad(coordinate.Y));
                    return FormattableString.Invariant($"{coord.Latitude.GetSexagesimalRep(0)} {coord.Longitude.GetSexagesimalRep(0)}");

                case ProjSystemType.Planar:
                    return FormattableString.Invariant($"{coordinate.X:#.00} {coordinate.Y:#.00}");

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Transforme les coordonnées en projetant le point au bon système de coordonnées, puis vérifie que les coordonnées sont bien dans
        /// les zone de validité de l'epsg.
        /// En fonction de ce résultat, renvoie la valeur de la projection ou null.
        /// </summary>
        /// <param name="pos">Point en Wgs84</param>
        /// <param name="srcSrsId">Identifiant du Srs en provenance</param>
        /// <param name="dstSrsId">Identifiant du Srs en destination</param>
        /// <returns>La transformation du point ou null</returns>
        public static Point2d? TransformIfValid(Point2d pos, string srcSrsId, string dstSrsId)
        {
            using (var transformations = new TransformationCache())
            {
                return TransformIfValid(transformations, pos, srcSrsId, dstSrsId);
            }
        }

        /// <summary>
        /// Transforme les coordonnées en projetant le point au bon système de coordonnées, puis vérifie que les coordonnées sont bien dans
        /// les zone de validité de l'epsg.
        /// En fonction de ce résultat, renvoie la valeur de la projection ou null.
        /// </summary>
        /// <param name="transformations">Instance de <see cref="TransformationCache" /></param>
        /// <param name="pos">Point en Wgs84</param>
        /// <param name="srcSrsId">Identifiant du Srs en provenance</param>
        /// <param name="dstSrsId">Identifiant du Srs en destination</param>
        /// <returns>La transformation du point ou null</returns>
        public static Point2d? TransformIfValid(TransformationCache transformations, Point2d pos, string srcSrsId, string dstSrsId)
        {
            Crs dstSrsCrs = transformations.Get(dstSrsId, true);
            // The area check is always done in WGS84 because AreaOfUse is tested against degrees.
            Point2d dstConv = srcSrsId == "EPSG:4326"
                                  ? pos
                                  : transformations.Get(srcSrsId, "EPSG:4326").Forward(pos);

            if (!dstSrsCrs.AreaOfUse.IsInside(dstConv))
            {
                // Coordonnée en dehors de la zone de validité du crs de destination
                return null;
            }

            if (dstSrsId == "EPSG:4326")
            {
                return dstConv;
            }

            // The original pos is reprojected, not dstConv, so only one transformation is applied
            // to the returned value.
            return transformations.Get(srcSrsId, dstSrsId).Forward(pos);
        }

        /// <summary>
        /// Mettre à jour la position du pointeur.
        /// </summary>
        public void Paste()
        {
            if (!System.Windows.Clipboard.ContainsText())
            {
                return;
            }

            // Text that cannot be parsed is ignored silently and is not counted as a paste.
            if (!CoordinateParser.TryParse(System.Windows.Clipboard.GetText(), out Point2d point, out ProjSystemType projSystemType))
            {
                // Coordonnées invalides
                return;
            }

            _pasteCount++;
            // Planar text is taken to be in the map SRS. Any geographic form is taken as WGS84
            // degrees.
            string pointSrsId = (projSystemType == ProjSystemType.Planar)
                                    ? Tool.PositionSrsId
                                    : "EPSG:4326";

            Point2d? pos = TransformIfValid(HostModule.PVMapEngine.ToolManager.Transformations, point, pointSrsId, Tool.PositionSrsId);

            if (pos == null)
            {
                // Message d'erreur affiché si les coordonnées sont incorrectes.
                DialogBox.Warning(ApplicationResources.Instance.GetString("Core.Map.SideBar.SideBar.CoordinatesNotValid"), MessageBoxButton.OK);
                return;
            }

            // Parsing sets the display format to the one that was pasted, so a later copy returns
            // the same form.
            ProjSystemType = projSystemType;
            Tool.Position = pos.Value;
            CreatePointTool.EnsureIsVisible(HostModule.PVMapEngine, Tool.Position, Tool.PositionSrsId);
        }

        /// <summary>
        /// Affichage du point dans la carte.
        /// </summary>
        public void SetPosition(Point2d pt)
        {
            // Setting the same position again is not counted and does not move the view.
            if (Tool.Position == pt)
            {
                return;
            }

            _manualCount++;
            Tool.Position = pt;
            CreatePointTool.EnsureIsVisible(HostModule.PVMapEngine, Tool.Position, Tool.PositionSrsId);
        }

        #endregion

    }
}
