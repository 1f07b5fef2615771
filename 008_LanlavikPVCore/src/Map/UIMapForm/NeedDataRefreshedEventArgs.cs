/*
 * Read-only event data for a data refresh request: the default filter, the lookup sheets, a Module
 * flag, and whether the map position and the selection should be reset.
 */
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Settings;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Map.UIMapForm
{
    public class NeedDataRefreshedEventArgs : EventArgs
    {
        #region  --  Propriétés  --

        public DefaultFilterSettings DefaultFilter { get; private set; }

        public bool ResetMapPosition { get; private set; }

        public bool ResetSelection { get; private set; }

        public List<LookupSheet> Sheets { get; private set; }

        public bool Module { get; private set; }

        #endregion

        #region  --  Constructeurs  --

        /// <summary>
        /// The values are set only here because the setters are private. The argument order differs
        /// from the property order, with module before the two reset flags, so callers must pass
        /// the booleans in the right positions.
        /// </summary>
        public NeedDataRefreshedEventArgs(DefaultFilterSettings defaultFilter, List<LookupSheet> sheets, bool module, bool resetMapPosition, bool resetSelection)
        {
            DefaultFilter = defaultFilter;
            Sheets = sheets;
            ResetMapPosition = resetMapPosition;
            ResetSelection = resetSelection;
            Module = module;
        }

        #endregion
    }
}
