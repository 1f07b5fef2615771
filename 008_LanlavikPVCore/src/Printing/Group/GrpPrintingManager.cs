/*
 * Builds and runs grouped print jobs for a set of document categories, either one job per farm or
 * one job per document. The constructor finds which document kinds are selected. It fills the id
 * lists from the caller's dictionary or from service loads, then builds one shared
 * PrintingTaskPVParameters object. Printing dispatches on the assembly mode. The farm path narrows
 * the shared parameters to one farm before each launch, and the document path swaps the document
 * id list before each launch. Every launch goes through LaunchPrintingTask, and a null or blank
 * result stops that loop. Because the parameters are shared and rewritten in place, each launch
 * sees whatever the previous iteration left in them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TS = System.Globalization.CultureInfo;
using System.IO;
using System.Linq;
using System.Windows;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Fertilizing.FertilizerDeliveryNote;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Fertilizing.FertilizerDeliveryNote;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Engine.Printing;

namespace Lanlavik.PV.Core.Printing.Group
{
	using Document = Lanlavik.PV.Common.Printing.Document.Document;
	// The entity, not the namespace Lanlavik.PV.Core.Printing.StockPriceSupply the name finds first from here.
	using StockPriceSupply = Lanlavik.PV.Common.Economic.Supply.StockPriceSupply;
	using DocumentCategory = Lanlavik.PV.Common.Printing.Document.DocumentCategory;

	public class GrpPrintingManager
	{
		private readonly ObjectContext _context;

		private readonly DocumentCategoryCollection _documentCategories;

		private readonly GroupPrintingSettings _clientGroupPrintingSettings;

		private readonly PrintingTaskPVParameters _param;

		private readonly PrintingAssembly _printingAssembly;

		private readonly string _harvestYearCode;

		/// <summary>
		/// Counter used only by the local filename builder, which bumps it whenever a requested
		/// farm identifier is missing. It lives on the instance, so numbering keeps growing across
		/// farms and across calls to Printing.
		/// </summary>
		private int _orderNumber;

		/// <summary>
		/// These id lists are filled by GetConceptIdsFromDictionnaryOrDb. A list stays null when
		/// the caller gave no list for its concept and no selected document needs it.
		/// </summary>
		private List<Guid> _plotIds;

		private List<Guid> _actionIds;

		private List<Guid> _supplyIds;

		private List<Guid> _spreadingUnitIds;

		private List<Guid> _fertilizerDeliveryNoteIds;

		private List<Guid> _equipmentIds;

		private List<Guid> _harvestIds;

		/// <summary>
		/// These flags are set once in the constructor. Id loading, parameter building and preview
		/// setup all read them.
		/// </summary>
		private bool AnyFarmDocument { get; set; }

		private bool AnyPlotDocument { get; set; }

		private bool AnyFertilizerDeliveryNoteDocument { get; set; }

		private bool AnySpreadingUnitDocument { get; set; }

		private bool AnySupplyDocument { get; set; }

		private bool AnyActionDocument { get; set; }

		private bool AnyEquipmentDocument { get; set; }

		private bool AnyHarvestDocument { get; set; }

		/// <summary>
		/// Only the SFTP filename builder reads this value, and it reads it when Printing runs, so
		/// a value set after construction still takes effect. The constructor sets it to "" so the
		/// Length check there has a string to test.
		/// </summary>
		public string FilenameComplement { get; set; }

		/// <summary>
		/// The order of steps matters. The flags must exist before ids are loaded, because loading
		/// checks them, and both flags and id lists must exist before the parameters are built,
		/// because building reads them. The harvest year code is read only after
		/// InitCommonUniqueParameters has filled UniqueFieldsParameters.
		/// </summary>
		public GrpPrintingManager(ObjectContext context, GroupPrintingSettings clientGroupPrintingSettings, DocumentCategoryCollection documentCategories, DefaultFilterSettings defaultFilterSettings, PrintingKinds printingKinds, PrintingAssembly printingAssembly, PrintingDestination printingDestination, string pdfPath, Dictionary<ReportConceptKinds, List<Guid>> conceptKindsIds, bool isAsync = false)
		{
			_context = context;
			_documentCategories = documentCategories;
			_clientGroupPrintingSettings = clientGroupPrintingSettings;
			_printingAssembly = printingAssembly;
			// Each flag is true when any document in any category has the concept id paired with
			// that flag. When there are no categories or no documents, every flag is false.
			AnyFarmDocument = _documentCategories.SelectMany((DocumentCategory x) => x.Documents).Any((Document d) => d.DocumentDescription.DocumentKindConceptId == 12);
			AnyPlotDocument = _documentCategories.SelectMany((DocumentCategory x) => x.Documents).Any((Document d) => d.DocumentDescription.DocumentKindConceptId == 6);
			AnyFertilizerDeliveryNoteDocument = _documentCategories.SelectMany((DocumentCategory x) => x.Documents).Any((Document d) => d.DocumentDescription.DocumentKindConceptId == 170);
			AnySpreadingUnitDocument = _documentCategories.SelectMany((DocumentCategory x) => x.Documents).Any((Document d) => d.DocumentDescription.DocumentKindConceptId == 187);
			AnySupplyDocument = _documentCategories.SelectMany((DocumentCategory x) => x.Documents).Any((Document d) => d.DocumentDescription.DocumentKindConceptId == 51);
			AnyActionDocument = _documentCategories.SelectMany((DocumentCategory x) => x.Documents).Any((Document d) => d.DocumentDescription.DocumentKindConceptId == 38);
			AnyEquipmentDocument = _documentCategories.SelectMany((DocumentCategory x) => x.Documents).Any((Document d) => d.DocumentDescription.DocumentKindConceptId == 1);
			AnyHarvestDocument = _documentCategories.SelectMany((DocumentCategory x) => x.Documents).Any((Document d) => d.DocumentDescription.DocumentKindConceptId == 50);
			// This must run after the flags above, since it loads a list only when the matching
			// flag is set.
			GetConceptIdsFromDictionnaryOrDb(conceptKindsIds, defaultFilterSettings);
			_param = InitializePrintingTaskPVParameters(printingKinds, printingAssembly, printingDestination, pdfPath, defaultFilterSettings);
			_param.IsAsync = isAsync;
			// Async runs read printing settings at the Base context level, and other runs read
			// them at the Session level.
			_param.DocumentParameters.PrintingSettingContextLevel = (_param.IsAsync ? PVContextLevel.Base : PVContextLevel.Session);
			UniqueFieldsUIHelper.InitCommonUniqueParameters(_param, context, isGroupPrintingSettings: true, isFarmPrintingAssembly: _param.PrintingAssembly == PrintingAssembly.FarmAssembly);
			// The harvest year is formatted with the invariant culture and cached, so both
			// filename builders append the same text for every farm.
			_harvestYearCode = _param.DocumentParameters.UniqueFieldsParameters.HarvestYear.ToString(TS.InvariantCulture);
			FilenameComplement = "";
		}

		/// <summary>
		/// For each concept, a list supplied by the caller wins, even when no selected document
		/// needs it. Otherwise the list is loaded only when the matching flag is set; if not, the
		/// field stays null. The dictionary keys SpreadingAction and OutputFertilizerDeliveryNote
		/// feed _actionIds and _fertilizerDeliveryNoteIds. Spreading units are loaded by farm ids
		/// alone, while the other loaders also receive the harvest year and farm groups.
		/// </summary>
		private void GetConceptIdsFromDictionnaryOrDb(Dictionary<ReportConceptKinds, List<Guid>> conceptKindsIds, DefaultFilterSettings defaultFilterSettings)
		{
			if (conceptKindsIds.TryGetValue(ReportConceptKinds.Plot, out var value))
			{
				_plotIds = value;
			}
			else if (AnyPlotDocument)
			{
				_plotIds = LoadPlotIds(defaultFilterSettings);
			}
			if (conceptKindsIds.TryGetValue(ReportConceptKinds.SpreadingAction, out var value2))
			{
				_actionIds = value2;
			}
			else if (AnyActionDocument)
			{
				_actionIds = LoadActionIds(defaultFilterSettings);
			}
			if (conceptKindsIds.TryGetValue(ReportConceptKinds.Supply, out var value3))
			{
				_supplyIds = value3;
			}
			else if (AnySupplyDocument)
			{
				_supplyIds = LoadSupplies(defaultFilterSettings);
			}
			if (conceptKindsIds.TryGetValue(ReportConceptKinds.SpreadingUnit, out var value4))
			{
				_spreadingUnitIds = value4;
			}
			else if (AnySpreadingUnitDocument)
			{
				_spreadingUnitIds = LoadSpreadingUnits(defaultFilterSettings.FarmIds);
			}
			if (conceptKindsIds.TryGetValue(ReportConceptKinds.OutputFertilizerDeliveryNote, out var value5))
			{
				_fertilizerDeliveryNoteIds = value5;
			}
			else if (AnyFertilizerDeliveryNoteDocument)
			{
				_fertilizerDeliveryNoteIds = LoadFertilizerDeliveryNoteIds(defaultFilterSettings);
			}
			if (conceptKindsIds.TryGetValue(ReportConceptKinds.Equipment, out var value6))
			{
				_equipmentIds = value6;
			}
			else if (AnyEquipmentDocument)
			{
				_equipmentIds = LoadEquipmentIds(defaultFilterSettings);
			}
			if (conceptKindsIds.TryGetValue(ReportConceptKinds.Harvest, out var value7))
			{
				_harvestIds = value7;
			}
			else if (AnyHarvestDocument)
			{
				_harvestIds = LoadHarvestIds(defaultFilterSettings);
			}
		}

		/// <summary>
		/// Runs one task per farm key in the grouping dictionary. The farms are loaded once, at
		/// synthesis level. For each farm, the shared parameters are narrowed to that farm only,
		/// then plot summary fields are recomputed and a file name is built for the destination.
		/// When the loop ends, _param is left narrowed to the last farm that ran. The method
		/// returns the names built for the farms that launched successfully.
		/// </summary>
		private List<string> PrintingFarmAssembly()
		{
			List<string> list = new List<string>();
			IInputFarmService inputFarmService = ServiceInstanceHelper.InputFarmService;
			FarmFilter farmFilter = new FarmFilter();
			HashSet<Guid> hashSet = new HashSet<Guid>();
			// Collecting the keys into a HashSet gives the farm filter its Ids set. Keys of a
			// dictionary are already unique.
			foreach (Guid key in _param.DocumentParameters.SelectedConceptDictionaryByGroupingId.Keys)
			{
				hashSet.Add(key);
			}
			farmFilter.Ids = hashSet;
			farmFilter.DefaultFilterSettings = _param.DocumentParameters.DefaultFilterSettings;
			farmFilter.FarmInfoLevels = FarmInfoLevels.Synthesis;
			farmFilter.LoadingLevel = LoadingLevel.Medium;
			BusinessResult result;
			FarmCollection farms = inputFarmService.LoadFarms(farmFilter, out result);
			// A reference to the full dictionary is kept before the loop, because the loop
			// replaces the property with a single-farm dictionary. Enumerating this reference
			// stays valid, since the property is reassigned and the dictionary itself is never
			// modified.
			Dictionary<Guid, Dictionary<ReportConceptKinds, SelectedConceptParameters>> selectedConceptDictionaryByGroupingId = _param.DocumentParameters.SelectedConceptDictionaryByGroupingId;
			foreach (Guid farmId in selectedConceptDictionaryByGroupingId.Keys)
			{
				_param.DocumentParameters.SelectedConceptDictionary = selectedConceptDictionaryByGroupingId[farmId];
				_param.DocumentParameters.DefaultFilterSettings.FarmIds = new List<Guid> { farmId };
				// After these three writes the task sees only this farm. That covers its concept
				// selections, a FarmIds list of one farm and a grouping dictionary with a single
				// entry.
				_param.DocumentParameters.SelectedConceptDictionaryByGroupingId = new Dictionary<Guid, Dictionary<ReportConceptKinds, SelectedConceptParameters>>
				{
					{
						farmId,
						selectedConceptDictionaryByGroupingId[farmId]
					}
				};
				// This recomputes the selected surface, the plot count and the per-farm method
				// codes from this farm's plot selection. It must run after
				// SelectedConceptDictionary has been narrowed above.
				CreatePlotUniqueFields(_context, _param);
				Farm farm = farms.Find((Farm f) => f.Id.IsEqual(farmId));
				string text = "";
				// A destination other than Local or SFTP leaves the name empty. If the save dialog
				// then opens, GetAndSavePathFile replaces the empty name with a default one.
				if (_param.PrintingDestination == PrintingDestination.Local)
				{
					text = GetFilenamePrintingDestinationLocal(farm);
				}
				else if (_param.PrintingDestination == PrintingDestination.SFTP)
				{
					text = GetFilenamePrintingDestinationSFTP(farm);
				}
				// Every selected document name across all categories is joined with ';' and passed
				// as the document name for this farm's task.
				string selectedDocumentNames = string.Join(";", _documentCategories.SelectMany((DocumentCategory documentCategory) => documentCategory.Documents).Select((Document document) => document.DocumentDescription.Name));
				// The farm count is passed as documentNumber, so the save dialog opens only when
				// exactly one farm is printed. A cancelled dialog, an undeletable file or a failed
				// task returns null and stops the remaining farms.
				if (string.IsNullOrWhiteSpace(LaunchPrintingTask(selectedConceptDictionaryByGroupingId.Keys.Count, text, selectedDocumentNames, _param)))
				{
					break;
				}
				// The list records the name built above. LaunchPrintingTask may return a different
				// name, for example one with ".pdf" added or one picked in the dialog.
				list.Add(text);
			}
			return list;
		}

		/// <summary>
		/// Runs one task per document. Each document gets a sanitized name of the form
		/// category_document_timestamp, and DocumentIds is narrowed to that single document.
		/// documentNumber counts documents over all categories, so the save dialog opens only when
		/// exactly one document is selected overall.
		/// </summary>
		private List<string> PrintingPrintingAssembly()
		{
			List<string> list = new List<string>();
			int documentNumber = _documentCategories.SelectMany((DocumentCategory x) => x.Documents).Count();
			foreach (DocumentCategory documentCategory in _documentCategories)
			{
				foreach (Document document in documentCategory.Documents)
				{
					string filename = FormatRule.SanitizeFileName(documentCategory.Name + "_" + document.DocumentDescription.Name + "_" + FormatRule.GetStrTimeStamp());
					_param.DocumentParameters.DocumentIds = new List<Guid> { document.Id };
					// These writes go to the shared parameters, so they also apply to the
					// documents launched after this one.
					if (document.Reports == null)
					{
						_param.DocumentParameters.IsGrouped = 0;
						_param.DocumentParameters.GroupingConcept = ReportConceptKinds.Undefined;
					}
					if (string.IsNullOrWhiteSpace(LaunchPrintingTask(documentNumber, filename, document.DocumentDescription.Name, _param)))
					{
						break;
					}
					list.Add(filename);
				}
			}
			return list;
		}

		/// <summary>
		/// Any assembly other than FarmAssembly or Printing returns an empty list. pdfPath is read
		/// after printing, because the save dialog may have replaced _param.PdfPath with the folder
		/// the user chose.
		/// </summary>
		public List<string> Printing(out string pdfPath)
		{
			List<string> result = new List<string>();
			if (_printingAssembly == PrintingAssembly.FarmAssembly)
			{
				result = PrintingFarmAssembly();
			}
			else if (_printingAssembly == PrintingAssembly.Printing)
			{
				result = PrintingPrintingAssembly();
			}
			pdfPath = _param.PdfPath;
			return result;
		}

		/// <summary>
		/// When exporting to a non-SFTP destination with a single document or farm, the user is
		/// first asked where to save. The name is then completed and written into param according
		/// to the printing kind. For the same export case, any existing file at PdfPath is deleted
		/// first. A failed delete shows a message and returns null. Finally the task with the fixed
		/// TaskPVId is executed, and a failed run also returns null.
		/// </summary>
		private static string LaunchPrintingTask(int documentNumber, string fileName, string documentName, PrintingTaskPVParameters param)
		{
			if (param.PrintingKind == PrintingKinds.Export && param.PrintingDestination != PrintingDestination.SFTP && documentNumber == 1)
			{
				fileName = GetAndSavePathFile(fileName, param);
			}
			// Callers always pass a non-null name, so null here can only come from a cancelled
			// save dialog.
			if (fileName == null)
			{
				return fileName;
			}
			fileName = FileNameFromPrintingKinds(param.PrintingKind, fileName, documentName, param);
			// When the dialog was skipped because several documents or farms are printed, the file
			// goes to the PdfPath set at construction: the given pdfPath, or the Personal folder
			// when that was empty.
			if (param.PrintingKind == PrintingKinds.Export && param.PrintingDestination != PrintingDestination.SFTP && !PVFileHelper.DeleteFileIfExists(param.PdfPath, fileName))
			{
				MessageBox.Show(string.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString("Core.Printing.DocumentPrinting.UnwritableFile"), fileName));
				return null;
			}
			TaskPVInstance task = new TaskPVInstance
			{
				TaskPV = new TaskPV
				{
					Id = param.TaskPVId,
					Kind = TaskPVKind.PvTask
				}
			};
			if (!TaskPVLauncherManager.ExecuteTaskPVInstance(Guid.Empty, Guid.Empty, task, TaskPVExecutionKind.Exec, param).IsSuccess)
			{
				return null;
			}
			return fileName;
		}

		/// <summary>
		/// Asks for a PDF target and returns just the file name, or null when the dialog is
		/// cancelled. On OK, the chosen folder becomes both param.PdfPath and the stored
		/// LastPdfPath at Session level. For example, picking C:\Out\farm.pdf returns "farm.pdf"
		/// and sets PdfPath to "C:\Out".
		/// </summary>
		private static string GetAndSavePathFile(string fileName, PrintingTaskPVParameters param)
		{
			string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			LookupDocument lookupDocument = new LookupDocument();
			// An empty name is replaced by the Name of a new LookupDocument, plus the current date
			// as yyyyMMdd and ".pdf".
			if (fileName.IsEmpty())
			{
				fileName = lookupDocument.Name + "_" + DateTime.Now.ToString("yyyyMMdd", TS.InvariantCulture) + ".pdf";
			}
			BusinessResult result;
			PrintingSettings printingSettings = ServiceInstanceHelper.SettingsService.LoadPrinting(PVContextLevel.Session, out result);
			// Only the drive root of the stored folder is checked for existence before it is used
			// as the starting folder; otherwise the Personal folder is kept.
			if (printingSettings != null && !string.IsNullOrEmpty(printingSettings.LastPdfPath) && Directory.Exists(Path.GetPathRoot(printingSettings.LastPdfPath)))
			{
				folderPath = printingSettings.LastPdfPath;
			}
			using System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog
			{
				Title = ApplicationResources.Instance.GetString("Core.Printing.DocumentPrinting.exportFileSelectorTitle"),
				DefaultExt = "pdf",
				Filter = ApplicationResources.Instance.GetString("Core.Printing.DocumentPrinting.pdfFilter"),
				RestoreDirectory = true,
				CheckFileExists = false,
				InitialDirectory = folderPath,
				FileName = fileName
			};
			if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				fileName = new FileInfo(saveFileDialog.FileName).Name;
				string directoryName = new FileInfo(saveFileDialog.FileName).DirectoryName;
				// Settings that could not be loaded are created fresh, so the chosen folder is
				// still saved.
				if (printingSettings == null)
				{
					printingSettings = new PrintingSettings();
				}
				printingSettings.LastPdfPath = directoryName;
				param.PdfPath = directoryName;
				ServiceInstanceHelper.SettingsService.SavePrinting(printingSettings, PVContextLevel.Session, out result);
			}
			else
			{
				fileName = null;
			}
			return fileName;
		}

		/// <summary>
		/// Builds the SFTP file name from the parts enabled in the client settings, always in this
		/// order, each followed by '_'. A missing farm code, national identification or PAC id is
		/// written as "XXX". The trailing '_' is removed before sanitizing. Example: category code
		/// "C1", an empty farm code and harvest year code "H" give "C1_XXX_H_", which ends as
		/// "C1_XXX_H". With no part enabled the name is empty.
		/// </summary>
		private string GetFilenamePrintingDestinationSFTP(Farm farm)
		{
			string text = "";
			if (_clientGroupPrintingSettings.IsPdfNameWithCategoryDocCode == 1)
			{
				// The category code is used only when there is exactly one category and it has a
				// code; otherwise "PV_" is used.
				text = ((_documentCategories.Count == 1 && _documentCategories[0].Code.IsNotNullOrEmpty()) ? (_documentCategories[0].Code + "_") : "PV_");
			}
			if (_clientGroupPrintingSettings.IsPdfNameWithFarmCode == 1)
			{
				text = ((!farm.Description.FarmCode.IsEmpty()) ? (text + farm.Description.FarmCode + "_") : (text + "XXX_"));
			}
			if (_clientGroupPrintingSettings.IsPdfNameWithFarmSIRET == 1)
			{
				text = ((!farm.ThirdDescription.NationalIdentification.IsEmpty()) ? (text + farm.ThirdDescription.NationalIdentification + "_") : (text + "XXX_"));
			}
			if (_clientGroupPrintingSettings.IsPdfNameWithFarmPACId == 1)
			{
				text = ((!string.IsNullOrEmpty(farm.Description.PACIdentification)) ? (text + farm.Description.PACIdentification + "_") : (text + "XXX_"));
			}
			if (_clientGroupPrintingSettings.IsPdfNameWithTimeStamp == 1)
			{
				text = text + FormatRule.GetStrTimeStamp() + "_";
			}
			if (_clientGroupPrintingSettings.IsPdfNameWithFarmName == 1)
			{
				text = text + farm.ThirdDescription.Name + "_";
			}
			if (_clientGroupPrintingSettings.IsPdfNameWithGroupPrintingName == 1 && _documentCategories.Count == 1)
			{
				text = text + _documentCategories[0].Name + "_";
			}
			if (_clientGroupPrintingSettings.IsPdfNameWithHarvestYear == 1)
			{
				text = text + _harvestYearCode + "_";
			}
			// FilenameComplement is appended only here, after the harvest year.
			if (FilenameComplement.Length > 0)
			{
				text = text + FilenameComplement + "_";
			}
			if (text.LastOrDefault() == '_')
			{
				text = text.Remove(text.Length - 1, 1);
			}
			text = FormatRule.SanitizeFileName(text);
			return text;
		}

		/// <summary>
		/// Builds the local file name from the same settings as the SFTP builder. Here a missing
		/// farm code, national identification or PAC id is skipped and sets the flag, instead of
		/// writing "XXX". When flagged, the counter prefixes the name before the group name and
		/// harvest year are added. Example: a missing farm code, farm name "North" and harvest year
		/// code "H" give "1_North_H" on the first flagged farm. FilenameComplement is not used
		/// here.
		/// </summary>
		private string GetFilenamePrintingDestinationLocal(Farm farm)
		{
			string text = "";
			bool flag = false;
			if (_clientGroupPrintingSettings.IsPdfNameWithCategoryDocCode == 1)
			{
				text = ((_documentCategories.Count == 1 && _documentCategories[0].Code.IsNotNullOrEmpty()) ? (_documentCategories[0].Code + "_") : "PV_");
			}
			if (_clientGroupPrintingSettings.IsPdfNameWithFarmCode == 1)
			{
				if (farm.Description.FarmCode.IsEmpty())
				{
					flag = true;
				}
				else
				{
					text = text + farm.Description.FarmCode + "_";
				}
			}
			if (_clientGroupPrintingSettings.IsPdfNameWithFarmSIRET == 1)
			{
				if (farm.ThirdDescription.NationalIdentification.IsEmpty())
				{
					flag = true;
				}
				else
				{
					text = text + farm.ThirdDescription.NationalIdentification + "_";
				}
			}
			if (_clientGroupPrintingSettings.IsPdfNameWithFarmPACId == 1)
			{
				if (string.IsNullOrEmpty(farm.Description.PACIdentification))
				{
					flag = true;
				}
				else
				{
					text = text + farm.Description.PACIdentification + "_";
				}
			}
			if (_clientGroupPrintingSettings.IsPdfNameWithTimeStamp == 1)
			{
				text = text + FormatRule.GetStrTimeStamp() + "_";
			}
			if (_clientGroupPrintingSettings.IsPdfNameWithFarmName == 1)
			{
				text = text + farm.ThirdDescription.Name + "_";
			}
			if (flag)
			{
				_orderNumber++;
				// The number goes in front of the parts built so far, so flagged farms that would
				// otherwise share a name still get distinct file names.
				text = string.Format(CultureInfo.InvariantCulture, "{0}_{1}", _orderNumber, text);
			}
			if (_clientGroupPrintingSettings.IsPdfNameWithGroupPrintingName == 1 && _documentCategories.Count == 1)
			{
				text = text + _documentCategories[0].Name + "_";
			}
			if (_clientGroupPrintingSettings.IsPdfNameWithHarvestYear == 1)
			{
				text = text + _harvestYearCode + "_";
			}
			if (text.LastOrDefault() == '_')
			{
				text = text.Remove(text.Length - 1, 1);
			}
			text = FormatRule.SanitizeFileName(text);
			return text;
		}

		/// <summary>
		/// Runs only when the selected concepts hold a Plot entry. It loads those plots for the
		/// default harvest year and farms and writes three summary fields into
		/// UniqueFieldsParameters. The plot count is every loaded plot. The surface adds
		/// MainPlotSurface once per distinct MainPlotId. Example: plots A and B under main plot M
		/// (surface 10) plus plot C under main plot N (surface 5) give a count of 3 and a surface
		/// of 15. When the load fails or returns nothing, zeros and an empty dictionary are still
		/// written.
		/// </summary>
		private static void CreatePlotUniqueFields(ObjectContext context, PrintingTaskPVParameters param)
		{
			if (param.DocumentParameters.SelectedConceptDictionary != null && param.DocumentParameters.SelectedConceptDictionary.TryGetValue(ReportConceptKinds.Plot, out var value))
			{
				Dictionary<Guid, List<LookupPlot>> dictionary = new Dictionary<Guid, List<LookupPlot>>();
				decimal num = default(decimal);
				int num2 = 0;
				Dictionary<Guid, List<string>> dictionary2 = new Dictionary<Guid, List<string>>();
				LookupPlotFilter filter = new LookupPlotFilter
				{
					LoadingLevel = LoadingLevel.Medium,
					IdsToLoad = new HashSet<Guid>(value.SelectedIds),
					PlotInfoLevels = PlotInfoLevels.Synthesis,
					RespectThreshold = false,
					HarvestYearIds = new List<Guid> { param.DocumentParameters.DefaultFilterSettings.HarvestYearId },
					FarmIds = new List<Guid>(param.DocumentParameters.DefaultFilterSettings.FarmIds)
				};
				BusinessResult<List<LookupPlot>> entities = context.InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description).GetEntities(filter);
				if (entities.IsSuccess && entities.Value.Count > 0)
				{
					num2 = entities.Value.Count;
					foreach (LookupPlot item in entities.Value)
					{
						Guid mainPlotId = item.MainPlotId;
						if (!dictionary.ContainsKey(mainPlotId))
						{
							dictionary.Add(mainPlotId, new List<LookupPlot> { item });
						}
						else
						{
							dictionary[mainPlotId].Add(item);
						}
						// Only plots whose PVPlotKindId is 1 or 2 add a method code. Every loaded
						// plot still counts toward the surface and the plot count.
						if (item.PVPlotKindId != 1 && item.PVPlotKindId != 2)
						{
							continue;
						}
						string methodCode = item.FertiDescription?.FertiPlotResults[FertiElements.N]?.MethodCode;
						// This is called once for each qualifying plot, with that plot's code,
						// which may be null.
						FertiMethodRule.SetUniqueFieldsPrintingParams(param, methodCode);
						dictionary2.TryGetValue(item.FarmId, out var value2);
						if (value2 == null)
						{
							value2 = new List<string>();
						}
						// A missing code is recorded as FertiMethodCode.UnknownMethod. Codes are
						// appended per farm without removing duplicates, so two plots with the
						// same code add it twice.
						if (string.IsNullOrEmpty(methodCode))
						{
							value2.Add(FertiMethodCode.UnknownMethod);
						}
						else
						{
							value2.Add(methodCode);
						}
						if (dictionary2.ContainsKey(item.FarmId))
						{
							dictionary2[item.FarmId] = value2;
						}
						else
						{
							dictionary2.Add(item.FarmId, value2);
						}
					}
					foreach (List<LookupPlot> value3 in dictionary.Values)
					{
						// Using the first plot of each group counts a main plot's surface once,
						// however many of its plots are selected.
						num += value3[0].MainPlotSurface;
					}
				}
				param.DocumentParameters.UniqueFieldsParameters.SauSelectionSurface = num;
				param.DocumentParameters.UniqueFieldsParameters.SelectedPlotNumber = num2;
				param.DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId = dictionary2;
			}
		}

		/// <summary>
		/// Export appends ".pdf" unless the name already ends with it in any case: "report" becomes
		/// "report.pdf", and "REPORT.PDF" stays as it is. Export and Preview store both the file
		/// name and the document name. Fax stores the file name as the document name. Print leaves
		/// param untouched.
		/// </summary>
		private static string FileNameFromPrintingKinds(PrintingKinds printingKinds, string fileName, string documentName, PrintingTaskPVParameters param)
		{
			switch (printingKinds)
			{
			case PrintingKinds.Export:
				if (!fileName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
				{
					fileName += ".pdf";
				}
				param.FileName = fileName;
				param.DocumentName = documentName;
				break;
			case PrintingKinds.Fax:
				param.DocumentName = fileName;
				break;
			case PrintingKinds.Preview:
				param.FileName = fileName;
				param.DocumentName = documentName;
				break;
			case PrintingKinds.Print:
				break;
			}
			return fileName;
		}

		/// <summary>
		/// Builds the shared task parameters. Farm ids are deduplicated into a new list, while
		/// FarmGroupIds keeps the caller's list reference. DocumentIds starts with every document
		/// in every category. Concept selections are filled per assembly before grouping is set to
		/// Farm. PdfPath falls back to the Personal folder. SFTP settings are attached only when
		/// they are complete and the destination is SFTP. Preview mode also sets the document code,
		/// document kind and printing kind.
		/// </summary>
		private PrintingTaskPVParameters InitializePrintingTaskPVParameters(PrintingKinds printingKind, PrintingAssembly printingAssembly, PrintingDestination printingDestination, string pdfPath, DefaultFilterSettings defaultFilterSettings)
		{
			DocumentParametersBase documentParametersBase = new DocumentParametersBase
			{
				DataContext = null,
				DefaultFilterSettings = new DefaultFilterSettings
				{
					FarmIds = defaultFilterSettings.FarmIds.Distinct().ToList(),
					HarvestYearId = defaultFilterSettings.HarvestYearId,
					FarmGroupIds = defaultFilterSettings.FarmGroupIds
				},
				DocumentIds = _documentCategories.SelectMany((DocumentCategory x) => x.Documents).Select((Document x) => x.Id).ToList(),
				SelectedConceptDictionaryByGroupingId = new Dictionary<Guid, Dictionary<ReportConceptKinds, SelectedConceptParameters>>()
			};
			PrintingTaskPVParameters printingTaskPVParameters = new PrintingTaskPVParameters();
			if (printingAssembly == PrintingAssembly.FarmAssembly)
			{
				InitializePrintingTaskPVParametersFarmAssembly(documentParametersBase);
			}
			else if (printingAssembly == PrintingAssembly.Printing)
			{
				InitializePrintingTaskPVParametersPrintingAssembly(documentParametersBase);
			}
			printingTaskPVParameters.TaskPVId = new Guid("9BCC0157-2EC0-4F2E-8231-F3831D21ECFE");
			printingTaskPVParameters.DocumentParameters = documentParametersBase;
			printingTaskPVParameters.PrintingKind = printingKind;
			printingTaskPVParameters.PrintingAssembly = printingAssembly;
			printingTaskPVParameters.PrintingDestination = printingDestination;
			printingTaskPVParameters.PdfPath = (string.IsNullOrEmpty(pdfPath) ? Environment.GetFolderPath(Environment.SpecialFolder.Personal) : pdfPath);
			printingTaskPVParameters.DocumentParameters.IsGrouped = 1;
			printingTaskPVParameters.DocumentParameters.GroupingConcept = ReportConceptKinds.Farm;
			if (IsSFTPSettingsComplete && printingDestination == PrintingDestination.SFTP)
			{
				printingTaskPVParameters.SFTPSettings = _clientGroupPrintingSettings.SFTPSettings;
			}
			if (printingKind == PrintingKinds.Preview)
			{
				printingTaskPVParameters = InitializePrintingTaskPVParametersWithPreview(printingTaskPVParameters);
				printingTaskPVParameters.IsGrpPrintingPreview = true;
			}
			return printingTaskPVParameters;
		}

		/// <summary>
		/// Builds one concept dictionary per farm, holding the farm itself plus one entry per
		/// selected document kind. Plots, delivery notes, spreading units, supplies and actions are
		/// narrowed to that farm; equipment and harvest entries reuse the group-wide lists. A farm
		/// is kept only when some non-farm entry has ids or a farm-kind document is selected. For
		/// example, a farm with no plots, when only plot documents are selected, is left out, and
		/// PrintingFarmAssembly then never prints it. The Distinct in the caller keeps the Add
		/// below from meeting a duplicate farm key.
		/// </summary>
		private void InitializePrintingTaskPVParametersFarmAssembly(DocumentParametersBase documentParameterBase)
		{
			BusinessResult result = new BusinessResult();
			foreach (Guid farmId in documentParameterBase.DefaultFilterSettings.FarmIds)
			{
				Dictionary<ReportConceptKinds, SelectedConceptParameters> dictionary = new Dictionary<ReportConceptKinds, SelectedConceptParameters>();
				bool flag = false;
				SelectedConceptParameters value = new SelectedConceptParameters
				{
					ReportConceptKind = ReportConceptKinds.Farm,
					SelectedIds = new List<Guid> { farmId },
					SortedColumns = null
				};
				dictionary.Add(ReportConceptKinds.Farm, value);
				if (AnyPlotDocument)
				{
					LookupPlotFilter filter = new LookupPlotFilter
					{
						PlotInfoLevels = PlotInfoLevels.None,
						LoadingLevel = LoadingLevel.Medium,
						IdsToLoad = new HashSet<Guid>(_plotIds),
						RespectThreshold = false
					};
					// Every farm reloads the full _plotIds set, and the result is then filtered to
					// this farm. AnyPlotDocument means _plotIds was assigned during construction,
					// either from the caller or by loading.
					List<LookupPlot> lookupPlots = _context.InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description).GetEntities(filter, out result).ToList();
					dictionary.Add(ReportConceptKinds.Plot, GetSelectedConceptParametersPlot(lookupPlots, farmId));
				}
				if (AnyFertilizerDeliveryNoteDocument)
				{
					// Delivery notes are chosen by the farm's group, so farms in the same group
					// receive the same list.
					List<Guid> fertilizerDeliveryNoteIdsDependingOnFarmGroup = GetFertilizerDeliveryNoteIdsDependingOnFarmGroup(farmId, documentParameterBase.DefaultFilterSettings.HarvestYearId, out result);
					List<SortedColumn> sortLookupFormat = ServiceInstanceHelper.FormatService.GetSortLookupFormat(PVContextManager.CurrentSettingMode, "xInputFertilizerDeliveryNoteForm", out var _);
					SelectedConceptParameters value2 = new SelectedConceptParameters
					{
						ReportConceptKind = ReportConceptKinds.OutputFertilizerDeliveryNote,
						SelectedIds = fertilizerDeliveryNoteIdsDependingOnFarmGroup,
						SortedColumns = sortLookupFormat
					};
					dictionary.Add(ReportConceptKinds.OutputFertilizerDeliveryNote, value2);
				}
				if (AnySpreadingUnitDocument)
				{
					SelectedConceptParameters value3 = new SelectedConceptParameters
					{
						ReportConceptKind = ReportConceptKinds.SpreadingUnit,
						SelectedIds = LoadSpreadingUnits(new List<Guid> { farmId })
					};
					dictionary.Add(ReportConceptKinds.SpreadingUnit, value3);
				}
				if (AnySupplyDocument)
				{
					SelectedConceptParameters value4 = new SelectedConceptParameters
					{
						ReportConceptKind = ReportConceptKinds.Supply,
						SelectedIds = LoadSupplies(new DefaultFilterSettings
						{
							FarmIds = new List<Guid> { farmId },
							HarvestYearId = documentParameterBase.DefaultFilterSettings.HarvestYearId
						})
					};
					dictionary.Add(ReportConceptKinds.Supply, value4);
				}
				if (AnyActionDocument)
				{
					// Only executed actions for this farm and harvest year are selected. Their
					// result is merged into the local result.
					BusinessResult<List<Guid>> businessResult = ServiceInstanceHelper.InputActionService.LoadActionIds(new List<Guid> { farmId }, documentParameterBase.DefaultFilterSettings.HarvestYearId, ActionStatuses.Executed);
					result.Merge(businessResult);
					SelectedConceptParameters value5 = new SelectedConceptParameters
					{
						ReportConceptKind = ReportConceptKinds.SpreadingAction,
						SelectedIds = businessResult.Value
					};
					dictionary.Add(ReportConceptKinds.SpreadingAction, value5);
				}
				if (AnyEquipmentDocument)
				{
					SelectedConceptParameters value6 = new SelectedConceptParameters
					{
						ReportConceptKind = ReportConceptKinds.Equipment,
						SelectedIds = _equipmentIds
					};
					dictionary.Add(ReportConceptKinds.Equipment, value6);
				}
				if (AnyHarvestDocument)
				{
					SelectedConceptParameters value7 = new SelectedConceptParameters
					{
						ReportConceptKind = ReportConceptKinds.Harvest,
						SelectedIds = _harvestIds
					};
					dictionary.Add(ReportConceptKinds.Harvest, value7);
				}
				flag = IsThereDataForPrinting(dictionary);
				if (AnyFarmDocument)
				{
					flag = true;
				}
				if (flag)
				{
					documentParameterBase.SelectedConceptDictionaryByGroupingId.Add(farmId, dictionary);
				}
			}
		}

		/// <summary>
		/// Keeps the plots whose FarmId matches, ordered by the sort format stored for
		/// xInputPlotForm.
		/// </summary>
		private static SelectedConceptParameters GetSelectedConceptParametersPlot(List<LookupPlot> lookupPlots, Guid farmId)
		{
			List<SortedColumn> sortLookupFormat = ServiceInstanceHelper.FormatService.GetSortLookupFormat(PVContextManager.CurrentSettingMode, "xInputPlotForm", out var _);
			SelectedConceptParameters selectedConceptParameters = new SelectedConceptParameters
			{
				ReportConceptKind = ReportConceptKinds.Plot,
				SelectedIds = new List<Guid>(),
				SortedColumns = sortLookupFormat
			};
			foreach (LookupPlot lookupPlot in lookupPlots)
			{
				if (lookupPlot.FarmId.IsEqual(farmId))
				{
					selectedConceptParameters.SelectedIds.Add(lookupPlot.PlotId);
				}
			}
			return selectedConceptParameters;
		}

		/// <summary>
		/// The Farm entry is skipped because it always holds the farm itself. Any other entry with
		/// at least one id means there is something to print.
		/// </summary>
		private static bool IsThereDataForPrinting(Dictionary<ReportConceptKinds, SelectedConceptParameters> selectedConceptDictionary)
		{
			foreach (SelectedConceptParameters value in selectedConceptDictionary.Values)
			{
				if (value.ReportConceptKind != ReportConceptKinds.Farm && value.SelectedIds.Any())
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Builds a single concept dictionary shared by all farms, using the lists gathered in the
		/// constructor. The Farm entry is always present and takes the deduplicated farm id list.
		/// Supply ids pass through a HashSet to drop repeats, which does not promise to keep their
		/// order.
		/// </summary>
		private void InitializePrintingTaskPVParametersPrintingAssembly(DocumentParametersBase documentParameterBase)
		{
			documentParameterBase.SelectedConceptDictionary = new Dictionary<ReportConceptKinds, SelectedConceptParameters>();
			if (AnyPlotDocument)
			{
				List<SortedColumn> sortLookupFormat = ServiceInstanceHelper.FormatService.GetSortLookupFormat(PVContextManager.CurrentSettingMode, "xInputPlotForm", out var _);
				SelectedConceptParameters value = new SelectedConceptParameters
				{
					ReportConceptKind = ReportConceptKinds.Plot,
					SelectedIds = _plotIds,
					SortedColumns = sortLookupFormat
				};
				documentParameterBase.SelectedConceptDictionary.Add(ReportConceptKinds.Plot, value);
			}
			SelectedConceptParameters value2 = new SelectedConceptParameters
			{
				ReportConceptKind = ReportConceptKinds.Farm,
				SelectedIds = documentParameterBase.DefaultFilterSettings.FarmIds,
				SortedColumns = null
			};
			documentParameterBase.SelectedConceptDictionary.Add(ReportConceptKinds.Farm, value2);
			if (AnyFertilizerDeliveryNoteDocument)
			{
				List<SortedColumn> sortLookupFormat2 = ServiceInstanceHelper.FormatService.GetSortLookupFormat(PVContextManager.CurrentSettingMode, "xInputFertilizerDeliveryNoteForm", out var _);
				SelectedConceptParameters value3 = new SelectedConceptParameters
				{
					ReportConceptKind = ReportConceptKinds.OutputFertilizerDeliveryNote,
					SelectedIds = _fertilizerDeliveryNoteIds,
					SortedColumns = sortLookupFormat2
				};
				documentParameterBase.SelectedConceptDictionary.Add(ReportConceptKinds.OutputFertilizerDeliveryNote, value3);
			}
			if (AnySpreadingUnitDocument)
			{
				SelectedConceptParameters value4 = new SelectedConceptParameters
				{
					ReportConceptKind = ReportConceptKinds.SpreadingUnit,
					SelectedIds = _spreadingUnitIds
				};
				documentParameterBase.SelectedConceptDictionary.Add(ReportConceptKinds.SpreadingUnit, value4);
			}
			if (AnySupplyDocument)
			{
				SelectedConceptParameters value5 = new SelectedConceptParameters
				{
					ReportConceptKind = ReportConceptKinds.Supply,
					SelectedIds = new HashSet<Guid>(_supplyIds).ToList()
				};
				documentParameterBase.SelectedConceptDictionary.Add(ReportConceptKinds.Supply, value5);
			}
			if (AnyActionDocument)
			{
				SelectedConceptParameters value6 = new SelectedConceptParameters
				{
					ReportConceptKind = ReportConceptKinds.SpreadingAction,
					SelectedIds = _actionIds
				};
				documentParameterBase.SelectedConceptDictionary.Add(ReportConceptKinds.SpreadingAction, value6);
			}
			if (AnyEquipmentDocument)
			{
				SelectedConceptParameters value7 = new SelectedConceptParameters
				{
					ReportConceptKind = ReportConceptKinds.Equipment,
					SelectedIds = _equipmentIds
				};
				documentParameterBase.SelectedConceptDictionary.Add(ReportConceptKinds.Equipment, value7);
			}
			if (AnyHarvestDocument)
			{
				SelectedConceptParameters value8 = new SelectedConceptParameters
				{
					ReportConceptKind = ReportConceptKinds.Harvest,
					SelectedIds = _harvestIds
				};
				documentParameterBase.SelectedConceptDictionary.Add(ReportConceptKinds.Harvest, value8);
			}
		}

		private bool IsSFTPSettingsComplete => CommonRule.IsSFTPSettingsComplete(_clientGroupPrintingSettings.SFTPSettings);

		/// <summary>
		/// Applies only when exactly one document is selected. The document code is parsed from the
		/// first document's code string, and the kind is cast from its DocumentKindId. The first
		/// flag that is set, checked in the order plot, farm, spreading unit, delivery note,
		/// decides which printing value is filled; other kinds fill none. An unmapped kind throws
		/// ArgumentOutOfRangeException, which leaves the constructor.
		/// </summary>
		private PrintingTaskPVParameters InitializePrintingTaskPVParametersWithPreview(PrintingTaskPVParameters param)
		{
			List<Guid> documentIds = param.DocumentParameters.DocumentIds;
			if (documentIds != null && documentIds.Count == 1)
			{
				param.DocumentCode = EnumHelperPV.EnumValueOf<DocumentCodes>(_documentCategories[0].Documents[0].DocumentDescription.Code);
				param.DocumentKind = (DocumentKinds)_documentCategories[0].Documents[0].DocumentDescription.DocumentKindId;
				if (AnyPlotDocument)
				{
					param.PlotPrinting = InitPlotPrinting(param.DocumentKind);
				}
				else if (AnyFarmDocument)
				{
					param.FarmPrinting = InitFarmPrinting(param.DocumentKind);
				}
				else if (AnySpreadingUnitDocument)
				{
					param.SpreadingUnitPrinting = InitSpreadingUnitPrinting(param.DocumentKind);
				}
				else if (AnyFertilizerDeliveryNoteDocument)
				{
					param.FertilizerDeliveryNotePrinting = InitFertilizerDeliveryNotePrinting(param.DocumentKind);
				}
			}
			return param;
		}

		/// <summary>
		/// The only accepted kind is MapSpreadingUnitNumbered; any other kind throws.
		/// </summary>
		private static SpreadingUnitPrintings InitSpreadingUnitPrinting(DocumentKinds currentDocumentKind)
		{
			if (currentDocumentKind == DocumentKinds.MapSpreadingUnitNumbered)
			{
				return SpreadingUnitPrintings.MapNumbered;
			}
			throw new ArgumentOutOfRangeException(nameof(currentDocumentKind));
		}

		/// <summary>
		/// The only accepted kind is OutputFertilizerDeliveryNote; any other kind throws.
		/// </summary>
		private static FertilizerDeliveryNotePrintings InitFertilizerDeliveryNotePrinting(DocumentKinds currentDocumentKind)
		{
			if (currentDocumentKind == DocumentKinds.OutputFertilizerDeliveryNote)
			{
				return FertilizerDeliveryNotePrintings.OutputFertilizerDeliveryNote;
			}
			throw new ArgumentOutOfRangeException(nameof(currentDocumentKind));
		}

		/// <summary>
		/// Maps each supported farm document kind to the farm printing value of the same name and
		/// throws for any other kind.
		/// </summary>
		private static FarmPrintings InitFarmPrinting(DocumentKinds currentDocumentKind)
		{
			return currentDocumentKind switch
			{
				DocumentKinds.EconomicFarmSynthesis => FarmPrintings.EconomicFarmSynthesis, 
				DocumentKinds.EconomicFarmAnalysis => FarmPrintings.EconomicFarmAnalysis, 
				DocumentKinds.CarbonBalanceSpreadingAction => FarmPrintings.CarbonBalanceSpreadingAction, 
				DocumentKinds.CarbonBalanceOffFarmSupply => FarmPrintings.CarbonBalanceOffFarmSupply, 
				DocumentKinds.CarbonBalanceVerticalSupply => FarmPrintings.CarbonBalanceVerticalSupply, 
				DocumentKinds.NitrogenStatementPMGSupply => FarmPrintings.NitrogenStatementPMGSupply, 
				DocumentKinds.NitrogenStatementPMGAction => FarmPrintings.NitrogenStatementPMGAction, 
				DocumentKinds.FertilizationAdviceEnvironnementPlan => FarmPrintings.FertilizationAdviceEnvironnementPlan, 
				DocumentKinds.GHGOffFarmBalance => FarmPrintings.GHGOffFarmBalance, 
				DocumentKinds.GHGVerticalBalance => FarmPrintings.GHGVerticalBalance, 
				DocumentKinds.QualityControlFarmAnalysis => FarmPrintings.QualityControlFarmAnalysis, 
				_ => throw new ArgumentOutOfRangeException(nameof(currentDocumentKind)), 
			};
		}

		/// <summary>
		/// Maps each supported plot document kind to the plot printing value of the same name and
		/// throws for any other kind.
		/// </summary>
		private static PlotPrintings InitPlotPrinting(DocumentKinds currentDocumentKind)
		{
			return currentDocumentKind switch
			{
				DocumentKinds.Plan => PlotPrintings.Plan, 
				DocumentKinds.MainPlotMap => PlotPrintings.MainPlotMap, 
				DocumentKinds.MainPlotMapNumbered => PlotPrintings.MainPlotMapNumbered, 
				DocumentKinds.PlotMap => PlotPrintings.PlotMap, 
				DocumentKinds.PlotMapNumbered => PlotPrintings.PlotMapNumbered, 
				DocumentKinds.RegularPlotMapNumbered => PlotPrintings.RegularPlotMapNumbered, 
				DocumentKinds.FarmPlotMap => PlotPrintings.FarmPlotMap, 
				DocumentKinds.SecondaryPlotMapNumbered => PlotPrintings.SecondaryPlotMapNumbered, 
				DocumentKinds.FertirrigationManagePlots => PlotPrintings.FertirrigationManagePlots, 
				DocumentKinds.FertilizationAdvicePlot => PlotPrintings.FertilizationAdvicePlot, 
				DocumentKinds.FertilizationAdviceVariable => PlotPrintings.FertilizationAdviceVariable, 
				DocumentKinds.NitrogenStatementPMGPlotSynthesis => PlotPrintings.NitrogenStatementPMGPlotSynthesis, 
				DocumentKinds.NitrogenStatementPMGSoilCrop => PlotPrintings.NitrogenStatementPMGSoilCrop, 
				DocumentKinds.ExtractYieldAnalysis => PlotPrintings.ExtractYieldAnalysis, 
				DocumentKinds.ExtractPlotDto => PlotPrintings.ExtractPlotDto, 
				DocumentKinds.ExtractEconomicAnalysisByLandUse => PlotPrintings.ExtractEconomicAnalysisByLandUse, 
				DocumentKinds.ExtractEconomicAnalysisByPlot => PlotPrintings.ExtractEconomicAnalysisByPlot, 
				DocumentKinds.CarbonBalanceLandUsePlot => PlotPrintings.CarbonBalanceLandUsePlot, 
				DocumentKinds.CarbonBalanceLandUseYield => PlotPrintings.CarbonBalanceLandUseYield, 
				DocumentKinds.CarbonBalancePlotIncome => PlotPrintings.CarbonBalancePlotIncome, 
				DocumentKinds.CarbonBalanceSpreadingActionPlot => PlotPrintings.CarbonBalanceSpreadingActionPlot, 
				DocumentKinds.CarbonBalanceLandUseActionPlot => PlotPrintings.CarbonBalanceLandUseActionPlot, 
				_ => throw new ArgumentOutOfRangeException(nameof(currentDocumentKind)), 
			};
		}

		/// <summary>
		/// Finds the farm's group through the farm lookup, then returns the ids of every delivery
		/// note of that group for the harvest year. The second load overwrites businessResult, so
		/// the caller sees only its outcome.
		/// </summary>
		private List<Guid> GetFertilizerDeliveryNoteIdsDependingOnFarmGroup(Guid farmId, Guid harvestYearId, out BusinessResult businessResult)
		{
			LookupFarmFilter filter = new LookupFarmFilter
			{
				IdsToLoad = new HashSet<Guid> { farmId },
				LoadingLevel = LoadingLevel.Medium
			};
			Guid farmGroupId = _context.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntities(filter, out businessResult).ToList()[0].FarmGroupId;
			LookupFertilizerDeliveryNoteFilter filter2 = new LookupFertilizerDeliveryNoteFilter
			{
				FarmGroupIds = new List<Guid> { farmGroupId },
				HarvestYearId = harvestYearId
			};
			List<LookupFertilizerDeliveryNote> list = _context.InstanceFor<LookupFertilizerDeliveryNoteDataProvider>(LookupFertilizerDeliveryNoteDataProvider.Description).GetEntities(filter2, out businessResult).ToList();
			List<Guid> list2 = new List<Guid>();
			foreach (LookupFertilizerDeliveryNote item in list)
			{
				list2.Add(item.Id);
			}
			return list2;
		}

		/// <summary>
		/// Loads the supplies marked as used, across seven pairs of supply category and data kind,
		/// and returns each row's SupplyId. The ids are not deduplicated here. A failed or null
		/// load returns an empty list.
		/// </summary>
		public static List<Guid> LoadSupplies(DefaultFilterSettings filterSettings)
		{
			StockPriceSupplyFilter filter = new StockPriceSupplyFilter
			{
				StockPriceSupplyFilterSettings = new StockPriceSupplyFilterSettings
				{
					SupplyKinds = new List<int>(),
					IsOnlySupplyUsed = true
				},
				DefaultFilterSettings = filterSettings,
				Categories = new List<Category>
				{
					new Category
					{
						SupplyCategory = SupplyCategories.Feedstuff,
						SupplyDataKinds = SupplyDataKinds.EconomicData
					},
					new Category
					{
						SupplyCategory = SupplyCategories.Input,
						SupplyDataKinds = SupplyDataKinds.EconomicData
					},
					new Category
					{
						SupplyCategory = SupplyCategories.Other,
						SupplyDataKinds = SupplyDataKinds.EconomicData
					},
					new Category
					{
						SupplyCategory = SupplyCategories.Feedstuff,
						SupplyDataKinds = SupplyDataKinds.PhysicalData
					},
					new Category
					{
						SupplyCategory = SupplyCategories.Feedingpart,
						SupplyDataKinds = SupplyDataKinds.PhysicalData
					},
					new Category
					{
						SupplyCategory = SupplyCategories.Input,
						SupplyDataKinds = SupplyDataKinds.PhysicalData
					},
					new Category
					{
						SupplyCategory = SupplyCategories.Other,
						SupplyDataKinds = SupplyDataKinds.PhysicalData
					}
				}
			};
			BusinessResult<StockPriceSupplyCollection> businessResult = ServiceInstanceHelper.InputStockPriceSupplyService.Load(filter);
			if (businessResult.IsSuccessAndNotNull)
			{
				return businessResult.Value.Select((StockPriceSupply x) => x.SupplyId).ToList();
			}
			return new List<Guid>();
		}

		/// <summary>
		/// Selects spreading units by farm ids only, with no harvest year, at the full loading
		/// level. A failed load returns an empty list.
		/// </summary>
		public List<Guid> LoadSpreadingUnits(List<Guid> farmIds)
		{
			LookupSpreadingUnitFilter filter = new LookupSpreadingUnitFilter
			{
				FarmIds = farmIds,
				LoadingLevel = LoadingLevel.All
			};
			IEnumerable<LookupSpreadingUnit> entities = _context.InstanceFor<LookupSpreadingUnitDataProvider>(LookupSpreadingUnitDataProvider.Description).GetEntities(filter, out var businessResult);
			if (businessResult.IsSuccess)
			{
				return entities.Select((LookupSpreadingUnit x) => x.Id).ToList();
			}
			return new List<Guid>();
		}

		/// <summary>
		/// Delivery notes are selected by farm groups and harvest year, not by farm ids. A failed
		/// or null load returns an empty list.
		/// </summary>
		public static List<Guid> LoadFertilizerDeliveryNoteIds(DefaultFilterSettings defaultFilterSettings)
		{
			LookupFertilizerDeliveryNoteFilter filter = new LookupFertilizerDeliveryNoteFilter
			{
				FarmGroupIds = defaultFilterSettings.FarmGroupIds,
				HarvestYearId = defaultFilterSettings.HarvestYearId
			};
			BusinessResult<LookupFertilizerDeliveryNoteCollection> businessResult = ServiceInstanceHelper.LoadFertilizingService.LoadFertilizerDeliveryNotes(filter);
			if (businessResult.IsSuccessAndNotNull)
			{
				return businessResult.Value.Select((LookupFertilizerDeliveryNote x) => x.Id).ToList();
			}
			return new List<Guid>();
		}

		/// <summary>
		/// Equipment is selected by farm groups and harvest year. A failed load returns an empty
		/// list.
		/// </summary>
		public static List<Guid> LoadEquipmentIds(DefaultFilterSettings defaultFilterSettings)
		{
			LookupEquipmentFilter filter = new LookupEquipmentFilter
			{
				FarmGroupIds = defaultFilterSettings.FarmGroupIds,
				HarvestYearId = defaultFilterSettings.HarvestYearId,
				LoadingLevel = LoadingLevel.All
			};
			LookupEquipmentCollection lookupEquipmentCollection = ServiceInstanceHelper.LoadEquipmentService.LoadEquipments(filter, out var businessResult);
			if (!businessResult.IsSuccess)
			{
				return new List<Guid>();
			}
			return lookupEquipmentCollection.Select((LookupEquipment x) => x.Id).ToList();
		}

		/// <summary>
		/// Harvests are selected by farm groups and harvest year. A failed load returns an empty
		/// list.
		/// </summary>
		public static List<Guid> LoadHarvestIds(DefaultFilterSettings defaultFilterSettings)
		{
			LookupHarvestFilter filter = new LookupHarvestFilter
			{
				FarmGroupIds = defaultFilterSettings.FarmGroupIds,
				HarvestYearId = defaultFilterSettings.HarvestYearId,
				LoadingLevel = LoadingLevel.All
			};
			BusinessResult<List<LookupHarvest>> businessResult = ServiceInstanceHelper.LoadHarvestService.LoadHarvests(filter);
			if (!businessResult.IsSuccess)
			{
				return new List<Guid>();
			}
			return businessResult.Value.Select((LookupHarvest x) => x.Id).ToList();
		}

		/// <summary>
		/// Only executed actions of the given farms and harvest year are returned. A failed or null
		/// result gives an empty list.
		/// </summary>
		public static List<Guid> LoadActionIds(DefaultFilterSettings defaultFilterSettings)
		{
			BusinessResult<List<Guid>> businessResult = ServiceInstanceHelper.InputActionService.LoadActionIds(defaultFilterSettings.FarmIds, defaultFilterSettings.HarvestYearId, ActionStatuses.Executed);
			if (businessResult.IsSuccessAndNotNull)
			{
				return businessResult.Value;
			}
			return new List<Guid>();
		}

		/// <summary>
		/// The plot kinds to load come from the visibility switches in the session plot filter. For
		/// example, main and undersown visible gives MainPlot | UndersownPlot. When no kind is
		/// visible, the plot service is not called and an empty list is returned.
		/// </summary>
		public static List<Guid> LoadPlotIds(DefaultFilterSettings defaultFilterSettings)
		{
			PlotFilterSettings plotFilterSettings = ServiceInstanceHelper.SettingsService.LoadPlotFilter(PVContextLevel.Session, out var _);
			PlotFilter filter = new PlotFilter
			{
				DefaultFilterSettings = defaultFilterSettings
			};
			PVPlotKinds pVPlotKinds = PVPlotKinds.None;
			if (plotFilterSettings.IsMainPlotVisible == 1)
			{
				pVPlotKinds |= PVPlotKinds.MainPlot;
			}
			if (plotFilterSettings.IsSecondaryPlotVisible == 1)
			{
				pVPlotKinds |= PVPlotKinds.SecondaryPlot;
			}
			if (plotFilterSettings.IsUndersownPlotVisible == 1)
			{
				pVPlotKinds |= PVPlotKinds.UndersownPlot;
			}
			if (pVPlotKinds != 0)
			{
				BusinessResult<List<Guid>> businessResult = ServiceInstanceHelper.InputPlotService.LoadPlotIds(filter, pVPlotKinds);
				if (businessResult.IsSuccessAndNotNull)
				{
					return businessResult.Value;
				}
			}
			return new List<Guid>();
		}
	}
}
