using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing.Methanation;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using System;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Fertilizing.Methanation
{
    /// <summary>
    /// Interaction logic for InputPERMethanationForm.xaml
    /// </summary>
    public partial class InputPERMethanationForm : Lanlavik.PV.Core.UIEntityForm.UIEntityForm
    {
        #region Properties

        private void InitializeModule()
        {
            Module = new InputPERMethanationModule();
        }

        /// <summary>
        /// Gets or sets the Module
        /// </summary>
        public InputPERMethanationModule Module
        {
            // The setter stores the same instance in both base slots, so the cast here holds as
            // long as Module is only assigned through this property.
            get { return (InputPERMethanationModule)InternalModule; }
            set
            {
                InternalPVModule = value;
                InternalModule = value;
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="InputPERMethanationForm"/> class.
        /// </summary>
        public InputPERMethanationForm()
        {
            InitializeComponent();

            InitializeModule();

            // Subscribed after InitializeComponent, because the list control must exist before the
            // handler can be attached.
            xInputPERMethanationList.PreviousDataValueCopying += PreviousDataValueCopying;
        }

        /// <summary>
        /// Previous Values Copying function
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PreviousDataValueCopying(object sender, PreviousDataValueCopyingEventArgs e)
        {
            DataGridColumn lCurrentCol = e.CurrentColumn;
            string lColBindingPath = DataGridColumnHelper.GetBindingPath(lCurrentCol);

            if (lColBindingPath.Equals("OFAGMethanationKindId"))
            {
                // Copying the previous row's value into the kind column would give the new row a
                // kind already in use, so the copy is suppressed for that column only.
                e.Handled = true;
            }
        }

        #endregion Constructors

        /// <summary>
        /// Load module data
        /// </summary>
        protected override bool LoadData()
        {
            Module.LoadData();

            return true;
        }
    }
}
