using System;
using Lanlavik.Data;
using Lanlavik.PV.Common.Import;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Import.WizardImport
{
	public class SupplyRecognitionView : RecognitionBaseView<SupplyRecognition>
	{
		#region Constructeur

		static SupplyRecognitionView()
		{
			BusinessIdProperty.Changed += BusinessIdProperty_Changed;
		}

		#endregion

		/// <summary>
		/// Modification de la propriété BusinessId : la ligne dont l'élément est choisi est reconnue, sinon non reconnue
		/// </summary>
		static void BusinessIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<SupplyRecognition, SupplyRecognitionView, Guid?> e)
		{
			SupplyRecognitionView view = e.EntityView;
			view.BeginEdit();
			if (e.CurrentValue.HasValue && e.CurrentValue.Value != Guid.Empty)
			{
				view.State = RecognitionState.Recognized;
			}
			else
			{
				view.State = RecognitionState.NotRecognized;
			}
		}

		#region BotanicalSpeciesId

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int BotanicalSpeciesId
		{
			get
			{
				return GetValue(BotanicalSpeciesIdProperty);
			}
			set
			{
				SetValue(BotanicalSpeciesIdProperty, value);
			}
		}

		#endregion
		#region BusinessId

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid? BusinessId
		{
			get
			{
				return GetValue(BusinessIdProperty);
			}
			set
			{
				SetValue(BusinessIdProperty, value);
			}
		}

		#endregion
		#region Code

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string Code
		{
			get
			{
				return GetValue(CodeProperty);
			}
			set
			{
				SetValue(CodeProperty, value);
			}
		}

		#endregion
		#region FarmGroupId

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid FarmGroupId
		{
			get
			{
				return GetValue(FarmGroupIdProperty);
			}
			set
			{
				SetValue(FarmGroupIdProperty, value);
			}
		}

		#endregion
		#region Name

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string Name
		{
			get
			{
				return GetValue(NameProperty);
			}
			set
			{
				SetValue(NameProperty, value);
			}
		}

		#endregion
		#region SupplyCategory

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int? SupplyCategory
		{
			get
			{
				return GetValue(SupplyCategoryProperty);
			}
			set
			{
				SetValue(SupplyCategoryProperty, value);
			}
		}

		#endregion
		#region SupplyCategoryEnum

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Lanlavik.PV.Common.Supply.SupplyCategories SupplyCategoryEnum
		{
			get
			{
				return GetValue(SupplyCategoryEnumProperty);
			}
			set
			{
				SetValue(SupplyCategoryEnumProperty, value);
			}
		}

		#endregion
		#region SupplyKind

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int? SupplyKind
		{
			get
			{
				return GetValue(SupplyKindProperty);
			}
			set
			{
				SetValue(SupplyKindProperty, value);
			}
		}

		#endregion
		#region UnitId

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid? UnitId
		{
			get
			{
				return GetValue(UnitIdProperty);
			}
			set
			{
				SetValue(UnitIdProperty, value);
			}
		}

		#endregion
		#region UnitKindId

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int UnitKindId
		{
			get
			{
				return GetValue(UnitKindIdProperty);
			}
			set
			{
				SetValue(UnitKindIdProperty, value);
			}
		}

		#endregion

		#region Static elements

		#region SupplyRecognitionViewInstance

		/// <summary>
		/// Propriété statique de l'entité actuellement instanciée
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<SupplyRecognition, SupplyRecognitionView> SupplyRecognitionViewInstance
			= new EntityInstanceProperty<SupplyRecognition, SupplyRecognitionView>();

		#endregion
		#region BotanicalSpeciesId

		/// <summary>
		/// Propriété statique représentant la propriété BotanicalSpeciesId
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<SupplyRecognition, SupplyRecognitionView, int> BotanicalSpeciesIdProperty
			= new EntityValueProperty<SupplyRecognition, SupplyRecognitionView, int>("BotanicalSpeciesId");

		#endregion
		#region BusinessId

		/// <summary>
		/// Propriété statique représentant la propriété BusinessId
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<SupplyRecognition, SupplyRecognitionView, Guid?> BusinessIdProperty
			= new EntityValueProperty<SupplyRecognition, SupplyRecognitionView, Guid?>("BusinessId");

		#endregion
		#region Code

		/// <summary>
		/// Propriété statique représentant la propriété Code
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<SupplyRecognition, SupplyRecognitionView, string> CodeProperty
			= new EntityValueProperty<SupplyRecognition, SupplyRecognitionView, string>("Code");

		#endregion
		#region FarmGroupId

		/// <summary>
		/// Propriété statique représentant la propriété FarmGroupId
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<SupplyRecognition, SupplyRecognitionView, Guid> FarmGroupIdProperty
			= new EntityValueProperty<SupplyRecognition, SupplyRecognitionView, Guid>("FarmGroupId");

		#endregion
		#region Name

		/// <summary>
		/// Propriété statique représentant la propriété Name
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<SupplyRecognition, SupplyRecognitionView, string> NameProperty
			= new EntityValueProperty<SupplyRecognition, SupplyRecognitionView, string>("Name");

		#endregion
		#region SupplyCategory

		/// <summary>
		/// Propriété statique représentant la propriété SupplyCategory
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<SupplyRecognition, SupplyRecognitionView, int?> SupplyCategoryProperty
			= new EntityValueProperty<SupplyRecognition, SupplyRecognitionView, int?>("SupplyCategory");

		#endregion
		#region SupplyCategoryEnum

		/// <summary>
		/// Propriété statique représentant la propriété SupplyCategoryEnum
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<SupplyRecognition, SupplyRecognitionView, Lanlavik.PV.Common.Supply.SupplyCategories> SupplyCategoryEnumProperty
			= new EntityValueProperty<SupplyRecognition, SupplyRecognitionView, Lanlavik.PV.Common.Supply.SupplyCategories>("SupplyCategoryEnum");

		#endregion
		#region SupplyKind

		/// <summary>
		/// Propriété statique représentant la propriété SupplyKind
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<SupplyRecognition, SupplyRecognitionView, int?> SupplyKindProperty
			= new EntityValueProperty<SupplyRecognition, SupplyRecognitionView, int?>("SupplyKind");

		#endregion
		#region UnitId

		/// <summary>
		/// Propriété statique représentant la propriété UnitId
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<SupplyRecognition, SupplyRecognitionView, Guid?> UnitIdProperty
			= new EntityValueProperty<SupplyRecognition, SupplyRecognitionView, Guid?>("UnitId");

		#endregion
		#region UnitKindId

		/// <summary>
		/// Propriété statique représentant la propriété UnitKindId
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<SupplyRecognition, SupplyRecognitionView, int> UnitKindIdProperty
			= new EntityValueProperty<SupplyRecognition, SupplyRecognitionView, int>("UnitKindId");

		#endregion

		#endregion
	}
}
