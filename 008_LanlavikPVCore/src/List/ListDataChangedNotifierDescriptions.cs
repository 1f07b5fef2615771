/*
 * Keeps one lazily built ObjectDescription per kind of list data change: city, crop, variety,
 * growth stage, target, animal category and Wanaka offer. Each is typed by its UINotifier
 * event-args class. Every getter builds its description with ObjectScope.Session on the first read
 * and stores it in a static field. Later reads return that cached instance, so all callers of one
 * property share the same description object. Nothing in the class clears or replaces a field
 * after it is set.
 */
using Lanlavik.PV.Core.List.City;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Target;
using Lanlavik.PV.Core.List.AnimalCategory;
using Lanlavik.PV.Core.Wanaka;
using Lanlavik.ComponentModel;

namespace Lanlavik.PV.Core.List
{
    public static class ListDataChangedNotifierDescriptions
    {

        #region City

        /// <summary>
        /// Stays null until CityDataNotifierChangedDescription is first read; only that getter
        /// assigns it.
        /// </summary>
        static ObjectDescription<UINotifier<CityDataChangedNotifierEventArgs>> _cityDataChangedNotifierDescription;
        public static ObjectDescription<UINotifier<CityDataChangedNotifierEventArgs>> CityDataNotifierChangedDescription
        {
            get
            {

                // On the first read the null field gets a Session-scoped description; later reads
                // skip construction and return the same reference.
                if (_cityDataChangedNotifierDescription == null)
                    _cityDataChangedNotifierDescription = new ObjectDescription<UINotifier<CityDataChangedNotifierEventArgs>>(ObjectScope.Session);

                return _cityDataChangedNotifierDescription;
            }
        }
        #endregion

        #region Crop

        /// <summary>
        /// Backing cache for the crop data-change description, filled the same way as the city
        /// entry.
        /// </summary>
        static ObjectDescription<UINotifier<CropDataChangedNotifierEventArgs>> _cropDataChangedNotifierDescription;
        public static ObjectDescription<UINotifier<CropDataChangedNotifierEventArgs>> CropDataNotifierChangedDescription
        {
            get
            {

                // Build once with ObjectScope.Session, then reuse, so two reads of this property
                // give reference-equal objects.
                if (_cropDataChangedNotifierDescription == null)
                    _cropDataChangedNotifierDescription = new ObjectDescription<UINotifier<CropDataChangedNotifierEventArgs>>(ObjectScope.Session);

                return _cropDataChangedNotifierDescription;
            }
        }
        #endregion

        #region Variety

        /// <summary>
        /// Backing cache for the variety data-change description.
        /// </summary>
        static ObjectDescription<UINotifier<VarietyDataChangedNotifierEventArgs>> _varietyDataChangedNotifierDescription;
        public static ObjectDescription<UINotifier<VarietyDataChangedNotifierEventArgs>> VarietyDataNotifierChangedDescription
        {
            get
            {

                if (_varietyDataChangedNotifierDescription == null)
                    _varietyDataChangedNotifierDescription = new ObjectDescription<UINotifier<VarietyDataChangedNotifierEventArgs>>(ObjectScope.Session);

                return _varietyDataChangedNotifierDescription;
            }
        }
        #endregion

        #region GrowthStage

        /// <summary>
        /// Backing cache for the growth-stage data-change description.
        /// </summary>
        static ObjectDescription<UINotifier<GrowthStageDataChangedNotifierEventArgs>> _growthStageDataChangedNotifierDescription;
        /// <summary>
        /// Description du notifier de changement de stade végétatif.
        /// </summary>
        public static ObjectDescription<UINotifier<GrowthStageDataChangedNotifierEventArgs>> GrowthStageDataNotifierChangedDescription
        {
            get
            {

                if (_growthStageDataChangedNotifierDescription == null)
                    _growthStageDataChangedNotifierDescription = new ObjectDescription<UINotifier<GrowthStageDataChangedNotifierEventArgs>>(ObjectScope.Session);

                return _growthStageDataChangedNotifierDescription;
            }
        }
        #endregion

        #region Target

        /// <summary>
        /// Backing cache for the target data-change description; it is separate from the
        /// View-scoped target footer description in ListFooterNotifierDescriptions.
        /// </summary>
        static ObjectDescription<UINotifier<TargetDataChangedNotifierEventArgs>> _targetDataChangedNotifierDescription;
        public static ObjectDescription<UINotifier<TargetDataChangedNotifierEventArgs>> TargetDataNotifierChangedDescription
        {
            get
            {

                if (_targetDataChangedNotifierDescription == null)
                    _targetDataChangedNotifierDescription = new ObjectDescription<UINotifier<TargetDataChangedNotifierEventArgs>>(ObjectScope.Session);

                return _targetDataChangedNotifierDescription;
            }
        }
        #endregion

        #region Animal categories

        /// <summary>
        /// Backing cache for the animal category description; its event-args type drops the word
        /// Data used by the other entries.
        /// </summary>
        static ObjectDescription<UINotifier<AnimalCategoryChangedNotifierEventArgs>> _animalCategoryChangedNotifierDescription;
        public static ObjectDescription<UINotifier<AnimalCategoryChangedNotifierEventArgs>> AnimalCategoryNotifierChangedDescription
        {
            get
            {

                if (_animalCategoryChangedNotifierDescription == null)
                    _animalCategoryChangedNotifierDescription = new ObjectDescription<UINotifier<AnimalCategoryChangedNotifierEventArgs>>(ObjectScope.Session);

                return _animalCategoryChangedNotifierDescription;
            }
        }
        #endregion

        #region Wanaka Offers

        /// <summary>
        /// The explicit null initializer equals the default a static field would get anyway.
        /// </summary>
        private static ObjectDescription<UINotifier<WanakaOfferDataChangedNotifierEventArgs>> _wanakaOfferChangedNotifierDescription = null;
        /// <summary>
        /// Description du notifier de changement d'offre Wanaka.
        /// </summary>
        public static ObjectDescription<UINotifier<WanakaOfferDataChangedNotifierEventArgs>> WanakaOfferNotifierChangedDescription
        {
            get
            {
                // Same first-read construction as the other entries, written with braces.
                if (_wanakaOfferChangedNotifierDescription == null)
                {
                    _wanakaOfferChangedNotifierDescription = new ObjectDescription<UINotifier<WanakaOfferDataChangedNotifierEventArgs>>(ObjectScope.Session);
                }
                return _wanakaOfferChangedNotifierDescription;
            }
        }

        #endregion
    }
}
