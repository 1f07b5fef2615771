/*
 * Supplies the spreadings of one fertilizer delivery note to the nested spreading iteration.
 * InitCycleWithParameters reads the note id from the IDT column of the current record in the
 * enclosing FertilizerDeliveryNoteIterationRequest iteration and uses it as the data-context id.
 * InitCycleFromFertilizerDeliveryNoteId then queries that note's spreading ids into CycleIds.
 * NeedIterationData turns the selected ids or the cycle ids into a
 * FertilizerDeliveryNoteManuringsFilter and loads the rows through DataAccessDalService.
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


namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    public class FertilizerDeliveryNoteManuringIterationRequest : IterationRequestBase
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
            get { return "Bordereau_livraison_effluents_Epandages"; }
        }
        public override void InitCycleWithParameters(Lanlavik.Reporting.Data.ReportDescription.Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;

                var fertilizerDeliveryNoteIteration = GetParentIterationInTree(FertilizerDeliveryNoteIterationRequest.StaticName, iteration);

                if (fertilizerDeliveryNoteIteration != null)
                {
                    // The cast requires a non-null Guid in IDT. That note id is both the
                    // data-context id and the key for the cycle query.
                    idForDataContext = (Guid)fertilizerDeliveryNoteIteration.CurrentDataRecord["IDT"];

                    InitCycleFromFertilizerDeliveryNoteId(idForDataContext);
                }
         
        }

        /// <summary>
        /// Returns the number of spreadings found. A null or empty note id skips the query and
        /// returns 0. A zero count leaves CycleIds as it was, while SelectedIds is still cleared.
        /// </summary>
        public int InitCycleFromFertilizerDeliveryNoteId(Guid? fertilizerDeliveryNoteId)
        {
            SelectedIds = null;

            var manuringIds = new List<Guid>();

            if (fertilizerDeliveryNoteId.HasValue && !fertilizerDeliveryNoteId.Equals(Guid.Empty))
            {
                try
                {
                    // Spreadings are joined to their note on both domain and note id, so only rows
                    // of the caller's domain belonging to that one note are returned. No DISTINCT
                    // is applied.
                    var command = Connect.CreateSqlCommand(
                                        @"SELECT 
                                            PV.FertilizerDeliveryNote_Spreading.Id AS IDT
                                        FROM
	                                        PV.FertilizerDeliveryNote
	                                        INNER JOIN PV.FertilizerDeliveryNote_Spreading ON (PV.FertilizerDeliveryNote.DomainId = PV.FertilizerDeliveryNote_Spreading.DomainId AND PV.FertilizerDeliveryNote.Id = PV.FertilizerDeliveryNote_Spreading.FertilizerDeliveryNoteId)
                                        WHERE
	                                        PV.FertilizerDeliveryNote.DomainId = @DomainId	                                        
	                                        AND
	                                        PV.FertilizerDeliveryNote.Id = @FertilizerDeliveryNoteId "
                              );
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertilizerDeliveryNoteId", fertilizerDeliveryNoteId.Value));

                    using (SqlDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.Default))
                    {
                        while (reader.Read())
                        {
                            manuringIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "IDT"));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure is reported through IterationExceptionHandler, and any ids already
                    // read still become the cycle.
                    new IterationExceptionHandler().Analyze(ex, this, null);
                }
            }

            if (manuringIds.Count > 0)
            {
                CycleIds = manuringIds;
            }

            return manuringIds.Count;
        }
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name.Equals(Name))
            {
                try
                {
                    global::Lanlavik.PV.Engine.Printing.DalFilters.FertilizerDeliveryNoteManuringsFilter filter;
                    Data.BusinessResult result = new Data.BusinessResult();
                    List<Guid> manuringIds = new List<Guid>();
                    // No sorted columns are supplied, so GetOrderBy receives only the iteration's
                    // sort descriptions.
                    List<Data.FormatState.SortedColumn> sortedColumns = null;

                    // Selected ids take priority over cycle ids. With neither, ManuringIds is an
                    // empty list.
                    if (SelectedIds != null && SelectedIds.Count > 0)
                    {
                        manuringIds = SelectedIds;
                    }
                    else if (CycleIds != null && CycleIds.Count > 0)
                    {
                        manuringIds = CycleIds;
                    }

                    filter = new global::Lanlavik.PV.Engine.Printing.DalFilters.FertilizerDeliveryNoteManuringsFilter()
                    {
                        ManuringIds = manuringIds
                    };

                    e.DataSource = DataAccessDalService.LoadFertilizerDeliveryNoteManurings(filter, GetOrderBy(e.Iteration.SortDescriptions, sortedColumns, this), null, result);
                }
                catch (Exception ex)
                {
                    new IterationExceptionHandler().Analyze(ex, this, null);
                }
            }
            else
            {
                // Requests for other iterations are forwarded, with this iteration's name.
                NeedOtherIteration(Name, sender, e);
            }
            return true;
        }
    }
}
