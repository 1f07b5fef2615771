using Lanlavik.Data;
using Lanlavik.PV.Common.Import;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Rights;


namespace Lanlavik.PV.Core.Import.WizardImport
{
	public class ResidueRecognitionView : RecognitionBaseView<ResidueRecognition>
	{
		#region Constructeur


		public ResidueRecognitionView()
		{

			BusinessIdProperty.Changed += BusinessIdProperty_Changed;
			
		}

		#endregion

		/// <summary>
		/// Modification de la propriété BusinessId
		/// </summary>
		void BusinessIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ResidueRecognition, ResidueRecognitionView, int?> e)
		{
			BeginEdit();
			BusinessId = e.CurrentValue ?? 0;

			if (BusinessId != 0)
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

		#region ResidueRecognitionViewInstance

		/// <summary>
		/// Propriété statique de l'entité actuellement instanciée
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<ResidueRecognition, ResidueRecognitionView> ResidueRecognitionViewInstance
			= new EntityInstanceProperty<ResidueRecognition, ResidueRecognitionView>();

		#endregion
		#region BusinessId

		/// <summary>
		/// Propriété statique représentant la propriété BusinessId
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ResidueRecognition, ResidueRecognitionView, int?> BusinessIdProperty
			= new EntityValueProperty<ResidueRecognition, ResidueRecognitionView, int?>("BusinessId");

		#endregion
		#region Code

		/// <summary>
		/// Propriété statique représentant la propriété Code
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ResidueRecognition, ResidueRecognitionView, string> CodeProperty
			= new EntityValueProperty<ResidueRecognition, ResidueRecognitionView, string>("Code");

		#endregion
		#region LocalId

		/// <summary>
		/// Propriété statique représentant la propriété LocalId
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ResidueRecognition, ResidueRecognitionView, int?> LocalIdProperty
			= new EntityValueProperty<ResidueRecognition, ResidueRecognitionView, int?>("LocalId");

		#endregion
		#region Name

		/// <summary>
		/// Propriété statique représentant la propriété Name
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ResidueRecognition, ResidueRecognitionView, string> NameProperty
			= new EntityValueProperty<ResidueRecognition, ResidueRecognitionView, string>("Name");

		#endregion

		#endregion
	}
}
