/*
 * Prepares and validates supply entries of the take-over kind, along with their item lines.
 * InitializeDefaultValues builds a fresh header and an empty item collection. It fills them from
 * the default filter settings and keeps the given third party only when a default farm is found.
 * CheckRequiredFields runs at save time on the farm and the date, and the static CheckFields
 * checks the entry kind. DeleteDuplicateValues strips item lines that share an Id inside each
 * collection it is given and records a trace event first.
 */
using System;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Economic.Supply
{
    public class SupplyEntryRule
    {
        /// <summary>
        /// Initialiser les valeurs par défaut de l'entête d'une saisie de reprise 
        /// </summary>
        /// <param name="newSupplyEntry">Objet reprise à initialiser</param>
        /// <returns></returns>
        public BusinessResult InitializeDefaultValues(SupplyEntry newSupplyEntry, SupplyEntryKind supplyEntryKind, Guid? thirdId, DefaultFilterSettings defaulFilterSettings)
        {
            // Only the entry is checked here; defaulFilterSettings is dereferenced directly below.
            ParameterHelper.CheckNullParameter(newSupplyEntry, nameof(newSupplyEntry));

            var businessResult = new BusinessResult();

            newSupplyEntry.Id = Guid.NewGuid();

            newSupplyEntry.SupplyEntryDescription = new SupplyEntryDescription();

            newSupplyEntry.ItemSupplyEntries = new ItemSupplyEntryCollection();

            newSupplyEntry.SupplyEntryDescription.HarvestYearId = defaulFilterSettings.HarvestYearId;

            newSupplyEntry.SupplyEntryDescription.FarmId = DefaultFilterSettingsHelper.GetDefaultFarmId(defaulFilterSettings);

            // With no default farm found, any thirdId passed in is discarded and ThirdId stays
            // null.
            if (newSupplyEntry.SupplyEntryDescription.FarmId == Guid.Empty)
                thirdId = null;

            newSupplyEntry.SupplyEntryDescription.ThirdId = thirdId;

            newSupplyEntry.SupplyEntryDescription.EntryDate = DateTime.Today;

            // The kind is stored as an int; CheckFields compares it against
            // (int)SupplyEntryKind.None.
            newSupplyEntry.SupplyEntryDescription.SupplyEntryKind = (int)supplyEntryKind;

            // GrossAmount starts as null rather than zero.
            newSupplyEntry.SupplyEntryDescription.GrossAmount = null;

            return businessResult;
        }

        /// <summary>
        /// Vérification des champs obligatoires d'une entrée de stock de type reprise
        /// </summary>
        /// <param name="supplyEntry">L'entrée de stock à vérifier</param>
        /// <returns>Les erreurs</returns>
        /// <remarks>Ajouter ici toute autre vérification automatique d'une entrée de stock de type reprise à l'enregistrement des modifications</remarks>
        public BusinessResult CheckRequiredFields(SupplyEntry supplyEntry)
        {
            var businessResult = new BusinessResult();

            ParameterHelper.CheckNullParameter(supplyEntry, nameof(supplyEntry));
            // The description is checked explicitly because every test below dereferences it.
            ParameterHelper.CheckNullParameter(supplyEntry.SupplyEntryDescription, "supplyEntry.SupplyEntryDescription");

            if (GuidHelper.IsNullOrEmpty(supplyEntry.SupplyEntryDescription.FarmId))
                businessResult.AddError(() => supplyEntry.SupplyEntryDescription.FarmId, BusinessErrorKindsPV.FieldRef.Required, "Core.Economic.Supply.Message.SupplyEntryFarmRequiredError");

            // Both null and DateTime.MinValue count as a missing entry date.
            if (supplyEntry.SupplyEntryDescription.EntryDate == null || supplyEntry.SupplyEntryDescription.EntryDate == DateTime.MinValue)
                businessResult.AddError(() => supplyEntry.SupplyEntryDescription.EntryDate, BusinessErrorKindsPV.FieldRef.Required, "Core.Economic.Supply.Message.SupplyEntryDateRequiredError");

            return businessResult;
        }

        /// <summary>
        /// Vérification des champs renseigné d'une entrée de stock de type reprise
        /// </summary>
        /// <param name="supplyEntry">L'entrée de stock à vérifier</param>
        /// <returns>Les erreurs</returns>
        /// <remarks>Cette vérification est faite à chaque saisie cte un champ</remarks>
        public static BusinessResult CheckFields(SupplyEntry supplyEntry)
        {
            var businessResult = new BusinessResult();

            ParameterHelper.CheckNullParameter(supplyEntry, nameof(supplyEntry));
            ParameterHelper.CheckNullParameter(supplyEntry.SupplyEntryDescription, "supplyEntry.SupplyEntryDescription");

            // A kind of None is reported as an input-format error rather than a missing field. The
            // header's Description is passed as an extra argument to AddError.
            if (supplyEntry.SupplyEntryDescription.SupplyEntryKind == (int)SupplyEntryKind.None)
                businessResult.AddError(() => supplyEntry.SupplyEntryDescription.SupplyEntryKind, BusinessErrorKindsPV.FieldRef.InputFormat, "Core.Economic.Supply.Message.SupplyEntryKindError", supplyEntry.SupplyEntryDescription.Description);


            return businessResult;
        }

        /// <summary>
        /// Passing false keeps an Id the item already carries; the default true gives it a new one.
        /// </summary>
        public static void InitItemDefautValues(ItemSupplyEntry newItemSupplyEntry, bool needInitializeId = true)
        {
            if (needInitializeId)
                newItemSupplyEntry.Id = Guid.NewGuid();
        }

        /// <summary>
        /// Each collection is deduplicated on its own, so the same Id in two different collections
        /// is left alone. Null collections and empty collections are skipped.
        /// </summary>
        public static void DeleteDuplicateValues(params ItemSupplyEntryCollection[] items)
        {
            if (items == null)
                return;

            foreach (var itemCollection in items)
            {
                if (itemCollection != null && itemCollection.Any())
                {
                    // Items are grouped by Id, and every item after the first in each group is
                    // selected. For example, Ids A, B, A, A select the second and third A and
                    // leave A, B.
                    var list = from x in itemCollection
                               group x by x.Id into g
                               where g.Count() > 1
                               from y in g.Skip(1)
                               select y;

                    if (list.Any())
                    {
                        // The whole collection is serialized into the trace event before anything
                        // is removed, so the logged data still contains the duplicates.
                        TraceEventParameters te = new TraceEventParameters();
                        te.SetProperty("ItemSupplyEntries", JSONHelper.SerializeToString(itemCollection));

                        Trace.TrackEvent("DuplicateItemSupplyEntries", te);

                        foreach (var itemToDelete in list)
                            itemCollection.Remove(itemToDelete);
                    }
                }
            }
        }
    }
}
