using System;
using Lanlavik.Data;
using Lanlavik.PV.Common.Third;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using Lanlavik.Rights;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Controls;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Common.Fertilizing;

namespace Lanlavik.PV.Core.Fertilizing.InputFertiDefaultValues
{
    public class FertiDefaultValuesView : EntityViewBase<FertiDefaultValues>
    {
        #region Propriétés FertiDefaultValuesViewInstance
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<FertiDefaultValues, FertiDefaultValuesView> FertiDefaultValuesViewInstance = new EntityInstanceProperty<FertiDefaultValues, FertiDefaultValuesView>();
        #endregion

        #region Propriétés Id (Guid, NotNull)
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiDefaultValues, FertiDefaultValuesView, Guid> IdProperty = new EntityValueProperty<FertiDefaultValues, FertiDefaultValuesView, Guid>("Id");
        #endregion

        #region Propriétés Pluvio (FertiPlotPluvioView)
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<FertiDefaultValues, FertiDefaultValuesView, FertiPlotPluvio, Core.Fertilizing.InputFerti.FertiPlotPluvioView> PluvioProperty = new EntityReferenceProperty<FertiDefaultValues, FertiDefaultValuesView, FertiPlotPluvio, Core.Fertilizing.InputFerti.FertiPlotPluvioView>("Pluvio");
        #endregion

        #region Propriétés RegionLevel2Code (String, NotNull)
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiDefaultValues, FertiDefaultValuesView, String> RegionLevel2CodeProperty = new EntityValueProperty<FertiDefaultValues, FertiDefaultValuesView, String>("RegionLevel2Code");
        #endregion

        #region Propriétés CountryCode (String, NotNull)
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiDefaultValues, FertiDefaultValuesView, String> CountryCodeProperty = new EntityValueProperty<FertiDefaultValues, FertiDefaultValuesView, String>("CountryCode");
        #endregion

        #region Propriétés SoilKindId (Guid?)
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiDefaultValues, FertiDefaultValuesView, Nullable<Guid>> SoilKindIdProperty = new EntityValueProperty<FertiDefaultValues, FertiDefaultValuesView, Nullable<Guid>>("SoilKindId");
        #endregion

        #region Propriétés PreviousMineralizedNitrogen (Decimal?)
        /// <summary>
        /// Azote du reliquat initial en g/m² 
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiDefaultValues, FertiDefaultValuesView, Nullable<Decimal>> PreviousMineralizedNitrogenProperty = new EntityValueProperty<FertiDefaultValues, FertiDefaultValuesView, Nullable<Decimal>>("PreviousMineralizedNitrogen");
        #endregion

        #region Propriétés NumberOfTillersId (Guid?)
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiDefaultValues, FertiDefaultValuesView, Nullable<Guid>> NumberOfTillersIdProperty = new EntityValueProperty<FertiDefaultValues, FertiDefaultValuesView, Nullable<Guid>>("NumberOfTillersId");
        #endregion

        #region Propriétés HarvestYearId (Guid, NotNull)
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiDefaultValues, FertiDefaultValuesView, Guid> HarvestYearIdProperty = new EntityValueProperty<FertiDefaultValues, FertiDefaultValuesView, Guid>("HarvestYearId");
        #endregion

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        static FertiDefaultValuesView()
        {
            FertiDefaultValuesViewInstance.Validating += new EventHandler<EntityInstancePropertyValidatingEventArgs<FertiDefaultValues, FertiDefaultValuesView>>(FertiDefaultValuesViewInstance_Validating);
        }

        private static void FertiDefaultValuesViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<FertiDefaultValues, FertiDefaultValuesView> e)
        {
            var results = FertiDefaultValuesRule.CheckRequiredFields(e.EntityView.UpdatingEntity);
            e.BusinessResult.Merge(results);
        }

        [Lanlavik.Data.DependOn(nameof(RegionLevel2Code))]
        public RightType IsRegionLevel2SetOverrideRightType
        {
            get
            {
                if (string.IsNullOrEmpty(RegionLevel2Code))
                {
                    return RightType.Insert;
                }
                else
                {
                    return RightType.Update;
                }
            }
        }

        #region Propriétés Id
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid Id
        {
            get { return GetValue<Guid>(IdProperty); }
            set { SetValue<Guid>(IdProperty, value); }
        }
        #endregion

        #region Propriétés Pluvio
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Core.Fertilizing.InputFerti.FertiPlotPluvioView Pluvio
        {
            get { return GetValue<Core.Fertilizing.InputFerti.FertiPlotPluvioView>(PluvioProperty); }
        }
        #endregion

        #region Propriétés RegionLevel2Code
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string RegionLevel2Code
        {
            get { return GetValue<string>(RegionLevel2CodeProperty); }
            set { SetValue<string>(RegionLevel2CodeProperty, value); }
        }
        #endregion

        #region Propriétés CountryCode
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string CountryCode
        {
            get { return GetValue<string>(CountryCodeProperty); }
            set { SetValue<string>(CountryCodeProperty, value); }
        }
        #endregion

        #region Propriétés SoilKindId
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Guid> SoilKindId
        {
            get { return GetValue<Nullable<Guid>>(SoilKindIdProperty); }
            set { SetValue<Nullable<Guid>>(SoilKindIdProperty, value); }
        }
        #endregion

        #region Propriétés PreviousMineralizedNitrogen
        /// <summary>
        /// Azote du reliquat initial en g/m² 
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Decimal> PreviousMineralizedNitrogen
        {
            get { return GetValue<Nullable<Decimal>>(PreviousMineralizedNitrogenProperty); }
            set { SetValue<Nullable<Decimal>>(PreviousMineralizedNitrogenProperty, value); }
        }
        #endregion

        #region Propriétés NumberOfTillersId
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Guid> NumberOfTillersId
        {
            get { return GetValue<Nullable<Guid>>(NumberOfTillersIdProperty); }
            set { SetValue<Nullable<Guid>>(NumberOfTillersIdProperty, value); }
        }
        #endregion

        #region Propriétés HarvestYearId
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid HarvestYearId
        {
            get { return GetValue<Guid>(HarvestYearIdProperty); }
            set { SetValue<Guid>(HarvestYearIdProperty, value); }
        }
        #endregion
    }
}
