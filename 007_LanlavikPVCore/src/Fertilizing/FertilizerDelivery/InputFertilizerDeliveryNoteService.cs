/*
 * Offers load, add, update, delete and bulk-save operations for fertilizer delivery notes, handing
 * persistence to FertilizerDeliveryNoteDalService and validation to
 * FertilizerDeliveryNoteRuleService. Add and Update wrap the note in a one-item collection and run
 * the unicity check. They call the data layer only when the check found no violations, and merge
 * both outcomes into one result. MergeData saves a whole collection: it first renames notes whose
 * codes clash, then sends each note through UpdateFertilizerDeliveryNote. The static
 * DeleteFertilizerDeliveryNoteSpreadings uses a connection and result supplied by the caller to
 * remove the spreadings of given plots and recompute each note that lost lines.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing.FertilizerDelivery;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Fertilizing.FertilizerDelivery
{
    public class InputFertilizerDeliveryNoteService : ServiceBase, IInputFertilizerDeliveryNoteService
    {
        #region Public Methods

        public BusinessResult<FertilizerDeliveryNoteCollection> LoadFertilizerDeliveryNotes(FertilizerDeliveryNoteFilter filter)
        {
            // Loading goes straight to the data layer, with no rule check.
            return FertilizerDeliveryNoteDalService.LoadFertilizerDeliveryNotes(filter);
        }

        #endregion

        #region Public Methods

        /// <summary> Update FertilizerDeliveryNote</summary>
        /// <param name="fertilizerDeliveryNote"> FertilizerDeliveryNote</param>
        /// <returns> BusinessResult </returns>
        public BusinessResult UpdateFertilizerDeliveryNote(FertilizerDeliveryNote fertilizerDeliveryNote)
        {
            // The single note is wrapped in a collection because CheckFertilizerDeliveryNotes only
            // takes a collection.
            FertilizerDeliveryNoteCollection fertilizerDeliveryNotes = new FertilizerDeliveryNoteCollection { fertilizerDeliveryNote };

            BusinessResult result = FertilizerDeliveryNoteRuleService.CheckFertilizerDeliveryNotes(fertilizerDeliveryNotes);

            //Si la mise à jour est autorisée par les validations alors on met à jour
            if (!result.HasViolations())
            {
                // The data layer's result is merged into the check result, so the caller gets
                // validation and update outcomes together.
                result.Merge(FertilizerDeliveryNoteDalService.UpdateFertilizerDeliveryNote(fertilizerDeliveryNote));
            }

            return result;
        }

        public BusinessResult AddFertilizerDeliveryNote(FertilizerDeliveryNote fertilizerDeliveryNote)
        {
            FertilizerDeliveryNoteCollection fertilizerDeliveryNotes = new FertilizerDeliveryNoteCollection { fertilizerDeliveryNote };

            BusinessResult result = FertilizerDeliveryNoteRuleService.CheckFertilizerDeliveryNotes(fertilizerDeliveryNotes);

            //Si l'insertion est autorisée par les validations alors on ajoute
            if (!result.HasViolations())
            {
                // This mirrors UpdateFertilizerDeliveryNote except for the data-layer call; a note
                // whose code clashes is not inserted.
                result.Merge(FertilizerDeliveryNoteDalService.AddFertilizerDeliveryNote(fertilizerDeliveryNote));
            }

            return result;
        }

        #endregion

        #region Public Methods

        public BusinessResult DeleteFertilizerDeliveryNotes(List<Guid> fertilizerDeliveryNoteIds)
        {
            // Deletion runs no rule check and passes the ids straight to the data layer.
            return FertilizerDeliveryNoteDalService.DeleteFertilizerDeliveryNotes(fertilizerDeliveryNoteIds);
        }

        #endregion

        #region internal Methods

        /// <summary> Delete FertilizerDeliveryNote Spreadings From PlotIds</summary>
        /// <param name="plotIds"> The plot ids.</param>
        /// <param name="connect"> The connect.</param>
        /// <param name="businessResult"> The business result. </param>
        public static void DeleteFertilizerDeliveryNoteSpreadings(HashSet<Guid> plotIds, ConnectBase connect, BusinessResult businessResult)
        {
            // The whole step is skipped when the shared result already holds a failure from an
            // earlier step on the same connection.
            if (!businessResult.IsSuccess)
            {
                return;
            }

            // Spreadings for the plots are loaded before the delete, because the affected note ids
            // can only be read from rows that still exist.
            BusinessResult<FertilizerDeliveryNoteSpreadingCollection> resultSpreadings = FertilizerDeliveryNoteDalService.LoadFertilizerDeliveryNoteSpreadings(
                                                                                    new FertilizerDeliveryNoteFilter
                                                                                    {
                                                                                        PlotIds = plotIds.ToList()
                                                                                    }, null, connect);

            businessResult.Merge(resultSpreadings);

            //Liste des FertilizerDeliveryNote à mettre à jour
            IEnumerable<Guid> fertilizerDeliveryNoteImpactedIds = resultSpreadings.Value.Select(x => x.FertilizerDeliveryNoteId).Distinct();

            //Suppression des lignes d'epandage
            businessResult.Merge(FertilizerDeliveryNoteDalService.DeleteFertilizerDeliveryNoteSpreadingsPlot(plotIds, connect));

            // The ids come from a deferred Select and Distinct over the spreadings loaded earlier.
            // Enumerating them here, after the lines were deleted, still yields each affected note
            // once. For example, three spreadings on two notes give two quantity updates.
            foreach (Guid fertilizerDeliveryNoteId in fertilizerDeliveryNoteImpactedIds)
            {
                //Mise à jour des PV
                businessResult.Merge(FertilizerDeliveryNoteDalService.UpdateFertilizerDeliveryNoteQuantity(fertilizerDeliveryNoteId, connect));
            }
        }


        #endregion internal Methods
        #region Public Methods

        /// <summary>
        /// Validates the notes as a batch, rewrites clashing codes, then saves every note through
        /// UpdateFertilizerDeliveryNote. That method checks each note again and skips its update
        /// while the note still has violations.
        /// </summary>
        public BusinessResult MergeData(FertilizerDeliveryNoteCollection fertilizerDeliveryNotes, FertilizerDeliveryNoteFilter filter)
        {
            //On n'enregistre rien si la collection est vide
            BusinessResult businessResult = new BusinessResult();
            // A null collection is treated like an empty one; both return before any check or
            // database call runs.
            if (fertilizerDeliveryNotes.IsNullOrEmpty())
            {
                return businessResult;
            }
            //On vérifie la collection des FertilizerDeliveryNotes
            BusinessResult resultCheckFertilizerDeliveryNotes = FertilizerDeliveryNoteRuleService.CheckFertilizerDeliveryNotes(fertilizerDeliveryNotes);

            // When any unicity violation exists, only the renaming branch runs and other kinds of
            // violation from this check are not merged. The else branch merges the whole check
            // result only when there are no unicity violations but some other kind exists.
            if (resultCheckFertilizerDeliveryNotes.HasViolations(BusinessErrorKindsPV.FieldRef.Unicity))
            {
                // Si bien des unicités sont violées, on contourne 
                foreach (Guid fertilizerDeliveryNoteId in new CommonRule().GetViolatedEntityIds(resultCheckFertilizerDeliveryNotes, "Id", BusinessErrorKindsPV.FieldRef.Unicity))
                {
                    //en ajoutant au nom un suffixe unique pour les fertilizerDeliveryNotes dont l'id est dans la liste
                    BusinessResult resultFertilizerDeliveryNoteUnicity = FertilizerDeliveryNoteRuleService.SetFertilizerDeliveryNoteUnicity(fertilizerDeliveryNotes.First(item => item.Id.Equals(fertilizerDeliveryNoteId)), fertilizerDeliveryNotes);
                    // SetFertilizerDeliveryNoteUnicity changes the note inside
                    // fertilizerDeliveryNotes itself, so the save loop below sends the new code.
                    // First throws if no note in the collection has the violated id.
                    businessResult.Merge(resultFertilizerDeliveryNoteUnicity);
                }
            }
            else if (!resultCheckFertilizerDeliveryNotes.AllViolationsExcept(BusinessErrorKindsPV.FieldRef.Unicity).IsNullOrEmpty())
            {
                businessResult.Merge(resultCheckFertilizerDeliveryNotes);
            }
            // Every note is saved, renamed or not, and each one is rechecked against the database
            // inside UpdateFertilizerDeliveryNote before it is updated.
            foreach (FertilizerDeliveryNote fertilizerDeliveryNoteToSave in fertilizerDeliveryNotes)
            {
                businessResult.Merge(UpdateFertilizerDeliveryNote(fertilizerDeliveryNoteToSave));
            }

            return businessResult;
        }

        #endregion
    }
}
