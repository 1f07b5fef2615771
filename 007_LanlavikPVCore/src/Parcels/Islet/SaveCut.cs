/*
 * Saves a cut by deleting the islets that were cut and adding the islets the cut produced. Run
 * needs Connect, Fcts and Br to be set. It loads the old islets and their SIE records before
 * deleting, assigns AN codes when that right is held, validates the new islets, and stops on any
 * violation. It then adds the new islets and their map objects. Finally, each SIE record is moved
 * to the new islet that has the same unified code as its old islet. Records with no match are
 * dropped from the update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.SIE;
using Lanlavik.PV.Core.Map.SIE;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.Progiciel.Data;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Parcels.Islet
{
    /// <summary>
    /// Opération de sauvegarde en base de données lors d'une découpe.
    /// </summary>
    public class SaveCut
    {
        private bool _useAnCode;
        private IsletCollection _oldIslets;
        private SIECollection _sies;

        /// <summary>
        /// Connexion à la base de données.
        /// </summary>
        public Connect Connect { get; set; }

        /// <summary>
        /// Droits de l'utilisateur.
        /// </summary>
        public FunctionManagerBase Fcts { get; set; }

        /// <summary>
        /// Résultat des contrôles métier.
        /// </summary>
        public BusinessResult Br { get; set; }

        /// <summary>
        /// Effectue la suppression des ilôts découpés et l'ajout des nouveaux ilôts générés.
        /// </summary>
        /// <param name="cuttedIds">Liste de identifiants ilôts découpés.</param>
        /// <param name="cuts">Liste des découpes.</param>
        public void Run(List<Guid> cuttedIds, List<IsletMapObject> cuts)
        {
            _useAnCode = Fcts.GetFunction("239").RightType != RightType.NoAccess;

            var dal = new IsletDalService { Connect = Connect, Br = Br };
            // Both loads must come before DeleteIslets, because UpdateSie later needs the old
            // islets' codes and their SIE records.
            LoadCuttedIslets(cuttedIds);
            LoadSie(cuttedIds);
            Br.Merge(dal.DeleteIslets(cuttedIds, new IsletFilter(), Connect));

            if (_useAnCode)
            {
                IsletRuleService.AssignCode(cuts.Select(item => item.Islet), null, Connect, Br);
            }

            // Validation de l'ensemble des ilôts avant ajout
            var toCheckIslets = cuts.Select(item => item.Islet).ToList();
            new IsletRuleService().CheckIslets(toCheckIslets, Fcts, Br, Connect);
            // Violations already merged from the deletion also stop the run here, before anything
            // is added.
            if (Br.HasViolations())
            {
                return;
            }

            // The sheet id comes from the first cut that has a map object, or is the default Guid
            // if none has one.
            Br.Merge(dal.AddIslets(cuts.Select(item => item.Islet).ToList(), cuts.Select(item => item.MapObject).ToList(), cuts.Where(item => item.MapObject != null).Select(item => item.MapObject.SheetId).FirstOrDefault(), Connect));

            UpdateSie(cuts);
            if (_sies.Count != 0)
            {
                new SIEDalService { Connect = Connect, Br = Br }.Update(_sies);
            }
        }

        private void LoadCuttedIslets(List<Guid> cuttedIds)
        {
            var filter = new IsletFilter();
            filter.Ids = new HashSet<Guid>(cuttedIds);
            filter.RespectThreshold = false;
            _oldIslets = IsletDalService.LoadNoSync(filter, Connect, Br);
        }

        private void LoadSie(List<Guid> cuttedIds)
        {
            var filter = new SIEFilter();
            filter.IsletIds = cuttedIds;
            filter.RespectThreshold = false;
            var dal = new SIEDalService { Connect = Connect, Br = Br };
            _sies = dal.LoadNoSync(filter);
        }

        /// <summary>
        /// New islets are keyed by unified code, and ToDictionary throws if two cuts share a code.
        /// Example: old islet "7" cut into "7" and "8" moves its SIE records to the new "7".
        /// </summary>
        private void UpdateSie(List<IsletMapObject> cuts)
        {
            if (_sies.Count == 0)
            {
                return;
            }

            var newIslets = cuts.Select(item => item.Islet).ToDictionary(item => IsletRule.GetUnifiedCode(item, _useAnCode));
            var oldIslets = _oldIslets.ToDictionary(item => item.Id);

            foreach (var item in _sies)
            {
                // Every SIE record must have an IsletId that is among the loaded old islets, or
                // the indexer throws.
                if (newIslets.TryGetValue(IsletRule.GetUnifiedCode(oldIslets[item.IsletId.Value], _useAnCode), out var newIslet))
                {
                    item.IsletId = newIslet.Id;
                }
                else
                {
                    item.IsletId = null;
                }
            }

            // Unmatched records are removed so that only the re-linked ones are written back.
            _sies.RemoveAll(item => !item.IsletId.HasValue);
        }
    }
}
