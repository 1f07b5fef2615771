/*
 * Confirmation form whose label is rebuilt from a resource string and the farm name each time Farm
 * changes. Its xHandleSna control is shown only when SpeToolHelper reports that SNA subtraction is
 * available. The choice is held in the HandleSna dependency property.
 */
namespace Lanlavik.PV.Core.Map.Spreading
{
    using System.Globalization;
    using System.Windows;
    using Lanlavik.PV.Common.Third.Farm;
    using Lanlavik.Progiciel.Windows;

    public partial class ConfirmUpdatePlotSpeForm : UIForm
    {
        private LookupFarm _farm;

        /// <summary>
        /// HandleSna is false until set.
        /// </summary>
        public static readonly DependencyProperty HandleSnaProperty = DependencyProperty.Register("HandleSna", typeof(bool), typeof(ConfirmUpdatePlotSpeForm), new PropertyMetadata(false));

        public LookupFarm Farm
        {
            get
            {
                return this._farm;
            }

            set
            {
                // Assigning the same farm again skips the label refresh.
                if (this._farm == value)
                {
                    return;
                }

                this._farm = value;
                this.UpdateLabel();
            }
        }

        public bool HandleSna
        {
            get
            {
                return (bool)this.GetValue(HandleSnaProperty);
            }

            set
            {
                this.SetValue(HandleSnaProperty, value);
            }
        }

        public ConfirmUpdatePlotSpeForm()
        {
            this.InitializeComponent();
            // Visibility is decided once, at construction.
            this.xHandleSna.Visibility = SpeToolHelper.IsSubstractSnaAvailable() ? Visibility.Visible : Visibility.Collapsed;
            // This runs before any Farm is set, so the label first shows an empty farm name.
            this.UpdateLabel();
        }

        private void UpdateLabel()
        {
            this.xLabel.Text = string.Format(
                CultureInfo.CurrentCulture,
                ApplicationResources.Instance.GetString("Core.Map.Spreading.ConfirmUpdatePlotSpeForm.Label"),
                this.Farm != null ? this.Farm.Name : string.Empty);
        }
    }
}
