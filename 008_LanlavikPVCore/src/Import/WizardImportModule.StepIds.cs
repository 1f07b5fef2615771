/*
 * Declares the import wizard's step identifiers as static WizardStepId instances, registers two
 * view commands, and validates the intra-plot options of the item being imported.
 * CheckIntraPlotOption reads CurrentItem.VisualImportOpt and collects its findings into a
 * BusinessResult. For a Supply import it checks the fertilizer selection, then the N/P/K contents,
 * and always the preco column name. For Residue or Preco imports it checks the column headers and
 * raises warnings on them. Any other data kind gets an empty result.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Lanlavik;
using Lanlavik.Data;
using Lanlavik.IO;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Document;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Import.WizardImport;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// "Module de l’Assistant d'import".
    /// </summary>
    public partial class WizardImportModule : UIItemModule<ImportParameters, ImportParametersView>
    {
        #region Live cycle
        /// <summary>
        /// Each step id carries the string given to its constructor. Several strings differ from
        /// the field names, so code matching on the string must use the values written here:
        /// AssoCity carries "StepRecoCity" and ImportOptions carries "Options".
        /// </summary>
        public static readonly WizardStepId FileChoice = new WizardStepId("FileChoice");
        public static readonly WizardStepId Log = new WizardStepId("Log");

        #region AssoJuridicalStatus
        public static readonly WizardStepId AssoCity = new WizardStepId("StepRecoCity");
        public static readonly WizardStepId AssoJuridicalStatus = new WizardStepId("StepAssoJuridicalStatus");
        #endregion
        #region AssoFarmLaborKind
        public static readonly WizardStepId AssoFarmLaborKind = new WizardStepId("StepAssoFarmLaborKind");
        #endregion
        public static readonly WizardStepId ImportOptions = new WizardStepId("Options");
        #region AssoCrop
        public static readonly WizardStepId AssoCrop = new WizardStepId("StepAssoCrop");
        #endregion
        #region AssoDestructionMode
        public static readonly WizardStepId AssoDestructionMode = new WizardStepId("StepAssoDestructionMode");
        #endregion
        #region AssoResidue
        public static readonly WizardStepId AssoResidue = new WizardStepId("StepAssoResidue");
        #endregion
        #region AssoUnit
        public static readonly WizardStepId AssoUnit = new WizardStepId("StepAssoUnit");
        #endregion
        #region AssoPlot
        public static readonly WizardStepId AssoPlot = new WizardStepId("StepAssoPlot");
        #endregion
        #region AssoLaboratory
        public static readonly WizardStepId AssoLaboratory = new WizardStepId("StepAssoLaboratory");
        #endregion
        #region AssoExternalThird
        public static readonly WizardStepId AssoExternalThird = new WizardStepId("StepAssoExternalThird");
        #endregion
        #region AssoFarmingKind
        public static readonly WizardStepId AssoFarmingKind = new WizardStepId("StepAssoFarmingKind");
        #endregion
        public static readonly WizardStepId DataChoice = new WizardStepId("DataChoice");
        #region AssoSupply
        public static readonly WizardStepId AssoSupply = new WizardStepId("StepAssoSupply");
        #endregion
        public static readonly WizardStepId AssoSupplier = new WizardStepId("StepAssoSupplier");
        public static readonly WizardStepId AssoOperation = new WizardStepId("StepAssoOperation");
        public static readonly WizardStepId AssoTarget = new WizardStepId("StepAssoTarget");
        public static readonly WizardStepId AssoAnimalCategory = new WizardStepId("StepAssoAnimalCategory");
        #region AssoFarmLabor
        public static readonly WizardStepId AssoFarmLabor = new WizardStepId("StepAssoFarmLabor");
        #endregion
        #region AssoEquipment
        public static readonly WizardStepId AssoEquipment = new WizardStepId("StepAssoEquipment");
        #endregion
        public static readonly WizardStepId Unknown = new WizardStepId("Unknown");
        public static readonly WizardStepId WaitImport = new WizardStepId("WaitImport");

        #endregion

        #region Commande

        #region Affiche une boîte de dialogue

        /// <summary>
        /// Définition de la propriété "ShowDialogCommand".
        /// </summary>
        public static readonly ViewCommandProperty<WizardImportModule> ShowDialogCommandProperty = new ViewCommandProperty<WizardImportModule>("ShowDialogCommand", ShowDialogCommandProperty_Execute);

        #region CheckIntraPlotOption

        /// <summary>
        /// Méthode permet de vérifier les options d'import Intraparcellaire.
        /// </summary>
        /// <returns>Retourne le résultat de la vérification.</returns>
        public BusinessResult CheckIntraPlotOption()
        {
            // The result starts with no entries and each failed check adds to it. An empty result
            // therefore means every check that applies to the selected data kind passed.
            BusinessResult result = new BusinessResult();

            // This single value chooses which checks run. Residue and Preco share one branch, and
            // any other kind skips both branches, so the result comes back empty.
            IntraPlotDataKinds intraPlotDataKind = CurrentItem.VisualImportOpt.IntraPlotDataKind;

            if (intraPlotDataKind == IntraPlotDataKinds.Supply)
            {
                // The content check sits in the else branch, so N, P and K problems are reported
                // only once a fertilizer is selected. With no fertilizer selected, the only error
                // from this pair is the one on FertilizerId.
                if (!ImportOptionRules.CheckSupplySelection(CurrentItem.VisualImportOpt.FertilizerId))
                {
                    result.AddError(() => CurrentItem.VisualImportOpt.FertilizerId, BusinessErrorKindsPV.FieldRef.Required, "Core.Import.Message.SupplyFieldRequired");
                }
                else if (!ImportOptionRules.CheckFertiElementContent(CurrentItem.VisualImportOpt.NContent, CurrentItem.VisualImportOpt.PContent, CurrentItem.VisualImportOpt.KContent))
                {
                    // The check reads NContent, PContent and KContent, but the three errors are
                    // attached to the Visual*Content properties instead. Each element gets one
                    // error, all with the same message key.
                    result.AddError(() => CurrentItem.VisualImportOpt.VisualNContent, BusinessErrorKindsPV.FieldRef.Required, "Core.Import.Message.SupplyContentFieldRequired");
                    result.AddError(() => CurrentItem.VisualImportOpt.VisualPContent, BusinessErrorKindsPV.FieldRef.Required, "Core.Import.Message.SupplyContentFieldRequired");
                    result.AddError(() => CurrentItem.VisualImportOpt.VisualKContent, BusinessErrorKindsPV.FieldRef.Required, "Core.Import.Message.SupplyContentFieldRequired");
                }

                // This check runs whatever the outcome of the two above, so a Supply import can
                // report up to four errors. For example, no fertilizer plus an empty column name
                // gives two errors. A chosen fertilizer with failing contents plus an empty column
                // name gives four.
                if (CurrentItem.VisualImportOpt.DataFileColumnNameForPrecoContent.IsNullOrEmpty())
                    result.AddError(() => CurrentItem.VisualImportOpt.DataFileColumnNameForPrecoContent, BusinessErrorKindsPV.FieldRef.Required, "Core.Import.Message.ColumnNameForPrecoContentFieldRequired");

            }
            else if ((intraPlotDataKind == IntraPlotDataKinds.Residue) ||
                     (intraPlotDataKind == IntraPlotDataKinds.Preco))
            {
                // The capacity of 5 is only an initial size, and the list grows if there are more
                // header rows. Headers are copied in the collection's order, which is the order
                // the rule receives.
                List<string> headerColumnCharges = new List<string>(5);
                foreach (ColumnHeaderFertiElementView item in CurrentItem.VisualImportOpt.ColumnHeaderFertiElement)
                {
                    headerColumnCharges.Add(item.ColumnHeader);
                }

                // A failure on this branch adds warnings rather than errors, unlike the Supply
                // branch.
                if (!ImportOptionRules.CheckPrecoDoseFileColumn(headerColumnCharges))
                {
                    // The rule returns a single yes or no, so when it fails every header row gets
                    // a warning, not just the rows at fault. For example, three header rows give
                    // three warnings.
                    for (int i = 0; i < CurrentItem.VisualImportOpt.ColumnHeaderFertiElement.Count; i++)
                    {
                        // A copy of the loop variable is captured by the lambda, so the expression
                        // can be evaluated after the loop has moved on.
                        var index = i;
                        result.AddWarning(() => CurrentItem.VisualImportOpt.ColumnHeaderFertiElement[index].ColumnHeader, BusinessErrorKindsPV.FieldRef.Required, "Core.Import.Message.DataFileColumnFieldRequired");
                    }
                }
            }

            // The caller receives every error and warning gathered above in one result. Nothing is
            // thrown for invalid options.
            return result;
        }
        #endregion
        #endregion

        #region ReportButtonCommand

        /// <summary>
        /// Definition de la propriété "ReportButtonCommand".
        /// </summary>
        public static readonly ViewCommandProperty<WizardImportModule> ReportButtonCommandProperty = new ViewCommandProperty<WizardImportModule>("ReportButtonCommand", ReportButtonCommandProperty_Execute);

        #endregion
        #endregion
    }
}
