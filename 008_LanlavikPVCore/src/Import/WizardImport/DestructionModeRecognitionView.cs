using System;
using Lanlavik.Data;
using Lanlavik.PV.Common.Import;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Import.WizardImport
{
	public class DestructionModeRecognitionView : RecognitionBaseView<DestructionModeRecognition>
	{
		#region Constructeur

		static DestructionModeRecognitionView()
		{
			BusinessIdProperty.Changed += BusinessIdProperty_Changed;
		}

		#endregion

		/// <summary>
		/// Modification de la propriété BusinessId : la ligne dont l'élément est choisi est reconnue, sinon non reconnue
		/// </summary>
		static void BusinessIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DestructionModeRecognition, DestructionModeRecognitionView, int?> e)
		{
			DestructionModeRecognitionView view = e.EntityView;
			view.BeginEdit();
			if (e.CurrentValue.HasValue && e.CurrentValue.Value != 0)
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
		public int? BusinessId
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

		#region DestructionModeRecognitionViewInstance

		/// <summary>
		/// Propriété statique de l'entité actuellement instanciée
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<DestructionModeRecognition, DestructionModeRecognitionView> DestructionModeRecognitionViewInstance
			= new EntityInstanceProperty<DestructionModeRecognition, DestructionModeRecognitionView>();

		#endregion
		#region BusinessId

		/// <summary>
		/// Propriété statique représentant la propriété BusinessId
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<DestructionModeRecognition, DestructionModeRecognitionView, int?> BusinessIdProperty
			= new EntityValueProperty<DestructionModeRecognition, DestructionModeRecognitionView, int?>("BusinessId");

		#endregion
		#region Name

		/// <summary>
		/// Propriété statique représentant la propriété Name
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<DestructionModeRecognition, DestructionModeRecognitionView, string> NameProperty
			= new EntityValueProperty<DestructionModeRecognition, DestructionModeRecognitionView, string>("Name");

		#endregion

		#endregion
	}
}
