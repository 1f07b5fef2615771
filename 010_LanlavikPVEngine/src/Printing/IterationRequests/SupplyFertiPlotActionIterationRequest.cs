using System;
using System.Collections.Generic;
using System.Globalization;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Engine.DataAccess;
using PV.Engine.Entities.Printing.IterationParameters;
using Lanlavik.Reporting.Data.Behaviors;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Printing;
using PV.Engine.Entities.Printing.DalFilters;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    /// <summary>
    /// Classe représentant la requête de base
    /// permettant de sélectionner les approvisionnements
    /// associés aux actions de fertilisation parcelle culturale
    /// </summary>
    public class SupplyFertiPlotActionIterationRequest : IterationRequestBase
    {
        #region IIterationRequest Membres

        /// <summary>
        /// Nom de la requête
        /// </summary>
        public override string Name
        {
            // The report engine matches iterations by this name, so it must stay equal to
            // StaticName.
            get { return SupplyFertiPlotActionIterationRequest.StaticName; }
        }

        /// <summary>
        /// Nom de la requête
        /// </summary>
        public static string StaticName
        {
            // Parent-lookup code finds this iteration by this exact string, so renaming it breaks
            // the lookup.
            get { return "Appros_parcelle_fumure"; }
        }

        /// <summary>
        /// Récupération du DataProvider pour l'itération
        /// </summary>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            // Iterations with another name go to NeedOtherIteration, and the method returns true
            // either way.
            if (e.Iteration.Name == this.Name)
            {
                try
                {
                    SupplyFertiPlotActionPrintingFilter filter;
                    BusinessResult sqlMessages = new BusinessResult();

                    List<Guid> supplyIds = new List<Guid>();
                    List<SortedColumn> sortedColumns = null;

                    // Ids the user picked explicitly take precedence over the cycle computed by
                    // InitCycleFromFarmId; if both are empty, the filter gets an empty list.
                    if (this.SelectedIds != null
                        && this.SelectedIds.Count > 0)
                    {
                        supplyIds = this.SelectedIds;
                    }
                    else if (this.CycleIds != null
                        && this.CycleIds.Count > 0)
                    {
                        supplyIds = this.CycleIds;
                    }

                    // Only the harvest year and the supply ids reach the DAL here; plot selection
                    // and planned status were applied earlier, when the cycle was built.
                    filter
                        = new SupplyFertiPlotActionPrintingFilter()
                        {
                            HarvestId = (this.IterationParameters as SupplyFertiPlotActionIterationParameters).HarvestYearId,
                            SupplyIds = supplyIds
                        };

                    // sortedColumns is null, so the order comes only from the iteration's sort
                    // descriptions.
                    e.DataSource = (new DataAccessDalService()).LoadSupplyFertiPlotAction(filter, IterationRequestBase.GetOrderBy(e.Iteration.SortDescriptions, sortedColumns, this), null, sqlMessages);
                }
                catch (Exception ex)
                {
                    // Failures are passed to the handler instead of thrown, so DataSource can stay
                    // unset while the method still returns true.
                    IterationExceptionHandler iterationExceptionHandler = new IterationExceptionHandler();
                    iterationExceptionHandler.Analyze(ex, this);
                }
            }
            else
            {
                this.NeedOtherIteration(this.Name, sender, e);
            }
            return true;
        }
        #endregion

        #region methods

        /// <summary>
        /// Méthode permettant d'initialiser le cycle
        /// des actions à partir des paramètres sélectionnés
        /// dans l'interface
        /// </summary>
        /// <param name="iteration">Iteration en cours de traitement</param>
        /// <param name="idForDataContext">Id pour récupérer le contexte data</param>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            // Stays null when no farm iteration is found above this one, and the cycle is then
            // left as it was.
            idForDataContext = null;

            // Calcul du cycle à partir des données récupérées pour l'itération
            // parent de type exploitation agricole
            Iteration searchIteration = IterationRequestBase.GetParentIterationInTree(FarmIterationRequest.StaticName, iteration);
            if (searchIteration != null)
            {
                // The cast throws if the parent record has no EXPLOIT_IDT value or it is DBNull.
                idForDataContext = (Guid)searchIteration.CurrentDataRecord["EXPLOIT_IDT"];
                this.InitCycleFromFarmId(idForDataContext);
            }
        }

        /// <summary>
        /// Méthode permettant d'initialiser le cycle
        /// pour le calcul du Liste des actions parcelle culturale à partir d'une exploitation agricole
        /// </summary>
        /// <param name="farmId">Identifiant techinque de l'exploitation agricole</param>
        /// <returns>Nombre de ligne dans le cycle</returns>
        public int InitCycleFromFarmId(Guid? farmId)
        {
            // Taken from the parameters without a null check; if IterationParameters is not
            // SupplyFertiPlotActionIterationParameters, the "as" cast gives null and the next
            // access throws.
            List<Guid> selectedPlotIds = null;
            // On vide le cycle sinon c'est les ids du cycle qui servent dans la requete
            this.SelectedIds = null;

            // Liste des identifiants techniques des actions retournées par la requête
            List<Guid> supplyIds = new List<Guid>();

            // Initialisation des paramètres du cycle
            selectedPlotIds = (this.IterationParameters as SupplyFertiPlotActionIterationParameters).SelectedPlotIds;

            // The connection belongs to the base class and is not disposed here.
            Connect dbConnection = this.Connect;
            try
            {
                // Only planned actions on plots that have a FertiPlot row and are among the
                // selected plots are kept. The plot filter in the WHERE clause turns the outer
                // joins into inner ones, so an empty or null plot list returns no rows.
                string commandText
                = "SELECT DISTINCT \r\n" +
                                    "PV.ActionSupply.SupplyId\r\n" +
                            "FROM         \r\n" +
                                    "PV.ActionSupply\r\n" +
                                    "INNER JOIN PV.Action ON (PV.Action.Id = PV.ActionSupply.ActionId AND PV.Action.DomainId = PV.ActionSupply.DomainId)\r\n" +
                                    "INNER JOIN PV.ActionSupport  ON (PV.ActionSupport.DomainId = PV.Action.DomainId AND PV.ActionSupport.ActionId = PV.Action.Id)\r\n" +
                                    "LEFT OUTER JOIN PV.Plot  ON (PV.Plot.DomainId = PV.Action.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId)\r\n" +
                                    "LEFT OUTER JOIN PV.FertiPlot  ON (PV.FertiPlot.DomainId = PV.Plot.DomainId AND PV.FertiPlot.PlotId = PV.Plot.Id)\r\n" +
                            "WHERE\r\n" +
                                    "PV.ActionSupply.DomainId = @DomainId\r\n" +
                                    "AND\r\n" +
                                    "PV.Action.ActionStatusId = @ActionStatusId\r\n" +
                                    "AND\r\n" +
                                    "PV.FertiPlot.PlotId IN (SELECT Id FROM @SelectedPlotIds) ";

                // Si l'exploitation est renseignée on ajoute de la condition sur la requête
                if (farmId != null
                    && farmId != Guid.Empty)
                {
                    // A null or empty farm id adds no farm condition, so supplies from every farm
                    // in the domain can match.
                    commandText += " AND PV.Plot.FarmId = @FarmId ";
                }

                // Création de la commande SQL
                Microsoft.Data.SqlClient.SqlCommand command
                    = (Microsoft.Data.SqlClient.SqlCommand)dbConnection.CreateSqlCommand(commandText);

                // Clearing the parameters makes sure only the ones added below are bound to this
                // command.
                command.Parameters.Clear();

                // Ajout des paramètres de la commande SQL
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // The status comes from the PLANNED enum's data value, parsed with the invariant
                // culture so the number does not depend on the machine's locale.
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", int.Parse(EnumHelper.GetDataValue(Lanlavik.PV.Common.Action.ActionStatuses.PLANNED), CultureInfo.InvariantCulture)));
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SelectedPlotIds", selectedPlotIds));
                // Always added, even when the farm condition is left out of the SQL; an unused
                // parameter is harmless to the query.
                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmId", farmId));

                using (Microsoft.Data.SqlClient.SqlDataReader dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // DISTINCT in the SQL means each supply id appears at most once.
                        supplyIds.Add(SqlQueryService.GetGuidFromDataReader(dr, "SupplyId"));
                    }
                    dr.Close();
                }
            }
            catch (Exception info)
            {
                // On failure the error is analysed, and the method goes on with whatever ids were
                // read before the exception.
                IterationExceptionHandler iterationExceptionHandler = new IterationExceptionHandler();
                iterationExceptionHandler.Analyze(info, this);
            }

            // Initialisation du cycle du traitement de l'itération
            if (supplyIds.Count > 0)
            {
                // An empty result leaves the previous CycleIds in place instead of clearing them.
                this.CycleIds = supplyIds;
            }

            return supplyIds.Count;
        }
        #endregion
    }
}
