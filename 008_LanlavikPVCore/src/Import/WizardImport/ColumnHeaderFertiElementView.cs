using System;
using Lanlavik.PV.Common.Import;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Import.WizardImport
{
	public class ColumnHeaderFertiElementView : EntityViewBase<ColumnHeaderFertiElement>
	{
		#region ColumnHeader

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string ColumnHeader
		{
			get
			{
				return GetValue(ColumnHeaderProperty);
			}
			set
			{
				SetValue(ColumnHeaderProperty, value);
			}
		}

		#endregion
		#region FertilizerElement

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string FertilizerElement
		{
			get
			{
				return GetValue(FertilizerElementProperty);
			}
			set
			{
				SetValue(FertilizerElementProperty, value);
			}
		}

		#endregion

		#region Static elements

		#region ColumnHeaderFertiElementViewInstance

		/// <summary>
		/// Propriété statique de l'entité actuellement instanciée
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<ColumnHeaderFertiElement, ColumnHeaderFertiElementView> ColumnHeaderFertiElementViewInstance
			= new EntityInstanceProperty<ColumnHeaderFertiElement, ColumnHeaderFertiElementView>();

		#endregion
		#region ColumnHeader

		/// <summary>
		/// Propriété statique représentant la propriété ColumnHeader
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ColumnHeaderFertiElement, ColumnHeaderFertiElementView, string> ColumnHeaderProperty
			= new EntityValueProperty<ColumnHeaderFertiElement, ColumnHeaderFertiElementView, string>("ColumnHeader");

		#endregion
		#region FertilizerElement

		/// <summary>
		/// Propriété statique représentant la propriété FertilizerElement
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ColumnHeaderFertiElement, ColumnHeaderFertiElementView, string> FertilizerElementProperty
			= new EntityValueProperty<ColumnHeaderFertiElement, ColumnHeaderFertiElementView, string>("FertilizerElement");

		#endregion

		#endregion
	}
}
