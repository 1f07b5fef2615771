namespace Lanlavik.PV.Core.Parcels.Plot {


    public partial class InputPlotService : Lanlavik.ServiceModel.ServiceBase, IInputPlotService
    {
    }
}
