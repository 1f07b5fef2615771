using Lanlavik.Data;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.Reporting.Data;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using System.Collections.Generic;
using System;
using Lanlavik.PV.Common.DalTools;
using Iteration = Lanlavik.Reporting.Data.ReportDescription.Iteration;
using Lanlavik.PV.Engine.Printing.DalFilters;


namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    /// <summary>
    /// Requête pour l'impression : société
    /// </summary>
    public class CompanyIterationRequest : IterationRequestBase
    {
        #region Nom de l'itération
        /// <summary>
        /// Nom de l'itération courante
        /// </summary>
        public override string Name
        {
            get
            {
                return StaticName;
            }
        }
        #endregion

        #region Nom statique de l'itération
        /// <summary>
        /// Nom de l'itération courante
        /// </summary>
        public static string StaticName
        {
            get
            {
                return "Société";
            }
        }
        #endregion

        #region Méthodes virtuelles
        /// <summary>
        /// Initialiser le cycle à partir des paramètres
        /// </summary>
        /// <param name="iteration">Iteration</param>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            // The company iteration takes no id from a parent, so its cycle comes only from what
            // is set from outside.
            idForDataContext = null;
        }


        /// <summary>
        /// Defini ce qu'il faut faire par rapport au ParentIteration Update
        /// </summary>
        /// <param name="sender">Objet déclencheur</param>
        /// <param name="e">Arguments de l'événement</param>
        /// <returns>Vrai si la requête à bien fonctionner</returns>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            // Unlike the other requests, this one has no try block, so a failure while loading
            // reaches the caller of the event.
            if (e.Iteration.Name == Name)
            {
                CompanyFilter filter;

                var bizRes = new BusinessResult();
                var listCompanyIds = new List<Guid>();

                // On charge les ids sélectionnées seulement ou toutes celles du cycle
                if (SelectedIds != null && SelectedIds.Count > 0)
                {
                    // The ids are copied into a new list, so the filter does not share the
                    // SelectedIds or CycleIds instance.
                    listCompanyIds = new List<Guid>(SelectedIds);
                }
                else if (CycleIds != null && CycleIds.Count > 0)
                {
                    listCompanyIds = new List<Guid>(CycleIds);
                }

                // Créer le filter de la société
                filter = new CompanyFilter()
                {
                    CompanyIds = listCompanyIds
                };

                e.DataSource = DataAccessDalService.LoadCompany(filter, null, bizRes);
            }
            else
            {
                NeedOtherIteration(Name, sender, e);
            }

            return true;
        }
        #endregion
    }
}
