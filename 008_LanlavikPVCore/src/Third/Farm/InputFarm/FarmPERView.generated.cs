using System;
using System.CodeDom.Compiler;
using System.Linq.Expressions;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Third.Farm.InputFarm
{
	/// <summary>
	/// View associated to the <see cref="FarmPER" /> entity.
	/// </summary>
	public partial class FarmPERView : EntityViewBase<FarmPER>
	{
		#region PropertyDescriptions declaration

		/// <summary>
		/// Description of the property <see cref="FarmPERViewInstance" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<FarmPER, FarmPERView> FarmPERViewInstance;
		/// <summary>
		/// Description of the property <see cref="Id" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmPER, FarmPERView, System.Guid> IdProperty;
		/// <summary>
		/// Description of the property <see cref="FarmId" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmPER, FarmPERView, System.Guid> FarmIdProperty;
		/// <summary>
		/// Description of the property <see cref="DomainId" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmPER, FarmPERView, System.Nullable<System.Int32>> DomainIdProperty;
		/// <summary>
		/// Description of the property <see cref="HarvestYearId" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmPER, FarmPERView, System.Guid> HarvestYearIdProperty;
		/// <summary>
		/// Description of the property <see cref="AdvisorId" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmPER, FarmPERView, System.Nullable<System.Guid>> AdvisorIdProperty;
		/// <summary>
		/// Description of the property <see cref="Elevation" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmPER, FarmPERView, System.Nullable<System.Int32>> ElevationProperty;
		/// <summary>
		/// Description of the property <see cref="HasSpecialCrop" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmPER, FarmPERView, System.Nullable<System.Int16>> HasSpecialCropProperty;
		/// <summary>
		/// Description of the property <see cref="HasLinearCorrection" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmPER, FarmPERView, System.Nullable<System.Int16>> HasLinearCorrectionProperty;
		/// <summary>
		/// Description of the property <see cref="HasIEBalance" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmPER, FarmPERView, System.Nullable<System.Int16>> HasIEBalanceProperty;
		/// <summary>
		/// Description of the property <see cref="HasFertiplot" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmPER, FarmPERView, System.Nullable<System.Int16>> HasFertiplotProperty;
		/// <summary>
		/// Description of the property <see cref="HasDigestate" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmPER, FarmPERView, System.Nullable<System.Int16>> HasDigestateProperty;
		/// <summary>
		/// Description of the property <see cref="SolidProductNMethanisation" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmPER, FarmPERView, System.Nullable<System.Decimal>> SolidProductNMethanisationProperty;
		/// <summary>
		/// Description of the property <see cref="SolidProductPMethanisation" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmPER, FarmPERView, System.Nullable<System.Decimal>> SolidProductPMethanisationProperty;
		/// <summary>
		/// Description of the property <see cref="LiquidProductNMethanisation" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmPER, FarmPERView, System.Nullable<System.Decimal>> LiquidProductNMethanisationProperty;
		/// <summary>
		/// Description of the property <see cref="LiquidProductPMethanisation" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmPER, FarmPERView, System.Nullable<System.Decimal>> LiquidProductPMethanisationProperty;
		/// <summary>
		/// Description of the property <see cref="ConservationLoss" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmPER, FarmPERView, System.Nullable<System.Decimal>> ConservationLossProperty;
		/// <summary>
		/// Description of the property <see cref="DryMatterBalanceMarginError" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmPER, FarmPERView, System.Nullable<System.Decimal>> DryMatterBalanceMarginErrorProperty;
		/// <summary>
		/// Description of the property <see cref="VegetablesFamilyNumber" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmPER, FarmPERView, System.Nullable<System.Int32>> VegetablesFamilyNumberProperty;
		/// <summary>
		/// Description of the property <see cref="VegetablesWasteMethanisation" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmPER, FarmPERView, System.Nullable<System.Decimal>> VegetablesWasteMethanisationProperty;
		static FarmPERView()
		{
			FarmPERViewInstance = new EntityInstanceProperty<FarmPER, FarmPERView>();
			IdProperty = new EntityValueProperty<FarmPER, FarmPERView, System.Guid>("Id");
			FarmIdProperty = new EntityValueProperty<FarmPER, FarmPERView, System.Guid>("FarmId");
			DomainIdProperty = new EntityValueProperty<FarmPER, FarmPERView, System.Nullable<System.Int32>>("DomainId");
			HarvestYearIdProperty = new EntityValueProperty<FarmPER, FarmPERView, System.Guid>("HarvestYearId");
			AdvisorIdProperty = new EntityValueProperty<FarmPER, FarmPERView, System.Nullable<System.Guid>>("AdvisorId");
			ElevationProperty = new EntityValueProperty<FarmPER, FarmPERView, System.Nullable<System.Int32>>("Elevation");
			HasSpecialCropProperty = new EntityValueProperty<FarmPER, FarmPERView, System.Nullable<System.Int16>>("HasSpecialCrop");
			HasLinearCorrectionProperty = new EntityValueProperty<FarmPER, FarmPERView, System.Nullable<System.Int16>>("HasLinearCorrection");
			HasIEBalanceProperty = new EntityValueProperty<FarmPER, FarmPERView, System.Nullable<System.Int16>>("HasIEBalance");
			HasFertiplotProperty = new EntityValueProperty<FarmPER, FarmPERView, System.Nullable<System.Int16>>("HasFertiplot");
			HasDigestateProperty = new EntityValueProperty<FarmPER, FarmPERView, System.Nullable<System.Int16>>("HasDigestate");
			SolidProductNMethanisationProperty = new EntityValueProperty<FarmPER, FarmPERView, System.Nullable<System.Decimal>>("SolidProductNMethanisation");
			SolidProductPMethanisationProperty = new EntityValueProperty<FarmPER, FarmPERView, System.Nullable<System.Decimal>>("SolidProductPMethanisation");
			LiquidProductNMethanisationProperty = new EntityValueProperty<FarmPER, FarmPERView, System.Nullable<System.Decimal>>("LiquidProductNMethanisation");
			LiquidProductPMethanisationProperty = new EntityValueProperty<FarmPER, FarmPERView, System.Nullable<System.Decimal>>("LiquidProductPMethanisation");
			ConservationLossProperty = new EntityValueProperty<FarmPER, FarmPERView, System.Nullable<System.Decimal>>("ConservationLoss");
			DryMatterBalanceMarginErrorProperty = new EntityValueProperty<FarmPER, FarmPERView, System.Nullable<System.Decimal>>("DryMatterBalanceMarginError");
			VegetablesFamilyNumberProperty = new EntityValueProperty<FarmPER, FarmPERView, System.Nullable<System.Int32>>("VegetablesFamilyNumber");
			VegetablesWasteMethanisationProperty = new EntityValueProperty<FarmPER, FarmPERView, System.Nullable<System.Decimal>>("VegetablesWasteMethanisation");
			((ValuePropertyDescriptor<FarmPER, FarmPERView, System.Nullable<System.Int32>>)ElevationProperty).MaxValue = 9999;
		}
		#endregion

		#region Constructors

		/// <summary>
		/// Instanciates a new instance of the <see cref="FarmPERView" /> class.
		/// </summary>
		public FarmPERView()
		{
		}
		#endregion

		#region Properties declaration

		/// <summary>
		/// Gets or sets the value of the <see cref="PV.Common.Third.Farm.FarmPER.Id" /> property.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid Id
		{
			get
			{
				return GetValue(IdProperty);
			}
			set
			{
				SetValue(IdProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the value of the <see cref="PV.Common.Third.Farm.FarmPER.FarmId" /> property.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid FarmId
		{
			get
			{
				return GetValue(FarmIdProperty);
			}
			set
			{
				SetValue(FarmIdProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the value of the <see cref="PV.Common.Third.Farm.FarmPER.DomainId" /> property.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Int32> DomainId
		{
			get
			{
				return GetValue(DomainIdProperty);
			}
			set
			{
				SetValue(DomainIdProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the value of the <see cref="PV.Common.Third.Farm.FarmPER.HarvestYearId" /> property.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid HarvestYearId
		{
			get
			{
				return GetValue(HarvestYearIdProperty);
			}
			set
			{
				SetValue(HarvestYearIdProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the value of the <see cref="PV.Common.Third.Farm.FarmPER.AdvisorId" /> property.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Guid> AdvisorId
		{
			get
			{
				return GetValue(AdvisorIdProperty);
			}
			set
			{
				SetValue(AdvisorIdProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the value of the <see cref="PV.Common.Third.Farm.FarmPER.Elevation" /> property.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Int32> Elevation
		{
			get
			{
				return GetValue(ElevationProperty);
			}
			set
			{
				SetValue(ElevationProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the value of the <see cref="PV.Common.Third.Farm.FarmPER.HasSpecialCrop" /> property.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Int16> HasSpecialCrop
		{
			get
			{
				return GetValue(HasSpecialCropProperty);
			}
			set
			{
				SetValue(HasSpecialCropProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the value of the <see cref="PV.Common.Third.Farm.FarmPER.HasLinearCorrection" /> property.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Int16> HasLinearCorrection
		{
			get
			{
				return GetValue(HasLinearCorrectionProperty);
			}
			set
			{
				SetValue(HasLinearCorrectionProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the value of the <see cref="PV.Common.Third.Farm.FarmPER.HasIEBalance" /> property.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Int16> HasIEBalance
		{
			get
			{
				return GetValue(HasIEBalanceProperty);
			}
			set
			{
				SetValue(HasIEBalanceProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the value of the <see cref="PV.Common.Third.Farm.FarmPER.HasFertiplot" /> property.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Int16> HasFertiplot
		{
			get
			{
				return GetValue(HasFertiplotProperty);
			}
			set
			{
				SetValue(HasFertiplotProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the value of the <see cref="PV.Common.Third.Farm.FarmPER.HasDigestate" /> property.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Int16> HasDigestate
		{
			get
			{
				return GetValue(HasDigestateProperty);
			}
			set
			{
				SetValue(HasDigestateProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the value of the <see cref="PV.Common.Third.Farm.FarmPER.SolidProductNMethanisation" /> property.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Decimal> SolidProductNMethanisation
		{
			get
			{
				return GetValue(SolidProductNMethanisationProperty);
			}
			set
			{
				SetValue(SolidProductNMethanisationProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the value of the <see cref="PV.Common.Third.Farm.FarmPER.SolidProductPMethanisation" /> property.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Decimal> SolidProductPMethanisation
		{
			get
			{
				return GetValue(SolidProductPMethanisationProperty);
			}
			set
			{
				SetValue(SolidProductPMethanisationProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the value of the <see cref="PV.Common.Third.Farm.FarmPER.LiquidProductNMethanisation" /> property.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Decimal> LiquidProductNMethanisation
		{
			get
			{
				return GetValue(LiquidProductNMethanisationProperty);
			}
			set
			{
				SetValue(LiquidProductNMethanisationProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the value of the <see cref="PV.Common.Third.Farm.FarmPER.LiquidProductPMethanisation" /> property.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Decimal> LiquidProductPMethanisation
		{
			get
			{
				return GetValue(LiquidProductPMethanisationProperty);
			}
			set
			{
				SetValue(LiquidProductPMethanisationProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the value of the <see cref="PV.Common.Third.Farm.FarmPER.ConservationLoss" /> property.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Decimal> ConservationLoss
		{
			get
			{
				return GetValue(ConservationLossProperty);
			}
			set
			{
				SetValue(ConservationLossProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the value of the <see cref="PV.Common.Third.Farm.FarmPER.DryMatterBalanceMarginError" /> property.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Decimal> DryMatterBalanceMarginError
		{
			get
			{
				return GetValue(DryMatterBalanceMarginErrorProperty);
			}
			set
			{
				SetValue(DryMatterBalanceMarginErrorProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the value of the <see cref="PV.Common.Third.Farm.FarmPER.VegetablesFamilyNumber" /> property.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Int32> VegetablesFamilyNumber
		{
			get
			{
				return GetValue(VegetablesFamilyNumberProperty);
			}
			set
			{
				SetValue(VegetablesFamilyNumberProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the value of the <see cref="PV.Common.Third.Farm.FarmPER.VegetablesWasteMethanisation" /> property.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Decimal> VegetablesWasteMethanisation
		{
			get
			{
				return GetValue(VegetablesWasteMethanisationProperty);
			}
			set
			{
				SetValue(VegetablesWasteMethanisationProperty, value);
			}
		}
		#endregion
	}
}
