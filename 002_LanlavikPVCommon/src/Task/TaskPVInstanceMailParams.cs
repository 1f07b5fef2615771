namespace Lanlavik.PV.Common.Task
{
    /// <summary>Who gets the report of a task run: semicolon-separated recipient lists and an extra body text.</summary>
    public class TaskPVInstanceMailParams
    {
        public string RecepientLogError { get; set; }

        public string RecepientLogSuccess { get; set; }

        public string TextComplementBody { get; set; }
    }
}
