namespace Lanlavik.PV.Core.List.Unit.InputUnit
{
    /// <summary>
    /// The form of the unit view (<see cref="UnitView"/>): the base the unit's input form derives from.
    /// </summary>
    public class UnitViewForm : Lanlavik.Progiciel.Windows.UIForm
    {
    }
}
