using System.CodeDom.Compiler;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Settings.InputDebugParamsSettings
{
	public class DebugParamsItemView : EntityViewBase<DebugParamsItem>
	{
	    public bool IsValueChecked
	    {
            get
            {
                return ParameterValue == "1";
            }
            set
            {
                BeginEdit();
                if (value)
                {
                    ParameterValue = "1";
                }
                else
                {
                    ParameterValue = "0";
                }
            }
	    }



        #region Properties

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        static public readonly EntityInstanceProperty<DebugParamsItem, DebugParamsItemView> DebugParamsItemViewInstance = new EntityInstanceProperty<DebugParamsItem, DebugParamsItemView>();
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        static public readonly EntityValueProperty<DebugParamsItem, DebugParamsItemView, string> ParameterKeyProperty = new EntityValueProperty<DebugParamsItem, DebugParamsItemView, string>("ParameterKey");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        static public readonly EntityValueProperty<DebugParamsItem, DebugParamsItemView, string> ParameterValueProperty = new EntityValueProperty<DebugParamsItem, DebugParamsItemView, string>("ParameterValue");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        static public readonly EntityValueProperty<DebugParamsItem, DebugParamsItemView, string> DescriptionProperty = new EntityValueProperty<DebugParamsItem, DebugParamsItemView, string>("Description");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string ParameterKey
        {
            get
            {
                return GetValue(ParameterKeyProperty);
            }
            set
            {
                SetValue(ParameterKeyProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string ParameterValue
        {
            get
            {
                return GetValue(ParameterValueProperty);
            }
            set
            {
                SetValue(ParameterValueProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Description
        {
            get
            {
                return GetValue(DescriptionProperty);
            }
            set
            {
                SetValue(DescriptionProperty, value);
            }
        }

        #endregion

    }
}
