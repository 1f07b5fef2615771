/*
 * Supplies the print engine with farm records for the iteration named "Exploitation".
 * InitCycleWithParameters reads the current company or action record from a parent iteration. It
 * runs a SQL query that stores the matching farm ids in CycleIds. NeedIterationData later turns
 * SelectedIds (or, failing that, CycleIds), the iteration's field names and a harvest year into a
 * FarmPrintingFilter. It loads the data source through DataAccessDalService. AliasFromColumnName
 * maps input grid column names to the aliases the report uses.
 */
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.Printing.IterationRequests;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using System;
using System.Collections.Generic;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Engine.Printing.IterationParameters;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Classe implémentant IterationRequest pour l'itération répétitive : Farm
    /// </summary>
    public class FarmIterationRequest : IterationRequestBase
    {
        /// <summary>
        /// Nom de l'itération associée à cette request
        /// </summary>
        public override string Name
        {
            get
            {
                // Both the instance and static names resolve to the same literal, so other
                // requests can find this iteration in the tree through StaticName without an
                // instance.
                return StaticName;
            }
        }

        /// <summary>
        /// Nom de l'itération associée à cette request (statique)
        /// </summary>
        public static string StaticName
        {
            get
            {
                return "Exploitation";
            }
        }

        /// <summary>
        /// Nom de la DataGrid à partir de laquelle ont été extraites les propriétés à utilisées
        /// </summary>
        public readonly static string InputDataGridName = "xInputFarmFormMaster";

        /// <summary>
        /// Propriétés utilisées.
        /// Afin d'optimiser les performances, la Dal n'interroge en base que les propriétés qui sont réellement utilisées dans le document d'impression
        /// </summary>
        public List<string> UsedFields { get; set; }

        /// <summary>
        /// Callback appelée par le moteur d'impression pour jouer la requête SQL sur la base de données
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            // The engine can call this callback for any iteration; only a request whose name
            // matches this one is answered here, and every other name is passed on in the else
            // branch.
            if (e.Iteration.Name == Name)
            {
                try
                {
                    FarmPrintingFilter Filter;
                    BusinessResult BusinessResult = new BusinessResult();
                    List<SortedColumn> SortedColumns = null;
                    List<Guid> Ids = new List<Guid>();
                    Guid HarvestYearId = Guid.Empty;

                    // Rebuilt on every call from the iteration's own fields, so the filter asks
                    // the DAL only for the properties the document actually prints; an iteration
                    // with no fields gives an empty list.
                    UsedFields = new List<string>();

                    foreach (Field F in e.Iteration.Fields)
                    {
                        UsedFields.Add(F.Name);
                    }

                    // Parameters are optional: without them the harvest year stays Guid.Empty and
                    // the sort falls back to the grid's saved columns below.
                    if (IterationParameters != null)
                    {
                        SortedColumns = IterationParameters.SortedColumns;
                        // The cast expects FarmIterationParameters; any exception in this block, a
                        // failed cast included, is caught below and handed to
                        // IterationExceptionHandler.
                        HarvestYearId = ((FarmIterationParameters)IterationParameters).HarvestYearId;
                    }
                    // Also reached when parameters exist but carry no sorted columns, so the saved
                    // sort of InputDataGridName is used in both cases.
                    if (SortedColumns == null)
                    {
                        SortedColumns = ReportingRequestBase.GetSortedColumns(InputDataGridName, Connect);
                    }

                    // Explicit selection wins over the cycle: with SelectedIds empty and CycleIds
                    // = [a, b] the filter gets [a, b]; with both empty it gets an empty list.
                    if (SelectedIds != null && SelectedIds.Count > 0)
                    {
                        Ids = SelectedIds;
                    }
                    else if (CycleIds != null && CycleIds.Count > 0)
                    {
                        Ids = CycleIds;
                    }
                    
                    Filter = new FarmPrintingFilter()
                    {
                        FarmIds = Ids,
                        HarvestYearId = HarvestYearId,
                        UsedFields = UsedFields
                    };

                    // GetOrderBy combines the iteration's sort descriptions with SortedColumns;
                    // the loaded result becomes e.DataSource, which the engine then iterates.
                    e.DataSource = new DataAccessDalService().LoadFarm(Filter, GetOrderBy(e.Iteration.SortDescriptions, SortedColumns, this), null, BusinessResult);
                }
                catch (Exception Ex)
                {
                    // On failure e.DataSource is not assigned by this method; the error goes to
                    // the shared handler instead of to the engine.
                    IterationExceptionHandler ExceptionHandler = new IterationExceptionHandler();
                    ExceptionHandler.Analyze(Ex, this, null);
                }
            }
            else
            {
                // Lets the base class serve a request aimed at another iteration name.
                NeedOtherIteration(Name, sender, e);
            }

            // True is returned on both branches and also after a handled exception.
            return true;
        }

        /// <summary>
        /// Callback appelée par le moteur d'impression pour initialiser l'itération publique en utilisant les paramètres fournis en soucription
        /// </summary>
        /// <param name="iteration">Itération</param>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            // Stays null when neither a company nor an action parent is found, and in that case
            // the cycle is left as it was.
            idForDataContext = null;

            // Société
            Iteration CompanyIteration = GetParentIterationInTree(CompanyIterationRequest.StaticName, iteration);
            // The company parent is checked first; when it exists the method returns, so an action
            // parent is never looked at.
            if (CompanyIteration != null)
            {
                // The record value is unboxed straight to Guid and is also returned to the caller
                // as the data context id.
                idForDataContext = (Guid)CompanyIteration.CurrentDataRecord["IDT_SOCIETE"];
                InitCycleFromCompanyId(idForDataContext);
                return;
            }

            // Action
            Iteration ActionIteration = GetParentIterationInTree(ActionIterationRequest.StaticName, iteration);
            if (ActionIteration != null)
            {
                idForDataContext = (Guid)ActionIteration.CurrentDataRecord["INTERV_IDT"];
                InitCycleFromActionId(idForDataContext);
            }
        }

        /// <summary>
        /// Charge les Ids des Exploitation du cycle dans le paramétrage de l'itération (<see cref="IterationParametersBase"/>) à partir d'un Id d'Action.
        /// Les Ids des Exploitations évaluées sont déterminés via les îlots impactés par l'action passée en paramètre
        /// </summary>
        /// <param name="actionId">idt de l'action</param>
        /// <returns>Nombre éléments du cycle</returns>
        public int InitCycleFromActionId(Guid? actionId)
        {
            // Clearing SelectedIds makes NeedIterationData fall through to the CycleIds set below.
            SelectedIds = null;

            List<Guid> myIds = new List<Guid>();

            try
            {
                Connect connect = Connect;
                // GROUP BY keeps each farm once: an action on three supports whose plots belong to
                // two farms yields two ids.
                string sql =
                                    @"SELECT
                                        Plot.FarmId AS FarmId
                                    FROM
                                        PV.Action as A
                                        INNER JOIN PV.ActionSupport as ASupport ON (A.DomainId = ASupport.DomainId AND A.Id = ASupport.ActionId)
                                        INNER JOIN PV.Plot as Plot ON (ASupport.DomainId = Plot.DomainId AND ASupport.SupportId = Plot.SupportId)
                                    WHERE
                                        A.DomainId = @DomainId
                                        AND
                                        A.Id = @ActionId
                                    GROUP BY Plot.FarmId 
                                    ";

                SqlCommand command = connect.CreateSqlCommand(sql);
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // A null actionId is passed on as a nullable parameter rather than rejected here.
                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ActionId", actionId));

                using (SqlDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        // One id per result row, in reader order.
                        myIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "FarmId"));
                    }
                }
            }
            catch (SqlException Ex)
            {
                // Only SqlException is caught here; other exceptions leave this method.
                IterationExceptionHandler ExceptionHandler = new IterationExceptionHandler();
                ExceptionHandler.Analyze(Ex, this, null);
            }

            // An empty result keeps any previous CycleIds, so the count returned is the only sign
            // that nothing was found.
            if (myIds.Count > 0)
            {
                CycleIds = myIds;
            }
            // Returns the number of ids read, for example 2 in the action example above, or 0
            // after a handled error.
            return myIds.Count;
        }

        /// <summary>
        /// Charge les Ids des Exploitations du cycle dans le paramétrage de l'itération (<see cref="IterationParametersBase"/>) à partir d'un Id de Société
        /// <para>Les Ids des Exploitations évaluées sont déterminés via la table FarmGroup</para>
        /// </summary>
        /// <param name="companyId"></param>
        /// <returns></returns>
        public int InitCycleFromCompanyId(Guid? companyId)
        {
            // As in InitCycleFromActionId, the selection is dropped so the cycle drives the next
            // data load.
            SelectedIds = null;

            List<Guid> myIds = new List<Guid>();

            try
            {
                Connect connect = Connect;
                // Farms are found through their farm group: every farm whose group belongs to the
                // company within the current domain, with no deduplication.
                string sql =
                                    @"SELECT
                                        Farm.FarmId as FarmId
                                    FROM
                                        PV.FarmGroup as FarmGroup
                                        INNER JOIN
                                        PV.Farm as Farm
                                            ON (FarmGroup.DomainId = Farm.DomainId AND FarmGroup.Id = Farm.FarmGroupId)
                                    WHERE
                                        FarmGroup.DomainId = @DomainId
                                        AND
                                        FarmGroup.CompanyId = @CompanyId
                                    ";

                SqlCommand command = connect.CreateSqlCommand(sql);
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@CompanyId", companyId));

                using (SqlDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        myIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "FarmId"));
                    }
                }
            }
            catch (Exception Ex)
            {
                // Unlike the action variant, any exception type is caught and analysed here.
                IterationExceptionHandler ExceptionHandler = new IterationExceptionHandler();
                ExceptionHandler.Analyze(Ex, this, null);
            }

            // With no farm found CycleIds keeps its previous value.
            if (myIds.Count > 0)
            {
                CycleIds = myIds;
            }
            return myIds.Count;
        }

        /// <summary>
        /// Renvoie l'alias pour une colonne donnée
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public override string AliasFromColumnName(string columnName)
        {
            // Translates an input grid column name into the alias used for sorting; for example
            // "xFarmName" gives "EXPLOIT_NOM".
            switch (columnName)
            {
                case "xFarmGroupName":
                    return "EXPLOIT_RAISONSOCIALE";
                case "xFarmCompany":
                    return "EXPLOIT_NOMSOCIETE";
                case "xFarmName":
                    return "EXPLOIT_NOM";
                case "xFarmSiret":
                    return "EXPLOIT_SIRET";
                case "xFarmPacIdentification":
                    return "EXPLOIT_NUMPACAGE";
                case "xFarmCode":
                    return "EXPLOIT_CODE";
                case "xFarmCity":
                    return "EXPLOIT_COMMUNE";
                case "xFarmJuridicalStatus":
                    return "EXPLOIT_STATUT";
                case "xFarmPhoneNumber":
                    return "EXPLOIT_NUM_TELEPHONE";
                case "xFarmMobilePhoneNumber":
                    return "EXPLOIT_NUM_MOBILE";
                case "xFarmFaxNumber":
                    return "EXPLOIT_NUM_FAX";
                case "xFarmPostalCode":
                    return "EXPLOIT_CODE_POSTAL";
                case "xFarmEmailAdress":
                    return "EXPLOIT_EMAIL";
                case "xFarmUrlAddress":
                    return "EXPLOIT_SITE_WEB";
                case "xFarmAddress":
                    return "EXPLOIT_ADRESSE";
                case "xFarmAddressComplement":
                    return "EXPLOIT_COMPLEMENT_ADRESSE";
                case "xFarmComment":
                    return "EXPLOIT_COMMENTAIRE";
                default:
                    break;
            }
            // Any name not listed, null included, yields null.
            return null;
        }
    }
}
