using System;
using System.CodeDom.Compiler;
using System.Windows;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Parcels.Plot.PERSynthesis;
namespace Lanlavik.PV.Core.Parcels.Plot.PERSynthesis
{
	public class SuissBilanzSynthesisItemView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.SuissBilanzSynthesisItem>
	{
		#region Static Fields
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]		
		public static readonly EntityInstanceProperty<SuissBilanzSynthesisItem, SuissBilanzSynthesisItemView> SuissBilanzSynthesisItemViewInstance;
		
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]		
		public static readonly EntityValueProperty<SuissBilanzSynthesisItem, SuissBilanzSynthesisItemView, string> LabelProperty;
		
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]		
		public static readonly EntityValueProperty<SuissBilanzSynthesisItem, SuissBilanzSynthesisItemView, Nullable<int>> NValueProperty;
		
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]		
		public static readonly EntityValueProperty<SuissBilanzSynthesisItem, SuissBilanzSynthesisItemView, Nullable<int>> PValueProperty;
		#endregion
		
		#region Static Constructor
		static SuissBilanzSynthesisItemView()
		{
			SuissBilanzSynthesisItemViewInstance = new EntityInstanceProperty<SuissBilanzSynthesisItem, SuissBilanzSynthesisItemView>();
			LabelProperty = new EntityValueProperty<SuissBilanzSynthesisItem, SuissBilanzSynthesisItemView, string>("Label");
			NValueProperty = new EntityValueProperty<SuissBilanzSynthesisItem, SuissBilanzSynthesisItemView, Nullable<int>>("NValue");
			PValueProperty = new EntityValueProperty<SuissBilanzSynthesisItem, SuissBilanzSynthesisItemView, Nullable<int>>("PValue");
		}
		#endregion
		
		#region Properties
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string Label
		{
			get
			{
				return this.GetValue(LabelProperty);
			}
			set
			{
				this.SetValue(LabelProperty, value);
			}
		}
		
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<int> NValue
		{
			get
			{
				return this.GetValue(NValueProperty);
			}
			set
			{
				this.SetValue(NValueProperty, value);
			}
		}
		
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<int> PValue
		{
			get
			{
				return this.GetValue(PValueProperty);
			}
			set
			{
				this.SetValue(PValueProperty, value);
			}
		}
		#endregion
	}
}
