/*
 * Finds the threshold value for an entity type by scanning the ThresholdConcept members for a
 * ThresholdAttribute whose AttributeType equals TEntity, then reading the Value of the threshold
 * with that concept's id.
 */
using System;
using System.CodeDom;
using System.Linq;
using Lanlavik.Data;

namespace Lanlavik.PV.Common.Threshold
{
    public static class ThresholdRule
    {
        public static int GetThresholdConceptValue<TEntity>(ThresholdCollection thresholds)
        {
            ParameterHelper.CheckNullParameter(thresholds, nameof(thresholds));

            foreach (ThresholdConcept thresholdConcept in Enum.GetValues(typeof(ThresholdConcept)))
            {
                ThresholdAttribute attrib = EnumHelperPV.GetAttribute<ThresholdAttribute>(thresholdConcept);
                if (attrib != null && attrib.AttributeType.Equals(typeof(TEntity)))
                    return thresholds.First(item => item.ThresholdParameters.ThresholdConceptId == int.Parse(EnumHelper.GetDataValue(thresholdConcept))).Value;
            }

            // Returned when no ThresholdConcept member carries an attribute naming TEntity.
            return -1;
        }
    }
}
