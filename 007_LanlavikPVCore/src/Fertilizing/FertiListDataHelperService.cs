/*
 * Resolves fertilization list-data codes to their database identifiers, one list per kind, and
 * caches each resolved code so the data layer is asked at most once per kind and code for the life
 * of an instance. The constructor fills a fixed table with one default code per kind.
 * GetFertiListDataDefaultId looks a kind up in that table and then goes through the same cached
 * lookup as GetFertiListDataId. The cache belongs to the instance and is never cleared, so an
 * instance keeps whatever identifier the data layer first returned for a code.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Fertilizing;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Service pour la gestion des liste de données nécessitées en planification de fertilisation
    /// </summary>
    public class FertiListDataHelperService
    {
        /// <summary>
        /// Codes already resolved, per kind; each list is searched in order with an exact,
        /// case-sensitive string match on Code.
        /// </summary>
        readonly Dictionary<FertiListDataKind, List<FertiListDataItem>> _cache = new Dictionary<FertiListDataKind, List<FertiListDataItem>>();
        /// <summary>
        /// Default code per list kind; a kind missing from this table has no default and resolves
        /// to Guid.Empty.
        /// </summary>
        readonly Dictionary<FertiListDataKind, string> _defaultDatas = new Dictionary<FertiListDataKind, string>();

        /// <summary>
        /// Constructeur par défaut
        /// </summary>
        public FertiListDataHelperService()
        {
            // Dictionary.Add throws on a repeated key, so each kind can appear only once in this
            // table.
            _defaultDatas.Add(FertiListDataKind.OfferResource, "COF071");
            _defaultDatas.Add(FertiListDataKind.SoilWeight, "NORMAL");
            _defaultDatas.Add(FertiListDataKind.Water, "WELLDRAINED");
            _defaultDatas.Add(FertiListDataKind.DensityMineralization, "GOOD");
            _defaultDatas.Add(FertiListDataKind.BiologicalActivity, "GOOD");
            _defaultDatas.Add(FertiListDataKind.DeepNAvailabilityActivity, "GOOD");
            _defaultDatas.Add(FertiListDataKind.ClimateYear, "NORMALYEAR");
            _defaultDatas.Add(FertiListDataKind.PreviousCropType, "CEREAL");
            _defaultDatas.Add(FertiListDataKind.ResidueIncorporation, "REMOVEDORBURNED");
            _defaultDatas.Add(FertiListDataKind.IndicatorCarbonNitrogenCropResiduesSeveralYears, "OTHER");
            _defaultDatas.Add(FertiListDataKind.FrequencyOfPlowing, "EVERY3TO4YEARS");
            _defaultDatas.Add(FertiListDataKind.Over50YearSoilAges, "20YEARSANDMORE");
            _defaultDatas.Add(FertiListDataKind.Plant60OATiller, "3TILLERS");
            _defaultDatas.Add(FertiListDataKind.PreviousCropProductionLevel, "MEDIUM");
            _defaultDatas.Add(FertiListDataKind.SoilPreparation, "DEEPPLOWING");
            _defaultDatas.Add(FertiListDataKind.TechnicalItinerary, "YIELD");
            _defaultDatas.Add(FertiListDataKind.ResidueIncorporationFrequency, "NEVER");
            _defaultDatas.Add(FertiListDataKind.StrawRestitutionConsumedByAnimal, "LITTLEGRAZING");
            _defaultDatas.Add(FertiListDataKind.PreviousCropNormContext, "DEFAULT");
            _defaultDatas.Add(FertiListDataKind.NitrogenRestitutions, "COFCZ075");
        }

        /// <summary>
        /// Méthode de récupération de l'identifiant de la donnée de la liste data
        /// </summary>
        /// <param name="fertiListDataKind"></param>
        /// <param name="code"></param>
        /// <param name="br"></param>
        /// <returns></returns>
        public Guid GetFertiListDataId(FertiListDataKind fertiListDataKind, string code, BusinessResult br = null)
        {
            // When no result is passed, a local one is created, so any violations the data layer
            // reports are then lost to the caller.
            br ??= new BusinessResult();

            // Null or empty codes return Guid.Empty without creating a cache entry or querying the
            // database.
            if (string.IsNullOrEmpty(code))
            {
                return Guid.Empty;
            }

            // Creates the kind's list on first use so the lines below can index the dictionary
            // directly.
            if (!_cache.ContainsKey(fertiListDataKind))
            {
                _cache.Add(fertiListDataKind, new List<FertiListDataItem>());
            }

            var item = _cache[fertiListDataKind].FirstOrDefault(c => c.Code == code);
            if (item == null)
            {
                // On a cache miss the id comes from the data layer and is stored whatever br holds
                // afterwards, so a later call with the same code returns the stored id without
                // querying again.
                item = new FertiListDataItem { Code = code, Id = FertiDalService.GetFertiListDataId(fertiListDataKind, code, br) };
                _cache[fertiListDataKind].Add(item);
            }

            return item.Id;
        }

        /// <summary>
        /// Méthode de récupération de l'id de l'item par défaut de la liste data
        /// </summary>
        /// <param name="fertiListDataKind"></param>
        /// <param name="br"></param>
        /// <returns></returns>
        public Guid GetFertiListDataDefaultId(FertiListDataKind fertiListDataKind, BusinessResult br = null)
        {
            br ??= new BusinessResult();

            if (_defaultDatas.ContainsKey(fertiListDataKind))
            {
                // Goes through the cached lookup, so for example SoilWeight resolves the code
                // "NORMAL" once and later calls are served from the cache.
                return GetFertiListDataId(fertiListDataKind, _defaultDatas[fertiListDataKind], br);
            }

            // Kinds without a registered default return Guid.Empty without any lookup.
            return Guid.Empty;
        }
    }
}
