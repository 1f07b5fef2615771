using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Lanlavik.ApplicationResources;
using Lanlavik.IC.Common;
using Lanlavik.IC.Common.Linq;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Tools;
using Lanlavik.IC.Core.Tools.PV;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.PrintingZone;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Core.Map.PrintingZone.InputPrintingZone;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Right.APISecret;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Map.PrintingZone
{
    /// <summary>
    /// Classe métier de création de cartes perso
    /// </summary>
    public class CreatePrintingZoneModule : UICustomModule<DummyEntity>
    {
        private ToolFreePrintZone _toolFreePrintZone;
        private ToolPredefPrintZone _toolPredefPrintZone;
        private readonly InputPrintingZoneModule _hostModule;

        public Tool Tool { get; private set; }

        private bool IsFreePrintingZone
        {
            get { return PrintingFormat == PredefinedPrintingFormats.FreePrintingZone; }
        }

        private bool _isAddZoneAccentuate;
        /// <summary>
        /// Ajout de la zone actif
        /// </summary>
        public bool IsAddZoneAccentuate
        {
            get { return _isAddZoneAccentuate; }
            private set
            {
                if (_isAddZoneAccentuate== value)
                    return;

                _isAddZoneAccentuate = value;
                RaisePropertyChanged("IsAddZoneAccentuate");
            }
        }

        private bool GetIsAddZoneAccentuate()
        {
            return (_toolPredefPrintZone != null && _toolPredefPrintZone.State == ToolPredefPrintZone.States.Creation);
        }
        
        private Rights.RightType _addZoneRightType;
        public RightType AddZoneRightType
        {
            get { return _addZoneRightType; }
            private set
            {
                if (_addZoneRightType == value)
                    return;

                _addZoneRightType = value;
                RaisePropertyChanged("AddZoneRightType");
            }
        }

        private Rights.RightType GetAddZoneRightType()
        {
            if (_toolPredefPrintZone != null && _toolPredefPrintZone.State == ToolPredefPrintZone.States.Creation)
                return RightType.Assigned;

            return RightType.Unassigned;
        }

        private bool _isAddPointAccentuate;
        /// <summary>
        /// Ajout d'un point actif
        /// </summary>
        public bool IsAddPointAccentuate
        {
            get { return _isAddPointAccentuate; }
            private set
            {
                if (_isAddPointAccentuate==value)
                    return;

                _isAddPointAccentuate=value;
                RaisePropertyChanged("IsAddPointAccentuate");
            }
        }

        private bool GetIsAddPointAccentuate()
        {
            return (_toolFreePrintZone != null && (_toolFreePrintZone.State == ToolFreePrintZone.States.Creation || _toolFreePrintZone.State == ToolFreePrintZone.States.Modification));
        }

        private Rights.RightType _addPointRightType;
        public RightType AddPointRightType
        {
            get { return _addPointRightType; }
            private set
            {
                if (_addPointRightType == value)
                    return;

                _addPointRightType = value;
                RaisePropertyChanged("AddPointRightType");
            }
        }

        /// <summary>
        /// In free Modification, adding a point is active except while hovering over TopLimit;
        /// there it is only shown (Read), because that hover means moving a point instead.
        /// </summary>
        private Rights.RightType GetAddPointRightType()
        {
            if (_toolFreePrintZone != null)
            {
                if (_toolFreePrintZone.State == ToolFreePrintZone.States.Creation ||
                    (_toolFreePrintZone.State == ToolFreePrintZone.States.Modification && _toolFreePrintZone.CurrentZoneOver != ToolModificationFreePrintZone.Zones.TopLimit)
                    )
                    return RightType.Assigned;

                if (_toolFreePrintZone.State == ToolFreePrintZone.States.Modification && _toolFreePrintZone.CurrentZoneOver == ToolModificationFreePrintZone.Zones.TopLimit)
                    return RightType.Read;
            }
            return RightType.Unassigned;
        }

        private bool _isMovePointAccentuate;
        /// <summary>
        /// Déplacement d'un point actif
        /// </summary>
        public bool IsMovePointAccentuate
        {
            get { return _isMovePointAccentuate; }
            private set
            {
                if (_isMovePointAccentuate==value)
                    return;

                _isMovePointAccentuate = value;
                RaisePropertyChanged("IsMovePointAccentuate");
            }
        }
        
        private bool GetIsMovePointAccentuate()
        {
            return (_toolFreePrintZone != null && _toolFreePrintZone.State == ToolFreePrintZone.States.Modification && _toolFreePrintZone.CurrentZoneOver == ToolModificationFreePrintZone.Zones.TopLimit);
        }

        private Rights.RightType _movePointRightType;
        public RightType MovePointRightType
        {
            get { return _movePointRightType; }
            private set
            {
                if (_movePointRightType == value)
                    return;

                _movePointRightType = value;
                RaisePropertyChanged("MovePointRightType");
            }
        }

        /// <summary>
        /// Whenever the free tool is in Modification, moving a point is shown. It becomes Assigned
        /// only while hovering over TopLimit, the reverse of adding a point.
        /// </summary>
        private Rights.RightType GetMovePointRightType()
        {
            if (_toolFreePrintZone != null && _toolFreePrintZone.State == ToolFreePrintZone.States.Modification)
            {
                if (_toolFreePrintZone.CurrentZoneOver == ToolModificationFreePrintZone.Zones.TopLimit)
                    return RightType.Assigned;
                
                return RightType.Read;
            }
            return RightType.Unassigned;
        }

        private bool _isModifyZoneSizeAccentuate;
        /// <summary>
        /// Modification de la taille de la zone actif
        /// </summary>
        public bool IsModifyZoneSizeAccentuate
        {
            get { return _isModifyZoneSizeAccentuate; }
            private set
            {
                if (_isModifyZoneSizeAccentuate==value)
                    return;

                _isModifyZoneSizeAccentuate = value;
                RaisePropertyChanged("IsModifyZoneSizeAccentuate");
            }
        }

        private bool GetIsModifyZoneSizeAccentuate()
        {
            return (_toolFreePrintZone != null && _toolFreePrintZone.State == ToolFreePrintZone.States.Edition && _toolFreePrintZone.CurrentZoneOver!= ToolModificationFreePrintZone.Zones.None && _toolFreePrintZone.CurrentZoneOver != ToolModificationFreePrintZone.Zones.Zone);
        }
        
        private Rights.RightType _modifyZoneSizeRightType;
        public RightType ModifyZoneSizeRightType
        {
            get { return _modifyZoneSizeRightType; }
            private set
            {
                if (_modifyZoneSizeRightType == value)
                    return;

                _modifyZoneSizeRightType = value;
                RaisePropertyChanged("ModifyZoneSizeRightType");
            }
        }

        /// <summary>
        /// In Edition, resizing is active only over a border or corner; over the empty area or the
        /// zone body it is merely shown.
        /// </summary>
        private Rights.RightType GetModifyZoneSizeRightType()
        {
            if (_toolFreePrintZone != null && _toolFreePrintZone.State == ToolFreePrintZone.States.Edition)
            {
                if (_toolFreePrintZone.CurrentZoneOver == ToolModificationFreePrintZone.Zones.None
                    || _toolFreePrintZone.CurrentZoneOver == ToolModificationFreePrintZone.Zones.Zone
                    )
                        return RightType.Read;
                
                return RightType.Assigned;
            }
            return RightType.Unassigned;
        }

        private bool _isMoveZoneAccentuate;
        /// <summary>
        /// Déplacement de la zone actif
        /// </summary>
        public bool IsMoveZoneAccentuate
        {
            get { return _isMoveZoneAccentuate; }
            private set
            {
                if (_isMoveZoneAccentuate==value)
                    return;

                _isMoveZoneAccentuate = value;
                RaisePropertyChanged("IsMoveZoneAccentuate");
            }
        }

        private bool GetIsMoveZoneAccentuate()
        {
            if (_toolFreePrintZone != null && _toolFreePrintZone.State == ToolFreePrintZone.States.Edition && _toolFreePrintZone.CurrentZoneOver == ToolModificationFreePrintZone.Zones.Zone)
                return true;

            if (_toolPredefPrintZone != null && _toolPredefPrintZone.State == ToolPredefPrintZone.States.Modification && _toolPredefPrintZone.CurrentZoneOver == ToolModificationPredefPrintZone.Zones.Zone)
                return true;

            return false;
        }

        private Rights.RightType _moveZoneRightType;
        public RightType MoveZoneRightType
        {
            get { return _moveZoneRightType; }
            private set
            {
                if (_moveZoneRightType == value)
                    return;

                _moveZoneRightType = value;
                RaisePropertyChanged("MoveZoneRightType");
            }
        }

        /// <summary>
        /// Moving is possible in both modes: in free Edition or predefined Modification, it becomes
        /// Assigned only while hovering over the zone body.
        /// </summary>
        private Rights.RightType GetMoveZoneRightType()
        {
            if (_toolFreePrintZone != null && _toolFreePrintZone.State == ToolFreePrintZone.States.Edition)
            {
                if (_toolFreePrintZone.CurrentZoneOver != ToolModificationFreePrintZone.Zones.Zone)
                    return RightType.Read;

                return RightType.Assigned;
            }

            if (_toolPredefPrintZone != null && _toolPredefPrintZone.State == ToolPredefPrintZone.States.Modification)
            {
                if (_toolPredefPrintZone.CurrentZoneOver == ToolModificationPredefPrintZone.Zones.Zone)
                    return RightType.Assigned;

                return RightType.Read;
            }
            
            return RightType.Unassigned;
        }

        private RightType _heightWidthRightType;
        /// <summary>
        /// Cible du contrôle taille
        /// </summary>
        public RightType HeightWidthRightType
        {
            get { return _heightWidthRightType; }
            private set
            {
                if (_heightWidthRightType==value)
                    return;

                _heightWidthRightType = value;
                RaisePropertyChanged("HeightWidthRightType");
            }
        }

        /// <summary>
        /// The size fields can be edited only in free Edition; while the zone is being drawn or
        /// modified they are shown read-only.
        /// </summary>
        private RightType GetHeightWidthRightType()
        {
            if (_toolFreePrintZone != null)
            {
                if (_toolFreePrintZone.State == ToolFreePrintZone.States.Edition)
                    return RightType.Assigned;

                if (_toolFreePrintZone.State == ToolFreePrintZone.States.Creation || _toolFreePrintZone.State == ToolFreePrintZone.States.Modification)
                    return RightType.Read;
            }
            return RightType.Unassigned;
        }
        
        private RightType _scaleRightType;
        /// <summary>
        /// Cible de changement d'échelle
        /// </summary>
        public RightType ScaleRightType
        {
            get { return _scaleRightType; }
            private set
            {
                if (_scaleRightType == value)
                    return;
            
                _scaleRightType=value;
                RaisePropertyChanged("ScaleRightType");
            }
        }

        private RightType GetScaleRightType()
        {
            if (_toolPredefPrintZone != null && _toolPredefPrintZone.State == ToolPredefPrintZone.States.Modification)
                return RightType.Assigned;

            return RightType.Unassigned;
        }

        private bool _cancelLastCommandCanExecute;
        /// <summary>
        /// Validation de la commande annuler la dernière action
        /// </summary>
        public bool CancelLastCommandCanExecute
        {
            get { return _cancelLastCommandCanExecute; }
            private set
            {
                if (_cancelLastCommandCanExecute == value)
                    return;

                _cancelLastCommandCanExecute = value;
                RaisePropertyChanged("CancelLastCommandCanExecute");
            }
        }

        private bool GetCancelLastCommandCanExecute()
        {
            if (_toolFreePrintZone != null && _toolFreePrintZone.State == ToolFreePrintZone.States.Edition)
                return true;

            if (_toolPredefPrintZone != null && _toolPredefPrintZone.State == ToolPredefPrintZone.States.Modification)
                return true;

            return false;
        }

        private string _modifyZoneSizeSubTitle;
        /// <summary>
        /// Texte indicatif du soustitre modification de la taille de la zone
        /// </summary>
        public string ModifyZoneSizeSubTitle
        {
            get { return _modifyZoneSizeSubTitle; }
            private set
            {
                if (_modifyZoneSizeSubTitle == value)
                    return;

                _modifyZoneSizeSubTitle = value;
                RaisePropertyChanged("ModifyZoneSizeSubTitle");
            }
        }

        /// <summary>
        /// Hovering over a border suggests dragging a border, and hovering over a corner suggests
        /// dragging a segment. Any other hover, or no free tool, keeps the general hint. The key is
        /// resolved through ApplicationResources.
        /// </summary>
        private string GetModifyZoneSizeSubTitle()
        {
            string text = "Core.Map.SideBar.SideBar.DragOnASegmentOrABorn";
            if (_toolFreePrintZone != null)
                switch (_toolFreePrintZone.CurrentZoneOver)
                {
                    case ToolModificationFreePrintZone.Zones.TopLimit:
                    case ToolModificationFreePrintZone.Zones.BottomLimit:
                    case ToolModificationFreePrintZone.Zones.LeftLimit:
                    case ToolModificationFreePrintZone.Zones.RightLimit:
                        text = "Core.Map.SideBar.SideBar.DragOnABorn";
                        break;
                    case ToolModificationFreePrintZone.Zones.TopLeftCorner:
                    case ToolModificationFreePrintZone.Zones.TopRightCorner:
                    case ToolModificationFreePrintZone.Zones.BottomLeftCorner:
                    case ToolModificationFreePrintZone.Zones.BottomRightCorner:
                        text = "Core.Map.SideBar.SideBar.DragOnASegment";
                        break;
                }

            return ApplicationResources.Instance.GetString(text);
        }

        private readonly Dictionary<PredefinedPrintingFormats, MapPaperSize> _paperSizes;
        /// <summary>
        /// Met à jour les propriétés
        /// </summary>
        private void UpdateProperties()
        {
            IsAddZoneAccentuate = GetIsAddZoneAccentuate();
            AddZoneRightType = GetAddZoneRightType();

            IsAddPointAccentuate = GetIsAddPointAccentuate();
            AddPointRightType = GetAddPointRightType();
            
            IsMovePointAccentuate = GetIsMovePointAccentuate();
            MovePointRightType = GetMovePointRightType();

            IsModifyZoneSizeAccentuate = GetIsModifyZoneSizeAccentuate();
            ModifyZoneSizeRightType = GetModifyZoneSizeRightType();

            IsMoveZoneAccentuate = GetIsMoveZoneAccentuate();
            MoveZoneRightType = GetMoveZoneRightType();
            
            HeightWidthRightType = GetHeightWidthRightType();
            ScaleRightType = GetScaleRightType();
            CancelLastCommandCanExecute = GetCancelLastCommandCanExecute();

            ModifyZoneSizeSubTitle = GetModifyZoneSizeSubTitle();
        }

        #region Américanisme
        //Declaration
        /// <summary>
        /// Hauteur de la zone [m]
        /// </summary>
        public static readonly ViewValueProperty<CreatePrintingZoneModule, double> ZoneHeightProperty = new ViewValueProperty<CreatePrintingZoneModule, double>("ZoneHeight", 0.0);

        /// <summary>
        /// Largeur de la zone [m]
        /// </summary>
        public static readonly ViewValueProperty<CreatePrintingZoneModule, double> ZoneWidthProperty = new ViewValueProperty<CreatePrintingZoneModule, double>("ZoneWidth", 0.0);

        /// <summary>
        /// Echelle de la zone [1/x]
        /// </summary>
        public static readonly ViewValueProperty<CreatePrintingZoneModule, double> ScaleProperty = new ViewValueProperty<CreatePrintingZoneModule, double>("Scale",5000.0);

        /// <summary>
        /// Format de la carte
        /// </summary>
        public static readonly ViewValueProperty<CreatePrintingZoneModule, PredefinedPrintingFormats> PrintingFormatProperty =new ViewValueProperty<CreatePrintingZoneModule, PredefinedPrintingFormats>("PrintingFormat", PredefinedPrintingFormats.FreePrintingZone);

        /// <summary>
        /// Carte orientés nord
        /// </summary>
        public static readonly ViewValueProperty<CreatePrintingZoneModule, bool> IsNorthOrientedProperty = new ViewValueProperty<CreatePrintingZoneModule, bool>("IsNorthOriented", true);

        // Properties
        /// <summary>
        /// Hauteur de la zone [m]
        /// </summary>
        public double ZoneHeight
        {
            get { return GetValue(ZoneHeightProperty); }
            set { SetValue(ZoneHeightProperty, value); }
        }

        /// <summary>
        /// Largeur de la zone [m]
        /// </summary>
        public double ZoneWidth
        {
            get { return GetValue(ZoneWidthProperty); }
            set { SetValue(ZoneWidthProperty, value); }
        }

        /// <summary>
        /// Echelle de la zone [1/x]
        /// </summary>
        public double Scale
        {
            get { return GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }


        /// <summary>
        /// Format de la carte
        /// </summary>
        public PredefinedPrintingFormats PrintingFormat
        {
            get { return GetValue(PrintingFormatProperty); }
            set { SetValue(PrintingFormatProperty, value); }
        }

        /// <summary>
        /// Carte orientés nord
        /// </summary>
        public bool IsNorthOriented
        {
            get { return GetValue(IsNorthOrientedProperty); }
            set { SetValue(IsNorthOrientedProperty, value); }
        }
        #endregion

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="module"></param>
        public CreatePrintingZoneModule(InputPrintingZoneModule module)
        {
            this._hostModule = module;
            // The paper sizes are read once per module and keyed by format. ToDictionary throws if
            // the service returns two entries for the same format.
            this._paperSizes = ServiceProviderHelper<IInputPrintingZoneService>.Instance.GetMapPaperSizes().Value.ToDictionary(item => item.PrintingFormat, item => item);

            // The saved user settings seed the fields before BeginEdit and before the
            // Changing/Changed handlers are attached. Because of that order, these assignments
            // skip the positive-value checks and do not try to push values into a tool that does
            // not exist yet. A scale missing from the settings falls back to 1:5000.
            var settings = SettingsManager.GetSettings<PrintingZoneSettings>();
            Scale = settings.Scale ?? 5000;
            PrintingFormat = settings.PrintingFormat;
            IsNorthOriented = settings.IsNorthOriented;

            this.BeginEdit();

            // These handlers are attached to static property descriptors, so every instance of
            // this module adds its own handlers to them and they are never removed.
            ZoneHeightProperty.Changing += new EventHandler<UpdatablePropertyChangingEventArgs<DummyEntity, CreatePrintingZoneModule, double>>(ZoneHeightProperty_Changing);
            ZoneHeightProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<DummyEntity, CreatePrintingZoneModule, double>>(ZoneHeightProperty_Changed);

            ZoneWidthProperty.Changing += new EventHandler<UpdatablePropertyChangingEventArgs<DummyEntity, CreatePrintingZoneModule, double>>(ZoneWidthProperty_Changing);
            ZoneWidthProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<DummyEntity, CreatePrintingZoneModule, double>>(ZoneWidthProperty_Changed);

            ScaleProperty.Changing += new EventHandler<UpdatablePropertyChangingEventArgs<DummyEntity, CreatePrintingZoneModule, double>>(ScaleProperty_Changing);
            ScaleProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<DummyEntity, CreatePrintingZoneModule, double>>(ScaleProperty_Changed);

            PrintingFormatProperty.Changing += new EventHandler<UpdatablePropertyChangingEventArgs<DummyEntity, CreatePrintingZoneModule, PredefinedPrintingFormats>>(PrintingFormatProperty_Changing);
            PrintingFormatProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<DummyEntity, CreatePrintingZoneModule, PredefinedPrintingFormats>>(PrintingFormatProperty_Changed);
            IsNorthOrientedProperty.Changed += IsNorthOrientedProperty_Changed;
        }

        private void IsNorthOrientedProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DummyEntity, CreatePrintingZoneModule, bool> e)
        {
            if (_toolFreePrintZone != null)
            {
                _toolFreePrintZone.IsNorthOriented = IsNorthOriented;
            }
            if (_toolPredefPrintZone != null)
            {
                _toolPredefPrintZone.IsNorthOriented = IsNorthOriented;
            }
        }

        /// <summary>
        /// A zero or negative height is rejected only when the user sets it directly (trigger Set);
        /// values coming from other triggers are let through.
        /// </summary>
        private void ZoneHeightProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<DummyEntity, CreatePrintingZoneModule, double> e)
        {
            if (e.ProposedValue <= 0 && e.PropertyChangeTrigger == PropertyChangeTrigger.Set)
                e.CancelValue = true;
        }

        /// <summary>
        /// Height and width are pushed only to the free tool. A predefined zone gets its size from
        /// the paper format and the scale, and reports it back through its PropertyChanged event.
        /// </summary>
        private void ZoneHeightProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DummyEntity, CreatePrintingZoneModule, double> e)
        {
            if (_toolFreePrintZone != null)
            {
                _toolFreePrintZone.Height = ZoneHeight;
            }
        }

        private void ZoneWidthProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<DummyEntity, CreatePrintingZoneModule, double> e)
        {
            if (e.ProposedValue <= 0 && e.PropertyChangeTrigger == PropertyChangeTrigger.Set)
                e.CancelValue = true;
        }

        private void ZoneWidthProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DummyEntity, CreatePrintingZoneModule, double> e)
        {
            if (_toolFreePrintZone != null)
            {
                _toolFreePrintZone.Width = ZoneWidth;
            }
        }

        /// <summary>
        /// The scale is written into the denominator of 1:x, so it must stay positive for user
        /// input.
        /// </summary>
        private void ScaleProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<DummyEntity, CreatePrintingZoneModule, double> e)
        {
            if (e.ProposedValue <= 0 && e.PropertyChangeTrigger == PropertyChangeTrigger.Set)
                e.CancelValue = true;
        }

        /// <summary>
        /// The scale only drives the predefined tool; a free zone has no scale.
        /// </summary>
        private void ScaleProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DummyEntity, CreatePrintingZoneModule, double> e)
        {
            if (_toolPredefPrintZone != null)
            {
                _toolPredefPrintZone.Scale = Scale;
            }
        }

        private Parallelogram _oldParallelogram = null;

        /// <summary>
        /// Runs before PrintingFormat takes its new value, so IsFreePrintingZone still reports the
        /// outgoing format and Stop tears down the tool that is actually running. When leaving a
        /// predefined format, a clone of its current parallelogram is kept so the new free tool can
        /// start from the same area; a clone is taken because the old tool is about to be removed.
        /// </summary>
        private void PrintingFormatProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<DummyEntity, CreatePrintingZoneModule, PredefinedPrintingFormats> e)
        {
            if (!IsFreePrintingZone)
            {
                var geo = _toolPredefPrintZone.GetCurrentRef();
                if (geo != null)
                {
                    _oldParallelogram = (Parallelogram)geo.Clone();
                }
            }

            Stop();
        }

        /// <summary>
        /// Runs after PrintingFormat has changed: Start builds the tool for the new format. The
        /// saved area is reused only when the new format is free. Going from free to predefined, or
        /// between two predefined formats, starts empty because nothing was saved. The saved copy
        /// is always cleared so it cannot leak into a later switch.
        /// </summary>
        private void PrintingFormatProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DummyEntity, CreatePrintingZoneModule, PredefinedPrintingFormats> e)
        {
            Start();

            if (IsFreePrintingZone && _oldParallelogram!=null)
            {
                _toolFreePrintZone.SetGeometry(_oldParallelogram);
            }

            _oldParallelogram = null;

            UpdateProperties();
        }

        /// <summary>
        /// Creates one tool matching the current format and makes it the only one tracked by this
        /// module. Double-click and key validation are turned off so the zone is only validated
        /// through Validate. The orientation is copied in before the handler is attached, so that
        /// first assignment is not echoed back into IsNorthOriented.
        /// </summary>
        public void Start()
        {
            if (IsFreePrintingZone)
            {
                Tool = new ToolFreePrintZone(_hostModule.ToolManager);
                _toolFreePrintZone = (ToolFreePrintZone)Tool;
                _toolFreePrintZone.ValidateDblClick = false;
                _toolFreePrintZone.ValidateKey = Keys.None;
                _toolFreePrintZone.IsNorthOriented = IsNorthOriented;
                _toolFreePrintZone.PropertyChanged += new PropertyChangedEventHandler(CreateFreePrintingZoneModule_PropertyChanged);
            }
            else
            {
                Tool = new ToolPredefPrintZone(_hostModule.ToolManager);
                _toolPredefPrintZone = (ToolPredefPrintZone)Tool;
                _toolPredefPrintZone.ValidateDblClick = false;
                _toolPredefPrintZone.ValidateKey = Keys.None;

                // Throws if the paper-size list from the service has no entry for the current
                // predefined format. The size is in pixels at 96 dpi; it is converted to
                // millimetres and then divided by 1000, so the tool gets metres. For example, 794
                // px gives about 210 mm, which becomes 0.21 m.
                Size size = _paperSizes[PrintingFormat].Size;
                _toolPredefPrintZone.PaperHeight = Unit.PixToMm(size.Height, 96) / 1000;
                _toolPredefPrintZone.PaperWidth = Unit.PixToMm(size.Width, 96) / 1000;
                _toolPredefPrintZone.Scale = Scale;
                _toolPredefPrintZone.IsNorthOriented = IsNorthOriented;
                _toolPredefPrintZone.PropertyChanged += new PropertyChangedEventHandler(CreatePredefPrintingZoneModule_PropertyChanged);
            }

            _hostModule.ToolManager.Add(Tool);
            Tool.Active = true;

            _hostModule.MainModule.MapMode = MapMode.InputPrinting;

            UpdateProperties();
        }

        /// <summary>
        /// Copies the tool's values into the bound properties. Assigning them raises the Changed
        /// handlers, which write the same value back to the tool; that is harmless as long as the
        /// tool ignores an unchanged value. Changes to State or CurrentZoneOver refresh every hint
        /// and button state.
        /// </summary>
        private void CreatePredefPrintingZoneModule_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Scale":
                    Scale = _toolPredefPrintZone.Scale;
                    break;
                case "IsNorthOriented":
                    IsNorthOriented = _toolPredefPrintZone.IsNorthOriented;
                    break;
                case "Height":
                    ZoneHeight = _toolPredefPrintZone.Height;
                    break;
                case "Width":
                    ZoneWidth = _toolPredefPrintZone.Width;
                    break;
                case "State":
                case "CurrentZoneOver":
                    UpdateProperties();
                    break;
            }
        }

        private void CreateFreePrintingZoneModule_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsNorthOriented":
                    IsNorthOriented = _toolFreePrintZone.IsNorthOriented;
                    break;
                case "Height":
                    ZoneHeight = _toolFreePrintZone.Height;
                    break;
                case "Width":
                    ZoneWidth = _toolFreePrintZone.Width;
                    break;
                case "State":
                case "CurrentZoneOver":
                    UpdateProperties();
                    break;
            }
        }

        /// <summary>
        /// Clones the current geometry so the map engine does not share the tool's live instance.
        /// GetCurrentRef must not be null here; CanValidate is meant to be checked first. A scale
        /// is stored only for predefined formats; a free zone keeps null. The chosen scale, format
        /// and orientation are saved at user level, and the settings cache is reset so the next
        /// read reloads them.
        /// </summary>
        public void Validate(InputPrintingZone.PrintingZoneView current)
        {
            Parallelogram zoneToPrint;

            if (IsFreePrintingZone)
                zoneToPrint = (Parallelogram)_toolFreePrintZone.GetCurrentRef().Clone();
            else
                zoneToPrint = (Parallelogram)_toolPredefPrintZone.GetCurrentRef().Clone();

            _hostModule.PVMapEngine.LoadGeometries(_hostModule.PVMapEngine.ActiveSheetId, _hostModule.AspectDataProvider, _hostModule.ImageDataProvider, new GeoObject(current.MapObjectId, zoneToPrint).Yield().ToList());

            current.PrintingFormat = PrintingFormat;
            current.Scale = PrintingFormat != PredefinedPrintingFormats.FreePrintingZone ? Scale : (double?)null;
            
            var settings = new PrintingZoneSettings()
                               {
                                   Scale = Scale,
                                   PrintingFormat = PrintingFormat,
                                   IsNorthOriented = IsNorthOriented
                               };

            var result = ServiceProviderHelper<ISettingsService>.Instance.SavePrintingZoneSettings(settings, Common.Settings.PVContextLevel.User);
            SettingsManager.ResetSettings();

            CheckBusinessResult(result);
        }

        /// <summary>
        /// Cancels the host's edit before the tool is stopped and the current item is selected
        /// again.
        /// </summary>
        public void Cancel()
        {
            _hostModule.CancelEdit();
            Stop();
            _hostModule.SelectCurrentItem();
        }

        /// <summary>
        /// Both branches dereference the active tool, so this must only be called between Start and
        /// Stop.
        /// </summary>
        internal bool CanValidate()
        {
            if(IsFreePrintingZone)
                return _toolFreePrintZone.IsValid;
            else
                return _toolPredefPrintZone.IsValid;
        }

        /// <summary>
        /// Undoes the last step on whichever tool is active. The button for it is enabled only in
        /// free Edition or predefined Modification.
        /// </summary>
        internal void CancelLastCommandExecute()
        {
            if (IsFreePrintingZone)
                _toolFreePrintZone.Cancel();
            else
                _toolPredefPrintZone.Cancel();
        }

        /// <summary>
        /// Must be called while IsFreePrintingZone still matches the running tool, because it picks
        /// which field to detach by the current format. The handler is unsubscribed before the
        /// field is nulled so the removed tool can no longer push values into this module.
        /// UpdateProperties runs last, with both tool fields possibly null, so every hint and
        /// button falls back to Unassigned or false.
        /// </summary>
        public void Stop()
        {
            if (IsFreePrintingZone)
            {
                _toolFreePrintZone.PropertyChanged -= new PropertyChangedEventHandler(CreateFreePrintingZoneModule_PropertyChanged);
                _toolFreePrintZone = null;
            }
            else
            {
                _toolPredefPrintZone.PropertyChanged -= new PropertyChangedEventHandler(CreatePredefPrintingZoneModule_PropertyChanged);
                _toolPredefPrintZone = null;
            }

            Tool.Active = false;
            _hostModule.ToolManager.Remove(Tool);

            _hostModule.MainModule.MapMode = MapMode.Default;

            UpdateProperties();
        }
    }
}
