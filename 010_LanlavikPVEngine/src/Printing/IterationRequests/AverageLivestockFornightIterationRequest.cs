/*
 * Feeds the Effectif_animaux_details_quinzaine report iteration with fortnight detail rows for the
 * livestock records of the farm under the enclosing farm iteration's cursor.
 * InitCycleWithParameters takes EXPLOIT_IDT from that farm record and the harvest year from the
 * iteration parameters. InitCycleFromFarmId then stores in CycleIds the ids of the matching
 * PV.AverageLivestock rows. NeedIterationData passes those ids, or SelectedIds when set, to
 * LoadAverageLivestockFortnight to build the iteration's data source. Other iteration names are
 * forwarded to NeedOtherIteration, and caught exceptions go to IterationExceptionHandler.Analyze.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Lanlavik.Data;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;

using PRINT = Lanlavik.PV.Engine.Printing;

using Microsoft.Data.SqlClient;


namespace Lanlavik.PV.Engine.Printing.IterationRequests
{

    /// <summary>
    /// Iteration - Détail au quinzaine.
    /// </summary>
    public class AverageLivestockFornightIterationRequest : IterationRequestBase
    {

        /// <summary>
        /// Name
        /// </summary>
        public override string Name { get { return StaticName; } }


        /// <summary>
        /// StaticName
        /// </summary>
        public static string StaticName { get { return "Effectif_animaux_details_quinzaine"; } }

        /// <summary>
        /// Appelé au début d'un cycle.
        /// Initialise le cycle à partir des parametres de l'itération comme la date de début,
        /// la campagne, ...
        /// </summary>
        /// <param name="iteration">Itération Effectif_animaux_details_quinzaine</param>
        /// <param name="idForDataContext">IDT d'une itération en lecture seule</param>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            // Without a parent farm iteration the out value stays null and CycleIds is left as it
            // was.
            idForDataContext = null;

            // Initialisation du cycle d'itération. 
            Iteration parentFarm = GetParentIterationInTree(FarmIterationRequest.StaticName, iteration);

            if (parentFarm != null)
            {
                // EXPLOIT_IDT is cast straight to Guid, so a DBNull value throws here.
                idForDataContext = (Guid)parentFarm.CurrentDataRecord["EXPLOIT_IDT"];
                // IterationParameters must be an AverageLivestockFornightIterationParameters for
                // this cast to succeed, and the call sits outside any try block.
                this.InitCycleFromFarmId(idForDataContext, ((AverageLivestockFornightIterationParameters)IterationParameters).HarvestYearId);
            }
        }

        /// <summary>
        /// Initialise l'id de cycle, à partir des identifiants d'effectifs animaux trouvés
        /// </summary>
        /// <param name="farmId">farmId</param>
        /// <param name="harvestYearId">harvestYearId</param>
        /// <returns>NbRows</returns>
        public int InitCycleFromFarmId(Guid? farmId, Guid? harvestYearId)
        {
            // La sélection d'opérations sur la carte résultante n'est plus supportée
            SelectedIds = null;

            List<Guid> ids = new List<Guid>();
            try
            {
                var connectProvider = Connect;

                // The inner join keeps only livestock records with at least one
                // PV.FortnightMeadowPresence row, and GROUP BY returns each such id once however
                // many fortnight rows it has; domain, farm and harvest year must all match.
                string cmdText = @"SELECT
                                        PV.AverageLivestock.Id AS AverageLivestockId
                                    FROM
                                        PV.AverageLivestock
                                        INNER JOIN PV.FortnightMeadowPresence ON (PV.AverageLivestock.DomainId = PV.FortnightMeadowPresence.DomainId AND PV.AverageLivestock.Id = PV.FortnightMeadowPresence.AverageLivestockId)
                                    WHERE
                                        PV.AverageLivestock.FarmId = @FarmId
                                        AND
                                        PV.AverageLivestock.HarvestYearId = @HarvestYearId
                                        AND
                                        PV.AverageLivestock.DomainId = @DomainId 
                                    GROUP BY PV.AverageLivestock.Id ; ";

                SqlCommand cmdMatrix = connectProvider.CreateSqlCommand(cmdText);

                cmdMatrix.Parameters.Clear();
                cmdMatrix.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmdMatrix.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmId", farmId));
                cmdMatrix.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@HarvestYearId", harvestYearId));


                // The using block disposes the reader once every id has been read.
                using (SqlDataReader resultSetReader = cmdMatrix.ExecuteReader(CommandBehavior.Default))
                {
                    while (resultSetReader.Read())
                    {
                        ids.Add(SqlQueryService.GetGuidFromDataReader(resultSetReader, "AverageLivestockId"));
                    }
                }
            }
            catch (Exception e)
            {
                IterationExceptionHandler iterationExceptionHandler = new IterationExceptionHandler();
                iterationExceptionHandler.Analyze(e, this, null);
            }

            // CycleIds changes only when the query found ids; zero rows or a handled failure leave
            // the previous list in place, though SelectedIds is already null.
            if (ids.Count > 0)
            {
                CycleIds = ids;
            }

            // Returns the number of livestock ids found, which is 0 on no match or on a handled
            // error.
            return ids.Count;
        }

        /// <summary>
        /// Méthode appelée par l'itération pour requêter les données qu'elle contient.
        /// </summary>
        /// <param name="sender">Iteration</param>
        /// <param name="e">NeedIterationDataEventArgs</param>
        /// <returns>Valeur indiquant si des données ont été trouvées</returns>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == this.Name)
            {
                try
                {
                    PRINT.DalFilters.AverageLivestockFornightPrintingFilter filter;

                    BusinessResult result = new BusinessResult();
                    List<Guid> avId = new List<Guid>();

                    // SelectedIds wins over CycleIds; if both are null or empty, the filter gets
                    // an empty id list.
                    if (this.SelectedIds != null && this.SelectedIds.Count > 0)
                    {
                        avId = this.SelectedIds;
                    }
                    else if (this.CycleIds != null && this.CycleIds.Count > 0)
                    {
                        avId = this.CycleIds;
                    }

                    filter = new PRINT.DalFilters.AverageLivestockFornightPrintingFilter
                    {
                        AverageLivestockIds = avId
                    };

                    // The filter is the only criterion and no sort order is passed, so rows come
                    // in the order LoadAverageLivestockFortnight gives them.
                    e.DataSource = DataAccessDalService.LoadAverageLivestockFortnight(filter, null, result);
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
            // Both branches end here with true, regardless of how many rows were loaded.
            return true;
        }
    }
}
