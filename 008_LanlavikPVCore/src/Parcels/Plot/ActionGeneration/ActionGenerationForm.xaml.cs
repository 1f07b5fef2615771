using System;
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Parcels.Plot.ActionGeneration
{
    /// <summary>
    /// The content of the action generation dialog of the plot screen: shows the <see cref="ActionGenerationModule"/> it is
    /// given as data context, in a modal form.
    /// </summary>
    public partial class ActionGenerationForm : UIControl, IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ActionGenerationForm" /> class.
        /// </summary>
        public ActionGenerationForm()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Lets go of the module shown once the dialog is closed.
        /// </summary>
        public void Dispose()
        {
            DataContext = null;
        }
    }
}
