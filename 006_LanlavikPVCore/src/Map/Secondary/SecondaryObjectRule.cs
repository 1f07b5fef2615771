using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Common.Right;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Map.Secondary
{
    /// <summary>
    /// Business rule for <see cref="SecondaryObject"/>
    /// </summary>
    public class SecondaryObjectRule
    {
        /// <summary>
        /// Initializes a new <see cref="SecondaryObject"/> with default values
        /// </summary>
        /// <param name="newSecondaryObject"><see cref="SecondaryObject"/> to initialize with default value</param>
        /// <param name="groupFarmId">The id of the <see cref="GroupFarm"/></param>
        /// <param name="objectBusinessKind">The <see cref="ObjectBusinessKind"/></param>
        public void InitializeDefaultValues(SecondaryObject newSecondaryObject, Guid? groupFarmId, ObjectBusinessKind objectBusinessKind)
        {
            // A null argument is replaced by a local instance that the caller never sees.
            if (newSecondaryObject == null)
            {
                newSecondaryObject = new SecondaryObject();
            }
            newSecondaryObject.Id = Guid.NewGuid();
            // objectBusinessKind is dereferenced without a check, so it must not be null.
            newSecondaryObject.ObjectBusinessKindId = objectBusinessKind.Id;
            newSecondaryObject.FarmGroupId = groupFarmId;

            var polygonKinds = new[] { ObjectKind.VectorRemotePolygon, ObjectKind.VectorRemoteLine, ObjectKind.VectorRemotePoint };

            // Only the remote vector kinds, polygon, line and point, get their own MapObjectId.
            if (polygonKinds.Contains(objectBusinessKind.ObjectKind))
            {
                newSecondaryObject.MapObjectId = Guid.NewGuid();
            }
        }

        /// <summary>
        /// Check if the given <see cref="SecondaryObject"/> collection is mergeable,
        /// and return false if not, otherwise return true.
        /// </summary>
        /// <param name="secondaryObjects">The <see cref="SecondaryObject"/> collection to check</param>
        /// <returns>True if secondary objects are mergeable.</returns>
        public bool CheckSecondaryObjectsToMerge(IEnumerable<SecondaryObject> secondaryObjects)
        {
            // Objects can be merged only when they all share the same FarmGroupId.
            return secondaryObjects.Select(item => item.FarmGroupId).AllEqual();
        }

        /// <summary>
        /// Checks the <see cref="SecondaryObject"/> and add violations if it's not valid.
        /// </summary>
        /// <param name="secondaryObject">The <see cref="SecondaryObject"/></param>
        /// <param name="rightLinkLevel">The <see cref="RightLinkLevel"/></param>
        /// <param name="businessResult">The <see cref="BusinessResult"/></param>
        public void CheckSecondaryObject(SecondaryObject secondaryObject, RightLinkLevel rightLinkLevel, BusinessResult businessResult)
        {
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            // Only multi-farm access requires a farm group.
            if (rightLinkLevel == RightLinkLevel.MultiFarm && secondaryObject.FarmGroupId.IsNullOrEmpty())
            {
                businessResult.EntitiesRef[secondaryObject].PropertiesRef["FarmGroupId"].Violations.Add(BusinessErrorKinds.FieldRef.Required, BusinessViolationLevel.Error, "Core.Map.Secondary.Message.SecondaryObjectFarmRequired");
            }
        }
    }
}
