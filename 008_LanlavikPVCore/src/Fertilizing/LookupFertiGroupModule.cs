/*
 * Backs the lookup control for fertilizer groups, keyed by Guid. Key resolution and the full load
 * both go through the LookupFertiGroupDataProvider instance that InstanceFor returns for that
 * provider's Description, with Params.UpdatingEntity used as the load filter. Groups are shown and
 * matched by their Name, and Filter changes the result cap and the error-message option according
 * to the control's selection mode before handing the search to the base lookup module.
 */
using Lanlavik.PV.Common.Fertilizing;
using System.Linq;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// UIModule lookupFertiGroup.
    /// </summary>
    public class LookupFertiGroupModule
                                      : Windows.Lookups.UICustomLookupModule<LookupFertiGroupModule,
                                                                            LookupFertiGroup,
                                                                            System.Guid,
                                                                            LookupFertiGroupFilter>
    {
        /// <summary>
        /// Get a element by his key.
        /// </summary>
        /// <param name="key">key of element</param>
        /// <returns>Found element</returns>
        protected override LookupFertiGroup KeyToEntity(System.Guid key)
        {
            // Uses the same provider instance as LoadEntities, so a single key is resolved against
            // the same source as the full list.
            return InstanceFor<LookupFertiGroupDataProvider>(LookupFertiGroupDataProvider.Description).GetEntity(key);
        }
        /// <summary>
        /// Method with code to load.
        /// </summary>
        /// <returns>List of element.</returns>
        protected override System.Collections.Generic.IEnumerable<LookupFertiGroup> LoadEntities()
        {
            Data.BusinessResult businessResult;
            // The lookup's current filter is the query. The provider's cache tells two filters
            // apart by the base criteria and then by FertiGroupKinds.
            var entities = InstanceFor<LookupFertiGroupDataProvider>(LookupFertiGroupDataProvider.Description).GetEntities(Params.UpdatingEntity, out businessResult);
            // Any violation is passed to ThrowBusinessResult before the list is returned.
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
        protected override string ViewToText(Windows.Data.EntityViewBase<LookupFertiGroup> view)
        {
            // Name is also the field that the provider's GetEntityByQuery compares with
            // FilterValue, so the shown text and text-based matching use the same field.
            return view.Entity.Name;
        }

        /// <summary>
        /// Method for autocompletion.
        /// </summary>
        /// <param name="param">Parameter.</param>
        /// <param name="options">Filter option.</param>
        /// <param name="autocompletion">Autocompletion text.</param>
        /// <returns>List of result</returns>
        protected override System.Collections.Generic.IEnumerable<Windows.Data.EntityViewBase<LookupFertiGroup>> Filter(Data.Query.QueryFilterParams param,
                                                                                                                        Data.Query.QueryFilterOptions options,
                                                                                                                        out string autocompletion)
        {
            // In extended (multi-row) selection, the cap is set to 0 and no error message is
            // requested, whatever text was typed.
            if (SelectionMode == Microsoft.Windows.Controls.DataGridSelectionMode.Extended)
            {
                param.CountMax = 0;
                options.WithErrorMessage = false;
            }
            else
            {
                // Otherwise, the error message is requested only once the criteria text reaches
                // the minimum length. With a minimum of 3, "ab" gives 2 < 3 and no message, while
                // "abc" asks for one. Null criteria convert to an empty string of length 0.
                options.WithErrorMessage =
                    System.Convert.ToString(param.Criteria, System.Globalization.CultureInfo.CurrentCulture).Length >=
                    Params.Entity.FilterValueMinLength;
            }

            // The base module runs the search with the adjusted cap and options.
            return base.Filter(param, options, out autocompletion);
        }
    }
}
