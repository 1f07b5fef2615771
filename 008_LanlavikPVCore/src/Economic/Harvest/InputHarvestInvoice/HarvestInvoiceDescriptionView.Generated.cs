#pragma warning disable

    namespace Lanlavik.PV.Core.Economic.Harvest.InputHarvestInvoice
{
	using System;

	using Lanlavik.Windows.Data.PropertyDescription;

	/// <summary>Vue attachée au nœud Lanlavik.PV.Common.Economic.Harvest.HarvestInvoiceDescription de type Métier.</summary>
	public partial class HarvestInvoiceDescriptionView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Economic.Harvest.HarvestInvoiceDescription>
	{
		/// <summary>Description de la propriété embarquée Instance</summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Economic.Harvest.HarvestInvoiceDescription, HarvestInvoiceDescriptionView> HarvestInvoiceDescriptionViewInstance;
		/// <summary>Description de la propriété Date</summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Economic.Harvest.HarvestInvoiceDescription, HarvestInvoiceDescriptionView, System.Nullable<System.DateTime>> DateProperty;
		/// <summary>Description de la propriété FarmId</summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Economic.Harvest.HarvestInvoiceDescription, HarvestInvoiceDescriptionView, System.Guid> FarmIdProperty;
		/// <summary>Description de la propriété HarvestYearId</summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Economic.Harvest.HarvestInvoiceDescription, HarvestInvoiceDescriptionView, System.Guid> HarvestYearIdProperty;
		/// <summary>Description de la propriété HarvestInvoiceKindId</summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Economic.Harvest.HarvestInvoiceDescription, HarvestInvoiceDescriptionView, Lanlavik.PV.Common.Economic.Harvest.HarvestInvoiceKind> HarvestInvoiceKindIdProperty;
		/// <summary>Description de la propriété ThirdId</summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Economic.Harvest.HarvestInvoiceDescription, HarvestInvoiceDescriptionView, System.Nullable<System.Guid>> ThirdIdProperty;
		/// <summary>Description de la propriété Code</summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Economic.Harvest.HarvestInvoiceDescription, HarvestInvoiceDescriptionView, string> CodeProperty;
		/// <summary>Description de la propriété Note</summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Economic.Harvest.HarvestInvoiceDescription, HarvestInvoiceDescriptionView, string> NoteProperty;

		static HarvestInvoiceDescriptionView()
		{
		    HarvestInvoiceDescriptionViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Economic.Harvest.HarvestInvoiceDescription, HarvestInvoiceDescriptionView>();
		    DateProperty = new EntityValueProperty<Lanlavik.PV.Common.Economic.Harvest.HarvestInvoiceDescription, HarvestInvoiceDescriptionView, System.Nullable<System.DateTime>>("Date");
		    FarmIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Economic.Harvest.HarvestInvoiceDescription, HarvestInvoiceDescriptionView, System.Guid>("FarmId");
		    HarvestYearIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Economic.Harvest.HarvestInvoiceDescription, HarvestInvoiceDescriptionView, System.Guid>("HarvestYearId");
		    HarvestInvoiceKindIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Economic.Harvest.HarvestInvoiceDescription, HarvestInvoiceDescriptionView, Lanlavik.PV.Common.Economic.Harvest.HarvestInvoiceKind>("HarvestInvoiceKindId");
		    ThirdIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Economic.Harvest.HarvestInvoiceDescription, HarvestInvoiceDescriptionView, System.Nullable<System.Guid>>("ThirdId");
		    CodeProperty = new EntityValueProperty<Lanlavik.PV.Common.Economic.Harvest.HarvestInvoiceDescription, HarvestInvoiceDescriptionView, string>("Code");
		    NoteProperty = new EntityValueProperty<Lanlavik.PV.Common.Economic.Harvest.HarvestInvoiceDescription, HarvestInvoiceDescriptionView, string>("Note");
		    ThirdIdProperty.Changed += ThirdIdProperty_Changed;
		    ThirdIdProperty.Changing += ThirdIdProperty_Changing;
		    HarvestInvoiceKindIdProperty.Changed += HarvestInvoiceKindIdProperty_Changed;
		    HarvestInvoiceKindIdProperty.Changing += HarvestInvoiceKindIdProperty_Changing;
		}

		/// <summary>Vue parente</summary>
		public new HarvestInvoiceVView Parent
		{
			[System.Diagnostics.CodeAnalysis.SuppressMessage("Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods")]
			get
			{
				return base.ParentView as HarvestInvoiceVView;
			}
		}

		/// <summary>Description de la date de la facture</summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.DateTime> Date
		{
			get
			{
				return this.GetValue(DateProperty);
			}

			set
			{
				this.SetValue(DateProperty, value);
			}
		}
	
		/// <summary>Description de l'exploitation</summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid FarmId
		{
			get
			{
				return this.GetValue(FarmIdProperty);
			}

			set
			{
				this.SetValue(FarmIdProperty, value);
			}
		}
	
		/// <summary>Description de l'année de récolte</summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid HarvestYearId
		{
			get
			{
				return this.GetValue(HarvestYearIdProperty);
			}

			set
			{
				this.SetValue(HarvestYearIdProperty, value);
			}
		}
	
		/// <summary>Description du type de facture</summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Lanlavik.PV.Common.Economic.Harvest.HarvestInvoiceKind HarvestInvoiceKindId
		{
			get
			{
				return this.GetValue(HarvestInvoiceKindIdProperty);
			}

			set
			{
				this.SetValue(HarvestInvoiceKindIdProperty, value);
			}
		}
	
		/// <summary>Description du tiers</summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Guid> ThirdId
		{
			get
			{
				return this.GetValue(ThirdIdProperty);
			}

			set
			{
				this.SetValue(ThirdIdProperty, value);
			}
		}
	
		/// <summary>Description du code de la facturé</summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string Code
		{
			get
			{
				return this.GetValue(CodeProperty);
			}

			set
			{
				this.SetValue(CodeProperty, value);
			}
		}
	
		/// <summary>Description de la note de la facturé</summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string Note
		{
			get
			{
				return this.GetValue(NoteProperty);
			}

			set
			{
				this.SetValue(NoteProperty, value);
			}
		}
	}
}
