using System;
using Lanlavik.Data;
using Lanlavik.PV.Common.Import;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Import.WizardImport
{
	public class CropRecognitionView : RecognitionBaseView<CropRecognition>
	{
		#region Constructeur

		static CropRecognitionView()
		{
			BusinessIdProperty.Changed += BusinessIdProperty_Changed;
		}

		#endregion

		/// <summary>
		/// Modification de la propriété BusinessId : la ligne dont l'élément est choisi est reconnue, sinon non reconnue
		/// </summary>
		static void BusinessIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<CropRecognition, CropRecognitionView, Guid?> e)
		{
			CropRecognitionView view = e.EntityView;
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

		#region BotanicalSpeciesEDICode

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string BotanicalSpeciesEDICode
		{
			get
			{
				return GetValue(BotanicalSpeciesEDICodeProperty);
			}
			set
			{
				SetValue(BotanicalSpeciesEDICodeProperty, value);
			}
		}

		#endregion
		#region BotanicalSpeciesName

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string BotanicalSpeciesName
		{
			get
			{
				return GetValue(BotanicalSpeciesNameProperty);
			}
			set
			{
				SetValue(BotanicalSpeciesNameProperty, value);
			}
		}

		#endregion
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
		#region CodePAC

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string CodePAC
		{
			get
			{
				return GetValue(CodePACProperty);
			}
			set
			{
				SetValue(CodePACProperty, value);
			}
		}

		#endregion
		#region CodeRN

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string CodeRN
		{
			get
			{
				return GetValue(CodeRNProperty);
			}
			set
			{
				SetValue(CodeRNProperty, value);
			}
		}

		#endregion
		#region EDISowingPeriodCode

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string EDISowingPeriodCode
		{
			get
			{
				return GetValue(EDISowingPeriodCodeProperty);
			}
			set
			{
				SetValue(EDISowingPeriodCodeProperty, value);
			}
		}

		#endregion
		#region EDISpeciesQualifierCode

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string EDISpeciesQualifierCode
		{
			get
			{
				return GetValue(EDISpeciesQualifierCodeProperty);
			}
			set
			{
				SetValue(EDISpeciesQualifierCodeProperty, value);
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
		#region OFAGCode

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string OFAGCode
		{
			get
			{
				return GetValue(OFAGCodeProperty);
			}
			set
			{
				SetValue(OFAGCodeProperty, value);
			}
		}

		#endregion
		#region SIEXCode

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string SIEXCode
		{
			get
			{
				return GetValue(SIEXCodeProperty);
			}
			set
			{
				SetValue(SIEXCodeProperty, value);
			}
		}

		#endregion

		#region Static elements

		#region CropRecognitionViewInstance

		/// <summary>
		/// Propriété statique de l'entité actuellement instanciée
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<CropRecognition, CropRecognitionView> CropRecognitionViewInstance
			= new EntityInstanceProperty<CropRecognition, CropRecognitionView>();

		#endregion
		#region BotanicalSpeciesEDICode

		/// <summary>
		/// Propriété statique représentant la propriété BotanicalSpeciesEDICode
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<CropRecognition, CropRecognitionView, string> BotanicalSpeciesEDICodeProperty
			= new EntityValueProperty<CropRecognition, CropRecognitionView, string>("BotanicalSpeciesEDICode");

		#endregion
		#region BotanicalSpeciesName

		/// <summary>
		/// Propriété statique représentant la propriété BotanicalSpeciesName
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<CropRecognition, CropRecognitionView, string> BotanicalSpeciesNameProperty
			= new EntityValueProperty<CropRecognition, CropRecognitionView, string>("BotanicalSpeciesName");

		#endregion
		#region BusinessId

		/// <summary>
		/// Propriété statique représentant la propriété BusinessId
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<CropRecognition, CropRecognitionView, Guid?> BusinessIdProperty
			= new EntityValueProperty<CropRecognition, CropRecognitionView, Guid?>("BusinessId");

		#endregion
		#region Code

		/// <summary>
		/// Propriété statique représentant la propriété Code
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<CropRecognition, CropRecognitionView, string> CodeProperty
			= new EntityValueProperty<CropRecognition, CropRecognitionView, string>("Code");

		#endregion
		#region CodePAC

		/// <summary>
		/// Propriété statique représentant la propriété CodePAC
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<CropRecognition, CropRecognitionView, string> CodePACProperty
			= new EntityValueProperty<CropRecognition, CropRecognitionView, string>("CodePAC");

		#endregion
		#region CodeRN

		/// <summary>
		/// Propriété statique représentant la propriété CodeRN
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<CropRecognition, CropRecognitionView, string> CodeRNProperty
			= new EntityValueProperty<CropRecognition, CropRecognitionView, string>("CodeRN");

		#endregion
		#region EDISowingPeriodCode

		/// <summary>
		/// Propriété statique représentant la propriété EDISowingPeriodCode
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<CropRecognition, CropRecognitionView, string> EDISowingPeriodCodeProperty
			= new EntityValueProperty<CropRecognition, CropRecognitionView, string>("EDISowingPeriodCode");

		#endregion
		#region EDISpeciesQualifierCode

		/// <summary>
		/// Propriété statique représentant la propriété EDISpeciesQualifierCode
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<CropRecognition, CropRecognitionView, string> EDISpeciesQualifierCodeProperty
			= new EntityValueProperty<CropRecognition, CropRecognitionView, string>("EDISpeciesQualifierCode");

		#endregion
		#region Name

		/// <summary>
		/// Propriété statique représentant la propriété Name
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<CropRecognition, CropRecognitionView, string> NameProperty
			= new EntityValueProperty<CropRecognition, CropRecognitionView, string>("Name");

		#endregion
		#region OFAGCode

		/// <summary>
		/// Propriété statique représentant la propriété OFAGCode
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<CropRecognition, CropRecognitionView, string> OFAGCodeProperty
			= new EntityValueProperty<CropRecognition, CropRecognitionView, string>("OFAGCode");

		#endregion
		#region SIEXCode

		/// <summary>
		/// Propriété statique représentant la propriété SIEXCode
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<CropRecognition, CropRecognitionView, string> SIEXCodeProperty
			= new EntityValueProperty<CropRecognition, CropRecognitionView, string>("SIEXCode");

		#endregion

		#endregion
	}
}
