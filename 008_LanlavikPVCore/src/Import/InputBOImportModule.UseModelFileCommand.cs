/*
 * Handles the model-file and connection-test commands of the import form, computes the rights and
 * label text that depend on the current import item, and links a newly added operation or crop to
 * the current association. The model-file command checks that no variable is mapped yet, asks for
 * a file, and stores its path in FileTransportParameters.ModelFilePath. It then passes control by
 * FormatId to the text/CSV reader or the DBF reader, which read the path back from that same
 * field. Both readers send the column names to the IEVariableRecognitionOrtho service and append
 * one ImportVariableView per column to the current concept's ImportVariables.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using System.Windows;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.Import.WizardImport;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.Rights;
using System.Runtime.CompilerServices;
using Lanlavik.PV.Contracts.Core.Import;
using Lanlavik.IC.Core.IO;
namespace Lanlavik.PV.Core.Import
{
	public partial class InputBOImportModule : PVModule<ImportParameters,ImportParametersView>
	{
		private void AddOperation(Guid operationId)
		{
			// Only this one id is loaded.
			HashSet<Guid> idsTotryToload = new HashSet<Guid> { operationId };
			// The lookup is invalidated before loading, so the operation that was just created can
			// be fetched rather than taken from earlier results.
			InstanceFor<LookupOperationDataProvider>().Invalidate();
			BusinessResult businessResult;
			InstanceFor<LookupOperationDataProvider>().GetEntities(new LookupOperationFilter { IdsToLoad = idsTotryToload, DataKinds = DataKinds.Simple, LoadingLevel = LoadingLevel.Full, OperationInfoLevels = OperationInfoLevels.Default }, out businessResult);
			// A failed load is reported here, before the current operation association is put in
			// edit mode and given the new id.
			ThrowBusinessResult(businessResult);
			CurrentItems.CurrentItem.IEAssociations.RecoOperations.CurrentItem.BeginEdit();
			CurrentItems.CurrentItem.IEAssociations.RecoOperations.CurrentItem.BusinessId = operationId;
		}
		/// <summary>
		/// Answers footer notifications from the crop list. A permissions query is always granted.
		/// An added crop is loaded and its id is written into the current crop association.
		/// </summary>
		private void CropFooter_Notified(object sender, FooterNotifierEventArgs e)
		{
			// Null arguments and the None level are ignored.
			if (e != null && (e.NotifierLevel != FooterNotifierLevel.None))
			{
				switch (e.NotifierLevel)
				{
					case FooterNotifierLevel.Permissions:
						e.CanExecute = true;
						break;
					case FooterNotifierLevel.AddBusinessObject:
						InstanceFor<LookupCropDataProvider>().InvalidateAllQueries();
						BusinessResult businessResult;
						//crop associé
						InstanceFor<LookupCropDataProvider>().GetEntities(new LookupCropFilter { IdsToLoad = new HashSet<Guid>() { e.AddedEntityId }, LoadingLevel = LoadingLevel.Full, DataKinds = DataKinds.Simple, CropInfoLevels = LookupCropInfoLevels.Symbol }, out businessResult);
						// The crop association is set only if RecoCrops and its current item
						// exist. Unlike AddOperation, this happens before the load result is
						// checked.
						if (CurrentItems.CurrentItem.IEAssociations.RecoCrops != null && CurrentItems.CurrentItem.IEAssociations.RecoCrops.CurrentItem != null)
						{
							CurrentItems.CurrentItem.IEAssociations.RecoCrops.CurrentItem.BeginEdit();
							CurrentItems.CurrentItem.IEAssociations.RecoCrops.CurrentItem.BusinessId = e.AddedEntityId;
						}
						ThrowBusinessResult(businessResult);
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Planning fields become editable only when auto launch is on. The DependOn path ties this
		/// right to IsAutoLaunch.
		/// </summary>
		[DependOn("CurrentItems.CurrentItem.IsAutoLaunch")]
		public RightType BOPlanificationRightType
		{
			get
			{
				// A null IsAutoLaunch counts as off.
				if (CurrentItems.CurrentItem.IsAutoLaunch.GetValueOrDefault() == false)
					return RightType.Read;
				else
					return RightType.Edit;
			}
		}

		[DependOn("CurrentItems.CurrentItem.ImportConcepts.CurrentItem.Concept")]
		public RightType BOConceptKeyAndVariablesRightType
		{
			get
			{
				// IsSpecific must be explicitly false; a null IsSpecific gives Read, just as true
				// does. For example, IsSpecific false with Concept None still gives Read.
				if (CurrentItems.CurrentItem.IsSpecific.HasValue && !CurrentItems.CurrentItem.IsSpecific.Value && CurrentItems.CurrentItem.ImportConcepts.CurrentItem.Concept != Concept.None)
					return RightType.Edit;
				else
					return RightType.Read;
			}
		}

		[DependOn("CurrentItems.CurrentItem.ImportConcepts.CurrentItem.Concept")]
		public RightType BOUseModelFileRightType
		{
			get
			{
				// Allowed for category 2 or for users of the Lanlavik domain, and only once a
				// concept is chosen; otherwise the command is hidden by RightType.None.
				if ((CurrentItems.CurrentItem.CategoryId.GetValueOrDefault() == 2 || PVContextManager.AuthenticatedUser.Domain.Id == PVContextManager.GetLanlavikDomain(null))
					&& CurrentItems.CurrentItem.ImportConcepts.CurrentItem.Concept != Concept.None)
					return RightType.Edit;
				else
					return RightType.None;
			}
		}

		/// <summary>
		/// Enables new items only/updated of data to BO
		/// </summary>
		[DependOn("CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ConceptId")]
		[SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
		public string ImportEnablesCreationUpdate
		{
			get
			{
				// The label is chosen from the concept's CanIEUpdate flag. An unknown ConceptId
				// yields an empty string rather than a message.
				LookupConcept concept = InstanceFor<LookupConceptDataProvider>().GetEntity(CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ConceptId);
				if (concept != null)
				{
					if (concept.CanIEUpdate)
						return ApplicationResources.Instance.GetString("Core.Import.InputBOImportForm.ImportEnablesCreationUpdate");
					else
						return ApplicationResources.Instance.GetString("Core.Import.InputBOImportForm.ImportEnablesCreationOnly");
				}
				else
					return string.Empty;
			}
		}

		/// <summary>
		/// Test the connection
		/// </summary>
		public ViewCommand TestConnectionCommand
		{
			get { return GetValue(TestConnectionCommandProperty); }
		}
		/// <summary>
		/// Reads the edited copy of the settings (UpdatingEntity), so unsaved changes are tested.
		/// TransportKindId 2 goes to the FTP test and 4 to the SFTP test; any other kind does
		/// nothing.
		/// </summary>
		private static void TestConnectionCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputBOImportModule> e)
		{
			IESettings settings = e.EntityView.CurrentItems.CurrentItem.IESettings.UpdatingEntity;
			
			switch (e.EntityView.CurrentItems.CurrentItem.IESettings.TransportKindId)
			{
				case 2:
					FTPTransport.TestConnection(settings);
					break;
				case 4:
					SFTPTransport.TestConnection(settings);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Use Model file (*.txt, *.csv or *.dbf)
		/// </summary>
		public ViewCommand UseModelFileCommand
		{
			get { return GetValue(UseModelFileCommandProperty); }
		}
		private static void UseModelFileCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputBOImportModule> e)
		{
			// The model file is refused as soon as any variable has a column name or a PV
			// variable id.
			if (e.EntityView.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.Any(var => !string.IsNullOrEmpty(var.ColumnName) || !var.VariablePVId.IsNullOrEmpty()))
			{
				DialogBox.ShowInformation("Core.Import.Message.CannotUseModelFile");
				return;
			}
			string format = string.Empty;
			// FormatId must be set, because .Value on a null FormatId throws
			// InvalidOperationException. The format's name is what the dialog helper receives to
			// build the open dialog.
			var provider = e.EntityView.InstanceFor<LookupIEFormatDataProvider>(LookupIEFormatDataProvider.ContextDescription);
			format = provider.GetEntity((int)(e.EntityView.CurrentItems.CurrentItem.FormatId.Value)).Name;
			string filter = string.Empty;
			System.Windows.Forms.OpenFileDialog od = OpenDialogHelper.GetOpenFileDialog(false, format, filter);
			// A cancelled dialog leaves the path and the variables unchanged.
			if (od.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				Wait.ShowWaitStatus();
				// Formats 1 and 2 keep the full chosen path and are read as delimited text. Format
				// 3 is read as DBF. Any other format stores no path.
				switch (e.EntityView.CurrentItems.CurrentItem.FormatId)
				{
					case 1:
					case 2:
						e.EntityView.CurrentItems.CurrentItem.IESettings.FTPTransportParameters.FileTransportParameters.ModelFilePath = od.FileName;
						ReadColumnNamesTxtCsv(e);
						break;
					case 3:
						// The extension is cut off, and ReadColumnNamesDbf adds ".dbf" back. For
						// example, C:\in\parcels.DBF is stored as C:\in\parcels and opened as
						// C:\in\parcels.dbf.
						e.EntityView.CurrentItems.CurrentItem.IESettings.FTPTransportParameters.FileTransportParameters.ModelFilePath = od.FileName.Remove(od.FileName.Length - Path.GetExtension(od.FileName).Length);
						ReadColumnNamesDbf(e);
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Reads the header line of the model file and turns each column into an import variable
		/// row. A column is mapped to a PV variable only when the recognition service returns a key
		/// equal to its name.
		/// </summary>
		private static void ReadColumnNamesTxtCsv(ViewCommandExecutedEventArgs<InputBOImportModule> e)
		{
			try
			{
				CSVDataReader txtCsvReader = new CSVDataReader(e.EntityView.CurrentItems.CurrentItem.IESettings.FTPTransportParameters.FileTransportParameters.ModelFilePath, System.Globalization.CultureInfo.CurrentCulture);
				// A ColumnSep value outside these four cases leaves the reader's own default
				// separator.
				switch (e.EntityView.CurrentItems.CurrentItem.IEFormat.ColumnSep)
				{
					case ColumnSeparator.Comma:
						txtCsvReader.FieldSeparator = ',';
						break;
					case ColumnSeparator.Semi:
						txtCsvReader.FieldSeparator = ';';
						break;
					case ColumnSeparator.Space:
						txtCsvReader.FieldSeparator = ' ';
						break;
					case ColumnSeparator.Tabulation:
						txtCsvReader.FieldSeparator = '\t';
						break;
				}
				txtCsvReader.FirstLineIsColumnNames = true;

				// For example, the header line Name;Area with Semi gives ["Name","Area"]. If the
				// service returns only the key "Area", row 1 gets its ids, while row 0 keeps just
				// number 0 and its name.
				BusinessResult<Dictionary<string, EntityKey>> result = ServiceProviderHelper<IInputBOImportService>.Instance.IEVariableRecognitionOrtho(txtCsvReader.ColumnNames.ToList(), e.EntityView.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.Concept);
				// When the service does not succeed, nothing is added and no message is shown on
				// this path.
				if (result.IsSuccess)
				{
					List<ImportVariableView> importVariables = new List<ImportVariableView>();
					for (int i = 0; i < txtCsvReader.ColumnNames.Count(); i++)
					{
						ImportVariableView ie = new ImportVariableView();
						ie.BeginEdit();
						ie.ColumnNumber = i;
						ie.ColumnName = txtCsvReader.ColumnNames[i];
						if (result.Value.Any(item => item.Key == txtCsvReader.ColumnNames[i]))
						{
							// Each matched entry carries an EntityKey whose "Id" becomes the
							// variable id and whose "ConceptId" becomes the concept. The whole key
							// is kept as VariableConceptId.
							ie.VariablePVId = Guid.Parse(result.Value.First(item => item.Key == txtCsvReader.ColumnNames[i]).Value["Id"].ToString());
							ie.Concept = EnumHelper.GetValueOfEnum<Concept>(result.Value.First(item => item.Key == txtCsvReader.ColumnNames[i]).Value["ConceptId"].ToString());
							ie.VariableConceptId = result.Value.First(item => item.Key == txtCsvReader.ColumnNames[i]).Value;

							// The filter uses only the concept and concept key, not the column.
							// Every recognised column therefore takes IsRequired and IsNaming from
							// the first variable returned.
							LookupIEVariable lookupVariable = e.EntityView.InstanceFor<LookupIEVariableDataProvider>().GetEntities(new LookupIEVariableFilter { ConceptId = (int)(e.EntityView.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.Concept), LoadingLevel = LoadingLevel.Full, DataKinds = DataKinds.Simple, ConceptKeyId = e.EntityView.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ConceptKeyId }).Value.FirstOrDefault();
							if (lookupVariable != null)
							{
								ie.IsRequired = lookupVariable.IsRequired;
								ie.IsNaming = lookupVariable.IsNaming;
							}
						}
						importVariables.Add(ie);
					}
					// A file with no header columns yields no rows and is reported as a reading
					// error.
					if (importVariables.Any())
					{
						e.EntityView.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.BeginEdit();
						// New rows are appended after any existing ones, and validation runs after
						// the add.
						e.EntityView.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.AddRangeEntity(importVariables, ListViewAddRangeTriggerValidation.AfterAdd);
					}
					else
						DialogBox.ShowInformation("Core.Import.Message.FileReadingError", System.Windows.Forms.MessageBoxButtons.OK);
				}
				txtCsvReader.Close();
				txtCsvReader.Dispose();
			}
			catch (IOException)
			{
				// Only IOException is caught. Any other exception from the reader or the service
				// leaves this method.
				DialogBox.ShowInformation("Core.Import.Message.FileReadingError", System.Windows.Forms.MessageBoxButtons.OK);
			}
		}
		/// <summary>
		/// Builds import variable rows from the DBF field names, plus one extra geometry column.
		/// The file is opened from the stored path with its extension set to dbf.
		/// </summary>
		private static void ReadColumnNamesDbf(ViewCommandExecutedEventArgs<InputBOImportModule> e)
		{
			List<String> columnNames;
			// The using block disposes the DBF file on both the normal path and the early return.
			using (var dbfFile = new Lanlavik.IC.Core.IO.DbfFile())
			{
				string file = Path.ChangeExtension(e.EntityView.CurrentItems.CurrentItem.IESettings.FTPTransportParameters.FileTransportParameters.ModelFilePath, "dbf");
				try
				{
					dbfFile.Open(file, Lanlavik.IC.Core.IO.DbfFileMode.Read);
				}
				catch (IOException)
				{
					DialogBox.ShowInformation("Core.Import.Message.FileReadingError", System.Windows.Forms.MessageBoxButtons.OK);
					// If the file cannot be opened, the method returns before the service is
					// called.
					return;
				}
				columnNames = dbfFile.Fields.Select(item => item.Name).ToList();
				// The translated Geometry name is appended as a last pseudo-column so the service
				// can recognise it. Because of it, columnNames always has at least one entry.
				columnNames.Add(ApplicationResources.Instance.GetString("Core.Import.InputBOImportForm.Geometry"));
			}
			BusinessResult<Dictionary<string, EntityKey>> result = ServiceProviderHelper<IInputBOImportService>.Instance.IEVariableRecognitionOrtho(columnNames, e.EntityView.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.Concept);
			if (result.IsSuccess)
			{
				List<ImportVariableView> importVariables = new List<ImportVariableView>();
				for (int i = 0; i < columnNames.Count; i++)
				{
					ImportVariableView ie = new ImportVariableView();
					ie.BeginEdit();
					ie.ColumnNumber = i;
					ie.ColumnName = columnNames[i];
					if (result.Value.Any(item => item.Key == columnNames[i]))
					{
						ie.VariablePVId = Guid.Parse(result.Value.First(item => item.Key == columnNames[i]).Value["Id"].ToString());
						ie.Concept = EnumHelper.GetValueOfEnum<Concept>(result.Value.First(item => item.Key == columnNames[i]).Value["ConceptId"].ToString());
						ie.VariableConceptId = result.Value.First(item => item.Key == columnNames[i]).Value;
					}
					importVariables.Add(ie);
				}
				// The last row is always the appended geometry column. It keeps any mapping found
				// under the translated name but is renamed Shape. For example, fields ID and CROP
				// give rows 0 to 2, and row 2 becomes Shape.
				importVariables[columnNames.Count - 1].ColumnName = "Shape";
				if (importVariables.Any())
				{
					LookupIEVariableFilter lf = new LookupIEVariableFilter { ConceptId = (int)(e.EntityView.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.Concept) };
					e.EntityView.InstanceFor<LookupIEVariableDataProvider>().GetEntities(lf);
					// The built rows are appended to the existing variables of the current
					// concept.
					e.EntityView.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.BeginEdit();
					e.EntityView.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.AddRangeEntity(importVariables, ListViewAddRangeTriggerValidation.AfterAdd);
				}
			}
			else
				DialogBox.ShowInformation("Core.Import.Message.FileReadingError", System.Windows.Forms.MessageBoxButtons.OK);
		}

		/// <summary>
		/// Increase command for the list of import variables
		/// </summary>
		[DependOn("CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables[AnyItems].IsSelected")]
		public ViewCommand IncreaseImportVariableCommand
		{
			// The DependOn path covers IsSelected on every import variable, so a selection change
			// on any row refreshes this command.
			get
			{
				return GetValue(IncreaseImportVariableCommandProperty);
			}
		}
	}
}
