using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Map.Config.SheetBusinessKind
{
    /// <summary>
    /// Service de gestion des SheetBusinessKinds
    /// </summary>
    ///<remarks>
    /// Since
    /// version V3.201.00
    /// </remarks>
    public class InputSheetBusinessKindService : ServiceBase, IInputSheetBusinessKindService
    {

        #region Public Methodes

        /// <summary>
        /// Chargement de la liste Des objets du Nomen en fonction du filtre 
        /// </summary>
        /// <param name="filter">le filtre permettant de charger les noeuds NGF</param>
        /// <param name="loadingLevel">le schéma de chargement que l’on souhaite appliquer</param>
        /// <param name="idsToLoad">ids à charger si loadingLevel est Partial</param>
        /// <returns>La liste des Sheet Business kind</returns>
        ///<remarks>
        /// Since
        /// version V3.201.00
        /// </remarks>
        public BusinessResult<SheetBusinessKindCollection> LoadSheetBusinessKinds(SheetBusinessKindFilter filter, LoadingLevel loadingLevel, List<Guid> idsToLoad)
        {
            //Check Input Parameters
            ParameterHelper.CheckNullParameter(filter, "filter");
            // Passing null as the connection lets the data service handle the connection itself.
            return SheetBusinessKindDalService.LoadSheetBusinessKinds(filter, loadingLevel, idsToLoad, null);
        }

        /// <summary>
        /// Ajout des objets métiers à un écran
        /// </summary>
        /// <param name="sheetBusinessKinds">liste des SheetBusinessKinds</param>
        /// <returns>Le resultat du traitement</returns>
        ///<remarks>
        /// Since
        /// version V3.201.00
        /// </remarks>
        public BusinessResult AddSheetBusinessKinds(SheetBusinessKindCollection sheetBusinessKinds)
        {
            //Check Input Parameters
            ParameterHelper.CheckNullParameter(sheetBusinessKinds, "SheetBusinessKinds");
            BusinessResult businessResult = new BusinessResult();
  
            // Every item is validated before anything is written, so one invalid item blocks the
            // whole batch.
            SheetBusinessKindRuleService sheetBusinessKindRuleService = new SheetBusinessKindRuleService();
            // connect stays null here, so both the rule checks and the data service are given no
            // shared connection.
            Connect connect = null;
            foreach (Lanlavik.PV.Common.Map.Config.Sheet.SheetBusinessKind lSheetBusinessKind in sheetBusinessKinds)
            {
                // Merging gathers the violations of all items rather than stopping at the first
                // failure, so the caller sees every problem at once.
                businessResult.Merge(sheetBusinessKindRuleService.CheckSheetBusinessKind(lSheetBusinessKind, connect));
            }
            // Returning before the data call means nothing is added when any item has a violation.
            if (businessResult.HasViolations())
            {
                return businessResult;
            }

            // An empty filter is passed because the add itself does not need to narrow which
            // business kinds are touched.
            SheetBusinessKindFilter filter = new SheetBusinessKindFilter();
            return SheetBusinessKindDalService.AddSheetBusinessKinds(filter, sheetBusinessKinds, true, connect);
        }

        /// <summary>
        /// Mise à jour des SheetBusinessKinds
        /// </summary>
        /// <param name="sheetBusinessKinds">liste des SheetBusinessKinds</param>
        /// <param name="addedObjectBusinessKinds">Liste des ObjectBusinessKinds à ajouter</param>
        /// <param name="updatedObjectBusinessKinds">Liste des ObjectBusinessKinds à mettre à jour</param>
        /// <param name="deletedObjectBusinessKindIds">Liste des Ids des ObjectBusinessKinds à supprimer</param>
        /// <param name="filter">le filtre</param>
        /// <returns>Le resultat du traitement</returns>
        ///<remarks>
        /// Since
        /// version V3.201.00
        /// </remarks>
        public BusinessResult UpdateSheetBusinessKinds(SheetBusinessKindCollection sheetBusinessKinds, ObjectBusinessKindCollection addedObjectBusinessKinds, ObjectBusinessKindCollection updatedObjectBusinessKinds, List<Guid> deletedObjectBusinessKindIds, SheetBusinessKindFilter filter)
        {
            //Check Input Parameters
            ParameterHelper.CheckNullParameter(sheetBusinessKinds, "sheetBusinessKinds");
            BusinessResult businessResult = new BusinessResult();
            SheetBusinessKindRuleService sheetBusinessKindRuleService = new SheetBusinessKindRuleService();
            Connect connect = null;

            // Only the sheet business kinds are validated; the added, updated and deleted object
            // business kinds go to the data service unchecked here.
            foreach (Lanlavik.PV.Common.Map.Config.Sheet.SheetBusinessKind sheetBusinessKind in sheetBusinessKinds)
            {
                businessResult.Merge(sheetBusinessKindRuleService.CheckSheetBusinessKind(sheetBusinessKind, connect));
            }
            // Any violation stops the update before the data call, so nothing is written for any
            // item.
            if (businessResult.HasViolations())
            {
                return businessResult;
            }
            //update
            return SheetBusinessKindDalService.UpdateSheetBusinessKinds(filter, sheetBusinessKinds, addedObjectBusinessKinds, updatedObjectBusinessKinds, deletedObjectBusinessKindIds, connect);
        }

        /// <summary>
        /// Suppression de SheetBusinessKinds
        /// </summary>
        /// <param name="sheetBusinessKindIds">liste des Id des SheetBusinessKinds à supprimer</param>
        /// <returns>Le resultat du traitement</returns>
        ///<remarks>
        /// Since
        /// version V3.201.00
        /// </remarks>
        public BusinessResult DeleteSheetBusinessKinds(List<Guid> sheetBusinessKindIds)
        {
            //Check Input Parameters
            ParameterHelper.CheckNullParameter(sheetBusinessKindIds, "sheetBusinessKindIds");
            // Deletion runs without rule checks; any constraint problem surfaces from the data
            // service.
            return SheetBusinessKindDalService.DeleteSheetBusinessKinds(new SheetBusinessKindFilter(), sheetBusinessKindIds, null);
         }

        #endregion Public Methodes
    }
}
