using System;
using Lanlavik.Data;
using Lanlavik.PV.Common.Import;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Import.WizardImport
{
	public class EquipmentRecognitionView : RecognitionBaseView<EquipmentRecognition>
	{
		#region Constructeur

		static EquipmentRecognitionView()
		{
			BusinessIdProperty.Changed += BusinessIdProperty_Changed;
		}

		#endregion

		/// <summary>
		/// Modification de la propriété BusinessId : la ligne dont l'élément est choisi est reconnue, sinon non reconnue
		/// </summary>
		static void BusinessIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<EquipmentRecognition, EquipmentRecognitionView, Guid?> e)
		{
			EquipmentRecognitionView view = e.EntityView;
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

		#region EquipmentRecognitionViewInstance

		/// <summary>
		/// Propriété statique de l'entité actuellement instanciée
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<EquipmentRecognition, EquipmentRecognitionView> EquipmentRecognitionViewInstance
			= new EntityInstanceProperty<EquipmentRecognition, EquipmentRecognitionView>();

		#endregion
		#region BusinessId

		/// <summary>
		/// Propriété statique représentant la propriété BusinessId
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentRecognition, EquipmentRecognitionView, Guid?> BusinessIdProperty
			= new EntityValueProperty<EquipmentRecognition, EquipmentRecognitionView, Guid?>("BusinessId");

		#endregion
		#region FarmGroupId

		/// <summary>
		/// Propriété statique représentant la propriété FarmGroupId
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentRecognition, EquipmentRecognitionView, Guid> FarmGroupIdProperty
			= new EntityValueProperty<EquipmentRecognition, EquipmentRecognitionView, Guid>("FarmGroupId");

		#endregion
		#region Name

		/// <summary>
		/// Propriété statique représentant la propriété Name
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentRecognition, EquipmentRecognitionView, string> NameProperty
			= new EntityValueProperty<EquipmentRecognition, EquipmentRecognitionView, string>("Name");

		#endregion

		#endregion
	}
}
