using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.Farm;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Import;
using Lanlavik.PV.Core.Import.WizardImport;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq.Expressions;
using System.Xml.Serialization;
namespace Lanlavik.PV.Core.Export.WizardExport
{
	/// <summary>
	/// Proprietes de saisie pour l'assistant d'export
	/// </summary>
	public class ExportParametersView : IEParametersBaseView<ExportParameters>
	{
		/// <summary>
		/// Rapport d'export a afficher a la derniere etape
		/// </summary>
		public System.Windows.Documents.FlowDocument ReportDocument { get; set; }

		#region Method

		/// <summary>
		/// Methode permettant de generer le rapport d'export
		/// </summary>
		/// <param name="infos">Informations a utiliser pour generer le rapport dans le visuel</param>
		public void ComputeReportInfos(LogVisualInfos infos)
		{
			this.ReportDocument = new System.Windows.Documents.FlowDocument();
			System.Windows.Documents.Paragraph globalExportReport = FlowDocumentHelper.CreateNewParagraph();
			globalExportReport.Inlines.Add(ApplicationResources.Instance.GetString("Core.Export.WizardExportForm.GeneratedFiles"));
			globalExportReport.Inlines.Add(new System.Windows.Documents.LineBreak());
			if (infos.HasGeneralError
				|| infos.GeneratedFileCount == 0)
			{
				FlowDocumentHelper.AddImageAndTextToParagraph(globalExportReport, "IconeAnnuler", "Core.Export.WizardExportForm.GeneratedFileError");
			}
			else
			{
				FlowDocumentHelper.AddImageAndTextToParagraph(globalExportReport, "IconeValide", "Core.Export.WizardExportForm.GeneratedFileCount", infos.GeneratedFileCount.ToString(CultureInfo.CurrentCulture));
			}
			this.ReportDocument.Blocks.Add(globalExportReport);
			foreach (KeyValuePair<Concept, IEData> conceptInfo in infos.DataInfos)
			{
				globalExportReport.Inlines.Add(new System.Windows.Documents.LineBreak());
				FlowDocumentHelper.AddParagraphConceptTitle(globalExportReport, conceptInfo.Key);
				if (conceptInfo.Value.DiagnosisErrors != null && conceptInfo.Value.DiagnosisErrors.Count > 0)
				{
					foreach (DiagnosisKind diagnosisError in conceptInfo.Value.DiagnosisErrors)
					{
						switch (diagnosisError)
						{
							case DiagnosisKind.NoDataPlotCropSeasonForCropSeasonDiagnosed:
								FlowDocumentHelper.AddImageAndTextToParagraph(globalExportReport, "IconeAnnuler", "Core.Export.WizardExportForm.LogDiagnosisErrorPlotData");
								break;
							case DiagnosisKind.NoDataPlotCropSeasonGeometryForCropSeasonDiagnosed:
								FlowDocumentHelper.AddImageAndTextToParagraph(globalExportReport, "IconeAnnuler", "Core.Export.WizardExportForm.LogDiagnosisErrorPlotGeometry");
								break;
							case DiagnosisKind.NoDataIsletCropSeasonForCropSeasonDiagnosed:
								FlowDocumentHelper.AddImageAndTextToParagraph(globalExportReport, "IconeAnnuler", "Core.Export.WizardExportForm.LogDiagnosisErrorIsletData");
								break;
							case DiagnosisKind.NoDataIsletCropSeasonGeometryForCropSeasonDiagnosed:
								FlowDocumentHelper.AddImageAndTextToParagraph(globalExportReport, "IconeAnnuler", "Core.Export.WizardExportForm.LogDiagnosisErrorIsletGeometry");
								break;
							case DiagnosisKind.NoDataFarmStarForCropSeasonDiagnosed:
								FlowDocumentHelper.AddImageAndTextToParagraph(globalExportReport, "IconeAnnuler", "Core.Export.WizardExportForm.LogDiagnosisErrorFarmStar");
								break;
						}
					}
				}
				else
				{
					if (infos.HasGeneralError
						|| infos.GeneratedFileCount == 0)
					{
						conceptInfo.Value.NotIECount += conceptInfo.Value.IECount + conceptInfo.Value.PartialUpdatedCount;
						conceptInfo.Value.IECount = 0;
					}
					if (conceptInfo.Value.IECount > 0)
					{
						if (conceptInfo.Value.IECount == 1)
						{
							FlowDocumentHelper.AddImageAndTextToParagraph(globalExportReport, "IconeValide", "Core.Export.WizardExportForm.ReportValidLineOneItem", conceptInfo.Value.IECount.ToString(CultureInfo.CurrentCulture));
						}
						else
						{
							FlowDocumentHelper.AddImageAndTextToParagraph(globalExportReport, "IconeValide", "Core.Export.WizardExportForm.ReportValidLine", conceptInfo.Value.IECount.ToString(CultureInfo.CurrentCulture));
						}
					}
					if (conceptInfo.Value.PartialUpdatedCount > 0)
					{
						if (conceptInfo.Value.PartialUpdatedCount == 1)
						{
							FlowDocumentHelper.AddImageAndTextToParagraph(globalExportReport, "IconeValide", "Core.Export.WizardExportForm.ReportValidPartialLineOneItem", conceptInfo.Value.PartialUpdatedCount.ToString(CultureInfo.CurrentCulture));
						}
						else
						{
							FlowDocumentHelper.AddImageAndTextToParagraph(globalExportReport, "IconeValide", "Core.Export.WizardExportForm.ReportValidPartialLine", conceptInfo.Value.PartialUpdatedCount.ToString(CultureInfo.CurrentCulture));
						}
					}
					if (conceptInfo.Value.NotIECount > 0)
					{
						if (conceptInfo.Value.NotIECount == 1)
						{
							FlowDocumentHelper.AddImageAndTextToParagraph(globalExportReport, "IconeAnnuler", "Core.Export.WizardExportForm.ReportErrorLineOneItem", conceptInfo.Value.NotIECount.ToString(CultureInfo.CurrentCulture));
						}
						else
						{
							FlowDocumentHelper.AddImageAndTextToParagraph(globalExportReport, "IconeAnnuler", "Core.Export.WizardExportForm.ReportErrorLine", conceptInfo.Value.NotIECount.ToString(CultureInfo.CurrentCulture));
						}
					}
					if (conceptInfo.Value.IECount == 0
						&& conceptInfo.Value.NotIECount == 0
						&& conceptInfo.Value.PartialUpdatedCount == 0)
					{
						FlowDocumentHelper.AddImageAndTextToParagraph(globalExportReport, "IconeValide", "Core.Export.WizardExportForm.ReportValidLineOneItem", conceptInfo.Value.IECount.ToString(CultureInfo.CurrentCulture));
					}
				}
			}
		}
		#endregion

		#region Properties

		/// <summary>
		/// Retourne le type de droit pour l'onglet planification
		/// (Lecture seule : si l'export est nouveau ou non planifiable,
		/// Autorise : sinon)
		/// </summary>
		[DependOn("Id")]
		[DependOn("IsAdding")]
		[DependOn("IsSchedulable")]
		public RightType BOPlanificationTabItemRightType
		{
			get
			{
				if (this.IsAdding) return RightType.ReadOnly;

				return this.IsSchedulable == true
					? RightType.Allowed
					: RightType.ReadOnly;
			}
		}

		/// <summary>
		/// Value of the time for this scheduled export.
		/// </summary>
		public string ScheduledExportTime { get => this.ScheduleTaskSettingHour is null ? this.GetValue(ScheduledExportTimeProperty) : this.ScheduleTaskSettingHour.Value.ToShortTimeString(); set => this.SetValue(ScheduledExportTimeProperty, value); }

		/// <summary>
		/// ScheduledExportTimeProperty is shared by every ExportParametersView, so its handlers are
		/// attached once, for the type; they work on e.EntityView.
		/// </summary>
		static ExportParametersView()
		{
			ScheduledExportTimeProperty.Changing += ScheduledExportTimeProperty_Changing;
			ScheduledExportTimeProperty.Changed += ScheduledExportTimeProperty_Changed;
		}

		/// <summary>
		/// Occurs when [schedule setting property changed].
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="UpdatablePropertyChangedEventArgs{ExportParameters, ExportParametersView, TResult} "/> instance containing the event data.</param>
		private static void ScheduledExportTimeProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ExportParameters, ExportParametersView, string> e)
		{
			if (e.EntityView.EditState == EditState.None)
			{
				e.EntityView.BeginEdit();
			}
			e.EntityView.ScheduleTaskSettingHour = DateTime.Parse(e.CurrentValue, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Handles the ScheduleSettingProperty Changing Event.
		/// Checks the entered time and raises an exception if not valid.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="UpdatablePropertyChangingEventArgs{ExportParameters, ExportParametersView,String}" /> instance containing the event data.</param>
		private static void ScheduledExportTimeProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<ExportParameters, ExportParametersView, string> e)
		{
			BusinessResult businesse = new BusinessResult();
			if (!DateTime.TryParse(e.ProposedValue, out _))
			{
				businesse.AddError(() => e.ProposedValue, BusinessErrorKinds.FieldRef.InputFormat, "Core.Import.Message.InvalidTime");
			}
			e.EntityView.CheckBusinessResult(businesse);
		}

		#endregion

		#region Properties
		#region Optimized aspects properties
		    /// <summary>
		    /// Gets or sets the value of the 【needOneFileByFarm】 property.
		    /// </summary>
		    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		    public bool? NeedOneFileByFarm
		    {
		        get
		        {
		            return this.GetValue(NeedOneFileByFarmProperty);
		        }
		        set
		        {
		            this.SetValue(NeedOneFileByFarmProperty, value);
		        }
		    }

		    /// <summary>
		    /// Gets the value of the 【recipientThird】 property.
		    /// </summary>
		    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		    public FarmInfoExportView RecipientThird
		    {
		        get
		        {
		            return this.GetValue(RecipientThirdProperty);
		        }
		    }

		    /// <summary>
		    /// Gets or sets the value of the 【selectedConcept】 property.
		    /// </summary>
		    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		    public Concept SelectedConcept
		    {
		        get
		        {
		            return this.GetValue(SelectedConceptProperty);
		        }
		        set
		        {
		            this.SetValue(SelectedConceptProperty, value);
		        }
		    }

		    /// <summary>
		    /// Gets or sets the value of the 【selectedIds】 property.
		    /// </summary>
		    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		    public IList<Guid> SelectedIds
		    {
		        get
		        {
		            return this.GetValue(SelectedIdsProperty);
		        }
		        set
		        {
		            this.SetValue(SelectedIdsProperty, value);
		        }
		    }

		    /// <summary>
		    /// Gets the value of the 【exportConcepts】 property.
		    /// </summary>
		    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		    public ListView<ExportConceptView> ExportConcepts
		    {
		        get
		        {
		            return this.GetValue(ExportConceptsProperty);
		        }
		    }

		    /// <summary>
		    /// Gets the value of the 【farmExports】 property.
		    /// </summary>
		    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		    public ListView<FarmInfoExportView> FarmExports
		    {
		        get
		        {
		            return this.GetValue(FarmExportsProperty);
		        }
		    }

		    /// <summary>
		    /// Gets or sets the value of the 【oADFertilizingId】 property.
		    /// </summary>
		    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		    public Guid OADFertilizingId
		    {
		        get
		        {
		            return this.GetValue(OADFertilizingIdProperty);
		        }
		        set
		        {
		            this.SetValue(OADFertilizingIdProperty, value);
		        }
		    }

		    /// <summary>
		    /// Gets or sets the value of the 【oADPhytoKind】 property.
		    /// </summary>
		    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		    public OADPhytoKind OADPhytoKind
		    {
		        get
		        {
		            return this.GetValue(OADPhytoKindProperty);
		        }
		        set
		        {
		            this.SetValue(OADPhytoKindProperty, value);
		        }
		    }

		    /// <summary>
		    /// Nom de soucription a l'export
		    /// </summary>
		    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		    public string SubscriptionCode
		    {
		        get
		        {
		            return this.GetValue(SubscriptionCodeProperty);
		        }
		        set
		        {
		            this.SetValue(SubscriptionCodeProperty, value);
		        }
		    }

		    /// <summary>
		    /// Retourne ou définit les statut des exports
		    /// </summary>
		    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		    public ActionStatuses ActionStatuses
		    {
		        get
		        {
		            return this.GetValue(ActionStatusesProperty);
		        }
		        set
		        {
		            this.SetValue(ActionStatusesProperty, value);
		        }
		    }

		    /// <summary>
		    /// Retourne la date de derniere execution
		    /// </summary>
		    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		    public DateTime? LastExportTimestamp
		    {
		        get
		        {
		            return this.GetValue(LastExportTimestampProperty);
		        }
		        set
		        {
		            this.SetValue(LastExportTimestampProperty, value);
		        }
		    }

		    /// <summary>
		    /// Gets or sets the value of the 【sheetName】 property.
		    /// </summary>
		    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		    public string SheetName
		    {
		        get
		        {
		            return this.GetValue(SheetNameProperty);
		        }
		        set
		        {
		            this.SetValue(SheetNameProperty, value);
		        }
		    }

		    /// <summary>
		    /// Gets or sets the value of the 【sheetId】 property.
		    /// </summary>
		    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		    public Guid SheetId
		    {
		        get
		        {
		            return this.GetValue(SheetIdProperty);
		        }
		        set
		        {
		            this.SetValue(SheetIdProperty, value);
		        }
		    }

		    /// <summary>
		    /// Gets or sets the value of the 【farmStarOfferKind】 property.
		    /// </summary>
		    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		    public FarmStarOfferKind FarmStarOfferKind
		    {
		        get
		        {
		            return this.GetValue(FarmStarOfferKindProperty);
		        }
		        set
		        {
		            this.SetValue(FarmStarOfferKindProperty, value);
		        }
		    }

		    /// <summary>
		    /// Gets the value of the 【exportFilterDatas】 property.
		    /// </summary>
		    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		    public ExportFilterDatasView ExportFilterDatas
		    {
		        get
		        {
		            return this.GetValue(ExportFilterDatasProperty);
		        }
		    }
		#endregion
		#endregion

		#region Optimized aspects fields
		    public static new readonly ViewValueProperty<ExportParametersView, string> ScheduledExportTimeProperty = new ViewValueProperty<ExportParametersView, string>("ScheduledExportTime", ViewPropertyOptions.MutablePropertyForBusinessActivist);

		    /// <summary>
		    /// View property used to retrieve a instance for the specifics 【ExportParameters】 business entity.
		    /// </summary>
		    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		    public static readonly EntityInstanceProperty<ExportParameters, ExportParametersView> ExportParametersViewInstance = new EntityInstanceProperty<ExportParameters, ExportParametersView>();

		    /// <summary>
		    /// View property used to retrieve value for 【needOneFileByFarm】 property.
		    /// </summary>
		    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		    public static readonly EntityValueProperty<ExportParameters, ExportParametersView, bool?> NeedOneFileByFarmProperty = new EntityValueProperty<ExportParameters, ExportParametersView, bool?>("NeedOneFileByFarm");

		    /// <summary>
		    /// View property used to retrieve reference for 【recipientThird】 property.
		    /// </summary>
		    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		    public static readonly EntityReferenceProperty<ExportParameters, ExportParametersView, FarmInfoExport, FarmInfoExportView> RecipientThirdProperty = new EntityReferenceProperty<ExportParameters, ExportParametersView, FarmInfoExport, FarmInfoExportView>("RecipientThird");

		    /// <summary>
		    /// View property used to retrieve value for 【selectedConcept】 property.
		    /// </summary>
		    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		    public static readonly EntityValueProperty<ExportParameters, ExportParametersView, Concept> SelectedConceptProperty = new EntityValueProperty<ExportParameters, ExportParametersView, Concept>("SelectedConcept");

		    /// <summary>
		    /// View property used to retrieve value for 【selectedIds】 property.
		    /// </summary>
		    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		    public static readonly EntityListPrimitiveProperty<ExportParameters, ExportParametersView, Guid> SelectedIdsProperty = new EntityListPrimitiveProperty<ExportParameters, ExportParametersView, Guid>("SelectedIds");

		    /// <summary>
		    /// View property used to retrieve list for 【exportConcepts】 property.
		    /// </summary>
		    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		    public static readonly EntityListProperty<ExportParameters, ExportParametersView, ExportConcept, ExportConceptView> ExportConceptsProperty = new EntityListProperty<ExportParameters, ExportParametersView, ExportConcept, ExportConceptView>("ExportConcepts");

		    /// <summary>
		    /// View property used to retrieve list for 【farmExports】 property.
		    /// </summary>
		    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		    public static readonly EntityListProperty<ExportParameters, ExportParametersView, FarmInfoExport, FarmInfoExportView> FarmExportsProperty = new EntityListProperty<ExportParameters, ExportParametersView, FarmInfoExport, FarmInfoExportView>("FarmExports");

		    /// <summary>
		    /// View property used to retrieve value for 【oADFertilizingId】 property.
		    /// </summary>
		    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		    public static readonly EntityValueProperty<ExportParameters, ExportParametersView, Guid> OADFertilizingIdProperty = new EntityValueProperty<ExportParameters, ExportParametersView, Guid>("OADFertilizingId");

		    /// <summary>
		    /// View property used to retrieve value for 【oADPhytoKind】 property.
		    /// </summary>
		    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		    public static readonly EntityValueProperty<ExportParameters, ExportParametersView, OADPhytoKind> OADPhytoKindProperty = new EntityValueProperty<ExportParameters, ExportParametersView, OADPhytoKind>("OADPhytoKind");

		    /// <summary>
		    /// View property used to retrieve value for 【subscriptionCode】 property.
		    /// </summary>
		    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		    public static readonly EntityValueProperty<ExportParameters, ExportParametersView, string> SubscriptionCodeProperty = new EntityValueProperty<ExportParameters, ExportParametersView, string>("SubscriptionCode");

		    /// <summary>
		    /// View property used to retrieve value for 【actionStatuses】 property.
		    /// </summary>
		    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		    public static readonly EntityValueProperty<ExportParameters, ExportParametersView, ActionStatuses> ActionStatusesProperty = new EntityValueProperty<ExportParameters, ExportParametersView, ActionStatuses>("ActionStatuses");

		    /// <summary>
		    /// View property used to retrieve value for 【lastExportTimestamp】 property.
		    /// </summary>
		    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		    public static readonly EntityValueProperty<ExportParameters, ExportParametersView, DateTime?> LastExportTimestampProperty = new EntityValueProperty<ExportParameters, ExportParametersView, DateTime?>("LastExportTimestamp");

		    /// <summary>
		    /// View property used to retrieve value for 【sheetName】 property.
		    /// </summary>
		    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		    public static readonly EntityValueProperty<ExportParameters, ExportParametersView, string> SheetNameProperty = new EntityValueProperty<ExportParameters, ExportParametersView, string>("SheetName");

		    /// <summary>
		    /// View property used to retrieve value for 【sheetId】 property.
		    /// </summary>
		    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		    public static readonly EntityValueProperty<ExportParameters, ExportParametersView, Guid> SheetIdProperty = new EntityValueProperty<ExportParameters, ExportParametersView, Guid>("SheetId");

		    /// <summary>
		    /// View property used to retrieve value for 【farmStarOfferKind】 property.
		    /// </summary>
		    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		    public static readonly EntityValueProperty<ExportParameters, ExportParametersView, FarmStarOfferKind> FarmStarOfferKindProperty = new EntityValueProperty<ExportParameters, ExportParametersView, FarmStarOfferKind>("FarmStarOfferKind");

		    /// <summary>
		    /// View property used to retrieve reference for 【exportFilterDatas】 property.
		    /// </summary>
		    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		    public static readonly EntityReferenceProperty<ExportParameters, ExportParametersView, ExportFilterDatas, ExportFilterDatasView> ExportFilterDatasProperty = new EntityReferenceProperty<ExportParameters, ExportParametersView, ExportFilterDatas, ExportFilterDatasView>("ExportFilterDatas");
		#endregion
	}
}
