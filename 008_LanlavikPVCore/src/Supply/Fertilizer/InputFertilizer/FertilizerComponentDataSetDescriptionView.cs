using System.CodeDom.Compiler;

using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer
{
    /// <summary>
    /// View class for business entity <see cref="Lanlavik.PV.Common.Supply.Fertilizer.FertilizerComponentDataSetDescription"/> in package <b>PVSupplyFertilizer</b>.
    /// </summary>
    public class FertilizerComponentDataSetDescriptionView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Supply.Fertilizer.FertilizerComponentDataSetDescription>
    {
        private const string GeneratorName = "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator";
        private const string GeneratorVersion = "12.34.0.0";

        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public static readonly EntityInstanceProperty<FertilizerComponentDataSetDescription, FertilizerComponentDataSetDescriptionView> FertilizerComponentDataSetDescriptionViewInstance;
        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public static readonly EntityValueProperty<FertilizerComponentDataSetDescription, FertilizerComponentDataSetDescriptionView, decimal?> NProperty;
        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public static readonly EntityValueProperty<FertilizerComponentDataSetDescription, FertilizerComponentDataSetDescriptionView, decimal?> P2O5Property;
        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public static readonly EntityValueProperty<FertilizerComponentDataSetDescription, FertilizerComponentDataSetDescriptionView, decimal?> K2OProperty;
        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public static readonly EntityValueProperty<FertilizerComponentDataSetDescription, FertilizerComponentDataSetDescriptionView, decimal?> CaOProperty;
        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public static readonly EntityValueProperty<FertilizerComponentDataSetDescription, FertilizerComponentDataSetDescriptionView, decimal?> MgOProperty;
        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public static readonly EntityValueProperty<FertilizerComponentDataSetDescription, FertilizerComponentDataSetDescriptionView, decimal?> SO3Property;
        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public static readonly EntityValueProperty<FertilizerComponentDataSetDescription, FertilizerComponentDataSetDescriptionView, decimal?> Na2OProperty;
        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public static readonly EntityValueProperty<FertilizerComponentDataSetDescription, FertilizerComponentDataSetDescriptionView, decimal?> BProperty;
        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public static readonly EntityValueProperty<FertilizerComponentDataSetDescription, FertilizerComponentDataSetDescriptionView, decimal?> CuProperty;
        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public static readonly EntityValueProperty<FertilizerComponentDataSetDescription, FertilizerComponentDataSetDescriptionView, decimal?> ZnProperty;
        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public static readonly EntityValueProperty<FertilizerComponentDataSetDescription, FertilizerComponentDataSetDescriptionView, decimal?> MnProperty;
        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public static readonly EntityValueProperty<FertilizerComponentDataSetDescription, FertilizerComponentDataSetDescriptionView, decimal?> FeProperty;
        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public static readonly EntityValueProperty<FertilizerComponentDataSetDescription, FertilizerComponentDataSetDescriptionView, decimal?> MoProperty;
        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public static readonly EntityValueProperty<FertilizerComponentDataSetDescription, FertilizerComponentDataSetDescriptionView, decimal?> CoProperty;
        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public static readonly EntityValueProperty<FertilizerComponentDataSetDescription, FertilizerComponentDataSetDescriptionView, decimal?> OrganicMatterProperty;
        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public static readonly EntityValueProperty<FertilizerComponentDataSetDescription, FertilizerComponentDataSetDescriptionView, decimal?> DryMatterProperty;
        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public static readonly EntityValueProperty<FertilizerComponentDataSetDescription, FertilizerComponentDataSetDescriptionView, decimal?> C_NProperty;
        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public static readonly EntityValueProperty<FertilizerComponentDataSetDescription, FertilizerComponentDataSetDescriptionView, decimal?> NH4Property;
        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public static readonly EntityValueProperty<FertilizerComponentDataSetDescription, FertilizerComponentDataSetDescriptionView, decimal?> LivestockOriginProperty;
        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public static readonly EntityValueProperty<FertilizerComponentDataSetDescription, FertilizerComponentDataSetDescriptionView, bool?> IsStandardizedOrApprovedProperty;

        static FertilizerComponentDataSetDescriptionView()
        {
            FertilizerComponentDataSetDescriptionViewInstance = new EntityInstanceProperty<FertilizerComponentDataSetDescription, FertilizerComponentDataSetDescriptionView>();
            NProperty = CreateDecimalProperty("N");
            P2O5Property = CreateDecimalProperty("P2O5");
            K2OProperty = CreateDecimalProperty("K2O");
            CaOProperty = CreateDecimalProperty("CaO");
            MgOProperty = CreateDecimalProperty("MgO");
            SO3Property = CreateDecimalProperty("SO3");
            Na2OProperty = CreateDecimalProperty("Na2O");
            BProperty = CreateDecimalProperty("B");
            CuProperty = CreateDecimalProperty("Cu");
            ZnProperty = CreateDecimalProperty("Zn");
            MnProperty = CreateDecimalProperty("Mn");
            FeProperty = CreateDecimalProperty("Fe");
            MoProperty = CreateDecimalProperty("Mo");
            CoProperty = CreateDecimalProperty("Co");
            OrganicMatterProperty = CreateDecimalProperty("OrganicMatter");
            DryMatterProperty = CreateDecimalProperty("DryMatter");
            C_NProperty = CreateDecimalProperty("C_N");
            NH4Property = CreateDecimalProperty("NH4");
            LivestockOriginProperty = CreateDecimalProperty("LivestockOrigin");
            IsStandardizedOrApprovedProperty = new EntityValueProperty<FertilizerComponentDataSetDescription, FertilizerComponentDataSetDescriptionView, bool?>("IsStandardizedOrApproved");

            ApplyFormat(NProperty, "###0.###");
            ApplyFormat(P2O5Property, "###0.###");
            ApplyFormat(K2OProperty, "###0.###");
            ApplyFormat(CaOProperty, "###0.###");
            ApplyFormat(MgOProperty, "###0.###");
            ApplyFormat(SO3Property, "###0.###");
            ApplyFormat(Na2OProperty, "###0.###");
            ApplyFormat(BProperty, "###0.###");
            ApplyFormat(CuProperty, "###0.###");
            ApplyFormat(ZnProperty, "###0.###");
            ApplyFormat(MnProperty, "###0.###");
            ApplyFormat(FeProperty, "###0.###");
            ApplyFormat(MoProperty, "###0.###");
            ApplyFormat(CoProperty, "###0.###");
            ApplyFormat(OrganicMatterProperty, "##0.###");
            ApplyFormat(DryMatterProperty, "##0.###");
            ApplyFormat(C_NProperty, "###0.###");
            ApplyFormat(NH4Property, "###0.###");
            ApplyFormat(LivestockOriginProperty, "##0.##");
        }

        private static EntityValueProperty<FertilizerComponentDataSetDescription, FertilizerComponentDataSetDescriptionView, decimal?> CreateDecimalProperty(string name)
        {
            return new EntityValueProperty<FertilizerComponentDataSetDescription, FertilizerComponentDataSetDescriptionView, decimal?>(name);
        }

        private static void ApplyFormat(EntityValueProperty<FertilizerComponentDataSetDescription, FertilizerComponentDataSetDescriptionView, decimal?> property, string format)
        {
            property.FixedDecimal = true;
            property.FixedInteger = true;
            property.FormatText = format;
            property.InputFormatText = format;
        }

        /// <summary>
        /// Transforms the description component ratio compared to referential.
        /// </summary>
        /// <param name="referentialValues">The referential values.</param>
        public void ComputeComponentDataRatio(Lanlavik.PV.Common.Supply.Fertilizer.FertilizerComponentDataSetDescription referentialValues)
        {
            if(N.HasValue)
            {
                if(N.Value != 0m && referentialValues.N != 0m)
                {
                    BeginEdit();

                    if(NH4.HasValue && referentialValues.NH4 != 0m)
                    {
                        NH4 = N.Value * (referentialValues.NH4 / referentialValues.N);
                    }

                    if(P2O5.HasValue && referentialValues.P2O5 != 0m)
                    {
                        P2O5 = N.Value * (referentialValues.P2O5 / referentialValues.N);
                    }

                    if(K2O.HasValue && referentialValues.K2O != 0m)
                    {
                        K2O = N.Value * (referentialValues.K2O / referentialValues.N);
                    }

                    if(MgO.HasValue && referentialValues.MgO!= 0m)
                    {
                        MgO = N.Value * (referentialValues.MgO / referentialValues.N);
                    }

                    if(CaO.HasValue && referentialValues.CaO!= 0m)
                    {
                        CaO = N.Value * (referentialValues.CaO / referentialValues.N);
                    }

                    if(SO3.HasValue && referentialValues.SO3 != 0m)
                    {
                        SO3 = N.Value * (referentialValues.SO3 / referentialValues.N);
                    }
                }
            }
        }

        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public decimal? N
        {
            get { return GetValue<decimal?>(NProperty); }
            set { SetValue<decimal?>(NProperty, value); }
        }

        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public decimal? P2O5
        {
            get { return GetValue<decimal?>(P2O5Property); }
            set { SetValue<decimal?>(P2O5Property, value); }
        }

        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public decimal? K2O
        {
            get { return GetValue<decimal?>(K2OProperty); }
            set { SetValue<decimal?>(K2OProperty, value); }
        }

        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public decimal? CaO
        {
            get { return GetValue<decimal?>(CaOProperty); }
            set { SetValue<decimal?>(CaOProperty, value); }
        }

        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public decimal? MgO
        {
            get { return GetValue<decimal?>(MgOProperty); }
            set { SetValue<decimal?>(MgOProperty, value); }
        }

        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public decimal? SO3
        {
            get { return GetValue<decimal?>(SO3Property); }
            set { SetValue<decimal?>(SO3Property, value); }
        }

        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public decimal? Na2O
        {
            get { return GetValue<decimal?>(Na2OProperty); }
            set { SetValue<decimal?>(Na2OProperty, value); }
        }

        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public decimal? B
        {
            get { return GetValue<decimal?>(BProperty); }
            set { SetValue<decimal?>(BProperty, value); }
        }

        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public decimal? Cu
        {
            get { return GetValue<decimal?>(CuProperty); }
            set { SetValue<decimal?>(CuProperty, value); }
        }

        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public decimal? Zn
        {
            get { return GetValue<decimal?>(ZnProperty); }
            set { SetValue<decimal?>(ZnProperty, value); }
        }

        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public decimal? Mn
        {
            get { return GetValue<decimal?>(MnProperty); }
            set { SetValue<decimal?>(MnProperty, value); }
        }

        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public decimal? Fe
        {
            get { return GetValue<decimal?>(FeProperty); }
            set { SetValue<decimal?>(FeProperty, value); }
        }

        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public decimal? Mo
        {
            get { return GetValue<decimal?>(MoProperty); }
            set { SetValue<decimal?>(MoProperty, value); }
        }

        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public decimal? Co
        {
            get { return GetValue<decimal?>(CoProperty); }
            set { SetValue<decimal?>(CoProperty, value); }
        }

        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public decimal? OrganicMatter
        {
            get { return GetValue<decimal?>(OrganicMatterProperty); }
            set { SetValue<decimal?>(OrganicMatterProperty, value); }
        }

        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public decimal? DryMatter
        {
            get { return GetValue<decimal?>(DryMatterProperty); }
            set { SetValue<decimal?>(DryMatterProperty, value); }
        }

        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public decimal? C_N
        {
            get { return GetValue<decimal?>(C_NProperty); }
            set { SetValue<decimal?>(C_NProperty, value); }
        }

        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public decimal? NH4
        {
            get { return GetValue<decimal?>(NH4Property); }
            set { SetValue<decimal?>(NH4Property, value); }
        }

        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public decimal? LivestockOrigin
        {
            get { return GetValue<decimal?>(LivestockOriginProperty); }
            set { SetValue<decimal?>(LivestockOriginProperty, value); }
        }

        [GeneratedCode(GeneratorName, GeneratorVersion)]
        public bool? IsStandardizedOrApproved
        {
            get { return GetValue<bool?>(IsStandardizedOrApprovedProperty); }
            set { SetValue<bool?>(IsStandardizedOrApprovedProperty, value); }
        }

    }
}
