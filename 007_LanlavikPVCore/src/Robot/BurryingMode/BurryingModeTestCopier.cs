/*
 * Copies up to Count existing burrying modes. It loads them with a default filter, picks a subset
 * through DataManipulatorHelper.GetEntities, gives each a new Id and a random name suffix, and
 * saves them as new rows through the same DAL service and filter. Ids go into CopiedIds only if
 * the save leaves BR successful, and a log line reports copied against requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Burrying;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List.Burrying;
using Lanlavik.PV.Core.Robot.Log;

namespace Lanlavik.PV.Core.Robot.BurryingMode
{
    public sealed class BurryingModeTestCopier
    {
        /// <inheritdoc cref="IDataManipulator.BR"/>
        public BusinessResult BR { get; set; }

        /// <inheritdoc cref="IDataManipulator.Logger"/>
        public ILogger Logger { get; set; }

        /// <summary>
        /// Number of entities to add.
        /// </summary>
        public int Count { get; set; } = -1;

        /// <summary>
        /// List of added entities Ids.
        /// </summary>
        public List<Guid> CopiedIds { get; } = new List<Guid>();

        public void Execute()
        {
            // Count starts at -1, so Execute throws unless a caller set it to 1 or more.
            if (Count <= 0)
            {
                throw new InvalidOperationException("Count should be stricly positive.");
            }

            var burryingDalService = new BurryingModeDalService();
            var filter = new BurryingModeFilter();
            filter.DefaultFilterSettings = new DefaultFilterSettings();
            var sects = burryingDalService.LoadBurryingModes(filter, BR);
            if (BR.IsSuccess && sects.Count > 0)
            {
                var ret = new BurryingModeCollection(DataManipulatorHelper.GetEntities(sects, Count));

                var rnd = new Random();
                foreach (Common.List.Burrying.BurryingMode sect in ret)
                {
                    sect.Id = Guid.NewGuid();
                    // Next(0, 1000) yields 0 to 999, so a mode named Deep becomes for example
                    // Deep_417; two copies can get the same suffix.
                    sect.Name += "_" + rnd.Next(0, 1000);
                }

                burryingDalService.AddBurryingModes(filter, ret, BR);
                if (BR.IsSuccess)
                {
                    CopiedIds.AddRange(ret.Select(item => item.Id));
                }
            }

            Logger.Log($"DataManipulator - BurryingMode - Add : {CopiedIds.Count}/{Count}");
        }
    }
}
