/*
 * Supplies lookup variables for a picker. It loads them through the list service using the filter,
 * then hides the variables whose ids are already listed in the filter and sorts the rest by name.
 * A single description registers the provider with context scope so callers can obtain it by that
 * description.
 */
using Lanlavik.Data;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Core.List;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Map
{

    public class LookupVariableDataProvider : DataProviderBase<Guid, LookupVariable, LookupVariableFilter>
    {
        /// <summary>
        /// Context-scoped description that modules pass to InstanceFor to get this provider.
        /// </summary>
        public static readonly BusinessDataProviderDescription<LookupVariableDataProvider> ContextDescription =
                    new BusinessDataProviderDescription<LookupVariableDataProvider>(ObjectScope.Context);

        protected override IEnumerable<LookupVariable> LoadEntities(LookupVariableFilter parameters, LoadingKind loadingKind, out BusinessResult businessResult)
        {
            return ServiceProviderHelper<ILoadListService>.Instance.LoadVariables(parameters, out businessResult);
        }

        /// <summary>
        /// filtrage des variables pour ne pas afficher celles qui sont déjà sélectionnées
        /// </summary>
        protected override IEnumerable<LookupVariable> GetDisplayableEntities(
            IEnumerable<LookupVariable> values,
            LookupVariableFilter parameters)
        {
            List<LookupVariable> listVariables = new List<LookupVariable>();

            foreach (var variable in values)
            {
                // Example: values with ids 1, 2 and 3 and VariableIds holding 2 give back the
                // variables with ids 1 and 3.
                if (!parameters.VariableIds.Contains(variable.Id))
                {
                  listVariables.Add(variable);
                }
            }

            // Sorting uses OrderBy, so the ordering runs when the result is enumerated.
            return listVariables.OrderBy(item => item.Name);
        }
    }
}
