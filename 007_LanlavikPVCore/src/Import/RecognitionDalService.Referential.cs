using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.Supply;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Recognitions of RecognitionDalService its parts call and no part defines, of referential lists: the nitrogen
    /// fertilizer kinds by their name (spelling) and the botanical species by the referential's keys. The lists are
    /// read through their lookups; a row matching one item is Found, none NotFound, several Multiple.
    /// </summary>
    public partial class RecognitionDalService
    {
        /// <summary>Recognises the nitrogen fertilizer kinds by their label, compared with the kinds' names (case ignored).</summary>
        public static BusinessResult<List<NitrogenFertilizerKindRecognition>> NitrogenFertilizerKindRecognitionOrtho(List<NitrogenFertilizerKindRecognition> datas, List<string> keys)
        {
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");
            var result = new BusinessResult<List<NitrogenFertilizerKindRecognition>> { Value = datas };

            BusinessResult<LookupNitrogenFertilizerKindCollection> kinds = new LoadSupplyService().LoadNitrogenFertilizerKinds(
                new LookupNitrogenFertilizerKindFilter { LoadingLevel = LoadingLevel.All });
            result.Merge(kinds);
            if (!result.IsSuccess || kinds.Value == null)
            {
                return result;
            }

            foreach (NitrogenFertilizerKindRecognition data in datas)
            {
                List<LookupNitrogenFertilizerKind> found = kinds.Value
                    .Where(kind => string.Equals(kind.Name?.Trim(), data.AssociationLabel?.Trim(), StringComparison.OrdinalIgnoreCase))
                    .ToList();
                SetRecognitionState(data, found.Count, () => data.Id = found[0].Id, () => data.Id = 0);
            }
            return result;
        }

        /// <summary>
        /// Recognises the botanical species in the referential by the keys of its columns: the EDI code
        /// (VAR_BOTANICALSPECIES_EDICODE, the row's label), the name (VAR_BOTANICALSPECIES_NAME) and the id
        /// (VAR_BOTANICALSPECIES_ID); a species must match every key given.
        /// </summary>
        public BusinessResult<List<BotanicalSpeciesRecognition>> BotanicalSpeciesRecognitionReferential(List<BotanicalSpeciesRecognition> datas, List<string> keyRN)
        {
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keyRN, "keyRN");
            var result = new BusinessResult<List<BotanicalSpeciesRecognition>> { Value = datas };

            LookupBotanicalSpeciesCollection species = new LoadListService().LoadBotanicalSpecies(
                new LookupBotanicalSpeciesFilter { LoadingLevel = LoadingLevel.All, DataKinds = DataKinds.Referential }, out BusinessResult loadResult);
            result.Merge(loadResult);
            if (!result.IsSuccess || species == null)
            {
                return result;
            }

            foreach (BotanicalSpeciesRecognition data in datas)
            {
                IEnumerable<LookupBotanicalSpecies> candidates = species;
                foreach (string key in keyRN)
                {
                    switch (key)
                    {
                        case "VAR_BOTANICALSPECIES_EDICODE":
                            candidates = candidates.Where(item => string.Equals(item.EDIBotanicalSpeciesCode?.Trim(), data.AssociationLabel?.Trim(), StringComparison.OrdinalIgnoreCase));
                            break;
                        case "VAR_BOTANICALSPECIES_NAME":
                            candidates = candidates.Where(item => string.Equals(item.Name?.Trim(), data.Name?.Trim(), StringComparison.OrdinalIgnoreCase));
                            break;
                        case "VAR_BOTANICALSPECIES_ID":
                            candidates = candidates.Where(item => item.Id == data.Id);
                            break;
                    }
                }
                List<LookupBotanicalSpecies> found = candidates.ToList();
                SetRecognitionState(data, found.Count, () => data.Id = found[0].Id, () => data.Id = 0);
            }
            return result;
        }

        /// <summary>One match: Found (a new association id) and the item taken; none: NotFound; several: Multiple.</summary>
        private static void SetRecognitionState(RecognitionBase data, int matches, System.Action takeFound, System.Action clear)
        {
            if (matches == 1)
            {
                takeFound();
                data.AssociationId = Guid.NewGuid();
                data.State = RecognitionState.Found;
            }
            else if (matches == 0)
            {
                clear();
                data.State = RecognitionState.NotFound;
            }
            else
            {
                data.State = RecognitionState.Multiple;
            }
        }
    }
}
