/*
 * Code-behind for a form whose Module property reads and writes the base InternalModule, typed as
 * SelectedActionPrintingModule. Each constructor creates that module from a format state and a
 * right type for the ending-date override.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.PV.Common;

using Lanlavik.PV.Common.Printing;

namespace Lanlavik.PV.Core.Printing
{
    /// <summary>
    /// Interaction logic for SelectedActionPrintingForm.xaml
    /// </summary>
    public partial class SelectedActionPrintingForm : Lanlavik.Progiciel.Windows.UIForm
    {
        #region Public properties

        /// <summary>
        /// The getter casts InternalModule, so it expects a SelectedActionPrintingModule to have
        /// been stored there.
        /// </summary>
        public new SelectedActionPrintingModule Module
        {
            get { return (SelectedActionPrintingModule)base.InternalModule; }
            set { base.InternalModule = value; }
        }
        #endregion

        /// <summary>
        /// The parameterless constructor passes a null format state and RightType.None.
        /// </summary>
        public SelectedActionPrintingForm()
            : this(null, Lanlavik.Rights.RightType.None)
        {
        }

        public SelectedActionPrintingForm(Lanlavik.Data.FormatState.MainFormatState mainFormatState, Lanlavik.Rights.RightType endingDateOverrideRightType)
        {
            InitializeComponent();
            this.Module = new SelectedActionPrintingModule( mainFormatState, endingDateOverrideRightType);
        }
    }
}
