/*
 * Adapts an excluded area entity for display on the map and in the grid. Length and area are read
 * from the map geometry, found by the area's map object id on the sheet that the module currently
 * has selected. Plot, farm and business-kind labels come from lookup providers held by the owning
 * InputExcludedZntAreaModule. Computed values are not stored in the view, so each read repeats its
 * lookup, and length or surface cannot be set by hand.
 */
namespace Lanlavik.PV.Core.Map.Znt
{
    using Lanlavik.IC.Core;
    using Lanlavik.PV.Common.Map.Config.Sheet;
    using Lanlavik.PV.Common.Map.Znt;
    using Lanlavik.PV.Core.Map.UIMapForm;
    using Lanlavik.PV.Core.Map.Spreading;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using System;
    using Lanlavik.IC.Common;
    using Lanlavik.PV.Common.Parcels.Plot;
    using Lanlavik.PV.Core.Parcels.Plot;
    using Lanlavik.PV.Core.List.Unit;

    public partial class ExcludedZntAreaView : EntityViewBase<ExcludedZntArea>, IMapObjectView
    {
        /// <summary>
		/// Initialise une nouvelle instance de <see cref="Lanlavik.PV.Core.Map.Znt.ExcludedZntAreaView"/>.
		/// </summary>
		public ExcludedZntAreaView()
        {
            // Defaults to true, so a newly created view is shown in the grid until something sets
            // it to false.
            IsVisibleInMaster = true;
        }

        /// <summary>
        /// Indique si la zone est visible dans le tableau.
        /// </summary>
        public bool IsVisibleInMaster { get; set; }

        /// <summary>
        /// Reads and writes the wrapped entity's field directly rather than going through
        /// GetValue/SetValue.
        /// </summary>
        public Guid MapObjectIdOnEntity
        {
            get
            {
                return this.Entity.MapObjectId;
            }
            set
            {
                this.Entity.MapObjectId = value;
            }
        }

        public string TitleImage
        {
            get { return this.PlotName; }
        }

        public string StatusBarLabel
        {
            get { return LabelObjectKind; }
        }

        /// <summary>
        /// Always reports false, and the setter ignores every value it is given.
        /// </summary>
        public bool IsTrace
        {
            get { return false; }
            set { }
        }

        public decimal SurfaceForLegend
        {
            get
            {
                // Returns 0 when there is no unit or its conversion is 0, which avoids a division
                // by zero. For example, an area of 25000 with a conversion of 10000 gives 2.5. The
                // cast throws if the module is of another type.
                if (((InputExcludedZntAreaModule)(this.Module)).SurfaceLookupUnit != null && ((InputExcludedZntAreaModule)(this.Module)).SurfaceLookupUnit.Conversion != 0)
                {
                    return (Area / ((InputExcludedZntAreaModule)(this.Module)).SurfaceLookupUnit.Conversion);
                }
                return 0.0M;
            }
        }

        public decimal Length
        {
            get { return (decimal)LengthD; }
        }

        public decimal Area
        {
            get { return (decimal)AreaD; }
        }

        public double LengthD
        {
            get
            {
                GeometryRef geo = GetGeoObjectRef();
                // Returns 0 when the sheet lookup yields no geometry reference. Area, Length and
                // SurfaceForLegend all build on these values.
                return geo != null ? geo.Geometry.Length() : 0;
            }
        }

        public double AreaD
        {
            get
            {
                GeometryRef geo = GetGeoObjectRef();
                return geo != null ? geo.Geometry.Area() : 0;
            }
        }

        public ObjectBusinessKind ObjectBusinessKind
        {
            get { return GetObjectBusinessKind(); }
        }

        public string LabelObjectKind
        {
            get { return GetObjectBusinessKind().Name; }
        }

        private ObjectBusinessKind GetObjectBusinessKind()
        {
            // Indexes the provider's Content by ObjectBusinessKindId. Both ObjectBusinessKind and
            // LabelObjectKind call this, so each read repeats the lookup.
            return Module.InstanceFor<ObjectBusinessKindDataProvider>(ObjectBusinessKindDataProvider.Description).Content[this.ObjectBusinessKindId];
        }

        /// <summary>
        /// Indique si la zone est sélectionnée lors d'une deselection d'objet.
        /// </summary>
        public bool IsCancelableSelected { get; set; }

        /// <summary>
        /// Récupère l'objet géométrique associé à la zone courante.
        /// </summary>
        /// <returns>Objet <see cref="GeometryRef"/>.</returns>
        private GeometryRef GetGeoObjectRef()
        {
            InputExcludedZntAreaModule module = (InputExcludedZntAreaModule)this.Module;
            // The result depends on which sheet MapCategorySheetView points at, so changing the
            // selected sheet changes the geometry found.
            return module.MapEngine.Content.Map.Sheets.Get(module.MapCategorySheetView.SheetId).Get(this.MapObjectId);
        }

        /// <summary>
        /// Récupère le plot associé à la zone courante.
        /// </summary>
        /// <returns>Objet <see cref="LookupPlot"/>.</returns>
        private LookupPlot GetPlot()
        {
            // PlotName, FarmName and TitleImage all pass through here and call GetEntity with
            // PlotId on every access.
            return this.Module.InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description).GetEntity(this.PlotId);
        }

        /// <summary>
        /// Récupèrer l'exploitation associée au plot.
        /// </summary>
        public string FarmName { get { return this.GetPlot().FarmName; } }

        /// <summary>
        /// Récupèrer le nom du plot associé à la zone.
        /// </summary>
        public string PlotName { get { return this.GetPlot().Name; } }

        public void SetLength(double? length, UpdateInputMode updateMode)
        {
            // Length and surface come only from the geometry, so direct entry is rejected.
            throw new NotSupportedException();
        }

        public void SetSurface(double? surface, UpdateInputMode updateMode)
        {
            throw new NotSupportedException();
        }
    }
}
