/*
 * Supplies the advice-specific settings that the generic PC-format sync base needs for advice
 * entities keyed by Guid. Loading targets the Varieties node under the Advice threshold concept
 * and matches records by variety code. Updates target the same node, and a Guid key is written
 * into the entity's Id.
 */
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Mobility;
using System;

namespace Lanlavik.PV.Core.Advice
{
    public class SyncPCFormatAdviceService : SyncPCFormatServiceBase<Common.Advice.Advice, Guid>, ISyncPCFormatAdviceService
    {
        protected override LoadPCFormatFilter GetLoadPCFormatFilter()
        {
            return new LoadPCFormatFilter
            {
                PCFormatNode = PCFormatNode.Varieties,
                ThresholdConcept = ThresholdConcept.Advice,
                IdAttributeName = PCFormatVarietyProperty.Code
            };
        }

        protected override UpdatePCFormatFilter GetUpdatePCFormatFilter()
        {
            return new UpdatePCFormatFilter
            {
                PCFormatNode = PCFormatNode.Varieties
            };
        }

        /// <summary>
        /// Mutates the given entity in place and returns that same instance.
        /// </summary>
        protected override Common.Advice.Advice SetKeyToEntity(Common.Advice.Advice entity, Guid key)
        {
            entity.Id = key;
            return entity;
        }
    }
}
