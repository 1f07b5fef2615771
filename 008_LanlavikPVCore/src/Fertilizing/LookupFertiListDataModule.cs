/*
 * Backs the lookup control for fertilizer list data, keyed by Guid. Both single-key resolution and
 * the full load call the LookupFertiListDataDataProvider instance obtained through InstanceFor
 * with that provider's Description, and the lookup's Params.UpdatingEntity is the filter for the
 * load. Entries are shown by Name, and Filter tunes the result cap and the error-message flag from
 * the selection mode before calling the base module.
 */
using Lanlavik.PV.Common.Fertilizing;
using System.Linq;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// UIModule lookupFertiListData.
    /// </summary>
    public class LookupFertiListDataModule
                                      : Windows.Lookups.UICustomLookupModule<LookupFertiListDataModule,
                                                                            LookupFertiListData,
                                                                            System.Guid,
                                                                            LookupFertiListDataFilter>
    {
        /// <summary>
        /// Get a element by his key.
        /// </summary>
        /// <param name="key">key of element</param>
        /// <returns>Found element</returns>
        protected override LookupFertiListData KeyToEntity(System.Guid key)
        {
            // Goes through the same provider instance as LoadEntities, so the lookup by key and
            // the list come from one provider.
            return InstanceFor<LookupFertiListDataDataProvider>(LookupFertiListDataDataProvider.Description).GetEntity(key);
        }
        /// <summary>
        /// Method with code to load.
        /// </summary>
        /// <returns>List of element.</returns>
        protected override System.Collections.Generic.IEnumerable<LookupFertiListData> LoadEntities()
        {
            Data.BusinessResult businessResult;
            // The provider removes entries whose Id is in the filter's ExcludedValueIds and sorts
            // by Order. Its cache treats two filters as equal only if kinds, MethodId and IsCustom
            // also match.
            var entities = InstanceFor<LookupFertiListDataDataProvider>(LookupFertiListDataDataProvider.Description).GetEntities(Params.UpdatingEntity, out businessResult);
            // A result with violations goes to ThrowBusinessResult before the entities are handed
            // back.
            if (businessResult.HasViolations())
            {
                ThrowBusinessResult(businessResult);
            }
            return entities;
        }
        /// <summary>
        /// Get a string from view.
        /// </summary>
        /// <param name="view">View</param>
        /// <returns>Text to find the view.</returns>
        protected override string ViewToText(Windows.Data.EntityViewBase<LookupFertiListData> view)
        {
            // The provider's text lookup (GetEntityByQuery) also matches on Name, so the display
            // text and the text search agree.
            return view.Entity.Name;
        }

        /// <summary>
        /// Method for autocompletion.
        /// </summary>
        /// <param name="param">Parameter.</param>
        /// <param name="options">Filter option.</param>
        /// <param name="autocompletion">Autocompletion text.</param>
        /// <returns>List of result</returns>
        protected override System.Collections.Generic.IEnumerable<Windows.Data.EntityViewBase<LookupFertiListData>> Filter(Data.Query.QueryFilterParams param,
                                                                                                                        Data.Query.QueryFilterOptions options,
                                                                                                                        out string autocompletion)
        {
            // With extended selection, the cap becomes 0 and the error message is turned off.
            if (SelectionMode == Microsoft.Windows.Controls.DataGridSelectionMode.Extended)
            {
                param.CountMax = 0;
                options.WithErrorMessage = false;
            }
            else
            {
                // For single selection, the error message is enabled only when the criteria text
                // is at least FilterValueMinLength long. For example, with a minimum of 2, "a" has
                // length 1 and no message is shown. Null criteria become an empty string.
                options.WithErrorMessage =
                    System.Convert.ToString(param.Criteria, System.Globalization.CultureInfo.CurrentCulture).Length >=
                    Params.Entity.FilterValueMinLength;
            }

            // The actual search is left to the base module, using the modified params and options.
            return base.Filter(param, options, out autocompletion);
        }
    }
}
