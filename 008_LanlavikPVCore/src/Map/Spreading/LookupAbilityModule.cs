/*
 * Offers a fixed lookup of three spreading abilities, Good, Medium and Bad, built once in a static
 * list. Keys map to list positions by their distance from Good, and each entry shows its numeric
 * score as text.
 */
namespace Lanlavik.PV.Core.Map.Spreading
{
    using System.Collections.Generic;

    using ApplicationResources = Lanlavik.ApplicationResources;
    using Data;
    using Windows.Lookups;
    using Windows.Data;
    using PV.Common.Map.Spreading;
    using System.Globalization;

    public class LookupAbilityModule : UICustomLookupModule<LookupAbilityModule, SpreadingAbility, SpreadingAbilities>
    {
        /// <summary>
        /// Labels are read from resources once, when the type initialises, so they keep the
        /// language current at that moment.
        /// </summary>
        private static readonly List<SpreadingAbility> _items = new List<SpreadingAbility> { 
										new SpreadingAbility(SpreadingAbilities.Good, "Core.Map.Spreading.SpreadingUnit.GoodAbility"), 
										new SpreadingAbility(SpreadingAbilities.Medium, "Core.Map.Spreading.SpreadingUnit.MediumAbility"),
										new SpreadingAbility(SpreadingAbilities.Bad, "Core.Map.Spreading.SpreadingUnit.BadAbility")};

        protected override object DefaultKey
        {
            // No ability is offered as the default key.
            get { return null; }
        }

        protected override SpreadingAbility KeyToEntity(SpreadingAbilities key)
        {
            // The index is Good's value minus the key's, so Good, Medium and Bad reach positions
            // 0, 1 and 2 only if their values descend by one from Good.
            return _items[((int)SpreadingAbilities.Good) - (int)key];
        }

        protected override SpreadingAbilities EntityToKey(SpreadingAbility entity)
        {
            return entity.Id;
        }

        protected override IEnumerable<SpreadingAbility> LoadEntities()
        {
            return _items;
        }

        protected override string ViewToText(EntityViewBase<SpreadingAbility> view)
        {
            // The score, not the label, is shown; only an entity built with the parameterless
            // constructor has no score and shows empty text.
            if (view.Entity.Score.HasValue)
            {
                return view.Entity.Score.Value.ToString(CultureInfo.CurrentCulture);
            }
            return string.Empty;
        }
    }

    public class SpreadingAbility
    {
        /// <summary>
        /// Leaves Id at its default and Score and Label null.
        /// </summary>
        public SpreadingAbility()
        {
        }

        [Key]
        public SpreadingAbilities Id { get; private set; }

        public int? Score { get; private set; }

        public string Label { get; private set; }

        public SpreadingAbility(SpreadingAbilities id, string resourceId)
        {
            Id = id;
            // The score is the enum's numeric value.
            Score = (int)id;
            Label = ApplicationResources.Instance.GetString(resourceId);
        }
    }
}
