using Lanlavik.Data;
using Lanlavik.PV.Common.Import;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Import.WizardImport
{
	public class JuridicalStatusRecognitionView : RecognitionBaseView<JuridicalStatusRecognition>
	{
		#region Constructeur


		static JuridicalStatusRecognitionView()
		{

			BusinessIdProperty.Changed += (sender, e) => e.EntityView.BusinessIdProperty_Changed(sender, e);
			
		}

		#endregion

		/// <summary>
		/// Modification de la propriété BusinessId
		/// </summary>
		void BusinessIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<JuridicalStatusRecognition, JuridicalStatusRecognitionView, int?> e)
		{
			BeginEdit();
			if (e.CurrentValue.HasValue && e.CurrentValue.Value != 0)
			{
				State = RecognitionState.Recognized;
			}
			else
			{
				State = RecognitionState.NotRecognized;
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
		#region LocalId

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int? LocalId
		{
			get
			{
				return GetValue(LocalIdProperty);
			}
			set
			{
				SetValue(LocalIdProperty, value);
			}
		}

		#endregion

		#region Static elements

		#region JuridicalStatusRecognitionViewInstance

		/// <summary>
		/// Propriété statique de l'entité actuellement instanciée
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<JuridicalStatusRecognition, JuridicalStatusRecognitionView> JuridicalStatusRecognitionViewInstance
			= new EntityInstanceProperty<JuridicalStatusRecognition, JuridicalStatusRecognitionView>();

		#endregion
		#region BusinessId

		/// <summary>
		/// Propriété statique représentant la propriété BusinessId
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<JuridicalStatusRecognition, JuridicalStatusRecognitionView, int?> BusinessIdProperty
			= new EntityValueProperty<JuridicalStatusRecognition, JuridicalStatusRecognitionView, int?>("BusinessId");

		#endregion
		#region Code

		/// <summary>
		/// Propriété statique représentant la propriété Code
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<JuridicalStatusRecognition, JuridicalStatusRecognitionView, string> CodeProperty
			= new EntityValueProperty<JuridicalStatusRecognition, JuridicalStatusRecognitionView, string>("Code");

		#endregion
		#region LocalId

		/// <summary>
		/// Propriété statique représentant la propriété LocalId
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<JuridicalStatusRecognition, JuridicalStatusRecognitionView, int?> LocalIdProperty
			= new EntityValueProperty<JuridicalStatusRecognition, JuridicalStatusRecognitionView, int?>("LocalId");

		#endregion

		#endregion
	}
}
