/*
 * Business checks for specifications that go beyond one record: they report specifications still
 * in use, report names that are already taken, and pick a free name for a new specification. Each
 * method asks SpecificationDalService for the database side and merges that result into a
 * BusinessResult first, so database errors reach the caller. Only then does it attach its own
 * errors, either to an entity reference or to the Name field.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public static class SpecificationRuleService
    {

        /// <summary>
        /// Returns at once on an empty collection, before any database call; a null collection is
        /// rejected by CheckNullParameter.
        /// </summary>
        public static void CheckSpecificationsUsed(IReadOnlyCollection<Guid> specificationIds, ConnectBase connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(specificationIds, nameof(specificationIds));
            if (specificationIds.Count==0)
            {
                return;
            }
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            // Value holds the ids of the given specifications that are in use; each one is flagged
            // below.
            var specificationUsedResult = SpecificationDalService.GetSpecificationUsed(specificationIds, connect);
            businessResult.Merge(specificationUsedResult);
            foreach (var specificationId in specificationUsedResult.Value)
            {
                // The entry is keyed by a new Specification that carries only the Id, and gets a
                // UsingError violation at Error level.
                businessResult.EntitiesRef[new PV.Common.Parcels.Plot.Specification.Specification() { Id = specificationId }]
                              .Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Error);
            }            
        }

        /// <summary>
        /// businessResult is dereferenced without a null check here, so callers must pass an
        /// instance.
        /// </summary>
        public static void CheckSpecificationUnicity(SpecificationCollection specifications, 
                                                     ConnectBase connect, 
                                                     BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(specifications, nameof(specifications));
            var duplicatedSpecificationNamesResult = SpecificationDalService.GetSpecificationSameName(specifications, connect);
            businessResult.Merge(duplicatedSpecificationNamesResult);
            // Value is null-checked because the DAL result may carry no list, for example after a
            // failed query.
            if (duplicatedSpecificationNamesResult.Value!=null)
            {
                foreach (var specification in duplicatedSpecificationNamesResult.Value)
                            {
                    // The error is bound to the Name property, and the duplicated name is passed
                    // as the message argument.
                    businessResult.AddError(() => specification.Name, BusinessErrorKindsPV.FieldRef.Unicity, "Core.Parcels.Plot.InputSpecification.Message.SpecificationNameUnicityError", specification.Name);
                }
            }

        }

        /// <summary>
        /// Renames the given specification so that its name clashes neither with the proposed batch
        /// nor with any stored name, then returns the DAL outcome.
        /// </summary>
        public static BusinessResult SetSpecificationUnicity(PV.Common.Parcels.Plot.Specification.Specification specification, 
                                                             SpecificationCollection proposedSpecifications)
        {
            var businessResult = new BusinessResult();
            var proposedNames = new HashSet<string>();
            // The HashSet absorbs duplicate names, both within the batch and against the stored
            // names added later.
            proposedNames.UnionWith(proposedSpecifications.Select(item => item.Name));
            var specificationNameResult = SpecificationDalService.GetSpecificationNames(null);
            businessResult.Merge(specificationNameResult);
            // The name changes only if loading the stored names succeeded; otherwise the
            // specification is left untouched and the errors are returned.
            if (businessResult.IsSuccess)
            {
                proposedNames.UnionWith(specificationNameResult.Value);
                specification.Name = new CommonRule().FindAvailableName(specification.Name, proposedNames);
            }
            return businessResult;
        }

    }
}
