namespace Lanlavik.PV.Common.Control
{
    /// <summary>
    /// The product's tool bar split button: the framework's button running its command, with a drop-down list of further
    /// actions.
    /// </summary>
    public class ToolBarSplitButtonAction : Lanlavik.Windows.Input.ToolBarSplitButtonAction
    {
    }
}
