using System;
using System.CodeDom.Compiler;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Third.Farm.InputFarm
{
	/// <summary>
	/// Class FarmSpecificationView.
	/// </summary>
	[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
	public class FarmSpecificationView : EntityViewBase<FarmSpecification>
	{
		#region Generated Properties

		#region EntityInstance

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<FarmSpecification, FarmSpecificationView> FarmSpecificationViewInstance = new EntityInstanceProperty<FarmSpecification, FarmSpecificationView>();

		#endregion

		#region Properties

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmSpecification, FarmSpecificationView, Guid> SpecificationIdProperty = new EntityValueProperty<FarmSpecification, FarmSpecificationView, Guid>("SpecificationId");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid SpecificationId
		{
			get { return GetValue<Guid>(SpecificationIdProperty); }
			set { SetValue<Guid>(SpecificationIdProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmSpecification, FarmSpecificationView, string> ContractNumberProperty = new EntityValueProperty<FarmSpecification, FarmSpecificationView, string>("ContractNumber");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string ContractNumber
		{
			get { return GetValue<string>(ContractNumberProperty); }
			set { SetValue<string>(ContractNumberProperty, value); }
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Constructor of FarmSpecificationView.
		/// </summary>
		public FarmSpecificationView()
		{

		}
		#endregion

		#region Static class constructor

		static FarmSpecificationView()
		{
			// Generated libraries property assignations.
			ContractNumberProperty.MaxLength = 20;
		}

		#endregion

		#endregion
	}
}
