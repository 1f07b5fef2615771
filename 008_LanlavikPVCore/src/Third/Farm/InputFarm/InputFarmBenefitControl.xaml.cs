/*
 * When focus leaves the benefit column of the benefits grid, the copy of a previous row value is
 * handled here with a business warning.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Third.Farm.InputFarm
{
	/// <summary>
	/// Interaction logic for InputFarmBenefitControl.xaml
	/// </summary>
	public partial class InputFarmBenefitControl : UIControl
	{
		public InputFarmBenefitControl()
		{
			InitializeComponent();
			xBenefits.PreviousDataValueCopying += XBenefits_PreviousDataValueCopying;
		}
		private void XBenefits_PreviousDataValueCopying(object sender, PreviousDataValueCopyingEventArgs e)
		{
			// Other columns are left to the grid's own handling.
			if (e.LostFocusColumn == xColumnBenefit)
			{
				BenefitView currentBenefitView = (BenefitView)e.CurrentItem;
				e.Handled = true;
				// Warns on BenefitKindId with the value 0 and the message key
				// Message.CopyErrorMessage, then puts the row back into edit mode.
				currentBenefitView.CheckBusinessWarning(() => currentBenefitView.BenefitKindId, 0, "Message.CopyErrorMessage");
				currentBenefitView.BeginEdit();
			}
		}
	}
}
