using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Settings.InputGroupPrintingSettings
{
	[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
	public partial class GroupPrintingSettingsView : SettingsBaseView<GroupPrintingSettings>
	{		
		public GroupPrintingSettingsView() : base()
		{}
		
		public PrintingAssembly PrintingAssembly
		{
			get { return GetValue<PrintingAssembly>(PrintingAssemblyProperty); }
			set { SetValue(PrintingAssemblyProperty, value); }
		}

		public PrintingDestination PrintingDestination
		{
			get { return GetValue<PrintingDestination>(PrintingDestinationProperty); }
			set { SetValue(PrintingDestinationProperty, value); }
		}

		public Int16? PageNumberDisplayed
		{
			get { return GetValue<Int16?>(PageNumberDisplayedProperty); }
			set { SetValue(PageNumberDisplayedProperty, value); }
		}

		public Int16? IsPdfNameWithFarmCode
		{
			get { return GetValue<Int16?>(IsPdfNameWithFarmCodeProperty); }
			set { SetValue(IsPdfNameWithFarmCodeProperty, value); }
		}

		public Int16? IsPdfNameWithFarmSIRET
		{
			get { return GetValue<Int16?>(IsPdfNameWithFarmSIRETProperty); }
			set { SetValue(IsPdfNameWithFarmSIRETProperty, value); }
		}

		public Int16? IsPdfNameWithFarmPACId
		{
			get { return GetValue<Int16?>(IsPdfNameWithFarmPACIdProperty); }
			set { SetValue(IsPdfNameWithFarmPACIdProperty, value); }
		}

		public Int16? IsPdfNameWithFarmName
		{
			get { return GetValue<Int16?>(IsPdfNameWithFarmNameProperty); }
			set { SetValue(IsPdfNameWithFarmNameProperty, value); }
		}

		public Int16? IsPdfNameWithGroupPrintingName
		{
			get { return GetValue<Int16?>(IsPdfNameWithGroupPrintingNameProperty); }
			set { SetValue(IsPdfNameWithGroupPrintingNameProperty, value); }
		}

		public Int16? IsPdfNameWithHarvestYear
		{
			get { return GetValue<Int16?>(IsPdfNameWithHarvestYearProperty); }
			set { SetValue(IsPdfNameWithHarvestYearProperty, value); }
		}

		public Int16? IsPdfNameWithTimeStamp
		{
			get { return GetValue<Int16?>(IsPdfNameWithTimeStampProperty); }
			set { SetValue(IsPdfNameWithTimeStampProperty, value); }
		}

		public Guid ThirdId
		{
			get { return GetValue<Guid>(ThirdIdProperty); }
			set { SetValue(ThirdIdProperty, value); }
		}

		public IList<Guid> CollapsedDocumentCategoryIds
		{
			get { return GetValue<IList<Guid>>(CollapsedDocumentCategoryIdsProperty); }
			set { SetValue(CollapsedDocumentCategoryIdsProperty, value); }
		}
		
		public GroupPrintingSFTPSettingsView SFTPSettings
		{
			get { return GetValue<GroupPrintingSFTPSettingsView>(SFTPSettingsProperty); }
		}
		
		public Int16? IsExtranetPdfName
		{
			get { return GetValue<Int16?>(IsExtranetPdfNameProperty); }
			set { SetValue(IsExtranetPdfNameProperty, value); }
		}

		public Int16? IsPdfNameWithCategoryDocCode
		{
			get { return GetValue<Int16?>(IsPdfNameWithCategoryDocCodeProperty); }
			set { SetValue(IsPdfNameWithCategoryDocCodeProperty, value); }
		}
	
	}
	
	public partial class GroupPrintingSettingsView
	{
		// Strong typed entity instance property get
		public static readonly EntityInstanceProperty<GroupPrintingSettings, GroupPrintingSettingsView> GroupPrintingSettingsViewInstance = new EntityInstanceProperty<GroupPrintingSettings, GroupPrintingSettingsView>();

		// --- Properties ---
		public static readonly EntityValueProperty<GroupPrintingSettings, GroupPrintingSettingsView, PrintingAssembly> PrintingAssemblyProperty = new EntityValueProperty<GroupPrintingSettings, GroupPrintingSettingsView, PrintingAssembly>(nameof(PrintingAssembly));
		public static readonly EntityValueProperty<GroupPrintingSettings, GroupPrintingSettingsView, PrintingDestination> PrintingDestinationProperty = new EntityValueProperty<GroupPrintingSettings, GroupPrintingSettingsView, PrintingDestination>(nameof(PrintingDestination));
		public static readonly EntityValueProperty<GroupPrintingSettings, GroupPrintingSettingsView, Int16?> PageNumberDisplayedProperty = new EntityValueProperty<GroupPrintingSettings, GroupPrintingSettingsView, Int16?>(nameof(PageNumberDisplayed));
		public static readonly EntityValueProperty<GroupPrintingSettings, GroupPrintingSettingsView, Int16?> IsPdfNameWithFarmCodeProperty = new EntityValueProperty<GroupPrintingSettings, GroupPrintingSettingsView, Int16?>(nameof(IsPdfNameWithFarmCode));
		public static readonly EntityValueProperty<GroupPrintingSettings, GroupPrintingSettingsView, Int16?> IsPdfNameWithFarmSIRETProperty = new EntityValueProperty<GroupPrintingSettings, GroupPrintingSettingsView, Int16?>(nameof(IsPdfNameWithFarmSIRET));
		public static readonly EntityValueProperty<GroupPrintingSettings, GroupPrintingSettingsView, Int16?> IsPdfNameWithFarmPACIdProperty = new EntityValueProperty<GroupPrintingSettings, GroupPrintingSettingsView, Int16?>(nameof(IsPdfNameWithFarmPACId));
		public static readonly EntityValueProperty<GroupPrintingSettings, GroupPrintingSettingsView, Int16?> IsPdfNameWithFarmNameProperty = new EntityValueProperty<GroupPrintingSettings, GroupPrintingSettingsView, Int16?>(nameof(IsPdfNameWithFarmName));
		public static readonly EntityValueProperty<GroupPrintingSettings, GroupPrintingSettingsView, Int16?> IsPdfNameWithGroupPrintingNameProperty = new EntityValueProperty<GroupPrintingSettings, GroupPrintingSettingsView, Int16?>(nameof(IsPdfNameWithGroupPrintingName));
		public static readonly EntityValueProperty<GroupPrintingSettings, GroupPrintingSettingsView, Int16?> IsPdfNameWithHarvestYearProperty = new EntityValueProperty<GroupPrintingSettings, GroupPrintingSettingsView, Int16?>(nameof(IsPdfNameWithHarvestYear));
		public static readonly EntityValueProperty<GroupPrintingSettings, GroupPrintingSettingsView, Int16?> IsPdfNameWithTimeStampProperty = new EntityValueProperty<GroupPrintingSettings, GroupPrintingSettingsView, Int16?>(nameof(IsPdfNameWithTimeStamp));
		public static readonly EntityValueProperty<GroupPrintingSettings, GroupPrintingSettingsView, Guid> ThirdIdProperty = new EntityValueProperty<GroupPrintingSettings, GroupPrintingSettingsView, Guid>(nameof(ThirdId));
		public static readonly EntityListPrimitiveProperty<GroupPrintingSettings, GroupPrintingSettingsView, Guid> CollapsedDocumentCategoryIdsProperty = new EntityListPrimitiveProperty<GroupPrintingSettings, GroupPrintingSettingsView, Guid>(nameof(CollapsedDocumentCategoryIds));
		public static readonly EntityReferenceProperty<GroupPrintingSettings, GroupPrintingSettingsView, GroupPrintingSFTPSettings, GroupPrintingSFTPSettingsView> SFTPSettingsProperty = new EntityReferenceProperty<GroupPrintingSettings, GroupPrintingSettingsView, GroupPrintingSFTPSettings, GroupPrintingSFTPSettingsView>(nameof(SFTPSettings));
		public static readonly EntityValueProperty<GroupPrintingSettings, GroupPrintingSettingsView, Int16?> IsExtranetPdfNameProperty = new EntityValueProperty<GroupPrintingSettings, GroupPrintingSettingsView, Int16?>(nameof(IsExtranetPdfName));
		public static readonly EntityValueProperty<GroupPrintingSettings, GroupPrintingSettingsView, Int16?> IsPdfNameWithCategoryDocCodeProperty = new EntityValueProperty<GroupPrintingSettings, GroupPrintingSettingsView, Int16?>(nameof(IsPdfNameWithCategoryDocCode));
	}
}
