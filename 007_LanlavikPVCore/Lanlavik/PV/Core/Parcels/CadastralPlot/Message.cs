namespace Lanlavik.PV.Core.Parcels.CadastralPlot
{
    /// <summary>Keys of the cadastral-plot messages the services name as members (the resource files are not in the first
    /// commit): each key is the resource's name, as the cadastral-plot messages written as text are named.</summary>
    public static class Message
    {
        public const string FarmGroupIncoherence = "Core.Parcels.CadastralPlot.Message.FarmGroupIncoherence";
    }
}
