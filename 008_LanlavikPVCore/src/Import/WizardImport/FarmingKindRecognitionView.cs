using System;
using Lanlavik.Data;
using Lanlavik.PV.Common.Import;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Parcels;

namespace Lanlavik.PV.Core.Import.WizardImport
{
	public class FarmingKindRecognitionView : RecognitionBaseView<FarmingKindRecognition>
	{
		#region Constructeur

		static FarmingKindRecognitionView()
		{
			BusinessIdProperty.Changed += BusinessIdProperty_Changed;
		}

		#endregion

		/// <summary>
		/// Modification de la propriété BusinessId : la ligne dont l'élément est choisi est reconnue, sinon non reconnue
		/// </summary>
		static void BusinessIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FarmingKindRecognition, FarmingKindRecognitionView, FarmingKind?> e)
		{
			FarmingKindRecognitionView view = e.EntityView;
			view.BeginEdit();
			if (e.CurrentValue.HasValue && e.CurrentValue.Value != FarmingKind.Unspecified)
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
		public FarmingKind? BusinessId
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
		#region CodeSIEX

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int CodeSIEX
		{
			get
			{
				return GetValue(CodeSIEXProperty);
			}
			set
			{
				SetValue(CodeSIEXProperty, value);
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

		#region FarmingKindRecognitionViewInstance

		/// <summary>
		/// Propriété statique de l'entité actuellement instanciée
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<FarmingKindRecognition, FarmingKindRecognitionView> FarmingKindRecognitionViewInstance
			= new EntityInstanceProperty<FarmingKindRecognition, FarmingKindRecognitionView>();

		#endregion
		#region BusinessId

		/// <summary>
		/// Propriété statique représentant la propriété BusinessId
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmingKindRecognition, FarmingKindRecognitionView, FarmingKind?> BusinessIdProperty
			= new EntityValueProperty<FarmingKindRecognition, FarmingKindRecognitionView, FarmingKind?>("BusinessId");

		#endregion
		#region CodeSIEX

		/// <summary>
		/// Propriété statique représentant la propriété CodeSIEX
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmingKindRecognition, FarmingKindRecognitionView, int> CodeSIEXProperty
			= new EntityValueProperty<FarmingKindRecognition, FarmingKindRecognitionView, int>("CodeSIEX");

		#endregion
		#region Name

		/// <summary>
		/// Propriété statique représentant la propriété Name
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmingKindRecognition, FarmingKindRecognitionView, string> NameProperty
			= new EntityValueProperty<FarmingKindRecognition, FarmingKindRecognitionView, string>("Name");

		#endregion

		#endregion
	}
}
