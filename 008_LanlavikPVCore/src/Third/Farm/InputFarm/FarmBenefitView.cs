using System;
using System.CodeDom.Compiler;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Third.Farm.InputFarm
{
	/// <summary>
	/// Class FarmBenefitView.
	/// </summary>
	[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
	public class FarmBenefitView : EntityViewBase<FarmBenefit>
	{
		#region Generated Properties

		#region EntityInstance

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<FarmBenefit, FarmBenefitView> FarmBenefitViewInstance = new EntityInstanceProperty<FarmBenefit, FarmBenefitView>();

		#endregion

		#region Properties

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmBenefit, FarmBenefitView, Guid> IdProperty = new EntityValueProperty<FarmBenefit, FarmBenefitView, Guid>("Id");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid Id
		{
			get { return GetValue<Guid>(IdProperty); }
			set { SetValue<Guid>(IdProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmBenefit, FarmBenefitView, Guid> HarvestYearIdProperty = new EntityValueProperty<FarmBenefit, FarmBenefitView, Guid>("HarvestYearId");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid HarvestYearId
		{
			get { return GetValue<Guid>(HarvestYearIdProperty); }
			set { SetValue<Guid>(HarvestYearIdProperty, value); }
		}

		#endregion

		#region Children Lists

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListProperty<FarmBenefit, FarmBenefitView, Benefit, BenefitView> BenefitsProperty = new EntityListProperty<FarmBenefit, FarmBenefitView, Benefit, BenefitView>("Benefits");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public ListView<BenefitView> Benefits
		{
			get { return GetValue<ListView<BenefitView>>(BenefitsProperty); }
		}

		#endregion

		#endregion

		#region Constructor

		/// <summary>
		/// Constructor of FarmBenefitView.
		/// </summary>
		public FarmBenefitView()
		{

		}
		#endregion
	}
}
