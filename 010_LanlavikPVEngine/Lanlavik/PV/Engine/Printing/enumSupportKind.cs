using Lanlavik.PV.Common.Action.Support;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>Support kinds as the operation kind print names them: the plot.</summary>
    public enum enumSupportKind
    {
        Plot = SupportKinds.Parcelle
    }
}
