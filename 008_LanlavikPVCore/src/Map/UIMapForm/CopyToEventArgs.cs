/*
 * Event data for a copy-to action, carrying the copy parameters, default filter settings and map
 * engine, plus an IsValidate flag that handlers can set.
 */
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Copy;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Map;
using System;

namespace Lanlavik.PV.Core.Map.UIMapForm
{
    public class CopyToEventArgs : EventArgs
    {
        #region  --  Propriétés  --

        public CopyToParameters CopyToParameters { get; set; }
        public DefaultFilterSettings DefaultFilterSettings { get; set; }
        public bool IsValidate { get; set; }
        public PVMapEngine MapEngine { get; set; }

        #endregion
    }
}
