namespace Lanlavik.PV.Core.Parcels.Plot.PERSynthesis
{
	using System;
	using System.CodeDom.Compiler;
	using System.Diagnostics.CodeAnalysis;
	using Lanlavik.Windows.Data;
	using Lanlavik.Windows.Data.PropertyDescription;
	
	
	/// <summary>
	/// Vue des données de l'entité 'PLVHSynthesis'.
	/// </summary>
	public partial class PLVHSynthesisView : EntityViewBase<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis>
	{
		/// <summary>
		/// Propriété déclarant l'instance de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView> PLVHSynthesisViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView>();
		
		/// <summary>
		/// Propriété déclarant la liste '<see cref="PLVHSynthesisNeedsItems" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesisNeedsItem, PLVHSynthesisNeedsItemView> PLVHSynthesisNeedsItemsProperty = new EntityListProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesisNeedsItem, PLVHSynthesisNeedsItemView>("PLVHSynthesisNeedsItems");
		
		/// <summary>
		/// Propriété déclarant la liste '<see cref="PLVHSynthesisContributionsItem" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesisContributionsItem, PLVHSynthesisContributionsItemView> PLVHSynthesisContributionsItemProperty = new EntityListProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesisContributionsItem, PLVHSynthesisContributionsItemView>("PLVHSynthesisContributionsItem");
		
		/// <summary>
		/// Liste 'PLVHSynthesisNeedsItems' de <see cref="PLVHSynthesisView"/> des éléments de type '<see cref="PLVHSynthesisNeedsItemView" />'.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public ListView<PLVHSynthesisNeedsItemView> PLVHSynthesisNeedsItems
		{
			get
			{
				return this.GetValue<ListView<PLVHSynthesisNeedsItemView>>(PLVHSynthesisNeedsItemsProperty);
			}
		}
		
		/// <summary>
		/// Liste 'PLVHSynthesisContributionsItem' de <see cref="PLVHSynthesisView"/> des éléments de type '<see cref="PLVHSynthesisContributionsItemView" />'.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public ListView<PLVHSynthesisContributionsItemView> PLVHSynthesisContributionsItem
		{
			get
			{
				return this.GetValue<ListView<PLVHSynthesisContributionsItemView>>(PLVHSynthesisContributionsItemProperty);
			}
		}
		
		/// <summary>
		/// Propriété déclarant '<see cref="FodderConso" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>> FodderConsoProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>>("FodderConso");
		
		/// <summary>
		/// Propriété déclarant '<see cref="CoarseFodderConso" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>> CoarseFodderConsoProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>>("CoarseFodderConso");
		
		/// <summary>
		/// Propriété déclarant '<see cref="GrassConso" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>> GrassConsoProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>>("GrassConso");
		
		/// <summary>
		/// Propriété déclarant '<see cref="ConcentrateConso" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>> ConcentrateConsoProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>>("ConcentrateConso");
		
		/// <summary>
		/// Propriété déclarant '<see cref="TotalCoarseConso" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>> TotalCoarseConsoProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>>("TotalCoarseConso");
		
		/// <summary>
		/// Propriété déclarant '<see cref="SummeringFodderConso" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>> SummeringFodderConsoProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>>("SummeringFodderConso");
		
		/// <summary>
		/// Propriété déclarant '<see cref="SummeringConcentrateConso" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>> SummeringConcentrateConsoProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>>("SummeringConcentrateConso");
		
		/// <summary>
		/// Propriété déclarant '<see cref="TotalFodderProduction" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>> TotalFodderProductionProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>>("TotalFodderProduction");
		
		/// <summary>
		/// Propriété déclarant '<see cref="MeadowFodderProduction" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>> MeadowFodderProductionProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>>("MeadowFodderProduction");
		
		/// <summary>
		/// Propriété déclarant '<see cref="OtherFodderProduction" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>> OtherFodderProductionProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>>("OtherFodderProduction");
		
		/// <summary>
		/// Propriété déclarant '<see cref="SoldMeadowFodder" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>> SoldMeadowFodderProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>>("SoldMeadowFodder");
		
		/// <summary>
		/// Propriété déclarant '<see cref="SoldOtherFodder" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>> SoldOtherFodderProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>>("SoldOtherFodder");
		
		/// <summary>
		/// Propriété déclarant '<see cref="PurchasedMeadowFodder" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>> PurchasedMeadowFodderProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>>("PurchasedMeadowFodder");
		
		/// <summary>
		/// Propriété déclarant '<see cref="PurchasedOtherFodder" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>> PurchasedOtherFodderProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>>("PurchasedOtherFodder");
		
		/// <summary>
		/// Propriété déclarant '<see cref="OutForageAreaFodder" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>> OutForageAreaFodderProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>>("OutForageAreaFodder");
		
		/// <summary>
		/// Propriété déclarant '<see cref="PurchasedAgroFodder" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>> PurchasedAgroFodderProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>>("PurchasedAgroFodder");
		
		/// <summary>
		/// Propriété déclarant '<see cref="ConservationLossFodder" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>> ConservationLossFodderProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>>("ConservationLossFodder");
		
		/// <summary>
		/// Propriété déclarant '<see cref="DryMatterMarginErrorFodder" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>> DryMatterMarginErrorFodderProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>>("DryMatterMarginErrorFodder");
		
		/// <summary>
		/// Propriété déclarant '<see cref="MeadowPercent" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>> MeadowPercentProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>>("MeadowPercent");
		
		/// <summary>
		/// Propriété déclarant '<see cref="SubProductsPercent" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>> SubProductsPercentProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>>("SubProductsPercent");
		
		/// <summary>
		/// Propriété déclarant '<see cref="ConcentratePercent" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>> ConcentratePercentProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<decimal>>("ConcentratePercent");
		
		/// <summary>
		/// Propriété déclarant '<see cref="MeadowPercentObjective" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<int>> MeadowPercentObjectiveProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<int>>("MeadowPercentObjective");
		
		/// <summary>
		/// Propriété déclarant '<see cref="IsPLVHCompliant" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<bool>> IsPLVHCompliantProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, PLVHSynthesisView, System.Nullable<bool>>("IsPLVHCompliant");
		
		/// <summary>
		/// Valeur de '<see cref="FodderConso" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> FodderConso
		{
			get
			{
				return this.GetValue(FodderConsoProperty);
			}
			set
			{
				this.SetValue(FodderConsoProperty, value);
			}
		}
		
		/// <summary>
		/// Valeur de '<see cref="CoarseFodderConso" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> CoarseFodderConso
		{
			get
			{
				return this.GetValue(CoarseFodderConsoProperty);
			}
			set
			{
				this.SetValue(CoarseFodderConsoProperty, value);
			}
		}
		
		/// <summary>
		/// Valeur de '<see cref="GrassConso" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> GrassConso
		{
			get
			{
				return this.GetValue(GrassConsoProperty);
			}
			set
			{
				this.SetValue(GrassConsoProperty, value);
			}
		}
		
		/// <summary>
		/// Valeur de '<see cref="ConcentrateConso" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> ConcentrateConso
		{
			get
			{
				return this.GetValue(ConcentrateConsoProperty);
			}
			set
			{
				this.SetValue(ConcentrateConsoProperty, value);
			}
		}
		
		/// <summary>
		/// Valeur de '<see cref="TotalCoarseConso" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> TotalCoarseConso
		{
			get
			{
				return this.GetValue(TotalCoarseConsoProperty);
			}
			set
			{
				this.SetValue(TotalCoarseConsoProperty, value);
			}
		}
		
		/// <summary>
		/// Valeur de '<see cref="SummeringFodderConso" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> SummeringFodderConso
		{
			get
			{
				return this.GetValue(SummeringFodderConsoProperty);
			}
			set
			{
				this.SetValue(SummeringFodderConsoProperty, value);
			}
		}
		
		/// <summary>
		/// Valeur de '<see cref="SummeringConcentrateConso" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> SummeringConcentrateConso
		{
			get
			{
				return this.GetValue(SummeringConcentrateConsoProperty);
			}
			set
			{
				this.SetValue(SummeringConcentrateConsoProperty, value);
			}
		}
		
		/// <summary>
		/// Valeur de '<see cref="TotalFodderProduction" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> TotalFodderProduction
		{
			get
			{
				return this.GetValue(TotalFodderProductionProperty);
			}
			set
			{
				this.SetValue(TotalFodderProductionProperty, value);
			}
		}
		
		/// <summary>
		/// Valeur de '<see cref="MeadowFodderProduction" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> MeadowFodderProduction
		{
			get
			{
				return this.GetValue(MeadowFodderProductionProperty);
			}
			set
			{
				this.SetValue(MeadowFodderProductionProperty, value);
			}
		}
		
		/// <summary>
		/// Valeur de '<see cref="OtherFodderProduction" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> OtherFodderProduction
		{
			get
			{
				return this.GetValue(OtherFodderProductionProperty);
			}
			set
			{
				this.SetValue(OtherFodderProductionProperty, value);
			}
		}
		
		/// <summary>
		/// Valeur de '<see cref="SoldMeadowFodder" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> SoldMeadowFodder
		{
			get
			{
				return this.GetValue(SoldMeadowFodderProperty);
			}
			set
			{
				this.SetValue(SoldMeadowFodderProperty, value);
			}
		}
		
		/// <summary>
		/// Valeur de '<see cref="SoldOtherFodder" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> SoldOtherFodder
		{
			get
			{
				return this.GetValue(SoldOtherFodderProperty);
			}
			set
			{
				this.SetValue(SoldOtherFodderProperty, value);
			}
		}
		
		/// <summary>
		/// Valeur de '<see cref="PurchasedMeadowFodder" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> PurchasedMeadowFodder
		{
			get
			{
				return this.GetValue(PurchasedMeadowFodderProperty);
			}
			set
			{
				this.SetValue(PurchasedMeadowFodderProperty, value);
			}
		}
		
		/// <summary>
		/// Valeur de '<see cref="PurchasedOtherFodder" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> PurchasedOtherFodder
		{
			get
			{
				return this.GetValue(PurchasedOtherFodderProperty);
			}
			set
			{
				this.SetValue(PurchasedOtherFodderProperty, value);
			}
		}
		
		/// <summary>
		/// Valeur de '<see cref="OutForageAreaFodder" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> OutForageAreaFodder
		{
			get
			{
				return this.GetValue(OutForageAreaFodderProperty);
			}
			set
			{
				this.SetValue(OutForageAreaFodderProperty, value);
			}
		}
		
		/// <summary>
		/// Valeur de '<see cref="PurchasedAgroFodder" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> PurchasedAgroFodder
		{
			get
			{
				return this.GetValue(PurchasedAgroFodderProperty);
			}
			set
			{
				this.SetValue(PurchasedAgroFodderProperty, value);
			}
		}
		
		/// <summary>
		/// Valeur de '<see cref="ConservationLossFodder" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> ConservationLossFodder
		{
			get
			{
				return this.GetValue(ConservationLossFodderProperty);
			}
			set
			{
				this.SetValue(ConservationLossFodderProperty, value);
			}
		}
		
		/// <summary>
		/// Valeur de '<see cref="DryMatterMarginErrorFodder" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> DryMatterMarginErrorFodder
		{
			get
			{
				return this.GetValue(DryMatterMarginErrorFodderProperty);
			}
			set
			{
				this.SetValue(DryMatterMarginErrorFodderProperty, value);
			}
		}
		
		/// <summary>
		/// Valeur de '<see cref="MeadowPercent" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> MeadowPercent
		{
			get
			{
				return this.GetValue(MeadowPercentProperty);
			}
			set
			{
				this.SetValue(MeadowPercentProperty, value);
			}
		}
		
		/// <summary>
		/// Valeur de '<see cref="SubProductsPercent" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> SubProductsPercent
		{
			get
			{
				return this.GetValue(SubProductsPercentProperty);
			}
			set
			{
				this.SetValue(SubProductsPercentProperty, value);
			}
		}
		
		/// <summary>
		/// Valeur de '<see cref="ConcentratePercent" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> ConcentratePercent
		{
			get
			{
				return this.GetValue(ConcentratePercentProperty);
			}
			set
			{
				this.SetValue(ConcentratePercentProperty, value);
			}
		}
		
		/// <summary>
		/// Valeur de '<see cref="MeadowPercentObjective" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<int> MeadowPercentObjective
		{
			get
			{
				return this.GetValue(MeadowPercentObjectiveProperty);
			}
			set
			{
				this.SetValue(MeadowPercentObjectiveProperty, value);
			}
		}
		
		/// <summary>
		/// Valeur de '<see cref="IsPLVHCompliant" />' de <see cref="PLVHSynthesisView" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<bool> IsPLVHCompliant
		{
			get
			{
				return this.GetValue(IsPLVHCompliantProperty);
			}
			set
			{
				this.SetValue(IsPLVHCompliantProperty, value);
			}
		}
	}
}
