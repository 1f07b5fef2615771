using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Parameters of a print as the client sends them: the documents to print, what was selected of each concept,
    /// the default filter (harvest year, farms), the grouping, the values printed once per document, and the
    /// context of a print resumed after a stop.
    /// </summary>
    public class DocumentParametersBase
    {
        /// <summary>
        /// Documents to print, in order.
        /// </summary>
        public List<Guid> DocumentIds { get; set; }

        /// <summary>
        /// Selection of each concept (plots, actions, farms...).
        /// </summary>
        public Dictionary<ReportConceptKinds, SelectedConceptParameters> SelectedConceptDictionary { get; set; } = new Dictionary<ReportConceptKinds, SelectedConceptParameters>();

        /// <summary>
        /// Selection of each concept for each id of the grouping concept, when the client split it itself.
        /// </summary>
        public Dictionary<Guid, Dictionary<ReportConceptKinds, SelectedConceptParameters>> SelectedConceptDictionaryByGroupingId { get; set; }

        /// <summary>
        /// Harvest year, farms, farm groups and companies the print is filtered on.
        /// </summary>
        public DefaultFilterSettings DefaultFilterSettings { get; set; }

        /// <summary>
        /// 1 when the documents are printed once per id of the grouping concept.
        /// </summary>
        public short IsGrouped { get; set; }

        /// <summary>
        /// Concept the print is grouped by.
        /// </summary>
        public ReportConceptKinds GroupingConcept { get; set; }

        /// <summary>
        /// True when the selection comes from the farms of the default filter and not from a list of the client.
        /// </summary>
        public bool IsFarmsFilter { get; set; }

        /// <summary>
        /// 1 to print every form of a multi-form document in landscape.
        /// </summary>
        public short IsMultiFormLandscapeForced { get; set; }

        /// <summary>
        /// Level (domain, third, user) the printing settings of the documents are read at.
        /// </summary>
        public PVContextLevel PrintingSettingContextLevel { get; set; }

        /// <summary>
        /// Values printed once per document (user, rights, units, selection totals...).
        /// </summary>
        public UniqueFieldsParameters UniqueFieldsParameters { get; set; }

        /// <summary>
        /// Context handed back by the engine when the previous step stopped; null on a first step.
        /// </summary>
        public ReportDataContextBase DataContext { get; set; }

        /// <summary>
        /// Parameters of a kind of document the client adds (the map parameters of a map print).
        /// </summary>
        public object AdditionalParameters { get; set; }

        /// <summary>
        /// Statuses of the actions printed; null for the statuses the document chooses.
        /// </summary>
        public List<int> ActionStatusIds { get; set; }

        /// <summary>
        /// Harvest year following the one printed, for the documents that look ahead.
        /// </summary>
        public Guid NextHarvestYearId { get; set; }

        /// <summary>
        /// Date the economic documents are computed up to; null for the date of their settings.
        /// </summary>
        public DateTime? EconomicEndingDate { get; set; }

        /// <summary>
        /// Task logs printed by the task report.
        /// </summary>
        public List<Guid> TaskPVLogIds { get; set; }
    }
}
