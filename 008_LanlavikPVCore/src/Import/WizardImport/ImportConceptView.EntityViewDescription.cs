using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Import;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.PV.Core.Import.WizardImport
{
	public partial class ImportConceptView : EntityViewBase<ImportConcept>
	{
		#region fields

		#region ImportConceptViewInstance

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<ImportConcept, ImportConceptView> ImportConceptViewInstance = new EntityInstanceProperty<ImportConcept, ImportConceptView>();

		#endregion

		#region Concept

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ImportConcept, ImportConceptView, Concept> ConceptProperty = new EntityValueProperty<ImportConcept, ImportConceptView, Concept>("Concept");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Concept Concept
		{
			get { return GetValue<Concept>(ConceptProperty); }
			set { SetValue(ConceptProperty, value); }
		}

		#endregion

		#region ConceptKeyId

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ImportConcept, ImportConceptView, Guid> ConceptKeyIdProperty = new EntityValueProperty<ImportConcept, ImportConceptView, Guid>("ConceptKeyId");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid ConceptKeyId
		{
			get { return GetValue<Guid>(ConceptKeyIdProperty); }
			set { SetValue(ConceptKeyIdProperty, value); }
		}

		#endregion

		#region IsMain

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ImportConcept, ImportConceptView, bool?> IsMainProperty = new EntityValueProperty<ImportConcept, ImportConceptView, bool?>("IsMain");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public bool? IsMain
		{
			get { return GetValue<bool?>(IsMainProperty); }
			set { SetValue(IsMainProperty, value); }
		}

		#endregion

		#region IsSaveOnlyTrace

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ImportConcept, ImportConceptView, bool?> IsSaveOnlyTraceProperty = new EntityValueProperty<ImportConcept, ImportConceptView, bool?>("IsSaveOnlyTrace");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public bool? IsSaveOnlyTrace
		{
			get { return GetValue<bool?>(IsSaveOnlyTraceProperty); }
			set { SetValue(IsSaveOnlyTraceProperty, value); }
		}

		#endregion

		#region IsTraceManaged

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ImportConcept, ImportConceptView, bool?> IsTraceManagedProperty = new EntityValueProperty<ImportConcept, ImportConceptView, bool?>("IsTraceManaged");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public bool? IsTraceManaged
		{
			get { return GetValue<bool?>(IsTraceManagedProperty); }
			set { SetValue(IsTraceManagedProperty, value); }
		}

		#endregion

		#region ImportVariables

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListProperty<ImportConcept, ImportConceptView, ImportVariable, ImportVariableView> ImportVariablesProperty = new EntityListProperty<ImportConcept, ImportConceptView, ImportVariable, ImportVariableView>("ImportVariables");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public ListView<ImportVariableView> ImportVariables
		{
			get { return GetValue<ListView<ImportVariableView>>(ImportVariablesProperty); }
		}

		#endregion

		#region ConceptAndKeyVariables

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListPrimitiveProperty<ImportConcept, ImportConceptView, Concept> ConceptAndKeyVariablesProperty = new EntityListPrimitiveProperty<ImportConcept, ImportConceptView, Concept>("ConceptAndKeyVariables");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public IList<Concept> ConceptAndKeyVariables
		{
			get { return GetValue<IList<Concept>>(ConceptAndKeyVariablesProperty); }
			set { SetValue(ConceptAndKeyVariablesProperty, value); }
		}

		#endregion

		#region ImportSecondaryConcept

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListProperty<ImportConcept, ImportConceptView, ImportConcept, ImportConceptView> ImportSecondaryConceptProperty = new EntityListProperty<ImportConcept, ImportConceptView, ImportConcept, ImportConceptView>("ImportSecondaryConcept");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public ListView<ImportConceptView> ImportSecondaryConcept
		{
			get { return GetValue<ListView<ImportConceptView>>(ImportSecondaryConceptProperty); }
		}

		#endregion

		#region ConceptAndKeyVariableRNs

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListPrimitiveProperty<ImportConcept, ImportConceptView, Concept> ConceptAndKeyVariableRNsProperty = new EntityListPrimitiveProperty<ImportConcept, ImportConceptView, Concept>("ConceptAndKeyVariableRNs");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public IList<Concept> ConceptAndKeyVariableRNs
		{
			get { return GetValue<IList<Concept>>(ConceptAndKeyVariableRNsProperty); }
			set { SetValue(ConceptAndKeyVariableRNsProperty, value); }
		}

		#endregion

		#region IsletKind

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ImportConcept, ImportConceptView, PVIsletKinds> IsletKindProperty = new EntityValueProperty<ImportConcept, ImportConceptView, PVIsletKinds>("IsletKind");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public PVIsletKinds IsletKind
		{
			get { return GetValue<PVIsletKinds>(IsletKindProperty); }
			set { SetValue(IsletKindProperty, value); }
		}

		#endregion

		#region AssociationLabelVariables

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListPrimitiveProperty<ImportConcept, ImportConceptView, Concept> AssociationLabelVariablesProperty = new EntityListPrimitiveProperty<ImportConcept, ImportConceptView, Concept>("AssociationLabelVariables");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public IList<Concept> AssociationLabelVariables
		{
			get { return GetValue<IList<Concept>>(AssociationLabelVariablesProperty); }
			set { SetValue(AssociationLabelVariablesProperty, value); }
		}

		#endregion

		#endregion fields
	}
}
