using System;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common;
using System.CodeDom.Compiler;

namespace Lanlavik.PV.Core.Third.Farm.InputFarm
{
	/// <summary>
	/// Class FarmGroupView.
	/// </summary>
	[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
	public class FarmGroupView : EntityViewBase<FarmGroup>
	{
		#region Generated Properties

		#region EntityInstance

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<FarmGroup, FarmGroupView> FarmGroupViewInstance = new EntityInstanceProperty<FarmGroup, FarmGroupView>();

		#endregion

		#region Properties

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmGroup, FarmGroupView, Guid> IdProperty = new EntityValueProperty<FarmGroup, FarmGroupView, Guid>("Id");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid Id
		{
			get { return GetValue<Guid>(IdProperty); }
			set { SetValue<Guid>(IdProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmGroup, FarmGroupView, Guid> CompanyIdProperty = new EntityValueProperty<FarmGroup, FarmGroupView, Guid>("CompanyId");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid CompanyId
		{
			get { return GetValue<Guid>(CompanyIdProperty); }
			set { SetValue<Guid>(CompanyIdProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmGroup, FarmGroupView, string> NameProperty = new EntityValueProperty<FarmGroup, FarmGroupView, string>("Name");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string Name
		{
			get { return GetValue<string>(NameProperty); }
			set { SetValue<string>(NameProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmGroup, FarmGroupView, string> CustomerIdProperty = new EntityValueProperty<FarmGroup, FarmGroupView, string>("CustomerId");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string CustomerId
		{
			get { return GetValue<string>(CustomerIdProperty); }
			set { SetValue<string>(CustomerIdProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmGroup, FarmGroupView, string> NationalIdentificationProperty = new EntityValueProperty<FarmGroup, FarmGroupView, string>("NationalIdentification");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string NationalIdentification
		{
			get { return GetValue<string>(NationalIdentificationProperty); }
			set { SetValue<string>(NationalIdentificationProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmGroup, FarmGroupView, string> CityNameProperty = new EntityValueProperty<FarmGroup, FarmGroupView, string>("CityName");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string CityName
		{
			get { return GetValue<string>(CityNameProperty); }
			set { SetValue<string>(CityNameProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmGroup, FarmGroupView, OrganismClientKinds> OrganismClientKindProperty = new EntityValueProperty<FarmGroup, FarmGroupView, OrganismClientKinds>("OrganismClientKind");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public OrganismClientKinds OrganismClientKind
		{
			get { return GetValue<OrganismClientKinds>(OrganismClientKindProperty); }
			set { SetValue<OrganismClientKinds>(OrganismClientKindProperty, value); }
		}

		#endregion
		#region Constructor

		/// <summary>
		/// Constructor of FarmGroupView.
		/// </summary>
		public FarmGroupView()
		{

		}
		#endregion
		#endregion
	}
}
