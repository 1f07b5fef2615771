using System;
using System.CodeDom.Compiler;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Supply.Fertilizer;

namespace Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer
{
	public class CuadernoContentSetDescriptionView : EntityViewBase<CuadernoContentSetDescription>
	{
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<CuadernoContentSetDescription, CuadernoContentSetDescriptionView> CuadernoContentSetDescriptionViewInstance = new EntityInstanceProperty<CuadernoContentSetDescription, CuadernoContentSetDescriptionView>();

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<CuadernoContentSetDescription, CuadernoContentSetDescriptionView, System.Nullable<System.Decimal>> OrganicNProperty = new EntityValueProperty<CuadernoContentSetDescription, CuadernoContentSetDescriptionView, System.Nullable<System.Decimal>>("OrganicN");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<CuadernoContentSetDescription, CuadernoContentSetDescriptionView, System.Nullable<System.Decimal>> NitricNProperty = new EntityValueProperty<CuadernoContentSetDescription, CuadernoContentSetDescriptionView, System.Nullable<System.Decimal>>("NitricN");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<CuadernoContentSetDescription, CuadernoContentSetDescriptionView, System.Nullable<System.Decimal>> UreaNProperty = new EntityValueProperty<CuadernoContentSetDescription, CuadernoContentSetDescriptionView, System.Nullable<System.Decimal>>("UreaN");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<CuadernoContentSetDescription, CuadernoContentSetDescriptionView, System.Nullable<System.Decimal>> SolubleP2O5Property = new EntityValueProperty<CuadernoContentSetDescription, CuadernoContentSetDescriptionView, System.Nullable<System.Decimal>>("SolubleP2O5");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<CuadernoContentSetDescription, CuadernoContentSetDescriptionView, System.Nullable<System.Decimal>> COTProperty = new EntityValueProperty<CuadernoContentSetDescription, CuadernoContentSetDescriptionView, System.Nullable<System.Decimal>>("COT");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<CuadernoContentSetDescription, CuadernoContentSetDescriptionView, System.Nullable<System.Decimal>> CdProperty = new EntityValueProperty<CuadernoContentSetDescription, CuadernoContentSetDescriptionView, System.Nullable<System.Decimal>>("Cd");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<CuadernoContentSetDescription, CuadernoContentSetDescriptionView, System.Nullable<System.Decimal>> PbProperty = new EntityValueProperty<CuadernoContentSetDescription, CuadernoContentSetDescriptionView, System.Nullable<System.Decimal>>("Pb");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<CuadernoContentSetDescription, CuadernoContentSetDescriptionView, System.Nullable<System.Decimal>> NiProperty = new EntityValueProperty<CuadernoContentSetDescription, CuadernoContentSetDescriptionView, System.Nullable<System.Decimal>>("Ni");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<CuadernoContentSetDescription, CuadernoContentSetDescriptionView, System.Nullable<System.Decimal>> HgProperty = new EntityValueProperty<CuadernoContentSetDescription, CuadernoContentSetDescriptionView, System.Nullable<System.Decimal>>("Hg");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<CuadernoContentSetDescription, CuadernoContentSetDescriptionView, System.Nullable<System.Decimal>> CrProperty = new EntityValueProperty<CuadernoContentSetDescription, CuadernoContentSetDescriptionView, System.Nullable<System.Decimal>>("Cr");

		static CuadernoContentSetDescriptionView()
		{
			OrganicNProperty.FixedDecimal = true;
			OrganicNProperty.FixedInteger = true;
			OrganicNProperty.FormatText = "###0.###";
			OrganicNProperty.InputFormatText = "###0.###";
			NitricNProperty.FixedDecimal = true;
			NitricNProperty.FixedInteger = true;
			NitricNProperty.FormatText = "###0.###";
			NitricNProperty.InputFormatText = "###0.###";
			UreaNProperty.FixedDecimal = true;
			UreaNProperty.FixedInteger = true;
			UreaNProperty.FormatText = "###0.###";
			UreaNProperty.InputFormatText = "###0.###";
			COTProperty.FixedDecimal = true;
			COTProperty.FixedInteger = true;
			COTProperty.FormatText = "###0.###";
			COTProperty.InputFormatText = "###0.###";
			SolubleP2O5Property.FixedDecimal = true;
			SolubleP2O5Property.FixedInteger = true;
			SolubleP2O5Property.FormatText = "###0.###";
			SolubleP2O5Property.InputFormatText = "###0.###";
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CuadernoContentSetDescriptionView" /> class.
		/// </summary>
		public CuadernoContentSetDescriptionView()
		{
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Decimal> OrganicN { get { return GetValue<System.Nullable<System.Decimal>>(OrganicNProperty); } set { SetValue<System.Nullable<System.Decimal>>(OrganicNProperty, value); } }

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Decimal> NitricN { get { return GetValue<System.Nullable<System.Decimal>>(NitricNProperty); } set { SetValue<System.Nullable<System.Decimal>>(NitricNProperty, value); } }

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Decimal> UreaN { get { return GetValue<System.Nullable<System.Decimal>>(UreaNProperty); } set { SetValue<System.Nullable<System.Decimal>>(UreaNProperty, value); } }

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Decimal> SolubleP2O5 { get { return GetValue<System.Nullable<System.Decimal>>(SolubleP2O5Property); } set { SetValue<System.Nullable<System.Decimal>>(SolubleP2O5Property, value); } }

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Decimal> COT { get { return GetValue<System.Nullable<System.Decimal>>(COTProperty); } set { SetValue<System.Nullable<System.Decimal>>(COTProperty, value); } }

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Decimal> Cd { get { return GetValue<System.Nullable<System.Decimal>>(CdProperty); } set { SetValue<System.Nullable<System.Decimal>>(CdProperty, value); } }

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Decimal> Pb { get { return GetValue<System.Nullable<System.Decimal>>(PbProperty); } set { SetValue<System.Nullable<System.Decimal>>(PbProperty, value); } }

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Decimal> Ni { get { return GetValue<System.Nullable<System.Decimal>>(NiProperty); } set { SetValue<System.Nullable<System.Decimal>>(NiProperty, value); } }

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Decimal> Hg { get { return GetValue<System.Nullable<System.Decimal>>(HgProperty); } set { SetValue<System.Nullable<System.Decimal>>(HgProperty, value); } }

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Decimal> Cr { get { return GetValue<System.Nullable<System.Decimal>>(CrProperty); } set { SetValue<System.Nullable<System.Decimal>>(CrProperty, value); } }
	}
}
