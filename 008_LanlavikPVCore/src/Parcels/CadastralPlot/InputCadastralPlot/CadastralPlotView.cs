/*
 * Wraps a cadastral plot entity in an editable view whose fields have static descriptors and are
 * read or written through GetValue and SetValue. The static constructor sets input limits and
 * attaches shared handlers that forward each event to the view that raised it. Through these
 * handlers a farm change may clear the owner, a plan number change clears contract data, and
 * validation runs an override or the default rule check. PVCadastralPlotKind decides whether the
 * view acts as a plot or a trace, and that choice drives the map-facing kind, label, visibility,
 * association and rights. SetSurface stores an incoming area as MapSurface and may copy it to
 * Surface, and InitTrace seeds a trace from a plot.
 */
namespace Lanlavik.PV.Core.Parcels.CadastralPlot.InputCadastralPlot
{
    using System;
    using System.Globalization;
    using System.Reflection;
    using System.Windows;
    using Lanlavik.Data;
    using Lanlavik.Rights;
    using Lanlavik.Windows.Controls;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using Lanlavik.PV.Common.Map.Config.Sheet;
    using Lanlavik.PV.Common.Parcels;
    using Lanlavik.PV.Common.Third.Farm;
    using Lanlavik.PV.Core.Map.Spreading;
    using Lanlavik.PV.Core.Map.UIMapForm;
    using Lanlavik.PV.Core.Third;
    using Lanlavik.PV.Core.Third.Farm;
    using PV.Common.Map;
    using Lanlavik.PV.Common.Parcels.CadastralPlot;

    using Lanlavik.Windows.Rights;
    using System.Linq;

    /// <summary>
    /// Entity data is not kept in fields here. The instance properties hand every read and write to
    /// the base view through the static descriptors, so limits and event subscriptions made on a
    /// descriptor apply to every view instance at once.
    /// </summary>
    public class CadastralPlotView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot>, Lanlavik.PV.Core.Map.UIMapForm.IMapObjectView, Lanlavik.PV.Core.Map.UIMapForm.ITraceView
    {
        
        /// <summary>
        /// Backs IsCancelableSelected. Unlike the descriptors that follow, this is a
        /// ViewValueProperty rather than an EntityValueProperty, and the static constructor
        /// attaches no limit or handler to it.
        /// </summary>
        public static readonly Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, bool> IsCancelableSelectedProperty =
            new Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, bool>("IsCancelableSelected");
        
        /// <summary>
        /// Stands for the plot as a whole rather than one field. The static constructor subscribes
        /// to its Validating event, and that subscription is the only route into
        /// CadastralPlotViewInstanceValidating.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView> CadastralPlotViewInstance =
            new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView>();
        
        /// <summary>
        /// The string given to each descriptor matches the instance property that uses it further
        /// down. Keep the string, the descriptor and the property in step when one of them changes.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, string> AnnexProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, string>("Annex");
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, string> CityIdProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, string>("CityId");
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, string> EligibleProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, string>("Eligible");
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, System.Nullable<int>> EnclosureProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, System.Nullable<int>>("Enclosure");
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, System.Nullable<System.Guid>> StartingHarvestYearIdProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, System.Nullable<System.Guid>>("StartingHarvestYearId");
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, System.Nullable<System.Guid>> EndingHarvestYearIdProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, System.Nullable<System.Guid>>("EndingHarvestYearId");
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, System.Nullable<System.DateTime>> EndLeaseDateProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, System.Nullable<System.DateTime>>("EndLeaseDate");
        
        /// <summary>
        /// A non-nullable Guid. The static constructor routes changes of this descriptor to
        /// FarmIdPropertyChanged, which may reset OwnerId.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, System.Guid> FarmIdProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, System.Guid>("FarmId");
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, System.Nullable<Lanlavik.PV.Common.Parcels.FarmingKind>> FarmingKindIdProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, System.Nullable<Lanlavik.PV.Common.Parcels.FarmingKind>>("FarmingKindId");
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, System.Guid> IdProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, System.Guid>("Id");
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, System.Nullable<int>> LeaseDurationProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, System.Nullable<int>>("LeaseDuration");
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, string> LocalityProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, string>("Locality");
        
        /// <summary>
        /// MapSurface and Surface are separate values. SetSurface overwrites MapSurface on every
        /// call, but copies into Surface only as its update mode allows.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, System.Nullable<decimal>> MapSurfaceProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, System.Nullable<decimal>>("MapSurface");
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, System.Nullable<decimal>> SurfaceProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, System.Nullable<decimal>>("Surface");
        
        /// <summary>
        /// Nullable, because FarmIdPropertyChanged clears it to null when the farm moves to another
        /// group or company.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, System.Nullable<System.Guid>> OwnerIdProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, System.Nullable<System.Guid>>("OwnerId");
        
        /// <summary>
        /// Its Changed event is routed to PlanNumberPropertyChanged, which empties
        /// ArendasContractNumber and ArendasContractUrl.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, string> PlanNumberProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, string>("PlanNumber");
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, string> SectionProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, string>("Section");
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, string> UsageProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, string>("Usage");
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, string> ZoneProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, string>("Zone");
        
        /// <summary>
        /// Whether this holds Guid.Empty decides between IsAssociable and IsDisassociable for a
        /// plot.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, System.Guid> MapObjectIdProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, System.Guid>("MapObjectId");
        
        /// <summary>
        /// An empty id makes ObjectBusinessKind return null. InitTrace fills it with the trace
        /// business kind.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, System.Guid> ObjectBusinessKindIdProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, System.Guid>("ObjectBusinessKindId");
        
        /// <summary>
        /// Used both by the public MapEditer property and by the explicit IMapObjectView.MapEditer,
        /// so a value set through either is seen by both.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, System.Nullable<bool>> MapEditerProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, System.Nullable<bool>>("MapEditer");
        
        /// <summary>
        /// Decides plot versus trace. IsTrace, ObjectKind, LabelObjectKind, TraceVisibility,
        /// SiexDateRightType and the association flags all depend on it.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, Lanlavik.PV.Common.Parcels.CadastralPlot.PVCadastralPlotKind> PVCadastralPlotKindProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, Lanlavik.PV.Common.Parcels.CadastralPlot.PVCadastralPlotKind>("PVCadastralPlotKind");
        
        /// <summary>
        /// The static constructor limits this to six characters and to the range 0 to 999999.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, System.Nullable<int>> OrderProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, System.Nullable<int>>("Order");
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, string> TaxSubsystemProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, string>("TaxSubsystem");
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, string> CommentProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, string>("Comment");
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, string> ArendasContractNumberProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, string>("ArendasContractNumber");
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, string> ArendasContractUrlProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, string>("ArendasContractUrl");
        
        /// <summary>
        /// The static constructor limits this to sixteen characters, with only the digits 0 to 9
        /// allowed.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, string> DGCCodeProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, string>("DGCCode");
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, System.Nullable<System.DateTime>> EndDateProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, System.Nullable<System.DateTime>>("EndDate");
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, System.Nullable<System.DateTime>> DGCBeginDateProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, System.Nullable<System.DateTime>>("DGCBeginDate");
        
        /// <summary>
        /// Runs once for the type before its first use, so the limits and subscriptions below are
        /// attached a single time to the shared descriptors rather than once per view. Order
        /// accepts 0 to 999999 in at most six characters, so 1000000 (seven digits) is out of
        /// range. Eligible is limited to three characters. DGCCode is limited to sixteen characters
        /// drawn from the digits 0 to 9, so in an entry such as 12A4 the A is not an allowed
        /// character.
        /// </summary>
        static CadastralPlotView()
        {
            ((Lanlavik.Windows.Data.PropertyDescription.ValuePropertyDescriptor<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, System.Nullable<int>>)(OrderProperty)).MaxLength = 6;
            ((Lanlavik.Windows.Data.PropertyDescription.ValuePropertyDescriptor<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, System.Nullable<int>>)(OrderProperty)).MinValue = 0;
            ((Lanlavik.Windows.Data.PropertyDescription.ValuePropertyDescriptor<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, System.Nullable<int>>)(OrderProperty)).MaxValue = 999999;
            ((Lanlavik.Windows.Data.PropertyDescription.ValuePropertyDescriptor<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, string>)(EligibleProperty)).MaxLength = 3;
            ((Lanlavik.Windows.Data.PropertyDescription.ValuePropertyDescriptor<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, string>)(DGCCodeProperty)).MaxLength = 16;
            ((Lanlavik.Windows.Data.PropertyDescription.ValuePropertyDescriptor<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, string>)(DGCCodeProperty)).MinValue = 0;
            ((Lanlavik.Windows.Data.PropertyDescription.ValuePropertyDescriptor<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, string>)(DGCCodeProperty)).MaxValue = 9999999999999999L;
            ((Lanlavik.Windows.Data.PropertyDescription.ValuePropertyDescriptor<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, string>)(DGCCodeProperty)).FilterCharMode = global::Lanlavik.Windows.Controls.FilterCharMode.AllowedCharacters;
            ((Lanlavik.Windows.Data.PropertyDescription.ValuePropertyDescriptor<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, string>)(DGCCodeProperty)).FilterChar = "0123456789";
            // The handlers are attached once to the static property descriptors and routed to the
            // view that raised the change.
            FarmIdProperty.Changed += (sender, e) => e.EntityView.FarmIdPropertyChanged(sender, e);
            PlanNumberProperty.Changed += (sender, e) => e.EntityView.PlanNumberPropertyChanged(sender, e);

            // Validation of the whole plot is routed through the validated view so that the default
            // rule check can be replaced per instance.
            CadastralPlotViewInstance.Validating += (sender, e) => e.EntityView.CadastralPlotViewInstanceValidating(sender, e);
        }
        
        /// <summary>
        /// Only the view-level flag is set here. Entity values come in through the descriptors, not
        /// through the constructor.
        /// </summary>
        public CadastralPlotView()
        {
            this.IsVisibleInMaster = true;
        }
        
        /// <summary>
        /// Reached through the static Validating handler, which calls it on e.EntityView. A
        /// non-null override fully replaces the default check, so
        /// CadastralPlotRule.CheckCadastralPlot does not run unless the override calls it itself.
        /// </summary>
        private void CadastralPlotViewInstanceValidating(object sender, EntityInstancePropertyValidatingEventArgs<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView> e)
        {
            if (this.ValidatingOverrideBehaviour != null)
            {
                this.ValidatingOverrideBehaviour(e);
                // Returning here is what stops the default rule check from running as well after
                // the override.
                return;
			}

            // With no override, the default rule check adds its findings to e.BusinessResult.
            ViewValidatingDefaultBehaviour(e);
        }

        /// <summary>
        /// A per-instance hook whose initial value is null, which selects the default check. Any
        /// assigned delegate receives the validating arguments and alone decides what is added to
        /// BusinessResult.
        /// </summary>
        public Action<Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertyValidatingEventArgs<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView>> ValidatingOverrideBehaviour
		{
			get;
			set;
		}
        /// <summary>
        /// Static, and works only from the event arguments. It checks
        /// eventArgs.EntityView.UpdatingEntity rather than Entity and merges the rule result into
        /// eventArgs.BusinessResult.
        /// </summary>
        private static void ViewValidatingDefaultBehaviour(Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertyValidatingEventArgs<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, Lanlavik.PV.Core.Parcels.CadastralPlot.InputCadastralPlot.CadastralPlotView> eventArgs)
		{
			eventArgs.BusinessResult.Merge(CadastralPlotRule.CheckCadastralPlot(eventArgs.EntityView.UpdatingEntity));
		}

        /// <summary>
        /// An explicit implementation for the map interface. It uses the same MapEditerProperty
        /// descriptor as the public MapEditer property, so both always read the same value.
        /// </summary>
        bool? Lanlavik.PV.Core.Map.UIMapForm.IMapObjectView.MapEditer
        {
            get
            {
                return GetValue(MapEditerProperty);
            }
            set
            {
                SetValue(MapEditerProperty, value);
            }
        }

        #region Events Handlers
        /// <summary>
        /// The owner is kept only when both the old farm and the new farm can be looked up and they
        /// share both FarmGroupId and CompanyId. Example: moving between two farms of group G1 in
        /// company C1 keeps the owner. Moving to a farm of group G2 in C1, or to a farm the
        /// provider returns null for, sets OwnerId to null.
        /// </summary>
        private void FarmIdPropertyChanged(object sender, UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, Lanlavik.PV.Core.Parcels.CadastralPlot.InputCadastralPlot.CadastralPlotView, System.Guid> e)
        {
			// With no owner set there is nothing to reset, so both farm lookups are skipped.
			if (GuidHelper.IsNullOrEmpty(e.EntityView.OwnerId))
            {
                return;
			}
            // Both farms come from the LookupFarmDataProvider instance that the module gives out.
            // A null result for either value counts as a mismatch in the test below.
            LookupFarm oldFarm = Module.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntity(e.OldValue);
            LookupFarm newFarm = Module.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntity(e.CurrentValue);
            if ((oldFarm == null) || (newFarm == null) || (oldFarm.FarmGroupId != newFarm.FarmGroupId) || (oldFarm.CompanyId != newFarm.CompanyId))
            {
                // e.EntityView is this same view, because the static handler invokes this method
                // on e.EntityView.
                e.EntityView.OwnerId = null;
            }
        }

        /// <summary>
        /// Runs for any change of the plan number, whatever the old and new values are. It empties
        /// both contract fields, so the contract number and URL entered under the previous plan
        /// number are discarded.
        /// </summary>
        private void PlanNumberPropertyChanged(object sender, UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, PV.Core.Parcels.CadastralPlot.InputCadastralPlot.CadastralPlotView, string> e)
        {
            e.EntityView.ArendasContractNumber = null;
            e.EntityView.ArendasContractUrl = null;
        }
        #endregion Events Handlers

        #region Properties to check rights
        /// <summary>
        /// Permet de savoir s'il a la possibilité de saisir la date de référence PAC.
        /// </summary>
        [DependOn("PVCadastralPlotKind")]
        public RightType SiexDateRightType
        {
            // A trace always gets Mask. A plot gets the right of the function registered under
            // code "303" in FunctionManager, and gets Mask when that function is not found.
            get
            {
                if (!IsTrace)
                { 
                    Lanlavik.Rights.Function functionSiexDate = Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("303");
                    // A null function falls through to the Mask return below, the same as a trace.
                    if (functionSiexDate != null)
                    {
                        return functionSiexDate.RightType;
                    }
                }
                return RightType.Mask;
            }
        }

        /// <summary>
        /// Permet de savoir s'il a la possibilité de modifier le propriétaire foncier.
        /// </summary>
        [DependOn("FarmId")]
        public RightType OwnerOverrideRightType
        {
            // The order of the checks decides the outcome. Function "127" found with any right
            // other than WRITE gives READ even when a farm is set. When the function is missing or
            // grants WRITE, the result depends only on FarmId: a set farm gives WRITE, and an
            // empty FarmId gives READ.
            get
            { 
                // When the function exists with anything other than write rights, read is
                // returned straight away without looking at the farm; the function is read twice,
                // once to test for its presence and once for its right.
                if ((Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("127") != null) && (Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("127").RightType != RightType.WRITE))
                {
                    // l'utilisateur n'a pas les droits -> le propriétaire foncier est toujours grisé
                    return RightType.READ;
                }
                if (!GuidHelper.IsNullOrEmpty(FarmId))
                {
                    return RightType.WRITE;
                }
                return RightType.READ;
            }
        }
        #endregion Properties to check rights

        #region Implementation of IMapObjectView
        /// <summary>
        /// A plain auto-property kept on the view rather than on the entity. The constructor sets
        /// it to true.
        /// </summary>
        public bool IsVisibleInMaster { get; set; }

        /// <summary>
        /// Reads and writes Entity.MapObjectId directly, instead of going through GetValue and
        /// SetValue with MapObjectIdProperty as the MapObjectId property does.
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
        /// Only Plot maps to CadastralPlot. Every other PVCadastralPlotKind value, not just Trace,
        /// maps to CadastralPlotTrace, whereas LabelObjectKind returns an empty string for kinds it
        /// does not know.
        /// </summary>
        public ObjectKind ObjectKind 
        { 
            get
            {
                if (PVCadastralPlotKind == PVCadastralPlotKind.Plot)
                    return ObjectKind.CadastralPlot;
                else 
                    return ObjectKind.CadastralPlotTrace;
            }
        }

        /// <summary>
        /// Resolves ObjectBusinessKindId against the Content of the ObjectBusinessKindDataProvider
        /// that the module gives out. An empty id returns null without touching the provider.
        /// </summary>
        public ObjectBusinessKind ObjectBusinessKind 
        { 
            get
            {
                
                if (!GuidHelper.IsNullOrEmpty(ObjectBusinessKindId))
                {
                    return Module.InstanceFor<ObjectBusinessKindDataProvider>(ObjectBusinessKindDataProvider.Description).Content[ObjectBusinessKindId];
                }
                return null;
            }
        }
        #endregion Implementation of IMapObjectView

        #region Other elements
        /// <summary>
        /// Begins an edit when none is open, so the surface values are changed inside an edit.
        /// UpdateAlways copies the incoming value into Surface outright. UpdateIfEqual copies it
        /// only when the current Surface still matches the previous MapSurface to four decimals.
        /// Any other mode leaves Surface alone. MapSurface is written last in every case, and this
        /// order matters because UpdateIfEqual compares against the old MapSurface.
        /// </summary>
        public void SetSurface(double? surface, Lanlavik.PV.Core.Map.UIMapForm.UpdateInputMode updateMode)
        {
            if (!IsEditing)
                BeginEdit();

            switch (updateMode)
            {
                case Lanlavik.PV.Core.Map.UIMapForm.UpdateInputMode.UpdateAlways:
                    // The explicit double to decimal conversion throws OverflowException for NaN,
                    // infinity or values outside the decimal range. The same holds for the other
                    // conversions in this method.
                    Surface = (decimal)surface.Value;
                    break;

                case Lanlavik.PV.Core.Map.UIMapForm.UpdateInputMode.UpdateIfEqual:
                    // decimal.Round without a mode rounds midpoints to even. Example: Surface
                    // 2.50004 and MapSurface 2.50001 both round to 2.5000, so an incoming 2.7
                    // replaces Surface. Surface 2.6 against MapSurface 2.5 differs, so Surface is
                    // kept. A null Surface, MapSurface or incoming value also keeps Surface.
                    if (surface.HasValue && MapSurface.HasValue && Surface.HasValue &&
                        (decimal.Round(Surface.Value, 4) == decimal.Round(MapSurface.Value, 4)))
                    {
                        Surface = (decimal)surface.Value;
                    }
                    break;
            }
            // A null area clears MapSurface rather than keeping the previous value, even when
            // Surface was left unchanged above.
            if (surface.HasValue)
                MapSurface = (decimal)surface.Value;
            else
                MapSurface = default(decimal?);
        }

        /// <summary>
        /// This view stores no length. The call changes nothing, and Length always returns zero.
        /// </summary>
        public void SetLength(double? length, Lanlavik.PV.Core.Map.UIMapForm.UpdateInputMode updateMode)
        {
        }

        /// <summary>
        /// Chaîne servant pour le titre de la fenêtre.
        /// </summary>
        [DependOn("Locality")]
        [DependOn("Section")]
        [DependOn("PlanNumber")]
        public string TitleImage
        {
            // Joins Locality, Section and PlanNumber with single spaces, leaving out a Section or
            // PlanNumber that is null or empty. Example: "North", "AB" and "12" give "North AB
            // 12", and with an empty Section the result is "North 12". Locality is taken as it is,
            // so a null Locality with both other parts empty returns null.
            get
            {
                string result = Locality;
                if (!string.IsNullOrEmpty(Section))
                {
                    result += " " + Section;
                }
                if (!string.IsNullOrEmpty(PlanNumber))
                {
                    result += " " + PlanNumber;
                }
                return result;
            }
        }

		/// <summary>
		/// Chaîne servant pour l'affichage dans la barre d'état générale. L'identifiant n'est jamais en gras.
		/// </summary>
		[DependOn("TitleImage")]
		public string StatusBarLabel
		{
			get
			{
				// The same text as TitleImage, so any change to the title format also shows in the
				// status bar label.
				return this.TitleImage;
			}
		}

        /// <summary>
        /// A missing Surface counts as zero here, so this always yields a number.
        /// </summary>
        public decimal SurfaceForLegend
        {
            get
            {
                if (Surface.HasValue)
                {
                    return Surface.Value;
                }
                return decimal.Zero;
            }
        }

        /// <summary>
        /// Always zero for this view, matching SetLength, which stores nothing.
        /// </summary>
        public decimal Length
        {
            get
            {
                return decimal.Zero;
            }
        }

        [DependOn("Surface")]
        public string SurfaceAndUnit
        {
            get
            {
                // Builds the composite format at run time from the module's SurfaceFormat.
                // Example: SurfaceFormat "N2", Surface 12.5 and unit symbol "ha" give "12.50 ha"
                // under an English culture. A null Surface formats as an empty string, leaving
                // only the space and the symbol. The module must be an InputCadastralPlotModule,
                // because the as cast gives null for any other module.
                return string.Format(CultureInfo.CurrentCulture, "{0:" + (Module as InputCadastralPlotModule).SurfaceFormat + "}", Surface) + " " + (Module as InputCadastralPlotModule).SurfaceLookupUnit.Symbol;
            }
        }

        public string LabelObjectKind 
        { 
            get
            {
                // Reads a resource string for Plot or Trace. Any other kind value gets an empty
                // string instead of a resource.
                switch (PVCadastralPlotKind)
                {
                    case Common.Parcels.CadastralPlot.PVCadastralPlotKind.Plot:
                        return ApplicationResources.Instance.GetString("Core.Parcels.CadastralPlot.InputCadastralPlotForm.CadastralPlot");

                    case Common.Parcels.CadastralPlot.PVCadastralPlotKind.Trace:
                        return ApplicationResources.Instance.GetString("Core.Parcels.CadastralPlot.InputCadastralPlotForm.CadastralPlotTrace");

                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Est-ce, dans la vue Master, que l l'item correspond au dernier sélectionné (est en cours d'affichage) ?
        /// </summary>
        public bool IsCancelableSelected
        {
            get
            {
                // Stored through the view-level descriptor IsCancelableSelectedProperty rather
                // than through an entity descriptor.
                return GetValue(IsCancelableSelectedProperty);
            }
            set
            {
                SetValue(IsCancelableSelectedProperty, value);
            }
        }

        /// <summary>
        /// Visibilité des zones non disponible pour les "traces".
        /// </summary>
        [DependOn("PVCadastralPlotKind")]
        public Visibility TraceVisibility
        {
            get
            {
                // Collapsed rather than Hidden, so an element bound to this takes no layout space
                // for a trace.
                if (this.IsTrace)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        [DependOn("PVCadastralPlotKind")]
        public bool IsTrace
        {
            get
            {
                // Any PVCadastralPlotKind other than Trace reads as false here.
                return PVCadastralPlotKind == PVCadastralPlotKind.Trace;
            }
            // Writes only Trace or Plot, so setting false on a trace turns it into a plot. Writing
            // here changes every value derived from PVCadastralPlotKind.
            set
            {
                if (value)
                {
                    PVCadastralPlotKind = PVCadastralPlotKind.Trace;
                }
                else
                {
                    PVCadastralPlotKind = PVCadastralPlotKind.Plot;
                }
            }
        }

        public bool IsDisassociable
        {
            get
            {
                // A trace can never be disassociated, whatever MapObjectId holds.
                if (IsTrace)
                    return false;

                // For a plot, this is the opposite of IsAssociable: true once MapObjectId holds a
                // non-empty Guid.
                if (MapObjectId == Guid.Empty)
                    return false;

                return true;
            }
        }

        public bool IsAssociable
        {
            get
            {
                // A trace can never be associated.
                if (IsTrace)
                    return false;

                // A plot is associable only while MapObjectId is Guid.Empty, so for a plot exactly
                // one of IsAssociable and IsDisassociable is true.
                if (MapObjectId != Guid.Empty)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Seeds this view from an existing plot. The argument must be a CadastralPlotView, because
        /// the as cast yields null for any other IMapObjectView and the first copy would then
        /// throw. Only the fields copied below are taken over; Section, PlanNumber, OwnerId and the
        /// other fields keep their current values, and PVCadastralPlotKind is not set here.
        /// </summary>
        public void InitTrace(IMapObjectView objet)
        {
            CadastralPlotView plot = objet as CadastralPlotView;
            // Takes the first business kind whose ObjectKind is CadastralPlotTrace. First throws
            // InvalidOperationException when no such kind exists, so the provider must hold at
            // least one.
            this.ObjectBusinessKindId = Module.InstanceFor<ObjectBusinessKindDataProvider>(ObjectBusinessKindDataProvider.Description).Content.Values.Where((item) => item.ObjectKind == Common.Map.ObjectKind.CadastralPlotTrace).First().Id;
            
            Locality = plot.Locality;
            FarmId = plot.FarmId;
            MapSurface = plot.MapSurface;
            Surface = plot.Surface;
            StartingHarvestYearId = plot.StartingHarvestYearId;
            EndingHarvestYearId = plot.EndingHarvestYearId;
            CityId = plot.CityId;
            // The lease duration is cleared rather than copied from the plot.
            LeaseDuration = null;
        }
        #endregion Other elements

        #region Entity properties
        /// <summary>
        /// Each getter and setter in this region passes straight to GetValue or SetValue with its
        /// matching descriptor. The descriptor, not the property, is what the static constructor
        /// configures.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Annex
        {
            get
            {
                return GetValue(AnnexProperty);
            }
            set
            {
                SetValue(AnnexProperty, value);
            }
        }

        /// <summary>
        /// Copied from the source plot by InitTrace.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string CityId
        {
            get
            {
                return GetValue(CityIdProperty);
            }
            set
            {
                SetValue(CityIdProperty, value);
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Eligible
        {
            get
            {
                return GetValue(EligibleProperty);
            }
            set
            {
                SetValue(EligibleProperty, value);
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? Enclosure
        {
            get
            {
                return GetValue(EnclosureProperty);
            }
            set
            {
                SetValue(EnclosureProperty, value);
            }
        }

        /// <summary>
        /// Copied from the source plot by InitTrace, together with EndingHarvestYearId.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? StartingHarvestYearId
        {
            get
            {
                return GetValue(StartingHarvestYearIdProperty);
            }
            set
            {
                SetValue(StartingHarvestYearIdProperty, value);
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? EndingHarvestYearId
        {
            get
            {
                return GetValue(EndingHarvestYearIdProperty);
            }
            set
            {
                SetValue(EndingHarvestYearIdProperty, value);
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public DateTime? EndLeaseDate
        {
            get
            {
                return GetValue(EndLeaseDateProperty);
            }
            set
            {
                SetValue(EndLeaseDateProperty, value);
            }
        }

        /// <summary>
        /// Writes go through FarmIdProperty, the descriptor whose Changed event the static
        /// constructor routes to FarmIdPropertyChanged. OwnerOverrideRightType also reads this
        /// value.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid FarmId
        {
            get
            {
                return GetValue(FarmIdProperty);
            }
            set
            {
                SetValue(FarmIdProperty, value);
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Common.Parcels.FarmingKind? FarmingKindId
        {
            get
            {
                return GetValue(FarmingKindIdProperty);
            }
            set
            {
                SetValue(FarmingKindIdProperty, value);
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid Id
        {
            get
            {
                return GetValue(IdProperty);
            }
            set
            {
                SetValue(IdProperty, value);
            }
        }

        /// <summary>
        /// InitTrace sets this to null for a new trace instead of copying it.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? LeaseDuration
        {
            get
            {
                return GetValue(LeaseDurationProperty);
            }
            set
            {
                SetValue(LeaseDurationProperty, value);
            }
        }

        /// <summary>
        /// The first part of TitleImage, and the only part kept even when it is null or empty.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Locality
        {
            get
            {
                return GetValue(LocalityProperty);
            }
            set
            {
                SetValue(LocalityProperty, value);
            }
        }

        /// <summary>
        /// SetSurface writes this on every call and InitTrace copies it. In UpdateIfEqual mode,
        /// Surface is compared against it before it is overwritten.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? MapSurface
        {
            get
            {
                return GetValue(MapSurfaceProperty);
            }
            set
            {
                SetValue(MapSurfaceProperty, value);
            }
        }

        /// <summary>
        /// SetSurface may overwrite this depending on the mode. SurfaceForLegend treats null as
        /// zero, and SurfaceAndUnit treats it as an empty string.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? Surface
        {
            get
            {
                return GetValue(SurfaceProperty);
            }
            set
            {
                SetValue(SurfaceProperty, value);
            }
        }

        /// <summary>
        /// FarmIdPropertyChanged sets this to null when the farm changes group or company. A null
        /// or empty value makes that handler skip the farm lookups.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? OwnerId
        {
            get
            {
                return GetValue(OwnerIdProperty);
            }
            set
            {
                SetValue(OwnerIdProperty, value);
            }
        }

        /// <summary>
        /// Writes go through PlanNumberProperty, whose change handler empties ArendasContractNumber
        /// and ArendasContractUrl.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string PlanNumber
        {
            get
            {
                return GetValue(PlanNumberProperty);
            }
            set
            {
                SetValue(PlanNumberProperty, value);
            }
        }

        /// <summary>
        /// Appended to TitleImage after a space when it is not null or empty.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Section
        {
            get
            {
                return GetValue(SectionProperty);
            }
            set
            {
                SetValue(SectionProperty, value);
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Usage
        {
            get
            {
                return GetValue(UsageProperty);
            }
            set
            {
                SetValue(UsageProperty, value);
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Zone
        {
            get
            {
                return GetValue(ZoneProperty);
            }
            set
            {
                SetValue(ZoneProperty, value);
            }
        }

        /// <summary>
        /// IsAssociable and IsDisassociable test this against Guid.Empty. MapObjectIdOnEntity
        /// reaches Entity.MapObjectId without this descriptor.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid MapObjectId
        {
            get
            {
                return GetValue(MapObjectIdProperty);
            }
            set
            {
                SetValue(MapObjectIdProperty, value);
            }
        }

        /// <summary>
        /// ObjectBusinessKind resolves this against the provider. InitTrace sets it to the trace
        /// business kind.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid ObjectBusinessKindId
        {
            get
            {
                return GetValue(ObjectBusinessKindIdProperty);
            }
            set
            {
                SetValue(ObjectBusinessKindIdProperty, value);
            }
        }

        /// <summary>
        /// Shares MapEditerProperty with the explicit IMapObjectView.MapEditer implementation.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? MapEditer
        {
            get
            {
                return GetValue(MapEditerProperty);
            }
            set
            {
                SetValue(MapEditerProperty, value);
            }
        }

        /// <summary>
        /// Setting this directly, or through IsTrace, switches the view between plot and trace
        /// behaviour.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Common.Parcels.CadastralPlot.PVCadastralPlotKind PVCadastralPlotKind
        {
            get
            {
                return GetValue(PVCadastralPlotKindProperty);
            }
            set
            {
                SetValue(PVCadastralPlotKindProperty, value);
            }
        }

        /// <summary>
        /// Limited to 0 to 999999 and at most six characters by the static constructor. Null is
        /// allowed by the type.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? Order
        {
            get
            {
                return GetValue(OrderProperty);
            }
            set
            {
                SetValue(OrderProperty, value);
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string TaxSubsystem
        {
            get
            {
                return GetValue(TaxSubsystemProperty);
            }
            set
            {
                SetValue(TaxSubsystemProperty, value);
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Comment
        {
            get
            {
                return GetValue(CommentProperty);
            }
            set
            {
                SetValue(CommentProperty, value);
            }
        }

        /// <summary>
        /// PlanNumberPropertyChanged empties this whenever the plan number changes, together with
        /// ArendasContractUrl.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string ArendasContractNumber
        {
            get
            {
                return GetValue(ArendasContractNumberProperty);
            }
            set
            {
                SetValue(ArendasContractNumberProperty, value);
            }
        }

        /// <summary>
        /// Emptied together with ArendasContractNumber on every plan number change.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string ArendasContractUrl
        {
            get
            {
                return GetValue(ArendasContractUrlProperty);
            }
            set
            {
                SetValue(ArendasContractUrlProperty, value);
            }
        }

        /// <summary>
        /// Held as a string, although the static constructor restricts it to at most sixteen digit
        /// characters.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string DGCCode
        {
            get
            {
                return GetValue(DGCCodeProperty);
            }
            set
            {
                SetValue(DGCCodeProperty, value);
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public DateTime? EndDate
        {
            get
            {
                return GetValue(EndDateProperty);
            }
            set
            {
                SetValue(EndDateProperty, value);
            }
        }

        /// <summary>
        /// No limit or handler is attached to this in the static constructor, so it is a plain
        /// pass-through to its descriptor.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public DateTime? DGCBeginDate
        {
            get
            {
                return GetValue(DGCBeginDateProperty);
            }
            set
            {
                SetValue(DGCBeginDateProperty, value);
            }
        }
        #endregion Entity properties
    }
}
