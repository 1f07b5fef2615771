using System;
using Lanlavik.Data;
using Lanlavik.PV.Common.Import;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Import.WizardImport
{
	public class FarmLaborRecognitionView : RecognitionBaseView<FarmLaborRecognition>
	{
		#region Constructeur

		static FarmLaborRecognitionView()
		{
			BusinessIdProperty.Changed += BusinessIdProperty_Changed;
		}

		#endregion

		/// <summary>
		/// Modification de la propriété BusinessId : la ligne dont l'élément est choisi est reconnue, sinon non reconnue
		/// </summary>
		static void BusinessIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FarmLaborRecognition, FarmLaborRecognitionView, Guid?> e)
		{
			FarmLaborRecognitionView view = e.EntityView;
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

		#region FarmLaborRecognitionViewInstance

		/// <summary>
		/// Propriété statique de l'entité actuellement instanciée
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<FarmLaborRecognition, FarmLaborRecognitionView> FarmLaborRecognitionViewInstance
			= new EntityInstanceProperty<FarmLaborRecognition, FarmLaborRecognitionView>();

		#endregion
		#region BusinessId

		/// <summary>
		/// Propriété statique représentant la propriété BusinessId
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmLaborRecognition, FarmLaborRecognitionView, Guid?> BusinessIdProperty
			= new EntityValueProperty<FarmLaborRecognition, FarmLaborRecognitionView, Guid?>("BusinessId");

		#endregion
		#region FarmGroupId

		/// <summary>
		/// Propriété statique représentant la propriété FarmGroupId
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmLaborRecognition, FarmLaborRecognitionView, Guid> FarmGroupIdProperty
			= new EntityValueProperty<FarmLaborRecognition, FarmLaborRecognitionView, Guid>("FarmGroupId");

		#endregion
		#region FirstName

		/// <summary>
		/// Propriété statique représentant la propriété FirstName
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmLaborRecognition, FarmLaborRecognitionView, string> FirstNameProperty
			= new EntityValueProperty<FarmLaborRecognition, FarmLaborRecognitionView, string>("FirstName");

		#endregion
		#region Name

		/// <summary>
		/// Propriété statique représentant la propriété Name
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmLaborRecognition, FarmLaborRecognitionView, string> NameProperty
			= new EntityValueProperty<FarmLaborRecognition, FarmLaborRecognitionView, string>("Name");

		#endregion

		#endregion
	}
}
