using System.CodeDom.Compiler;
using Lanlavik.Data;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Settings.InputSpeSettings
{
	public class ExclusionParameterDistanceView : ExclusionParameterBaseView<ExclusionParameterDistance>
	{
		#region Properties

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		static public readonly EntityInstanceProperty<ExclusionParameterDistance, ExclusionParameterDistanceView> ExclusionParameterDistanceViewInstance = new EntityInstanceProperty<ExclusionParameterDistance, ExclusionParameterDistanceView>();
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		static public readonly EntityValueProperty<ExclusionParameterDistance, ExclusionParameterDistanceView, double?> DistanceProperty = new EntityValueProperty<ExclusionParameterDistance, ExclusionParameterDistanceView, global::System.Double?>("Distance");

        static ExclusionParameterDistanceView()
        {
            DistanceProperty.FilterCharMode = FilterCharMode.Keep;
            DistanceProperty.FilterChar = "+-";
            DistanceProperty.MaxLength = 3; // force longueur max.
            DistanceProperty.Changing += DistanceProperty_Changing;
        }

        private static void DistanceProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<ExclusionParameterDistance, ExclusionParameterDistanceView, double?> e)
        {
            if (!e.ProposedValue.HasValue)
            {
                e.CancelValue = true;
                return;
            }

            if (e.ProposedValue.Value < 0 || e.ProposedValue.Value > 999)
            {
                e.CancelValue = true;
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public double? Distance
		{
			get
			{
				return GetValue(DistanceProperty);
			}
			set
			{
				SetValue(DistanceProperty, value);
			}
		}

		#endregion
	}
}
