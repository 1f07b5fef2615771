/*
 * Supplies the Effectif_animaux_effluents report iteration with effluent rows for the livestock
 * record under the cursor of the enclosing livestock iteration. At the start of a cycle,
 * InitCycleWithParameters reads IDT_EFFECTIF from that parent's current record.
 * InitCycleFromAverageLivestockId then turns it into the fertilizer ids linked to it in
 * PV.AverageLivestock_Fertilizer and keeps them in CycleIds. NeedIterationData builds a filter
 * from those ids, or from SelectedIds when set, plus the same livestock id, and loads the data
 * source. Other iteration names are forwarded to NeedOtherIteration, and caught exceptions go to
 * IterationExceptionHandler.Analyze.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;

using Microsoft.Data.SqlClient;

using PV.Engine.Entities.Printing.DalFilters;


namespace Lanlavik.PV.Engine.Printing.IterationRequests
{

    /// <summary>
    /// Iteration - Effluents.
    /// </summary>
    public class AverageLivestockEffluentIterationRequest : IterationRequestBase
    {

        /// <summary>
        /// Name
        /// </summary>
        public override string Name { get { return StaticName; } }


        /// <summary>
        /// StaticName
        /// </summary>
        public static string StaticName { get { return "Effectif_animaux_effluents"; } }


        /// <summary>
        /// Méthode appelée par l'itération pour requêter les données qu'elle contient.
        /// </summary>
        /// <param name="sender">Iteration</param>
        /// <param name="e">NeedIterationDataEventArgs</param>
        /// <returns>Valeur indiquant si des données ont été trouvées</returns>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            // Only the iteration carrying this request's name is served here; the else branch
            // forwards every other name.
            if (e.Iteration.Name == this.Name)
            {
                try
                {
                    AverageLivestockEffluentPrintingFilter filter;

                    BusinessResult result = new BusinessResult();
                    List<SortedColumn> sortedColumns = null;

                    List<Guid> rowIds = new List<Guid>();

                    // Stays Guid.Empty when no enclosing livestock iteration is found, so the
                    // filter then carries an empty livestock id.
                    Guid averageLivestockId = Guid.Empty;

                    #region Recherche de l'effectif animaux parent

                    Iteration parentIter = GetParentIterationInTree(AverageLivestockIterationRequest.StaticName, e.Iteration);
                    if (parentIter != null)
                    {
                        // A DBNull or non-Guid value in IDT_EFFECTIF makes this cast throw, and
                        // the exception lands in the catch below.
                        averageLivestockId = (Guid)parentIter.CurrentDataRecord["IDT_EFFECTIF"];
                    }

                    #endregion

                    // SelectedIds take priority over CycleIds; when both are null or empty the
                    // filter gets an empty id list.
                    if (this.SelectedIds != null && this.SelectedIds.Count > 0)
                    {
                        rowIds = this.SelectedIds;
                    }
                    else if (this.CycleIds != null && this.CycleIds.Count > 0)
                    {
                        rowIds = this.CycleIds;
                    }

                    filter = new AverageLivestockEffluentPrintingFilter
                    {
                        FertilizerIds = rowIds,
                        AverageLivestock = averageLivestockId
                    };

                    // The loaded result becomes the iteration's data source, and GetOrderBy builds
                    // the order clause from the iteration's SortDescriptions with no predefined
                    // sorted columns.
                    e.DataSource = new DataAccessDalService().LoadAverageLivestockEffluent(filter, GetOrderBy(e.Iteration.SortDescriptions, sortedColumns, this), null, result);
                }
                catch (Exception exc)
                {
                    IterationExceptionHandler iterationExceptionHandler = new IterationExceptionHandler();
                    iterationExceptionHandler.Analyze(exc, this, null);
                }
            }
            else
            {
                NeedOtherIteration(this.Name, sender, e);
            }
            // Returns true in both branches, whether or not data was found or an error was
            // handled.
            return true;
        }

        /// <summary>
        /// Initialise l'id de cycle, à partir des identifiants trouvés
        /// </summary>
        /// <param name="averageLivestockId">averageLivestockId</param>
        /// <returns>NbRows</returns>
        public int InitCycleFromAverageLivestockId(Guid? averageLivestockId)
        {
            // La sélection d'opérations sur la carte résultante n'est plus supportée
            SelectedIds = null;

            // Filled from the query below; it stays empty if the query fails or matches nothing.
            List<Guid> ids = new List<Guid>();

            try
            {
                
                var connectProvider = Connect;

                string cmdText = @"SELECT
                                        PV.AverageLivestock_Fertilizer.FertilizerId AS FertilizerId
                                    FROM
                                        PV.AverageLivestock_Fertilizer
                                    WHERE
                                        PV.AverageLivestock_Fertilizer.AverageLivestockId = @AverageLivestockId
                                        AND
                                        PV.AverageLivestock_Fertilizer.DomainId = @DomainId ; ";
             
                SqlCommand cmdMatrix = connectProvider.CreateSqlCommand(cmdText);

                // Parameters are cleared before both are added, so the command carries exactly
                // @DomainId and @AverageLivestockId.
                cmdMatrix.Parameters.Clear();
                cmdMatrix.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmdMatrix.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@AverageLivestockId", averageLivestockId));

                using (SqlDataReader resultSetReader = cmdMatrix.ExecuteReader(CommandBehavior.Default))
                {
                    while (resultSetReader.Read())
                    {
                        // Each link row yields one FertilizerId, added in the order the reader
                        // returns them.
                        ids.Add(SqlQueryService.GetGuidFromDataReader(resultSetReader, "FertilizerId"));
                    }
                    resultSetReader.Close();
                }
            }
            catch (Exception e)
            {
                IterationExceptionHandler iterationExceptionHandler = new IterationExceptionHandler();
                iterationExceptionHandler.Analyze(e, this, null);
            }

            // CycleIds is replaced only when at least one id was found; with zero rows it keeps
            // its earlier value, while SelectedIds has already been cleared.
            if (ids.Count > 0)
            {
                CycleIds = ids;
            }

            // The count goes back to the caller; 0 covers both no match and a handled failure.
            return ids.Count;
        }
        /// <summary>
        /// Appelé au début d'un cycle.
        /// Initialise le cycle à partir des parametres de l'itération comme la date de début,
        /// la campagne, ...
        /// </summary>
        /// <param name="iteration">Itération Effectif_animaux_effluents</param>
        /// <param name="idForDataContext">IDT d'une itération en lecture seule</param>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;

            // Initialisation du cycle d'itération. 
            Iteration parentIter = GetParentIterationInTree(AverageLivestockIterationRequest.StaticName, iteration);
            if (parentIter != null)
            {
                // The livestock id becomes idForDataContext and then drives the fertilizer lookup;
                // with no parent livestock iteration, idForDataContext stays null and the cycle
                // ids are left untouched.
                idForDataContext = (Guid)parentIter.CurrentDataRecord["IDT_EFFECTIF"];

                this.InitCycleFromAverageLivestockId(idForDataContext);
            }
        }
    }
}
