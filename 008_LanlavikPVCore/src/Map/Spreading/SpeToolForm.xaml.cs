/*
 * Code-behind for the SPE tool form. The constructor resolves the SpeToolModule from the object
 * provider and copies the distance unit and format into it. Once the form is loaded, the farm,
 * field count and settings kind set from XAML are passed to Module.Load.
 */
using Lanlavik.IC.Core;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.Progiciel.Windows;
using System.Windows;
using System.Windows.Markup;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// Logique d'interaction pour SpeToolForm.xaml
    /// </summary>
    public partial class SpeToolForm : UIForm
    {

        /// <summary>
        /// Gets the module as SpeToolModule
        /// </summary>
        public SpeToolModule Module
        {

            get
            {
                // Casts whatever InternalModule holds, so it must stay a SpeToolModule.
                return (SpeToolModule)base.InternalModule;
            }
            private set
            {
                base.InternalModule = value;
            }
        }

        /* XAML Arguments */
        public Common.Third.Farm.LookupFarm Farm { get; set; }
        public int FieldCount { get; set; }
        public SPESettingsKind SpeSettingsKind { get; set; }
        
        public SpeToolForm(Lanlavik.ComponentModel.IObjectProvider objectProvider, IDistanceProvider distanceProvider)
        {
            Module = objectProvider.InstanceFor<SpeToolModule>(SpeToolModule.Description);           
            Module.DistanceLookupUnit = distanceProvider.DistanceLookupUnit;
            Module.DistanceFormat = distanceProvider.DistanceFormat;

            InitializeComponent();
                      
            // Load waits for the Loaded event because the XAML argument properties are set after
            // the constructor runs; Farm must be set by then.
            this.Loaded += new RoutedEventHandler(SpeToolForm_Loaded);
        }

        /* --- Handlers --- */
        private void SpeToolForm_Loaded(object sender, RoutedEventArgs e)
        {
            Module.Load(this.SpeSettingsKind, Farm.Id, Farm.Name, FieldCount);
        }
    }
}
