using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Globalization;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Core.Rules;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;
using System.Windows.Documents;
using Lanlavik.PV.UIContracts.Menus;

namespace Lanlavik.PV.Core.Import.WizardImport
{
    /// <inheritdoc />
    public class ImportParametersView : IEParametersBaseView<ImportParameters>
    {

        public string SubTitleReport { get; set; }

        public FlowDocument ReportDocument { get; set; }

        /// <summary>
        /// Remplir le rapport
        /// </summary>
        public void ComputeReportInfos(LogVisualInfos infos)
        {
            SubTitleReport = string.Empty;
            ReportDocument = null;
            string fileName = string.Empty;

            if (IESettings != null && IESettings.FileTransportParameters != null && !string.IsNullOrEmpty(IESettings.FileTransportParameters.FilePath))
            {
                fileName = System.IO.Path.GetFileName(IESettings.FileTransportParameters.FilePath);
            }

            if (infos.IsCanceled)
            {
                SubTitleReport = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.ReportCancelledSubTitle", fileName);
            }
            else if (infos.HasGeneralError)
            {
                SubTitleReport = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.ReportErrorSubTitle", fileName);
            }
            else
            {
                SubTitleReport = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.ReportValidSubTitle", fileName);
            }

            foreach (var dataInfo in infos.DataInfos)
            {
                if (ReportDocument == null)
                    ReportDocument = new FlowDocument();

                var para = FlowDocumentHelper.CreateNewParagraph();
                FlowDocumentHelper.AddParagraphConceptTitle(para, dataInfo.Key);

                if (dataInfo.Value.IECount > 0)
                {
                    if (dataInfo.Value.IECount == 1)
                    {
                        FlowDocumentHelper.AddImageAndTextToParagraph(para, "IconeValide", "Core.Import.WizardImportForm.ReportValidLineOneItem", dataInfo.Value.IECount.ToString(CultureInfo.CurrentCulture));
                    }
                    else
                    {
                        FlowDocumentHelper.AddImageAndTextToParagraph(para, "IconeValide", "Core.Import.WizardImportForm.ReportValidLine", dataInfo.Value.IECount.ToString(CultureInfo.CurrentCulture));
                    }
                }

                //add updated message
                if (dataInfo.Value.PartialUpdatedCount > 0)
                {
                    if (dataInfo.Value.PartialUpdatedCount == 1)
                    {
                        FlowDocumentHelper.AddImageAndTextToParagraph(para, "IconeValide", "Core.Import.WizardImportForm.ReportValidUpdatedLineOneItem", dataInfo.Value.PartialUpdatedCount.ToString(CultureInfo.CurrentCulture));
                    }
                    else
                    {
                        FlowDocumentHelper.AddImageAndTextToParagraph(para, "IconeValide", "Core.Import.WizardImportForm.ReportValidUpdatedLine", dataInfo.Value.PartialUpdatedCount.ToString(CultureInfo.CurrentCulture));
                    }
                }

                //add update change tracking message
                if (dataInfo.Value.IEChangeTrackingCount > 0)
                {
                    FlowDocumentHelper.AddImageAndTextToParagraph(para, "IconeValide", "Core.Import.WizardImportForm.ReportValidChangeTrackingLine", dataInfo.Value.IEChangeTrackingCount.ToString(CultureInfo.CurrentCulture));
                }

                if (dataInfo.Value.PartialIECount != null && dataInfo.Value.PartialIECount.Count > 0)
                {
                    if (dataInfo.Value.PartialIECount.Count == 1)
                    {
                        FlowDocumentHelper.AddImageAndTextToParagraph(para, "IconeMessageAlerte", "Core.Import.WizardImportForm.ReportOnePartialValidLine", dataInfo.Value.PartialIECount.Count.ToString(CultureInfo.CurrentCulture));
                    }
                    else
                    {
                        FlowDocumentHelper.AddImageAndTextToParagraph(para, "IconeMessageAlerte", "Core.Import.WizardImportForm.ReportPartialValidLine", dataInfo.Value.PartialIECount.Count.ToString(CultureInfo.CurrentCulture));
                    }
                }

                if (dataInfo.Value.NotIECount > 0)
                {
                    if (dataInfo.Value.NotIECount == 1)
                    {
                        FlowDocumentHelper.AddImageAndTextToParagraph(para, "IconeAnnuler", "Core.Import.WizardImportForm.ReportErrorLineOneItem", dataInfo.Value.NotIECount.ToString(CultureInfo.CurrentCulture));
                    }
                    else
                    {
                        FlowDocumentHelper.AddImageAndTextToParagraph(para, "IconeAnnuler", "Core.Import.WizardImportForm.ReportErrorLine", dataInfo.Value.NotIECount.ToString(CultureInfo.CurrentCulture));
                    }
                }

                if (dataInfo.Value.NotIECount == 0 && dataInfo.Value.IECount == 0)
                {
                    FlowDocumentHelper.AddImageAndTextToParagraph(para, "IconeValide", "Core.Import.WizardImportForm.ReportValidLineOneItem", dataInfo.Value.IECount.ToString(CultureInfo.CurrentCulture));
                }

                if (infos.IsCanceled)
                {
                    FlowDocumentHelper.AddImageAndTextToParagraph(para, "IconeAnnuler", "Core.Import.WizardImportForm.ReportCancelledLine");
                }

                ReportDocument.Blocks.Add(para);
            }

            if (ReportDocument == null || infos.HasGeneralError)
            {
                if (ReportDocument == null)
                    ReportDocument = new FlowDocument();

                var para = FlowDocumentHelper.CreateNewParagraph();
                if (infos.HasGeneralError)
                {
                    FlowDocumentHelper.AddImageAndTextToParagraph(para, "IconeAnnuler", "Core.Import.WizardImportForm.ReportGlobalErrorLine");
                }
                else
                {
                    FlowDocumentHelper.AddImageAndTextToParagraph(para, "IconeValide", "Core.Import.WizardImportForm.ReportValidLineOneItem", "0");
                }
                ReportDocument.Blocks.Add(para);
            }
        }


        /// <summary> Gestion de l'onglet basé sur le BO ImportedData </summary>
        [DependOn("Id")]
        [DependOn("IsAdding")]
        public RightType BOImportedDataTabItemRightType
        {
            get
            {
                if (!IsAdding && IsSpecific.HasValue && !IsSpecific.Value)
                    return RightType.Control;
                else
                    return RightType.None;
            }
        }

        /// <summary> Gestion de l'onglet basé sur le BO Association </summary>
        [DependOn("Id")]
        [DependOn("IsAdding")]
        public RightType BOAssociationsTabItemRightType
        {
            get
            {
                if (!IsAdding)
                    return RightType.Control;
                else
                    return RightType.None;
            }
        }

        /// <summary> Gestion de l'onglet basé sur le BO Rights </summary>
        [DependOn("IsAdding")]
        [DependOn("Id")]
        public RightType BORightsTabItemRightType
        {
            get
            {
                if (!IsAdding && CategoryId == 2 && FunctionManager.Instance.GetFunction("2") != null && FunctionManager.Instance.GetFunction("2").RightType == RightType.Control)
                    return RightType.Control;
                else
                    return RightType.NoRight;
            }
        }

        /// <summary> Gestion de l'onglet basé sur le BO Planification </summary>
        [DependOn("Id")]
        [DependOn("IsAdding")]
        [DependOn("IsSchedulable")]
        public RightType BOPlanificationTabItemRightType
        {
            get
            {
                if (!IsAdding && IsSchedulable == true)
                    return RightType.Control;
                else
                    return RightType.None;
            }
        }

        [DependOn("IsSelected")]
        public RightType BODescriptionAndImportedDataRightType
        {
            get
            {
                if (CategoryId == 2 && PVContextManager.AuthenticatedUser.Domain.Id != PVContextManager.GetLanlavikDomain())
                    return RightType.Control;

                if (PVContextManager.AuthenticatedUser.Domain.Id == PVContextManager.GetLanlavikDomain())
                    return RightType.Control;

                return RightType.None;
            }
        }

        /// <summary>
        /// Fonction pour récupérer le droit d'accès au BO Association et les droits d'accès aux boutons de la toolbar
        /// </summary>
        public static RightType BOAssociationRightType
        {
            get
            {
                if (FunctionManager.Instance.GetFunction("148") != null && FunctionManager.Instance.GetFunction("148").RightType != RightType.NoRight || ToolBarRightsManager.Instance.SAVRightType == RightType.Control)
                    return RightType.Control;
                else
                    return RightType.None;
            }
        }

        /// <summary>
        /// Retourne le droit d'accès des champs correspondants au separateur des colonnes et le separateur decimal
        /// </summary>
        [DependOn("FormatId")]
        public RightType BOColAndDecimalSepRightType
        {
            get
            {
                if (FormatId == 3)
                {
                    return RightType.None;
                }

                return RightType.Control;
            }
        }

        #region ImportParameters Entity properties

        public int AssociatedConceptId
        {
            get
            {
                return GetValue<int>(AssociatedConceptIdProperty);
            }
            set
            {
                SetValue(AssociatedConceptIdProperty, value);
            }
        }

        [DependOn(nameof(AssociatedConceptId))]
        public string IEAssociatedItemValueHeader
        {
            get
            {
                switch ((Concept)AssociatedConceptId)
                {
                    case Concept.ESPECE:
                        return ApplicationResources.Instance.GetString("Core.Import.InputBOImportForm.ImportedCrop");
                    case Concept.FormeJuridique:
                        return ApplicationResources.Instance.GetString("Core.Import.InputBOImportForm.ImportedJuridicalStatus");
                    case Concept.EntreeMainOeuvre:
                        return ApplicationResources.Instance.GetString("Core.Import.InputBOImportForm.ImportedFarmLaborKind");
                    case Concept.ModeDestruction:
                        return ApplicationResources.Instance.GetString("Core.Import.InputBOImportForm.ImportedDestructionMode");
                    case Concept.Ressource:
                        return ApplicationResources.Instance.GetString("Core.Import.InputBOImportForm.ImportedResidue");
                    case Concept.Unite:
                        return ApplicationResources.Instance.GetString("Core.Import.InputBOImportForm.ImportedUnit");
                    case Concept.EspeceAValider:
                        return ApplicationResources.Instance.GetString("Core.Import.InputBOImportForm.ImportedFarmingKind");
                    case Concept.FournitureAValider:
                        return ApplicationResources.Instance.GetString("Core.Import.InputBOImportForm.ImportedSupply");
                    case Concept.OperationAValider:
                        return ApplicationResources.Instance.GetString("Core.Import.InputBOImportForm.ImportedOperation");
                    case Concept.CibleAValider:
                        return ApplicationResources.Instance.GetString("Core.Import.InputBOImportForm.ImportedTarget");
                    case Concept.CategorieAnimalSansAssociation:
                        return ApplicationResources.Instance.GetString("Core.Import.InputBOImportForm.ImportedAnimalCategory");
                    default:
                        return ApplicationResources.Instance.GetString("Core.Import.InputBOImportForm.Imported");
                }
            }
        }

        [DependOn(nameof(AssociatedConceptId))]
        public string IEAssociatedItemVariableHeader
        {
            get
            {
                switch ((Concept)AssociatedConceptId)
                {
                    case Concept.ESPECE:
                        return ApplicationResources.Instance.GetString("Core.Import.InputBOImportForm.InternalCrop", InformationHelper.GetApplicationName());
                    case Concept.FormeJuridique:
                        return ApplicationResources.Instance.GetString("Core.Import.InputBOImportForm.InternalJuridicalStatus", InformationHelper.GetApplicationName());
                    case Concept.EntreeMainOeuvre:
                        return ApplicationResources.Instance.GetString("Core.Import.InputBOImportForm.InternalFarmLaborKind", InformationHelper.GetApplicationName());
                    case Concept.ModeDestruction:
                        return ApplicationResources.Instance.GetString("Core.Import.InputBOImportForm.InternalDestructionMode", InformationHelper.GetApplicationName());
                    case Concept.Ressource:
                        return ApplicationResources.Instance.GetString("Core.Import.InputBOImportForm.InternalResidue", InformationHelper.GetApplicationName());
                    case Concept.Unite:
                        return ApplicationResources.Instance.GetString("Core.Import.InputBOImportForm.InternalUnit", InformationHelper.GetApplicationName());
                    case Concept.EspeceAValider:
                        return ApplicationResources.Instance.GetString("Core.Import.InputBOImportForm.InternalFarmingKind", InformationHelper.GetApplicationName());
                    case Concept.FournitureAValider:
                        return ApplicationResources.Instance.GetString("Core.Import.InputBOImportForm.InternalSupply", InformationHelper.GetApplicationName());
                    case Concept.OperationAValider:
                        return ApplicationResources.Instance.GetString("Core.Import.InputBOImportForm.InternalOperation", InformationHelper.GetApplicationName());
                    case Concept.CibleAValider:
                        return ApplicationResources.Instance.GetString("Core.Import.InputBOImportForm.InternalTarget", InformationHelper.GetApplicationName());
                    case Concept.CategorieAnimalSansAssociation:
                        return ApplicationResources.Instance.GetString("Core.Import.InputBOImportForm.InternalAnimalCategory", InformationHelper.GetApplicationName());
                    default:
                        return InformationHelper.GetApplicationName();
                }
            }
        }

        [DependOn(nameof(AssociatedConceptId))]
        public string IEAssociationKindLookup
        {
            get
            {
                switch ((Concept)AssociatedConceptId)
                {
                    case Concept.ESPECE:
                        return "CropImportLookupKind";
                    case Concept.FormeJuridique:		
                        return "LookupJuridicalStatus";
                    case Concept.EntreeMainOeuvre:
                        return "LookupFarmLaborKindKind";
                    case Concept.ModeDestruction:
                        return "LookupDestructionMode";
                    case Concept.Ressource:
                        return "LookupResidues";
                    case Concept.Unite:
                        return "LookupUnit";
                    case Concept.EspeceAValider:
                        return "PV.Core.Parcels.CadastralPlot.LookupFarmingKind";
                    case Concept.FournitureAValider:
                        return "LookupSupply";
                    case Concept.OperationAValider:
                        return "LookupOperationAsso";
                    case Concept.CibleAValider:
                        return "LookupTarget";
                    case Concept.CategorieAnimalSansAssociation:
                        return "AnimalCategoryComboLookupKind";
                    default:
                        return null;
                }
            }
        }

        [DependOn(nameof(AssociatedConceptId))]
        public IEnumerable<object> IEAssociationReco
        {
            get
            {
                switch ((Concept)AssociatedConceptId)
                {
                    case Concept.ESPECE:
                        return IEAssociations.RecoCrops;
                    case Concept.FormeJuridique:
                        return IEAssociations.RecoJuridicalStatus;
                    case Concept.EntreeMainOeuvre:
                        return IEAssociations.RecoFarmLaborKind;
                    case Concept.ModeDestruction:
                        return IEAssociations.RecoDestructionModes;
                    case Concept.Ressource:
                        return IEAssociations.RecoResidues;
                    case Concept.Unite:
                        return IEAssociations.RecoUnits;
                    case Concept.EspeceAValider:
                        return IEAssociations.RecoFarmingKinds;
                    case Concept.FournitureAValider:
                        return IEAssociations.RecoSupplies;
                    case Concept.OperationAValider:
                        return IEAssociations.RecoOperations;
                    case Concept.CibleAValider:
                        return IEAssociations.RecoTargets;
                    case Concept.CategorieAnimalSansAssociation:
                        return IEAssociations.RecoAnimalCategories;
                    default:
                        return new List<object>();
                }
            }
        }

        public string ScheduledImportTime
        {
            get
            {
                if (ScheduleTaskSettingHour != null)
                {
                    if (ScheduleTaskSettingHour != null)
                        return ScheduleTaskSettingHour.Value.ToShortTimeString();
                }
                return GetValue(ScheduledImportTimeProperty);
            }
            set
            {
                SetValue(ScheduledImportTimeProperty, value);
            }
        }

        #endregion

        // ScheduledImportTimeProperty is shared by every ImportParametersView, so its handlers are
        // attached once, for the type; they work on e.EntityView.
        static ImportParametersView()
        {
            ScheduledImportTimeProperty.Changing += ScheduledImportTimeProperty_Changing;
            ScheduledImportTimeProperty.Changed += ScheduledImportTimeProperty_Changed;
        }

        // Constructeur de la classe

        #region entity evenements

        /// <summary>
        /// Evenement sur le changement de la propriété ScheduledImportTimeProperty
        /// </summary>
        static void ScheduledImportTimeProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<ImportParameters, ImportParametersView, string> e)
        {
            // Vérification des règles de l'entité
            var businessResult = new BusinessResult();

            businessResult = BORule.CheckScheduledImportTime(e.ProposedValue);

            e.EntityView.CheckBusinessResult(businessResult);
        }


        /// <summary>
        /// Evenement sur le changement de la propriété ScheduledImportTime
        /// mettre a jour le proprietes TaskSetting
        /// </summary>
        static void ScheduledImportTimeProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ImportParameters, ImportParametersView, string> e)
        {
            if (e.EntityView.EditState == EditState.None)
                e.EntityView.BeginEdit();

            e.EntityView.ScheduleTaskSettingHour = DateTime.Parse(e.CurrentValue, CultureInfo.InvariantCulture);
        }

        #endregion

        #region EntityFactory Part

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<ImportParameters, ImportParametersView> ImportParametersViewInstance = new EntityInstanceProperty<ImportParameters, ImportParametersView>();

        public static readonly ViewBase<ImportParameters>.ViewValueProperty<ImportParametersView, int> AssociatedConceptIdProperty = new ViewBase<ImportParameters>.ViewValueProperty<ImportParametersView, int>("AssociatedConceptId");
        public static readonly ViewBase<ImportParameters>.ViewValueProperty<ImportParametersView, string> IEAssociationKindLookupProperty = new ViewBase<ImportParameters>.ViewValueProperty<ImportParametersView, string>("IEAssociationKindLookup");
        public static readonly ViewBase<ImportParameters>.ViewValueProperty<ImportParametersView, IEnumerable<object>> IEAssociationRecoProperty = new ViewBase<ImportParameters>.ViewValueProperty<ImportParametersView, IEnumerable<object>>("IEAssociationReco");
        public static readonly ViewBase<ImportParameters>.ViewValueProperty<ImportParametersView, string> ScheduledImportTimeProperty = new ViewBase<ImportParameters>.ViewValueProperty<ImportParametersView, string>("ScheduledImportTime", ViewPropertyOptions.Updatable);
        /// <summary>/// The imported concepts</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<ImportParameters, ImportParametersView, ImportConcept, ImportConceptView> ImportConceptsProperty = new EntityListProperty<ImportParameters, ImportParametersView, ImportConcept, ImportConceptView>("ImportConcepts");

        /// <summary>
        /// The imported concepts
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<ImportConceptView> ImportConcepts
        {
            get
            {
                return GetValue(ImportConceptsProperty);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<ImportParameters, ImportParametersView, IEAssociations, IEAssociationsView> IEAssociationsProperty = new EntityReferenceProperty<ImportParameters, ImportParametersView, IEAssociations, IEAssociationsView>("IEAssociations");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public IEAssociationsView IEAssociations
        {
            get
            {
                return GetValue(IEAssociationsProperty);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<ImportParameters, ImportParametersView, VisualImportOption, VisualImportOptionView> VisualImportOptProperty = new EntityReferenceProperty<ImportParameters, ImportParametersView, VisualImportOption, VisualImportOptionView>("VisualImportOpt");
        /// <summary>
        /// Reference vers VisualImportOption
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public VisualImportOptionView VisualImportOpt
        {
            get
            {
                return GetValue(VisualImportOptProperty);
            }
        }


        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ImportParameters, ImportParametersView, bool?> NeedToLoadImportParametersProperty = new EntityValueProperty<ImportParameters, ImportParametersView, bool?>("NeedToLoadImportParameters");

        /// <summary>
        /// Pour voir si on a besoin de charger les associations.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? NeedToLoadImportParameters
        {
            get
            {
                return GetValue(NeedToLoadImportParametersProperty);
            }
            set
            {
                SetValue(NeedToLoadImportParametersProperty, value);
            }
        }

        #endregion
    }
}
