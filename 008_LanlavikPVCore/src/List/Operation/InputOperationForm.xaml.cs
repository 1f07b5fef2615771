/*
 * Builds a form that creates an InputOperationModule as soon as it is constructed and stores it in
 * both inherited module slots. Its data is loaded with PVContextManager's default filter settings,
 * and the form turns off default scrolling.
 */
using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.Windows.Controls;


namespace Lanlavik.PV.Core.List.Operation
{
    /// <summary>
    /// Logique d'interaction pour InputOperationForm.xaml
    /// </summary>
    public partial class InputOperationForm : Lanlavik.PV.Core.UIEntityForm.UIEntityForm
    {

        #region Constructors

        private void InitializeModule()
        {
            Module = new InputOperationModule();
        }

        public InputOperationModule Module
        {
            // The cast throws InvalidCastException if InternalModule holds anything other than an
            // InputOperationModule.
            get { return (InputOperationModule)InternalModule; }
            set
            {
                InternalPVModule = value;
                InternalModule = value;
            }
        }

        public InputOperationForm()
        {
            InitializeComponent();
            InitializeModule();
        }

        #endregion

        #region UIEntityForm

        public override bool IsScrollableDefault
        {
            get { return false; }
        }

        protected override bool LoadData()
        {
            // It always reports success, whatever the module's load did.
            Module.LoadData(PVContextManager.DefaultFilterSettings);
            return true;
        }

        #endregion
    }
}
