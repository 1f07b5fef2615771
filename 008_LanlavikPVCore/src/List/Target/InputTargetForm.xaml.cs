/*
 * Sets up a target input form. The constructor builds the XAML content, then creates an
 * InputTargetModule, and LoadData hands data loading to that module. On first load, the form
 * clears the Deactivate navigator button whenever the rights check for function "13" does not
 * report rights type none.
 */
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Common;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.List.Target;
using System;
using System.Windows;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.List.Target
{
	/// <summary>
	/// WPF window call by InputTarget buildingBlock.
	///	Input Target entity. 
	/// </summary>
	public partial class InputTargetForm : UIEntityForm.UIEntityForm
	{
        #region Initialization

        private void InitializeModule()
        {
            Module = new InputTargetModule();
        }

        public InputTargetModule Module
        {
            get { return (InputTargetModule)InternalModule; }
            // Both base slots get the same instance, so the getter's cast of InternalModule
            // matches InternalPVModule.
            set { InternalPVModule = value; this.InternalModule = value; }
        }
        #endregion Initialization

        #region Constructors
        public InputTargetForm()
		{
			this.InitializeComponent();
			this.InitializeModule();
            Loaded += InputTargetForm_Loaded;
		}
        #endregion Constructors

        #region Events handler 
        private void InputTargetForm_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first means the rights check runs on the first Loaded event only.
            Loaded -= InputTargetForm_Loaded;

            if (!Common.Right.FunctionManagerClientHelper.
                IsRightTypeNone(Lanlavik.Windows.Rights.FunctionManager.Instance, 
                "13"))
            {
                // The bitwise mask clears only the Deactivate flag and keeps every other button.
                Navigator.Buttons = Navigator.Buttons & ~NavigatorButtons.Deactivate;
            }
        }
        #endregion Events handler
        #region inherited methods

        protected override bool LoadData()
        {
            Module.LoadData();
            // Always reports success, whatever the module did.
            return true;
        }

        #endregion
    }
}
