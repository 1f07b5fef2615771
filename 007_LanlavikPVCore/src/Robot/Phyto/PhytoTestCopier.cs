/*
 * Copies a chosen number of existing phyto records into new records with fresh ids, as test data.
 * Execute checks Count, then LoadPhytos loads every phyto in a light first pass, picks a subset
 * through DataManipulatorHelper.GetEntities keyed by Id and Count, and reloads just those with
 * every info level except History. Execute then gives each phyto and each of its uses new Guids,
 * suffixes the name with a running index and inserts them through AddPhytos. Each step merges its
 * result into the shared BR and later steps run only while it succeeds; CopiedIds is filled only
 * after a successful insert, and the outcome is logged either way.
 */
namespace Lanlavik.PV.Core.Robot.Phyto
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using Data;

    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.Supply;
    using Lanlavik.PV.Common.Supply.Phyto;
    using Lanlavik.PV.Core.Supply.Phyto;

    using Log;

    #endregion

    /// <summary>
    /// The phyto test copier.
    /// </summary>
    public sealed class PhytoTestCopier
    {
        #region Properties

        /// <summary>
        /// Gets or sets the Count.
        /// </summary>
        public int Count { get; set; } = -1;

        /// <summary>
        /// Gets CopiedIds.
        /// </summary>
        public List<Guid> CopiedIds { get; } = new List<Guid>();

        /// <summary>
        /// Gets or sets BR.
        /// </summary>
        public BusinessResult BR { get; set; }

        /// <summary>
        /// Gets or sets Logger.
        /// </summary>
        public ILogger Logger { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// The load phytos.
        /// </summary>
        /// <returns>
        ///     The <see cref="PhytoCollection" />.
        /// </returns>
        private PhytoCollection LoadPhytos()
        {
            var phytoDalService = new PhytoDalService();
            var phytos = new PhytoCollection();

            // The first pass ignores the threshold and asks for no info levels, so it fetches only
            // what is needed to choose the ids.
            var filter = new PhytoFilter { RespectThreshold = false, PhytoInfoLevels = PhytoInfoLevels.None };
            var result = phytoDalService.LoadNoSync(filter);
            this.BR.Merge(result);
            
            if (this.BR.IsSuccess)
            {
                // Count and the Id selector go to DataManipulatorHelper.GetEntities, which picks
                // the subset that is reloaded in full below.
                var entities = new PhytoCollection(DataManipulatorHelper.GetEntities(result.Value, item => item.Id, this.Count));

                // When nothing is picked, phytos stays the empty collection created above, so
                // Execute inserts nothing.
                if (entities.Count > 0)
                {
                    // The same filter object is reused for the second load, now narrowed to the
                    // picked ids at the Main loading level.
                    filter.LoadingLevel = LoadingLevel.Main;
                    filter.Ids = new HashSet<Guid>(entities.Select(item => item.Id));
                    // The flags start at None, so OR-ing in every enum value except History
                    // requests all levels but History; with values None, A, B and History the
                    // result is A | B.
                    foreach (PhytoInfoLevels item in Enum.GetValues(typeof(PhytoInfoLevels)))
                    {
                        if (item != PhytoInfoLevels.History)
                        {
                            filter.PhytoInfoLevels |= item;
                        }
                    }

                    result = phytoDalService.LoadNoSync(filter);
                    this.BR.Merge(result);
                    // phytos is taken from the second load even if it failed; Execute checks BR
                    // before using it.
                    phytos = result.Value;
                }
            }

            return phytos;
        }

        /// <summary>
        /// The execute.
        /// </summary>
        public void Execute()
        {
            // Count defaults to -1, so Execute throws unless the caller has set a positive value.
            if (this.Count <= 0)
            {
                throw new InvalidOperationException("Count should be stricly positive.");
            }

            var phytos = this.LoadPhytos();
            if (this.BR.IsSuccess)
            {
                var i = 0;
                foreach (var phyto in phytos)
                {
                    // New ids let the insert create new rows beside the sources, and each use is
                    // pointed at its parent's new id so the children follow the copy.
                    phyto.Id = Guid.NewGuid();
                    i++;
                    // i counts from 1, so the third loaded phyto named "X" is saved as "X_3".
                    phyto.SupplyDescription.Name = string.Format(CultureInfo.CurrentCulture, "{0}_{1}", phyto.SupplyDescription.Name, i);
                    foreach (var phytoUse in phyto.PhytoUses)
                    {
                        phytoUse.Id = Guid.NewGuid();
                        phytoUse.PhytoId = phyto.Id;
                    }
                }
                
                var filter = new PhytoFilter();
                this.BR.Merge(new PhytoDalService().AddPhytos(phytos, filter));
                if (this.BR.IsSuccess)
                {
                    // Ids are recorded only after AddPhytos succeeded, so CopiedIds never holds
                    // ids of a failed insert.
                    this.CopiedIds.AddRange(phytos.Select(phyto => phyto.Id));
                }
            }

            // The log shows copied against requested, for example "0/5" when loading or inserting
            // failed.
            this.Logger.Log(string.Format(CultureInfo.CurrentCulture, "DataManipulator - Phyto - Add : {0}/{1}", this.CopiedIds.Count, this.Count));
        }
        #endregion
    }
}
