// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Treatment.TreatmentReport: the report of a long
// treatment (who ran it, where, when, its state and its comments).
using System;

namespace Lanlavik.Progiciel.Data.Treatment
{
    public class TreatmentReport
    {
        public Guid Id { get; set; }

        public int DomainId { get; set; }

        public TreatmentType TreatmentType { get; set; }

        public TreatmentState TreatmentState { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        public string Title { get; set; }

        public string ComputerName { get; set; }

        public string UserCode { get; set; }

        public string VersionApplication { get; set; }

        /// <summary>The comment lines (stored as a text column).</summary>
        public char[] Comment { get; set; }

        /// <summary>What the report is grouped under (the id of the task type it reports on).</summary>
        public string Grouping { get; set; }
    }
}
