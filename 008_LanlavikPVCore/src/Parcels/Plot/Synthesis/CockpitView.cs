using System.CodeDom.Compiler;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Core.UI;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Parcels.Plot.Synthesis
{
	[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
	public class CockpitView : EntityViewBase<Cockpit>
	{
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<Cockpit, CockpitView> CockpitViewInstance =
			new EntityInstanceProperty<Cockpit, CockpitView>();

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<Cockpit, CockpitView, CropEconomic, CropEconomicView> CropEconomicProperty =
			new EntityReferenceProperty<Cockpit, CockpitView, CropEconomic, CropEconomicView>("CropEconomic");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<Cockpit, CockpitView, HarvestCockpit, HarvestCockpitView> HarvestCockpitProperty =
			new EntityReferenceProperty<Cockpit, CockpitView, HarvestCockpit, HarvestCockpitView>("HarvestCockpit");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<Cockpit, CockpitView, OperationItem, OperationItemView> OperationItemProperty =
			new EntityReferenceProperty<Cockpit, CockpitView, OperationItem, OperationItemView>("OperationItem");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public CropEconomicView CropEconomic => GetValue<CropEconomicView>(CropEconomicProperty);

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public HarvestCockpitView HarvestCockpit => GetValue<HarvestCockpitView>(HarvestCockpitProperty);

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public OperationItemView OperationItem => GetValue<OperationItemView>(OperationItemProperty);
	}
}
