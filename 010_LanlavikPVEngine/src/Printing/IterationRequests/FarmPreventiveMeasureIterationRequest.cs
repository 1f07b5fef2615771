using System.Collections.Generic;

using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.PV.Engine.DataAccess;

using PV.Engine.Entities.Printing.DalFilters;


namespace Lanlavik.PV.Engine.Printing.IterationRequests
{

    /// <summary>
    /// Iteration - Efficacité des mesures préventives de l'exploitation.
    /// </summary>
    public class FarmPreventiveMeasureIterationRequest : IterationRequestBase
    {

        /// <summary>
        /// Name
        /// </summary>
        public override string Name { get { return StaticName; } }


        /// <summary>
        /// StaticName
        /// </summary>
        public static string StaticName { get { return "Exploitation_MesurePreventive_Efficacite"; } } 



        /// <summary>
        /// Appelé au début d'un cycle.
        /// Initialise le cycle à partir des parametres de l'itération comme la date de début,
        /// la campagne, ...
        /// </summary>
        /// <param name="iteration">Itération Exploitation_MesurePreventive_Efficacite</param>
        /// <param name="idForDataContext">IDT d'une itération en lecture seule</param>
        public override void InitCycleWithParameters(Iteration iteration, out System.Guid? idForDataContext)
        {
            // Stays null when no farm iteration sits above this one, so the caller gets no
            // data-context id and CycleIds keeps whatever it already held.
            idForDataContext = null;

            // Initialisation du cycle d'itération. 
            Iteration parentFarm = GetParentIterationInTree(FarmIterationRequest.StaticName, iteration);

            if (parentFarm != null)
            {
                // The cast throws if the farm record holds DBNull or a non-Guid in EXPLOIT_IDT;
                // only a present Guid reaches InitCycleFromFarmId.
                idForDataContext = (System.Guid)(parentFarm.CurrentDataRecord["EXPLOIT_IDT"]);
                InitCycleFromFarmId(idForDataContext);
            }
        }

        /// <summary>
        /// InitCycleFromFarmId
        /// </summary>
        /// <param name="farmId">farmId</param>
        public void InitCycleFromFarmId(System.Guid? farmId)
        {
            // La sélection d'opérations sur la carte résultante n'est plus supportée
            SelectedIds = null;

            List<System.Guid> ids = new List<System.Guid>();
            // A null or empty farm id leaves the list empty, so CycleIds below is left untouched
            // rather than cleared.
            if (!Lanlavik.GuidHelper.IsNullOrEmpty(farmId))
            {
                ids.Add(farmId.Value);
            }
            // CycleIds is replaced only when an id was found; an empty result keeps the previous
            // cycle's ids.
            if (ids.Count > 0)
            {
                CycleIds = ids;
            }
        }

        /// <summary>
        /// Méthode appelée par l'itération pour requêter les données qu'elle contient.
        /// </summary>
        /// <param name="sender">Iteration</param>
        /// <param name="e">NeedIterationDataEventArgs</param>
        /// <returns>Valeur indiquant si des données ont été trouvées</returns>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            // Si les données concernent dérivées de cette itération
            if (e.Iteration.Name == this.Name)
            {
                try
                {
                    List<System.Guid> idFile = new List<System.Guid>();
                    List<SortedColumn> sortedColumns = null;

                    BusinessResult result = new BusinessResult();

                    // Selected ids take priority over cycle ids; since InitCycleFromFarmId nulls
                    // SelectedIds, the cycle ids are what is normally used.
                    if (this.SelectedIds != null && this.SelectedIds.Count > 0)
                    {
                        idFile = this.SelectedIds;
                    }
                    else if (this.CycleIds != null && this.CycleIds.Count > 0)
                    {
                        idFile = this.CycleIds;
                    }

                    // With neither list set, an empty id list is passed to the loader, and the
                    // sort order comes from the iteration's sort descriptions.
                    e.DataSource = DataAccessDalService.LoadFarmPreventiveMeasureReport(idFile, GetOrderBy(e.Iteration.SortDescriptions, sortedColumns, this), null, result);
                }
                catch (System.Exception exc)
                {
                    // Failures are routed to the shared handler instead of propagating, and the
                    // method still returns true.
                    IterationExceptionHandler iterationExceptionHandler = new IterationExceptionHandler();
                    iterationExceptionHandler.Analyze(exc, this, null);
                }
            }
            else
            {
                // Requests for any other iteration name are forwarded so the base class can serve
                // them.
                NeedOtherIteration(this.Name, sender, e);
            }
            return true;
        }

    }
}
