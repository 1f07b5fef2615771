/*
 * Sets up the mobile device business report dialog. Each constructor builds the XAML visual tree
 * first and then creates the read-only report module. The module is reached through the Module
 * property, which is a typed view of InternalModule.
 */
using Lanlavik.PV.Common.Report;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

namespace Lanlavik.PV.Core.Mobility
{
    public partial class DeviceBusinessReportInfoForm : Lanlavik.Progiciel.Windows.UIForm
    {
        private void InitializeModule(List<BusinessLog> businessLogs, Boolean isTechnicalReport)
        {
            Module = new DeviceBusinessReportInfoModule(businessLogs, isTechnicalReport);
        }

        /// <summary>
        /// The getter casts InternalModule to DeviceBusinessReportInfoModule. If another module
        /// type were stored there, the cast would throw InvalidCastException.
        /// </summary>
        public DeviceBusinessReportInfoModule Module
        {
            get { return (DeviceBusinessReportInfoModule)InternalModule; }
            set { InternalModule = value; }
        }

        public void InitializeForm()
        {
            InitializeComponent();
            DefaultDialogHostButton = Lanlavik.Windows.Host.DialogHostButton.Ok;
        }

        public DeviceBusinessReportInfoForm(List<BusinessLog> businessLogs, Boolean isTechnicalReport)
        {
            InitializeForm();
            InitializeModule(businessLogs, isTechnicalReport);
        }

        public DeviceBusinessReportInfoForm(BusinessLog businessLog, Boolean isTechnicalReport)
        {
            InitializeForm();
            // The single log is wrapped in a one-element list, so both constructors build the
            // module the same way.
            InitializeModule(new List<BusinessLog> { businessLog }, isTechnicalReport);
        }
    }
}
