using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Rights;
using System.CodeDom.Compiler;
using System;

namespace Lanlavik.PV.Core.Fertilizing.InputFerti
{
    public class OADDescriptionView : EntityViewBase<OADDescription>
    {

        static OADDescriptionView()
        {
            OADOrganicInputFrequencyNResultProperty.Changing += OADOrganicInputFrequencyNResultProperty_Changing;
        }

        private static void OADOrganicInputFrequencyNResultProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<OADDescription, OADDescriptionView, Nullable<int>> e)
        {
            if (e.ProposedValue != null)
            {
                e.BusinessResult.Merge(ConsistencyRule.CheckIntegerRange(e.ProposedValue.Value, 0, 100, e.EntityView.Entity,
                    e.Property.Name, "Core.Fertilizing.Message.OADFarmstarOrganicInputFrequencyNResultRequiredMessage"));
            }
        }

        [DependOn("OADFertilizingId")]
        public RightType OADAirinovRightType
        {
            get
            {
                if (OADFertilizingId.HasValue && (OADFertilizingId.Value == new Guid(EnumHelperPV.StringValueOf(OADValidateFertilizingKind.Airinov))))
                    return RightType.Edit;
                return RightType.None;
            }
        }

        [DependOn("OADFertilizingId")]
        public RightType OADAbelioRightType
        {
            get
            {
                if (OADFertilizingId.HasValue && (OADFertilizingId.Value == new Guid(EnumHelperPV.StringValueOf(OADValidateFertilizingKind.Abelio))))
                    return RightType.Edit;
                return RightType.None;
            }
        }

        [DependOn("OADFertilizingId")]
        public RightType OADFarmstarRightType
        {
            get
            {
                if (OADFertilizingId.HasValue && (OADFertilizingId.Value == new Guid(EnumHelperPV.StringValueOf(OADValidateFertilizingKind.Farmstar))))
                    return RightType.Edit;
                return RightType.None;
            }
        }

        public void ReportValues(OADDescription oadDescription)
        {
            if (oadDescription == null)
                return;

            if (!IsEditing)
                BeginEdit();

            OADFarmstarVariety = oadDescription.OADFarmstarVariety;
            OADVarietyOutletId = oadDescription.OADVarietyOutletId;
            OADCode = oadDescription.OADCode;
            OADSpaceBetweenRanks = oadDescription.OADSpaceBetweenRanks;
            OADFarmstarCropAssociatedId = oadDescription.OADFarmstarCropAssociatedId;
            OADFarmstarRecoveryEstimateId = oadDescription.OADFarmstarRecoveryEstimateId;
            OADFertilizingWidth = oadDescription.OADFertilizingWidth;
            OADPlowing = oadDescription.OADPlowing;
            IsFarmstarEco = oadDescription.IsFarmstarEco;
            OADSowingDensity = oadDescription.OADSowingDensity;
            OADModulationFile = oadDescription.OADModulationFile;
            OADCommandKindId = oadDescription.OADCommandKindId;
            OADAbelioOption = oadDescription.OADAbelioOption;
            OADOrganicInputFrequencyNResult = oadDescription.OADOrganicInputFrequencyNResult;
        }

        #region CodeGenerated

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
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

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Guid> OADFertilizingId
        {
            get
            {
                return GetValue(OADFertilizingIdProperty);
            }
            set
            {
                SetValue(OADFertilizingIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string OADCode
        {
            get
            {
                return GetValue(OADCodeProperty);
            }
            set
            {
                SetValue(OADCodeProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<int> OADVarietyOutletId
        {
            get
            {
                return GetValue(OADVarietyOutletIdProperty);
            }
            set
            {
                SetValue(OADVarietyOutletIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<int> OADFarmstarVariety
        {
            get
            {
                return GetValue(OADFarmstarVarietyProperty);
            }
            set
            {
                SetValue(OADFarmstarVarietyProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<int> OADSpaceBetweenRanks
        {
            get
            {
                return GetValue(OADSpaceBetweenRanksProperty);
            }
            set
            {
                SetValue(OADSpaceBetweenRanksProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<int> OADFertilizingWidth
        {
            get
            {
                return GetValue(OADFertilizingWidthProperty);
            }
            set
            {
                SetValue(OADFertilizingWidthProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<bool> OADPlowing
        {
            get
            {
                return GetValue(OADPlowingProperty);
            }
            set
            {
                SetValue(OADPlowingProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<int> OADSowingDensity
        {
            get
            {
                return GetValue(OADSowingDensityProperty);
            }
            set
            {
                SetValue(OADSowingDensityProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<bool> OADModulationFile
        {
            get
            {
                return GetValue(OADModulationFileProperty);
            }
            set
            {
                SetValue(OADModulationFileProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<AbelioOptions> OADAbelioOption
        {
            get
            {
                return GetValue(OADAbelioOptionProperty);
            }
            set
            {
                SetValue(OADAbelioOptionProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<int> OADOrganicInputFrequencyNResult
        {
            get
            {
                return GetValue(OADOrganicInputFrequencyNResultProperty);
            }
            set
            {
                SetValue(OADOrganicInputFrequencyNResultProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<int> OADCommandKindId
        {
            get
            {
                return GetValue(OADCommandKindIdProperty);
            }
            set
            {
                SetValue(OADCommandKindIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<bool> IsFarmstarEco
        {
            get
            {
                return GetValue(IsFarmstarEcoProperty);
            }
            set
            {
                SetValue(IsFarmstarEcoProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public FarmstarCropAssociated OADFarmstarCropAssociatedId
        {
            get
            {
                return GetValue(OADFarmstarCropAssociatedIdProperty);
            }
            set
            {
                SetValue(OADFarmstarCropAssociatedIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public FarmstarRecoveryEstimate OADFarmstarRecoveryEstimateId
        {
            get
            {
                return GetValue(OADFarmstarRecoveryEstimateIdProperty);
            }
            set
            {
                SetValue(OADFarmstarRecoveryEstimateIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<OADDescription, OADDescriptionView> OADDescriptionViewInstance = new EntityInstanceProperty<OADDescription, OADDescriptionView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OADDescription, OADDescriptionView, Guid> IdProperty = new EntityValueProperty<OADDescription, OADDescriptionView, Guid>("Id");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OADDescription, OADDescriptionView, Nullable<Guid>> OADFertilizingIdProperty = new EntityValueProperty<OADDescription, OADDescriptionView, Nullable<Guid>>("OADFertilizingId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OADDescription, OADDescriptionView, string> OADCodeProperty = new EntityValueProperty<OADDescription, OADDescriptionView, string>("OADCode");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OADDescription, OADDescriptionView, Nullable<int>> OADVarietyOutletIdProperty = new EntityValueProperty<OADDescription, OADDescriptionView, Nullable<int>>("OADVarietyOutletId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OADDescription, OADDescriptionView, Nullable<int>> OADFarmstarVarietyProperty = new EntityValueProperty<OADDescription, OADDescriptionView, Nullable<int>>("OADFarmstarVariety");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OADDescription, OADDescriptionView, Nullable<int>> OADSpaceBetweenRanksProperty = new EntityValueProperty<OADDescription, OADDescriptionView, Nullable<int>>("OADSpaceBetweenRanks");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OADDescription, OADDescriptionView, Nullable<int>> OADFertilizingWidthProperty = new EntityValueProperty<OADDescription, OADDescriptionView, Nullable<int>>("OADFertilizingWidth");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OADDescription, OADDescriptionView, Nullable<bool>> OADPlowingProperty = new EntityValueProperty<OADDescription, OADDescriptionView, Nullable<bool>>("OADPlowing");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OADDescription, OADDescriptionView, Nullable<int>> OADSowingDensityProperty = new EntityValueProperty<OADDescription, OADDescriptionView, Nullable<int>>("OADSowingDensity");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OADDescription, OADDescriptionView, Nullable<bool>> OADModulationFileProperty = new EntityValueProperty<OADDescription, OADDescriptionView, Nullable<bool>>("OADModulationFile");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OADDescription, OADDescriptionView, Nullable<AbelioOptions>> OADAbelioOptionProperty = new EntityValueProperty<OADDescription, OADDescriptionView, Nullable<AbelioOptions>>("OADAbelioOption");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OADDescription, OADDescriptionView, Nullable<int>> OADOrganicInputFrequencyNResultProperty = new EntityValueProperty<OADDescription, OADDescriptionView, Nullable<int>>("OADOrganicInputFrequencyNResult");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OADDescription, OADDescriptionView, Nullable<int>> OADCommandKindIdProperty = new EntityValueProperty<OADDescription, OADDescriptionView, Nullable<int>>("OADCommandKindId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OADDescription, OADDescriptionView, Nullable<bool>> IsFarmstarEcoProperty = new EntityValueProperty<OADDescription, OADDescriptionView, Nullable<bool>>("IsFarmstarEco");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OADDescription, OADDescriptionView, FarmstarCropAssociated> OADFarmstarCropAssociatedIdProperty = new EntityValueProperty<OADDescription, OADDescriptionView, FarmstarCropAssociated>("OADFarmstarCropAssociatedId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OADDescription, OADDescriptionView, FarmstarRecoveryEstimate> OADFarmstarRecoveryEstimateIdProperty = new EntityValueProperty<OADDescription, OADDescriptionView, FarmstarRecoveryEstimate>("OADFarmstarRecoveryEstimateId");

        #endregion
    }
}
