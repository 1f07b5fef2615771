using System.CodeDom.Compiler;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Fertilizing.InputFerti
{
    public class ResiduAnalysisDataView : EntityViewBase<Common.Fertilizing.ResiduAnalysisData>
    {
        #region Declaration of properties

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Common.Fertilizing.ResiduAnalysisData, ResiduAnalysisDataView>
            ResiduAnalysisDataViewInstance =
                new EntityInstanceProperty<Common.Fertilizing.ResiduAnalysisData, ResiduAnalysisDataView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Fertilizing.ResiduAnalysisData, ResiduAnalysisDataView, int?>
            IndexProperty =
                new EntityValueProperty<Common.Fertilizing.ResiduAnalysisData, ResiduAnalysisDataView, int?>("Index");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Fertilizing.ResiduAnalysisData, ResiduAnalysisDataView,
            decimal?> NO3Property = new EntityValueProperty<Common.Fertilizing.ResiduAnalysisData,
            ResiduAnalysisDataView, decimal?>("NO3");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Fertilizing.ResiduAnalysisData, ResiduAnalysisDataView,
            decimal?> NH4Property = new EntityValueProperty<Common.Fertilizing.ResiduAnalysisData,
            ResiduAnalysisDataView, decimal?>("NH4");

        #endregion

        #region Additional Infos

        /// <summary>
        /// Gets the right type of the NH4 value according to the horizon index.
        /// </summary>
        public RightType NH4RightType
        {
            get
            {
                if (Index == 1 || Index == 2)
                    return RightType.L;
                else
                    return RightType.R;
            }
        }

        #endregion

        #region Specific methods

        /// <summary>
        /// Translate index to horizon name.
        /// </summary>
        public string Horizon
        {
            get
            {
                string result;

                switch (Index) {
                    case 1:
                        result = "0_30";
                        break;
                    case 2:
                        result = "30_60";
                        break;
                    case 3:
                        result = "60_90";
                        break;
                    case 4:
                        result = "90_120";
                        break;
                    default:
                        return string.Empty;
                }

                return ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.Horizon_" + result);
            }
        }        

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? Index
        {
            get
            {
                return (int?)GetValue<int?>(IndexProperty);
            }
            set
            {
                int? castedValue = value;
                SetValue<int?>(IndexProperty, castedValue);
            }
        }


        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? NO3
        {
            get
            {
                return (decimal?)GetValue<decimal?>(NO3Property);
            }
            set
            {
                decimal? castedValue = value;
                SetValue<decimal?>(NO3Property, castedValue);
            }
        }

        #endregion


        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? NH4
        {
            get
            {
                return (decimal?)GetValue<decimal?>(NH4Property);
            }
            set
            {
                decimal? castedValue = value;
                SetValue<decimal?>(NH4Property, castedValue);
            }
        }


    }
}
