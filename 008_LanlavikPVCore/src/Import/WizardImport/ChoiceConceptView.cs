using System;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Import;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Import.WizardImport
{
	public class ChoiceConceptView : EntityViewBase<ChoiceConcept>
	{
		#region IEConcept

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Concept IEConcept
		{
			get
			{
				return GetValue(IEConceptProperty);
			}
			set
			{
				SetValue(IEConceptProperty, value);
			}
		}

		#endregion
		#region IsChosen

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public bool? IsChosen
		{
			get
			{
				return GetValue(IsChosenProperty);
			}
			set
			{
				SetValue(IsChosenProperty, value);
			}
		}

		#endregion

		#region Static elements

		#region ChoiceConceptViewInstance

		/// <summary>
		/// Propriété statique de l'entité actuellement instanciée
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<ChoiceConcept, ChoiceConceptView> ChoiceConceptViewInstance
			= new EntityInstanceProperty<ChoiceConcept, ChoiceConceptView>();

		#endregion
		#region IEConcept

		/// <summary>
		/// Propriété statique représentant la propriété IEConcept
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ChoiceConcept, ChoiceConceptView, Concept> IEConceptProperty
			= new EntityValueProperty<ChoiceConcept, ChoiceConceptView, Concept>("IEConcept");

		#endregion
		#region IsChosen

		/// <summary>
		/// Propriété statique représentant la propriété IsChosen
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ChoiceConcept, ChoiceConceptView, bool?> IsChosenProperty
			= new EntityValueProperty<ChoiceConcept, ChoiceConceptView, bool?>("IsChosen");

		#endregion

		#endregion
	}
}
