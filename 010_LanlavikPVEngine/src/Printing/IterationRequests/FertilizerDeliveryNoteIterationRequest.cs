/*
 * Lists fertilizer delivery notes for the delivery-note report iteration and maps its sortable
 * columns to aliases. InitCycleWithParameters reads the farm group id from the current record of
 * the enclosing FarmIterationRequest iteration. InitCycleFromFarmIteration then queries the note
 * ids of the domain, narrowed by farm group and by either harvest year or delivery dates,
 * depending on the period kind, and stores them in CycleIds. NeedIterationData takes SelectedIds
 * from the iteration parameters, prefers them over the cycle ids, and loads the notes with the
 * parameters' sorted columns. AliasFromColumnName translates seven known column names and defers
 * any other name to the base class.
 */
using System;
using System.Collections.Generic;

using System.Data.Common;
using Microsoft.Data.SqlClient;

using Lanlavik.Reporting.Data;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;

using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.IterationParameters;


namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    public class FertilizerDeliveryNoteIterationRequest : IterationRequestBase
    {
        /// <summary>
        /// Nom de l'itération
        /// </summary>
        public override string Name
        {
            get { return StaticName; }
        }

        public static string StaticName
        {
            get { return "Bordereau_livraison_effluents"; }
        }
        public override void InitCycleWithParameters(Lanlavik.Reporting.Data.ReportDescription.Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            Iteration parentIteration = null;
            Guid? farmGroupId = null;
            
                parentIteration = GetParentIterationInTree(FarmIterationRequest.StaticName, iteration);

                // Both the parent iteration and its current record must exist. Otherwise the cycle
                // ids are left as they were.
                if (parentIteration != null && parentIteration.CurrentDataRecord != null)
                {
                    // The as-cast yields null when the column holds no Guid, and a null group id
                    // drops the farm group condition.
                    farmGroupId = parentIteration.CurrentDataRecord["EXPLOIT_IDT_GROUPE_EXPLOITATION"] as Guid?;

                    InitCycleFromFarmIteration(farmGroupId, ((FertilizerDeliveryNoteIterationParameters)IterationParameters).HarvestYearId);
                }
          
        }

        /// <summary>
        /// Returns the number of notes found. With 0, CycleIds keeps its previous value, although
        /// SelectedIds is cleared.
        /// </summary>
        public int InitCycleFromFarmIteration(Guid? farmGroupId, Guid? harvestYearId)
        {
            SelectedIds = null;

            var fertilizerDeliveryNoteIds = new List<Guid>();
            SqlCommand command;
            // These defaults apply when IterationParameters is null. With both dates null, no
            // delivery-date range can be added.
            int periodKindId = 0;
            DateTime? startingDate = null;
            DateTime? endingDate = null;

            if (IterationParameters != null)
            {
                periodKindId = ((FertilizerDeliveryNoteIterationParameters)IterationParameters).PeriodKindId;
                startingDate = ((FertilizerDeliveryNoteIterationParameters)IterationParameters).StartingDate;
                endingDate = ((FertilizerDeliveryNoteIterationParameters)IterationParameters).EndingDate;
            }

            try
            {
                // The SQL is assembled from optional clauses. FarmGroupId is added when the group
                // id is non-empty. HarvestYearId is added when the year id is non-empty and the
                // period kind is not Printing. A DeliveryDate range is added when the period kind
                // is Printing and both dates are set. For example, Printing with only a starting
                // date adds neither the year clause nor the date clause, so every note of the
                // domain and farm group matches.
                command = Connect.CreateSqlCommand(
                                    @"SELECT 
                                            FertilizerDeliveryNote.Id
                                        FROM
	                                        PV.FertilizerDeliveryNote AS FertilizerDeliveryNote
                                        WHERE
	                                        FertilizerDeliveryNote.DomainId = @DomainId " +
                                    (farmGroupId.HasValue && !farmGroupId.Equals(Guid.Empty) ?
                                    @"   AND
	                                        FertilizerDeliveryNote.FarmGroupId = @FarmGroupId "
                                    : "") +
                                    (harvestYearId.HasValue && !harvestYearId.Equals(Guid.Empty) && periodKindId != (int)Common.FertilizerDeliveryNotePeriodIndication.Printing
                                    ? @"   AND
	                                        FertilizerDeliveryNote.HarvestYearId = @HarvestYearId "
                                    : "") +
                                    ((periodKindId == (int)Common.FertilizerDeliveryNotePeriodIndication.Printing) && startingDate.HasValue && endingDate.HasValue ?
                                    @"   AND
	                                        FertilizerDeliveryNote.DeliveryDate >= @StartingDate
                                        AND
	                                        FertilizerDeliveryNote.DeliveryDate <= @EndingDate "
                                    : "") +
                                    @" ; "
                                    );
                // Each parameter is added under exactly the same condition as its clause, so the
                // command carries precisely the parameters its SQL text references.
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                if (farmGroupId.HasValue && !farmGroupId.Equals(Guid.Empty))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farmGroupId.Value));
                }
                if (harvestYearId.HasValue && !harvestYearId.Equals(Guid.Empty) && periodKindId != (int)Common.FertilizerDeliveryNotePeriodIndication.Printing)
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId.Value));
                }
                if ((periodKindId == (int)Common.FertilizerDeliveryNotePeriodIndication.Printing) && startingDate.HasValue && endingDate.HasValue)
                {
                    // Both bounds are inclusive. The ending date is used as given, without the
                    // 23:59:59 extension applied in the farm labor synthetic report.
                    command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", startingDate));
                    command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", endingDate));
                }

                using (SqlDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        fertilizerDeliveryNoteIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "Id"));
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is reported, and the method continues with whatever ids were read
                // before it.
                new IterationExceptionHandler().Analyze(ex, this, null);
            }

            if (fertilizerDeliveryNoteIds.Count > 0)
            {
                CycleIds = fertilizerDeliveryNoteIds;
            }

            return fertilizerDeliveryNoteIds.Count;
        }
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name.Equals(Name))
            {
                try
                {
                    global::Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNoteFilter filter;
                    Data.BusinessResult result = new Data.BusinessResult();
                    List<Data.FormatState.SortedColumn> sortedColumns = null;
                    List<Guid> fertilizerDeliveryNoteIds = new List<Guid>();

                    if (IterationParameters != null)
                    {
                        // These sorted columns are passed to GetOrderBy alongside the iteration's
                        // sort descriptions.
                        sortedColumns = ((FertilizerDeliveryNoteIterationParameters)IterationParameters).SortedColumns;
                    }

                    // SelectedIds is overwritten from the parameters on every call, so the
                    // selection cleared by InitCycleFromFarmIteration does not carry over. When
                    // the parameters provide no ids, CycleIds is used instead.
                    SelectedIds = IterationParameters.SelectedIds;

                    if (SelectedIds != null && SelectedIds.Count > 0)
                    {
                        fertilizerDeliveryNoteIds = SelectedIds;
                    }
                    else if (CycleIds != null && CycleIds.Count > 0)
                    {
                        fertilizerDeliveryNoteIds = CycleIds;
                    }

                    filter = new global::Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNoteFilter()
                    {
                        FertilizerDeliveryNoteIds = fertilizerDeliveryNoteIds
                    };

                    // Called on the type rather than on an instance, unlike the ferti plot loads.
                    e.DataSource = DataAccessDalService.LoadFertilizerDeliveryNote(filter, GetOrderBy(e.Iteration.SortDescriptions, sortedColumns, this), null, result);
                }
                catch (Exception ex)
                {
                    new IterationExceptionHandler().Analyze(ex, this, null);
                }
            }
            else
            {
                NeedOtherIteration(Name, sender, e);
            }
            return true;
        }
        /// <summary>
        /// Maps a report column name to its alias. For example, xFertilizerDeliveryNoteDate gives
        /// DATE_LIVRAISON. Comparison is exact and case-sensitive, and any unlisted name goes to
        /// the base implementation.
        /// </summary>
        public override string AliasFromColumnName(string columnName)
        {
            if (columnName == "xFertilizerDeliveryNoteDate")
            {
                return "DATE_LIVRAISON";
            }
            else if (columnName == "xFertilizerDeliveryNoteCode")
            {
                return "CODE";
            }
            else if (columnName == "xFertilizerDeliveryNoteProducer")
            {
                return "PRODUCTEUR_NOM";
            }
            else if (columnName == "xFertilizerDeliveryNoteReceiver")
            {
                return "RECEVEUR_NOM";
            }
            else if (columnName == "xFertilizerDeliveryNoteFertilizer")
            {
                return "EFFLUENT_NOM";
            }
            else if (columnName == "xFertilizerDeliveryNoteUnit")
            {
                return "EFFLUENT_UNITE";
            }
            else if (columnName == "xFertilizerDeliveryNoteFertilizerQuantity")
            {
                return "QUANTITE_TOTALE_EPANDUE";
            }
            else
            {
                return base.AliasFromColumnName(columnName);
            }
        }
    }
}
