using System;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.PV.Common.Import;


namespace Lanlavik.PV.Core.Import.WizardImport
{
	public abstract class RecognitionBaseView<T> : EntityViewBase<T> where T : RecognitionBase
	{
		/// <summary>
		/// Retourne le type de droit pour l'activation de l'association
		/// </summary>
		[DependOn(nameof(CanModifiedAssociation))]
		public RightType AssociationOverrideRightType
		{
			get
			{
				return CanModifiedAssociation == true ? RightType.Modify : RightType.Inquire;
			}
		}

		#region AssociationId

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid AssociationId
		{
			get
			{
				return GetValue(AssociationIdProperty);
			}
			set
			{
				SetValue(AssociationIdProperty, value);
			}
		}

		#endregion
		#region AssociationLabel

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string AssociationLabel
		{
			get
			{
				return GetValue(AssociationLabelProperty);
			}
			set
			{
				SetValue(AssociationLabelProperty, value);
			}
		}

		#endregion
		#region AttachedCount

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int? AttachedCount
		{
			get
			{
				return GetValue(AttachedCountProperty);
			}
			set
			{
				SetValue(AttachedCountProperty, value);
			}
		}

		#endregion
		#region CanModifiedAssociation

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public bool? CanModifiedAssociation
		{
			get
			{
				return GetValue(CanModifiedAssociationProperty);
			}
			set
			{
				SetValue(CanModifiedAssociationProperty, value);
			}
		}

		#endregion
		#region IsAlreadyImported

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public bool? IsAlreadyImported
		{
			get
			{
				return GetValue(IsAlreadyImportedProperty);
			}
			set
			{
				SetValue(IsAlreadyImportedProperty, value);
			}
		}

		#endregion
		#region IsReferential

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public bool? IsReferential
		{
			get
			{
				return GetValue(IsReferentialProperty);
			}
			set
			{
				SetValue(IsReferentialProperty, value);
			}
		}

		#endregion
		#region State

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public RecognitionState State
		{
			get
			{
				return GetValue(StateProperty);
			}
			set
			{
				SetValue(StateProperty, value);
			}
		}

		#endregion

		#region Constructeur

		/// <summary>
		/// Constructor
		/// </summary>
		protected RecognitionBaseView()
		{
			
		}

		#endregion

		#region Static elements

		#region AssociationId

		/// <summary>
		/// Propriété statique représentant la propriété AssociationId
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<T, RecognitionBaseView<T>, Guid> AssociationIdProperty
			= new EntityValueProperty<T, RecognitionBaseView<T>, Guid>("AssociationId");

		#endregion
		#region AssociationLabel

		/// <summary>
		/// Propriété statique représentant la propriété AssociationLabel
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<T, RecognitionBaseView<T>, string> AssociationLabelProperty
			= new EntityValueProperty<T, RecognitionBaseView<T>, string>("AssociationLabel");

		#endregion
		#region AttachedCount

		/// <summary>
		/// Propriété statique représentant la propriété AttachedCount
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<T, RecognitionBaseView<T>, int?> AttachedCountProperty
			= new EntityValueProperty<T, RecognitionBaseView<T>, int?>("AttachedCount");

		#endregion
		#region CanModifiedAssociation

		/// <summary>
		/// Propriété statique représentant la propriété CanModifiedAssociation
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<T, RecognitionBaseView<T>, bool?> CanModifiedAssociationProperty
			= new EntityValueProperty<T, RecognitionBaseView<T>, bool?>("CanModifiedAssociation");

		#endregion
		#region IsAlreadyImported

		/// <summary>
		/// Propriété statique représentant la propriété IsAlreadyImported
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<T, RecognitionBaseView<T>, bool?> IsAlreadyImportedProperty
			= new EntityValueProperty<T, RecognitionBaseView<T>, bool?>("IsAlreadyImported");

		#endregion
		#region IsReferential

		/// <summary>
		/// Propriété statique représentant la propriété IsReferential
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<T, RecognitionBaseView<T>, bool?> IsReferentialProperty
			= new EntityValueProperty<T, RecognitionBaseView<T>, bool?>("IsReferential");

		#endregion
		#region State

		/// <summary>
		/// Propriété statique représentant la propriété State
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<T, RecognitionBaseView<T>, RecognitionState> StateProperty
			= new EntityValueProperty<T, RecognitionBaseView<T>, RecognitionState>("State");

		#endregion

		#region RecognitionBaseViewInstance

		/// <summary>
		/// Propriété statique de l'entité actuellement instanciée
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<T, RecognitionBaseView<T>> RecognitionBaseViewInstance
			= new EntityInstanceProperty<T, RecognitionBaseView<T>>();

		#endregion

		#endregion
	}
}
