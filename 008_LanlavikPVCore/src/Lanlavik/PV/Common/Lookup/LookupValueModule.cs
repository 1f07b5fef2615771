using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data.Query;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;

namespace Lanlavik.PV.Common.Lookup
{
    /// <summary>
    /// The product's lookup of plain values offered for a text field (names of the referential's crops, varieties,
    /// targets, city names...): LoadData gives the values for the lookup's filter (Params) and what the user typed
    /// (FilterParams); a value is its own key. The field shows a value's text (ValueToText), the list its long text
    /// (ValueToLongText), which is what the typed text is looked for in; the autocompletion is the first value whose
    /// long text starts with it.
    /// </summary>
    public abstract class LookupValueModule<TModule, TValue, TFilter>
        : UILookupModuleBase<TModule, ValueEntity<TValue>, EntityViewBase<ValueEntity<TValue>>, TValue, TFilter, EntityViewBase<TFilter>>
        where TFilter : class
    {
        /// <summary>What the user typed when the lookup was last initialized (null when it was opened without typing).</summary>
        protected QueryFilterParams FilterParams { get; private set; }

        /// <summary>The values the lookup offers.</summary>
        protected abstract IEnumerable<TValue> LoadData();

        /// <summary>The values of the entities (none for no entities).</summary>
        protected IEnumerable<TValue> GetValuesOf<TEntity>(IEnumerable<TEntity> entities, Func<TEntity, TValue> valueOf)
        {
            return entities == null ? new List<TValue>() : entities.Select(valueOf).ToList();
        }

        /// <summary>The text of a value shown in the field.</summary>
        protected virtual string ValueToText(TValue value) => Convert.ToString(value) ?? string.Empty;

        /// <summary>The text of a value shown in the list.</summary>
        protected virtual string ValueToLongText(TValue value) => ValueToText(value);

        protected override void OnInitialize(InitializeTrigger trigger, ref object param)
        {
            FilterParams = param as QueryFilterParams;
            base.OnInitialize(trigger, ref param);
        }

        protected override IEnumerable<ValueEntity<TValue>> LoadEntities()
        {
            return (LoadData() ?? Enumerable.Empty<TValue>()).Select(value => new ValueEntity<TValue>(value));
        }

        protected override TValue EntityToKey(ValueEntity<TValue> entity) => entity.Value;

        protected override string ViewToText(EntityViewBase<ValueEntity<TValue>> view) => ValueToText(view.Entity.Value);

        protected override IEnumerable<EntityViewBase<ValueEntity<TValue>>> Filter(QueryFilterParams param, QueryFilterOptions options, out string autocompletion)
        {
            string criteria = Convert.ToString(param?.Criteria) ?? string.Empty;
            List<EntityViewBase<ValueEntity<TValue>>> views = Items.Select(MakeView)
                .Where(view => ValueToLongText(view.Entity.Value).IndexOf(criteria, StringComparison.CurrentCultureIgnoreCase) >= 0)
                .ToList();
            autocompletion = views.Where(view => ValueToLongText(view.Entity.Value).StartsWith(criteria, StringComparison.CurrentCultureIgnoreCase))
                .Select(view => Convert.ToString(view.Entity.Value))
                .FirstOrDefault();
            return views;
        }
    }
}
