using System;
using Lanlavik.PV.Common.Import;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.Collections.Generic;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Core.Import.WizardImport
{
	public class VisualImportOptionView : EntityViewBase<VisualImportOption>
	{
		#region ColumnHeaderFertiElement

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public ListView<ColumnHeaderFertiElementView> ColumnHeaderFertiElement
		{
			get
			{
				return GetValue<ListView<ColumnHeaderFertiElementView>>(ColumnHeaderFertiElementProperty);
			}
		}

		#endregion
		#region DataFileColumnNameForPrecoContent

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string DataFileColumnNameForPrecoContent
		{
			get
			{
				return GetValue(DataFileColumnNameForPrecoContentProperty);
			}
			set
			{
				SetValue(DataFileColumnNameForPrecoContentProperty, value);
			}
		}

		#endregion
		#region FertiUnit

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string FertiUnit
		{
			get
			{
				return GetValue(FertiUnitProperty);
			}
			set
			{
				SetValue(FertiUnitProperty, value);
			}
		}

		#endregion
		#region FertilizerId

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid FertilizerId
		{
			get
			{
				return GetValue(FertilizerIdProperty);
			}
			set
			{
				SetValue(FertilizerIdProperty, value);
			}
		}

		#endregion
		#region IntraPlotDataKind

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public IntraPlotDataKinds IntraPlotDataKind
		{
			get
			{
				return GetValue(IntraPlotDataKindProperty);
			}
			set
			{
				SetValue(IntraPlotDataKindProperty, value);
			}
		}

		#endregion
		#region KContent

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string KContent
		{
			get
			{
				return GetValue(KContentProperty);
			}
			set
			{
				SetValue(KContentProperty, value);
			}
		}

		#endregion
		#region NContent

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string NContent
		{
			get
			{
				return GetValue(NContentProperty);
			}
			set
			{
				SetValue(NContentProperty, value);
			}
		}

		#endregion
		#region PContent

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string PContent
		{
			get
			{
				return GetValue(PContentProperty);
			}
			set
			{
				SetValue(PContentProperty, value);
			}
		}

		#endregion
		#region VisualKContent

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string VisualKContent
		{
			get
			{
				return GetValue(VisualKContentProperty);
			}
			set
			{
				SetValue(VisualKContentProperty, value);
			}
		}

		#endregion
		#region VisualNContent

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string VisualNContent
		{
			get
			{
				return GetValue(VisualNContentProperty);
			}
			set
			{
				SetValue(VisualNContentProperty, value);
			}
		}

		#endregion
		#region VisualPContent

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string VisualPContent
		{
			get
			{
				return GetValue(VisualPContentProperty);
			}
			set
			{
				SetValue(VisualPContentProperty, value);
			}
		}

		#endregion

		#region Static elements

		#region VisualImportOptionViewInstance

		/// <summary>
		/// Propriété statique de l'entité actuellement instanciée
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<VisualImportOption, VisualImportOptionView> VisualImportOptionViewInstance
			= new EntityInstanceProperty<VisualImportOption, VisualImportOptionView>();

		#endregion
		#region ColumnHeaderFertiElement

		/// <summary>
		/// Propriété statique représentant la propriété ColumnHeaderFertiElement
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListProperty<VisualImportOption, VisualImportOptionView, ColumnHeaderFertiElement, ColumnHeaderFertiElementView> ColumnHeaderFertiElementProperty
			= new EntityListProperty<VisualImportOption, VisualImportOptionView, ColumnHeaderFertiElement, ColumnHeaderFertiElementView>("ColumnHeaderFertiElement");

		#endregion
		#region DataFileColumnNameForPrecoContent

		/// <summary>
		/// Propriété statique représentant la propriété DataFileColumnNameForPrecoContent
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<VisualImportOption, VisualImportOptionView, string> DataFileColumnNameForPrecoContentProperty
			= new EntityValueProperty<VisualImportOption, VisualImportOptionView, string>("DataFileColumnNameForPrecoContent");

		#endregion
		#region FertiUnit

		/// <summary>
		/// Propriété statique représentant la propriété FertiUnit
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<VisualImportOption, VisualImportOptionView, string> FertiUnitProperty
			= new EntityValueProperty<VisualImportOption, VisualImportOptionView, string>("FertiUnit");

		#endregion
		#region FertilizerId

		/// <summary>
		/// Propriété statique représentant la propriété FertilizerId
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<VisualImportOption, VisualImportOptionView, Guid> FertilizerIdProperty
			= new EntityValueProperty<VisualImportOption, VisualImportOptionView, Guid>("FertilizerId");

		#endregion
		#region IntraPlotDataKind

		/// <summary>
		/// Propriété statique représentant la propriété IntraPlotDataKind
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<VisualImportOption, VisualImportOptionView, IntraPlotDataKinds> IntraPlotDataKindProperty
			= new EntityValueProperty<VisualImportOption, VisualImportOptionView, IntraPlotDataKinds>("IntraPlotDataKind");

		#endregion
		#region KContent

		/// <summary>
		/// Propriété statique représentant la propriété KContent
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<VisualImportOption, VisualImportOptionView, string> KContentProperty
			= new EntityValueProperty<VisualImportOption, VisualImportOptionView, string>("KContent");

		#endregion
		#region NContent

		/// <summary>
		/// Propriété statique représentant la propriété NContent
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<VisualImportOption, VisualImportOptionView, string> NContentProperty
			= new EntityValueProperty<VisualImportOption, VisualImportOptionView, string>("NContent");

		#endregion
		#region PContent

		/// <summary>
		/// Propriété statique représentant la propriété PContent
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<VisualImportOption, VisualImportOptionView, string> PContentProperty
			= new EntityValueProperty<VisualImportOption, VisualImportOptionView, string>("PContent");

		#endregion
		#region VisualKContent

		/// <summary>
		/// Propriété statique représentant la propriété VisualKContent
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<VisualImportOption, VisualImportOptionView, string> VisualKContentProperty
			= new EntityValueProperty<VisualImportOption, VisualImportOptionView, string>("VisualKContent");

		#endregion
		#region VisualNContent

		/// <summary>
		/// Propriété statique représentant la propriété VisualNContent
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<VisualImportOption, VisualImportOptionView, string> VisualNContentProperty
			= new EntityValueProperty<VisualImportOption, VisualImportOptionView, string>("VisualNContent");

		#endregion
		#region VisualPContent

		/// <summary>
		/// Propriété statique représentant la propriété VisualPContent
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<VisualImportOption, VisualImportOptionView, string> VisualPContentProperty
			= new EntityValueProperty<VisualImportOption, VisualImportOptionView, string>("VisualPContent");

		#endregion

		#endregion
	}
}
