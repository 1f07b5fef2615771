/*
 * Declares phyto product upkeep on top of ILoader over Phyto and PhytoFilter; the alias inside the
 * namespace makes Phyto mean the entity and not this namespace. Every member returns a
 * BusinessResult.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Supply.ActiveSubstance;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Core;
using Lanlavik.PV.Core.Supply.ActiveSubstance;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Supply.Phyto
{
    using Phyto = Lanlavik.PV.Common.Supply.Phyto.Phyto;

    /// <summary>Contract of InputPhytoService: its public methods (its loading, LoadData, is the loader's the screens
    /// hand to the loader manager).</summary>
    public interface IInputPhytoService : ILoader<Phyto, PhytoFilter>
    {
        BusinessResult AddPhyto(Phyto phyto);

        BusinessResult DeletePhytos(List<Guid> phytoIds);

        BusinessResult<PhytoCollection> LoadPhytos(PhytoFilter phytoFilter);

        BusinessResult<Phyto> LoadPhytoFromNationalPhyto(Guid phytoId, PhytoInfoLevels phytoInfoLevel);

        /// <summary>
        /// The caller splits the phyto-use changes into added, updated and deleted collections
        /// before calling.
        /// </summary>
        BusinessResult UpdatePhyto(Phyto phyto, PhytoUseCollection addedPhytoUses, PhytoUseCollection updatedPhytoUses, PhytoUseCollection deletedPhytoUses, PhytoInfoLevels phytoInfoLevel);

        BusinessResult DuplicateTreatmentKind();

        BusinessResult AddPhytoCompositionsFromNationalPhytos(IEnumerable<Guid> referentialPhytoIds);

        BusinessResult UpdateDomainPhytoUses(List<Guid> nationalIds, PhytoUseFilter filter);

        /// <summary>
        /// Answers one bool per four-Guid tuple, keyed by the tuple, so callers look results up
        /// with equal tuples; Tuple compares by value.
        /// </summary>
        BusinessResult<Dictionary<Tuple<Guid, Guid, Guid, Guid>, bool>> HasUsage(IEnumerable<Tuple<Guid, Guid, Guid, Guid>> phytoTargetCropIds);
    }
}
