/*
 * Exposes the parameters of a customer migration for its wizard and turns the run's log into a
 * report. Id and the two lists are read-only, while what to migrate, the starting harvest year and
 * the referential flag can be set. ComputeReportInfos builds a FlowDocument from a LogVisualInfos
 * and stores it through a private setter, so ReportDocument changes only through that method.
 */
using System;
using System.Globalization;
using System.Windows.Documents;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Migration;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Migration.WizardCustomerMigration
{
    /// <summary>
    /// View over the parameters of a customer migration in its wizard: the applications offered, the folders, what is
    /// migrated from which harvest year, and the report of the run written from its log.
    /// </summary>
    public class CustomerMigrationParametersView : EntityViewBase<CustomerMigrationParameters>
    {
        public static readonly EntityValueProperty<CustomerMigrationParameters, CustomerMigrationParametersView, Guid> IdProperty = new EntityValueProperty<CustomerMigrationParameters, CustomerMigrationParametersView, Guid>("Id");

        public Guid Id
        {
            get { return GetValue(IdProperty); }
        }

        /// <summary>
        /// A list descriptor hands back a ListView of child views, one ApplicationToMigrateView per
        /// ApplicationToMigrate. The property has no setter, so the list itself cannot be replaced
        /// through this view.
        /// </summary>
        public static readonly EntityListProperty<CustomerMigrationParameters, CustomerMigrationParametersView, ApplicationToMigrate, ApplicationToMigrateView> ApplicationToMigratesProperty = new EntityListProperty<CustomerMigrationParameters, CustomerMigrationParametersView, ApplicationToMigrate, ApplicationToMigrateView>("ApplicationToMigrates");

        public ListView<ApplicationToMigrateView> ApplicationToMigrates
        {
            get { return GetValue(ApplicationToMigratesProperty); }
        }

        public static readonly EntityListProperty<CustomerMigrationParameters, CustomerMigrationParametersView, Folder, FolderView> FoldersToMigrateProperty = new EntityListProperty<CustomerMigrationParameters, CustomerMigrationParametersView, Folder, FolderView>("FoldersToMigrate");

        /// <summary>
        /// Same pattern as the applications: one FolderView per Folder, with no setter.
        /// </summary>
        public ListView<FolderView> FoldersToMigrate
        {
            get { return GetValue(FoldersToMigrateProperty); }
        }

        public static readonly EntityValueProperty<CustomerMigrationParameters, CustomerMigrationParametersView, DataToMigrateKind> DataToMigrateProperty = new EntityValueProperty<CustomerMigrationParameters, CustomerMigrationParametersView, DataToMigrateKind>("DataToMigrate");

        public DataToMigrateKind DataToMigrate
        {
            get { return GetValue(DataToMigrateProperty); }
            set { SetValue(DataToMigrateProperty, value); }
        }

        public static readonly EntityValueProperty<CustomerMigrationParameters, CustomerMigrationParametersView, int> StartingHarvestYearProperty = new EntityValueProperty<CustomerMigrationParameters, CustomerMigrationParametersView, int>("StartingHarvestYear");

        /// <summary>
        /// A plain int with no range check here; any value, including zero or a negative one, is
        /// stored as given.
        /// </summary>
        public int StartingHarvestYear
        {
            get { return GetValue(StartingHarvestYearProperty); }
            set { SetValue(StartingHarvestYearProperty, value); }
        }

        public static readonly EntityValueProperty<CustomerMigrationParameters, CustomerMigrationParametersView, bool> IsUpdateReferentialOKProperty = new EntityValueProperty<CustomerMigrationParameters, CustomerMigrationParametersView, bool>("IsUpdateReferentialOK");

        public bool IsUpdateReferentialOK
        {
            get { return GetValue(IsUpdateReferentialOKProperty); }
            set { SetValue(IsUpdateReferentialOKProperty, value); }
        }

        /// <summary>The report of the run (see <see cref="ComputeReportInfos"/>).</summary>
        public static readonly ViewValueProperty<CustomerMigrationParameters, CustomerMigrationParametersView, FlowDocument> ReportDocumentProperty = new ViewValueProperty<CustomerMigrationParameters, CustomerMigrationParametersView, FlowDocument>("ReportDocument");

        public FlowDocument ReportDocument
        {
            // When nothing is stored yet, each read returns a new empty document that is not kept,
            // so edits made to it are lost. A stored report exists only after ComputeReportInfos.
            get { return GetValue(ReportDocumentProperty) ?? new FlowDocument(); }
            private set { SetValue(ReportDocumentProperty, value); }
        }

        /// <summary>
        /// Writes the report of the run from its log: whether it was canceled, failed or done, then the count of each
        /// concept migrated and not migrated, in the words of the import's report.
        /// </summary>
        public void ComputeReportInfos(LogVisualInfos infos)
        {
            // A new document is built on each call, so a later run replaces the earlier report
            // wholesale rather than adding to it.
            var document = new FlowDocument();
            var title = FlowDocumentHelper.CreateNewParagraph();
            // Canceled is tested before general error, so a canceled run that also has a general
            // error gets the canceled subtitle.
            if (infos.IsCanceled)
            {
                FlowDocumentHelper.AddParagraphTitle(title, ApplicationResources.Instance.GetString("Core.Migration.WizardCustomerMigrationForm.ReportCancelledSubTitle"));
            }
            else if (infos.HasGeneralError)
            {
                FlowDocumentHelper.AddParagraphTitle(title, ApplicationResources.Instance.GetString("Core.Migration.WizardCustomerMigrationForm.ReportErrorSubTitle"));
            }
            else
            {
                FlowDocumentHelper.AddParagraphTitle(title, ApplicationResources.Instance.GetString("Core.Migration.WizardCustomerMigrationForm.ReportValidSubTitle"));
            }
            document.Blocks.Add(title);

            // One paragraph per entry, in the order DataInfos gives them, headed by the entry's
            // key as the concept title.
            foreach (var dataInfo in infos.DataInfos)
            {
                var paragraph = FlowDocumentHelper.CreateNewParagraph();
                FlowDocumentHelper.AddParagraphConceptTitle(paragraph, dataInfo.Key);
                // The migrated line is written even when the count is zero. The number is
                // formatted in the current culture and uses the import wizard's wording.
                FlowDocumentHelper.AddImageAndTextToParagraph(paragraph, "IconeValide", "Core.Import.WizardImportForm.ReportValidLine", dataInfo.Value.IECount.ToString(CultureInfo.CurrentCulture));
                // The not-migrated line appears only for a positive count. Example: IECount 12 and
                // NotIECount 0 give just the valid line with 12, while NotIECount 3 adds a second
                // line with 3.
                if (dataInfo.Value.NotIECount > 0)
                {
                    FlowDocumentHelper.AddImageAndTextToParagraph(paragraph, "IconeAnnuler", "Core.Import.WizardImportForm.ReportErrorLine", dataInfo.Value.NotIECount.ToString(CultureInfo.CurrentCulture));
                }
                document.Blocks.Add(paragraph);
            }
            // Stored only after every paragraph is added, so the property never holds a half-built
            // report.
            ReportDocument = document;
        }
    }
}
