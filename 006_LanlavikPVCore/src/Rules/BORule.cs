/*
 * Holds the static business rules for import and export definitions: one method fills a new import
 * definition with defaults, and the others validate a definition and return a BusinessResult that
 * collects errors, each tied to a property expression and a message key. The defaults method
 * builds the nested format, transfer settings, associations and one main concept, and the data
 * check later reads that concept at index 0. Its 1:00 schedule hour is also the lower bound that
 * the time check accepts. Each check starts a fresh result and records problems with AddError, and
 * the association check merges the results of one private helper per recognition list. No state is
 * shared between calls, so the checks can run in any order once the object graph they read exists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using Lanlavik.Data;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Rules
{
    /// <summary>
    /// Business Object Rules of Io domain.
    /// </summary>
    public static class BORule
    {
        /// <summary>
        /// Initializes the import description default values.
        /// </summary>
        /// <param name="newImportParameters">The new import parameters.</param>
        /// <param name="newImportFunction">The new import function</param>
        public static void InitializeBOImportDefaultValues(ImportParameters newImportParameters, Function newImportFunction)
        {
            // Every call assigns a fresh identifier, so running this on a definition that already
            // has an Id replaces it.
            newImportParameters.Id = Guid.NewGuid();
            // A null function is not an error. It simply gives category 2, the same as any right
            // type other than Lanlavik.
            if (newImportFunction != null && newImportFunction.RightType == RightType.Lanlavik)
            {
                newImportParameters.CategoryId = 1;
            }
            else
            {
                newImportParameters.CategoryId = 2;
            }

            // The defaults describe a general, schedulable text file with semicolon columns, comma
            // decimals and ANSI characters. The column separator must differ from the decimal
            // comma, or a value such as 3,5 would be split across two columns.
            newImportParameters.IsSpecific = false;
            // IEFormat is created here because the next lines and the date switch all write
            // through it.
            newImportParameters.IEFormat = new IEFormatTxtCsvV1();
            newImportParameters.IEFormat.ColumnSep = ColumnSeparator.SemiColon;
            newImportParameters.IEFormat.DecimalSep = DecimalSeparator.Comma;
            newImportParameters.IEFormat.CharSys = CharSystem.Ansi;
            newImportParameters.IsSchedulable = true;

            // The date format follows the short date pattern of the thread's current culture,
            // upper-cased so that the letter case of the pattern does not matter. For example,
            // fr-FR's dd/MM/yyyy becomes DD/MM/YYYY and selects DDSlashMMSlashYYYY, and de-DE's
            // dd.MM.yyyy selects D_D__M_M__Y_Y_Y_Y. The match is exact text, so a pattern with
            // single-letter day or month, such as M/d/yyyy, becomes M/D/YYYY and falls to the
            // default.
            switch (Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern.ToUpperInvariant())
            {
                case "DDMMYY":
                    newImportParameters.IEFormat.FileFormatDate = FormatDate.DD_MM_YY;
                    break;
                case "DDMMYYYY":
                    newImportParameters.IEFormat.FileFormatDate = FormatDate.DD_MM_YYYY;
                    break;
                case "MMDDYY":
                    newImportParameters.IEFormat.FileFormatDate = FormatDate.MM_DD_YY;
                    break;
                case "MMDDYYYY":
                    newImportParameters.IEFormat.FileFormatDate = FormatDate.MM_DD_YYYY;
                    break;
                case "YYMMDD":
                    newImportParameters.IEFormat.FileFormatDate = FormatDate.YY_MM_DD;
                    break;
                case "YYYYMMDD":
                    newImportParameters.IEFormat.FileFormatDate = FormatDate.YYYY_MM_DD;
                    break;
                case "DD.MM.YY":
                    newImportParameters.IEFormat.FileFormatDate = FormatDate.D_D__M_M__Y_Y;
                    break;
                case "DD.MM.YYYY":
                    newImportParameters.IEFormat.FileFormatDate = FormatDate.D_D__M_M__Y_Y_Y_Y;
                    break;
                case "MM.DD.YY":
                    newImportParameters.IEFormat.FileFormatDate = FormatDate.M_M__D_D__Y_Y;
                    break;
                case "MM.DD.YYYY":
                    newImportParameters.IEFormat.FileFormatDate = FormatDate.M_M__D_D__Y_Y_Y_Y;
                    break;
                case "YY.MM.DD":
                    newImportParameters.IEFormat.FileFormatDate = FormatDate.Y_Y__M_M__D_D;
                    break;
                case "YYYY.MM.DD":
                    newImportParameters.IEFormat.FileFormatDate = FormatDate.Y_Y_Y_Y__M_M__D_D;
                    break;
                case "YY-MM-DD":
                    newImportParameters.IEFormat.FileFormatDate = FormatDate.Y_Y__M_M__D_D_D;
                    break;
                case "DD/MM/YYYY":
                    newImportParameters.IEFormat.FileFormatDate = FormatDate.DDSlashMMSlashYYYY;
                    break;
                case "MM/DD/YYYY":
                    newImportParameters.IEFormat.FileFormatDate = FormatDate.MMSlashDDSlashYYYY;
                    break;
                case "DD-MM-YYYY":
                    newImportParameters.IEFormat.FileFormatDate = FormatDate.DDDashMMDashYYYY;
                    break;
                case "MM-DD-YYYY":
                    newImportParameters.IEFormat.FileFormatDate = FormatDate.MMDashDDDashYYYY;
                    break;
                case "YYYY/MM/DD":
                    newImportParameters.IEFormat.FileFormatDate = FormatDate.YYYYSlashMMSlashDD;
                    break;
                case "YYYY-MM-DD":
                    newImportParameters.IEFormat.FileFormatDate = FormatDate.YYYYDashMMDashDD;
                    break;
                case "DD/MM/AA":
                    newImportParameters.IEFormat.FileFormatDate = FormatDate.DDSlashMMSlashYY;
                    break;
                case "MM/DD/YY":
                    newImportParameters.IEFormat.FileFormatDate = FormatDate.MMSlashDDSlashYY;
                    break;
                case "DD-MM-YY":
                    newImportParameters.IEFormat.FileFormatDate = FormatDate.DDDashMMDashYY;
                    break;
                case "MM-DD-YY":
                    newImportParameters.IEFormat.FileFormatDate = FormatDate.MMDashDDDashYY;
                    break;
                case "YY/MM/DD":
                    newImportParameters.IEFormat.FileFormatDate = FormatDate.YYSlashMMSlashDD;
                    break;
                default:
                    // A pattern not listed leaves the date format Undefined, so no format is
                    // chosen by guessing.
                    newImportParameters.IEFormat.FileFormatDate = FormatDate.Undefined;
                    break;
            }

            // Auto launch stays off by default even though the definition is marked schedulable
            // above.
            newImportParameters.IsAutoLaunch = false;
            // A time-only string parsed with the invariant culture gives 1:00 on the current date.
            // Only the hour and minute are meaningful, and 1:00 is the earliest time
            // CheckScheduledImportTime accepts.
            newImportParameters.ScheduleTaskSettingHour = DateTime.Parse("1:00", CultureInfo.InvariantCulture);
            newImportParameters.IESettings = new IESettings();
            // SFTP is the default transport, yet both the FTP and the SFTP parameter objects are
            // created, each with its own file parameters. This means the planification checks,
            // which read the properties of whichever kind is selected, find an object under either
            // kind.
            newImportParameters.IESettings.TransportKindId = (int)TransportKind.SFTP;
            newImportParameters.IESettings.FTPTransportParameters = new FTPTransportParameters();
            newImportParameters.IESettings.FTPTransportParameters.FileTransportParameters = new FileTransportParameters();
            // By default a missing file is not reported as an error.
            newImportParameters.IESettings.IsFileMissingError = false;
            newImportParameters.IESettings.SFTPTransportParameters = new SFTPTransportParameters();
            newImportParameters.IESettings.SFTPTransportParameters.FileTransportParameters = new FileTransportParameters();
            // Port 22 is the standard SSH port that SFTP runs over.
            newImportParameters.IESettings.SFTPTransportParameters.Port = 22;
            // CheckRequiredFieldsBOImportAssociation later calls Any on the recognition lists of
            // this object.
            newImportParameters.IEAssociations = new IEAssociations();

            // Exactly one concept is created, flagged as main, with an empty variable list.
            // CheckRequiredFieldsBOImportDatas only inspects ImportConcepts[0], so this concept
            // must stay first.
            newImportParameters.ImportConcepts = new List<ImportConcept>();
            var importConcept = new ImportConcept();
            importConcept.IsMain = true;
            importConcept.ImportVariables = new List<ImportVariable>();
            newImportParameters.ImportConcepts.Add(importConcept);
        }

        /// <summary>
        /// Checks the required fields bo import description.
        /// </summary>
        /// <param name="newImportParameters">The new import parameters.</param>
        /// <returns>
        /// Business result.
        /// </returns>
        public static BusinessResult CheckRequiredFieldsBOImportDescription(ImportParameters newImportParameters)
        {
            // The two checks are independent, so a definition with a blank name and a FormatId of
            // 0 gets two errors in the same result.
            var result = new BusinessResult();
            // IsNullOrWhiteSpace makes a name made only of spaces count as missing, as well as
            // null or empty.
            if (string.IsNullOrWhiteSpace(newImportParameters.Name))
            {
                result.AddError(() => newImportParameters.Name, BusinessErrorKinds.FieldRef.Required, "Core.Import.Message.MandotoryName");
            }

            // FormatId 0 is the unset value. Any other number passes here without being matched
            // against known formats.
            if (newImportParameters.FormatId == 0)
            {
                result.AddError(() => newImportParameters.FormatId, BusinessErrorKinds.FieldRef.Required, "Core.Import.Message.MandotoryFileFormat");
            }

            return result;
        }

        /// <summary>
        /// Checks the required fields BO import datas.
        /// </summary>
        /// <param name="importParameters">The import parameters.</param>
        /// <param name="isLanlavikDomain">Domain (true) : Lanlavik / (false) : User.</param>
        /// <returns>
        /// Business result.
        /// </returns>
        public static BusinessResult CheckRequiredFieldsBOImportDatas(ImportParameters importParameters, bool isLanlavikDomain)
        {
            var result = new BusinessResult();

            // Each counter limits its kind of error to one. Once a kind has reported, later
            // variables are no longer checked for it. For example, if three variables all lack a
            // column name, only the first produces that error, while a missing id on the second
            // variable still produces its own error.
            int itemErrorcountVariableColumnName = 0;
            int itemErrorcountVariableId = 0;
            int itemErrorcountVariableUnite = 0;

            // Only the variables of the first concept are checked, so ImportConcepts must hold at
            // least one concept. With zero variables the loop does not run and the result has no
            // errors.
            for (int itemIndex = 0; itemIndex < importParameters.ImportConcepts[0].ImportVariables.Count; itemIndex++)
            {
                if (itemErrorcountVariableColumnName < 1)
                {
                    // An empty column name is reported as Required. A name longer than 40
                    // characters, say 41, is reported as InputFormat, while exactly 40 passes.
                    // Either error stops column name checks, including length, for the remaining
                    // variables.
                    if (string.IsNullOrEmpty(importParameters.ImportConcepts[0].ImportVariables[itemIndex].ColumnName))
                    {
                        result.AddError(() => importParameters.ImportConcepts[0].ImportVariables[itemIndex].ColumnName, BusinessErrorKinds.FieldRef.Required, "Core.Import.Message.VariableName");
                        itemErrorcountVariableColumnName++;
                    }
                    else if (importParameters.ImportConcepts[0].ImportVariables[itemIndex].ColumnName.Length > 40)
                    {
                        result.AddError(() => importParameters.ImportConcepts[0].ImportVariables[itemIndex].ColumnName, BusinessErrorKinds.FieldRef.InputFormat, "Core.Import.Message.ColumnNameLength");
                        itemErrorcountVariableColumnName++;
                    }
                }

                if (itemErrorcountVariableId < 1)
                {
                    // A variable with no PV variable identifier is reported as Required, again
                    // only for the first such variable.
                    if (GuidHelper.IsNullOrEmpty(importParameters.ImportConcepts[0].ImportVariables[itemIndex].VariablePVId))
                    {
                        result.AddError(() => importParameters.ImportConcepts[0].ImportVariables[itemIndex].VariableConceptId, BusinessErrorKinds.FieldRef.Required, "Core.Import.Message.VariableId");
                        itemErrorcountVariableId++;
                    }
                }

                if (itemErrorcountVariableUnite < 1)
                {
                    // A unit is required only when the variable needs one and either the import is
                    // in the Data category or the caller passed the Lanlavik domain flag. In the
                    // other cases, a variable without a unit passes.
                    if (importParameters.ImportConcepts[0].ImportVariables[itemIndex].NeedsUnit && ((importParameters.CategoryId == (int)IECategory.Data) || isLanlavikDomain) && GuidHelper.IsNullOrEmpty(importParameters.ImportConcepts[0].ImportVariables[itemIndex].UnitId))
                    {
                        result.AddError(() => importParameters.ImportConcepts[0].ImportVariables[itemIndex].UnitId, BusinessErrorKinds.FieldRef.Required, "Core.Import.Message.UnitRequired");
                        itemErrorcountVariableUnite++;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Checks the scheduled import time (between 1:00 and 6:00).
        /// </summary>
        /// <param name="toCheck">Scheduled import time to check.</param>
        /// <returns>
        /// Business result.
        /// </returns>
        public static BusinessResult CheckScheduledImportTime(string toCheck)
        {
            // The accepted window is 1:00 to 6:00 inclusive: any minute of hours 1 to 5 passes,
            // and in hour 6 only minute 0 passes.
            var result = new BusinessResult();

            DateTime checkedTime;
            // TryParse uses the current culture, so the accepted text formats depend on it. Text
            // that does not parse gets the same InvalidTime key as a time outside the window, so
            // the key alone does not tell the two apart.
            if (!DateTime.TryParse(toCheck, out checkedTime))
            {
                result.AddError(() => toCheck, BusinessErrorKinds.FieldRef.InputFormat, "Core.Import.Message.InvalidTime");
            }
            else if ((checkedTime.Hour < 1) || (checkedTime.Hour > 6) || ((checkedTime.Hour == 6) && (checkedTime.Minute > 0)))
            {
                // Traced examples: 0:59 fails on Hour < 1, 5:59 passes, 6:00 passes, 6:01 fails on
                // the minute test, and 7:00 fails on Hour > 6. Seconds are not examined, so
                // 6:00:30 passes. A string holding a date without a time parses to midnight and
                // fails.
                result.AddError(() => toCheck, BusinessErrorKinds.FieldRef.InputFormat, "Core.Import.Message.InvalidTime");
            }

            return result;
        }

        /// <summary>
        /// Checks the required fields import planification.
        /// </summary>
        /// <param name="newImportParameters">Import's levies of rule.</param>
        /// <returns>
        /// Business result.
        /// </returns>
        public static BusinessResult CheckRequiredFieldsBOImportPlanification(ImportParameters newImportParameters)
        {
            // Which fields are required depends on TransportKindId. FTP and SFTP each check their
            // own parameter object, and any other transport kind returns a result with no errors.
            var result = new BusinessResult();

            // FTP reads the server from ServerAdress while SFTP reads Host, but both report the
            // same MandatoryHost key. The parameter object of the selected kind must exist,
            // because its properties are read directly.
            if (newImportParameters.IESettings.TransportKindId == (int)TransportKind.FTP)
            {
                if (string.IsNullOrWhiteSpace(newImportParameters.IESettings.FTPTransportParameters.FileName))
                {
                    result.AddError(() => newImportParameters.IESettings.FTPTransportParameters.FileName, BusinessErrorKinds.FieldRef.Required, "Core.Import.Message.MandatoryFileName");
                }

                if (string.IsNullOrWhiteSpace(newImportParameters.IESettings.FTPTransportParameters.ServerAdress))
                {
                    result.AddError(() => newImportParameters.IESettings.FTPTransportParameters.ServerAdress, BusinessErrorKinds.FieldRef.Required, "Core.Import.Message.MandatoryHost");
                }

                // For imports, the launching third is required only inside the FTP and SFTP
                // branches. The export check, by contrast, requires it for every transport kind.
                if (GuidHelper.IsNullOrEmpty(newImportParameters.IESettings.LaunchingThirdId))
                {
                    result.AddError(() => newImportParameters.IESettings.LaunchingThirdId, BusinessErrorKinds.FieldRef.Required, "Core.Import.Message.ThirdRequired");
                }
            }
            else if (newImportParameters.IESettings.TransportKindId == (int)TransportKind.SFTP)
            {
                if (string.IsNullOrWhiteSpace(newImportParameters.IESettings.SFTPTransportParameters.FileName))
                {
                    result.AddError(() => newImportParameters.IESettings.SFTPTransportParameters.FileName, BusinessErrorKinds.FieldRef.Required, "Core.Import.Message.MandatoryFileName");
                }

                if (string.IsNullOrWhiteSpace(newImportParameters.IESettings.SFTPTransportParameters.Host))
                {
                    result.AddError(() => newImportParameters.IESettings.SFTPTransportParameters.Host, BusinessErrorKinds.FieldRef.Required, "Core.Import.Message.MandatoryHost");
                }

                if (GuidHelper.IsNullOrEmpty(newImportParameters.IESettings.LaunchingThirdId))
                {
                    result.AddError(() => newImportParameters.IESettings.LaunchingThirdId, BusinessErrorKinds.FieldRef.Required, "Core.Import.Message.ThirdRequired");
                }
            }

            return result;
        }

        /// <summary>
        /// Checks the required fields export planification.
        /// </summary>
        /// <param name="newImportParameters">Export's levies of rule.</param>
        /// <returns>
        /// Business result.
        /// </returns>
        public static BusinessResult CheckRequiredFieldsBOExportPlanification(ExportParameters newImportParameters)
        {
            // The transfer rules match the import planification and reuse the import message keys.
            // The difference is that the launching third is checked after the transport branch,
            // whatever the transport kind.
            BusinessResult result = new BusinessResult();

            // Controle des erreurs Transfert du fichier
            if (newImportParameters.IESettings.TransportKindId == (int)TransportKind.FTP)
            {
                // In this branch only the file name and server address are checked. The third is
                // checked once, below.
                if (string.IsNullOrWhiteSpace(newImportParameters.IESettings.FTPTransportParameters.FileName))
                {
                    result.AddError(() => newImportParameters.IESettings.FTPTransportParameters.FileName, BusinessErrorKinds.FieldRef.Required, "Core.Import.Message.MandatoryFileName");
                }

                if (string.IsNullOrWhiteSpace(newImportParameters.IESettings.FTPTransportParameters.ServerAdress))
                {
                    result.AddError(() => newImportParameters.IESettings.FTPTransportParameters.ServerAdress, BusinessErrorKinds.FieldRef.Required, "Core.Import.Message.MandatoryHost");
                }
            }
            else if (newImportParameters.IESettings.TransportKindId == (int)TransportKind.SFTP)
            {
                if (string.IsNullOrWhiteSpace(newImportParameters.IESettings.SFTPTransportParameters.FileName))
                {
                    result.AddError(() => newImportParameters.IESettings.SFTPTransportParameters.FileName, BusinessErrorKinds.FieldRef.Required, "Core.Import.Message.MandatoryFileName");
                }

                if (string.IsNullOrWhiteSpace(newImportParameters.IESettings.SFTPTransportParameters.Host))
                {
                    result.AddError(() => newImportParameters.IESettings.SFTPTransportParameters.Host, BusinessErrorKinds.FieldRef.Required, "Core.Import.Message.MandatoryHost");
                }
            }

            // Le tiers est obligatoire
            if (GuidHelper.IsNullOrEmpty(newImportParameters.IESettings.LaunchingThirdId))
            {
                // With a transport kind other than FTP or SFTP, this is the only check that can
                // fail, so such an export still needs a third.
                result.AddError(() => newImportParameters.IESettings.LaunchingThirdId, BusinessErrorKinds.FieldRef.Required, "Core.Import.Message.ThirdRequired");
            }

            return result;
        }

        /// <summary>
        /// Checks the required fields bo import association.
        /// </summary>
        /// <param name="newImportParameters">The new import parameters.</param>
        /// <returns>
        /// Business result.
        /// </returns>
        public static BusinessResult CheckRequiredFieldsBOImportAssociation(ImportParameters newImportParameters)
        {
            // Each recognition list is validated only when it has at least one entry, and every
            // helper's errors are merged into this one result, so errors from several lists come
            // back together. Enumerable.Any throws ArgumentNullException on a null list, so each
            // list must exist.
            BusinessResult result = new BusinessResult();

            if (newImportParameters.IEAssociations.RecoCrops.Any())
            {
                result.Merge(CheckRequiredFieldsCropAssociation(newImportParameters));
            }

            if (newImportParameters.IEAssociations.RecoDestructionModes.Any())
            {
                result.Merge(CheckRequiredFieldsDestructionModesAssociation(newImportParameters));
            }

            if (newImportParameters.IEAssociations.RecoFarmingKinds.Any())
            {
                result.Merge(CheckRequiredFieldsFarmingKindAssociation(newImportParameters));
            }

            if (newImportParameters.IEAssociations.RecoFarmLaborKind.Any())
            {
                result.Merge(CheckRequiredFieldsFarmLaborKindAssociation(newImportParameters));
            }

            if (newImportParameters.IEAssociations.RecoJuridicalStatus.Any())
            {
                result.Merge(CheckRequiredFieldsJuridicalStatusAssociation(newImportParameters));
            }

            if (newImportParameters.IEAssociations.RecoOperations.Any())
            {
                result.Merge(CheckRequiredFieldsOperationAssociation(newImportParameters));
            }

            if (newImportParameters.IEAssociations.RecoResidues.Any())
            {
                result.Merge(CheckRequiredFieldsResidueAssociation(newImportParameters));
            }

            if (newImportParameters.IEAssociations.RecoTargets.Any())
            {
                result.Merge(CheckRequiredFieldsTargetAssociation(newImportParameters));
            }

            if (newImportParameters.IEAssociations.RecoUnits.Any())
            {
                result.Merge(CheckRequiredFieldsUnitAssociation(newImportParameters));
            }

            return result;
        }

        /// <summary>
        /// Checks the required fields crop association.
        /// </summary>
        /// <param name="newImportParameters">The new import parameters.</param>
        /// <returns>
        /// Business result.
        /// </returns>
        private static BusinessResult CheckRequiredFieldsCropAssociation(ImportParameters newImportParameters)
        {
            // The imported label and the internal crop id must be set together. A label with a
            // Guid.Empty id reports the BusinessId as Required, an id with an empty label reports
            // the label, and an entry with neither passes as unassigned. The two conditions
            // exclude each other, so one entry yields at most one error.
            BusinessResult result = new BusinessResult();

            // itemIndex counts the entries alongside the foreach and is used in the error
            // expressions to address the list by position.
            var itemIndex = 0;
            foreach (var item in newImportParameters.IEAssociations.RecoCrops)
            {
                /* on pourrait vouloir associer un label a une espece vide (pour affecter une espéce dans l'interface entre autre) */
                if (item.AssociationLabel.IsNullOrEmpty())
                {
                    if (item.BusinessId.Value != Guid.Empty)
                    {
                        result.AddError(() => newImportParameters.IEAssociations.RecoCrops[itemIndex].AssociationLabel, BusinessErrorKinds.FieldRef.Required, "Core.Import.Message.ImportedCropAssociationLabelRequired");
                    }
                }

                if (!item.AssociationLabel.IsNullOrEmpty())
                {
                    if (item.BusinessId.Value == Guid.Empty)
                    {
                        result.AddError(() => newImportParameters.IEAssociations.RecoCrops[itemIndex].BusinessId, BusinessErrorKinds.FieldRef.Required, "Core.Import.Message.InternalCropAssociationRequired");
                    }
                }

                itemIndex++;
            }

            return result;
        }

        /// <summary>
        /// Checks the required fields destruction modes association.
        /// </summary>
        /// <param name="newImportParameters">The new import parameters.</param>
        /// <returns>Business resultl</returns>
        private static BusinessResult CheckRequiredFieldsDestructionModesAssociation(ImportParameters newImportParameters)
        {
            // This uses the same pairing rule as the crop helper, with 0 as the unset id. For
            // example, a label with id 0 reports the BusinessId, id 3 with no label reports the
            // label, and an entry with neither passes.
            BusinessResult result = new BusinessResult();

            var itemIndex = 0;
            foreach (DestructionModeRecognition item in newImportParameters.IEAssociations.RecoDestructionModes)
            {
                if (item.AssociationLabel.IsNullOrEmpty())
                {
                    if (item.BusinessId.Value != 0)
                    {
                        result.AddError(() => newImportParameters.IEAssociations.RecoDestructionModes[itemIndex].AssociationLabel, BusinessErrorKinds.FieldRef.Required, "Core.Import.Message.ImportedDestructionModesAssociationLabelRequired");
                    }
                }

                if (!item.AssociationLabel.IsNullOrEmpty())
                {
                    if (item.BusinessId.Value == 0)
                    {
                        result.AddError(() => newImportParameters.IEAssociations.RecoDestructionModes[itemIndex].BusinessId, BusinessErrorKinds.FieldRef.Required, "Core.Import.Message.InternalDestructionModesAssociationRequired");
                    }
                }

                itemIndex++;
            }

            return result;
        }

        /// <summary>
        /// Checks the required fields farming kind association.
        /// </summary>
        /// <param name="newImportParameters">The new import parameters.</param>
        /// <returns>Business resultl</returns>
        private static BusinessResult CheckRequiredFieldsFarmingKindAssociation(ImportParameters newImportParameters)
        {
            // Here FarmingKind.Unspecified plays the unset role. A non-empty label with kind
            // Unspecified reports the BusinessId, any other kind with an empty label reports the
            // label, and Unspecified with no label passes.
            BusinessResult result = new BusinessResult();

            var itemIndex = 0;
            foreach (FarmingKindRecognition item in newImportParameters.IEAssociations.RecoFarmingKinds)
            {
                if (item.AssociationLabel.IsNullOrEmpty())
                {
                    if (item.BusinessId.Value != FarmingKind.Unspecified)
                    {
                        result.AddError(() => newImportParameters.IEAssociations.RecoFarmingKinds[itemIndex].AssociationLabel, BusinessErrorKinds.FieldRef.Required, "Core.Import.Message.ImportedFarmingKindAssociationLabelRequired");
                    }
                }

                if (!item.AssociationLabel.IsNullOrEmpty())
                {
                    if (item.BusinessId.Value == FarmingKind.Unspecified)
                    {
                        result.AddError(() => newImportParameters.IEAssociations.RecoFarmingKinds[itemIndex].BusinessId, BusinessErrorKinds.FieldRef.Required, "Core.Import.Message.InternalFarmingKindAssociationRequired");
                    }
                }

                itemIndex++;
            }

            return result;
        }

        /// <summary>
        /// Checks the required fields farm labor kind association.
        /// </summary>
        /// <param name="newImportParameters">The new import parameters.</param>
        /// <returns>Business resultl</returns>
        private static BusinessResult CheckRequiredFieldsFarmLaborKindAssociation(ImportParameters newImportParameters)
        {
            // The pairing rule is written as two combined conditions, comparing BusinessId to 0
            // directly. A label with id 0 reports the BusinessId, a non-zero id with no label
            // reports the label, and other entries pass.
            var result = new BusinessResult();

            var itemIndex = 0;
            foreach (FarmLaborKindRecognition item in newImportParameters.IEAssociations.RecoFarmLaborKind)
            {
                if ((item.AssociationLabel.IsNullOrEmpty()) && (item.BusinessId != 0))
                {
                    result.AddError(() => newImportParameters.IEAssociations.RecoFarmLaborKind[itemIndex].AssociationLabel, BusinessErrorKinds.FieldRef.Required, "Core.Import.Message.ImportedFarmLaborKindAssociationLabelRequired");
                }

                if ((!item.AssociationLabel.IsNullOrEmpty()) && (item.BusinessId == 0))
                {
                    result.AddError(() => newImportParameters.IEAssociations.RecoFarmLaborKind[itemIndex].BusinessId, BusinessErrorKinds.FieldRef.Required, "Core.Import.Message.InternalFarmLaborKindAssociationRequired");
                }

                itemIndex++;
            }

            return result;
        }

        /// <summary>
        /// Checks the required fields juridical status association.
        /// </summary>
        /// <param name="newImportParameters">The new import parameters.</param>
        /// <returns>Business result</returns>
        private static BusinessResult CheckRequiredFieldsJuridicalStatusAssociation(ImportParameters newImportParameters)
        {
            // Juridical statuses follow the same combined-condition form with 0 as unset, so each
            // entry gives at most one error and an entry with neither a label nor an id passes.
            var result = new BusinessResult();

            var itemIndex = 0;
            foreach (JuridicalStatusRecognition item in newImportParameters.IEAssociations.RecoJuridicalStatus)
            {
                if ((item.AssociationLabel.IsNullOrEmpty()) && (item.BusinessId != 0))
                {
                    result.AddError(() => newImportParameters.IEAssociations.RecoJuridicalStatus[itemIndex].AssociationLabel, BusinessErrorKinds.FieldRef.Required, "Core.Import.Message.ImportedJuridicalStatusAssociationLabelRequired");
                }

                if ((!item.AssociationLabel.IsNullOrEmpty()) && (item.BusinessId == 0))
                {
                    result.AddError(() => newImportParameters.IEAssociations.RecoJuridicalStatus[itemIndex].BusinessId, BusinessErrorKinds.FieldRef.Required, "Core.Import.Message.InternalJuridicalStatusAssociationRequired");
                }

                itemIndex++;
            }

            return result;
        }

        /// <summary>
        /// Checks the required fields operation association.
        /// </summary>
        /// <param name="newImportParameters">The new import parameters.</param>
        /// <returns>Business result</returns>
        private static BusinessResult CheckRequiredFieldsOperationAssociation(ImportParameters newImportParameters)
        {
            // Operations use a Guid id, so Guid.Empty means not associated. For example, two
            // entries, one with a label and Guid.Empty and one with neither, give a single
            // BusinessId error for the first.
            BusinessResult result = new BusinessResult();

            var itemIndex = 0;

            foreach (OperationRecognition item in newImportParameters.IEAssociations.RecoOperations)
            {
                if (item.AssociationLabel.IsNullOrEmpty())
                {
                    if (item.BusinessId.Value != Guid.Empty)
                    {
                        result.AddError(() => newImportParameters.IEAssociations.RecoOperations[itemIndex].AssociationLabel, BusinessErrorKinds.FieldRef.Required, "Core.Import.Message.ImportedOperationAssociationLabelRequired");
                    }
                }

                if (!item.AssociationLabel.IsNullOrEmpty())
                {
                    if (item.BusinessId.Value == Guid.Empty)
                    {
                        result.AddError(() => newImportParameters.IEAssociations.RecoOperations[itemIndex].BusinessId, BusinessErrorKinds.FieldRef.Required, "Core.Import.Message.InternalOperationAssociationRequired");
                    }
                }

                itemIndex++;
            }

            return result;
        }

        /// <summary>
        /// Checks the required fields residue association.
        /// </summary>
        /// <param name="newImportParameters">The new import parameters.</param>
        /// <returns>Business resultl</returns>
        private static BusinessResult CheckRequiredFieldsResidueAssociation(ImportParameters newImportParameters)
        {
            // Unlike the other helpers, the id is tested first. A non-zero id with an empty label
            // reports the label and moves straight on to the next entry.
            BusinessResult result = new BusinessResult();

            var itemIndex = 0;
            foreach (var item in newImportParameters.IEAssociations.RecoResidues)
            {
                if (item.BusinessId.Value != 0)
                {
                    if (item.AssociationLabel.IsNullOrEmpty())
                    {
                        result.AddError(() => newImportParameters.IEAssociations.RecoResidues[itemIndex].AssociationLabel, BusinessErrorKinds.FieldRef.Required, "Core.Import.Message.ImportedResidueAssociationLabelRequired");
                        // itemIndex must be advanced before continue, because continue skips the
                        // increment at the end of the loop. Without it, every later entry would be
                        // addressed one position too early.
                        itemIndex++;
                        continue;
                    }
                }

                // This point is reached when the id is 0 or the label is set. Only a label with id
                // 0 is an error here, and an entry with neither a label nor an id passes.
                if (!item.AssociationLabel.IsNullOrEmpty())
                {
                    if (item.BusinessId.Value == 0)
                    {
                        result.AddError(() => newImportParameters.IEAssociations.RecoResidues[itemIndex].BusinessId, BusinessErrorKinds.FieldRef.Required, "Core.Import.Message.InternalResidueAssociationRequired");
                    }
                }

                itemIndex++;
            }

            return result;
        }

        /// <summary>
        /// Checks the required fields target association.
        /// </summary>
        /// <param name="newImportParameters">The new import parameters.</param>
        /// <returns>Business result</returns>
        private static BusinessResult CheckRequiredFieldsTargetAssociation(ImportParameters newImportParameters)
        {
            // Targets use the Guid pairing rule: a label with Guid.Empty reports the BusinessId, a
            // non-empty Guid without a label reports the label, and both unset passes.
            BusinessResult result = new BusinessResult();

            int itemIndex = 0;
            foreach (TargetRecognition item in newImportParameters.IEAssociations.RecoTargets)
            {
                if (item.AssociationLabel.IsNullOrEmpty())
                {
                    if (item.BusinessId.Value != Guid.Empty)
                    {
                        result.AddError(() => newImportParameters.IEAssociations.RecoTargets[itemIndex].AssociationLabel, BusinessErrorKinds.FieldRef.Required, "Core.Import.Message.ImportedTargetAssociationLabelRequired");
                    }
                }

                if (!item.AssociationLabel.IsNullOrEmpty())
                {
                    if (item.BusinessId.Value == Guid.Empty)
                    {
                        result.AddError(() => newImportParameters.IEAssociations.RecoTargets[itemIndex].BusinessId, BusinessErrorKinds.FieldRef.Required, "Core.Import.Message.InternalTargetAssociationRequired");
                    }
                }

                itemIndex++;
            }

            return result;
        }

        /// <summary>
        /// Checks the required fields unit association.
        /// </summary>
        /// <param name="newImportParameters">The new import parameters.</param>
        /// <returns>Business result</returns>
        private static BusinessResult CheckRequiredFieldsUnitAssociation(ImportParameters newImportParameters)
        {
            // Unit recognitions pair an imported label with an internal unit Guid under the same
            // rule. This helper runs only when RecoUnits has entries, as selected in
            // CheckRequiredFieldsBOImportAssociation.
            BusinessResult result = new BusinessResult();

            var itemIndex = 0;
            foreach (UnitRecognition item in newImportParameters.IEAssociations.RecoUnits)
            {
                if (item.AssociationLabel.IsNullOrEmpty())
                {
                    if (item.BusinessId.Value != Guid.Empty)
                    {
                        result.AddError(() => newImportParameters.IEAssociations.RecoUnits[itemIndex].AssociationLabel, BusinessErrorKinds.FieldRef.Required, "Core.Import.Message.ImportedUnitAssociationLabelRequired");
                    }
                }

                if (!item.AssociationLabel.IsNullOrEmpty())
                {
                    if (item.BusinessId.Value == Guid.Empty)
                    {
                        result.AddError(() => newImportParameters.IEAssociations.RecoUnits[itemIndex].BusinessId, BusinessErrorKinds.FieldRef.Required, "Core.Import.Message.InternalUnitAssociationRequired");
                    }
                }

                itemIndex++;
            }

            return result;
        }
    }
}
