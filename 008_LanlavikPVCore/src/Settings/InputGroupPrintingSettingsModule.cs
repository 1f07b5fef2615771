/*
 * Loads, validates and saves the user-level group printing settings, including the SFTP upload
 * settings. The constructor loads the entity with defaults, hooks the save of the manager and
 * subscribes to changes of each SFTP field so that CheckSftp marks them as edited. On save,
 * Manager_SaveExecuted requires at least one PDF naming option, with a set that depends on the
 * customer kind. It requires complete SFTP settings when plot settings send traceability editions
 * over SFTP. It tests the SFTP connection only after edits, and it saves only when no violation
 * was found. A view command lets the user test the SFTP connection once the settings are complete.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Settings {
	public class InputGroupPrintingSettingsModule : UIItemModule<GroupPrintingSettings, InputGroupPrintingSettings.GroupPrintingSettingsView> {

		#region Propriétés

		/// <summary>
		/// Set to true by any change to the SFTP login, password, host, upload directory or port,
		/// and reset on each save, so the save tests the connection only when these fields were
		/// edited since the last save.
		/// </summary>
		public bool CheckSftp { get; set; }

		/// <summary>
		/// Nom du fichier reporting group printing
		/// </summary>
		public string PDFName
		{
			get
			{
				// Built as a localized prefix, then the YearId of the harvest year chosen in the
				// default filters, then ".PDF"; for example a prefix "X" and a YearId of 7 give
				// "X7.PDF".
				var pdfName = new StringBuilder();
				DefaultFilterSettings defaultFilterSettings = PVContextManager.DefaultFilterSettings;
				// HarvestYearId is a key, resolved through the harvest year lookup provider to the
				// YearId number used in the name.
				int yearId = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(defaultFilterSettings.HarvestYearId).YearId;
				pdfName.Append(ApplicationResources.Instance.GetString("Core.Settings.InputGroupPrintingSettingsForm.PDFname"));
				pdfName.Append(yearId);
				pdfName.Append(".PDF");
				return pdfName.ToString();
			}

		}

		/// <summary>
		/// Obtient le type de droits sur le code exploitation selon le type de client
		/// </summary>
		public static RightType FarmCodeOverrideRightType
		{
			get
			{
				// Unique customers get no right on the farm code, and save validation does not
				// require the farm code option for them; all other customer kinds get Write.
				return (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.Unique) ? RightType.None : RightType.Write;
			}
		}

		/// <summary>
		/// Obtient le type de droits que doit avoir l'utilisateur sur la fonction 151
		/// </summary>
		public static RightType FarmPACIdentificationOverrideRightType
		{
			get
			{
				// None when function "151" is not found or grants no right, otherwise Write.
				return Windows.Rights.FunctionManager.Instance.GetFunction("151") == null || Windows.Rights.FunctionManager.Instance.GetFunction("151").RightType == RightType.None ? RightType.None : RightType.Write;
			}
		}

		/// <summary>
		/// Obtient le type de droits que doit avoir l'utilisateur sur la fonction 159
		/// </summary>
		public static RightType GroupPrintingSettingsOverrideRightType
		{
			get
			{
				// Write only when function "159" exists and grants Write; in every other case,
				// including when it is not found, Read.
				return Windows.Rights.FunctionManager.Instance.GetFunction("159") != null && Windows.Rights.FunctionManager.Instance.GetFunction("159").RightType == Rights.RightType.Write? RightType.Write : RightType.Read;
			}
		}
		#endregion Propriétés

		/// <summary>
		/// Initializes a new instance of the <see cref="InputGroupPrintingSettingsModule"/> class.
		/// </summary>
		public InputGroupPrintingSettingsModule() {
			// Loading first makes CurrentEntity and its SFTPSettings non-null before any save
			// handler can read them.
			LoadData();
			Manager.SaveExecuted += new EventHandler<ExecutedEventArgs>(Manager_SaveExecuted);
			// These Changed events belong to the view's property descriptors and are reached
			// through the type; each module instance adds its own handler, and the four string
			// fields share one handler.
			InputGroupPrintingSettings.GroupPrintingSFTPSettingsView.LoginProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<GroupPrintingSFTPSettings, InputGroupPrintingSettings.GroupPrintingSFTPSettingsView, string>>(SftpProperty_Changed);
			InputGroupPrintingSettings.GroupPrintingSFTPSettingsView.PasswordProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<GroupPrintingSFTPSettings, InputGroupPrintingSettings.GroupPrintingSFTPSettingsView, string>>(SftpProperty_Changed);
			InputGroupPrintingSettings.GroupPrintingSFTPSettingsView.HostProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<GroupPrintingSFTPSettings, InputGroupPrintingSettings.GroupPrintingSFTPSettingsView, string>>(SftpProperty_Changed);
			InputGroupPrintingSettings.GroupPrintingSFTPSettingsView.UploadDirectoryProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<GroupPrintingSFTPSettings, InputGroupPrintingSettings.GroupPrintingSFTPSettingsView, string>>(SftpProperty_Changed);
			// Port is an int? property, so it needs a handler with the matching argument type;
			// that handler has the same effect.
			InputGroupPrintingSettings.GroupPrintingSFTPSettingsView.PortProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<GroupPrintingSFTPSettings, InputGroupPrintingSettings.GroupPrintingSFTPSettingsView, int?>>(PortProperty_Changed);
		}

		void PortProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<GroupPrintingSFTPSettings, InputGroupPrintingSettings.GroupPrintingSFTPSettingsView, int?> e) {
			CheckSftp = true;
		}

		void SftpProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<GroupPrintingSFTPSettings, InputGroupPrintingSettings.GroupPrintingSFTPSettingsView, string> e) {
			CheckSftp = true;
		}


		#region Datas
		/// <summary>
		/// Charge les données
		/// </summary>
		public void LoadData() {
			BusinessResult businessResult;
			CurrentEntity = ServiceProviderHelper<ISettingsService>.Instance.LoadGroupPrinting(PVContextLevel.User, out businessResult);
			// A missing entity becomes a new one, and missing SFTP settings get port 22, the
			// standard SSH port, so the form always has a port to show.
			if (CurrentEntity == null) {
				CurrentEntity = new GroupPrintingSettings();
			}
			if (CurrentEntity.SFTPSettings == null) {
				CurrentEntity.SFTPSettings = new GroupPrintingSFTPSettings() {
					Port = 22
				};
			}

			// The business result is checked only after the defaults are in place, so the entity
			// is usable whatever the load reported.
			ThrowBusinessResult(businessResult);
		}

		private void Manager_SaveExecuted(object sender, ExecutedEventArgs e) {
			BusinessResult businessResult = new BusinessResult();
			// For a Unique customer, at least one of farm name, SIRET or PAC id must be chosen;
			// the error is raised on all three fields so that each one shows the requirement.
			if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.Unique
				&& CurrentEntity.IsPdfNameWithFarmName == NumberBool.No && CurrentEntity.IsPdfNameWithFarmSIRET == NumberBool.No && CurrentEntity.IsPdfNameWithFarmPACId == NumberBool.No) {
				businessResult.AddError<short?>(() => CurrentItem.IsPdfNameWithFarmSIRET, BusinessErrorKindsPV.FieldRef.Required, "Core.Settings.InputGroupPrintingSettingsForm.RequiredFieldsIndividualMode");
				businessResult.AddError<short?>(() => CurrentItem.IsPdfNameWithFarmName, BusinessErrorKindsPV.FieldRef.Required, "Core.Settings.InputGroupPrintingSettingsForm.RequiredFieldsIndividualMode");
				businessResult.AddError<short?>(() => CurrentItem.IsPdfNameWithFarmPACId, BusinessErrorKindsPV.FieldRef.Required, "Core.Settings.InputGroupPrintingSettingsForm.RequiredFieldsIndividualMode");
			}
			// For other customers the farm code is a fourth option; for example, if all four are
			// No, four Required errors are added and the save is cancelled below.
			if (FunctionManagerClientHelper.GetSolutionCustomerKind() != CustomerKind.Unique && CurrentEntity.IsPdfNameWithFarmCode == NumberBool.No
				&& CurrentEntity.IsPdfNameWithFarmName == NumberBool.No && CurrentEntity.IsPdfNameWithFarmSIRET == NumberBool.No && CurrentEntity.IsPdfNameWithFarmPACId == NumberBool.No) {
				businessResult.AddError<short?>(() => CurrentItem.IsPdfNameWithFarmCode, BusinessErrorKindsPV.FieldRef.Required, "Core.Settings.InputGroupPrintingSettingsForm.RequiredFields");
				businessResult.AddError<short?>(() => CurrentItem.IsPdfNameWithFarmSIRET, BusinessErrorKindsPV.FieldRef.Required, "Core.Settings.InputGroupPrintingSettingsForm.RequiredFields");
				businessResult.AddError<short?>(() => CurrentItem.IsPdfNameWithFarmName, BusinessErrorKindsPV.FieldRef.Required, "Core.Settings.InputGroupPrintingSettingsForm.RequiredFields");
				businessResult.AddError<short?>(() => CurrentItem.IsPdfNameWithFarmPACId, BusinessErrorKindsPV.FieldRef.Required, "Core.Settings.InputGroupPrintingSettingsForm.RequiredFields");
			}
			// SFTP settings become required only when plot settings send traceability editions
			// over SFTP.
			PlotSettings plotSettings = SettingsManager.GetSettings<PlotSettings>();
			if (plotSettings.IsSendOnSFTPTracabilityEdition && !CommonRule.IsSFTPSettingsComplete(CurrentEntity.SFTPSettings)) {
				businessResult.AddError<InputGroupPrintingSettings.GroupPrintingSFTPSettingsView>(() => CurrentItem.SFTPSettings, BusinessErrorKindsPV.FieldRef.Required, "Core.Settings.Message.GroupPrintingSettingsSFTPUsedMsg");
			}

			// The live connection test runs only for complete settings that were edited, with
			// false as last argument where the test command passes true; a failure only shows a
			// warning and adds no violation, so the save still goes on.
			if (CheckSftp && CommonRule.IsSFTPSettingsComplete(CurrentEntity.SFTPSettings) &&
				 !SFTPHelper.IsConnexionWorking(SFTPHelper.GetConnectionInfo(CurrentEntity.SFTPSettings), CurrentEntity.SFTPSettings.UploadDirectory, false)) {
				DialogBox.Warning(ApplicationResources.Instance.GetString("Core.Settings.Message.GroupPrintingSettingsSFTPWrongSFTP"));
			}
			// Reset whatever the outcome, so the next save tests the connection again only if SFTP
			// fields change again.
			CheckSftp = false;
			// Any violation cancels the save through e.Success; otherwise the entity is saved at
			// User level and pushed to SettingsManager so that its stored copy matches.
			if (businessResult.HasViolations()) {
				e.Success = false;
			}
			else {
				ServiceProviderHelper<ISettingsService>.Instance.SaveGroupPrinting(CurrentEntity, PVContextLevel.User, out businessResult);
				SettingsManager.UpdateSettings(CurrentEntity);
			}
			// businessResult holds either the validation errors or, after a save, the result
			// returned by SaveGroupPrinting through its out parameter; both are checked here.
			CheckBusinessResult(businessResult);
		}
		#endregion

		#region Command

		/// <summary>
		/// Command SFTPConnexionTest qui permet de tester la configuration de sftp
		/// </summary>
		[DependOn("CurrentItem.SFTPSettings.Host")]
		[DependOn("CurrentItem.SFTPSettings.Login")]
		[DependOn("CurrentItem.SFTPSettings.Password")]
		[DependOn("CurrentItem.SFTPSettings.UploadDirectory")]
		[DependOn("CurrentItem.SFTPSettings.Port")]
		public ViewCommand SFTPConnexionTestCommand
		{
			// The DependOn attributes name the SFTP fields whose changes make the command's
			// availability be evaluated again.
			get { return GetValue(SFTPConnexionTestCommandProperty); }
		}

		/// <summary>
		/// CanExecute de la commande SFTPConnexionTestCommand
		/// </summary>
		private static void SFTPConnexionTestCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputGroupPrintingSettingsModule> e) {
			// Enables the command only when the SFTP settings are complete; otherwise CanExecute
			// is left as it was.
			if (CommonRule.IsSFTPSettingsComplete(e.EntityView.UpdatingEntity.CurrentItem.SFTPSettings)) {
				e.CanExecute = true;
			}
		}


		/// <summary>
		/// Execute de la commande SFTPConnexionTestCommand
		/// </summary>
		private static void SFTPConnexionTestCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputGroupPrintingSettingsModule> e) {
			// Tests the SFTP settings as currently edited in the view, passing true as last
			// argument where the save handler passes false.
			SFTPHelper.IsConnexionWorking(SFTPHelper.GetConnectionInfo(e.EntityView.UpdatingEntity.CurrentItem.SFTPSettings), e.EntityView.UpdatingEntity.CurrentItem.SFTPSettings.UploadDirectory, true);
		}

		/// <summary>
		/// Descriptor de la commande SFTPConnexionTestCommand 
		/// </summary>
		public static readonly ViewCommandProperty<InputGroupPrintingSettingsModule> SFTPConnexionTestCommandProperty =
			new ViewCommandProperty<InputGroupPrintingSettingsModule>(LambdaHelper.PropertyName<InputGroupPrintingSettingsModule>(module => module.SFTPConnexionTestCommand), SFTPConnexionTestCommandProperty_Execute, SFTPConnexionTestCommandProperty_CanExecute);
		#endregion Command
	}
}
