/*
 * Wraps the SIE entity as an editable map-object view: each stored field is exposed through a
 * static property descriptor read and written with GetValue/SetValue, and computed properties
 * build on those fields. The geometry type comes from the linked business kind's ObjectKind. That
 * type decides which input (surface or length) can be edited, how the SIE value is weighted by a
 * looked-up coefficient and unit conversion, and how the value is formatted. The linked drawn
 * geometry is fetched through the owning InputSIEModule to report measured length, area and
 * position. SetSurface and SetLength push those measured values into the plan fields, and into the
 * input fields only when the update mode allows it. The validation and FarmId-change handlers are
 * attached once for the whole type in the static constructor and receive the affected view through
 * their event arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Rights;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Map.SIE;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Map;
using Lanlavik.IC.Core;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.List.Unit;
using PlotKind = Lanlavik.PV.Common.Parcels.PlotKindSurfaceUnitType;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Parcels;
using System.Windows.Media;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Common.Parcel;

namespace Lanlavik.PV.Core.Map.SIE.InputSIE
{
    /// <summary>
    // Ceci est la classe SIEView
    /// </summary>
    public class SIEView : EntityViewBase<global::Lanlavik.PV.Common.Map.SIE.SIE>, IMapObjectView
    {
        #region Declarations et Accesseurs

        /// <summary>
        /// Declaration of entity instance property
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<global::Lanlavik.PV.Common.Map.SIE.SIE, SIEView> SIEViewInstance = new global::Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<global::Lanlavik.PV.Common.Map.SIE.SIE, SIEView>();

        /// <summary>
        /// Declaration of Id property
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.SIE.SIE, SIEView, global::System.Guid> IdProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.SIE.SIE, SIEView, global::System.Guid>("Id");

        /// <summary>
        /// Gets the Id property value
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Guid Id
        {
            // Every stored field follows this pattern: the getter reads through the shared static
            // descriptor, so the value lives in the view's property store rather than in a backing
            // field of this class.
            get
            {
                return this.GetValue<global::System.Guid>(IdProperty);
            }
            // Writes also go through the descriptor, which is what lets handlers attached to a
            // descriptor, such as the one on FarmIdProperty, react to the change.
            set
            {
                this.SetValue<global::System.Guid>(IdProperty, value);
            }
        }

        /// <summary>
        /// Declaration of MapObjectId property
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.SIE.SIE, SIEView, global::System.Guid> MapObjectIdProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.SIE.SIE, SIEView, global::System.Guid>("MapObjectId");

        /// <summary>
        /// Gets the MapObjectId property value
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Guid MapObjectId
        {
            get
            {
                return this.GetValue<global::System.Guid>(MapObjectIdProperty);
            }
            set
            {
                this.SetValue<global::System.Guid>(MapObjectIdProperty, value);
            }
        }

        /// <summary>
        /// Declaration of ObjectBusinessKindId property
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.SIE.SIE, SIEView, global::System.Guid> ObjectBusinessKindIdProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.SIE.SIE, SIEView, global::System.Guid>("ObjectBusinessKindId");

        /// <summary>
        /// Gets the ObjectBusinessKindId property value
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Guid ObjectBusinessKindId
        {
            get
            {
                return this.GetValue<global::System.Guid>(ObjectBusinessKindIdProperty);
            }
            set
            {
                this.SetValue<global::System.Guid>(ObjectBusinessKindIdProperty, value);
            }
        }

        /// <summary>
        /// Declaration of Name property
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.SIE.SIE, SIEView, global::System.String> NameProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.SIE.SIE, SIEView, global::System.String>("Name");

        /// <summary>
        /// Gets the Name property value
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.String Name
        {
            get
            {
                return this.GetValue<global::System.String>(NameProperty);
            }
            set
            {
                this.SetValue<global::System.String>(NameProperty, value);
            }
        }

        /// <summary>
        /// Declaration of Comment property
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.SIE.SIE, SIEView, global::System.String> CommentProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.SIE.SIE, SIEView, global::System.String>("Comment");

        /// <summary>
        /// Gets the Comment property value
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.String Comment
        {
            get
            {
                return this.GetValue<global::System.String>(CommentProperty);
            }
            set
            {
                this.SetValue<global::System.String>(CommentProperty, value);
            }
        }

        /// <summary>
        /// Declaration of FarmId property
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.SIE.SIE, SIEView, global::System.Guid> FarmIdProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.SIE.SIE, SIEView, global::System.Guid>("FarmId");

        /// <summary>
        /// Gets the FarmId property value
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Guid FarmId
        {
            get
            {
                return this.GetValue<global::System.Guid>(FarmIdProperty);
            }
            // Writing a new farm here is followed by FarmIdProperty_Changed, hooked in the static
            // constructor, which clears IsletId on the same view.
            set
            {
                this.SetValue<global::System.Guid>(FarmIdProperty, value);
            }
        }

        /// <summary>
        /// Declaration of MapEditer property
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.SIE.SIE, SIEView, global::System.Nullable<bool>> MapEditerProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.SIE.SIE, SIEView, global::System.Nullable<bool>>("MapEditer");

        /// <summary>
        /// Gets the MapEditer property value
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<bool> MapEditer
        {
            get
            {
                return this.GetValue<global::System.Nullable<bool>>(MapEditerProperty);
            }
            set
            {
                this.SetValue<global::System.Nullable<bool>>(MapEditerProperty, value);
            }
        }

        /// <summary>
        /// Declaration of HarvestYearId property
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.SIE.SIE, SIEView, global::System.Guid> HarvestYearIdProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.SIE.SIE, SIEView, global::System.Guid>("HarvestYearId");

        /// <summary>
        /// Gets the HarvestYearId property value
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Guid HarvestYearId
        {
            get
            {
                return this.GetValue<global::System.Guid>(HarvestYearIdProperty);
            }
            set
            {
                this.SetValue<global::System.Guid>(HarvestYearIdProperty, value);
            }
        }

        /// <summary>
        /// Declaration of SIEKindId property
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.SIE.SIE, SIEView, global::System.Nullable<int>> SIEKindIdProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.SIE.SIE, SIEView, global::System.Nullable<int>>("SIEKindId");

        /// <summary>
        /// Gets the SIEKindId property value
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<int> SIEKindId
        {
            // When this is null, ComputeSIEValue skips the lookup entirely and returns 0, so
            // SIEValue and SurfaceForLegend read as 0.
            get
            {
                return this.GetValue<global::System.Nullable<int>>(SIEKindIdProperty);
            }
            set
            {
                this.SetValue<global::System.Nullable<int>>(SIEKindIdProperty, value);
            }
        }

        /// <summary>
        /// Declaration of IAEKindId property
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.SIE.SIE, SIEView, global::System.Nullable<int>> IAEKindIdProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.SIE.SIE, SIEView, global::System.Nullable<int>>("IAEKindId");

        /// <summary>
        /// Gets the IAEKindId property value
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<int> IAEKindId
        {
            // Besides gating ComputeIAEValue (null gives 0) and IsIAEPolygon (null gives false),
            // the raw integer value here selects the formula branch in ComputeIAEValue.
            get
            {
                return this.GetValue<global::System.Nullable<int>>(IAEKindIdProperty);
            }
            set
            {
                this.SetValue<global::System.Nullable<int>>(IAEKindIdProperty, value);
            }
        }

        /// <summary>
        /// Declaration of IsletId property
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.SIE.SIE, SIEView, global::System.Nullable<global::System.Guid>> IsletIdProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.SIE.SIE, SIEView, global::System.Nullable<global::System.Guid>>("IsletId");

        /// <summary>
        /// Gets the IsletId property value
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<global::System.Guid> IsletId
        {
            // Nullable so that it can be reset; FarmIdProperty_Changed sets it to null whenever
            // the farm changes.
            get
            {
                return this.GetValue<global::System.Nullable<global::System.Guid>>(IsletIdProperty);
            }
            set
            {
                this.SetValue<global::System.Nullable<global::System.Guid>>(IsletIdProperty, value);
            }
        }

        /// <summary>
        /// Declaration of InputSurface property
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.SIE.SIE, SIEView, global::System.Nullable<decimal>> InputSurfaceProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.SIE.SIE, SIEView, global::System.Nullable<decimal>>("InputSurface");

        /// <summary>
        /// Gets the InputSurface property value
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<decimal> InputSurface
        {
            // For polygon kinds with a found SIE kind, ComputeSIEValue reads .Value, so this must
            // be set before SIEValue is read; the IAE formulas for kinds 10 and 16 instead treat
            // null as 0.
            get
            {
                return this.GetValue<global::System.Nullable<decimal>>(InputSurfaceProperty);
            }
            set
            {
                this.SetValue<global::System.Nullable<decimal>>(InputSurfaceProperty, value);
            }
        }

        /// <summary>
        /// Declaration of InputLength property
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.SIE.SIE, SIEView, global::System.Nullable<decimal>> InputLengthProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.SIE.SIE, SIEView, global::System.Nullable<decimal>>("InputLength");

        /// <summary>
        /// Gets the InputLength property value
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<decimal> InputLength
        {
            // For polyline kinds ComputeSIEValue reads .Value and so needs a value; the default
            // IAE branch uses GetValueOrDefault, so null counts as 0 there.
            get
            {
                return this.GetValue<global::System.Nullable<decimal>>(InputLengthProperty);
            }
            set
            {
                this.SetValue<global::System.Nullable<decimal>>(InputLengthProperty, value);
            }
        }

        /// <summary>
        /// Declaration of PlanSurface property
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.SIE.SIE, SIEView, global::System.Nullable<decimal>> PlanSurfaceProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.SIE.SIE, SIEView, global::System.Nullable<decimal>>("PlanSurface");

        /// <summary>
        /// Gets the PlanSurface property value
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<decimal> PlanSurface
        {
            // Always overwritten by SetSurface with the measured value; it is the reference
            // InputSurface is compared against to decide whether UpdateIfEqual may also change
            // InputSurface.
            get
            {
                return this.GetValue<global::System.Nullable<decimal>>(PlanSurfaceProperty);
            }
            set
            {
                this.SetValue<global::System.Nullable<decimal>>(PlanSurfaceProperty, value);
            }
        }

        /// <summary>
        /// Declaration of PlanLength property
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.SIE.SIE, SIEView, global::System.Nullable<decimal>> PlanLengthProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.SIE.SIE, SIEView, global::System.Nullable<decimal>>("PlanLength");

        /// <summary>
        /// Gets the PlanLength property value
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<decimal> PlanLength
        {
            // The length counterpart of PlanSurface: always overwritten by SetLength and compared
            // against InputLength when SetLength runs with UpdateIfEqual.
            get
            {
                return this.GetValue<global::System.Nullable<decimal>>(PlanLengthProperty);
            }
            set
            {
                this.SetValue<global::System.Nullable<decimal>>(PlanLengthProperty, value);
            }
        }

        /// <summary>
        /// Declaration of OnSTA property
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.SIE.SIE, SIEView, global::System.Nullable<bool>> OnSTAProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Map.SIE.SIE, SIEView, global::System.Nullable<bool>>("OnSTA");

        /// <summary>
        /// Gets the OnSTA property value
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<bool> OnSTA
        {
            get
            {
                return this.GetValue<global::System.Nullable<bool>>(OnSTAProperty);
            }
            set
            {
                this.SetValue<global::System.Nullable<bool>>(OnSTAProperty, value);
            }
        }

        #endregion

        #region Constructeurs et évènements

        /// <summary>
        /// Runs once per type, so each handler is attached once and shared by all views; both
        /// handlers are static and reach the concerned view through e.EntityView.
        /// </summary>
        static SIEView()
        {
            SIEViewInstance.Validating += SIEViewInstance_Validating;
            FarmIdProperty.Changed += FarmIdProperty_Changed;
        }

        /// <summary>
        /// IsVisibleInMaster is an auto-property whose default would be false, so every new view
        /// starts out shown in the master.
        /// </summary>
        public SIEView()
        {
            IsVisibleInMaster = true;
        }

        /// <summary>
        /// Because the handler is static, it must take the view from e.EntityView; assigning null
        /// goes through IsletIdProperty like any other write.
        /// </summary>
        private static void FarmIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<global::Lanlavik.PV.Common.Map.SIE.SIE, SIEView, Guid> e)
        {
            // Changer d'exploitation réinitialise l'îlot
            e.EntityView.IsletId = null;
        }

        /// <summary>
        /// Hands the entity being edited and its business kind to SIERule.CheckSIE together with
        /// e.BusinessResult, so the rule's outcome is recorded on the validation event and not
        /// returned here.
        /// </summary>
        private static void SIEViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<global::Lanlavik.PV.Common.Map.SIE.SIE, SIEView> e)
        {
            SIERule.CheckSIE(e.EntityView.UpdatingEntity, e.EntityView.ObjectBusinessKind, e.BusinessResult);
        }

        #endregion

        #region Computed properties

        /// <summary>
        /// Gets the area rights
        /// </summary>
        [DependOn("SIEKindId")]
        public RightType AreaRightType
        {
            // Evaluated through GetGeometryType, so any ObjectKind that method does not list
            // throws here as well instead of returning None.
            get
            {
                // Dans le cas d'une SIE de type polygone, la saisie de la surface doit être autorisée en modification
                if (GetGeometryType() == GeometryType.Polygon)
                    return RightType.Update;
                else
                    return RightType.None;
            }
        }

        /// <summary>
        /// Gets the Length Rights
        /// </summary>
        [DependOn("SIEKindId")]
        public RightType LengthRightType
        {
            // Mirror of AreaRightType: only polyline kinds open length input for update, polygon
            // and point kinds get None.
            get
            {
                // Dans le cas d'une SIE de type polyligne, la saisie de la longueur doit être autorisée en modification
                if (GetGeometryType() == GeometryType.Polyline)
                    return RightType.Update;
                else
                    return RightType.None;
            }
        }

        /// <summary>
        /// Gets the unit settings.
        /// </summary>
        /// <value>The unit settings.</value>
        public static UnitSettings UnitSettings
        {
            // Fetched from SettingsManager on every read, not cached, so a change of unit settings
            // is picked up by the next format or computation.
            get { return SettingsManager.GetSettings<UnitSettings>(); }
        }
        #endregion

        #region Métier
        /// <summary>
        /// Maps the business kind's ObjectKind to a geometry type: two kinds give Polygon, fifteen
        /// give Polyline and SIE_PONCTUEL gives Point. AreaRightType, LengthRightType, SIEFormat
        /// and ComputeSIEValue all branch on this result.
        /// </summary>
        public GeometryType GetGeometryType()
        {
            switch (ObjectBusinessKind.ObjectKind)
            {
                case ObjectKind.SIE_SURFACE:
                case ObjectKind.IAE_CANAL_HABITE:// Canal habité
                    return GeometryType.Polygon;
                case ObjectKind.IAE_BANDE_ENHERBEE:// Bande enherbée
                case ObjectKind.IAE_STRUVE:// Struve
                case ObjectKind.IAE_HAIE:// Haie
                case ObjectKind.IAE_BANDE_ENHERBEE_ESPACEDEBROUSSAILLE:// Bande enherbée espace debroussaillé
                case ObjectKind.IAE_BANDE_ENHERBEE_OBLIGATOIRE:// Bande enherbée obligatoire
                case ObjectKind.IAE_BANDE_ENHERBEE_VOLONTAIRE_MILIEUX_SURFIQUES:// Bande enherbée volontaire milieux sufiques
                case ObjectKind.IAE_MENAGE_AGRONOMIQUE:
                case ObjectKind.IAE_BANQUETTE_VEGETALISEE:
                case ObjectKind.SIE_LINEAIRE:
                case ObjectKind.IAE_STAGE_GRADUE:
                case ObjectKind.IAE_DESSERTE_ZONE_HUMIDE:
                case ObjectKind.IAE_BASSIN_PIEGE_A_POLLUANT:
                case ObjectKind.IAE_CULTURE_BOISEMENT_CIRCULAIRE:
                case ObjectKind.IAE_FOSSE:
                    return GeometryType.Polyline;
                case ObjectKind.SIE_PONCTUEL:
                    return GeometryType.Point;
                // Any ObjectKind not listed above ends here, so adding a new kind means adding it
                // to one of these groups or every caller above will throw.
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Gets the SIE value
        /// </summary>
        [DependOn("InputSurface")]
        [DependOn("InputLength")]
        public decimal SIEValue
        {
            // Computed on every read, with no caching, so each access repeats the kind and unit
            // lookups inside ComputeSIEValue.
            get
            {
                return ComputeSIEValue();
            }
        }

        public string SIEFormat
        {
            get
            {
                // The .NET custom format "#0.000" always shows at least one integer digit and
                // exactly three decimals, so 1.5 displays as "1.500".
                if (GetGeometryType() == GeometryType.Point)
                    return "#0.000";

                // Non-point kinds use the surface format of the Cultural plot kind; if
                // UnitSettings is null an empty format string is returned.
                return (UnitSettings != null) ? ParcelRule.SurfaceFormat(UnitSettings, PlotKindSurfaceUnitType.Cultural) : String.Empty;
            }
        }

        /// <summary>
        /// Gets the IAE value
        /// </summary>
        [DependOn("InputSurface")]
        [DependOn("InputLength")]
        [DependOn("IAEKindId")]
        public decimal IAEValue
        {
            get
            {
                return ComputeIAEValue();
            }
        }

        public bool IsIAEPolygon
        {
            // True only when three conditions hold: IAEKindId has a value, the IAE kind lookup
            // finds an entity, and that kind's unit has UnitKinds.Decimal. A missing id or a kind
            // that is not found both give false.
            get
            {
                LookupIAEKind ak = null;
                if (this.IAEKindId.HasValue)
                    ak = Module.InstanceFor<LookupIAEKindDataProvider>(LookupIAEKindDataProvider.Description).GetEntity(this.IAEKindId.Value);
                if (ak != null)
                {
                    LookupUnit unitCoef = Module.InstanceFor<Lanlavik.PV.Core.List.Unit.LookupUnitDataProvider>(Lanlavik.PV.Core.List.Unit.LookupUnitDataProvider.ApplicationDescription).GetEntity(ak.UnitId);
                    // The unit comes from the IAE kind's UnitId, not from the Cultural surface
                    // unit used elsewhere in this view.
                    if (unitCoef.UnitKinds == Lanlavik.PV.Common.List.Unit.UnitKinds.Decimal)
                        return true;

                    return false;
                }
                return false;
            }
        }


        #region Set de Surface ou Longueur SIE



        /// <summary>
        /// Returns 0 unless SIEKindId is set and its kind is found. Polygons multiply the
        /// coefficient by InputSurface. Polylines and points convert through the Cultural surface
        /// unit, and when that unit is not found the result is also 0.
        /// </summary>
        public decimal ComputeSIEValue()
        {
            decimal value = 0;

            // The result stays at its initial 0 when no SIE kind is chosen.
            if (SIEKindId.HasValue)
            {
                //Get SIE coefficient
                LookupSIEKind sk = null;
                sk = Module.InstanceFor<Lanlavik.PV.Core.Parcels.Plot.LookupSIEKindDataProvider>(LookupSIEKindDataProvider.Description).GetEntity(SIEKindId.Value);
                if (sk != null)
                {
                    // A polygon uses no unit conversion: with coefficient 0.5 and InputSurface 2,
                    // the value is 0.5 × 2 = 1.
                    if (GetGeometryType() == GeometryType.Polygon)
                        value = sk.Coefficient * InputSurface.Value;
                    else
                    {
                        // First throws InvalidOperationException when the settings hold no
                        // Cultural entry, so that entry is a precondition for the polyline and
                        // point branches.
                        Guid id = SettingsManager.GetSettings<UnitSettings>().PlotKindSurfaceUnitCollection.First(unit => (unit.PlotKindId == (int)PlotKind.Cultural)).UnitId;
                        LookupUnit unit = null;
                        if (!GuidHelper.IsNullOrEmpty(id))
                            unit = Module.InstanceFor<Lanlavik.PV.Core.List.Unit.LookupUnitDataProvider>(Lanlavik.PV.Core.List.Unit.LookupUnitDataProvider.ApplicationDescription).GetEntity(id);

                        if (unit != null)
                        {
                            // Polyline example: coefficient 0.01, InputLength 100 and unit
                            // Conversion 10000 give 0.01 × 100 × 10000 / 10000 = 1. A point drops
                            // the length factor, so coefficient 20 with Conversion 10000 gives 20.
                            if (GetGeometryType() == GeometryType.Polyline)
                                value = sk.Coefficient * InputLength.Value * 10000 /*Convert to m²*/ / unit.Conversion;
                            else if (GetGeometryType() == GeometryType.Point)
                                value = sk.Coefficient * 10000 /*Convert to m²*/ / unit.Conversion;
                            else// Not implemented
                                value = 0;
                        }
                        else
                            value = 0;
                    }
                }
            }



            return value;
        }



        /// <summary>
        /// Gets the IAE value
        /// </summary>
        public decimal ComputeIAEValue()
        {
            // Unlike ComputeSIEValue, this method resolves the Cultural unit for every branch,
            // including kinds 10 and 16, which do not use it.
            decimal value = 0;

            // Without an IAE kind there is nothing to weight, so it returns 0 before any lookup or
            // settings access.
            if (!IAEKindId.HasValue)
                return 0;

            //Get IAE coefficient
            LookupIAEKind ak = Module.InstanceFor<LookupIAEKindDataProvider>(LookupIAEKindDataProvider.Description).GetEntity(IAEKindId.Value);

            // The same Cultural-unit lookup as in ComputeSIEValue; First throws
            // InvalidOperationException if that entry is missing.
            Guid id = SettingsManager.GetSettings<UnitSettings>().PlotKindSurfaceUnitCollection.First(unit => (unit.PlotKindId == (int)PlotKind.Cultural)).UnitId;
            LookupUnit unitSurface = Module.InstanceFor<Lanlavik.PV.Core.List.Unit.LookupUnitDataProvider>(Lanlavik.PV.Core.List.Unit.LookupUnitDataProvider.ApplicationDescription).GetEntity(id);

            // Branches on the raw kind id. Ids other than 3, 11, 10 and 16 fall to the default
            // length-based formula.
            switch (IAEKindId.Value)
            {
                case 3:// Arbre
                    // The value does not depend on any input: coefficient 5 with Conversion 10000
                    // gives 5 × 10000 / 10000 = 5.
                    value = ak.Coefficient * 10000 /* Convert to m² */ / unitSurface.Conversion;
                    break;
                case 11:// Haie multiple en zone casiers / Surface NP
                    // Multiplies by Length, the measured length of the drawn geometry via
                    // GetGeoObjectRef, rather than by InputLength; with no geometry found, Length
                    // is 0 and so is the result.
                    value = ak.Coefficient * 10000 /* Convert to m² */ * Length / unitSurface.Conversion;//Convert to m²
                    break;
                case 10:// Mosaique
                case 16:// dessertes hydrauliques 
                    // Surface-based kinds take InputSurface as it is, with no unit conversion; a
                    // null InputSurface counts as 0.
                    value = ak.Coefficient * InputSurface.GetValueOrDefault();
                    break;
                default:
                    // Example: coefficient 0.1, InputLength 30 and Conversion 10000 give 0.1 ×
                    // 10000 × 30 / 10000 = 3; a null InputLength gives 0.
                    value = ak.Coefficient * 10000 /* Convert to m² */ * InputLength.GetValueOrDefault() / unitSurface.Conversion;//Convert to m²
                    break;
            }

            return value;
        }


        #endregion

        #endregion

        #region Actions

        /// <summary>
        /// Compares InputSurface and PlanSurface after rounding both to the Cultural unit's
        /// DecimalNumber. It reads .Value on both, so each must be set; SetSurface checks HasValue
        /// before calling it.
        /// </summary>
        public bool IsPlanSurfaceEqualSurface()
        {
            int digits = SettingsManager.GetSettings<UnitSettings>().PlotKindSurfaceUnitCollection.First(unit => (unit.PlotKindId == (int)PlotKind.Cultural)).DecimalNumber;
            // decimal.Round defaults to banker's rounding, so with 2 digits 1.225 becomes 1.22 and
            // 1.235 becomes 1.24; with 2 digits 1.234 and 1.2349 both round to 1.23 and count as
            // equal.
            decimal surface = decimal.Round(InputSurface.Value, digits);
            decimal planSurface = decimal.Round(PlanSurface.Value, digits);
            return (surface == planSurface);
        }


        /// <summary>
        /// Length twin of IsPlanSurfaceEqualSurface. It uses the same Cultural-unit digit count and
        /// the same requirement that both InputLength and PlanLength hold values.
        /// </summary>
        public bool IsPlanLengthEqualLength()
        {
            int digits = SettingsManager.GetSettings<UnitSettings>().PlotKindSurfaceUnitCollection.First(unit => (unit.PlotKindId == (int)PlotKind.Cultural)).DecimalNumber;
            decimal length = decimal.Round(InputLength.Value, digits);
            decimal planLength = decimal.Round(PlanLength.Value, digits);
            return (length == planLength);
        }


        /// <summary>
        /// Casts Module to InputSIEModule, so this view must be hosted by that module type. It
        /// looks up the geometry by the module's current sheet id and this view's MapObjectId, and
        /// returns null when none is found.
        /// </summary>
        private GeoObject GetGeoObjectRef()
        {
            InputSIEModule mod = (InputSIEModule)Module;
            return mod.ToolManager.IO.GetGeometryRef(mod.MapCategorySheetView.SheetId, MapObjectId);
        }

        /// <summary>
        /// Converts the double from AreaD to decimal; when no geometry is linked this is 0.
        /// </summary>
        public decimal Area
        {
            get
            {
                return (decimal)AreaD;
            }
        }
        /// <summary>
        /// Re-fetches the geometry on each read and falls back to 0 when MapObjectId has no
        /// geometry on the current sheet.
        /// </summary>
        public double LengthD
        {
            get
            {
                GeoObject geoObj = GetGeoObjectRef();
                if (geoObj != null)
                    return geoObj.Geometry.Length();
                return 0;
            }
        }
        /// <summary>
        /// Same lookup and 0 fallback as LengthD, using the geometry's area instead of its length.
        /// </summary>
        public double AreaD
        {
            get
            {
                GeoObject geoObj = GetGeoObjectRef();
                if (geoObj != null)
                    return geoObj.Geometry.Area();
                return 0;
            }
        }
        /// <summary>
        /// Returns an empty Point2d when there is no geometry or the geometry is not a point, so
        /// line and polygon kinds never report a position.
        /// </summary>
        public IC.Common.Point2d Position
        {
            get
            {
                GeoObject geoObj = GetGeoObjectRef();
                if (geoObj == null)
                    return new IC.Common.Point2d();
                GeometryBase geom = geoObj.Geometry;
                Point point = geom as Point;
                if (point == null)
                    return new IC.Common.Point2d();
                // The point is reprojected from its own SrsId to EPSG:4326 (WGS 84
                // longitude/latitude). The cache is created and disposed within each read, so
                // nothing is kept between calls.
                using (IC.Projections.TransformationCache projTransCache = new IC.Projections.TransformationCache())
                {
                    return projTransCache.Get(geom.SrsId, "EPSG:4326").Forward(point.Position);
                }
            }
        }

        /// <summary>
        /// Reads and writes the underlying entity's MapObjectId directly, not through
        /// MapObjectIdProperty as the MapObjectId property does.
        /// </summary>
        public Guid MapObjectIdOnEntity
        {
            get
            {
                return Entity.MapObjectId;
            }
            set
            {
                Entity.MapObjectId = value;
            }
        }

        /// <summary>
        /// PlanSurface is always set to the measured value. With UpdateAlways, InputSurface is set
        /// as well. With UpdateIfEqual, InputSurface follows only if it still matched the previous
        /// PlanSurface: input 1.50, plan 1.50, new 1.70 updates both, while input 1.60 keeps 1.60.
        /// Any other mode changes only the plan. The comparison must run before PlanSurface is
        /// overwritten. surface must not be null, because .Value is read unconditionally.
        /// </summary>
        public void SetSurface(double? surface, UpdateInputMode updateMode)
        {
            // Opens an edit when none is in progress, so the writes below belong to an edit
            // session even when the caller did not start one.
            if (!IsEditing)
                BeginEdit();
            // Alimenter de la valeur du calque uniquement si les conditions le permettent
            if (updateMode == UpdateInputMode.UpdateAlways || (updateMode == UpdateInputMode.UpdateIfEqual && InputSurface.HasValue && PlanSurface.HasValue && IsPlanSurfaceEqualSurface()))
                InputSurface = (decimal)surface.Value;
            // Alimenter toujours le plan de surface
            PlanSurface = (decimal)surface.Value;
        }

        /// <summary>
        /// Same rules as SetSurface, applied to InputLength and PlanLength: the plan always takes
        /// the measured length, and the input follows only with UpdateAlways, or with UpdateIfEqual
        /// when it still matched the previous plan after rounding. length must not be null.
        /// </summary>
        public void SetLength(double? length, UpdateInputMode updateMode)
        {
            if (!IsEditing)
                BeginEdit();
            // Alimenter de la valeur du calque uniquement si les conditions le permettent
            if (updateMode == UpdateInputMode.UpdateAlways || (updateMode == UpdateInputMode.UpdateIfEqual && InputLength.HasValue && PlanLength.HasValue && IsPlanLengthEqualLength()))
                InputLength = (decimal)length.Value;
            // Alimenter toujours le plan de la longueur
            PlanLength = (decimal)length.Value;
        }

        #endregion
        #region Proprietés d'interface de la vue ...

        /// <summary>
        /// The title is the business kind's name, or an empty string when ObjectBusinessKindId
        /// matches no known kind.
        /// </summary>
        [DependOn("ObjectBusinessKindId")]
        public string TitleImage
        {
            get
            {
                return LabelObjectKind;
            }
        }

        /// <summary>
        /// The status bar shows the entity's Name unchanged, so a null name gives a null label.
        /// </summary>
        [DependOn("Name")]
        public string StatusBarLabel
        {
            get
            {
                return Name;
            }
        }

        /// <summary>
        /// Always reports false; the setter discards any value, so this view can never be put into
        /// the traced state.
        /// </summary>
        public bool IsTrace
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        /// <summary>
        /// Starts as true from the instance constructor; no logic in this class reads or changes it
        /// afterwards.
        /// </summary>
        public bool IsVisibleInMaster { get; set; }
        /// <summary>
        /// The legend shows the weighted SIE value, not the measured Area, so it is 0 whenever no
        /// SIE kind is chosen.
        /// </summary>
        public decimal SurfaceForLegend
        {
            get
            {
                return SIEValue;
            }
        }


        /// <summary>
        /// Decimal form of the measured geometry length; the IAE formula for kind 11 reads it.
        /// </summary>
        public decimal Length
        {
            get
            {
                return (decimal)LengthD;
            }
        }

        /// <summary>
        /// Looks the kind up by ObjectBusinessKindId in the provider's content on every read;
        /// GetGeometryType and the validation handler rely on this lookup.
        /// </summary>
        [DependOn("ObjectBusinessKindId")]
        public ObjectBusinessKind ObjectBusinessKind
        {
            get
            {
                ObjectBusinessKind objectBusinessKind = null;
                ObjectBusinessKindDataProvider dataProvider = Module.InstanceFor<ObjectBusinessKindDataProvider>(
                    ObjectBusinessKindDataProvider.Description);
                // TryGetValue leaves objectBusinessKind null when the id is unknown, so callers
                // may receive null.
                dataProvider.Content.TryGetValue(ObjectBusinessKindId, out objectBusinessKind);
                return objectBusinessKind;
            }
        }

        /// <summary>
        /// Performs the same lookup as ObjectBusinessKind, but turns a missing kind into an empty
        /// string instead of null.
        /// </summary>
        [DependOn("ObjectBusinessKindId")]
        public String LabelObjectKind
        {
            get
            {
                ObjectBusinessKind objectBusinessKind = null;
                ObjectBusinessKindDataProvider dataProvider = Module.InstanceFor<ObjectBusinessKindDataProvider>(
                    ObjectBusinessKindDataProvider.Description);
                dataProvider.Content.TryGetValue(ObjectBusinessKindId, out objectBusinessKind);
                return objectBusinessKind != null ? objectBusinessKind.Name : string.Empty;
            }
        }

        /// <summary>
        /// A plain flag with no logic in this class; nothing here reads or sets it.
        /// </summary>
        public bool IsCancelableSelected { get; set; }

        #endregion
    }
}
