/*
 * Computes one row of print values for a single action: name lists of labour and equipment,
 * durations, costs, counts, flags and regulatory delays. Each block prepares its own SQL, binds
 * @DomainId and @ActionId, reads the result into a local and closes its reader before the next
 * block runs. Blocks share locals and so depend on order: the surface block sets realSurface, the
 * amount-kind switch then sets the cost multiplier and unit label, and only after that do the
 * labour and equipment cost lists use them. Once the connection is released, the locals become a
 * one-row DataTable whose reader is returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Engine.Diagnosis.Phyto;
using Lanlavik.PV.Engine.Economic.Equipments;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Progiciel.Data;
using Lanlavik.Rights;
using Microsoft.Data.SqlClient;
using Microsoft.Data.SqlClient.Server;

namespace Lanlavik.PV.Engine.DataAccess
{
    public partial class DataAccessDalService
    {
        /// <summary>
        /// Builds one row of computed print fields for a single action. Each block runs only when
        /// UsedFields is null (meaning every field) or names one of the block's fields. All queries
        /// share one local connection inside one transaction scope, and an SqlException is reported
        /// into businessResult and then rethrown.
        /// </summary>
        public IDataReader LoadActionCalculatedProperties(ActionCalculatedPropertiesPrintingFilter filter, Connect connect, BusinessResult businessResult)
        {
            // Controle des paramètres
            ParameterHelper.CheckNullParameter(filter, "filter");

            // Declaration des variables
            Connect connectLocal;
            // Each block assigns its own SQL text here before creating its command; the surface,
            // commune and DAR support blocks then append a farm clause, so the text is rebuilt at
            // the start of every block rather than carried over.
            string strRequest;
            // Reassigned by every block to that block's own command, and the parameters are bound
            // again each time, so no block relies on the parameters of another.
            SqlCommand cmdGetSolutionCurrency;
            // Shared reader variable; each block closes its reader before the next block executes
            // a command, so on the normal path only one reader is open on the shared connection at
            // a time.
            SqlDataReader drGetCurrency;
            // Copied from filter.ActionId below; every query of the method is bound to this one
            // action id through @ActionId, so the row always describes a single action.
            Guid actionId = Guid.Empty;
            // An empty farmId means no farm restriction: the surface, commune and DAR support
            // queries add their PV.Plot.FarmId clause and @FarmId parameter only when it is set,
            // and GetCadastralPlotOrder receives it as it stands.
            Guid farmId = Guid.Empty;
            // Created only after all queries have run and the connection has been released, with
            // one column per print field and exactly one row.
            DataTable fUserResultTable;
            string intervListMainDOeuvre = string.Empty;
            string intervListPrestataireTravauxAvecAgrement = string.Empty;
            string intervListMaindOeuvreSansPrestatAvecAgrement = string.Empty;
            string intervListCulturePArcelle = string.Empty;
            string intervListNumOrdreMainOeuvre = string.Empty;
            StringBuilder intervListMainOeuvreEtCout = new StringBuilder();
            string intervListMainOeuvreAvecHeure = string.Empty;
            StringBuilder intervListMainOeuvreTotaleAvecHeures = new StringBuilder();
            string intervListMatriel = string.Empty;
            string intervListNumOrdreMatriel = string.Empty;
            string intervListMatrielAvecHeure = string.Empty;
            string intervListMatrielEtCoutAvecHeures = string.Empty;
            string intervListMatrielTotaleAvecHeure = string.Empty;
            StringBuilder intervListMatrielAvecCommentaire = new StringBuilder();
            // This flag and the other int flags below hold 0 or 1; each stays 0 when its block is
            // not requested or finds nothing, and its column is still written.
            int intervADesAppros = 0;
            int intervNombreAppros = 0;
            int intervNombreParcelles = 0;
            int intervADesPr = 0;
            int intervNombrePr = 0;
            int intervProdrecPrestaEstDetaillee = 0;
            string intervListDesCommunes = string.Empty;
            int intervEstDetaillee = 0;
            int intervMaxDAR = 0;
            // Nullable because MAX over the left-joined Phyto rows is NULL when no supply of the
            // action has a reentry delay, and because the block may not run at all; the value is
            // set to 0 before the row is built.
            int? intervDelaiRentreeTousApproTemp = null;
            // A short because DisplayDrenchVolume is read as a small int; it stays 0 when the
            // action has no matching operation row.
            short intervGereVolumeBouillie = 0;
            // Text form of the highest ZNT kind code among the approved phyto uses; while it is
            // empty, both the ZNT name lookup and the ZNT-respect query are skipped.
            string intervMaxZNTCode = String.Empty;
            // Scratch value shared by many blocks for durations; each block assigns it from its
            // own reader row before using it, so no block reads a value an earlier block left
            // behind.
            decimal decimalValue = 0;
            // Ends up holding the ZNT kind name found for the maximum code; it stays empty when no
            // name matches, when no code was found or when the ZNT part does not run.
            string autoKeyString = string.Empty;
            // Falls back to Guid.Empty when the filter has no decision maker; only the
            // decision-maker name query uses it.
            Guid thirdId = filter.DecisionMakerId.HasValue ? filter.DecisionMakerId.Value : Guid.Empty;
            string decisionMakerName = string.Empty;
            // Sum of plot surfaces over the action's supports; it is the only value written to
            // INTERV_TOTAL_SURFACE_PARCELLE, while realSurface holds the summed worked surface
            // used for cost scaling.
            decimal actionSurface = 0;
            decimal realSurface = 0;
            decimal intervCoutTotalMainDOeuvre = 0;
            decimal intervCoutTotalMateriel = 0;
            decimal cost = 0;
            // Unit label chosen by the amount-kind switch; the two cost lists append it to the
            // currency symbol, and it is also written out as INTERV_UNITE_RENDEMENT, empty when no
            // kind set it.
            string strUnitYieldForPieceWorkUnit = String.Empty;
            Unit unit;
            BusinessResult localBusinessResult;
            // Multiplier applied to each per-row cost in the two cost lists. Starting at 1 leaves
            // costs unchanged when no amount kind applies; kinds 3 and 4 set it to 0 when there is
            // no yield or no vine feet, which then prints every cost as 0.
            decimal unitYieldMostRepresentative = 1;
            // Total of the main-harvest quantities summed for amount kind 3; it is written out as
            // INTERV_QUANTITE_RENDEMENT and stays 0 for any other kind.
            decimal yieldQuantityTotal = 0;
            // Total of real vine feet over the action's plots for amount kind 4; it is written out
            // as INTERV_QUANTITE_NBRE_PIEDS_REELS and stays 0 otherwise.
            decimal realVineFeetTotalNumber = 0;
            // Conversion of the yield unit retained by amount kind 3, which is also the dividend
            // of that kind's multiplier; it stays 1 for the other kinds.
            decimal unitYieldMostRepresentativeConversion = 1;
            // Set from the rows of the DAR support query; it stays DateTime.MinValue when that
            // query returns no row, and the possible-harvest date is derived from it.
            DateTime actionStartingDate = DateTime.MinValue;
            int intervMaxDARPlus1 = 0;
            short intervZNTRespectCode = 0;
            // Keeps DateTime.MinValue when the DAR part is not reached, for instance when the
            // action has no approved phyto use, and is written to the row as it stands.
            DateTime intervDateRecPossiblePlus1 = DateTime.MinValue;
            string intervOrdreParcCadastrale = String.Empty;
            int affichageEpi = 0;
            // Stays null when the ACTIVIDAD block is skipped; otherwise it holds what
            // ActionRule.Actividad returns for the operation's NationalId.
            short? isActividad = null;

            // A null businessResult is replaced by a local one so the Merge and Analyze calls
            // below always have a target; messages recorded in it then never reach the caller.
            if (businessResult == null)
                businessResult = new BusinessResult();
            // Nullable filter ids are copied into plain Guids for the parameter helpers; a missing
            // action or farm id leaves Guid.Empty in place.
            if (filter.ActionId != null)
                actionId = filter.ActionId.Value;
            if (filter.FarmId != null)
                farmId = filter.FarmId.Value;
            if (filter.DecisionMakerId != null)
                thirdId = filter.DecisionMakerId.Value;

            // The local connection is released in finally whether the queries succeed or fail; the
            // scope is never completed in this method.
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                connectLocal = DalHelper.GetConnectLocal(connect);
                // Only SqlException is caught below: it is analysed into businessResult and
                // rethrown, while any other exception passes through finally straight to the
                // caller.
                try
                {
                    // Récupération de la liste des main d'oeuvre
                    if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_LISTE_MAIN_DOEUVRE") || filter.UsedFields.Contains("INTERV_AFFICHE_EPI"))
                    {
                        // Grouping by Name and FirstName merges a person who works on several
                        // supports into one entry, ranked by the smallest SupportOrder: a person
                        // on supports ordered 3 and 1 sorts at position 1. Two distinct thirds
                        // with the same name and first name are merged the same way.
                        strRequest = @"
								SELECT 
									PV.Third.Name,
									PV.Third.FirstName,
									MIN(PV.ActionSupport_Third.SupportOrder) AS Minimum
								FROM
									PV.Third
									INNER JOIN PV.ActionSupport_Third ON PV.Third.DomainId = PV.ActionSupport_Third.DomainId AND PV.Third.Id = PV.ActionSupport_Third.ThirdId
								WHERE
									PV.Third.DomainId = @DomainId
									AND PV.ActionSupport_Third.ActionId = @ActionId
									GROUP BY PV.Third.Name,PV.Third.FirstName
									ORDER BY Minimum;               
								";
                        cmdGetSolutionCurrency = connectLocal.CreateSqlCommand(strRequest);
                        cmdGetSolutionCurrency.Parameters.Clear();
                        // Nearly every block binds these same two parameters, the current domain
                        // for @DomainId and the filter's action for @ActionId, so each query stays
                        // within that action in that domain.
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));


                        drGetCurrency = cmdGetSolutionCurrency.ExecuteReader();
                        // Entries are joined with ', ' as 'FirstName Name', in the order the query
                        // returns them; an action with no labour gives an empty string, which the
                        // protective-equipment flag near the end tests.
                        StringBuilder sList = new StringBuilder();
                        while (drGetCurrency.Read())
                        {
                            if (sList.Length > 0)
                                sList.Append(", ");
                            sList.Append(SqlQueryService.GetStringFromDataReader(drGetCurrency, "FirstName") + " " + SqlQueryService.GetStringFromDataReader(drGetCurrency, "Name"));
                        }
                        intervListMainDOeuvre = sList.ToString();
                        drGetCurrency.Close();

                    }

                    // Récupération de la liste des main d'oeuvre sans prestataire et sans agrément
                    if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_LISTE_MAIN_DOEUVRE_SANS_PRESTATAIRE_AVEC_AGREMENT"))
                    {
                        // The left join keeps thirds that have no ExternalThird row; with thirds
                        // whose approval number is NULL or empty, they form the counterpart of the
                        // approved-provider list that follows, ranked by smallest SupportOrder as
                        // in the first list.
                        strRequest = @"
								SELECT 
									PV.Third.Name,
									PV.Third.FirstName,
									MIN(PV.ActionSupport_Third.SupportOrder) AS Minimum
								FROM
									PV.Third
									INNER JOIN PV.ActionSupport_Third ON PV.Third.DomainId = PV.ActionSupport_Third.DomainId AND PV.Third.Id = PV.ActionSupport_Third.ThirdId 
                                    LEFT OUTER JOIN PV.ExternalThird ON PV.Third.DomainId = PV.ExternalThird.DomainId AND PV.Third.Id = PV.ExternalThird.ExternalThirdId
								WHERE
									PV.Third.DomainId = @DomainId
									AND PV.ActionSupport_Third.ActionId = @ActionId
                                    AND (PV.ExternalThird.ApprovalNumber IS NULL OR PV.ExternalThird.ApprovalNumber = '')
									GROUP BY PV.Third.Name,PV.Third.FirstName
									ORDER BY Minimum;               
								";
                        cmdGetSolutionCurrency = connectLocal.CreateSqlCommand(strRequest);
                        cmdGetSolutionCurrency.Parameters.Clear();
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));


                        drGetCurrency = cmdGetSolutionCurrency.ExecuteReader();
                        StringBuilder sList = new StringBuilder();
                        while (drGetCurrency.Read())
                        {
                            if (sList.Length > 0)
                                sList.Append(", ");
                            sList.Append(SqlQueryService.GetStringFromDataReader(drGetCurrency, "FirstName") + " " + SqlQueryService.GetStringFromDataReader(drGetCurrency, "Name"));
                        }
                        intervListMaindOeuvreSansPrestatAvecAgrement = sList.ToString();
                        drGetCurrency.Close();

                    }

                    // Récupération des prestataites avec agrément
                    if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_LISTE_PRESTATAIRE_TRAVAUX_AVEC_AGREMENT"))
                    {
                        // Unlike the other labour lists, this one ignores SupportOrder and sorts
                        // by Name then FirstName. ApprovalNumber is part of the grouping, so a
                        // person holding two different numbers is listed twice.
                        strRequest = @"
								SELECT 
									PV.Third.Name,
									PV.Third.FirstName,
									PV.ExternalThird.ApprovalNumber
								FROM
									PV.Third
									INNER JOIN PV.ActionSupport_Third ON PV.Third.DomainId = PV.ActionSupport_Third.DomainId AND PV.Third.Id = PV.ActionSupport_Third.ThirdId
                                    INNER JOIN PV.ExternalThird ON PV.ExternalThird.DomainId = PV.Third.DomainId AND PV.ExternalThird.ExternalThirdId = PV.Third.Id 
								WHERE
									PV.Third.DomainId = @DomainId
									AND PV.ActionSupport_Third.ActionId = @ActionId 
                                    AND (PV.ExternalThird.ApprovalNumber IS NOT NULL) AND PV.ExternalThird.ApprovalNumber <> ''
									GROUP BY PV.Third.Name,PV.Third.FirstName,PV.ExternalThird.ApprovalNumber
									ORDER BY PV.Third.Name,PV.Third.FirstName;               
								";
                        cmdGetSolutionCurrency = connectLocal.CreateSqlCommand(strRequest);
                        cmdGetSolutionCurrency.Parameters.Clear();
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));


                        drGetCurrency = cmdGetSolutionCurrency.ExecuteReader();
                        StringBuilder sList = new StringBuilder();
                        while (drGetCurrency.Read())
                        {
                            if (sList.Length > 0)
                                sList.Append(", ");
                            // Only thirds with a non-empty approval number appear, each shown as
                            // "FirstName Name (number)" and sorted by name.
                            sList.Append(SqlQueryService.GetStringFromDataReader(drGetCurrency, "FirstName") + " " +
                                            SqlQueryService.GetStringFromDataReader(drGetCurrency, "Name") + " (" +
                                            SqlQueryService.GetStringFromDataReader(drGetCurrency, "ApprovalNumber") + ")");
                        }
                        intervListPrestataireTravauxAvecAgrement = sList.ToString();
                        drGetCurrency.Close();

                    }


                    // Récupération de la liste des main d'oeuvre rendus selon l'ordre
                    if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_LISTE_NUM_ORDRE_MAIN_DOEUVRE"))
                    {
                        // The inner join on PV.FarmLabor keeps only thirds that have a farm-labour
                        // row, so a third without one never appears. Each person is represented by
                        // the smallest FarmLaborOrder, and the list is sorted by it.
                        strRequest = @"
								SELECT 
									PV.Third.Name,
									PV.Third.FirstName,                                    
									MIN(PV.FarmLabor.FarmLaborOrder) AS FarmLaborOrder
								FROM
									PV.Third
                                    INNER JOIN PV.FarmLabor ON PV.Third.DomainId = PV.FarmLabor.DomainId AND PV.Third.Id = PV.FarmLabor.FarmLaborId
									INNER JOIN PV.ActionSupport_Third ON PV.Third.DomainId = PV.ActionSupport_Third.DomainId AND PV.Third.Id = PV.ActionSupport_Third.ThirdId
								WHERE
									PV.Third.DomainId = @DomainId
									AND PV.ActionSupport_Third.ActionId = @ActionId
									GROUP BY PV.Third.Name,PV.Third.FirstName
									ORDER BY FarmLaborOrder;               
								";
                        cmdGetSolutionCurrency = connectLocal.CreateSqlCommand(strRequest);
                        cmdGetSolutionCurrency.Parameters.Clear();
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));


                        drGetCurrency = cmdGetSolutionCurrency.ExecuteReader();
                        while (drGetCurrency.Read())
                        {
                            // Séparateur uniquemnt si il y a des données à sauvegarder
                            if (SqlQueryService.GetIntFromDataReader(drGetCurrency, "FarmLaborOrder") > 0)
                            {
                                // Orders of 0 or below are skipped by the test above, so orders 0,
                                // 2 and 5 give '2, 5'; the separator is written only once the
                                // string already holds a number.
                                if (!String.IsNullOrEmpty(intervListNumOrdreMainOeuvre))
                                    intervListNumOrdreMainOeuvre += ", ";
                                intervListNumOrdreMainOeuvre += SqlQueryService.GetIntFromDataReader(drGetCurrency, "FarmLaborOrder");
                            }
                        }
                        drGetCurrency.Close();
                    }


                    // Récupération de la liste des main d'oeuvre
                    if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_LISTE_MAIN_DOEUVRE_AVEC_HEURES"))
                    {
                        // Unlike the TOTALE list that follows, which sums Duration per person,
                        // this query keeps each distinct duration as its own group, and groups are
                        // sorted by their smallest SupportOrder.
                        strRequest = @"
								SELECT 
									PV.Third.Name,
									PV.Third.FirstName,
                                    PV.ActionSupport_Third.Duration,
									MIN(PV.ActionSupport_Third.SupportOrder) AS Minimum
								FROM
									PV.Third
									INNER JOIN PV.ActionSupport_Third ON PV.Third.DomainId = PV.ActionSupport_Third.DomainId AND PV.Third.Id = PV.ActionSupport_Third.ThirdId
								WHERE
									PV.Third.DomainId = @DomainId
									AND PV.ActionSupport_Third.ActionId = @ActionId
									GROUP BY PV.Third.Name,PV.Third.FirstName, PV.ActionSupport_Third.Duration
									ORDER BY Minimum;               
								";
                        cmdGetSolutionCurrency = connectLocal.CreateSqlCommand(strRequest);
                        cmdGetSolutionCurrency.Parameters.Clear();
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));


                        drGetCurrency = cmdGetSolutionCurrency.ExecuteReader();
                        while (drGetCurrency.Read())
                        {
                            // Séparateur uniquemnt si il y a des données à sauvegarder
                            if (!String.IsNullOrEmpty(intervListMainOeuvreAvecHeure))
                                intervListMainOeuvreAvecHeure += ", ";
                            // Rows are grouped by duration, so a person appears once for each
                            // distinct duration value.
                            decimalValue = SqlQueryService.GetDecimalFromDataReader(drGetCurrency, "Duration");
                            // Duration counts minutes and is printed as hours plus two-digit
                            // minutes: 135 gives '2h15', 65 gives '1h05', 45 gives '0h45' and 120
                            // gives '2h00'. A fractional remainder goes through Convert.ToInt32,
                            // which rounds halves to even, so 61.5 gives '1h02'.
                            string duration = string.Empty;
                            // Il y a des durée de passé
                            if (decimalValue != 0)
                            {
                                // Nombre d'heure
                                if (decimalValue / 60 < 1)
                                    duration = "0h";
                                else
                                    duration = Convert.ToInt32(decimal.Truncate(decimalValue / 60)).ToString(CultureInfo.InvariantCulture) + "h";
                                // minutes
                                if (decimalValue % 60 == 0)
                                    duration += "00";
                                else if (Convert.ToInt32(decimalValue % 60) < 10)
                                    duration += "0" + Convert.ToInt32(decimalValue % 60).ToString(CultureInfo.InvariantCulture);
                                else
                                    duration += Convert.ToInt32(decimalValue % 60).ToString(CultureInfo.InvariantCulture);

                                // An entry with a duration reads 'FirstName Name (2h15)'; a zero
                                // duration takes the else branch and prints the name without
                                // parentheses.
                                intervListMainOeuvreAvecHeure += SqlQueryService.GetStringFromDataReader(drGetCurrency, "FirstName") + " " + SqlQueryService.GetStringFromDataReader(drGetCurrency, "Name") + " (" + duration + ")";
                            }
                            else
                                intervListMainOeuvreAvecHeure += SqlQueryService.GetStringFromDataReader(drGetCurrency, "FirstName") + " " + SqlQueryService.GetStringFromDataReader(drGetCurrency, "Name");
                        }
                        drGetCurrency.Close();
                    }

                    // Récupération de la liste des main d'oeuvre
                    if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_LISTE_MAIN_DOEUVRE_TOTALE_AVEC_HEURES"))
                    {
                        // Durations and quantities are summed per person over all supports. The
                        // piece-work unit comes from the operation price matched on operation,
                        // farm group, harvest year and domain; the left join leaves it NULL when
                        // no price row exists, and grouping by it keeps one entry per person.
                        strRequest = @"
								SELECT 
									PV.Third.Name,
									PV.Third.FirstName,
                                    SUM(PV.ActionSupport_Third.Duration) AS Duration,
									MIN(PV.ActionSupport_Third.SupportOrder) AS Minimum,
                                    SUM(PV.ActionSupport_Third.Quantity) AS Quantity,
	                                PV.OperationPrice.PieceWorkUnit AS PieceWorkUnit
								FROM
									PV.Third
									INNER JOIN PV.ActionSupport_Third ON PV.Third.DomainId = PV.ActionSupport_Third.DomainId AND PV.Third.Id = PV.ActionSupport_Third.ThirdId
                                    INNER JOIN PV.Action ON PV.ActionSupport_Third.DomainId = PV.Action.DomainId AND PV.ActionSupport_Third.ActionId = PV.Action.Id
                                    LEFT OUTER JOIN PV.OperationPrice ON (PV.Action.OperationId = PV.OperationPrice.OperationId AND PV.Action.FarmGroupId = PV.OperationPrice.FarmGroupId AND PV.Action.HarvestYearId = PV.OperationPrice.HarvestYearId AND PV.Action.DomainId = PV.OperationPrice.DomainId)
								WHERE
									PV.Third.DomainId = @DomainId
									AND PV.ActionSupport_Third.ActionId = @ActionId
									GROUP BY PV.Third.Name,PV.Third.FirstName, PV.OperationPrice.PieceWorkUnit
									ORDER BY Minimum;               
								";
                        cmdGetSolutionCurrency = connectLocal.CreateSqlCommand(strRequest);
                        cmdGetSolutionCurrency.Parameters.Clear();
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));


                        drGetCurrency = cmdGetSolutionCurrency.ExecuteReader();
                        while (drGetCurrency.Read())
                        {
                            // Separateur entre les différentes personnes
                            if (intervListMainOeuvreTotaleAvecHeures.Length > 0)
                                intervListMainOeuvreTotaleAvecHeures.Append(", ");


                            // Records whether '(' has been written, so the quantity part knows
                            // whether to open the parenthesis or add ' / ', and so the closing ')'
                            // is added at most once.
                            bool durationAdded = false;

                            decimalValue = SqlQueryService.GetDecimalFromDataReader(drGetCurrency, "Duration");
                            string duration = string.Empty;
                            // Il y a des durée de passé
                            decimal? quantity = SqlQueryService.GetNullableDecimalFromDataReader(drGetCurrency, "Quantity");
                            string pieceWorkUnit = SqlQueryService.GetStringFromDataReader(drGetCurrency, "PieceWorkUnit");
                            intervListMainOeuvreTotaleAvecHeures.Append(SqlQueryService.GetStringFromDataReader(drGetCurrency, "FirstName") + " " + SqlQueryService.GetStringFromDataReader(drGetCurrency, "Name"));
                            if (decimalValue != 0)
                            {
                                // The 0.001 nudge makes a half minute round up when
                                // Convert.ToInt32 turns the remainder into whole minutes, since
                                // that conversion rounds halves to even. For example, 90.5 minutes
                                // becomes 90.501, the remainder is 30.501 and the text is "1h31";
                                // without the nudge the remainder 30.5 would give "1h30".
                                decimalValue += (decimal)0.001;
                                // Nombre d'heure
                                if (decimalValue / 60 < 1)
                                    duration = "0h";
                                else
                                    duration = Convert.ToInt32(decimal.Truncate(decimalValue / 60)).ToString(CultureInfo.InvariantCulture) + "h";
                                // minutes
                                if (decimalValue % 60 == 0)
                                    duration += "00";
                                else if (Convert.ToInt32(decimalValue % 60) < 10)
                                    duration += "0" + Convert.ToInt32(decimalValue % 60).ToString(CultureInfo.InvariantCulture);
                                else
                                    duration += Convert.ToInt32(decimalValue % 60).ToString(CultureInfo.InvariantCulture);

                                // With a summed duration of 90 and a quantity of 12.5 the entry
                                // becomes 'FirstName Name (1h30 / 12.50 unit)'; with a quantity
                                // only it is 'FirstName Name (12.50 unit)', the decimal mark
                                // following the current culture.
                                intervListMainOeuvreTotaleAvecHeures.Append(" (" + duration);
                                durationAdded = true;
                            }
                            // Quantities are shown with two decimals and group separators in the
                            // current culture, followed by the piece-work unit. A null or zero
                            // quantity is omitted.
                            if (quantity != null && quantity != 0)
                            {
                                if (durationAdded)
                                    intervListMainOeuvreTotaleAvecHeures.Append(" / ");
                                else
                                {
                                    intervListMainOeuvreTotaleAvecHeures.Append(" (");
                                    durationAdded = true;
                                }
                                // The format has three sections, for positive, negative and zero
                                // values, so a negative quantity keeps its minus sign with the
                                // same two-decimal pattern; 1234.5 prints as '1,234.50' under an
                                // English culture.
                                intervListMainOeuvreTotaleAvecHeures.Append(string.Format(CultureInfo.CurrentCulture, "{0:###,###,##0.00;-###,###,##0.00;0.00}", quantity) + " " + pieceWorkUnit);
                            }
                            // The parenthesis is closed only if a duration or quantity opened it,
                            // so a person with neither is shown by name alone.
                            if (durationAdded)
                                intervListMainOeuvreTotaleAvecHeures.Append(")");
                        }
                        drGetCurrency.Close();
                    }

                    // The surface totals are loaded for every field that later relies on
                    // realSurface, including the cost lists, whose surface coefficient needs it.
                    if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_TOTAL_SURFACE_PARCELLE") ||
                        filter.UsedFields.Contains("INTERV_LISTE_MAIN_DOEUVRE_ET_COUT_TOTALE_AVEC_HEURES") ||
                        filter.UsedFields.Contains("INTERV_LISTE_MATERIEL_ET_COUT_TOTALE_AVEC_HEURES") ||
                        filter.UsedFields.Contains("INTERV_QUANTITE_RENDEMENT") ||
                        filter.UsedFields.Contains("INTERV_QUANTITE_NBRE_PIEDS_REELS") ||
                        filter.UsedFields.Contains("INTERV_UNITE_RENDEMENT") ||
                        filter.UsedFields.Contains("INTERV_COEFF_UNITE_RENDEMENT"))
                    {
                        // Plot.Surface and ActionSupport.WorkedSurface are summed over every plot
                        // of every support of the action. Without GROUP BY the aggregate always
                        // returns exactly one row, whose sums are NULL when the action has no
                        // plot.
                        strRequest = @"
								SELECT
                                    SUM(PV.Plot.Surface) as TOT_SURFACE,
                                    SUM(PV.ActionSupport.WorkedSurface) as TOT_SURF_TRAV
								FROM
                                    PV.ActionSupport
									INNER JOIN PV.Plot ON (PV.Plot.SupportId = PV.ActionSupport.SupportId AND PV.Plot.DomainId = PV.ActionSupport.DomainId)
								WHERE
									PV.ActionSupport.ActionId = @ActionId
                                    AND     
                                    PV.ActionSupport.DomainId = @DomainId
								";

                        // The farm filter is optional; an empty farm id sums over every plot of
                        // the action.
                        if (!GuidHelper.IsNullOrEmpty(farmId))
                            strRequest += "AND PV.Plot.FarmId = @FarmId";

                        cmdGetSolutionCurrency = connectLocal.CreateSqlCommand(strRequest);
                        cmdGetSolutionCurrency.Parameters.Clear();
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                        if (!GuidHelper.IsNullOrEmpty(farmId))
                            cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));

                        drGetCurrency = cmdGetSolutionCurrency.ExecuteReader();
                        // The aggregate returns a single row, so this loop runs once and sets both
                        // totals.
                        while (drGetCurrency.Read())
                        {
                            actionSurface = SqlQueryService.GetDecimalFromDataReader(drGetCurrency, "TOT_SURFACE");
                            realSurface = SqlQueryService.GetDecimalFromDataReader(drGetCurrency, "TOT_SURF_TRAV");
                        }
                        drGetCurrency.Close();
                    }

                    // Its field list is the surface block's minus INTERV_TOTAL_SURFACE_PARCELLE,
                    // so realSurface has always been loaded by the time this switch runs.
                    if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_LISTE_MAIN_DOEUVRE_ET_COUT_TOTALE_AVEC_HEURES") ||
                        filter.UsedFields.Contains("INTERV_LISTE_MATERIEL_ET_COUT_TOTALE_AVEC_HEURES") ||
                        filter.UsedFields.Contains("INTERV_QUANTITE_RENDEMENT") ||
                        filter.UsedFields.Contains("INTERV_QUANTITE_NBRE_PIEDS_REELS") ||
                        filter.UsedFields.Contains("INTERV_UNITE_RENDEMENT") ||
                        filter.UsedFields.Contains("INTERV_COEFF_UNITE_RENDEMENT"))
                    {
                        // The coefficient and unit change only for kinds 2, 3 and 4. Any other
                        // value keeps a coefficient of 1 and no unit suffix.
                        if (filter.AmountKindId != null)
                        {
                            // Kind 2 scales costs by the crop-plot surface unit, kind 3 by the
                            // yield of the main harvest and kind 4 by thousands of real vine feet;
                            // a null AmountKindId skips the switch entirely.
                            switch (filter.AmountKindId)
                            {
                                // Unité de surface
                                case 2:
                                    // Loads the surface unit configured for crop plots; when none
                                    // is returned, both the unit label and the multiplier keep
                                    // their starting values.
                                    unit = new LoadUnitService().LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.CropPlots, out localBusinessResult);
                                    // Messages from the unit loader are merged into
                                    // businessResult, but they do not stop the method, which goes
                                    // on to the cost lists.
                                    businessResult.Merge(localBusinessResult);
                                    if (unit != null)
                                        strUnitYieldForPieceWorkUnit = unit.Symbol;
                                    // The coefficient expresses the cost per surface unit:
                                    // unit.Conversion divided by the worked surface. For example,
                                    // a worked surface of 20000 with a unit conversion of 10000
                                    // gives 0.5, so a cost of 100 prints as 50 per unit.
                                    // realSurface must still hold the total from the surface query
                                    // above at this point, because the equipment blocks further
                                    // down overwrite it row by row.
                                    if (unit != null && realSurface != 0)
                                        unitYieldMostRepresentative = 1 / (realSurface / unit.Conversion);
                                    break;
                                // Unité de rendements
                                case 3:
                                    // One row per distinct crop yield unit, summing the quantities
                                    // of main-kind harvest movements on the action's supports. The
                                    // symbol is the expression built by
                                    // SqlQueryService.GetResourceString, falling back to
                                    // Unit_2.Symbol when that is NULL, and units are matched in
                                    // the current domain or the @LanlavikDomainId domain.
                                    strRequest = @"SELECT
                                                SUM(PV.ActionSupport_HarvestMovement.Quantity) AS Quantity,
                                                ISNULL(" + SqlQueryService.GetResourceString("Unit_2.SymbolResourceId") + @", Unit_2.Symbol )   AS CropYieldUnitSymbol,
                                                Unit_2.Conversion                                                                               AS CropYieldUnitConversion
                                            FROM
                                                PV.Action
                                                INNER JOIN PV.ActionSupport ON PV.ActionSupport.ActionId = PV.Action.Id AND PV.ActionSupport.DomainId = PV.Action.DomainId
                                                LEFT OUTER JOIN PV.ActionSupport_HarvestMovement ON (PV.ActionSupport_HarvestMovement.DomainId = PV.ActionSupport.DomainId AND PV.ActionSupport_HarvestMovement.SupportId = PV.ActionSupport.SupportId)
                                                INNER JOIN PV.Plot ON PV.Plot.DomainId = PV.ActionSupport_HarvestMovement.DomainId AND PV.Plot.SupportId = PV.ActionSupport_HarvestMovement.SupportId
                                                INNER JOIN PV.Crop ON (PV.Crop.CropId = PV.Plot.CropId AND PV.Crop.DomainId = PV.Plot.DomainId)
                                                LEFT OUTER JOIN PV.Unit AS Unit_2 ON (Unit_2.Id = PV.Crop.UnitId AND (Unit_2.DomainId = PV.Crop.DomainId OR Unit_2.DomainId = @LanlavikDomainId))
                                                INNER JOIN PV.Harvest ON (PV.Harvest.DomainId = PV.Action.DomainId AND PV.Harvest.Id = PV.ActionSupport_HarvestMovement.HarvestId)
                                                INNER JOIN PV_System.HarvestKind ON PV.Harvest.HarvestKindId = PV_System.HarvestKind.Id
                                            WHERE
                                                PV.Action.DomainId = @DomainId
                                                AND
                                                PV.Harvest.HarvestKindId = @MainHarvestKindId
                                                AND
                                                PV.Action.Id = @ActionId
                                            GROUP BY
                                                Unit_2.SymbolResourceId, Unit_2.Symbol, Unit_2.Conversion ";
                                    // Although ActionSupport_HarvestMovement is left-joined, the
                                    // inner joins that follow on its columns keep only supports
                                    // that have a harvest movement, so an action without one
                                    // returns no row, the kilogram label applies and the
                                    // multiplier becomes 0.
                                    cmdGetSolutionCurrency = connectLocal.CreateSqlCommand(strRequest);
                                    cmdGetSolutionCurrency.Parameters.Clear();
                                    cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                                    // @MainHarvestKindId is HarvestKinds.Main turned into an int
                                    // through its string value, so only main-kind harvests are
                                    // summed.
                                    cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateIntParameter("@MainHarvestKindId", Convert.ToInt32(Lanlavik.PV.Common.EnumHelperPV.StringValueOf(HarvestKinds.Main), CultureInfo.InvariantCulture)));
                                    cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                                    // Per-row locals; the unit chosen so far lives in
                                    // strUnitYieldForPieceWorkUnit and
                                    // unitYieldMostRepresentativeConversion, which outlive the
                                    // loop.
                                    string cropYieldUnitSymbol = string.Empty;
                                    decimal cropYieldUnitConversion = 1;
                                    decimal cropYieldValue = 0;
                                    try
                                    {
                                        drGetCurrency = cmdGetSolutionCurrency.ExecuteReader();
                                        int cpt = 1;
                                        while (drGetCurrency.Read())
                                        {
                                            cropYieldUnitSymbol = SqlQueryService.GetStringFromDataReader(drGetCurrency, "CropYieldUnitSymbol");
                                            cropYieldUnitConversion = SqlQueryService.GetDecimalFromDataReader(drGetCurrency, "CropYieldUnitConversion");
                                            cropYieldValue = SqlQueryService.GetDecimalFromDataReader(drGetCurrency, "Quantity");
                                            yieldQuantityTotal += cropYieldValue;
                                            // The first row always sets the unit. After that, a
                                            // row replaces the unit only when its conversion is
                                            // strictly larger, so the displayed yield unit is the
                                            // one with the largest conversion among the crops
                                            // harvested.
                                            if (cpt == 1 || (cropYieldUnitConversion > unitYieldMostRepresentativeConversion))
                                            {
                                                // For rows with conversions 1, 1000 and 100 in that
                                                // order, the second row's symbol and 1000 are kept,
                                                // because 100 is not larger than 1000.
                                                strUnitYieldForPieceWorkUnit = cropYieldUnitSymbol;
                                                unitYieldMostRepresentativeConversion = cropYieldUnitConversion;
                                            }
                                            cpt++;
                                        }
                                        drGetCurrency.Close();
                                    }
                                    catch (SqlException ex)
                                    {
                                        (new SqlDataExceptionHandler<object>()).Analyze(ex, businessResult);
                                        // The SQL error is recorded in businessResult before the
                                        // exception is rethrown, so the outer handler and the
                                        // finally block still run.
                                        throw;
                                    }
                                    // When no crop unit symbol was found, the printed unit falls
                                    // back to the kilogram resource text.
                                    if (String.IsNullOrEmpty(strUnitYieldForPieceWorkUnit))
                                        strUnitYieldForPieceWorkUnit = ApplicationResources.Instance.GetString("Core.Printing.Message.Kg");
                                    // The multiplier is the kept conversion divided by the total
                                    // quantity: a total of 50000 with a conversion of 1000 gives 1
                                    // / 50 = 0.02, so a cost of 500 prints as 10 per yield unit.
                                    if (yieldQuantityTotal > 0)
                                        unitYieldMostRepresentative = 1 / (yieldQuantityTotal / unitYieldMostRepresentativeConversion);
                                    else
                                        unitYieldMostRepresentative = 0;
                                    break;
                                case 4:
                                    // Reads RealVineFeetNumber for every planted-grape row of
                                    // every plot on the action's supports; nothing is grouped, so
                                    // the loop adds each row in turn.
                                    strRequest = @"SELECT
                                                PV.PlantedGrape.RealVineFeetNumber
							            FROM
                                                PV.ActionSupport
                                                INNER JOIN PV.Plot ON (PV.Plot.SupportId = PV.ActionSupport.SupportId AND PV.Plot.DomainId = PV.ActionSupport.DomainId)
                                                INNER JOIN PV.PlantedGrape ON (PV.PlantedGrape.PlotId = PV.Plot.Id AND PV.PlantedGrape.DomainId = PV.Plot.DomainId)
							            WHERE
									        PV.ActionSupport.ActionId = @ActionId
                                                AND
                                                PV.ActionSupport.DomainId = @DomainId ";
                                    cmdGetSolutionCurrency = connectLocal.CreateSqlCommand(strRequest);
                                    cmdGetSolutionCurrency.Parameters.Clear();
                                    cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                                    try
                                    {
                                        drGetCurrency = cmdGetSolutionCurrency.ExecuteReader();
                                        while (drGetCurrency.Read())
                                        {
                                            realVineFeetTotalNumber += SqlQueryService.GetIntFromDataReader(drGetCurrency, "RealVineFeetNumber");
                                        }
                                        drGetCurrency.Close();
                                    }
                                    catch (SqlException ex)
                                    {
                                        (new SqlDataExceptionHandler<object>()).Analyze(ex, businessResult);
                                        throw;
                                    }
                                    // Costs are expressed per thousand feet: 12000 feet give 1000
                                    // / 12000, about 0.0833, so a cost of 600 prints as 50; with
                                    // no feet the multiplier becomes 0.
                                    if (realVineFeetTotalNumber > 0)
                                        unitYieldMostRepresentative = 1000 / realVineFeetTotalNumber;
                                    else
                                        unitYieldMostRepresentative = 0;
                                    // The unit label is set even when the feet count is zero, so
                                    // the currency suffix always carries the per-thousand-feet
                                    // text in this case.
                                    strUnitYieldForPieceWorkUnit = ApplicationResources.Instance.GetString("Core.Printing.Message.1000RealFeet");
                                    break;
                            }
                        }
                    }

                    // Récupération des main d'oeuvre avec son cout associé
                    if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_LISTE_MAIN_DOEUVRE_ET_COUT_TOTALE_AVEC_HEURES"))
                    {
                        // Rights are computed on the caller's connect rather than connectLocal,
                        // and their messages, like those of the currency lookup below, are kept in
                        // localBusinessResult1 rather than merged into businessResult.
                        BusinessResult localBusinessResult1 = new BusinessResult();
                        FunctionManager fManager = Lanlavik.PV.Common.Right.ComputeRightDalService.GetFunctions(connect, localBusinessResult1, false);
                        decimal? price = null;
                        string currencySymbol = String.Empty;
                        string strCompleteCurrency = string.Empty;
                        currencySymbol = FunctionManagerServerHelper.GetSolutionManagedCountryCurrencySymbol(fManager, localBusinessResult1);
                        decimal? quantity = null;
                        bool bPieceWorkPayement = false;

                        // One entry per person and price: durations and quantities are summed, and
                        // the hourly price is the ThirdPrice row whose optional start and end
                        // dates bracket the action's ending date. If several price rows match, the
                        // person appears once for each price. The OperationPrice columns give the
                        // piece-work unit, price and payment mode of the action's operation.
                        strRequest = @"
SELECT 
	PV.Third.Name,
	PV.Third.FirstName,
    SUM(PV.ActionSupport_Third.Duration) AS Duration,
    PV.ThirdPrice.Price,
	MIN(PV.ActionSupport_Third.SupportOrder) AS Minimum,
    SUM(PV.ActionSupport_Third.Quantity) AS Quantity,
	PV.OperationPrice.PieceWorkUnit AS PieceWorkUnit,
    PV.OPerationPrice.PieceWorkPrice AS PieceWorkPrice,
    PV.OperationPrice.PieceWorkPayement AS PieceWorkPayement
FROM
	PV.Third
	INNER JOIN PV.ActionSupport_Third ON PV.Third.DomainId = PV.ActionSupport_Third.DomainId AND PV.Third.Id = PV.ActionSupport_Third.ThirdId
    INNER JOIN PV.Action ON (PV.Action.DomainId = PV.ActionSupport_Third.DomainId AND PV.Action.Id = PV.ActionSupport_Third.ActionId)
    LEFT OUTER JOIN PV.ThirdPrice ON (PV.ThirdPrice.DomainId = PV.ActionSupport_Third.DomainId AND PV.ThirdPrice.ThirdId = PV.ActionSupport_Third.ThirdId AND (PV.ThirdPrice.StartingDate IS NULL OR PV.Action.EndingDate >= PV.ThirdPrice.StartingDate) AND (PV.ThirdPrice.EndingDate IS NULL OR PV.Action.EndingDate <= PV.ThirdPrice.EndingDate))
	LEFT OUTER JOIN PV.OperationPrice ON (PV.Action.OperationId = PV.OperationPrice.OperationId AND PV.Action.FarmGroupId = PV.OperationPrice.FarmGroupId AND PV.Action.HarvestYearId = PV.OperationPrice.HarvestYearId AND PV.Action.DomainId = PV.OperationPrice.DomainId)
WHERE
	PV.Third.DomainId = @DomainId
	AND PV.ActionSupport_Third.ActionId = @ActionId
	GROUP BY PV.Third.Name,PV.Third.FirstName, PV.ThirdPrice.Price, PV.OperationPrice.PieceWorkUnit, PV.OPerationPrice.PieceWorkPrice, PV.OperationPrice.PieceWorkPayement
	ORDER BY Minimum;               
								";
                        cmdGetSolutionCurrency = connectLocal.CreateSqlCommand(strRequest);
                        cmdGetSolutionCurrency.Parameters.Clear();
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));


                        drGetCurrency = cmdGetSolutionCurrency.ExecuteReader();
                        while (drGetCurrency.Read())
                        {
                            // cost is reset for each row because it is shared across blocks and
                            // adds up with +=.
                            cost = 0;
                            // Séparateur uniquemnt si il y a des données à sauvegarder
                            if (intervListMainOeuvreEtCout.Length > 0)
                                intervListMainOeuvreEtCout.Append(", ");

                            decimalValue = SqlQueryService.GetDecimalFromDataReader(drGetCurrency, "Duration");
                            // Price and quantity are read as nullable so that a missing ThirdPrice
                            // row or quantity can be told apart from zero in the tests below.
                            price = SqlQueryService.GetNullableDecimalFromDataReader(drGetCurrency, "Price");
                            quantity = SqlQueryService.GetNullableDecimalFromDataReader(drGetCurrency, "Quantity");
                            decimal? pieceWorkPrice = SqlQueryService.GetNullableDecimalFromDataReader(drGetCurrency, "PieceWorkPrice");
                            string pieceWorkUnit = SqlQueryService.GetStringFromDataReader(drGetCurrency, "PieceWorkUnit");
                            bPieceWorkPayement = SqlQueryService.GetBoolFromDataReader(drGetCurrency, "PieceWorkPayement");

                            string duration = string.Empty;
                            if (bPieceWorkPayement)
                            {
                                // Piece-work pay needs a positive quantity and a positive
                                // piece-work price, otherwise cost stays 0. For example 12.5 × 4
                                // gives 50.001, rounded to 50, and a multiplier of 0.5 then gives
                                // 25.
                                if (pieceWorkPrice != null && pieceWorkPrice > 0 && quantity != null && quantity > 0)
                                    cost += Math.Round(Math.Round(((decimal)quantity * (decimal)pieceWorkPrice) + (decimal)0.001, 0, MidpointRounding.AwayFromZero) * unitYieldMostRepresentative, 0, MidpointRounding.AwayFromZero);
                            }
                            else
                            {
                                // Time pay multiplies the summed duration by the third's price: a
                                // duration of 90 at 0.3 gives 27.001, rounded to 27, then scaled
                                // by the multiplier and rounded again. A missing or non-positive
                                // price leaves cost at 0, yet the person is still listed.
                                if (price != null && price > 0)
                                    cost += Math.Round(Math.Round(((decimal)decimalValue * (decimal)price) + (decimal)0.001, 0, MidpointRounding.AwayFromZero) * unitYieldMostRepresentative, 0, MidpointRounding.AwayFromZero);
                            }
                            // The currency label gets " / unit" only when a yield unit was
                            // resolved above.
                            if (!String.IsNullOrEmpty(strUnitYieldForPieceWorkUnit))
                                strCompleteCurrency = currencySymbol + " / " + strUnitYieldForPieceWorkUnit;
                            else
                                strCompleteCurrency = currencySymbol;

                            intervListMainOeuvreEtCout.Append(SqlQueryService.GetStringFromDataReader(drGetCurrency, "FirstName") + " " + SqlQueryService.GetStringFromDataReader(drGetCurrency, "Name"));
                            if (decimalValue != 0)
                            {
                                // The duration is rounded to whole minutes, halves away from zero,
                                // before the hour and minute split. As a result, the later checks
                                // against zero and the separator logic see the rounded value.
                                decimalValue = Math.Round(decimalValue, 0, MidpointRounding.AwayFromZero);
                                // Nombre d'heure
                                if (decimalValue / 60 < 1)
                                    duration = "0h";
                                else
                                    duration = Convert.ToInt32(decimal.Truncate(decimalValue / 60)).ToString(CultureInfo.InvariantCulture) + "h";
                                // minutes
                                if (decimalValue % 60 == 0)
                                    duration += "00";
                                else if (Convert.ToInt32(decimalValue % 60) < 10)
                                    duration += "0" + Convert.ToInt32(decimalValue % 60).ToString(CultureInfo.InvariantCulture);
                                else
                                    duration += Convert.ToInt32(decimalValue % 60).ToString(CultureInfo.InvariantCulture);

                                // Every entry opens a parenthesis, here or in the else branch,
                                // because the cost is always printed inside it.
                                intervListMainOeuvreEtCout.Append(" (" + duration);
                            }
                            else
                            {
                                intervListMainOeuvreEtCout.Append(" (");
                            }
                            if (quantity != null && quantity != 0)
                            {
                                // A zero-minute entry has already written "(" with no duration, so
                                // the " / " separator is added only when a duration precedes the
                                // quantity.
                                if (decimalValue != 0)
                                    intervListMainOeuvreEtCout.Append(" / ");
                                intervListMainOeuvreEtCout.Append(string.Format(CultureInfo.CurrentCulture, "{0:###,###,##0.00;-###,###,##0.00;0.00}", quantity) + " " + pieceWorkUnit);
                            }

                            // A " - " is written before the cost only when a duration or a
                            // quantity was printed. Otherwise the entry reads "Name (cost
                            // currency)".
                            if (decimalValue != 0 || (quantity != null && quantity != 0))
                                intervListMainOeuvreEtCout.Append(" - ");

                            // A complete entry reads 'FirstName Name (1h30 / 12.50 unit - 25
                            // symbol / label)'; with no duration, no quantity, no price and no
                            // unit label it is 'FirstName Name (0 symbol)'.
                            intervListMainOeuvreEtCout.Append(cost.ToString() + " " + strCompleteCurrency + ")");
                        }
                        drGetCurrency.Close();
                    }

                    // Récupération du cout total des main d'oeuvre
                    if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_COUT_TOTAL_MAIN_DOEUVRE"))
                    {
                        decimal? mainOeuvrePrice = null;
                        decimal? mainOeuvreQuantity = null;
                        decimal? mainOeuvrePriceWorkPrice = null;
                        // Unlike the cost list, rows are not grouped: each ActionSupport_Third
                        // row, joined with its matching price rows, is added separately, with the
                        // same OperationPrice join conditions written in another order.
                        strRequest = @"
								SELECT 
                                    PV.ActionSupport_Third.Duration,
                                    PV.ThirdPrice.Price,
                                    PV.ActionSupport_Third.Quantity,
                                    PV.OperationPrice.PieceWorkPrice,
                                    PV.OperationPrice.PieceWorkPayement
								FROM
									PV.Third
									INNER JOIN PV.ActionSupport_Third ON PV.Third.DomainId = PV.ActionSupport_Third.DomainId AND PV.Third.Id = PV.ActionSupport_Third.ThirdId
                                    INNER JOIN PV.Action ON (PV.Action.DomainId = PV.ActionSupport_Third.DomainId AND PV.Action.Id = PV.ActionSupport_Third.ActionId)
                                    LEFT OUTER JOIN PV.ThirdPrice ON (PV.ThirdPrice.DomainId = PV.ActionSupport_Third.DomainId AND PV.ThirdPrice.ThirdId = PV.ActionSupport_Third.ThirdId AND (PV.ThirdPrice.StartingDate IS NULL OR PV.Action.EndingDate >= PV.ThirdPrice.StartingDate) AND (PV.ThirdPrice.EndingDate IS NULL OR PV.Action.EndingDate <= PV.ThirdPrice.EndingDate))
                                    LEFT OUTER JOIN PV.OperationPrice ON (PV.Action.OperationId = PV.OperationPrice.OperationId AND PV.Action.HarvestYearId = PV.OperationPrice.HarvestYearId AND PV.Action.FarmGroupId = PV.OperationPrice.FarmGroupId AND PV.Action.DomainId = PV.OperationPrice.DomainId)
								WHERE
									PV.Third.DomainId = @DomainId
									AND
                                    PV.ActionSupport_Third.ActionId = @ActionId ;               
								";
                        cmdGetSolutionCurrency = connectLocal.CreateSqlCommand(strRequest);
                        cmdGetSolutionCurrency.Parameters.Clear();
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));


                        drGetCurrency = cmdGetSolutionCurrency.ExecuteReader();
                        while (drGetCurrency.Read())
                        {
                            decimalValue = SqlQueryService.GetDecimalFromDataReader(drGetCurrency, "Duration");
                            mainOeuvrePrice = SqlQueryService.GetNullableDecimalFromDataReader(drGetCurrency, "Price");
                            mainOeuvreQuantity = SqlQueryService.GetNullableDecimalFromDataReader(drGetCurrency, "Quantity");
                            mainOeuvrePriceWorkPrice = SqlQueryService.GetNullableDecimalFromDataReader(drGetCurrency, "PieceWorkPrice");
                            // For time pay a row adds duration × price when a price exists; rows
                            // of 90 × 0.3 and 30 × 0.3 add up to 36. No multiplier is applied to
                            // this total.
                            if (!(SqlQueryService.GetBoolFromDataReader(drGetCurrency, "PieceWorkPayement")))
                            {
                                // The labour total sums the raw products of all rows and rounds
                                // only once at the end. It therefore need not equal the sum of the
                                // per-person costs in the list, which are rounded per row and
                                // scaled by the yield coefficient.
                                if (mainOeuvrePrice != null)
                                    intervCoutTotalMainDOeuvre += (decimal)(decimalValue * mainOeuvrePrice);
                            }
                            else
                            {
                                // Piece-work rows add quantity × piece-work price only when both
                                // are present; unlike the list, a zero or negative value still
                                // adds its product.
                                if (mainOeuvreQuantity != null && mainOeuvrePriceWorkPrice != null)
                                    intervCoutTotalMainDOeuvre += (decimal)(mainOeuvreQuantity * mainOeuvrePriceWorkPrice);
                            }
                        }
                        // Rounded once, halves away from zero, so a total of 35.5 becomes 36 and
                        // 35.49 becomes 35.
                        intervCoutTotalMainDOeuvre = Math.Round(intervCoutTotalMainDOeuvre, 0, MidpointRounding.AwayFromZero);
                        drGetCurrency.Close();
                    }

                    // Récupération de la liste des materiels
                    if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_LISTE_MATERIEL"))
                    {
                        // Equipment linked to the action through ActionSupport_Equipment, one
                        // entry per equipment name, ranked by the smallest SupportOrder under that
                        // name.
                        strRequest = @"
								SELECT 
									PV.Equipment.Name,
									MIN(PV.ActionSupport_Equipment.SupportOrder) AS Minimum
								FROM
									PV.Equipment
									INNER JOIN PV.ActionSupport_Equipment ON PV.Equipment.DomainId = PV.ActionSupport_Equipment.DomainId AND PV.Equipment.Id = PV.ActionSupport_Equipment.EquipmentId
								WHERE
									PV.Equipment.DomainId = @DomainId
									AND PV.ActionSupport_Equipment.ActionId = @ActionId
									GROUP BY PV.Equipment.Name
									ORDER BY Minimum;
								";
                        cmdGetSolutionCurrency = connectLocal.CreateSqlCommand(strRequest);
                        cmdGetSolutionCurrency.Parameters.Clear();
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));


                        drGetCurrency = cmdGetSolutionCurrency.ExecuteReader();
                        while (drGetCurrency.Read())
                        {
                            // Séparateur uniquemnt si il y a des données à sauvegarder
                            if (!String.IsNullOrEmpty(intervListMatriel))
                                intervListMatriel += ", ";
                            // Names are joined with ', '; an action with no equipment gives an
                            // empty string.
                            intervListMatriel += SqlQueryService.GetStringFromDataReader(drGetCurrency, "Name");
                        }
                        drGetCurrency.Close();
                    }

                    // Récupération de la liste des materiels avec commentaire
                    if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_LISTE_MATERIEL_AVEC_COMMENTAIRES"))
                    {
                        // Grouping by name and comment gives one entry per pair, so the same
                        // equipment name with two different comments is listed twice.
                        strRequest = @"
								SELECT 
									PV.Equipment.Name,
                                    PV.Equipment.Comment,
									MIN(PV.ActionSupport_Equipment.SupportOrder) AS Minimum
								FROM
									PV.Equipment
									INNER JOIN PV.ActionSupport_Equipment ON PV.Equipment.DomainId = PV.ActionSupport_Equipment.DomainId AND PV.Equipment.Id = PV.ActionSupport_Equipment.EquipmentId
								WHERE
									PV.Equipment.DomainId = @DomainId
									AND PV.ActionSupport_Equipment.ActionId = @ActionId
									GROUP BY PV.Equipment.Name, PV.Equipment.Comment
									ORDER BY Minimum;
								";
                        cmdGetSolutionCurrency = connectLocal.CreateSqlCommand(strRequest);
                        cmdGetSolutionCurrency.Parameters.Clear();
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));


                        drGetCurrency = cmdGetSolutionCurrency.ExecuteReader();
                        while (drGetCurrency.Read())
                        {
                            // Séparateur uniquemnt si il y a des données à sauvegarder
                            if (intervListMatrielAvecCommentaire.Length > 0)
                                intervListMatrielAvecCommentaire.Append(", ");
                            intervListMatrielAvecCommentaire.Append(SqlQueryService.GetStringFromDataReader(drGetCurrency, "Name"));
                            // The comment is added in parentheses only when it is not empty.
                            intervListMatrielAvecCommentaire.Append(StringHelper.IsNullOrEmpty(SqlQueryService.GetStringFromDataReader(drGetCurrency, "Comment")) ? "" : " (" + SqlQueryService.GetStringFromDataReader(drGetCurrency, "Comment") + ")");
                        }
                        drGetCurrency.Close();
                    }

                    // Récupération de la liste des materiels selon l'ordre
                    if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_LISTE_NUM_ORDRE_MATERIEL"))
                    {
                        // Ranked by each equipment's own EquipmentOrder rather than by support
                        // order, the smallest one taken when several equipments share a name.
                        strRequest = @"
								SELECT 
									PV.Equipment.Name,
									MIN(PV.Equipment.EquipmentOrder) AS EquipmentOrder
								FROM
									PV.Equipment
									INNER JOIN PV.ActionSupport_Equipment ON PV.Equipment.DomainId = PV.ActionSupport_Equipment.DomainId AND PV.Equipment.Id = PV.ActionSupport_Equipment.EquipmentId
								WHERE
									PV.Equipment.DomainId = @DomainId
									AND PV.ActionSupport_Equipment.ActionId = @ActionId
									GROUP BY PV.Equipment.Name
									ORDER BY EquipmentOrder;
								";
                        cmdGetSolutionCurrency = connectLocal.CreateSqlCommand(strRequest);
                        cmdGetSolutionCurrency.Parameters.Clear();
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));


                        drGetCurrency = cmdGetSolutionCurrency.ExecuteReader();
                        while (drGetCurrency.Read())
                        {
                            // Séparateur uniquemnt si il y a des données à sauvegarder
                            if (SqlQueryService.GetIntFromDataReader(drGetCurrency, "EquipmentOrder") > 0)
                            {
                                if (!String.IsNullOrEmpty(intervListNumOrdreMatriel))
                                    intervListNumOrdreMatriel += ", ";
                                // Only orders above 0 are printed, so orders 0, 1 and 4 give '1,
                                // 4'.
                                intervListNumOrdreMatriel += SqlQueryService.GetIntFromDataReader(drGetCurrency, "EquipmentOrder");
                            }
                        }
                        drGetCurrency.Close();
                    }


                    // Récupération de la liste des materiels avec heures
                    if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_LISTE_MATERIEL_AVEC_HEURES"))
                    {
                        // Duration is grouped, not summed, as in the labour-with-hours list, so
                        // equipment used for different durations appears once for each duration.
                        strRequest = @"
								SELECT 
									PV.Equipment.Name,
                                    PV.ActionSupport_Equipment.Duration,
									MIN(PV.ActionSupport_Equipment.SupportOrder) AS Minimum
								FROM
									PV.Equipment
									INNER JOIN PV.ActionSupport_Equipment ON PV.Equipment.DomainId = PV.ActionSupport_Equipment.DomainId AND PV.Equipment.Id = PV.ActionSupport_Equipment.EquipmentId
								WHERE
									PV.Equipment.DomainId = @DomainId
									AND PV.ActionSupport_Equipment.ActionId = @ActionId
									GROUP BY PV.Equipment.Name, PV.ActionSupport_Equipment.Duration
									ORDER BY Minimum;
								";
                        cmdGetSolutionCurrency = connectLocal.CreateSqlCommand(strRequest);
                        cmdGetSolutionCurrency.Parameters.Clear();
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));


                        drGetCurrency = cmdGetSolutionCurrency.ExecuteReader();
                        while (drGetCurrency.Read())
                        {
                            // Séparateur uniquemnt si il y a des données à sauvegarder
                            if (!String.IsNullOrEmpty(intervListMatrielAvecHeure))
                                intervListMatrielAvecHeure += ", ";
                            decimalValue = SqlQueryService.GetDecimalFromDataReader(drGetCurrency, "Duration");
                            string duration = string.Empty;
                            // Il y a des durée de passé
                            if (decimalValue != 0)
                            {
                                // Nombre d'heure
                                if (decimalValue / 60 < 1)
                                    duration = "0h";
                                else
                                    duration = Convert.ToInt32(decimal.Truncate(decimalValue / 60)).ToString(CultureInfo.InvariantCulture) + "h";
                                // minutes
                                if (decimalValue % 60 == 0)
                                    duration += "00";
                                else if (Convert.ToInt32(decimalValue % 60) < 10)
                                    duration += "0" + Convert.ToInt32(decimalValue % 60).ToString(CultureInfo.InvariantCulture);
                                else
                                    duration += Convert.ToInt32(decimalValue % 60).ToString(CultureInfo.InvariantCulture);

                                // Formatted like the labour durations: 75 gives 'Name (1h15)',
                                // while a zero duration takes the else branch and prints the name
                                // alone.
                                intervListMatrielAvecHeure += SqlQueryService.GetStringFromDataReader(drGetCurrency, "Name") + " (" + duration + ")";
                            }
                            else
                                intervListMatrielAvecHeure += SqlQueryService.GetStringFromDataReader(drGetCurrency, "Name");
                        }
                        drGetCurrency.Close();
                    }

                    // Récupération de la liste des materiels 
                    if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_LISTE_MATERIEL_TOTALE_AVEC_HEURES"))
                    {
                        // Durations are summed per equipment name over all supports, and the
                        // smallest SupportOrder sets its place in the list.
                        strRequest = @"
								SELECT 
									PV.Equipment.Name,
                                    SUM(PV.ActionSupport_Equipment.Duration) AS Duration,
									MIN(PV.ActionSupport_Equipment.SupportOrder) AS Minimum
								FROM
									PV.Equipment
									INNER JOIN PV.ActionSupport_Equipment ON PV.Equipment.DomainId = PV.ActionSupport_Equipment.DomainId AND PV.Equipment.Id = PV.ActionSupport_Equipment.EquipmentId
								WHERE
									PV.Equipment.DomainId = @DomainId
									AND PV.ActionSupport_Equipment.ActionId = @ActionId
									GROUP BY PV.Equipment.Name
									ORDER BY Minimum;
								";
                        cmdGetSolutionCurrency = connectLocal.CreateSqlCommand(strRequest);
                        cmdGetSolutionCurrency.Parameters.Clear();
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));


                        drGetCurrency = cmdGetSolutionCurrency.ExecuteReader();
                        while (drGetCurrency.Read())
                        {
                            // Séparateur uniquemnt si il y a des données à sauvegarder
                            if (!String.IsNullOrEmpty(intervListMatrielTotaleAvecHeure))
                                intervListMatrielTotaleAvecHeure += ", ";
                            decimalValue = SqlQueryService.GetDecimalFromDataReader(drGetCurrency, "Duration");
                            string duration = string.Empty;
                            // Il y a des durée de passé
                            if (decimalValue != 0)
                            {
                                // Same 0.001 nudge as for labour: summed equipment durations
                                // ending in .5 minutes round their minutes up rather than to the
                                // nearest even number.
                                decimalValue += (decimal)0.001;
                                // Nombre d'heure
                                if (decimalValue / 60 < 1)
                                    duration = "0h";
                                else
                                    duration = Convert.ToInt32(decimal.Truncate(decimalValue / 60)).ToString(CultureInfo.InvariantCulture) + "h";
                                // minutes
                                if (decimalValue % 60 == 0)
                                    duration += "00";
                                else if (Convert.ToInt32(decimalValue % 60) < 10)
                                    duration += "0" + Convert.ToInt32(decimalValue % 60).ToString(CultureInfo.InvariantCulture);
                                else
                                    duration += Convert.ToInt32(decimalValue % 60).ToString(CultureInfo.InvariantCulture);

                                // With the nudge, a summed 30.5 becomes 30.501 and prints as 'Name
                                // (0h31)'; converting 30.5 directly would round to even and print
                                // 'Name (0h30)'.
                                intervListMatrielTotaleAvecHeure += SqlQueryService.GetStringFromDataReader(drGetCurrency, "Name") + " (" + duration + ")";
                            }
                            else
                                intervListMatrielTotaleAvecHeure += SqlQueryService.GetStringFromDataReader(drGetCurrency, "Name");
                        }
                        drGetCurrency.Close();
                    }

                    // Récupération des materiels avec leurs couts
                    if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_LISTE_MATERIEL_ET_COUT_TOTALE_AVEC_HEURES"))
                    {
                        // The same rights and currency lookup as in the labour cost list, again on
                        // the caller's connect and with its messages kept in localBusinessResult2.
                        BusinessResult localBusinessResult2 = new BusinessResult();
                        FunctionManager fManager = Lanlavik.PV.Common.Right.ComputeRightDalService.GetFunctions(connect, localBusinessResult2, false);
                        decimal? price = null;
                        string currencySymbol = FunctionManagerServerHelper.GetSolutionManagedCountryCurrencySymbol(fManager, localBusinessResult2);
                        string strCompleteCurrency = string.Empty;

                        // Chargement des prix
                        SqlMetaData[] metaData = EquipmentPriceDataRecord.CreateMetaData();
                        // The metadata describes PV.EquipmentPriceTableType; the loaded prices are
                        // copied into these records and sent with the query as the
                        // @EquipmentPrices table-valued parameter.
                        List<SqlDataRecord> listEquipmentPriceDataRecord = EquipmentPriceDataRecord.CreateSqlDataRecord();
                        // Unlike the currency lookup, the price loader reports into businessResult
                        // itself, and it works on the caller's connect.
                        EquipmentPriceLoader equipmentPriceLoader = new EquipmentPriceLoader(businessResult, connect);
                        // Item1 and Item2 are passed to Load in swapped order. Keep that order as
                        // it stands, because it matches the names the tuple method gives them.
                        Tuple<HashSet<Guid>, HashSet<Guid>> equipmentIdAndHarvestYearIds = equipmentPriceLoader.GetHarvestYearIdsEquipmentIds(new[] { actionId }, null, null, null);
                        // Les unité utilisées ne son pas les mêmes selon le type de prix et selon le type d'affichage à l'écran : les heures
                        // sont utilisé quand le prix est à l'heure, sinon c'est la surface
                        EquipmentPrices equipmentPrices = equipmentPriceLoader.Load(equipmentIdAndHarvestYearIds.Item2, equipmentIdAndHarvestYearIds.Item1, null);
                        // Insert fills listEquipmentPriceDataRecord in place from
                        // equipmentPrices.Content; its Count later decides whether the table
                        // parameter is sent as null.
                        EquipmentPriceDataRecord.Insert(listEquipmentPriceDataRecord, metaData, equipmentPrices.Content);

                        // Durations and worked surfaces are summed per equipment and price; each
                        // equipment finds its price in @EquipmentPrices by equipment, domain and
                        // the action's harvest year, so an equipment without a loaded price gets
                        // NULL price and unit.
                        strRequest = @"
								SELECT 
									PV.Equipment.Name,
                                    SUM(PV.ActionSupport_Equipment.Duration) AS Duration,
									MIN(PV.ActionSupport_Equipment.SupportOrder) AS Minimum,
                                    SUM(PV.ActionSupport.WorkedSurface) AS WorkedSurface,
                                    Eq.Price,
                                    Eq.IsHourUnit
                                    
								FROM
									PV.Equipment
									INNER JOIN PV.ActionSupport_Equipment ON PV.Equipment.DomainId = PV.ActionSupport_Equipment.DomainId AND PV.Equipment.Id = PV.ActionSupport_Equipment.EquipmentId
                                    INNER JOIN PV.Action ON (PV.Action.DomainId = PV.ActionSupport_Equipment.DomainId AND PV.Action.Id = PV.ActionSupport_Equipment.ActionId)                                    
                                    INNER JOIN PV.ActionSupport ON (PV.ActionSupport.DomainId = PV.ActionSupport_Equipment.DomainId AND PV.ActionSupport.ActionId = PV.Action.Id AND PV.ActionSupport.SupportId = PV.ActionSupport_Equipment.SupportId)
                                    LEFT OUTER JOIN @EquipmentPrices Eq ON (PV.Equipment.DomainId = Eq.DomainId AND Eq.EquipmentId = PV.Equipment.Id AND Eq.HarvestYearId = PV.Action.HarvestYearId)
								WHERE
									PV.Equipment.DomainId = @DomainId
									AND PV.ActionSupport_Equipment.ActionId = @ActionId
									GROUP BY PV.Equipment.Name, Eq.Price, Eq.IsHourUnit
									ORDER BY Minimum;
								";
                        cmdGetSolutionCurrency = connectLocal.CreateSqlCommand(strRequest);
                        cmdGetSolutionCurrency.Parameters.Clear();
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                        // When the loader returns no prices, null is passed for the table-valued
                        // parameter, so the outer join to Eq yields null prices and every cost
                        // stays 0.
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateSqlDataRecordParameter("@EquipmentPrices", "PV.EquipmentPriceTableType", listEquipmentPriceDataRecord.Count > 0 ? listEquipmentPriceDataRecord : null));


                        drGetCurrency = cmdGetSolutionCurrency.ExecuteReader();
                        while (drGetCurrency.Read())
                        {
                            cost = 0;
                            // Séparateur uniquemnt si il y a des données à sauvegarder
                            if (!String.IsNullOrEmpty(intervListMatrielEtCoutAvecHeures))
                                intervListMatrielEtCoutAvecHeures += ", ";
                            decimalValue = SqlQueryService.GetDecimalFromDataReader(drGetCurrency, "Duration");
                            short? eqIsHourUnit = SqlQueryService.GetNullableSmallIntFromDataReader(drGetCurrency, "IsHourUnit");
                            // An hourly price of 0.5 over a duration of 120 costs 60; a surface
                            // price of 0.02 over a worked surface of 20000 costs 400. Each product
                            // is rounded, scaled by the multiplier and rounded again.
                            price = SqlQueryService.GetNullableDecimalFromDataReader(drGetCurrency, "Price");
                            // realSurface is reused here for the per-row worked surface, which
                            // overwrites the action total. The yield coefficient computed earlier
                            // is not affected, because it was already calculated.
                            realSurface = SqlQueryService.GetDecimalFromDataReader(drGetCurrency, "WorkedSurface");

                            // Rows with no price or a zero price keep a cost of 0 but are still
                            // listed. An IsHourUnit value of 1 bills by minutes of duration; any
                            // other value, including null, bills by the worked surface of the row.
                            if (price != null && price > 0)
                            {
                                // Heure
                                if (eqIsHourUnit == 1)
                                    cost += Math.Round(Math.Round((((decimal)price * decimalValue)) + (decimal)0.001, 0, MidpointRounding.AwayFromZero) * unitYieldMostRepresentative, 0, MidpointRounding.AwayFromZero);
                                // Surface
                                else
                                    cost += Math.Round(Math.Round((((decimal)price * realSurface)) + (decimal)0.001, 0, MidpointRounding.AwayFromZero) * unitYieldMostRepresentative, 0, MidpointRounding.AwayFromZero);
                            }

                            if (!String.IsNullOrEmpty(strUnitYieldForPieceWorkUnit))
                                strCompleteCurrency = currencySymbol + " / " + strUnitYieldForPieceWorkUnit;
                            else
                                strCompleteCurrency = currencySymbol;

                            string duration = string.Empty;
                            // Il y a des durée de passé

                            if (decimalValue != 0)
                            {
                                // Durations are rounded to whole minutes, halves away from zero,
                                // before formatting, so this list needs no 0.001 nudge.
                                decimalValue = Math.Round(decimalValue, 0, MidpointRounding.AwayFromZero);
                                // Nombre d'heure
                                if (decimalValue / 60 < 1)
                                    duration = "0h";
                                else
                                    duration = Convert.ToInt32(decimal.Truncate(decimalValue / 60)).ToString(CultureInfo.InvariantCulture) + "h";
                                // minutes
                                if (decimalValue % 60 == 0)
                                    duration += "00";
                                else if (Convert.ToInt32(decimalValue % 60) < 10)
                                    duration += "0" + Convert.ToInt32(decimalValue % 60).ToString(CultureInfo.InvariantCulture);
                                else
                                    duration += Convert.ToInt32(decimalValue % 60).ToString(CultureInfo.InvariantCulture);

                                // Entries read 'Name (2h00 - 60 symbol)' with a duration and 'Name
                                // (60 symbol)' without; unlike the labour cost list there is no
                                // quantity part.
                                intervListMatrielEtCoutAvecHeures += SqlQueryService.GetStringFromDataReader(drGetCurrency, "Name") + " (" + duration + " - "
                                                                     + cost.ToString() + " " + strCompleteCurrency + ")";
                            }
                            else
                                intervListMatrielEtCoutAvecHeures += SqlQueryService.GetStringFromDataReader(drGetCurrency, "Name") + " (" + cost.ToString() + " " + strCompleteCurrency + ")";
                        }
                        drGetCurrency.Close();
                    }

                    // Récupération du cout total des materiels
                    if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_COUT_TOTAL_MATERIEL"))
                    {
                        // Prices are loaded again exactly as in the equipment cost list, because
                        // this block can run without that one.
                        decimal? price = null;

                        // Chargement des prix
                        SqlMetaData[] metaData = EquipmentPriceDataRecord.CreateMetaData();
                        List<SqlDataRecord> listEquipmentPriceDataRecord = EquipmentPriceDataRecord.CreateSqlDataRecord();
                        EquipmentPriceLoader equipmentPriceLoader = new EquipmentPriceLoader(businessResult, connect);
                        Tuple<HashSet<Guid>, HashSet<Guid>> equipmentIdAndHarvestYearIds = equipmentPriceLoader.GetHarvestYearIdsEquipmentIds(new[] { actionId }, null, null, null);
                        EquipmentPrices equipmentPrices = equipmentPriceLoader.Load(equipmentIdAndHarvestYearIds.Item2, equipmentIdAndHarvestYearIds.Item1, null);
                        EquipmentPriceDataRecord.Insert(listEquipmentPriceDataRecord, metaData, equipmentPrices.Content);

                        // Rows are not grouped, so each equipment-support link counts its own
                        // duration or worked surface once.
                        strRequest = @"
								SELECT 
                                    PV.ActionSupport_Equipment.Duration AS Duration,
                                    PV.ActionSupport.WorkedSurface AS WorkedSurface,
                                    Eq.Price,
                                    Eq.IsHourUnit                                    
								FROM
									PV.Equipment
									INNER JOIN PV.ActionSupport_Equipment ON PV.Equipment.DomainId = PV.ActionSupport_Equipment.DomainId AND PV.Equipment.Id = PV.ActionSupport_Equipment.EquipmentId
                                    INNER JOIN PV.Action ON (PV.Action.DomainId = PV.ActionSupport_Equipment.DomainId AND PV.Action.Id = PV.ActionSupport_Equipment.ActionId)
                                    INNER JOIN PV.ActionSupport ON (PV.ActionSupport.DomainId = PV.ActionSupport_Equipment.DomainId AND PV.ActionSupport.ActionId = PV.Action.Id AND PV.ActionSupport.SupportId = PV.ActionSupport_Equipment.SupportId)                                    
                                    LEFT OUTER JOIN @EquipmentPrices Eq ON (PV.Equipment.DomainId = Eq.DomainId AND Eq.EquipmentId = PV.Equipment.Id AND Eq.HarvestYearId = PV.Action.HarvestYearId)
								WHERE
									PV.Equipment.DomainId = @DomainId
									AND 
                                    PV.ActionSupport_Equipment.ActionId = @ActionId ;
								";
                        cmdGetSolutionCurrency = connectLocal.CreateSqlCommand(strRequest);
                        cmdGetSolutionCurrency.Parameters.Clear();
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateSqlDataRecordParameter("@EquipmentPrices", "PV.EquipmentPriceTableType", listEquipmentPriceDataRecord.Count > 0 ? listEquipmentPriceDataRecord : null));

                        drGetCurrency = cmdGetSolutionCurrency.ExecuteReader();
                        while (drGetCurrency.Read())
                        {
                            decimalValue = SqlQueryService.GetDecimalFromDataReader(drGetCurrency, "Duration");
                            short? eqIsHourUnit = SqlQueryService.GetNullableSmallIntFromDataReader(drGetCurrency, "IsHourUnit");
                            price = SqlQueryService.GetNullableDecimalFromDataReader(drGetCurrency, "Price");
                            realSurface = SqlQueryService.GetDecimalFromDataReader(drGetCurrency, "WorkedSurface");

                            // Unlike the equipment list, the total counts any non-null price,
                            // including zero or negative values. Rows are summed unrounded and
                            // rounded once after the loop.
                            if (price != null)
                            {
                                // Heure
                                if (eqIsHourUnit == 1)
                                    intervCoutTotalMateriel += ((decimal)price * decimalValue);
                                // surface
                                else
                                    intervCoutTotalMateriel += ((decimal)price * realSurface);
                            }

                        }
                        // Hourly and surface rows are summed before rounding, so 0.5 × 120 plus
                        // 0.02 × 19975 gives 459.5, which rounds away from zero to 460; no
                        // multiplier applies here.
                        intervCoutTotalMateriel = Math.Round(intervCoutTotalMateriel, 0, MidpointRounding.AwayFromZero);
                        drGetCurrency.Close();
                    }

                    // Récupération du drapeau permettant de savoir si il y a eu des appros
                    if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_A_DES_APPROS"))
                    {
                        // The batch tells whether the action has at least one supply link on any
                        // of its supports.
                        strRequest = @"IF EXISTS(
											SELECT
												PV.ActionSupport_Supply.SupplyId
											FROM
												PV.ActionSupport_Supply                        
											WHERE 
												PV.ActionSupport_Supply.DomainId = @DomainId
												AND
												PV.ActionSupport_Supply.ActionId = @ActionId
										)
								SELECT 1
								ELSE
								SELECT 0";

                        cmdGetSolutionCurrency = connectLocal.CreateSqlCommand(strRequest);
                        cmdGetSolutionCurrency.Parameters.Clear();
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));

                        try
                        {
                            // The batch always selects the literal 1 or 0, so ExecuteScalar
                            // returns a non-null int here.
                            if ((int)cmdGetSolutionCurrency.ExecuteScalar() > 0)
                                intervADesAppros = 1;
                        }
                        catch (SqlException ex)
                        {
                            (new SqlDataExceptionHandler<object>()).Analyze(ex, businessResult);
                            throw;
                        }
                    }

                    // Récupération du drapeau permettant de savoir si il y a eu des production récoltées
                    if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_A_DES_PR"))
                    {
                        // The same existence test as for supplies, this time on the action's
                        // harvest links.
                        strRequest = @"IF EXISTS(
											SELECT
												PV.ActionSupport_Harvest.HarvestId
											FROM
												PV.ActionSupport_Harvest                       
											WHERE 
												PV.ActionSupport_Harvest.DomainId = @DomainId
												AND
												PV.ActionSupport_Harvest.ActionId = @ActionId
										)
								SELECT 1
								ELSE
								SELECT 0";

                        cmdGetSolutionCurrency = connectLocal.CreateSqlCommand(strRequest);
                        cmdGetSolutionCurrency.Parameters.Clear();
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));

                        try
                        {
                            if ((int)cmdGetSolutionCurrency.ExecuteScalar() > 0)
                                intervADesPr = 1;
                        }
                        catch (SqlException ex)
                        {
                            (new SqlDataExceptionHandler<object>()).Analyze(ex, businessResult);
                            throw;
                        }
                    }

                    // Récupération du nombre que d'approvisionnements sur l'intervention
                    if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_NOMBRE_APPROS"))
                    {
                        strRequest = @"SELECT
									COUNT(PV.ActionSupport_Supply.SupplyId) as SUPPLY_NUMBER,
									PV.ActionSupport_Supply.SupportId
								FROM
									PV.ActionSupport_Supply 
								WHERE
									PV.ActionSupport_Supply.DomainId = @DomainId
									AND
									PV.ActionSupport_Supply.ActionId = @ActionId 
								GROUP BY
									SupportId ";
                        cmdGetSolutionCurrency = connectLocal.CreateSqlCommand(strRequest);
                        cmdGetSolutionCurrency.Parameters.Clear();
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));

                        try
                        {
                            drGetCurrency = cmdGetSolutionCurrency.ExecuteReader();
                            // The query groups by SupportId and only the first row is read, so the
                            // value is the supply count of a single support, not a sum over the
                            // supports.
                            if (drGetCurrency.Read())
                                intervNombreAppros = SqlQueryService.GetIntFromDataReader(drGetCurrency, "SUPPLY_NUMBER");
                            drGetCurrency.Close();
                        }
                        catch (SqlException ex)
                        {
                            (new SqlDataExceptionHandler<object>()).Analyze(ex, businessResult);
                            throw;
                        }

                    }

                    // Récupération du nombre de parcellessur l'intervention
                    if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_NOMBRE_PARCELLES"))
                    {
                        strRequest = @"SELECT
									COUNT(PV.ActionSupport.SupportId) as SUPPORT_NUMBER					
								FROM
									PV.ActionSupport 
								WHERE
									PV.ActionSupport.DomainId = @DomainId
									AND
									PV.ActionSupport.ActionId = @ActionId 
								GROUP BY
									ActionId ";
                        cmdGetSolutionCurrency = connectLocal.CreateSqlCommand(strRequest);
                        cmdGetSolutionCurrency.Parameters.Clear();
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));

                        try
                        {
                            drGetCurrency = cmdGetSolutionCurrency.ExecuteReader();
                            // Grouping by ActionId yields at most one row, so one Read gives the
                            // number of supports of the action. With no supports there is no row
                            // and the value stays 0.
                            if (drGetCurrency.Read())
                                intervNombreParcelles = SqlQueryService.GetIntFromDataReader(drGetCurrency, "SUPPORT_NUMBER");
                            drGetCurrency.Close();
                        }
                        catch (SqlException ex)
                        {
                            (new SqlDataExceptionHandler<object>()).Analyze(ex, businessResult);
                            throw;
                        }

                    }

                    // Récupération du nombre de productions recoltées sur l'intervention
                    if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_NOMBRE_PR"))
                    {
                        strRequest = @"SELECT
									COUNT(PV.ActionSupport_Harvest.HarvestId) as HARVEST_NUMBER,
									PV.ActionSupport_Harvest.SupportId
								FROM
									PV.ActionSupport_Harvest 
								WHERE
									PV.ActionSupport_Harvest.DomainId = @DomainId
									AND
									PV.ActionSupport_Harvest.ActionId = @ActionId 
								GROUP BY
									SupportId ";
                        cmdGetSolutionCurrency = connectLocal.CreateSqlCommand(strRequest);
                        cmdGetSolutionCurrency.Parameters.Clear();
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));

                        try
                        {
                            drGetCurrency = cmdGetSolutionCurrency.ExecuteReader();
                            // Only the first row is read, so the value is the harvest count of one
                            // support.
                            if (drGetCurrency.Read())
                                intervNombrePr = SqlQueryService.GetIntFromDataReader(drGetCurrency, "HARVEST_NUMBER");
                            drGetCurrency.Close();
                        }
                        catch (SqlException ex)
                        {
                            (new SqlDataExceptionHandler<object>()).Analyze(ex, businessResult);
                            throw;
                        }
                    }

                    // Récupération du délai de rentrée maximal des approvisionnements de l'intervention
                    if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_DELAI_RENTREE_TOUS_APPRO"))
                    {
                        // MAX runs over every supply of the action that has a Phyto row; supplies
                        // without one add NULL, which MAX ignores, so the result is NULL only when
                        // no phyto of the action carries a delay.
                        strRequest = @"SELECT
									MAX(PV.Phyto.OutdoorReentryDelay) AS INTERV_DELAI_RENTREE_TOUS_APPRO,
									PV.Action.Id
								FROM
									PV.Action
									LEFT OUTER JOIN PV.ActionSupply ON PV.ActionSupply.ActionId = PV.Action.Id
									LEFT OUTER JOIN PV.Phyto ON PV.Phyto.PhytoId = PV.ActionSupply.SupplyId
								WHERE
									PV.Action.DomainId = @DomainId
									AND
									PV.Action.Id = @ActionId 
								GROUP BY
									PV.Action.Id ";
                        cmdGetSolutionCurrency = connectLocal.CreateSqlCommand(strRequest);
                        cmdGetSolutionCurrency.Parameters.Clear();
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));

                        try
                        {
                            drGetCurrency = cmdGetSolutionCurrency.ExecuteReader();
                            // The query groups by the single action id, so there is at most one
                            // row; with no matching action nothing is read and the value stays
                            // null.
                            if (drGetCurrency.Read())
                                intervDelaiRentreeTousApproTemp = SqlQueryService.GetNullableIntFromDataReader(drGetCurrency, "INTERV_DELAI_RENTREE_TOUS_APPRO");
                            drGetCurrency.Close();
                        }
                        catch (SqlException ex)
                        {
                            (new SqlDataExceptionHandler<object>()).Analyze(ex, businessResult);
                            throw;
                        }
                    }

                    // Récupération du drapeau permettant de savoir intervention gère le volume de bouillie
                    if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_GERE_VOLUME_BOUILLIE"))
                    {
                        // Reads the operation's DisplayDrenchVolume for the action; with no
                        // matching operation no row comes back and the flag stays 0.
                        strRequest = @"
									SELECT 
										PV.Operation.DisplayDrenchVolume
									FROM
										PV.Action
										INNER JOIN PV.Operation ON PV.Operation.DomainId = PV.Action.DomainId AND PV.Operation.Id = PV.Action.OperationId
									WHERE
										PV.Operation.DomainId = @DomainId
										AND
										PV.Action.Id = @ActionId ;
								";
                        cmdGetSolutionCurrency = connectLocal.CreateSqlCommand(strRequest);
                        cmdGetSolutionCurrency.Parameters.Clear();
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));


                        try
                        {
                            drGetCurrency = cmdGetSolutionCurrency.ExecuteReader();
                            if (drGetCurrency.Read())
                                intervGereVolumeBouillie = SqlQueryService.GetSmallIntFromDataReader(drGetCurrency, "DisplayDrenchVolume");
                            drGetCurrency.Close();
                        }
                        catch (SqlException ex)
                        {
                            (new SqlDataExceptionHandler<object>()).Analyze(ex, businessResult);
                            throw;
                        }
                    }

                    // Récupération de la liste des communes
                    if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_LISTE_DES_COMMUNES"))
                    {
                        // DISTINCT keeps one entry per city name, and with no ORDER BY the order
                        // of names is whatever the server returns. The WHERE test on
                        // PV.Plot.DomainId drops the rows the left joins would keep for supports
                        // without a plot.
                        strRequest = @"SELECT DISTINCT
										PV.City.Name
									FROM
										PV.Action
										LEFT OUTER JOIN PV.ActionSupport ON (PV.ActionSupport.ActionId = PV.Action.Id AND PV.ActionSupport.DomainId = PV.Action.DomainId)
										LEFT OUTER JOIN PV.Plot ON (PV.Plot.SupportId = PV.ActionSupport.SupportId AND PV.Plot.DomainId = PV.ActionSupport.DomainId)                                        
										LEFT OUTER JOIN PV.City ON (PV.City.Id = PV.Plot.CityId AND PV.City.DomainId = PV.Plot.DomainId)
									WHERE
										PV.Action.Id = @ActionId
										AND
										PV.Plot.DomainId = @DomainId ";
                        // The same optional farm filter as for the surface totals.
                        if (farmId != Guid.Empty)
                            strRequest += " AND PV.Plot.FarmId = @FarmId ";


                        cmdGetSolutionCurrency = connectLocal.CreateSqlCommand(strRequest);
                        cmdGetSolutionCurrency.Parameters.Clear();
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                        if (farmId != Guid.Empty)
                            cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));

                        try
                        {
                            drGetCurrency = cmdGetSolutionCurrency.ExecuteReader();
                            while (drGetCurrency.Read())
                            {
                                if (!String.IsNullOrEmpty(intervListDesCommunes))
                                    intervListDesCommunes += ", ";
                                intervListDesCommunes += SqlQueryService.GetStringFromDataReader(drGetCurrency, "Name");
                            }
                            drGetCurrency.Close();
                        }
                        catch (SqlException ex)
                        {
                            (new SqlDataExceptionHandler<object>()).Analyze(ex, businessResult);
                            throw;
                        }
                    }

                    // Récupération de la valeur maximale du DAR
                    // Récupération de la valeur maximale du ZNT
                    // Récupération de la date de récolte possible
                    if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_MAX_DAR") || filter.UsedFields.Contains("INTERV_MAX_DAR_PLUS_1") ||
                          filter.UsedFields.Contains("INTERV_DATE_REC_POSSIBLE_PLUS_1") || filter.UsedFields.Contains("INTERV_MAX_ZNT") || filter.UsedFields.Contains("INTERV_ZNT_A_RESPECTER"))
                    {
                        // Support ids of the action's plots; they feed both the approved-use
                        // lookup and the ZNT-respect plot query.
                        List<Guid> supportIds = new List<Guid>();
                        // The WHERE test on PV.Plot.DomainId makes the left joins act as inner
                        // ones, so only supports with a plot in the domain are returned.
                        strRequest = @"SELECT
											PV.ActionSupport.SupportId,
                                            PV.Action.StartingDate
									FROM
											PV.Action
											LEFT OUTER JOIN PV.ActionSupport ON (PV.ActionSupport.ActionId = PV.Action.Id AND PV.ActionSupport.DomainId = PV.Action.DomainId)
											LEFT OUTER JOIN PV.Plot ON (PV.Plot.SupportId = PV.ActionSupport.SupportId AND PV.Plot.DomainId = PV.ActionSupport.DomainId)
									WHERE
											PV.Action.Id = @ActionId
											AND
											PV.Plot.DomainId = @DomainId ";
                        // With a farm filter, only that farm's plots feed the support list used by
                        // the DAR and ZNT queries.
                        if (farmId != Guid.Empty)
                            strRequest += " AND PV.Plot.FarmId = @FarmId ";


                        cmdGetSolutionCurrency = connectLocal.CreateSqlCommand(strRequest);
                        cmdGetSolutionCurrency.Parameters.Clear();
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                        if (farmId != Guid.Empty)
                            cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));

                        try
                        {
                            drGetCurrency = cmdGetSolutionCurrency.ExecuteReader();
                            while (drGetCurrency.Read())
                            {
                                // Every row carries the same action starting date, so the last row
                                // read is as good as any.
                                actionStartingDate = SqlQueryService.GetDateFromDataReader(drGetCurrency, "StartingDate", DateTimeKind.Unspecified);
                                Guid supportId = SqlQueryService.GetGuidFromDataReader(drGetCurrency, "SupportId");
                                // One entry per plot row, so a support with several plots appears
                                // several times in the list.
                                supportIds.Add(supportId);
                            }
                            drGetCurrency.Close();
                        }
                        catch (SqlException ex)
                        {
                            (new SqlDataExceptionHandler<object>()).Analyze(ex, businessResult);
                            throw;
                        }

                        // The call fills both collections in place; only the dictionary is read
                        // afterwards.
                        Dictionary<Guid, List<Guid>> approvedPhytoUseIdsBySupportId = new Dictionary<Guid, List<Guid>>();
                        List<Guid> phytoUseIdsWithoutApprovalFromAnySuppotId = new List<Guid>();
                        PhytoDiagnosisManagerService phytoDiagnosisManager = new PhytoDiagnosisManagerService();
                        // Runs on connectLocal, so the lookup sees the same transaction as the
                        // queries around it.
                        phytoDiagnosisManager.GetApprovedPhytoUseIdsBySupportIds(actionId, supportIds, approvedPhytoUseIdsBySupportId, phytoUseIdsWithoutApprovalFromAnySuppotId, connectLocal);
                        // The lookup uses the action id as the key, so only entries filed under
                        // that key are used. When the key is missing or its list is empty, DAR,
                        // DAR+1, the possible harvest date and both ZNT fields keep their
                        // defaults.
                        if (approvedPhytoUseIdsBySupportId != null && approvedPhytoUseIdsBySupportId.ContainsKey(actionId))
                        {
                            List<Guid> allPhytoUseIds;
                            approvedPhytoUseIdsBySupportId.TryGetValue(actionId, out allPhytoUseIds);
                            if (allPhytoUseIds.Count > 0)
                            {
                                // The DAR part runs only for its three fields, so a request
                                // limited to the ZNT fields skips it and leaves the DAR values and
                                // the date at their defaults.
                                if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_MAX_DAR") || filter.UsedFields.Contains("INTERV_MAX_DAR_PLUS_1") ||
                                    filter.UsedFields.Contains("INTERV_DATE_REC_POSSIBLE_PLUS_1"))
                                {
                                    // Takes the highest DAR among the approved uses that apply to
                                    // the crop of a plot on the action, or to every crop when the
                                    // use's support code is 'ALLCROPS'.
                                    strRequest = @"SELECT     
														MAX(PV.PhytoUse.DAR)        AS MAX_DAR
													FROM
														PV.PhytoUse
														LEFT OUTER JOIN  PV_System.PhytoUseSupport ON PV.PhytoUse.PhytoUseSupportId = PV_System.PhytoUseSupport.Id  
														INNER JOIN  PV.ActionSupport 
														INNER JOIN  PV.Plot ON PV.Plot.SupportId = PV.ActionSupport.SupportId 
																		ON PV.PhytoUse.CropCropId = PV.Plot.CropId OR PV_System.PhytoUseSupport.Code = 'ALLCROPS' 
													WHERE
														PV.PhytoUse.DomainId = @DomainId
														AND
														PV.PhytoUse.Id IN (Select Id FROM @PhytoUseIds)
														AND
														PV.ActionSupport.ActionId = @ActionId ;";
                                    cmdGetSolutionCurrency = connectLocal.CreateSqlCommand(strRequest);
                                    cmdGetSolutionCurrency.Parameters.Clear();
                                    cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    // The approved ids travel as a table parameter read through
                                    // 'SELECT Id FROM @PhytoUseIds', so the list can hold any
                                    // number of ids.
                                    cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PhytoUseIds", allPhytoUseIds));
                                    cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));

                                    try
                                    {
                                        drGetCurrency = cmdGetSolutionCurrency.ExecuteReader();
                                        // MAX without GROUP BY returns one row, so this loop reads
                                        // it once.
                                        while (drGetCurrency.Read())
                                        {
                                            intervMaxDAR = SqlQueryService.GetIntFromDataReader(drGetCurrency, "MAX_DAR");
                                        }
                                        drGetCurrency.Close();
                                    }
                                    catch (SqlException ex)
                                    {
                                        (new SqlDataExceptionHandler<object>()).Analyze(ex, businessResult);
                                        throw;
                                    }

                                    // A DAR of 0 leaves DAR+1 at 0 and puts the possible harvest
                                    // date on the action start itself. A DAR of n puts it n+1 days
                                    // after the start; for example, a DAR of 7 gives a date 8 days
                                    // later.
                                    if (intervMaxDAR > 0)
                                    {
                                        intervMaxDARPlus1 = intervMaxDAR + 1;
                                        intervDateRecPossiblePlus1 = actionStartingDate.AddDays(intervMaxDARPlus1);
                                    }
                                    else
                                    {
                                        intervDateRecPossiblePlus1 = actionStartingDate;
                                    }
                                }
                                // The ZNT part is tested on its own, so it runs for INTERV_MAX_ZNT
                                // or INTERV_ZNT_A_RESPECTER whether or not the DAR part ran.
                                if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_MAX_ZNT") || filter.UsedFields.Contains("INTERV_ZNT_A_RESPECTER"))
                                {
                                    // Codes are cast to INT so that MAX compares them as numbers:
                                    // codes '5' and '20' give 20, where a text comparison would
                                    // give '5'. A code that is not a whole number makes the CAST,
                                    // and so the query, fail.
                                    strRequest = @"SELECT
														MAX(CAST(PV.ZNTKind.Code AS INT)) AS STR_ZNT_KIND_CODE
													FROM
														PV.PhytoUse
														LEFT OUTER JOIN PV.ZNTKind ON PV.ZNTKind.Id = PV.PhytoUse.ZNTAquaKindId
													WHERE
														PV.PhytoUse.DomainId = @DomainId
														AND
														PV.PhytoUse.Id IN (Select Id FROM @PhytoUseIds) ";
                                    cmdGetSolutionCurrency = connectLocal.CreateSqlCommand(strRequest);
                                    cmdGetSolutionCurrency.Parameters.Clear();
                                    cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PhytoUseIds", allPhytoUseIds));

                                    try
                                    {
                                        drGetCurrency = cmdGetSolutionCurrency.ExecuteReader();
                                        if (drGetCurrency.Read())
                                        {
                                            // The numeric maximum is turned back into text. A null
                                            // maximum reads as 0, so the string is never empty
                                            // once a row is read.
                                            intervMaxZNTCode = Convert.ToString(SqlQueryService.GetIntFromDataReader(drGetCurrency, "STR_ZNT_KIND_CODE"), CultureInfo.CurrentCulture);
                                        }
                                        drGetCurrency.Close();
                                    }
                                    catch (SqlException ex)
                                    {
                                        (new SqlDataExceptionHandler<object>()).Analyze(ex, businessResult);
                                        throw;
                                    }

                                    // Récupération de la ZNT
                                    if (!String.IsNullOrEmpty(intervMaxZNTCode))
                                    {
                                        // Looks up the name for that code in the @LanlavikDomainId
                                        // domain only; when no row matches, autoKeyString stays
                                        // empty while intervMaxZNTCode keeps its value.
                                        strRequest = @"SELECT
															PV.ZNTKind.Name
														FROM
															PV.ZNTKind
														WHERE
															PV.ZNTKind.DomainId = @LanlavikDomainId
															AND
															PV.ZNTKind.Code = @ZNTKindCode ;";
                                        cmdGetSolutionCurrency = connectLocal.CreateSqlCommand(strRequest);
                                        cmdGetSolutionCurrency.Parameters.Clear();
                                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateStringParameter("@ZNTKindCode", intervMaxZNTCode, false));

                                        try
                                        {
                                            drGetCurrency = cmdGetSolutionCurrency.ExecuteReader();
                                            if (drGetCurrency.Read())
                                            {
                                                autoKeyString = SqlQueryService.GetStringFromDataReader(drGetCurrency, "Name");
                                            }
                                            drGetCurrency.Close();
                                        }
                                        catch (SqlException ex)
                                        {
                                            (new SqlDataExceptionHandler<object>()).Analyze(ex, businessResult);
                                            throw;
                                        }
                                    }

                                    // Récupération ZNT traitée
                                    if ((filter.UsedFields == null || filter.UsedFields.Contains("INTERV_ZNT_A_RESPECTER")) && !String.IsNullOrEmpty(intervMaxZNTCode))
                                    {
                                        // The TOP 1 with the CASE ordering picks the domain's own
                                        // surface unit settings before the global ones. A plot is
                                        // flagged when its surface and its spreading surface for
                                        // the selected ZNT kind differ after both are rounded in
                                        // that unit.
                                        strRequest = @"
DECLARE @ZntKindId UNIQUEIDENTIFIER = (SELECT Id FROM PV.ZNTKind WHERE PV.ZNTKind.DomainId = @LanlavikDomainId AND PV.ZNTKind.Code = @MaxZntCode);

WITH Unit (Conversion, DecimalNumber) AS (
   SELECT TOP 1 U.Conversion, UPK_US.DecimalNumber
   FROM PV.UnitPlotKind_UnitSettings UPK_US
      INNER JOIN PV.Unit U ON UPK_US.UnitId = U.Id AND U.DomainId IN (@LanlavikDomainId, @DomainId)
   WHERE UPK_US.DomainId IN (@LanlavikDomainId, @DomainId) AND UnitPlotKindId = @UnitPlotKindId
   ORDER BY CASE UPK_US.DomainId WHEN @DomainId THEN 0 ELSE 1 END)
SELECT 
   CASE 
      WHEN ROUND(P.Surface / U.Conversion, U.DecimalNumber) <> ROUND(ISNULL(PlotZnt.SpreadingSurface, P.Surface) / U.Conversion, U.DecimalNumber) 
      THEN 1 
      ELSE 0 
   END AS HasZntManaged
FROM PV.Plot P
   CROSS JOIN Unit U
   LEFT OUTER JOIN PV.Plot_ZNTKind PlotZnt ON P.DomainId = PlotZnt.DomainId AND P.Id = PlotZnt.PlotId AND PlotZnt.ZNTKindId = @ZntKindId
WHERE P.DomainId = @DomainId AND P.SupportId IN (SELECT Id FROM @SupportIds);
";
                                        // A plot surface of 10000 and a spreading surface of 9500,
                                        // with a unit conversion of 10000 and 2 decimals, round to
                                        // 1.00 and 0.95, so the plot is flagged. A plot without a
                                        // Plot_ZNTKind row compares its surface with itself and is
                                        // never flagged, and with no unit settings row the CROSS
                                        // JOIN returns nothing.
                                        cmdGetSolutionCurrency = connectLocal.CreateSqlCommand(strRequest);
                                        cmdGetSolutionCurrency.Parameters.Clear();
                                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateStringParameter("@MaxZntCode", intervMaxZNTCode, false));
                                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupportIds", supportIds));
                                        // @UnitPlotKindId is the CropPlots surface unit type, the
                                        // same type that amount kind 2 loads for the cost
                                        // multiplier.
                                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateIntParameter("@UnitPlotKindId", (int)PlotKindSurfaceUnitType.CropPlots));
                                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                                        drGetCurrency = cmdGetSolutionCurrency.ExecuteReader();
                                        while (drGetCurrency.Read())
                                        {
                                            // Each plot returns one row, and any plot that needs
                                            // ZNT respected sets the printed flag.
                                            if (SqlQueryService.GetIntFromDataReader(drGetCurrency, "HasZntManaged") == 1)
                                                intervZNTRespectCode = 1;
                                        }
                                        drGetCurrency.Close();
                                    }
                                }
                            }
                        }
                    }

                    // Récupération du drapeau permettant de savoir si l'intervention est detaillée
                    if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_EST_DETAILLEE"))
                    {
                        // The intervention counts as detailed when any plot's supply rate, in
                        // quantity per surface unit, differs from that supply's average rate over
                        // all plots by more than 0.0001. A plot with no worked surface has no rate
                        // and is left out of both (the NULLIFs stay because SQL Server may compute
                        // the expressions before applying the WHERE).
                        strRequest = @"/****** Reproduction de l'algo de ActionRule.ActionProdFactIsDetail() ******/
Declare @GlobalSupplyRates table(
    SupplyId uniqueidentifier,
    Rate decimal(18,7)
);
Declare @Precision decimal(18,7) = 0.0001

/* Calcul des doses globales (sur l'ensemble des parcelles de l'intervention) de chaque appro */
INSERT INTO @GlobalSupplyRates(SupplyId, Rate)
SELECT
    PV.ActionSupport_Supply.SupplyId,
    SUM(PV.ActionSupport_Supply.Quantity / PV.Unit.Conversion) / SUM(NULLIF(PV.ActionSupport.WorkedSurface, 0) / ISNULL(Unit_2.Conversion,Unit_1.Conversion)) AS Rate
FROM
    PV.ActionSupport
    INNER JOIN PV.ActionSupport_Supply ON (PV.ActionSupport_Supply.ActionId = PV.ActionSupport.ActionId AND PV.ActionSupport.SupportId = PV.ActionSupport_Supply.SupportId AND PV.ActionSupport.DomainId = PV.ActionSupport_Supply.DomainId)
    INNER JOIN PV.Supply ON (PV.Supply.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId)
    INNER JOIN PV.Unit ON PV.Unit.Id = PV.Supply.UnitId
    INNER JOIN PV.UnitPlotKind_UnitSettings AS UnitPlotKind_1 ON UnitPlotKind_1.UnitPlotKindId = 1 AND UnitPlotKind_1.DomainId = @LanlavikDomainId
    INNER JOIN PV.Unit AS Unit_1 ON Unit_1.Id = UnitPlotKind_1.UnitId
    LEFT OUTER JOIN PV.UnitPlotKind_UnitSettings AS UnitPlotKind_2 ON UnitPlotKind_2.UnitPlotKindId = 1 AND UnitPlotKind_2.DomainId = @DomainId
    LEFT OUTER JOIN PV.Unit AS Unit_2 ON Unit_2.Id = UnitPlotKind_2.UnitId
WHERE
    PV.ActionSupport.ActionId = @ActionId
    AND
    PV.ActionSupport.WorkedSurface <> 0
GROUP BY
    PV.ActionSupport_Supply.SupplyId;

/* Comparaison des doses de chaque parcelle par rapport aux doses moyennes avec une erreur de précision */
SELECT COUNT(1) AS NbOfDiffRates
FROM
    PV.ActionSupport
    INNER JOIN PV.ActionSupport_Supply ON (PV.ActionSupport_Supply.ActionId = PV.ActionSupport.ActionId AND PV.ActionSupport.SupportId = PV.ActionSupport_Supply.SupportId AND PV.ActionSupport.DomainId = PV.ActionSupport_Supply.DomainId)
    INNER JOIN @GlobalSupplyRates AS gsr ON gsr.SupplyId = PV.ActionSupport_Supply.SupplyId
    INNER JOIN PV.Supply ON (PV.Supply.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId)
    INNER JOIN PV.Unit ON PV.Unit.Id = PV.Supply.UnitId
    INNER JOIN PV.UnitPlotKind_UnitSettings AS UnitPlotKind_1 ON UnitPlotKind_1.UnitPlotKindId = 1 AND UnitPlotKind_1.DomainId = @LanlavikDomainId
    INNER JOIN PV.Unit AS Unit_1 ON Unit_1.Id = UnitPlotKind_1.UnitId
    LEFT OUTER JOIN PV.UnitPlotKind_UnitSettings AS UnitPlotKind_2 ON UnitPlotKind_2.UnitPlotKindId = 1 AND UnitPlotKind_2.DomainId = @DomainId
    LEFT OUTER JOIN PV.Unit AS Unit_2 ON Unit_2.Id = UnitPlotKind_2.UnitId
WHERE
    PV.ActionSupport.ActionId = @ActionId
    AND
    (PV.ActionSupport_Supply.Quantity / PV.Unit.Conversion) / (NULLIF(PV.ActionSupport.WorkedSurface, 0) / ISNULL(Unit_2.Conversion,Unit_1.Conversion)) NOT BETWEEN gsr.Rate - @Precision AND gsr.Rate + @Precision;";

                        // Both statements run in one batch: the first fills the @GlobalSupplyRates
                        // table variable and the second returns a single count row.
                        cmdGetSolutionCurrency = connectLocal.CreateSqlCommand(strRequest);
                        cmdGetSolutionCurrency.Parameters.Clear();
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // Unit_1 comes from the @LanlavikDomainId unit settings and is used only
                        // when the current domain has no setting of its own, because ISNULL takes
                        // Unit_2 first.
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));

                        drGetCurrency = cmdGetSolutionCurrency.ExecuteReader();
                        intervEstDetaillee = 0;

                        // One supply spread at 2 and 3 per surface unit on two plots of equal
                        // surface gives an average of 2.5; both plots lie 0.5 away, the count is 2
                        // and the action is detailed. Equal rates everywhere give a count of 0.
                        if (drGetCurrency.Read() && SqlQueryService.GetIntFromDataReader(drGetCurrency, "NbOfDiffRates") > 0)
                        {
                            intervEstDetaillee = 1;
                        }
                        drGetCurrency.Close();
                    }

                    // Récupération du drapeau permettant de savoir si la production recoltée est detaillée
                    if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_PROD_REC_EST_DETAILLEE"))
                    {
                        int nbRate = 0;
                        // Each support gives its harvest rate rounded to 4 decimals, and DISTINCT
                        // merges equal rates. So more than one row means at least two plots got
                        // different rates. A support with no worked surface has no rate and is
                        // left out, so it gives no NULL row.
                        strRequest = @" SELECT DISTINCT
                                         ROUND(SUM((PV.ActionSupport_HarvestMovement.Quantity / PV.Unit.Conversion) / (NULLIF(PV.ActionSupport.WorkedSurface, 0) / ISNULL(Unit_2.Conversion,Unit_1.Conversion))),4)
                                     FROM
	                                     PV.ActionSupport
                                         INNER JOIN PV.ActionSupport_HarvestMovement ON (PV.ActionSupport_HarvestMovement.ActionId = PV.ActionSupport.ActionId AND PV.ActionSupport.SupportId = PV.ActionSupport_HarvestMovement.SupportId AND PV.ActionSupport.DomainId = PV.ActionSupport_HarvestMovement.DomainId)
                                         INNER JOIN PV.Harvest ON (PV.Harvest.DomainId = PV.ActionSupport_HarvestMovement.DomainId AND PV.Harvest.Id = PV.ActionSupport_HarvestMovement.HarvestId)
                                         INNER JOIN PV.Unit ON PV.Unit.Id = PV.Harvest.UnitId
	                                     INNER JOIN PV.UnitPlotKind_UnitSettings AS UnitPlotKind_1 ON UnitPlotKind_1.UnitPlotKindId = 1 AND UnitPlotKind_1.DomainId = @LanlavikDomainId
	                                     LEFT OUTER JOIN PV.UnitPlotKind_UnitSettings AS UnitPlotKind_2 ON UnitPlotKind_2.UnitPlotKindId = 1 AND UnitPlotKind_2.DomainId = @DomainId
	                                     LEFT OUTER JOIN PV.Unit AS Unit_1 ON Unit_1.Id = UnitPlotKind_1.UnitId
	                                     LEFT OUTER JOIN PV.Unit AS Unit_2 ON Unit_2.Id = UnitPlotKind_2.UnitId
                                     WHERE
	                                     PV.ActionSupport.ActionId = @ActionId
	                                     AND PV.ActionSupport.WorkedSurface <> 0
                                     GROUP BY
	                                     PV.ActionSupport_HarvestMovement.SupportId             
								";

                        cmdGetSolutionCurrency = connectLocal.CreateSqlCommand(strRequest);
                        cmdGetSolutionCurrency.Parameters.Clear();
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));

                        // Rates of 1.23451 and 1.23449 both round to 1.2345 and count as one;
                        // 1.2345 and 1.2347 count as two and mark the harvest as detailed.
                        drGetCurrency = cmdGetSolutionCurrency.ExecuteReader();
                        while (drGetCurrency.Read())
                        {
                            nbRate++;
                        }
                        // A single rate, or no harvest at all, leaves the flag at 0.
                        if (nbRate > 1)
                            intervProdrecPrestaEstDetaillee = 1;
                        drGetCurrency.Close();
                    }

                    // Récupération du nom du décideur
                    if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_NOM_DU_DECIDEUR"))
                    {
                        // Only the third's Name is read, so the decision maker is printed without
                        // a first name, unlike the labour lists.
                        strRequest = @"
									    SELECT 
										    PV.Third.Name
									    FROM
										    PV.Third
									    WHERE
										    PV.Third.DomainId = @DomainId
										    AND
                                            PV.Third.Id = @ThirdId ; ";

                        cmdGetSolutionCurrency = connectLocal.CreateSqlCommand(strRequest);
                        cmdGetSolutionCurrency.Parameters.Clear();
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // When the filter carries no decision maker, the query uses Guid.Empty and
                        // the name stays empty unless a third has that id.
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdId));

                        drGetCurrency = cmdGetSolutionCurrency.ExecuteReader();
                        while (drGetCurrency.Read())
                        {
                            decisionMakerName = SqlQueryService.GetStringFromDataReader(drGetCurrency, "Name");
                        }
                        drGetCurrency.Close();
                    }

                    // Récupération des cultures des récoltes des parcelles
                    if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_LISTE_CULTURE_PARCELLE"))
                    {
                        // DISTINCT removes repeated crop names across plots, and with no ORDER BY
                        // the order of the list is not fixed.
                        strRequest = @"
								SELECT DISTINCT
                                    PV.Harvest.Name
								FROM
                                    PV.ActionSupport
									INNER JOIN PV.Plot ON (PV.Plot.SupportId = PV.ActionSupport.SupportId AND PV.Plot.DomainId = PV.ActionSupport.DomainId)
                                    INNER JOIN PV.Harvest ON (PV.Harvest.Id = PV.Plot.CropId AND PV.Harvest.DomainId = PV.Plot.DomainId)
								WHERE
									PV.ActionSupport.ActionId = @ActionId              
								";
                        cmdGetSolutionCurrency = connectLocal.CreateSqlCommand(strRequest);
                        cmdGetSolutionCurrency.Parameters.Clear();
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));

                        drGetCurrency = cmdGetSolutionCurrency.ExecuteReader();
                        while (drGetCurrency.Read())
                        {
                            if (!String.IsNullOrEmpty(intervListCulturePArcelle))
                                intervListCulturePArcelle += ", ";
                            intervListCulturePArcelle += SqlQueryService.GetStringFromDataReader(drGetCurrency, "Name");
                        }
                        drGetCurrency.Close();
                    }

                    // On calcule l'ordre cadastral des parcelle
                    if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_ORDRE_PARC_CADASTRALE"))
                    {
                        // The order is requested by action, with farmId passed through as it
                        // stands.
                        BusinessResult<CadastralPlotOrderDetail> businessResultCadastralPlotOrder = GetCadastralPlotOrder
                        (
                            new CadastralPlotOrderFilter
                            {
                                ByAction = true,
                                ActionId = actionId,
                                FarmId = farmId
                            },
                            connectLocal
                        );
                        // Messages from the helper are merged into businessResult before its value
                        // is read.
                        businessResult.Merge(businessResultCadastralPlotOrder);
                        // The cadastral order comes from a separate helper that runs on the same
                        // local connection, so it sees the same transaction.
                        intervOrdreParcCadastrale = businessResultCadastralPlotOrder.Value.CadastralPlotOrder;
                    }

                    // On calcule si affiche les EPI
                    if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_AFFICHE_EPI"))
                    {
                        // The operation kind of the action's operation is read as one int scalar
                        // through GetIntScalar.
                        strRequest = @"SELECT O.OperationKindId
FROM PV.Action A
INNER JOIN PV.Operation O ON (A.OperationId = O.Id AND A.DomainId = O.DomainId)
WHERE A.Id = @ActionId
AND A.DomainId = @DomainId;
";
                        cmdGetSolutionCurrency = connectLocal.CreateSqlCommand(strRequest);
                        cmdGetSolutionCurrency.Parameters.Clear();
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));

                        int operationKind = SqlQueryService.GetIntScalar(cmdGetSolutionCurrency);

                        // The labour-name list at the top also runs when this field is requested,
                        // so it is filled here: the flag needs at least one labour name on the
                        // action.
                        if (intervListMainDOeuvre.Length > 0)
                        {
                            // Operation kinds 2 and 3 are the only ones that turn the
                            // protective-equipment flag on.
                            if (operationKind == 2
                                || operationKind == 3)
                            {
                                affichageEpi = 1;
                            }
                        }
                    }

                    // On affiche les codes ACTIVIDAD
                    if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_ACTIVIDAD"))
                    {
                        // The NationalId of the action's operation is passed to
                        // ActionRule.Actividad, whose result becomes the INTERV_ACTIVIDAD value.
                        strRequest = @"SELECT O.NationalId
FROM PV.Action A
INNER JOIN PV.Operation O ON (A.OperationId = O.Id AND A.DomainId = O.DomainId)
WHERE A.Id = @ActionId
AND A.DomainId = @DomainId;
";
                        cmdGetSolutionCurrency = connectLocal.CreateSqlCommand(strRequest);
                        cmdGetSolutionCurrency.Parameters.Clear();
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmdGetSolutionCurrency.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));

                        drGetCurrency = cmdGetSolutionCurrency.ExecuteReader();
                        if (drGetCurrency.Read())
                        {
                            // When the action is missing, no row is read and the column stays
                            // null.
                            isActividad = ActionRule.Actividad(SqlQueryService.GetNullableGuidFromDataReader(drGetCurrency, "NationalId"));
                        }
                        drGetCurrency.Close();
                    }
                }
                catch (SqlException ex)
                {
                    (new SqlDataExceptionHandler<object>()).Analyze(ex, businessResult);
                    // Rethrowing after the analysis means the caller still gets the SqlException
                    // and the DataTable below is never built.
                    throw;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            // A null reentry delay is turned into 0 because the int column and the .Value read
            // below need a value.
            if (intervDelaiRentreeTousApproTemp == null)
                intervDelaiRentreeTousApproTemp = 0;
            #region Création colonnes
            // The table always carries every column, including those not requested; unrequested
            // fields keep their empty or zero defaults.
            fUserResultTable = new DataTable { Locale = CultureInfo.CurrentCulture };
            fUserResultTable.Columns.Add("INTERV_LISTE_MAIN_DOEUVRE", typeof(string));
            fUserResultTable.Columns.Add("INTERV_LISTE_MATERIEL", typeof(string));
            fUserResultTable.Columns.Add("INTERV_LISTE_MATERIEL_AVEC_COMMENTAIRES", typeof(string));
            fUserResultTable.Columns.Add("INTERV_A_DES_APPROS", typeof(int));
            fUserResultTable.Columns.Add("INTERV_NOMBRE_APPROS", typeof(int));
            fUserResultTable.Columns.Add("INTERV_NOMBRE_PARCELLES", typeof(int));
            fUserResultTable.Columns.Add("INTERV_DELAI_RENTREE_TOUS_APPRO", typeof(int));
            // The short value is widened to int to match the column type.
            fUserResultTable.Columns.Add("INTERV_GERE_VOLUME_BOUILLIE", typeof(int));
            fUserResultTable.Columns.Add("INTERV_LISTE_DES_COMMUNES", typeof(string));
            fUserResultTable.Columns.Add("INTERV_MAX_DAR", typeof(int));
            // INTERV_MAX_ZNT is a string column and receives the ZNT kind name held in
            // autoKeyString, not the numeric code.
            fUserResultTable.Columns.Add("INTERV_MAX_ZNT", typeof(string));
            fUserResultTable.Columns.Add("INTERV_ZNT_A_RESPECTER", typeof(int));
            fUserResultTable.Columns.Add("INTERV_LISTE_MAIN_DOEUVRE_AVEC_HEURES", typeof(string));
            fUserResultTable.Columns.Add("INTERV_LISTE_MATERIEL_AVEC_HEURES", typeof(string));
            fUserResultTable.Columns.Add("INTERV_EST_DETAILLEE", typeof(int));
            fUserResultTable.Columns.Add("INTERV_A_DES_PR", typeof(int));
            fUserResultTable.Columns.Add("INTERV_PROD_REC_EST_DETAILLEE", typeof(int));
            fUserResultTable.Columns.Add("INTERV_NOMBRE_PR", typeof(int));
            fUserResultTable.Columns.Add("INTERV_LISTE_MAIN_DOEUVRE_TOTALE_AVEC_HEURES", typeof(string));
            fUserResultTable.Columns.Add("INTERV_LISTE_MATERIEL_TOTALE_AVEC_HEURES", typeof(string));
            fUserResultTable.Columns.Add("INTERV_LISTE_NUM_ORDRE_MAIN_DOEUVRE", typeof(string));
            fUserResultTable.Columns.Add("INTERV_LISTE_NUM_ORDRE_MATERIEL", typeof(string));
            fUserResultTable.Columns.Add("INTERV_NOM_DU_DECIDEUR", typeof(string));
            fUserResultTable.Columns.Add("INTERV_LISTE_PRESTATAIRE_TRAVAUX_AVEC_AGREMENT", typeof(string));
            fUserResultTable.Columns.Add("INTERV_LISTE_MAIN_DOEUVRE_SANS_PRESTATAIRE_AVEC_AGREMENT", typeof(string));
            fUserResultTable.Columns.Add("INTERV_LISTE_CULTURE_PARCELLE", typeof(string));
            // INTERV_TOTAL_SURFACE_PARCELLE receives actionSurface, the summed plot surface,
            // rather than the worked surface.
            fUserResultTable.Columns.Add("INTERV_TOTAL_SURFACE_PARCELLE", typeof(decimal));
            fUserResultTable.Columns.Add("INTERV_LISTE_MAIN_DOEUVRE_ET_COUT_TOTALE_AVEC_HEURES", typeof(string));
            fUserResultTable.Columns.Add("INTERV_LISTE_MATERIEL_ET_COUT_TOTALE_AVEC_HEURES", typeof(string));

            fUserResultTable.Columns.Add("INTERV_COUT_TOTAL_MAIN_DOEUVRE", typeof(decimal));
            fUserResultTable.Columns.Add("INTERV_COUT_TOTAL_MATERIEL", typeof(decimal));
            // INTERV_UNITE_RENDEMENT receives the same label that the cost lists append to their
            // currency symbol.
            fUserResultTable.Columns.Add("INTERV_UNITE_RENDEMENT", typeof(string));
            // INTERV_COEFF_UNITE_RENDEMENT receives unitYieldMostRepresentativeConversion, which
            // stays 1 unless amount kind 3 kept a yield unit with another conversion.
            fUserResultTable.Columns.Add("INTERV_COEFF_UNITE_RENDEMENT", typeof(decimal));
            fUserResultTable.Columns.Add("INTERV_QUANTITE_RENDEMENT", typeof(decimal));
            fUserResultTable.Columns.Add("INTERV_QUANTITE_NBRE_PIEDS_REELS", typeof(decimal));
            fUserResultTable.Columns.Add("INTERV_MAX_DAR_PLUS_1", typeof(int));
            fUserResultTable.Columns.Add("INTERV_DATE_REC_POSSIBLE_PLUS_1", typeof(DateTime));
            fUserResultTable.Columns.Add("INTERV_ORDRE_PARC_CADASTRALE", typeof(string));
            fUserResultTable.Columns.Add("INTERV_AFFICHE_EPI", typeof(int));
            // isActividad is the only nullable value in the row, and it is added to this short
            // column as it stands.
            fUserResultTable.Columns.Add("INTERV_ACTIVIDAD", typeof(short));

            #endregion

            // Values are positional: this list must follow exactly the order of the columns added
            // above, or values land in the wrong columns or fail the type check.
            fUserResultTable.Rows.Add(new object[] {
                                                        intervListMainDOeuvre,
                                                        intervListMatriel,
                                                        intervListMatrielAvecCommentaire.ToString(),
                                                        intervADesAppros,
                                                        intervNombreAppros,
                                                        intervNombreParcelles,
                                                        intervDelaiRentreeTousApproTemp.Value,
                                                        (int)intervGereVolumeBouillie,
                                                        intervListDesCommunes,
                                                        intervMaxDAR,
                                                        autoKeyString,
                                                        intervZNTRespectCode,
                                                        intervListMainOeuvreAvecHeure,
                                                        intervListMatrielAvecHeure,
                                                        intervEstDetaillee,
                                                        intervADesPr,
                                                        intervProdrecPrestaEstDetaillee,
                                                        intervNombrePr,
                                                        intervListMainOeuvreTotaleAvecHeures.ToString(),
                                                        intervListMatrielTotaleAvecHeure,
                                                        intervListNumOrdreMainOeuvre,
                                                        intervListNumOrdreMatriel,
                                                        decisionMakerName,
                                                        intervListPrestataireTravauxAvecAgrement,
                                                        intervListMaindOeuvreSansPrestatAvecAgrement,
                                                        intervListCulturePArcelle,
                                                        actionSurface,
                                                        intervListMainOeuvreEtCout.ToString(),
                                                        intervListMatrielEtCoutAvecHeures,
                                                        intervCoutTotalMainDOeuvre,
                                                        intervCoutTotalMateriel,
                                                        strUnitYieldForPieceWorkUnit,
                                                        unitYieldMostRepresentativeConversion,
                                                        yieldQuantityTotal,
                                                        realVineFeetTotalNumber,
                                                        intervMaxDARPlus1,
                                                        intervDateRecPossiblePlus1,
                                                        intervOrdreParcCadastrale,
                                                        affichageEpi,
                                                        isActividad
                                                     }
                );

            // The reader works over the in-memory table, so it stays usable after the connection
            // has been released.
            return fUserResultTable.CreateDataReader();
        }
    }
}
