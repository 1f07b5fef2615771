using System;
using System.Diagnostics.CodeAnalysis;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.Windows;
using Lanlavik.Windows.Data.PropertyDescription;
using System.CodeDom.Compiler;
using Lanlavik.PV.Common.Parcels.Plot.PERSynthesis;


namespace Lanlavik.PV.Core.Parcels.Plot.PERSynthesis
{
    /// <summary>
    /// The view for OFAGCropSynthesisItem
    /// </summary>
    public class OFAGCropSynthesisItemView : EntityViewBase<OFAGCropSynthesisItem>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OFAGCropSynthesisItemView"/> class.
        /// </summary>
        public OFAGCropSynthesisItemView()
        {
        }

        #region Association getters/setters

        #endregion
        #region OFAGCropSynthesisItemViewInstance property

        /// <summary>
        /// The instance descriptor for the OFAGCropSynthesisItem type.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView> OFAGCropSynthesisItemViewInstance = new EntityInstanceProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView>();

        #endregion

        #region MainPlotId property

        /// <summary>
        /// Gets or sets the MainPlotId value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid MainPlotId
        {
            get
            {
                return GetValue(MainPlotIdProperty);
            }
            set
            {
                SetValue(MainPlotIdProperty, value);
            }
        }

        /// <summary>
        /// Identifies the MainPlotId property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, System.Guid> MainPlotIdProperty = new EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, System.Guid>("MainPlotId");

        #endregion

        #region Code property

        /// <summary>
        /// Gets or sets the Code value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Code
        {
            get
            {
                return GetValue(CodeProperty);
            }
            set
            {
                SetValue(CodeProperty, value);
            }
        }

        /// <summary>
        /// Identifies the Code property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, string> CodeProperty = new EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, string>("Code");

        #endregion

        #region Name property

        /// <summary>
        /// Gets or sets the Name value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Name
        {
            get
            {
                return GetValue(NameProperty);
            }
            set
            {
                SetValue(NameProperty, value);
            }
        }

        /// <summary>
        /// Identifies the Name property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, string> NameProperty = new EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, string>("Name");

        #endregion

        #region Surface property

        /// <summary>
        /// Gets or sets the Surface value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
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
        /// Identifies the Surface property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, decimal?> SurfaceProperty = new EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, decimal?>("Surface");

        #endregion

        #region IsSAU property

        /// <summary>
        /// Gets or sets the IsSAU value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsSAU
        {
            get
            {
                return GetValue(IsSAUProperty);
            }
            set
            {
                SetValue(IsSAUProperty, value);
            }
        }

        /// <summary>
        /// Identifies the IsSAU property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, bool?> IsSAUProperty = new EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, bool?>("IsSAU");

        #endregion

        #region IsTO property

        /// <summary>
        /// Gets or sets the IsTO value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsTO
        {
            get
            {
                return GetValue(IsTOProperty);
            }
            set
            {
                SetValue(IsTOProperty, value);
            }
        }

        /// <summary>
        /// Identifies the IsTO property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, bool?> IsTOProperty = new EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, bool?>("IsTO");

        #endregion

        #region IsTA property

        /// <summary>
        /// Gets or sets the IsTA value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsTA
        {
            get
            {
                return GetValue(IsTAProperty);
            }
            set
            {
                SetValue(IsTAProperty, value);
            }
        }

        /// <summary>
        /// Identifies the IsTA property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, bool?> IsTAProperty = new EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, bool?>("IsTA");

        #endregion

        #region IsSFE property

        /// <summary>
        /// Gets or sets the IsSFE value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsSFE
        {
            get
            {
                return GetValue(IsSFEProperty);
            }
            set
            {
                SetValue(IsSFEProperty, value);
            }
        }

        /// <summary>
        /// Identifies the IsSFE property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, bool?> IsSFEProperty = new EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, bool?>("IsSFE");

        #endregion

        #region IsSPB property

        /// <summary>
        /// Gets or sets the IsSPB value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsSPB
        {
            get
            {
                return GetValue(IsSPBProperty);
            }
            set
            {
                SetValue(IsSPBProperty, value);
            }
        }

        /// <summary>
        /// Identifies the IsSPB property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, bool?> IsSPBProperty = new EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, bool?>("IsSPB");

        #endregion

        #region MinSPESurface property

        /// <summary>
        /// Gets or sets the MinSPESurface value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? MinSPESurface
        {
            get
            {
                return GetValue(MinSPESurfaceProperty);
            }
            set
            {
                SetValue(MinSPESurfaceProperty, value);
            }
        }

        /// <summary>
        /// Identifies the MinSPESurface property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, decimal?> MinSPESurfaceProperty = new EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, decimal?>("MinSPESurface");

        #endregion

        #region SurfaceCH property

        /// <summary>
        /// Gets or sets the SurfaceCH value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? SurfaceCH
        {
            get
            {
                return GetValue(SurfaceCHProperty);
            }
            set
            {
                SetValue(SurfaceCHProperty, value);
            }
        }

        /// <summary>
        /// Identifies the SurfaceCH property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, decimal?> SurfaceCHProperty = new EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, decimal?>("SurfaceCH");

        #endregion

        #region IsSpecial property

        /// <summary>
        /// Gets or sets the IsSpecial value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsSpecial
        {
            get
            {
                return GetValue(IsSpecialProperty);
            }
            set
            {
                SetValue(IsSpecialProperty, value);
            }
        }

        /// <summary>
        /// Identifies the IsSpecial property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, bool?> IsSpecialProperty = new EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, bool?>("IsSpecial");

        #endregion

        #region Grouping property

        /// <summary>
        /// Gets or sets the Grouping value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public OFAGGroupings Grouping
        {
            get
            {
                return GetValue(GroupingProperty);
            }
            set
            {
                SetValue(GroupingProperty, value);
            }
        }

        /// <summary>
        /// Identifies the Grouping property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, OFAGGroupings> GroupingProperty = new EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, OFAGGroupings>("Grouping");

        #endregion

        #region PreviousGrouping property

        /// <summary>
        /// Gets or sets the PreviousGrouping value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public OFAGGroupings PreviousGrouping
        {
            get
            {
                return GetValue(PreviousGroupingProperty);
            }
            set
            {
                SetValue(PreviousGroupingProperty, value);
            }
        }

        /// <summary>
        /// Identifies the PreviousGrouping property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, OFAGGroupings> PreviousGroupingProperty = new EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, OFAGGroupings>("PreviousGrouping");

        #endregion

        #region MainSowingKind property

        /// <summary>
        /// Gets or sets the MainSowingKind value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public SowingKinds MainSowingKind
        {
            get
            {
                return GetValue(MainSowingKindProperty);
            }
            set
            {
                SetValue(MainSowingKindProperty, value);
            }
        }

        /// <summary>
        /// Identifies the MainSowingKind property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, SowingKinds> MainSowingKindProperty = new EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, SowingKinds>("MainSowingKind");

        #endregion

        #region PreviousSowingKind property

        /// <summary>
        /// Gets or sets the PreviousSowingKind value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public SowingKinds PreviousSowingKind
        {
            get
            {
                return GetValue(PreviousSowingKindProperty);
            }
            set
            {
                SetValue(PreviousSowingKindProperty, value);
            }
        }

        /// <summary>
        /// Identifies the PreviousSowingKind property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, SowingKinds> PreviousSowingKindProperty = new EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, SowingKinds>("PreviousSowingKind");

        #endregion

        #region HarvestingDatePreviousYear property

        /// <summary>
        /// Gets or sets the HarvestingDatePreviousYear value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public DateTime? HarvestingDatePreviousYear
        {
            get
            {
                return GetValue(HarvestingDatePreviousYearProperty);
            }
            set
            {
                SetValue(HarvestingDatePreviousYearProperty, value);
            }
        }

        /// <summary>
        /// Identifies the HarvestingDatePreviousYear property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, DateTime?> HarvestingDatePreviousYearProperty = new EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, DateTime?>("HarvestingDatePreviousYear");

        #endregion

        #region HasCIP property

        /// <summary>
        /// Gets or sets the HasCIP value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? HasCIP
        {
            get
            {
                return GetValue(HasCIPProperty);
            }
            set
            {
                SetValue(HasCIPProperty, value);
            }
        }

        /// <summary>
        /// Identifies the HasCIP property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, bool?> HasCIPProperty = new EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, bool?>("HasCIP");

        #endregion

        #region UseCategory property

        /// <summary>
        /// Gets or sets the UseCategory value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? UseCategory
        {
            get
            {
                return GetValue(UseCategoryProperty);
            }
            set
            {
                SetValue(UseCategoryProperty, value);
            }
        }

        /// <summary>
        /// Identifies the UseCategory property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, int?> UseCategoryProperty = new EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, int?>("UseCategory");

        #endregion

        #region Threshold property

        /// <summary>
        /// Gets or sets the Threshold value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? Threshold
        {
            get
            {
                return GetValue(ThresholdProperty);
            }
            set
            {
                SetValue(ThresholdProperty, value);
            }
        }

        /// <summary>
        /// Identifies the Threshold property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, int?> ThresholdProperty = new EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, int?>("Threshold");

        #endregion

        #region SowingDate property

        /// <summary>
        /// Gets or sets the SowingDate value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public DateTime? SowingDate
        {
            get
            {
                return GetValue(SowingDateProperty);
            }
            set
            {
                SetValue(SowingDateProperty, value);
            }
        }

        /// <summary>
        /// Identifies the SowingDate property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, DateTime?> SowingDateProperty = new EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, DateTime?>("SowingDate");

        #endregion

        #region SecondarySowingDate property

        /// <summary>
        /// Gets or sets the SecondarySowingDate value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public DateTime? SecondarySowingDate
        {
            get
            {
                return GetValue(SecondarySowingDateProperty);
            }
            set
            {
                SetValue(SecondarySowingDateProperty, value);
            }
        }

        /// <summary>
        /// Identifies the SecondarySowingDate property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, DateTime?> SecondarySowingDateProperty = new EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, DateTime?>("SecondarySowingDate");

        #endregion

        #region SecondaryHarvestingDate property

        /// <summary>
        /// Gets or sets the SecondaryHarvestingDate value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public DateTime? SecondaryHarvestingDate
        {
            get
            {
                return GetValue(SecondaryHarvestingDateProperty);
            }
            set
            {
                SetValue(SecondaryHarvestingDateProperty, value);
            }
        }

        /// <summary>
        /// Identifies the SecondaryHarvestingDate property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, DateTime?> SecondaryHarvestingDateProperty = new EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, DateTime?>("SecondaryHarvestingDate");

        #endregion

        #region CIPSowingDate property

        /// <summary>
        /// Gets or sets the CIPSowingDate value.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public DateTime? CIPSowingDate
        {
            get
            {
                return GetValue(CIPSowingDateProperty);
            }
            set
            {
                SetValue(CIPSowingDateProperty, value);
            }
        }

        /// <summary>
        /// Identifies the CIPSowingDate property.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, DateTime?> CIPSowingDateProperty = new EntityValueProperty<OFAGCropSynthesisItem, OFAGCropSynthesisItemView, DateTime?>("CIPSowingDate");

        #endregion

        #region Properties

        /// <summary>
        /// Gets the surface shown in the SFE tooltip.
        /// </summary>
        public decimal? ToolTipSFESurface
        {
            get
            {
                if (IsSFE == false)
                {
                    return 0.0m;
                }
                return Surface - MinSPESurface;
            }
        }

        #endregion

    }


}
