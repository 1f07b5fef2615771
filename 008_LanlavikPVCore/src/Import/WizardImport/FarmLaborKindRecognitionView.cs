using System;
using Lanlavik.Data;
using Lanlavik.PV.Common.Import;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Import.WizardImport
{
	public class FarmLaborKindRecognitionView : RecognitionBaseView<FarmLaborKindRecognition>
	{
		#region Constructeur

		static FarmLaborKindRecognitionView()
		{
			BusinessIdProperty.Changed += BusinessIdProperty_Changed;
		}

		#endregion

		/// <summary>
		/// Modification de la propriété BusinessId : la ligne dont l'élément est choisi est reconnue, sinon non reconnue
		/// </summary>
		static void BusinessIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FarmLaborKindRecognition, FarmLaborKindRecognitionView, int?> e)
		{
			FarmLaborKindRecognitionView view = e.EntityView;
			view.BeginEdit();
			if (e.CurrentValue.GetValueOrDefault() != 0)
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

		#region Static elements

		#region FarmLaborKindRecognitionViewInstance

		/// <summary>
		/// Propriété statique de l'entité actuellement instanciée
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<FarmLaborKindRecognition, FarmLaborKindRecognitionView> FarmLaborKindRecognitionViewInstance
			= new EntityInstanceProperty<FarmLaborKindRecognition, FarmLaborKindRecognitionView>();

		#endregion
		#region BusinessId

		/// <summary>
		/// Propriété statique représentant la propriété BusinessId
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmLaborKindRecognition, FarmLaborKindRecognitionView, int?> BusinessIdProperty
			= new EntityValueProperty<FarmLaborKindRecognition, FarmLaborKindRecognitionView, int?>("BusinessId");

		#endregion
		#region Code

		/// <summary>
		/// Propriété statique représentant la propriété Code
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmLaborKindRecognition, FarmLaborKindRecognitionView, string> CodeProperty
			= new EntityValueProperty<FarmLaborKindRecognition, FarmLaborKindRecognitionView, string>("Code");

		#endregion

		#endregion
	}
}
