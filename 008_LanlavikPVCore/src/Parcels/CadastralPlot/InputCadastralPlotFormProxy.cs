namespace Lanlavik.PV.Core.Parcels.CadastralPlot
{
    using Lanlavik.Progiciel.Windows;
    using Lanlavik.Windows;

    /// <summary>The entry point of the screen <see cref="InputCadastralPlotForm"/>: makes the form, keeps it while it is open.</summary>
    public class InputCadastralPlotFormProxy : UIFormProxy<InputCadastralPlotFormProxy>
    {
        protected override UIForm CreateInstance()
        {
            return new InputCadastralPlotForm();
        }
    }
}
