using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Core.Third;

namespace Lanlavik.PV.Core.Third.FarmLabor.InputFarmLabor
{
	public class FarmLaborDescriptionView : EntityViewBase<FarmLaborDescription>
	{
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<FarmLaborDescription, FarmLaborDescriptionView> FarmLaborDescriptionViewInstance = new EntityInstanceProperty<FarmLaborDescription, FarmLaborDescriptionView>();

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmLaborDescription, FarmLaborDescriptionView, System.Guid> IdProperty = new EntityValueProperty<FarmLaborDescription, FarmLaborDescriptionView, System.Guid>("Id");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmLaborDescription, FarmLaborDescriptionView, System.Nullable<System.DateTime>> StartingDateProperty = new EntityValueProperty<FarmLaborDescription, FarmLaborDescriptionView, System.Nullable<System.DateTime>>("StartingDate");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmLaborDescription, FarmLaborDescriptionView, System.Nullable<System.DateTime>> EndingDateProperty = new EntityValueProperty<FarmLaborDescription, FarmLaborDescriptionView, System.Nullable<System.DateTime>>("EndingDate");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmLaborDescription, FarmLaborDescriptionView, System.Guid> FarmGroupIdProperty = new EntityValueProperty<FarmLaborDescription, FarmLaborDescriptionView, System.Guid>("FarmGroupId");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListPrimitiveProperty<FarmLaborDescription, FarmLaborDescriptionView, System.Guid> SyncFarmIdsProperty = new EntityListPrimitiveProperty<FarmLaborDescription, FarmLaborDescriptionView, System.Guid>("SyncFarmIds");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmLaborDescription, FarmLaborDescriptionView, FarmLaborKinds> FarmLaborKindProperty = new EntityValueProperty<FarmLaborDescription, FarmLaborDescriptionView, FarmLaborKinds>("FarmLaborKind");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmLaborDescription, FarmLaborDescriptionView, Nullable<System.Int16>> IsVisibleProperty = new EntityValueProperty<FarmLaborDescription, FarmLaborDescriptionView, Nullable<System.Int16>>("IsVisible");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmLaborDescription, FarmLaborDescriptionView, System.String> IdentificationProperty = new EntityValueProperty<FarmLaborDescription, FarmLaborDescriptionView, System.String>("Identification");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmLaborDescription, FarmLaborDescriptionView, Nullable<System.Int32>> OrderProperty = new EntityValueProperty<FarmLaborDescription, FarmLaborDescriptionView, Nullable<System.Int32>>("Order");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmLaborDescription, FarmLaborDescriptionView, System.String> ROPONumberProperty = new EntityValueProperty<FarmLaborDescription, FarmLaborDescriptionView, System.String>("ROPONumber");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmLaborDescription, FarmLaborDescriptionView, System.Nullable<System.DateTime>> ExpirationDateProperty = new EntityValueProperty<FarmLaborDescription, FarmLaborDescriptionView, System.Nullable<System.DateTime>>("ExpirationDate");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmLaborDescription, FarmLaborDescriptionView, System.String> DeliveryNameProperty = new EntityValueProperty<FarmLaborDescription, FarmLaborDescriptionView, System.String>("DeliveryName");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmLaborDescription, FarmLaborDescriptionView, System.Nullable<System.DateTime>> DeliveryDateProperty = new EntityValueProperty<FarmLaborDescription, FarmLaborDescriptionView, System.Nullable<System.DateTime>>("DeliveryDate");

		static FarmLaborDescriptionView()
		{
			((ValuePropertyDescriptor<FarmLaborDescription, FarmLaborDescriptionView, System.String>)ROPONumberProperty).MaxLength = 20;
			((ValuePropertyDescriptor<FarmLaborDescription, FarmLaborDescriptionView, Nullable<System.Int32>>)OrderProperty).MaxLength = 6;
			((ValuePropertyDescriptor<FarmLaborDescription, FarmLaborDescriptionView, Nullable<System.Int32>>)OrderProperty).MinValue = 0;
			((ValuePropertyDescriptor<FarmLaborDescription, FarmLaborDescriptionView, Nullable<System.Int32>>)OrderProperty).MaxValue = 999999;
			((ValuePropertyDescriptor<FarmLaborDescription, FarmLaborDescriptionView, System.String>)DeliveryNameProperty).MaxLength = 35;
			IdentificationProperty.Changing += IdentificationProperty_Changing;
			StartingDateProperty.Changed += StartingDateProperty_Changed;
			EndingDateProperty.Changed += EndingDateProperty_Changed;
		}

		private static void EndingDateProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FarmLaborDescription, FarmLaborDescriptionView, System.Nullable<System.DateTime>> e)
		{
			StartingDateProperty.ClearViolations(e.EntityView);
		}

		private static void StartingDateProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FarmLaborDescription, FarmLaborDescriptionView, System.Nullable<System.DateTime>> e)
		{
			EndingDateProperty.ClearViolations(e.EntityView);
		}

		private static void IdentificationProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<FarmLaborDescription, FarmLaborDescriptionView, System.String> e)
		{
			if (!String.IsNullOrEmpty(e.ProposedValue))
			{
				BusinessResult businessResult = new BusinessResult();
				var rule = new FormatRule();

				var inseeTest =
					((e.EntityView.ParentView as ThirdView<Lanlavik.PV.Common.Third.FarmLabor.FarmLabor>).UpdatingEntity);

				rule.CheckInseeFormat(e.ProposedValue, inseeTest.ThirdDescription.PostalAddress.CountryCodeISO,
					businessResult);
				if (businessResult.HasViolations())
					e.BusinessResult.EntitiesRef[e.EntityView.Entity].PropertiesRef[IdentificationProperty.Name].Violations.Add(BusinessErrorKindsPV.FieldRef.InputFormat, BusinessViolationLevel.Error, "Common.Message.InseeFormatError");
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid Id
		{
			get
			{
				return this.GetValue<System.Guid>(IdProperty);
			}
			set
			{
				this.SetValue<System.Guid>(IdProperty, value);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.DateTime> StartingDate
		{
			get
			{
				return this.GetValue<System.Nullable<System.DateTime>>(StartingDateProperty);
			}
			set
			{
				this.SetValue<System.Nullable<System.DateTime>>(StartingDateProperty, value);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.DateTime> EndingDate
		{
			get
			{
				return this.GetValue<System.Nullable<System.DateTime>>(EndingDateProperty);
			}
			set
			{
				this.SetValue<System.Nullable<System.DateTime>>(EndingDateProperty, value);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid FarmGroupId
		{
			get
			{
				return this.GetValue<System.Guid>(FarmGroupIdProperty);
			}
			set
			{
				this.SetValue<System.Guid>(FarmGroupIdProperty, value);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Collections.Generic.IList<System.Guid> SyncFarmIds
		{
			get
			{
				return this.GetValue<System.Collections.Generic.IList<System.Guid>>(SyncFarmIdsProperty);
			}
			set
			{
				this.SetValue<System.Collections.Generic.IList<System.Guid>>(SyncFarmIdsProperty, value);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Lanlavik.PV.Common.Third.FarmLabor.FarmLaborKinds FarmLaborKind
		{
			get
			{
				return this.GetValue<Lanlavik.PV.Common.Third.FarmLabor.FarmLaborKinds>(FarmLaborKindProperty);
			}
			set
			{
				this.SetValue<Lanlavik.PV.Common.Third.FarmLabor.FarmLaborKinds>(FarmLaborKindProperty, value);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Int16> IsVisible
		{
			get
			{
				return this.GetValue<System.Nullable<System.Int16>>(IsVisibleProperty);
			}
			set
			{
				this.SetValue<System.Nullable<System.Int16>>(IsVisibleProperty, value);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.String Identification
		{
			get
			{
				return this.GetValue<System.String>(IdentificationProperty);
			}
			set
			{
				this.SetValue<System.String>(IdentificationProperty, value);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Int32> Order
		{
			get
			{
				return this.GetValue<System.Nullable<System.Int32>>(OrderProperty);
			}
			set
			{
				this.SetValue<System.Nullable<System.Int32>>(OrderProperty, value);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.String ROPONumber
		{
			get
			{
				return this.GetValue<System.String>(ROPONumberProperty);
			}
			set
			{
				this.SetValue<System.String>(ROPONumberProperty, value);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.DateTime> ExpirationDate
		{
			get
			{
				return this.GetValue<System.Nullable<System.DateTime>>(ExpirationDateProperty);
			}
			set
			{
				this.SetValue<System.Nullable<System.DateTime>>(ExpirationDateProperty, value);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.String DeliveryName
		{
			get
			{
				return this.GetValue<System.String>(DeliveryNameProperty);
			}
			set
			{
				this.SetValue<System.String>(DeliveryNameProperty, value);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.DateTime> DeliveryDate
		{
			get
			{
				return this.GetValue<System.Nullable<System.DateTime>>(DeliveryDateProperty);
			}
			set
			{
				this.SetValue<System.Nullable<System.DateTime>>(DeliveryDateProperty, value);
			}
		}
	}
}
