/*
 * Resolves reference ids for a batch of fertilizer data sets within one data access session. Each
 * set is passed in turn to the DAL service over the shared connection, and non-null results are
 * collected. Each per-item result is merged into the batch result, the loop stops at the first
 * failure, and the session is marked complete only when every item succeeded.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Supply.Fertilizer;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Supply.Fertilizer
{
    /// <summary>
    /// This class implements the FertilizerDataSet rules
    /// </summary>
    public static class FertilizerDataSetRuleService
    {
        /// <summary>
        /// Searches for reference ids from a FertilizerDataSet collection.
        /// </summary>
        /// <param name="fertilizerDataSets">The FertilizerDataSet collection.</param>
        /// <returns>business result.</returns>
        public static BusinessResult<List<RecognizeIds>> Recognize(IEnumerable<FertilizerDataSet> fertilizerDataSets)
        {
            // Value starts as an empty list, so an empty input still yields a successful result
            // holding an empty list.
            BusinessResult<List<RecognizeIds>> businessResult = new BusinessResult<List<RecognizeIds>>()
            {
                Value = new List<RecognizeIds>()
            };

            // All items share this one session and its connection, and the session is handed the
            // batch result.
            using (DataAccessSession<SqlDataExceptionHandler<FertilizerDataSet>> dataAccessSession =
                   new DataAccessSession<SqlDataExceptionHandler<FertilizerDataSet>>(null, businessResult))
            {
                foreach (FertilizerDataSet fertilizerDataSet in fertilizerDataSets)
                {
                    BusinessResult<RecognizeIds> businessResultFertilizerReferenceRow = FertilizerDataSetDalService.Recognize(fertilizerDataSet, dataAccessSession.Connection);
                    businessResult.Merge(businessResultFertilizerReferenceRow);

                    if (!businessResult.IsSuccess)
                    {
                        // Returning here leaves the using block without calling Complete, so a
                        // failure partway through the batch leaves the session uncompleted.
                        return businessResult;
                    }

                    // Items whose lookup returns no value are skipped, so the returned list can be
                    // shorter than the input.
                    if (businessResultFertilizerReferenceRow.Value != null)
                    {
                        businessResult.Value.Add(businessResultFertilizerReferenceRow.Value);
                    }
                }

                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            return businessResult;
        }
    }
}
