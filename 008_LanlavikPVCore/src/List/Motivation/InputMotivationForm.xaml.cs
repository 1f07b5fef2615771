/*
 * Hosts the motivation input screen. The constructor builds the XAML content and then installs an
 * InputMotivationModule, and the base form's LoadData hook hands all loading over to that module.
 */
using System.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.List.Motivation;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.List.Motivation
{
    public partial class InputMotivationForm : UIEntityForm.UIEntityForm
    {     
        /// <summary>
        /// Returns true whenever it returns. Any problems are reported by the module's own LoadData
        /// through ThrowBusinessResult.
        /// </summary>
        protected override bool LoadData()           
        {
            Module.LoadData();             
            return true; 
        }

        public InputMotivationForm()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the module is created once the XAML content
            // exists.
            InitializeModule();
        }

        private void InitializeModule()
        {
            Module = new InputMotivationModule();
        }

        public new InputMotivationModule Module
        {
            get { return (InputMotivationModule)InternalModule; }
            // Both base slots receive the same instance, so the cast in the getter and any base
            // use of InternalPVModule refer to one module.
            set { InternalPVModule = value; InternalModule = value; }
        }
    }
}
