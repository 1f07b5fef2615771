using System;
using System.Collections.Generic;

using Lanlavik.Data;
using Lanlavik.ServiceModel;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;

using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Core.List.Target
{
    public class InputTargetService : ServiceBase, IInputTargetService
    {
        /// <summary>
        /// Creates a target.
        /// </summary>
        /// <param name="target">Target to create.</param>
        /// <param name="businessResult">Result of this operation.</param>
        public void AddTarget(Common.List.Target.Target target, out BusinessResult businessResult)
        {
            // A null target throws before any result exists, so the caller gets an exception
            // rather than a violation.
            ParameterHelper.CheckNullParameter(target, nameof(target));

            // Creation of empty BusinessResult objects.
            businessResult = new BusinessResult();

            //Checks business constraint.
            TargetRuleService targetRuleService = new TargetRuleService();
            // The uniqueness check records violations on businessResult; any violation prevents
            // the database write below.
            targetRuleService.CheckTargetUnicity(target, businessResult);

            //Saves the creation of the target in database.
            if (businessResult.HasViolations() == false)
            {
                TargetDalService targetDalService = new TargetDalService();
                TargetCollection targetCollection = new TargetCollection();
                targetCollection.Add(target);
                // The DAL works on collections, so the single target is wrapped; a null connection
                // lets the DAL open its own.
                targetDalService.AddTargets(targetCollection, new TargetFilter(), null, businessResult);
            }
        }

        /// <summary>
        /// Deletes targets.
        /// </summary>
        /// <param name="targetIds">Ids of the targets to delete.</param>
        /// <param name="businessResult">Result of this operation.</param>
        public void DeleteTargets(List<Guid> targetIds, out BusinessResult businessResult)
        {
            // The result is created before the null check, so the out parameter is assigned even
            // though a null list then throws.
            businessResult = new BusinessResult();

            ParameterHelper.CheckNullParameter(targetIds, nameof(targetIds));

            TargetDalService targetDalService = new TargetDalService();
            // An empty filter means a normal, non-sync deletion; foreign-key refusals come back as
            // violations on businessResult.
            targetDalService.DeleteTargets(targetIds, new TargetFilter(), businessResult);
        }

        /// <summary>
        /// Loads all targets.
        /// </summary>
        /// <param name="displayOnlyVisibleInList">Indicates whether only visible targets in lists should be loaded.</param>
        /// <param name="businessResult">Result of this operation.</param>
        /// <returns>List of all targets.</returns>
        public TargetCollection LoadTargets(bool displayOnlyVisibleInList, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            var targetFilter = new TargetFilter();
            targetFilter.DefaultFilterSettings = new DefaultFilterSettings();
            // With true, targets not marked visible in lists are filtered out; with false, every
            // target is returned.
            targetFilter.DefaultFilterSettings.DisplayOnlyVisibleInList = displayOnlyVisibleInList;


            TargetDalService targetDalService = new TargetDalService();
            return targetDalService.LoadTargets(targetFilter, businessResult);
        }

        /// <summary>
        /// Update a target.
        /// </summary>
        /// <param name="target">Target to update.</param>
        /// <param name="businessResult">Result of this operation.</param>
        public void UpdateTarget(Common.List.Target.Target target, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(target, nameof(target));

            // Creation of empty BusinessResult objects.
            businessResult = new BusinessResult();

            //Checks business constraint.
            TargetRuleService targetRuleService = new TargetRuleService();
            // An update runs the same uniqueness check as a creation, so renaming onto an existing
            // target is refused before reaching the database.
            targetRuleService.CheckTargetUnicity(target, businessResult);

            //Saves the modification of the target in database.
            if (businessResult.HasViolations() == false)
            {
                TargetDalService targetDalService = new TargetDalService();
                TargetCollection targetCollection = new TargetCollection();
                targetCollection.Add(target);
                // Unlike AddTargets, UpdateTargets takes no connection argument here.
                targetDalService.UpdateTargets(targetCollection, new TargetFilter(), businessResult);
            }
        }
    }
}
