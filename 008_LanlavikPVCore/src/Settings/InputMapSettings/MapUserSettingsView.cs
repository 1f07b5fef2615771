/*
 * Exposes the user-level map display options of a MapUserSettings entity as view properties, most
 * of them nullable short flags read and written through GetValue and SetValue. A few computed
 * properties translate stored values for the screen. GridSizeConvert divides and multiplies
 * GridSize by the distance unit of the owning InputMapSettingsModule, the Bool properties turn
 * short flags into booleans, and DisplayVertices folds IsPointVisible and PointKind into one value
 * and splits it back. These computed properties hold no state of their own, so every read
 * recomputes from the stored values.
 */
using Lanlavik.PV.Common.Settings;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using Lanlavik.Data;
using Lanlavik.IC.Core;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Core.Rules;
using Lanlavik.PV.Common.List.Unit;

namespace Lanlavik.PV.Core.Settings.InputMapSettings
{
    public class MapUserSettingsView : SettingsBaseView<MapUserSettings>
    {
        public static readonly EntityInstanceProperty<MapUserSettings, MapUserSettingsView> MapUserSettingsViewInstance
            = new EntityInstanceProperty<MapUserSettings, MapUserSettingsView>();

        #region "Properties"
        /// <summary>
        /// Stored as short? rather than bool; the Bool wrappers further down write 1 for on and 0
        /// for off.
        /// </summary>
        public static readonly EntityValueProperty<MapUserSettings, MapUserSettingsView, short?> IsZoomBarVisibleProperty
            = new EntityValueProperty<MapUserSettings, MapUserSettingsView, short?>("IsZoomBarVisible");
        public short? IsZoomBarVisible
        {
            get { return GetValue(IsZoomBarVisibleProperty); }
            set { SetValue(IsZoomBarVisibleProperty, value); }
        }
        #endregion

        #region "Properties"
        public static readonly EntityValueProperty<MapUserSettings, MapUserSettingsView, short?> IsCompassVisibleProperty
            = new EntityValueProperty<MapUserSettings, MapUserSettingsView, short?>("IsCompassVisible");
        public short? IsCompassVisible
        {
            get { return GetValue(IsCompassVisibleProperty); }
            set { SetValue(IsCompassVisibleProperty, value); }
        }
        #endregion

        #region "Properties"
        public static readonly EntityValueProperty<MapUserSettings, MapUserSettingsView, short?> IsScaleBarVisibleProperty
            = new EntityValueProperty<MapUserSettings, MapUserSettingsView, short?>("IsScaleBarVisible");
        public short? IsScaleBarVisible
        {
            get { return GetValue(IsScaleBarVisibleProperty); }
            set { SetValue(IsScaleBarVisibleProperty, value); }
        }
        #endregion

        #region "Properties"
        public static readonly EntityValueProperty<MapUserSettings, MapUserSettingsView, short?> IsGridVisibleProperty
            = new EntityValueProperty<MapUserSettings, MapUserSettingsView, short?>("IsGridVisible");
        public short? IsGridVisible
        {
            get { return GetValue(IsGridVisibleProperty); }
            set { SetValue(IsGridVisibleProperty, value); }
        }

        /// <summary>
        /// Holds the grid size in stored units; screens edit it through GridSizeConvert, which
        /// converts by the module's distance unit.
        /// </summary>
        public static readonly EntityValueProperty<MapUserSettings, MapUserSettingsView, double?> GridSizeProperty
            = new EntityValueProperty<MapUserSettings, MapUserSettingsView, double?>("GridSize");
        public double? GridSize
        {
            get { return GetValue(GridSizeProperty); }
            set { SetValue(GridSizeProperty, value); }
        }
        #endregion

        /// <summary>
        /// Utilisée sur l'écran car l'on travaille avec des décimales qui sont converties
        /// </summary>
        [DependOn("GridSize")]
        public double GridSizeConvert
        {
            // A null GridSize reads as 0, so writing that 0 back stores 0 and the null is lost.
            // Otherwise the stored value is divided by the unit's Conversion and rounded; for
            // GridSize 3000 and Conversion 1000 the quotient is 3.
            get
            {
                if (!GridSize.HasValue)
                {
                    return 0;
                }
                else
                {
                    // Requires Module to be an InputMapSettingsModule: the as-cast yields null for
                    // any other module, and reading DistanceLookupUnit then throws
                    // NullReferenceException.
                    LookupUnit distanceLookupUnit = (Module as InputMapSettingsModule).DistanceLookupUnit;
                    double gridSizeConvertDouble;
                    gridSizeConvertDouble = GridSize.Value / (Double)distanceLookupUnit.Conversion;
                    return Math.Round(Math.RoundKind.ToEven ,gridSizeConvertDouble ,0);
                }
            }
            // The inverse of the getter without rounding: entering 3 with Conversion 1000 stores
            // 3000, and a fractional entry such as 2.4 stores 2400, which the getter later shows
            // after rounding.
            set
            {
                LookupUnit distanceLookupUnit = (Module as InputMapSettingsModule).DistanceLookupUnit;
                // Conversion is cast to double before multiplying, matching the division in the
                // getter.
                double gridSizeValue = value * (Double)distanceLookupUnit.Conversion;
                GridSize = gridSizeValue;
            }
        }

        #region "Properties"
        public static readonly EntityValueProperty<MapUserSettings, MapUserSettingsView, short?> IsPointVisibleProperty
            = new EntityValueProperty<MapUserSettings, MapUserSettingsView, short?>("IsPointVisible");
        public short? IsPointVisible
        {
            get { return GetValue(IsPointVisibleProperty); }
            set { SetValue(IsPointVisibleProperty, value); }
        }

        public bool IsPointVisibleBool
        {
            get
            {
                // Any stored value other than 0 reads as true, including null, because the lifted
                // comparison null != 0 is true; the setter only ever writes 1 or 0.
                return IsPointVisible != 0;
            }
            set
            {
                if (value)
                {
                    // Writes exactly 1, the only value DisplayVertices treats as visible.
                    IsPointVisible = 1;
                }
                else
                {
                    IsPointVisible = 0;
                }
            }
        }

        /// <summary>
        /// Read together with IsPointVisible by DisplayVertices; changing it alone leaves the point
        /// flag untouched.
        /// </summary>
        public static readonly EntityValueProperty<MapUserSettings, MapUserSettingsView, DisplayPointKind> PointKindProperty
            = new EntityValueProperty<MapUserSettings, MapUserSettingsView, DisplayPointKind>("PointKind");
        public DisplayPointKind PointKind
        {
            get { return GetValue(PointKindProperty); }
            set { SetValue(PointKindProperty, value); }
        }

        [DependOn("IsPointVisible")]
        [DependOn("PointKind")]
        public DisplayVertices DisplayVertices
        {
            get
            {
                // Only exactly 1 counts as visible here, so a stored null or a value such as 2
                // reads as NONE even though IsPointVisibleBool reports true for it.
                if (IsPointVisible == 1)
                {
                    switch (PointKind)
                    {
                        // CIRCLE has no vertex mark of its own and reads as NONE, so assigning the
                        // result back turns points off instead of keeping CIRCLE.
                        case DisplayPointKind.CIRCLE:
                            return DisplayVertices.NONE;
                        case DisplayPointKind.SIMPLE_PLUS:
                            return DisplayVertices.PLUS;
                        case DisplayPointKind.SQUARE:
                            return DisplayVertices.SQUARE;
                        case DisplayPointKind.DOT:
                            return DisplayVertices.DOT;
                        default:
                            return DisplayVertices.NONE;
                    }
                }
                else
                {
                    // When points are hidden, this reads as NONE.
                    return DisplayVertices.NONE;
                }
            }
            // NONE only clears the flag. The other values set PointKind and mark the points as
            // visible. Values that are not listed change nothing.
            set
            {
                switch (value)
                {
                    case DisplayVertices.NONE:
                        // Because PointKind survives here, setting IsPointVisibleBool to true
                        // afterwards brings back the earlier kind in DisplayVertices.
                        IsPointVisible = 0;
                        break;
                    case DisplayVertices.DOT:
                        PointKind = DisplayPointKind.DOT;
                        IsPointVisible = 1;
                        break;
                    case DisplayVertices.PLUS:
                        PointKind = DisplayPointKind.SIMPLE_PLUS;
                        IsPointVisible = 1;
                        break;
                    case DisplayVertices.SQUARE:
                        PointKind = DisplayPointKind.SQUARE;
                        IsPointVisible = 1;
                        break;
                }
            }
        }
        #endregion

        #region "Properties"
        public static readonly EntityValueProperty<MapUserSettings, MapUserSettingsView, short?> IsLabelVisibleProperty
            = new EntityValueProperty<MapUserSettings, MapUserSettingsView, short?>("IsLabelVisible");
        public short? IsLabelVisible
        {
            get { return GetValue(IsLabelVisibleProperty); }
            set { SetValue(IsLabelVisibleProperty, value); }
        }
        public bool IsLabelVisibleBool
        {
            get
            {
                // Same convention as IsPointVisibleBool: null and any non-zero value read as true.
                return IsLabelVisible != 0;
            }
            set
            {
                if (value)
                {
                    IsLabelVisible = 1;
                }
                else
                {
                    IsLabelVisible = 0;
                }
            }
        }

        /// <summary>
        /// LabelKind is stored independently of IsLabelVisible; unlike points, no combined property
        /// ties the two together here.
        /// </summary>
        public static readonly EntityValueProperty<MapUserSettings, MapUserSettingsView, DisplayLabelKind> LabelKindProperty
            = new EntityValueProperty<MapUserSettings, MapUserSettingsView, DisplayLabelKind>("LabelKind");
        public DisplayLabelKind LabelKind
        {
            get { return GetValue(LabelKindProperty); }
            set { SetValue(LabelKindProperty, value); }
        }
        #endregion


        #region "Properties"
        public static readonly EntityValueProperty<MapUserSettings, MapUserSettingsView, LabelGeometriesKind> LabelGeometriesVisibilityProperty
            = new EntityValueProperty<MapUserSettings, MapUserSettingsView, LabelGeometriesKind>("LabelGeometriesVisibility");
        /// <summary>
        /// Like PointKind and LabelKind, this enum-typed value is not nullable.
        /// </summary>
        public LabelGeometriesKind LabelGeometriesVisibility
        {
            get { return GetValue(LabelGeometriesVisibilityProperty); }
            set { SetValue(LabelGeometriesVisibilityProperty, value); }
        }
        #endregion

        #region "Properties"
        /// <summary>
        /// IsTraceVisible, CopyToDestinationSheetActivated and SoftRender are stored as bool?
        /// directly, unlike the short flags above, and have no Bool wrapper.
        /// </summary>
        public static readonly EntityValueProperty<MapUserSettings, MapUserSettingsView, bool?> IsTraceVisibleProperty
            = new EntityValueProperty<MapUserSettings, MapUserSettingsView, bool?>("IsTraceVisible");
        public bool? IsTraceVisible
        {
            get { return GetValue(IsTraceVisibleProperty); }
            set { SetValue(IsTraceVisibleProperty, value); }
        }
        #endregion

        #region "Properties"
        public static readonly EntityValueProperty<MapUserSettings, MapUserSettingsView, DisplayTraceKind> DisplayTraceKindProperty
            = new EntityValueProperty<MapUserSettings, MapUserSettingsView, DisplayTraceKind>("DisplayTraceKind");
        /// <summary>
        /// Stored independently of IsTraceVisible; nothing here combines the two.
        /// </summary>
        public DisplayTraceKind DisplayTraceKind
        {
            get { return GetValue(DisplayTraceKindProperty); }
            set { SetValue(DisplayTraceKindProperty, value); }
        }
        #endregion

        #region "Properties"
        public static readonly EntityValueProperty<MapUserSettings, MapUserSettingsView, bool?> CopyToDestinationSheetActivatedProperty
            = new EntityValueProperty<MapUserSettings, MapUserSettingsView, bool?>("CopyToDestinationSheetActivated");
        public bool? CopyToDestinationSheetActivated
        {
            get { return GetValue(CopyToDestinationSheetActivatedProperty); }
            set { SetValue(CopyToDestinationSheetActivatedProperty, value); }
        }
        #endregion

        #region "Properties"
        public static readonly EntityValueProperty<MapUserSettings, MapUserSettingsView, bool?> SoftRenderProperty
            = new EntityValueProperty<MapUserSettings, MapUserSettingsView, bool?>("SoftRender");
        public bool? SoftRender
        {
            get { return GetValue(SoftRenderProperty); }
            set { SetValue(SoftRenderProperty, value); }
        }
        #endregion

        #region "Properties"
        /// <summary>
        /// This ThirdId belongs to the user-level entity and is separate from the one on
        /// MapDomainSettingsView.
        /// </summary>
        public static readonly EntityValueProperty<MapUserSettings, MapUserSettingsView, Guid> ThirdIdProperty
            = new EntityValueProperty<MapUserSettings, MapUserSettingsView, Guid>("ThirdId");
        public Guid ThirdId
        {
            get { return GetValue(ThirdIdProperty); }
            set { SetValue(ThirdIdProperty, value); }
        }
        #endregion

        public MapUserSettingsView()
        {
        }
    }
}
