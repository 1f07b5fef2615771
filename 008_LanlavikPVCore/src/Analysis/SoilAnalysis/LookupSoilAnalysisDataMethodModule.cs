/*
 * Lookup that offers analysis data methods for choice, loading them through
 * LookupAnalysisDataMethodDataProvider with the lookup's filter parameters. It shows each entry by
 * its Name and turns a stored int key back into an entity through the same provider description.
 */
using System.Collections.Generic;

using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;

namespace Lanlavik.PV.Core.Analysis.SoilAnalysis
{
    public class LookupSoilAnalysisDataMethodModule : UICustomLookupModule<LookupSoilAnalysisDataMethodModule, LookupAnalysisDataMethod, int, LookupAnalysisDataMethodFilter>
    {
        protected override IEnumerable<LookupAnalysisDataMethod> LoadEntities()
        {
            BusinessResult<IEnumerable<LookupAnalysisDataMethod>> loadResult = this.InstanceFor<LookupAnalysisDataMethodDataProvider>(LookupAnalysisDataMethodDataProvider.ContextDescription)
                .GetEntities(Params.Entity);

            // The load result is checked before its Value is returned to the lookup.
            CheckBusinessResult(loadResult);

            return loadResult.Value;
        }

        protected override string ViewToText(EntityViewBase<LookupAnalysisDataMethod> view)
        {
            return view.Entity.Name;
        }

        protected override LookupAnalysisDataMethod KeyToEntity(int key)
        {
            // Key resolution uses the same provider description as the list load, not the filtered
            // list.
            return this.InstanceFor<LookupAnalysisDataMethodDataProvider>(LookupAnalysisDataMethodDataProvider.ContextDescription).GetEntity(key);
        }
    }
}
