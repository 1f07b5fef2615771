/*
 * Adds display-only properties to the generated view, turning the meadow objective and the
 * nullable compliance flag into a warning visibility, a red or green brush and a localized text.
 */
using System.CodeDom.Compiler;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.Windows.Media;
using System.Windows;

namespace Lanlavik.PV.Core.Parcels.Plot.PERSynthesis
{
	public partial class PLVHSynthesisView : EntityViewBase<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis>
	{
		public Visibility RegionWarningVisibility
		{
			get
			{
				// Only an objective of exactly 0 shows the warning; a null objective compares
				// false, so it stays hidden, and Hidden keeps its layout space.
				if(MeadowPercentObjective == 0)
					return Visibility.Visible;
				
				return Visibility.Hidden;
			}
		}
		
		public Brush PLVHComplicanceIndicatorBackground
		{
			get
			{
				// Null counts as non-compliant, so only true gives green; each read builds a new
				// brush.
				if(IsPLVHCompliant == null || IsPLVHCompliant == false)
					return new SolidColorBrush(Colors.DarkRed);
				return new SolidColorBrush(Colors.DarkGreen);
			}
		}

		public string PLVHComplicanceIndicatorText
		{
			get
			{
				var resComplianceValue =
					IsPLVHCompliant == null || IsPLVHCompliant == false
						? "Core.Parcels.Plot.PERSynthesis.PERSynthesisForm.PLVHSynthesisComplianceNo"
						: "Core.Parcels.Plot.PERSynthesis.PERSynthesisForm.PLVHSynthesisComplianceYes";

				var complianceValue = ApplicationResources.Instance.GetString(resComplianceValue);
                    
				// Yields the label resource, " : ", then the Yes or No resource picked above.
				return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0} : {1}",
					ApplicationResources.Instance.GetString("Core.Parcels.Plot.PERSynthesis.PERSynthesisForm.PLVHSynthesisComplianceLabel"), complianceValue);
			}
		}
	}
}
