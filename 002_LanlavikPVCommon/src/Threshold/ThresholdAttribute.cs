using System;

namespace Lanlavik.PV.Common.Threshold
{
    /// <summary>Set on a ThresholdConcept member: the entity type the threshold applies to.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ThresholdAttribute : Attribute
    {
        public ThresholdAttribute(Type attributeType)
        {
            AttributeType = attributeType;
        }

        public Type AttributeType { get; }
    }
}
