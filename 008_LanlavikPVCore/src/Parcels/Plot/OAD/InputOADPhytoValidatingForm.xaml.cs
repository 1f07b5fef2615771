/*
 * A WPF form bound to its module that, once loaded, opens the farm lookup automatically when the
 * module's farm right is input.
 */
using System.Windows;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Rights;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.PV.Core.Parcels.Plot.OAD
{
    public partial class InputOADPhytoValidatingForm : UIForm
    {
        public InputOADPhytoValidatingModule Module
        {
            // The explicit cast throws if InternalModule holds another type; the constructor sets
            // it.
            get { return (InputOADPhytoValidatingModule) InternalModule; }
        }

        public InputOADPhytoValidatingForm(InputOADPhytoValidatingModule module)
        {
            InitializeComponent();
            InternalModule = module;
            // Waiting for Loaded means the lookup opens once the form is shown, not during
            // construction.
            Loaded += InputOADPhytoValidatingForm_Loaded;
        }

        private void InputOADPhytoValidatingForm_Loaded(object sender, RoutedEventArgs e)
        {
            // With any other farm right, or no xLookupFarm element, the form opens without the
            // lookup.
            if (xLookupFarm != null && Module.FarmRightType == RightType.input)
            {
                Lookup.ShowLookupCommand.Execute(xLookupFarm);
            }
        }
    }
}
