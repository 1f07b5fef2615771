namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the ActionGoodPractice iteration, set by the reporting request before the print.
    /// </summary>
    public class ActionGoodPracticeIterationParameters : IterationParametersBase
    {
    }
}
