// Stand-in for Lanlavik.Reporting.Data.ReportDescription.Field: a data field a report reads from an iteration.
namespace Lanlavik.Reporting.Data.ReportDescription
{
    public class Field
    {
        public Field(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        /// <summary>What the field holds.</summary>
        public Lanlavik.Reporting.ReportDescription.FieldType FieldType { get; set; }
    }
}
