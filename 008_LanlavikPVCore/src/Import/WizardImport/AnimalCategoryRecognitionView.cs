using System;
using Lanlavik.Data;
using Lanlavik.PV.Common.Import;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Import.WizardImport
{
	public class AnimalCategoryRecognitionView : RecognitionBaseView<AnimalCategoryRecognition>
	{
		#region Constructeur

		static AnimalCategoryRecognitionView()
		{
			BusinessIdProperty.Changed += BusinessIdProperty_Changed;
		}

		#endregion

		/// <summary>
		/// Modification de la propriété BusinessId : la ligne dont l'élément est choisi est reconnue, sinon non reconnue
		/// </summary>
		static void BusinessIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<AnimalCategoryRecognition, AnimalCategoryRecognitionView, Guid?> e)
		{
			AnimalCategoryRecognitionView view = e.EntityView;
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

		#region Static elements

		#region AnimalCategoryRecognitionViewInstance

		/// <summary>
		/// Propriété statique de l'entité actuellement instanciée
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<AnimalCategoryRecognition, AnimalCategoryRecognitionView> AnimalCategoryRecognitionViewInstance
			= new EntityInstanceProperty<AnimalCategoryRecognition, AnimalCategoryRecognitionView>();

		#endregion
		#region BusinessId

		/// <summary>
		/// Propriété statique représentant la propriété BusinessId
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<AnimalCategoryRecognition, AnimalCategoryRecognitionView, Guid?> BusinessIdProperty
			= new EntityValueProperty<AnimalCategoryRecognition, AnimalCategoryRecognitionView, Guid?>("BusinessId");

		#endregion
		#region Name

		/// <summary>
		/// Propriété statique représentant la propriété Name
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<AnimalCategoryRecognition, AnimalCategoryRecognitionView, string> NameProperty
			= new EntityValueProperty<AnimalCategoryRecognition, AnimalCategoryRecognitionView, string>("Name");

		#endregion

		#endregion
	}
}
