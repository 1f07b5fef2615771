/*
 * Backs the screen that edits export parameter records for a BO flow. Records are loaded through
 * IInputBOExportService together with their format, launching-third and transport-kind lookups,
 * and each manager save is followed by a second save through the same service. The FTP/SFTP
 * password, panel visibilities and planification right are computed on each read from the current
 * item's transport kind and IsAutoLaunch flag. Commands test the FTP or SFTP connection, print an
 * error-log report for the selected log, and save then launch an export. Internal methods build
 * TaskPVInstance objects with fixed task and variable ids, queue them through
 * ITaskPVManagerService and, in some cases, run them at once through TaskPVLauncherManager.
 */
using Lanlavik.Data;
using Lanlavik.Progiciel.Windows;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.Export.WizardExport;
using Lanlavik.PV.Core.Import.WizardImport;
using Lanlavik.PV.Core.Right;
using Lanlavik.PV.Core.Rules;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace Lanlavik.PV.Core.Export
{
    /// <summary>
    /// Module over a list of ExportParameters shown through ExportParametersView; every command
    /// handler below is static and reaches the module instance through the EntityView of its event
    /// args.
    /// </summary>
    public class InputBOExportModule : PVModule<ExportParameters, ExportParametersView>
    {
        #region Membres 

        #region Properties

        public static readonly ViewBase<ListOfEntities<ExportParameters>>.ViewCommandProperty<InputBOExportModule>
         ReportButtonCommandProperty = new ViewBase<ListOfEntities<ExportParameters>>.ViewCommandProperty<InputBOExportModule>(
                "ReportButtonCommand",
                ReportButtonCommandProperty_Execute);

        /// <summary>
        /// Planification fields are editable only when IsAutoLaunch is true. Null and false both
        /// give ToRead, because GetValueOrDefault turns null into false. The DependOn attribute
        /// makes the right be read again whenever that flag changes.
        /// </summary>
        [Lanlavik.Data.DependOn("CurrentItems.CurrentItem.IsAutoLaunch")]
        public Lanlavik.Rights.RightType BOPlanificationRightType => this.CurrentItems.CurrentItem.IsAutoLaunch.GetValueOrDefault() == false ? Lanlavik.Rights.RightType.ToRead : Lanlavik.Rights.RightType.Available;

        public ViewCommand ReportButtonCommand => GetValue(ReportButtonCommandProperty);

        public static readonly ViewBase<ListOfEntities<ExportParameters>>.ViewCommandProperty<InputBOExportModule>
            TestConnectionCommandProperty = new ViewBase<ListOfEntities<ExportParameters>>.ViewCommandProperty<InputBOExportModule>(
                    "TestConnectionCommand",
                    TestConnectionCommandProperty_Execute);

        public ViewCommand TestConnectionCommand => GetValue(TestConnectionCommandProperty);
        #endregion


        #region LaunchExport

        /// <summary>
        /// Pairs the execute handler with a CanExecute handler. The DependOn attributes on the
        /// property below make CanExecute run again when the auto-launch flag, the current position
        /// or any item's selection changes.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<ExportParameters>>.ViewCommandProperty<InputBOExportModule>
            LaunchExportCommandProperty = new ViewBase<ListOfEntities<ExportParameters>>.ViewCommandProperty<InputBOExportModule>(
                    "LaunchExportCommand",
                    LaunchExportCommandProperty_Execute,
                    LaunchExportCommandProperty_CanExecute);

        [Lanlavik.Data.DependOn("CurrentItems.CurrentItem.IsAutoLaunch")]
        [Lanlavik.Data.DependOn("CurrentItems.CurrentPosition")]
        [Lanlavik.Data.DependOn("CurrentItems[AnyItems].IsSelected")]
        public ViewCommand LaunchExportCommand => GetValue(LaunchExportCommandProperty);
        #endregion 

        /// <summary>
        /// Declared with DoNotAutoLoadValue. The getter below does not read this property; it
        /// decrypts from the current item's transport parameters on every read.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<ExportParameters>>.ViewValueProperty<InputBOExportModule, string>
            FTPPasswordProperty = new ViewBase<ListOfEntities<ExportParameters>>.ViewValueProperty<InputBOExportModule, string>(
                "FTPPassword",
                ViewPropertyOptions.DoNotAutoLoadValue);

        public string FTPPassword
        {
            get
            {
                // Only an exact FTP kind reads the FTP parameters. SFTP, HTTP and a null kind
                // (GetValueOrDefault gives 0) all fall through to the SFTP parameters.
                if(this.CurrentItems.CurrentItem.IESettings.TransportKindId.GetValueOrDefault() == (int)TransportKind.FTP)
                    return (new AESEncodingHelper()).DecryptString(this.CurrentItems.CurrentItem.IESettings.FTPTransportParameters.Password);

                return (new AESEncodingHelper()).DecryptString(this.CurrentItems.CurrentItem.IESettings.SFTPTransportParameters.Password);
            }

            set 
            {
                // The plain value goes to the view property, while the entity only receives the
                // encrypted form. The target is picked by the same rule as the getter, so any
                // non-FTP kind writes to the SFTP parameters. The write goes through the
                // underlying Entity's IESettings, whereas the getter reads through the view's
                // IESettings.
                SetValue(FTPPasswordProperty, value);
                if (this.CurrentItems.CurrentItem.IESettings.TransportKindId.GetValueOrDefault() == (int)TransportKind.FTP)
                {
                    this.CurrentItems.CurrentItem.Entity.IESettings.FTPTransportParameters.Password = 
                        (new AESEncodingHelper()).EncryptToString(value);
                }
                else 
                {
                    this.CurrentItems.CurrentItem.Entity.IESettings.SFTPTransportParameters.Password =
                        (new AESEncodingHelper()).EncryptToString(value);
                }
            }
        }

        /// <summary>
        /// Every get overwrites this field, so a value set from outside lasts only until the next
        /// read recomputes it from the transport kind.
        /// </summary>
        private Visibility _fTPPlanificationControlVisibility;

        [Lanlavik.Data.DependOn("CurrentItems.CurrentItem.IESettings.TransportKindId")]
        [Lanlavik.Data.DependOn("CurrentItems.CurrentPosition")]
        public Visibility FTPPlanificationControlVisibility
        {
            get
            {
                // Comparing the nullable TransportKindId with the FTP value is false for null. A
                // record with no transport kind therefore hides this panel and shows the SFTP one.
                if (CurrentItems.CurrentItem.IESettings.TransportKindId == (int)TransportKind.FTP)
                {
                    return _fTPPlanificationControlVisibility = Visibility.Visible;
                }
                else
                    return _fTPPlanificationControlVisibility = Visibility.Collapsed;
            }
            set
            {
                _fTPPlanificationControlVisibility = value;
            }
        }

        /// <summary>
        /// Mirror of the FTP visibility: on any read, exactly one of the two panels is Visible.
        /// </summary>
        private Visibility _sFTPPlanificationControlVisibility;

        [Lanlavik.Data.DependOn("CurrentItems.CurrentItem.IESettings.TransportKindId")]
        [Lanlavik.Data.DependOn("CurrentItems.CurrentPosition")]
        public Visibility SFTPPlanificationControlVisibility
        {
            get
            {
                if (CurrentItems.CurrentItem.IESettings.TransportKindId == (int)TransportKind.FTP)
                {
                    return _sFTPPlanificationControlVisibility = Visibility.Collapsed;
                }
                else
                    return _sFTPPlanificationControlVisibility = Visibility.Visible;
            }
            set
            {
                _sFTPPlanificationControlVisibility = value;
            }
        }


        /// <summary>
        /// Passes item save mode and stable validation scope to the base module. The body attaches
        /// handlers and limits to static descriptors shared by every view of these types. The
        /// lengths and port bounds set here therefore apply wherever those views are used, not only
        /// in this module.
        /// </summary>
        public InputBOExportModule() : base(UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable)
        {
            // After the manager's own save, Manager_SaveExecuted sends the current entity again to
            // the BO export service.
            Manager.SaveExecuted += Manager_SaveExecuted;

            // Task logs are fetched lazily, the first time their property becomes visible, instead
            // of with the records in LoadData.
            IEParametersBaseView<ExportParameters>.TaskPVLogsProperty.LoadingValueOnVisible += TaskPVLogsProperty_LoadingValueOnVisible;

            //Charge les propriétés Label/SWT de la liste déroulante
            UILookupModuleBase<LookupThirdUserModule, LookupThirdUser, LookupThirdUserView, Guid, LookupThirdUserFilter, LookupThirdUserFilterView>
                .LookupEvents[IESettingsView.LaunchingThirdIdProperty].Initialize += InputBOExportModule_Initialize1;

            // Adds the planification required-field check whenever an export record is validated.
            ExportParametersView.ExportParametersViewInstance.Validating += ExportParametersViewInstance_Validating;

            // File transport name and path are each capped at 200 characters.
            FileTransportParametersView.FileNameProperty.MaxLength = 200;
            FileTransportParametersView.FilePathProperty.MaxLength = 200;

            // The port is bounded to 0..65535 for FTP and SFTP; the same bounds are set for SFTP
            // below, so change both together.
            FTPTransportParametersView.PortProperty.MaxValue = 65535;
            FTPTransportParametersView.PortProperty.MinValue = 0;
            // Server address length matches the 253-character cap set on the SFTP host below;
            // login and password share the 200 limit.
            FTPTransportParametersView.ServerAdressProperty.MaxLength = 253;
            FTPTransportParametersView.LoginProperty.MaxLength = 200;
            FTPTransportParametersView.PasswordProperty.MaxLength = 200;

            // The error-log and success-log recipient fields share a 500-character limit.
            IESettingsView.RecipientLogErrorProperty.MaxLength = 500;
            IESettingsView.RecipientLogSuccessProperty.MaxLength = 500;

            SFTPTransportParametersView.PortProperty.MaxValue = 65535;
            SFTPTransportParametersView.PortProperty.MinValue = 0;
            SFTPTransportParametersView.HostProperty.MaxLength = 253;
            SFTPTransportParametersView.LoginProperty.MaxLength = 200;
            SFTPTransportParametersView.PasswordProperty.MaxLength = 200;

            // Keeps the two panel visibility fields in step when the user picks a transport kind.
            IESettingsView.TransportKindIdProperty.Changed += TransportKindIdProperty_Changed;

            // Limits the transport-kind drop-down to FTP and SFTP through
            // WizardExportModule_Initialize.
            UILookupModuleBase<LookupTransportKindModule, LookupTransportKind, EntityViewBase<LookupTransportKind>, int, LookupTransportKindFilter, EntityViewBase<LookupTransportKindFilter>>
                .LookupEvents[IESettingsView.TransportKindIdProperty].Initialize += WizardExportModule_Initialize;



        }

        /// <summary>
        /// Only a non-null new value changes anything, so clearing the kind leaves both fields as
        /// they were. The getters recompute both visibilities on their next read in any case.
        /// </summary>
        private void TransportKindIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<IESettings, IESettingsView, int?> e)
        {
            if (e.CurrentValue.HasValue)
            {
                if (e.CurrentValue.Value == (int)TransportKind.FTP)
                {
                    this.FTPPlanificationControlVisibility = Visibility.Visible;
                    this.SFTPPlanificationControlVisibility = Visibility.Collapsed;
                }
                else
                {
                    this.FTPPlanificationControlVisibility = Visibility.Collapsed;
                    this.SFTPPlanificationControlVisibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Queues a task for the first fixed import id with File transport, then runs it at once in
        /// Regular mode and reports the result. The wait status is switched off in the finally
        /// block. The confirmation box sits there too, so it appears on every exit path, including
        /// after an exception or a failed result.
        /// </summary>
        internal void LaunchTestImport(string fileName, string mail, string flowAttributes)
        {
            Wait.EnableWaitStatus();

            try
            {
                // Fixed task id shared with LaunchTestImportHTTP. The two methods differ only in
                // transport kind and in whether the queued task is executed.
                Guid importId = Guid.Parse("0738CCC9-CC7A-446D-AF1D-B1F5D6A0250E");

                // Demander la création de la tâche
                AddTaskInQueue(
                    fileName,
                    importId,
                    out TaskPVInstance taskPVInstance,
                    out Guid taskInQueueId,
                    transportKind: TransportKind.File,
                    mail: mail,
                    flowAttributes);

                // Runs the instance just queued, identified by its task id and by the queue id
                // that AddTaskInQueue returned.
                var result = TaskPVLauncherManager.ExecuteTaskPVInstance(
                    taskPVInstance.TaskPV.Id,
                    taskInQueueId,
                    Lanlavik.PV.Common.TaskPVExecutionKind.Regular);
                CheckBusinessResult(result);
            }
            finally
            {
                Wait.DisableWaitStatus();
                MessageBox.Show("Fichier importé");
            }
        }

        /// <summary>
        /// Same import id as LaunchTestImport but with HTTP transport. The task is only queued:
        /// nothing here executes it, and both out values are discarded.
        /// </summary>
        internal void LaunchTestImportHTTP(string fileName, string mail, string flowAttributeId)
        {
            Wait.EnableWaitStatus();

            try
            {
                Guid importId = Guid.Parse("0738CCC9-CC7A-446D-AF1D-B1F5D6A0250E");

                // Demander la création de la tâche
                AddTaskInQueue(
                    fileName,
                    importId,
                    out TaskPVInstance taskPVInstance,
                    out Guid taskInQueueId,
                    transportKind: TransportKind.HTTP,
                    mail: mail,
                    flowAttributeId);
            }
            finally
            {
                Wait.DisableWaitStatus();
                MessageBox.Show("Tâche ajoutée");
            }
        }

        /// <summary>
        /// HTTP counterpart of LaunchTestImport2. It queues the second fixed import id without
        /// running it.
        /// </summary>
        internal void LaunchTestImportHTTP2(string fileName, string mail, string flowAttributeId)
        {
            Wait.EnableWaitStatus();

            try
            {
                Guid importId = Guid.Parse("38b254d0-78ee-491c-b46c-f6153c842c87");

                // Demander la création de la tâche
                AddTaskInQueue(
                    fileName,
                    importId,
                    out TaskPVInstance taskPVInstance,
                    out Guid taskInQueueId,
                    transportKind: TransportKind.HTTP,
                    mail: mail,
                    flowAttributeId);
            }
            finally
            {
                Wait.DisableWaitStatus();
                MessageBox.Show("Tâche ajoutée");
            }
        }


        /// <summary>
        /// Same steps as LaunchTestImport with the second fixed import id. The flow attribute is
        /// passed by name here and by position in the other methods, which has the same effect.
        /// </summary>
        internal void LaunchTestImport2(string fileName, string mail, string flowAttribute)
        {
            Wait.EnableWaitStatus();

            try
            {
                Guid importId = Guid.Parse("38b254d0-78ee-491c-b46c-f6153c842c87");

                // Demander la création de la tâche
                AddTaskInQueue(
                    fileName,
                    importId,
                    out TaskPVInstance taskPVInstance,
                    out Guid taskInQueueId,
                    transportKind: TransportKind.File,
                    mail: mail,
                    flowAttributeId: flowAttribute);

                // puis son lancement

                var result = TaskPVLauncherManager.ExecuteTaskPVInstance(
                    taskPVInstance.TaskPV.Id,
                    taskInQueueId,
                    Lanlavik.PV.Common.TaskPVExecutionKind.Regular);
                CheckBusinessResult(result);
            }
            finally
            {
                Wait.DisableWaitStatus();
                MessageBox.Show("Fichier importé");
            }
        }

        /// <summary>
        /// Builds the instance used by the four import methods and queues it for the authenticated
        /// user's domain. The caller gets back both the instance, whose TaskPV.Id is needed to
        /// execute it, and the queue id from the service.
        /// </summary>
        private static void AddTaskInQueue(
            string fileName,
            Guid importId,
            out TaskPVInstance taskPVInstance,
            out Guid taskInQueueId,
            TransportKind transportKind,
            string mail,
            string flowAttributeId)
        {
            taskPVInstance = new TaskPVInstance();
            taskPVInstance.TaskPV = new TaskPV();
            taskPVInstance.TaskPV.Id = importId;
            // Each call gets a fresh instance id, so queuing the same file twice creates two
            // separate instances.
            taskPVInstance.Id = Guid.NewGuid();

            // The parameters are JSON text in a verbatim string, where each doubled quote stands
            // for one quote. flowAttributeId is concatenated as raw text without escaping, so it
            // must not contain a double quote or a backslash. A null value becomes an empty
            // string, which gives "FlowAttributesId":"".
            taskPVInstance.TransportParameters = new TaskPVInstanceTransportParams
            {
                Parameters = @"{
  ""ServiceId"": ""98bc797b-d336-4bb6-ac00-ca1730e1af91"",""FlowAttributesId"":""" + flowAttributeId + @""",
  ""DataOrderId"": ""89a64a57-817f-44a1-3fa1-08d895d81ab9"",
  ""Subscribers"": [
    {
      ""DomainId"": 33,
      ""IdentificationCode"": ""40222626000022""
    },
    {
      ""DomainId"": 33,
      ""IdentificationCode"": ""40222626000022""
    }
  ]
}",
                TaskPVInstanceParameterType = TaskPVInstanceParameterType.BO,
                TransportKind = transportKind,
                FileName = fileName
            };

            // Only the error-log recipient is set; imports get no success recipient.
            taskPVInstance.TransportMail = new TaskPVInstanceMailParams
            {
                RecepientLogError = mail,
            };

            // Queued under the domain of the authenticated user. The result's Value is the queue
            // id that the executing callers pass to ExecuteTaskPVInstance.
            taskInQueueId = ServiceProviderHelper<ITaskPVManagerService>.Instance
                    .AddTaskInQueue(
                            PVContextManager.AuthenticatedUser.Domain.Id,
                            taskPVInstance,
                            string.Empty).Value;
        }

        /// <summary>
        /// Builds an export instance with five variables, queues it and runs it at once. No
        /// transport parameters or mail settings are set, unlike LaunchTestExportTask, which builds
        /// the same five variables but only queues the task with HTTP transport.
        /// </summary>
        internal void LaunchTestExport(string harvestYear, string sirets, string subscriptionCode, string actionstatus, string lastExportTimeStamp)
        {
            Wait.EnableWaitStatus();

            try
            {
                TaskPVInstance taskPVInstance = new TaskPVInstance();
                taskPVInstance.TaskPV = new TaskPV();
                taskPVInstance.TaskPV.Id = Guid.Parse("04869C04-B38A-4FE0-9C63-E932512C2B01");

                // Each variable pairs a fixed variable id with a list of string values. Every
                // variable except the SIRET list carries exactly one value.
                taskPVInstance.TaskPVInstanceVariables = new List<TaskPVInstanceVariable>();
                TaskPVInstanceVariable taskPVInstanceVariable = new TaskPVInstanceVariable
                {
                    VariableId = Guid.Parse("5FC81BF0-ECFA-403D-9D91-A9390478FC63"),
                    Values = new List<string>
                            {
                                harvestYear
                            }
                };
                taskPVInstance.TaskPVInstanceVariables.Add(taskPVInstanceVariable);

                // The SIRET argument is split on semicolons into one value per entry. "A;B" gives
                // two values, text with no semicolon gives one, and an empty string gives one
                // empty value. A null argument throws before anything is queued.
                taskPVInstanceVariable = new TaskPVInstanceVariable
                {
                    VariableId = Guid.Parse("1351695E-3D02-4521-B705-83923036BED8"),
                    Values = sirets.Split(';').ToList().ToList()
                };
                taskPVInstance.TaskPVInstanceVariables.Add(taskPVInstanceVariable);

                taskPVInstanceVariable = new TaskPVInstanceVariable
                {
                    VariableId = Guid.Parse("23168A3A-9CA6-4558-872F-DC08FF9103D8"),
                    Values = new List<string>
                            {
                                subscriptionCode
                            }
                };
                taskPVInstance.TaskPVInstanceVariables.Add(taskPVInstanceVariable);

                taskPVInstanceVariable = new TaskPVInstanceVariable
                {
                    VariableId = Guid.Parse("2F1A9995-20C6-443A-9961-97D9E359CEA8"),
                    Values = new List<string>
                            {
                                actionstatus
                            }
                };
                taskPVInstance.TaskPVInstanceVariables.Add(taskPVInstanceVariable);

                taskPVInstanceVariable = new TaskPVInstanceVariable
                {
                    VariableId = Guid.Parse("2AD416F7-B4A7-42E8-913D-B21B6AD34781"),
                    Values = new List<string>
                            {
                                lastExportTimeStamp
                            }
                };
                taskPVInstance.TaskPVInstanceVariables.Add(taskPVInstanceVariable);

                // The instance id is assigned after the variables; only the fact that it is set
                // before AddTaskInQueue matters.
                taskPVInstance.Id = Guid.NewGuid();

                // Queued inline rather than through AddTaskInQueue, because that helper always
                // sets BO transport parameters and a mail recipient and takes no variables.
                var taskInQueueId = ServiceProviderHelper<ITaskPVManagerService>.Instance
                    .AddTaskInQueue(
                            PVContextManager.AuthenticatedUser.Domain.Id,
                            taskPVInstance,
                            string.Empty).Value;

                var result = TaskPVLauncherManager.ExecuteTaskPVInstance(
                    taskPVInstance.TaskPV.Id,
                    taskInQueueId,
                    Lanlavik.PV.Common.TaskPVExecutionKind.Regular);
                CheckBusinessResult(result);
            }
            finally
            {
                Wait.DisableWaitStatus();
                MessageBox.Show("Fichier exporter dans Mes Documents");
            }
        }

        /// <summary>
        /// Four-variable variant with a different task id and no last-export timestamp variable.
        /// Like LaunchTestExport, it queues the task and then runs it at once.
        /// </summary>
        internal void LaunchTestExport2(string harvestYear, string sirets, string subscriptionCode, string actionstatus)
        {
            Wait.EnableWaitStatus();

            try
            {
                TaskPVInstance taskPVInstance = new TaskPVInstance();
                taskPVInstance.TaskPV = new TaskPV();
                taskPVInstance.TaskPV.Id = Guid.Parse("4DC046F9-84F4-43E9-94B1-0CA4D2AB254B");

                taskPVInstance.TaskPVInstanceVariables = new List<TaskPVInstanceVariable>();
                TaskPVInstanceVariable taskPVInstanceVariable = new TaskPVInstanceVariable
                {
                    VariableId = Guid.Parse("5FC81BF0-ECFA-403D-9D91-A9390478FC63"),
                    Values = new List<string>
                            {
                                harvestYear
                            }
                };
                taskPVInstance.TaskPVInstanceVariables.Add(taskPVInstanceVariable);

                // Same semicolon splitting as in LaunchTestExport, with the same results for empty
                // and null input.
                taskPVInstanceVariable = new TaskPVInstanceVariable
                {
                    VariableId = Guid.Parse("1351695E-3D02-4521-B705-83923036BED8"),
                    Values = sirets.Split(';').ToList().ToList()
                };
                taskPVInstance.TaskPVInstanceVariables.Add(taskPVInstanceVariable);

                taskPVInstanceVariable = new TaskPVInstanceVariable
                {
                    VariableId = Guid.Parse("23168A3A-9CA6-4558-872F-DC08FF9103D8"),
                    Values = new List<string>
                            {
                                subscriptionCode
                            }
                };
                taskPVInstance.TaskPVInstanceVariables.Add(taskPVInstanceVariable);

                taskPVInstanceVariable = new TaskPVInstanceVariable
                {
                    VariableId = Guid.Parse("2F1A9995-20C6-443A-9961-97D9E359CEA8"),
                    Values = new List<string>
                            {
                                actionstatus
                            }
                };
                taskPVInstance.TaskPVInstanceVariables.Add(taskPVInstanceVariable);

                taskPVInstance.Id = Guid.NewGuid();

                var taskInQueueId = ServiceProviderHelper<ITaskPVManagerService>.Instance
                    .AddTaskInQueue(
                            PVContextManager.AuthenticatedUser.Domain.Id,
                            taskPVInstance,
                            string.Empty).Value;

                var result = TaskPVLauncherManager.ExecuteTaskPVInstance(
                    taskPVInstance.TaskPV.Id,
                    taskInQueueId,
                    Lanlavik.PV.Common.TaskPVExecutionKind.Regular);
                CheckBusinessResult(result);
            }
            finally
            {
                Wait.DisableWaitStatus();
                MessageBox.Show("Fichier exporter dans Mes Documents");
            }
        }

        /// <summary>
        /// Same task id and five variables as LaunchTestExport. It adds BO transport parameters
        /// with HTTP transport and both mail recipients, and only queues the task: the queue result
        /// is checked and nothing is executed.
        /// </summary>
        internal void LaunchTestExportTask(string harvestYear, string sirets, string subscriptionCode, string actionstatus, string lastExportTimeStamp)
        {
            Wait.EnableWaitStatus();

            try
            {
                TaskPVInstance taskPVInstance = new TaskPVInstance();
                taskPVInstance.TaskPV = new TaskPV();
                taskPVInstance.TaskPV.Id = Guid.Parse("04869C04-B38A-4FE0-9C63-E932512C2B01");

                taskPVInstance.TaskPVInstanceVariables = new List<TaskPVInstanceVariable>();
                TaskPVInstanceVariable taskPVInstanceVariable = new TaskPVInstanceVariable
                {
                    VariableId = Guid.Parse("5FC81BF0-ECFA-403D-9D91-A9390478FC63"),
                    Values = new List<string>
                            {
                                harvestYear
                            }
                };
                taskPVInstance.TaskPVInstanceVariables.Add(taskPVInstanceVariable);

                taskPVInstanceVariable = new TaskPVInstanceVariable
                {
                    VariableId = Guid.Parse("1351695E-3D02-4521-B705-83923036BED8"),
                    Values = sirets.Split(';').ToList().ToList()
                };
                taskPVInstance.TaskPVInstanceVariables.Add(taskPVInstanceVariable);

                taskPVInstanceVariable = new TaskPVInstanceVariable
                {
                    VariableId = Guid.Parse("23168A3A-9CA6-4558-872F-DC08FF9103D8"),
                    Values = new List<string>
                            {
                                subscriptionCode
                            }
                };
                taskPVInstance.TaskPVInstanceVariables.Add(taskPVInstanceVariable);

                taskPVInstanceVariable = new TaskPVInstanceVariable
                {
                    VariableId = Guid.Parse("2F1A9995-20C6-443A-9961-97D9E359CEA8"),
                    Values = new List<string>
                            {
                                actionstatus
                            }
                };
                taskPVInstance.TaskPVInstanceVariables.Add(taskPVInstanceVariable);

                taskPVInstanceVariable = new TaskPVInstanceVariable
                {
                    VariableId = Guid.Parse("2AD416F7-B4A7-42E8-913D-B21B6AD34781"),
                    Values = new List<string>
                            {
                                lastExportTimeStamp
                            }
                };
                taskPVInstance.TaskPVInstanceVariables.Add(taskPVInstanceVariable);

                taskPVInstance.Id = Guid.NewGuid();

                // Same JSON shape as in AddTaskInQueue, but with no flow attribute entry and a
                // different DomainId for the subscribers.
                taskPVInstance.TransportParameters = new TaskPVInstanceTransportParams
                {
                    Parameters = @"{
  ""ServiceId"": ""98bc797b-d336-4bb6-ac00-ca1730e1af91"",
  ""DataOrderId"": ""89a64a57-817f-44a1-3fa1-08d895d81ab9"",
  ""Subscribers"": [
    {
      ""DomainId"": 20,
      ""IdentificationCode"": ""40222626000022""
    },
    {
      ""DomainId"": 20,
      ""IdentificationCode"": ""40222626000022""
    }
  ]
}",
                    TaskPVInstanceParameterType = TaskPVInstanceParameterType.BO,
                    TransportKind = TransportKind.HTTP
                };

                // Unlike the import path, both the error-log and the success-log recipients are
                // filled.
                taskPVInstance.TransportMail = new TaskPVInstanceMailParams
                {
                    RecepientLogError = "test@mail.com",
                    RecepientLogSuccess = "test2@mail.com"
                };

                // The whole result is kept and checked here, rather than only its Value being
                // read.
                var result = ServiceProviderHelper<ITaskPVManagerService>.Instance
                    .AddTaskInQueue(
                            PVContextManager.AuthenticatedUser.Domain.Id,
                            taskPVInstance,
                            string.Empty);

                CheckBusinessResult(result);
            }
            finally
            {
                Wait.DisableWaitStatus();
                MessageBox.Show("La tâche a été ajouté à la file");
            }
        }

        /// <summary>
        /// Queue-only counterpart of LaunchTestExport2: the same four variables and task id, plus
        /// the HTTP transport and mail settings used by LaunchTestExportTask.
        /// </summary>
        internal void LaunchTestExportTask2(string harvestYear, string sirets, string subscriptionCode, string actionstatus)
        {
            Wait.EnableWaitStatus();

            try
            {
                TaskPVInstance taskPVInstance = new TaskPVInstance();
                taskPVInstance.TaskPV = new TaskPV();
                // The instance id is set before the variables here. Either order works as long as
                // it is set before queuing.
                taskPVInstance.Id = Guid.NewGuid();
                taskPVInstance.TaskPV.Id = Guid.Parse("4DC046F9-84F4-43E9-94B1-0CA4D2AB254B");

                taskPVInstance.TaskPVInstanceVariables = new List<TaskPVInstanceVariable>();
                TaskPVInstanceVariable taskPVInstanceVariable = new TaskPVInstanceVariable
                {
                    VariableId = Guid.Parse("5FC81BF0-ECFA-403D-9D91-A9390478FC63"),
                    Values = new List<string>
                            {
                                harvestYear
                            }
                };
                taskPVInstance.TaskPVInstanceVariables.Add(taskPVInstanceVariable);

                taskPVInstanceVariable = new TaskPVInstanceVariable
                {
                    VariableId = Guid.Parse("1351695E-3D02-4521-B705-83923036BED8"),
                    Values = sirets.Split(';').ToList().ToList()
                };
                taskPVInstance.TaskPVInstanceVariables.Add(taskPVInstanceVariable);

                taskPVInstanceVariable = new TaskPVInstanceVariable
                {
                    VariableId = Guid.Parse("23168A3A-9CA6-4558-872F-DC08FF9103D8"),
                    Values = new List<string>
                            {
                                subscriptionCode
                            }
                };
                taskPVInstance.TaskPVInstanceVariables.Add(taskPVInstanceVariable);

                taskPVInstanceVariable = new TaskPVInstanceVariable
                {
                    VariableId = Guid.Parse("2F1A9995-20C6-443A-9961-97D9E359CEA8"),
                    Values = new List<string>
                            {
                                actionstatus
                            }
                };
                taskPVInstance.TaskPVInstanceVariables.Add(taskPVInstanceVariable);

                taskPVInstance.TransportParameters = new TaskPVInstanceTransportParams
                {
                    Parameters = @"{
  ""ServiceId"": ""98bc797b-d336-4bb6-ac00-ca1730e1af91"",
  ""DataOrderId"": ""89a64a57-817f-44a1-3fa1-08d895d81ab9"",
  ""Subscribers"": [
    {
      ""DomainId"": 20,
      ""IdentificationCode"": ""40222626000022""
    },
    {
      ""DomainId"": 20,
      ""IdentificationCode"": ""40222626000022""
    }
  ]
}",
                    TaskPVInstanceParameterType = TaskPVInstanceParameterType.BO,
                    TransportKind = TransportKind.HTTP
                };

                taskPVInstance.TransportMail = new TaskPVInstanceMailParams
                {
                    RecepientLogError = "test@mail.com",
                    RecepientLogSuccess = "test2@mail.com"
                };

                var result = ServiceProviderHelper<ITaskPVManagerService>.Instance
                    .AddTaskInQueue(
                            PVContextManager.AuthenticatedUser.Domain.Id,
                            taskPVInstance,
                            string.Empty);

                CheckBusinessResult(result);
            }
            finally
            {
                Wait.DisableWaitStatus();
                MessageBox.Show("La tâche a été ajouté à la file");
            }
        }

        #endregion

        #region Events
        /// <summary>
        /// Filter for the launching-third drop-down: labels only and users with the exploitation
        /// role. InitializeLookup preloads the same lookup at the Short level instead.
        /// </summary>
        private void InputBOExportModule_Initialize1(object sender, InitializeLookupModuleEventArgs<LookupThirdUserFilter> e)
        {
            e.Params.LoadingLevel = LoadingLevel.LibelleOnly;
            e.Params.UserRoleKind = UserRoleKinds.Exploitation;
        }

        /// <summary>
        /// Clears any earlier business result of the module first. The planification required-field
        /// rules then run only for records whose IsAutoLaunch is true. For null or false, no extra
        /// rule is added to the validation.
        /// </summary>
        private void ExportParametersViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<ExportParameters, ExportParametersView> e)
        {
            ClearBusinessResult();

            if (e.EntityView.IsAutoLaunch.GetValueOrDefault())
            {
                var businessResult = BORule.CheckRequiredFieldsBOExportPlanification(e.EntityView.UpdatingEntity);
                e.BusinessResult.Merge(businessResult);
            }
        }

        /// <summary>
        /// Loads the current export's logs only when its list is null or empty. A failed load
        /// leaves the list unchanged, and a successful load of an empty list leaves it empty. In
        /// both cases the next time the property becomes visible sends another request.
        /// </summary>
        private void TaskPVLogsProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<IEParametersBaseView<ExportParameters>> e)
        {
            ExportParameters iEParameters = this.CurrentItem.Entity as ExportParameters;
            if (iEParameters.TaskPVLogs == null || iEParameters.TaskPVLogs.Count == 0)
            {
                // Logs are requested by the export record's Id.
                BusinessResult<List<TaskPVLog>> businessResult = ServiceProviderHelper<ITaskPVManagerService>
                    .Instance.LoadTaskPVLogs(
                              iEParameters.Id);

                if (businessResult.IsSuccess)
                {
                    iEParameters.TaskPVLogs = businessResult.Value;
                }
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Runs after the manager's save and sends the current entity to the BO export service as
        /// well, then reports the outcome. TransportKindId is nullable, so the != 0 test is also
        /// true for null. The second save is skipped only when the kind is exactly 0.
        /// </summary>
        private void Manager_SaveExecuted(object sender, Lanlavik.Windows.Data.ExecutedEventArgs e)
        {
            BusinessResult businessResult = new BusinessResult();
            if (this.CurrentItems.CurrentItem.IESettings.TransportKindId != 0) //transport non vide
            {
                businessResult = ServiceProviderHelper<IInputBOExportService>.Instance.Save(CurrentItems.CurrentItem.Entity);
                CheckBusinessResult(businessResult);
            }
        }

        /// <summary>
        /// Loads all export records that match the module's default filter. Lookup preloading runs
        /// only when at least one record comes back, and its violations are merged into the load
        /// result. A lookup failure therefore also keeps the records out of CurrentEntities. The
        /// first record becomes current only when CheckBusinessResult accepts the merged result.
        /// </summary>
        public void LoadData()
        {
            IEFilter iEParametersFilter = new IEFilter();
            iEParametersFilter.DefaultFilterSettings = DefaultFilter;
            var businessResult = ServiceProviderHelper<IInputBOExportService>.Instance.Load(iEParametersFilter);
            if (businessResult.Value != null && businessResult.Value.Any())
            {
                BusinessResult lookupResult = InitializeLookup(businessResult.Value);
                businessResult.Merge(lookupResult);
            }

            if (businessResult.HasViolations() == false && businessResult.Value != null)
            {
                CurrentEntities.LoadFrom(businessResult.Value);
            }

            if (this.CheckBusinessResult(businessResult))
            {
                this.MoveCurrentToPosition(0);
            }
        }

        /// <summary>
        /// Initialisation du lookup 
        /// </summary>
        /// <param name="importParametersCollection"> Liste des imports</param>
        private BusinessResult InitializeLookup(List<ExportParameters> importParametersCollection)
        {
            // Preloads the three lookups the list displays: the formats of the loaded records,
            // their launching thirds, and the FTP and SFTP transport kinds. The returned entities
            // are not kept here. Only the business results of the three calls are merged and
            // handed back to LoadData.
            var lookupBusinessResult = new BusinessResult();

            // A set keeps one copy of each format id: two records with format 5 produce a single
            // entry.
            var formatIdsToLoad = new HashSet<int>();
            formatIdsToLoad.UnionWith(importParametersCollection.Select(importParameters => importParameters.FormatId));

            var lookupIEFormatFilter = new LookupIEFormatFilter { IdsToLoad = formatIdsToLoad };
            InstanceFor<Lanlavik.PV.Core.Import.LookupIEFormatDataProvider>(Lanlavik.PV.Core.Import.LookupIEFormatDataProvider.ContextDescription)
                .GetEntities(lookupIEFormatFilter, out BusinessResult formatLookupResult);

            lookupBusinessResult.Merge(formatLookupResult);

            // Records without a launching third are skipped, and the set removes duplicates. The
            // Contains test only repeats what HashSet already ensures. Every record's IESettings
            // must be non-null for this query.
            var thirdIdsToLoad = new HashSet<Guid>();
            thirdIdsToLoad.UnionWith(
                    importParametersCollection
                        .Where(importParameters => importParameters.IESettings.LaunchingThirdId.HasValue && !thirdIdsToLoad.Contains(importParameters.IESettings.LaunchingThirdId.Value))
                        .Select(importParameters => importParameters.IESettings.LaunchingThirdId.Value));

            var lookupThirdUserFilter = new LookupThirdUserFilter { IdsToLoad = thirdIdsToLoad, UserRoleKind = UserRoleKinds.Exploitation, LoadingLevel = LoadingLevel.Short };

            InstanceFor<LookupThirdUserDataProvider>(LookupThirdUserDataProvider.Description)
                .GetEntities(lookupThirdUserFilter, out BusinessResult thirdLookupResult);

            lookupBusinessResult.Merge(thirdLookupResult);

            // Same FTP and SFTP keys as the drop-down filter in WizardExportModule_Initialize, so
            // the preloaded kinds match the ones the user can pick.
            var transportKindsIdToLoad = new HashSet<int>() { (int)TransportKind.FTP, (int)TransportKind.SFTP };
            var lookupTransportKindFilter = new LookupTransportKindFilter { LoadingLevel = LoadingLevel.Short, SelectedKeys = transportKindsIdToLoad };

            InstanceFor<LookupTransportKindDataProvider>(LookupTransportKindDataProvider.ContextDescription)
                .GetEntities(lookupTransportKindFilter, out BusinessResult transportLookupResult);

            lookupBusinessResult.Merge(transportLookupResult);

            return lookupBusinessResult;
        }

        /// <summary>
        /// Static handler for the transport-kind drop-down. It sets the Short loading level and
        /// restricts the selected keys to FTP and SFTP.
        /// </summary>
        private static void WizardExportModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupTransportKindFilter> e)
        {
            e.Params.LoadingLevel = LoadingLevel.Short;
            e.Params.SelectedKeys = new HashSet<int>() { (int)TransportKind.FTP, (int)TransportKind.SFTP };
        }
        #endregion


        /// <summary>
        /// Prints the error-log report for the log selected in the current export's TaskPVLogs
        /// list. A log must be selected, because its Id is read before anything else. The report
        /// document is found by its REP_Export code and run as a task through
        /// TaskPVLauncherManager.
        /// </summary>
        private static void ReportButtonCommandProperty_Execute(object sender,
            ViewCommandExecutedEventArgs<InputBOExportModule> e)
        {
            BusinessResult businessResult;
            DocumentParametersBase documentParametersBase = new DocumentParametersBase();
            // One concept entry, keyed by ExportLogError in the dictionary below, with a single
            // selected id and no sort columns.
            SelectedConceptParameters selParams = new SelectedConceptParameters()
            {
                ReportConceptKind = ReportConceptKinds.ExportLogError,
                SelectedIds = new List<Guid>() { (e.EntityView.CurrentItem as ExportParametersView).TaskPVLogs.CurrentItem.Id },
                SortedColumns = null
            };

            documentParametersBase.SelectedConceptDictionary = new Dictionary<ReportConceptKinds, SelectedConceptParameters>();
            documentParametersBase.SelectedConceptDictionary.Add(ReportConceptKinds.ExportLogError, selParams);
            documentParametersBase.DataContext = null;

            UniqueFieldsParameters uniqueFieldsParameters = new UniqueFieldsParameters();


            // An edit in progress is cancelled before printing, after the log id has already been
            // read.
            if (e.EntityView.EditState == EditState.Edition)
                e.EntityView.CancelEdit();

            uniqueFieldsParameters.PageNumberDisplayed = (short)1;

            string exportName = "";
            exportName = (e.EntityView.CurrentItem as ExportParametersView).Name;
            uniqueFieldsParameters.ExportName = exportName;

            // Passing /R:SetSystemDateTime on the command line turns on the report's
            // SetSystemDateTime flag. Only an exact, case-sensitive match counts.
            String[] commandLineArgs = System.Environment.GetCommandLineArgs();
            if (commandLineArgs != null)
            {
                foreach (string argument in commandLineArgs)
                {
                    if (argument == "/R:SetSystemDateTime")
                    {
                        uniqueFieldsParameters.SetSystemDateTime = (short)1;
                    }
                }
            }
            // The version text keeps only the major and minor numbers joined by a dot; build and
            // revision are dropped.
            var applicationVersion = Lanlavik.Progiciel.Windows.Application.Current.ApplicationVersion;
            uniqueFieldsParameters.ApplicationVersion = (applicationVersion.Major).ToString(CultureInfo.CurrentCulture) + "."
                + (applicationVersion.Minor).ToString(CultureInfo.CurrentCulture);

            documentParametersBase.UniqueFieldsParameters = uniqueFieldsParameters;

            var printingParameters = new PrintingTaskPVParameters();

            // Resolves the report's document key from its code. If this lookup has violations,
            // nothing is printed and the method ends without a message.
            Guid reportExportId = e.EntityView.InstanceFor<PV.Core.Printing.LookupDocumentDataProvider>(PV.Core.Printing.LookupDocumentDataProvider.ContextDescription)
                .CodeToKey(EnumHelperPV.StringValueOf(DocumentCodes.REP_Export), out businessResult);

            if (!businessResult.HasViolations())
            {
                // The document is fetched by key to read its name for the printing parameters.
                var r = e.EntityView.InstanceFor<PV.Core.Printing.LookupDocumentDataProvider>(PV.Core.Printing.LookupDocumentDataProvider.ContextDescription).GetEntity(reportExportId);
                string documentName = r.Name;
                documentParametersBase.DocumentIds = new List<Guid>(new Guid[] { reportExportId });

                printingParameters.DocumentParameters = documentParametersBase;
                printingParameters.TaskPVId = reportExportId;
                printingParameters.DocumentName = documentName;
                printingParameters.PrintingKind = PrintingKinds.Printing;
                printingParameters.DocumentKind = DocumentKinds.Result;

                // The document key also serves as the id of the task that is executed.
                businessResult = TaskPVLauncherManager.ExecuteTaskPV(printingParameters.TaskPVId, printingParameters);
            }

        }

        /// <summary>
        /// Tests the connection with the IESettings entity being edited. HTTP, a null kind and any
        /// other value do nothing.
        /// </summary>
        private static void TestConnectionCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputBOExportModule> e)
        {
            var iEParameters = e.EntityView.CurrentItems.CurrentItem.IESettings.UpdatingEntity;
            switch (e.EntityView.CurrentItems.CurrentItem.IESettings.TransportKindId)
            {
                case (int)TransportKind.FTP:
                    FTPTransport.TestConnection(iEParameters);
                    break;
                case (int)TransportKind.SFTP:
                    SFTPTransport.TestConnection(iEParameters);
                    break;
                case (int)TransportKind.HTTP:
                default:
                    break;
            }
        }
        #region LaunchExport
        /// <summary>
        /// Enabled only when exactly one record is selected, a current record exists, and its
        /// IsAutoLaunch is not explicitly false. A null IsAutoLaunch still allows the launch,
        /// unlike BOPlanificationRightType, which treats null as false.
        /// </summary>
        private static void LaunchExportCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputBOExportModule> e)
        {
            e.CanExecute = true;
            if (e.EntityView.CurrentItems.SelectedItems.Count != 1 || e.EntityView.CurrentItems.CurrentItem == null
                || (e.EntityView.CurrentItems.CurrentItem.IsAutoLaunch.HasValue && !e.EntityView.CurrentItems.CurrentItem.IsAutoLaunch.Value))
            {
                e.CanExecute = false;
            }
        }

        /// <summary>
        /// Saves the current record and, only if that save passes CheckBusinessResult, asks the
        /// service to launch the export. When the first validation fails, nothing is saved or
        /// launched.
        /// </summary>
        private static void LaunchExportCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputBOExportModule> e)
        {
            BusinessResult businessResult = new BusinessResult();

            if (e.EntityView.CurrentItems.CurrentItem.Validate(CultureInfo.CurrentCulture))
            {
                businessResult.Merge(ServiceProviderHelper<IInputBOExportService>.Instance.Save(e.EntityView.CurrentItems.CurrentItem.Entity));
                if (e.EntityView.CheckBusinessResult(businessResult))
                {
                    var resLaunchBO = ServiceProviderHelper<IInputBOExportService>.Instance.LaunchExport(e.EntityView.CurrentItems.CurrentItem.Entity);
                    businessResult.Merge(resLaunchBO);
                }
            }
            // Validation runs a second time to decide whether any message is shown; if it fails,
            // no box appears. On failure, only the first violation's message is displayed.
            if (e.EntityView.CurrentItems.CurrentItem.Validate(CultureInfo.CurrentCulture))
            {
                if (businessResult.IsSuccess)
                {
                    DialogBox.ShowInformation("Core.Import.Message.TaskHasBeenLaunched", System.Windows.MessageBoxButton.OK);
                }
                else
                {
                    // Relies on at least one violation being present whenever IsSuccess is false.
                    DialogBox.ShowInformation(businessResult.Violations.ToList()[0].Message, System.Windows.MessageBoxButton.OK);
                }
            }
        }
        #endregion
    }
}
