// Stand-in for Lanlavik.Reporting.Data.Behaviors.Request.FieldData (in the namespace of the request behaviours, as the
// map printing behaviour and the reporting service both name it): the value the application gives a report field printed once (a unique field).
using Lanlavik.Reporting.Data.ReportDescription;

namespace Lanlavik.Reporting.Data.Behaviors.Request
{
    public class FieldData
    {
        public FieldData(Field field)
        {
            Field = field;
        }

        public Field Field { get; }

        /// <summary>Value set by the application; null when it knows no such field.</summary>
        public object Value { get; set; }
    }
}
