namespace Lanlavik.PV.Core.Map.PrintingZone
{
    using Lanlavik.Data;
    using Lanlavik.PV.Common.Map.Copy;
    using Lanlavik.PV.Common.Map.PrintingZone;
    using Lanlavik.PV.Core;
    using Lanlavik.PV.Engine.Printing;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <inheritdoc />
    public class InputPrintingZoneService : Lanlavik.ServiceModel.ServiceBase, IInputPrintingZoneService
    {
        /// <summary>
        /// Compte dans la base les PrintingZone suivant la selection fournie.
        /// </summary>
        /// <param name="filter">Les paramètres de la recherche.</param>
        /// <returns><see cref="BusinessResult{Int32}"/></returns>
        public BusinessResult<int> Count(PrintingZoneFilter filter)
        {
            // Crée un BusinessResult objet du type Int32.
            var result = new BusinessResult<int>();

            // Utilise l'objet dataAccessSession de type DataAccessSession avec comme paramètres result.
            // Utilise un élément DataAccessSession pour accéder aux données que l'on va manipuler.
            using (var dataAccessSession = new Common.DalTools.DataAccessSession<Common.DalTools.SqlDataExceptionHandler<Common.Map.PrintingZone.PrintingZone>>(result))
            {
                // Déclare le PrintingZoneDalService objet printingZoneDalService
                var printingZoneDalService = new PrintingZoneDalService();

                // Dans le printingZoneDalService objet
                // On demande la connexion du dataAccessSession
                printingZoneDalService.Connect = dataAccessSession.Connection as Progiciel.Data.Connect;
                // The DAL writes its errors into result, so a failure there stops the Complete
                // call below.
                printingZoneDalService.Br = result;

                // Objet Value de la classe BusinessResult sur lequel on récupère le retour de la méthode Count de la classe printingZoneDalService
                result.Value = printingZoneDalService.Count(filter);

                // Se baser sur le résultat de comptage pour utiliser la méthode IsSuccess de la classe BusinessRessult
                if (result.IsSuccess)
                {
                    // Valide la transaction.
                    dataAccessSession.Complete();
                }
            }

            // Return Métier = result.Value de la classe BusinessResult = printingZoneDalService.Count(filter)
            return result;
        }

        /// <summary>
        /// Lis dans la base des PrintingZone suivant la selection forunie.
        /// </summary>
        /// <param name="filter">Les paramètres de la recherche.</param>
        /// <returns>Un objet contenant un résultat métier contenant les PrintingZones trouvées.</returns>
        public BusinessResult<PrintingZoneCollection> Load(PrintingZoneFilter filter)
        {
            // Crée un BusinessResult objet du type PrintingZoneCollection.
            var result = new BusinessResult<PrintingZoneCollection>();

            // Utilise l'objet dataAccessSession de type DataAccessSession avec comme paramètres result.
            // Utilise un élément DataAccessSession pour accéder aux données que l'on va manipuler.
            using (var dataAccessSession = new Common.DalTools.DataAccessSession<Common.DalTools.SqlDataExceptionHandler<Common.Map.PrintingZone.PrintingZone>>(result))
            {
                // Déclare le PrintingZoneDalService objet printingZoneDalService
                var printingZoneDalService = new PrintingZoneDalService();
                // Reads also run inside a session. It is completed only on success.
                printingZoneDalService.Connect = dataAccessSession.Connection as Progiciel.Data.Connect;
                printingZoneDalService.Br = result;
                // Value is created before Load because the DAL fills the given collection in
                // place.
                result.Value = new PrintingZoneCollection();

                // Appelle méthode Load de la classe printingZoneDalService
                // Retour récupéré dans l'objet Value de la classe BusinessResult.
                printingZoneDalService.Load(filter, result.Value);

                // Se baser sur le résultat pour utiliser la méthode IsSuccess de la classe BusinessRessult
                if (result.IsSuccess)
                {
                    // Valide la transaction.
                    dataAccessSession.Complete();
                }
            }

            // Return Métier = result.Value de la classe BusinessResult.
            return result;
        }

        /// <summary>
        /// Ajoute les PrintingZones dans la base.
        /// </summary>
        /// <param name="printingZones">Les PrintingZones à ajouter dans la base.</param>
        /// <returns>Un résultat métier contenant les erreurs s'il y en a.</returns>
        public BusinessResult Add(IList<PrintingZoneMapObject> printingZones)
        {
            // Crée le résultat métier.
           var result = new BusinessResult();

            // Utilise un élément DataAccessSession pour accéder aux données que l'on va manipuler.
            using (var dataAccessSession = new Common.DalTools.DataAccessSession<Common.DalTools.SqlDataExceptionHandler<object>>(result))
            {
                // Add, Update and Delete share this pattern. The DAL writes into result, and the
                // session commits only if result has no errors, so a partial failure commits
                // nothing.
                var printingZoneDalService = new PrintingZoneDalService();
                printingZoneDalService.Connect = dataAccessSession.Connection as Progiciel.Data.Connect;
                printingZoneDalService.Br = result;
                printingZoneDalService.Add(printingZones);

                // Se baser sur le résultat pour utiliser la méthode IsSuccess de la classe BusinessRessult
                if (result.IsSuccess)
                {
                    // Valide la transaction.
                    dataAccessSession.Complete();
                }
            }

            // Return Métier
            return result;
        }

        /// <summary>
        /// Met à jour les PrintingZones dans la base suivant l'ID des PrintingZones fournies.
        /// </summary>
        /// <param name="printingZones">Les PrintingZones à mettre à jour dans la base.</param>
        /// <returns>Un résultat métier contenant les erreurs s'il y en a.</returns>
        public BusinessResult Update(IList<PrintingZoneMapObject> printingZones)
        {
            // Crée le résultat métier.
            var result = new BusinessResult();

            // Utilise un élément DataAccessSession pour accéder aux données que l'on va manipuler.
            using (var dataAccessSession = new Common.DalTools.DataAccessSession<Common.DalTools.SqlDataExceptionHandler<object>>(result))
            {
                var printingZoneDalService = new PrintingZoneDalService();

                // Dans le printingZoneDalService objet
                printingZoneDalService.Connect = dataAccessSession.Connection as Progiciel.Data.Connect;
                printingZoneDalService.Br = result;
                printingZoneDalService.Update(printingZones);

                // Se baser sur le résultat pour utiliser la méthode IsSuccess de la classe BusinessRessult
                if (result.IsSuccess)
                {
                    // Valide la transaction.
                    dataAccessSession.Complete();
                }
            }

            // Return Métier
            return result;
        }

        /// <summary>
        /// Supprime les PrintingZones de la base suivant la selection fournie.
        /// </summary>
        /// <param name="filter">Les paramètres de la recherche.</param>
        /// <returns>Un résultat métier contenant les erreurs s'il y en a.</returns>
        public BusinessResult Delete(PrintingZoneFilter filter)
        {
            // Crée le résultat métier.
            var result = new BusinessResult();

            // Utilise un élément DataAccessSession pour accéder aux données que l'on va manipuler.
            using (var dataAccessSession = new Common.DalTools.DataAccessSession<Common.DalTools.SqlDataExceptionHandler<object>>(result))
            {
                var printingZoneDalService = new PrintingZoneDalService();
                // Dans le printingZoneDalService objet
                printingZoneDalService.Connect = dataAccessSession.Connection as Progiciel.Data.Connect;
                printingZoneDalService.Br = result;
                printingZoneDalService.Delete(filter);

                // Se baser sur le résultat pour utiliser la méthode IsSuccess de la classe BusinessRessult
                if (result.IsSuccess)
                {
                    // Valide la transaction.
                    dataAccessSession.Complete();
                }
            }

            // Return Métier
            return result;
        }

        /// <summary>
        /// Copie des PrintingZones.
        /// </summary>
        /// <param name="ids">Les IDs des PrintingZones à copier.</param>
        /// <param name="copyToSettings">Informations de la copie.</param>
        /// <returns>Un résultat métier contenant les IDs des PrintingZones copiés s'il y en a.</returns>
        public BusinessResult<CopyToResult> CopyPrintingZones(HashSet<Guid> ids, CopyToSettings copyToSettings)
        {
            // Crée un BusinessResult objet du type CopyToResult.
            var result = new BusinessResult<CopyToResult>();
            // Value is set at the start, so callers get an empty CopyToResult even when nothing is
            // copied.
            result.Value = new CopyToResult();

            // Définition des paramètres de la recherche.
            // Déclare le PrintingZoneFilter objet printingZoneFilter
            var printingZoneFilter = new PrintingZoneFilter
            {
                // Il s'agit des IDs des PrintingZone à rechercher
                Ids = ids,

                // Il s'agit des IDs des SheetId des PrintingZone à rechercher
                SheetIds = new List<Guid>() { copyToSettings.SourceSheetId },
            };

            // Déclare le PrintingZoneCollection objet printingZones
            var printingZones = new PrintingZoneCollection();

            // Déclare le PrintingZoneDalService objet printingZoneDalService
            var printingZoneDalService = new PrintingZoneDalService();
            // This Load has no DataAccessSession and no Connect set, so the DAL runs on whatever
            // connection it falls back to.
            printingZoneDalService.Br = result;

            // Appelle la méthode Load de la classe printingZoneDalService pour charger tous les PrintingZones aves les paramètres de recherche définis.
            printingZoneDalService.Load(printingZoneFilter, printingZones);

            // Vérifie la valeur de la classe BusinessRessult pour voir s'il y a une erreur on passe plus loin si c'est le cas.
            if (result.HasViolations() || printingZones.IsNullOrEmpty())
            {
                return result;
            }

            CopyToPrintingZones(printingZones, copyToSettings, result);

            // Return Métier
            return result;
        }

        /// <summary>
        /// Copie les PrintingZones vers la feuille et l'exploitation de destination.
        /// </summary>
        /// <param name="printingZones">Les PrintingZones à copier.</param>
        /// <param name="copyToSettings">Informations de la copie.</param>
        /// <param name="copyToResultBR">Le résultat métier de la copie.</param>
        private static void CopyToPrintingZones(PrintingZoneCollection printingZones, CopyToSettings copyToSettings, BusinessResult<CopyToResult> copyToResultBR)
        {
            // Prépare les nouvelles PrintingZones avec leur MapObject.
            var initializeResult = PrintingZoneCopier.InitializePrintingZonesFromPrintingZones(printingZones, copyToSettings);
            // Load errors from the map objects are merged here, so a failure stops the copy before
            // any insert.
            copyToResultBR.Merge(initializeResult);

            if (!copyToResultBR.IsSuccess)
            {
                return;
            }

            // Copies keep the source names, so no name is reported as generated.
            copyToResultBR.Value.NameGenerated = false;

            // Inserts write into their own result, which is then merged into the copy result.
            var addResult = new BusinessResult();

            // Utilise un élément DataAccessSession pour accéder aux données que l'on va manipuler.
            using (var dataAccessSession = new Common.DalTools.DataAccessSession<Common.DalTools.SqlDataExceptionHandler<object>>(addResult))
            {
                var printingZoneDalService = new PrintingZoneDalService();
                printingZoneDalService.Connect = dataAccessSession.Connection as Progiciel.Data.Connect;
                printingZoneDalService.Br = addResult;
                printingZoneDalService.Add(initializeResult.Value);

                copyToResultBR.Merge(addResult);

                // Ids are reported and the transaction committed only if the preparation and the
                // inserts both succeeded.
                if (copyToResultBR.IsSuccess)
                {
                    // Both lists are read from the same list, so their order matches: the nth map
                    // object Id belongs to the nth zone Id.
                    copyToResultBR.Value.CopiedMapObjectIds = initializeResult.Value.Select(item => item.MapObject.Id).ToList();
                    copyToResultBR.Value.CopiedIds = initializeResult.Value.Select(item => item.PrintingZone.Id).ToList();

                    // Valide la transaction.
                    dataAccessSession.Complete();
                }
            }
        }

        /// <summary>
        /// Récupère les préréglages d'impression disponibles pour les PrintingZone.
        /// </summary>
        public BusinessResult<List<MapPaperSize>> GetMapPaperSizes()
        {
            var result = new BusinessResult<List<MapPaperSize>>();

            using (var dataAccessSession = new Common.DalTools.DataAccessSession<Common.DalTools.SqlDataExceptionHandler<object>>(result))
            {
                result.Value = new List<MapPaperSize>();

                // A null first argument is passed as it stands. Each report returned gives one
                // paper size entry.
                var reports = ReportingService.GetMapReports(null, dataAccessSession.Connection, result);
                foreach (var mapReport in reports)
                {
                    var mapPaperSize = new MapPaperSize();
                    mapPaperSize.Size = mapReport.ImagePaperSize;
                    // The printing format is derived from the report's page dimension, orientation
                    // and legend flag.
                    mapPaperSize.PrintingFormat = Common.Map.MapHelper.GetPredefinedPrintingFormats(mapReport.PageDimension, mapReport.PageOrientation, mapReport.HasLegends);
                    result.Value.Add(mapPaperSize);
                }

                return result;
            }
        }
    }
}
