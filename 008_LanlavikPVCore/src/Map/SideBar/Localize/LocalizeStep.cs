/*
 * Steps of the sidebar localize process: undefined, stopped, selecting, localizing.
 */
namespace Lanlavik.PV.Core.Map.SideBar.Localize
{
    public enum LocalizeStep
    {
        Undefined,
        Stop,
        Selecting,
        Localizing,
    }
}
