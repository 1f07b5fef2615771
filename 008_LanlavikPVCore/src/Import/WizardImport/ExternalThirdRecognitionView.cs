using System;
using Lanlavik.Data;
using Lanlavik.PV.Common.Import;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Third;

namespace Lanlavik.PV.Core.Import.WizardImport
{
	public class ExternalThirdRecognitionView : RecognitionBaseView<ExternalThirdRecognition>
	{
		#region Constructeur

		static ExternalThirdRecognitionView()
		{
			BusinessIdProperty.Changed += BusinessIdProperty_Changed;
		}

		#endregion

		/// <summary>
		/// Modification de la propriété BusinessId : la ligne dont l'élément est choisi est reconnue, sinon non reconnue
		/// </summary>
		static void BusinessIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ExternalThirdRecognition, ExternalThirdRecognitionView, Guid?> e)
		{
			ExternalThirdRecognitionView view = e.EntityView;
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
		#region FirstName

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string FirstName
		{
			get
			{
				return GetValue(FirstNameProperty);
			}
			set
			{
				SetValue(FirstNameProperty, value);
			}
		}

		#endregion
		#region Kinds

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public ThirdKinds Kinds
		{
			get
			{
				return GetValue(KindsProperty);
			}
			set
			{
				SetValue(KindsProperty, value);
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

		#region ExternalThirdRecognitionViewInstance

		/// <summary>
		/// Propriété statique de l'entité actuellement instanciée
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<ExternalThirdRecognition, ExternalThirdRecognitionView> ExternalThirdRecognitionViewInstance
			= new EntityInstanceProperty<ExternalThirdRecognition, ExternalThirdRecognitionView>();

		#endregion
		#region BusinessId

		/// <summary>
		/// Propriété statique représentant la propriété BusinessId
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ExternalThirdRecognition, ExternalThirdRecognitionView, Guid?> BusinessIdProperty
			= new EntityValueProperty<ExternalThirdRecognition, ExternalThirdRecognitionView, Guid?>("BusinessId");

		#endregion
		#region FarmGroupId

		/// <summary>
		/// Propriété statique représentant la propriété FarmGroupId
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ExternalThirdRecognition, ExternalThirdRecognitionView, Guid> FarmGroupIdProperty
			= new EntityValueProperty<ExternalThirdRecognition, ExternalThirdRecognitionView, Guid>("FarmGroupId");

		#endregion
		#region FirstName

		/// <summary>
		/// Propriété statique représentant la propriété FirstName
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ExternalThirdRecognition, ExternalThirdRecognitionView, string> FirstNameProperty
			= new EntityValueProperty<ExternalThirdRecognition, ExternalThirdRecognitionView, string>("FirstName");

		#endregion
		#region Kinds

		/// <summary>
		/// Propriété statique représentant la propriété Kinds
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ExternalThirdRecognition, ExternalThirdRecognitionView, ThirdKinds> KindsProperty
			= new EntityValueProperty<ExternalThirdRecognition, ExternalThirdRecognitionView, ThirdKinds>("Kinds");

		#endregion
		#region Name

		/// <summary>
		/// Propriété statique représentant la propriété Name
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ExternalThirdRecognition, ExternalThirdRecognitionView, string> NameProperty
			= new EntityValueProperty<ExternalThirdRecognition, ExternalThirdRecognitionView, string>("Name");

		#endregion

		#endregion
	}
}
