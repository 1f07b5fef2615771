/*
 * Holds the event-argument types, equality comparers and lookup sources used alongside the plot
 * input module. Each lookup module resolves its data provider through InstanceFor with that
 * provider's static Description, passes its filter (Params.Entity), and hands the returned
 * business result to ThrowBusinessResult before using the entities. The advice-mode and
 * irrigation-kind providers call the load-parcels service and copy its result into a result typed
 * as IEnumerable. Irrigation kinds are also narrowed by a functional-right check. The OAD
 * fertilizing provider adds a module-scoped query cache whose filter equality is set up once in
 * its static constructor.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.List.ZNT;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Advice;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Parcels.Plot.InputSpecification;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class InputPlotModule : Lanlavik.PV.Core.UIEntityForm.PVModule<Lanlavik.PV.Common.Parcels.Plot.Plot, Lanlavik.PV.Core.Parcels.Plot.InputPlot.PlotView>, IEnvironmentInfo, Lanlavik.PV.Core.Action.IActionModal<Lanlavik.PV.Core.Parcels.Plot.InputPlotModule, Lanlavik.PV.Common.Parcels.Plot.Plot, Lanlavik.PV.Core.Parcels.Plot.InputPlot.PlotView>
    {
    }

    /// <summary>
    /// Carries the Guid of the harvest year that was selected, for handlers of a harvest-year
    /// change.
    /// </summary>
    public class HarvestYearChangedEventArgs : System.EventArgs
    {

        public System.Guid HarvestYearId { get; set; }
    }

    /// <summary>
    /// Carries the PVPlotKinds value that tells handlers which kind of plot is being added.
    /// </summary>
    public class AddingPlotEventArgs : System.EventArgs
    {

        public Lanlavik.PV.Common.Parcels.Plot.PVPlotKinds PVPlotKinds { get; set; }
    }
}
namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Treats two violations as the same when their messages match, so a set or Distinct call using
    /// this comparer keeps one entry per message text. Message must not be null, since GetHashCode
    /// calls it directly.
    /// </summary>
    public class BusinessViolationComparer : System.Collections.Generic.IEqualityComparer<Lanlavik.Data.Internal.BusinessViolation>
    {

        public bool Equals(BusinessViolation x, BusinessViolation y)
        {
            // String == is an ordinal, case-sensitive comparison, so messages differing only in
            // case stay distinct.
            return x.Message == y.Message;
        }

        public int GetHashCode(BusinessViolation obj)
        {
            return obj.Message.GetHashCode();
        }
    }
}
namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Identifies plot changes by Id alone, so two change objects with the same Id count as one
    /// even if their other fields differ.
    /// </summary>
    public class PlotChangeComparer : System.Collections.Generic.IEqualityComparer<Lanlavik.PV.Common.Parcels.Plot.PlotChange>
    {

        public bool Equals(PlotChange x, PlotChange y)
        {
            // object.Equals compares the Id values, and it returns true when both are null.
            return object.Equals(x.Id, y.Id);
        }

        public int GetHashCode(PlotChange obj)
        {
            // Hashes the same Id that Equals compares, which keeps hashing consistent with
            // equality.
            return obj.Id.GetHashCode();
        }
    }
}
namespace Lanlavik.PV.Core.Parcels.Plot
{
    public class LookupAdviceModeDataProvider : DataProviderBase<int, LookupAdviceMode, LookupAdviceModeFilter>
    {
        /// <summary>
        /// Module-scoped description that the lookup module passes to InstanceFor to obtain this
        /// provider.
        /// </summary>
        public static readonly BusinessDataProviderDescription<LookupAdviceModeDataProvider> Description = new BusinessDataProviderDescription<LookupAdviceModeDataProvider>(Lanlavik.ComponentModel.ObjectScope.Module);
        protected override Lanlavik.Data.BusinessResult<System.Collections.Generic.IEnumerable<LookupAdviceMode>> LoadEntities(LookupAdviceModeFilter parameters, Lanlavik.PV.Common.LoadingKind loadingKind)
        {
            // Rejects a null filter before any service call is made.
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(parameters, nameof(parameters));
            Lanlavik.Data.BusinessResult<LookupAdviceModeCollection> tempResult = Lanlavik.ServiceModel.ServiceProviderHelper<Lanlavik.PV.Core.Parcels.ILoadParcelsService>.Instance.LoadAdviceModes(parameters);
            Lanlavik.Data.BusinessResult<System.Collections.Generic.IEnumerable<LookupAdviceMode>> result = new Lanlavik.Data.BusinessResult<System.Collections.Generic.IEnumerable<LookupAdviceMode>>();
            // The service returns a collection-typed result, so its outcome is merged into the
            // IEnumerable-typed result and its value is assigned separately.
            result.Merge(tempResult);
            result.Value = tempResult.Value;
            return result;
        }
    }
}
namespace Lanlavik.PV.Core.Parcels.Plot
{
    public class LookupAdviceModeModule : Lanlavik.PV.Common.Lookup.LookupModuleBase<LookupAdviceModeModule, LookupAdviceMode, Lanlavik.Windows.Data.EntityViewBase<LookupAdviceMode>, int, LookupAdviceModeFilter, Lanlavik.Windows.Data.EntityViewBase<LookupAdviceModeFilter>>
    {
        /// <summary>
        /// Loads all advice modes for the current filter; the value is returned only after a
        /// HasViolations check that routes any violations to ThrowBusinessResult.
        /// </summary>
        protected override System.Collections.Generic.IEnumerable<LookupAdviceMode> LoadEntities()
        {
            Lanlavik.Data.BusinessResult<System.Collections.Generic.IEnumerable<LookupAdviceMode>> businessResult = null;
            businessResult = InstanceFor<LookupAdviceModeDataProvider>(LookupAdviceModeDataProvider.Description).GetEntities(Params.Entity);
            if (businessResult.HasViolations())
            {
                ThrowBusinessResult(businessResult);
            }
            return businessResult.Value;
        }

        /// <summary>
        /// Resolves a stored int key back to its advice mode through the same provider used for the
        /// list.
        /// </summary>
        protected override LookupAdviceMode KeyToEntity(int key)
        {
            return InstanceFor<LookupAdviceModeDataProvider>(LookupAdviceModeDataProvider.Description).GetEntity(key);
        }

        /// <summary>
        /// The entity's Name is the text shown for a selected advice mode.
        /// </summary>
        protected override string ViewToText(Lanlavik.Windows.Data.EntityViewBase<LookupAdviceMode> view)
        {
            return view.Entity.Name;
        }
    }
}
namespace Lanlavik.PV.Core.Parcels.Plot
{
    public class LookupIrrigationKindDataProvider : DataProviderBase<int, LookupIrrigationKind, LookupIrrigationKindFilter>
    {
        public static readonly BusinessDataProviderDescription<LookupIrrigationKindDataProvider> Description = new BusinessDataProviderDescription<LookupIrrigationKindDataProvider>(Lanlavik.ComponentModel.ObjectScope.Module);
        protected override Lanlavik.Data.BusinessResult<System.Collections.Generic.IEnumerable<LookupIrrigationKind>> LoadEntities(LookupIrrigationKindFilter parameters, Lanlavik.PV.Common.LoadingKind loadingKind)
        {
            // Rejects a null filter before the service is asked for irrigation kinds.
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(parameters, nameof(parameters));
            Lanlavik.Data.BusinessResult<LookupIrrigationKindCollection> tempResult = null;
            Lanlavik.Data.BusinessResult<System.Collections.Generic.IEnumerable<LookupIrrigationKind>> result = new Lanlavik.Data.BusinessResult<System.Collections.Generic.IEnumerable<LookupIrrigationKind>>();
            tempResult = Lanlavik.ServiceModel.ServiceProviderHelper<Lanlavik.PV.Core.Parcels.ILoadParcelsService>.Instance.LoadIrrigationKinds(parameters);
            // Merges the collection-typed service result and then copies its value, as the
            // advice-mode provider does.
            result.Merge(tempResult);
            result.Value = tempResult.Value;
            return result;
        }

        /// <summary>
        /// Trims the loaded kinds by a functional right. With A (no right id), B (right id 303) and
        /// C (right id 500): if the function "303" has READ rights, only A remains. Otherwise A and
        /// B remain. If no item carries 303, all three pass unchanged, C included.
        /// </summary>
        protected override System.Collections.Generic.IEnumerable<LookupIrrigationKind> GetDisplayableEntities(System.Collections.Generic.IEnumerable<LookupIrrigationKind> values, LookupIrrigationKindFilter parameters)
        {
            if (values.Any(item => item.FunctionnalRightId.HasValue && item.FunctionnalRightId.Value == 303))
            {
                if (Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("303").RightType == Lanlavik.Rights.RightType.READ)
                {
                    // Under READ rights every item with any right id is hidden, not only those
                    // carrying 303.
                    return values.Where(item => !item.FunctionnalRightId.HasValue);
                }
                else
                {
                    return values.Where(item => !item.FunctionnalRightId.HasValue || item.FunctionnalRightId.Value == 303);
                }
            }
            return values;
        }
    }
}
namespace Lanlavik.PV.Core.Parcels.Plot
{
    public class LookupIrrigationKindModule : Lanlavik.PV.Common.Lookup.LookupModuleBase<LookupIrrigationKindModule, LookupIrrigationKind, Lanlavik.Windows.Data.EntityViewBase<LookupIrrigationKind>, int, LookupIrrigationKindFilter, Lanlavik.Windows.Data.EntityViewBase<LookupIrrigationKindFilter>>
    {
        /// <summary>
        /// Same load path as the advice-mode module, using the irrigation-kind provider, so
        /// right-based trimming happens inside the provider and not here.
        /// </summary>
        protected override System.Collections.Generic.IEnumerable<LookupIrrigationKind> LoadEntities()
        {
            Lanlavik.Data.BusinessResult<System.Collections.Generic.IEnumerable<LookupIrrigationKind>> businessResult = null;
            businessResult = InstanceFor<LookupIrrigationKindDataProvider>(LookupIrrigationKindDataProvider.Description).GetEntities(Params.Entity);
            if (businessResult.HasViolations())
            {
                ThrowBusinessResult(businessResult);
            }
            return businessResult.Value;
        }

        protected override LookupIrrigationKind KeyToEntity(int key)
        {
            // Looks up a single irrigation kind by its int key.
            return InstanceFor<LookupIrrigationKindDataProvider>(LookupIrrigationKindDataProvider.Description).GetEntity(key);
        }

        /// <summary>
        /// The entity's Name is the display text.
        /// </summary>
        protected override string ViewToText(Lanlavik.Windows.Data.EntityViewBase<LookupIrrigationKind> view)
        {
            return view.Entity.Name;
        }
    }
}
namespace Lanlavik.PV.Core.Parcels.Plot
{
    public class LookupOADFertilizingDataProvider : Lanlavik.PV.Common.DataProvider.QueryPVDataProviderBase<LookupOADFertilizingDataProvider, System.Guid, Lanlavik.PV.Common.Parcels.Plot.LookupOADFertilizing, Lanlavik.PV.Common.Parcels.Plot.LookupOADFertilizingFilter>
    {

        /// <summary>
        /// Runs once before the type is first used: it gives Description a module-scoped query
        /// cache and subscribes the equality handler that decides whether a new filter matches a
        /// cached one.
        /// </summary>
        static LookupOADFertilizingDataProvider()
        {
            Description.QueryCacheDescription = new Lanlavik.Data.QueryCacheDescription<System.Guid, Lanlavik.PV.Common.Parcels.Plot.LookupOADFertilizing, Lanlavik.PV.Common.Parcels.Plot.LookupOADFertilizingFilter>(Lanlavik.ComponentModel.ObjectScope.Module);
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescriptionAreEqualsEvent;
        }

        /// <summary>
        /// Defers filter matching to the base class's AreEqualsEvent, so cache hits follow the
        /// shared comparison rules.
        /// </summary>
        protected static bool QueryCacheDescriptionAreEqualsEvent(Lanlavik.PV.Common.Parcels.Plot.LookupOADFertilizingFilter publicQuery, Lanlavik.PV.Common.Parcels.Plot.LookupOADFertilizingFilter cachedQuery)
        {
            return Lanlavik.PV.Common.DataProvider.QueryPVDataProviderBase<LookupOADFertilizingDataProvider, System.Guid, Lanlavik.PV.Common.Parcels.Plot.LookupOADFertilizing, Lanlavik.PV.Common.Parcels.Plot.LookupOADFertilizingFilter>.AreEqualsEvent(publicQuery, cachedQuery);
        }

        /// <summary>
        /// Reports the service outcome through the out parameter and returns the service value
        /// whether or not violations were merged.
        /// </summary>
        protected override System.Collections.Generic.IEnumerable<Lanlavik.PV.Common.Parcels.Plot.LookupOADFertilizing> LoadData(Lanlavik.PV.Common.Parcels.Plot.LookupOADFertilizingFilter query, out Lanlavik.Data.BusinessResult businessResult)
        {
            businessResult = new Lanlavik.Data.BusinessResult();
            Lanlavik.Data.BusinessResult<Lanlavik.PV.Common.Parcels.Plot.LookupOADFertilizingCollection> tempResult = Lanlavik.ServiceModel.ServiceProviderHelper<Lanlavik.PV.Core.Parcels.ILoadParcelsService>.Instance.LoadOADFertilizings(query);
            businessResult.Merge(tempResult);
            return tempResult.Value;
        }
    }
}
namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Lookup over OAD fertilizing entries keyed by Guid, displaying each entry by its Name.
    /// </summary>
    public class LookupOADFertilizingModule : Lanlavik.Windows.Lookups.UICustomLookupModule<LookupOADFertilizingModule, Lanlavik.PV.Common.Parcels.Plot.LookupOADFertilizing, System.Guid, Lanlavik.PV.Common.Parcels.Plot.LookupOADFertilizingFilter>
    {
        protected override string ViewToText(Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Parcels.Plot.LookupOADFertilizing> view)
        {
            return view.Entity.Name;
        }

        protected override Lanlavik.PV.Common.Parcels.Plot.LookupOADFertilizing KeyToEntity(System.Guid key)
        {
            // Resolves the provider through the Description declared on
            // QueryBusinessDataProviderBase and fetches one entry by its Guid key.
            return InstanceFor<LookupOADFertilizingDataProvider>(Lanlavik.Data.QueryBusinessDataProviderBase<LookupOADFertilizingDataProvider, System.Guid, Lanlavik.PV.Common.Parcels.Plot.LookupOADFertilizing, Lanlavik.PV.Common.Parcels.Plot.LookupOADFertilizingFilter, Lanlavik.PV.Common.Parcels.Plot.LookupOADFertilizingFilter>.Description).GetEntity(key);
        }

        protected override System.Collections.Generic.IEnumerable<Lanlavik.PV.Common.Parcels.Plot.LookupOADFertilizing> LoadEntities()
        {
            Lanlavik.Data.BusinessResult result;
            // The provider fills result through an out parameter instead of returning a typed
            // business result.
            System.Collections.Generic.IEnumerable<Lanlavik.PV.Common.Parcels.Plot.LookupOADFertilizing> entities = InstanceFor<LookupOADFertilizingDataProvider>(Lanlavik.Data.QueryBusinessDataProviderBase<LookupOADFertilizingDataProvider, System.Guid, Lanlavik.PV.Common.Parcels.Plot.LookupOADFertilizing, Lanlavik.PV.Common.Parcels.Plot.LookupOADFertilizingFilter, Lanlavik.PV.Common.Parcels.Plot.LookupOADFertilizingFilter>.Description).GetEntities(Params.Entity, out result);
            // The result goes to ThrowBusinessResult without a HasViolations check, so whether an
            // exception is raised is left to that method.
            ThrowBusinessResult(result);
            return entities;
        }
    }
}
