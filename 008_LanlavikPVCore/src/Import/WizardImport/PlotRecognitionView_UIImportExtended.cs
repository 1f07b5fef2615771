using System;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Import;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Import.WizardImport
{
    /// <summary>
    /// Vue de l'entité 'PlotRecognition' permettant l’accès et la modification de ses données.
    /// </summary>
    public partial class PlotRecognitionView
    {
        static PlotRecognitionView()
        {
            // Attached once, so State follows every later PlotId change of the view concerned,
            // including ones made through the static property.
            PlotIdProperty.Changed += (sender, e) => e.EntityView.PlotIdProperty_Changed(sender, e);
        }

        /// <summary>
        /// Code à lancer lors du changement de la propriété PlotId.
        /// </summary>
        private void PlotIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotRecognition, PlotRecognitionView, Nullable<Guid>> e)
        {
            // Null and empty GUID both count as no matched plot.
            if (GuidHelper.IsNullOrEmpty(e.CurrentValue))
            {
                // Non reconnu
                this.BeginEdit();
                State = RecognitionState.NotRecognized;
            }
            else if (e.CurrentValue == new Guid(EnumHelperPV.StringValueOf(RecoImported.NewPlot)))
            {
                // Autoconstruit
                this.BeginEdit();
                this.State = RecognitionState.AutomaticallyBuild;
            }
            else
            {
                // Reconnu
                this.BeginEdit();
                // Any other non-empty GUID is treated as a recognised existing plot.
                this.State = RecognitionState.Recognized;
            }
        }
    }
}
