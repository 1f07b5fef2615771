namespace Lanlavik.PV.Common.Printing
{
    /// <summary>
    /// The printings of actions the action print screens offer (by date, work plan, work sheet). The numbers are chosen (the first commit gives none): the names in alphabetical order
    /// from 1.
    /// </summary>
    public enum ActionPrintings
    {
        ActionByDatePrinting = 1,
        WorkPlanPrinting = 2,
        WorkSheetPrinting = 3
    }
}
