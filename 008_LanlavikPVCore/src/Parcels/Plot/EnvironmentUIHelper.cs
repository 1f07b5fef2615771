/*
 * Decides which right applies to the specification information of the plot currently selected in a
 * list view. The caller's ferti-ceiling right only gates the check: if it is None, or no current
 * item implements IEnvironmentPlotInfo, the result stays None. A plot whose specifications are
 * null or have no non-empty id gets Write. Otherwise its specifications are loaded by id through
 * the module's LookupSpecificationDataProvider, and Read is returned only when that load succeeds
 * and at least one of them has a ferti ceiling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public static class EnvironmentUIHelper
    {
        /// <summary>
        /// TEntity only constrains TEntityView; the method itself reads only views.CurrentItem and
        /// views.Module.
        /// </summary>
        public static RightType GetSpecificationInformationRightType<TEntity, TEntityView>(ListView<TEntityView> views, RightType fertiCeilingRighttype)
            where TEntity : class
            where TEntityView : EntityViewBase<TEntity>
        {
            var spRightType = RightType.None;
            if (fertiCeilingRighttype != RightType.None
                && views != null
                && views.CurrentItem != null)
            {
                IEnvironmentPlotInfo plotView = views.CurrentItem as IEnvironmentPlotInfo;
                if (plotView != null)
                {
                    if (plotView.PlotSpecifications != null)
                    {
                        if (plotView.PlotSpecifications.Any(item => item != null && !item.SpecificationId.IsNullOrEmpty()))
                        {
                            spRightType = RightType.Write;
                            // The set keeps every non-null entry's id, empty ones included, so duplicates
                            // are loaded once.
                            var ids = new HashSet<Guid>(plotView.PlotSpecifications.Where(plotSpecification => plotSpecification != null).Select(plotSpecification => plotSpecification.SpecificationId));
                            var filter = new Common.Parcels.Plot.Specification.LookupSpecificationFilter();
                            filter.IdsToLoad = ids;
                            var specsResult = views.Module.InstanceFor<LookupSpecificationDataProvider>().GetEntities(filter);
                            // A failed load keeps the Write set above, as does a plot with two
                            // linked specifications where neither has a ferti ceiling.
                            if (specsResult.IsSuccess && !specsResult.Value.Where(item => item.HasFertiCeiling).IsNullOrEmpty())
                            { spRightType = RightType.Read; }
                        }
                        else
                        {
                            spRightType = RightType.Write;
                        }
                    }
                    else
                    {
                        spRightType = RightType.Write;
                    }
                }
            }
            return spRightType;
        }
    }
}
