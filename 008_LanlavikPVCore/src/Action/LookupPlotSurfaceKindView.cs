using System;
using System.CodeDom.Compiler;
using System.Globalization;

using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Action
{
    public class LookupPlotSurfaceKindView : EntityViewBase<LookupPlotSurfaceKind>
    {
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupPlotSurfaceKind, LookupPlotSurfaceKindView, Guid> IdProperty = new(nameof(Id));

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupPlotSurfaceKind, LookupPlotSurfaceKindView, Guid> PlotIdProperty = new(nameof(PlotId));

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupPlotSurfaceKind, LookupPlotSurfaceKindView, string> NameProperty = new(nameof(Name));

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupPlotSurfaceKind, LookupPlotSurfaceKindView, string> SurfaceKindCodeProperty = new(nameof(SurfaceKindCode));

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupPlotSurfaceKind, LookupPlotSurfaceKindView, SurfaceKinds> SurfaceKindProperty = new(nameof(SurfaceKind));

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupPlotSurfaceKind, LookupPlotSurfaceKindView, decimal?> SurfaceProperty = new(nameof(Surface));

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<LookupPlotSurfaceKind, LookupPlotSurfaceKindView> LookupPlotSurfaceKindViewInstance = new();

        public string LongName
        {
            get
            {
                var module = Module as LookupPlotSurfaceKindModule;
                var symbol = module.SurfaceLookupUnit;
                var format = module.SurfaceFormat;

                return Name
                       + ' '
                       + "("
                       + Surface.GetValueOrDefault().ToString(format, CultureInfo.InvariantCulture)
                       + ' '
                       + symbol.Symbol
                       + ")";
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid Id
        {
            get { return GetValue(IdProperty); }
            set { SetValue(IdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid PlotId
        {
            get { return GetValue(PlotIdProperty); }
            set { SetValue(PlotIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Name
        {
            get { return GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string SurfaceKindCode
        {
            get { return GetValue(SurfaceKindCodeProperty); }
            set { SetValue(SurfaceKindCodeProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public SurfaceKinds SurfaceKind
        {
            get { return GetValue(SurfaceKindProperty); }
            set { SetValue(SurfaceKindProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? Surface
        {
            get { return GetValue(SurfaceProperty); }
            set { SetValue(SurfaceProperty, value); }
        }
    }
}
