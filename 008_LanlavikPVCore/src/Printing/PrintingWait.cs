using Lanlavik.PV.Engine.Printing;

namespace Lanlavik.PV.Core.Printing
{
    /// <summary>
    /// The wait shown while a document is printed: a hundred steps, moved on as the reporting service tells where the
    /// print stands (the document, report and grouping entity being printed), and taken to the end once the document is
    /// complete.
    /// </summary>
    public class PrintingWait : Lanlavik.Wait
    {
        /// <summary>
        /// The steps of the wait: the print is shown in hundredths.
        /// </summary>
        public const int StepCount = 100;

        /// <summary>
        /// Moves the wait to the share of the print done: the documents before the current one, the share of its
        /// reports done, and within the current report the share of its grouping entities done. The wait never moves
        /// back.
        /// </summary>
        public void PrintingProgress(PrintingContextData printingContextData)
        {
            if (printingContextData == null)
            {
                return;
            }

            int documentCount = printingContextData.DocumentIds?.Count ?? 0;
            if (documentCount == 0)
            {
                return;
            }
            int reportCount = printingContextData.ReportIds?.Count ?? 0;
            int groupingCount = printingContextData.GroupingConceptIds?.Count ?? 0;

            double reportShare = groupingCount == 0 ? 0d : (double)printingContextData.GroupingConceptIdx / groupingCount;
            double documentShare = reportCount == 0 ? 0d : (printingContextData.ReportIdx + reportShare) / reportCount;
            double done = (printingContextData.DocumentIdx + documentShare) / documentCount;

            int position = (int)(done * StepCount);
            if (position > StepCount)
            {
                position = StepCount;
            }
            if (position > Position)
            {
                Position = position;
            }
        }

        /// <summary>
        /// Takes the wait to its last step (the document is complete).
        /// </summary>
        public void ProgressTo100()
        {
            Position = StepCount;
        }
    }
}
