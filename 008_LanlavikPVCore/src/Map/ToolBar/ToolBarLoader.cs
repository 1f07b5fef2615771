/*
 * Abstract base for the toolbar loaders. A caller sets MapKind, MapMode, Sheet and Sheets, then
 * calls Execute, which reads them and adds MapToolKind values to Result.
 */
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Map.ToolBar
{
    public abstract class ToolBarLoader
    {
        #region Public Members

        public MapKind MapKind { get; set; }
        public HashSet<MapToolKind> Result { get; protected set; }
        public LookupSheet Sheet { get; set; }
        public MapMode MapMode { get; set; }
        public LookupSheetCollection Sheets { get; set; }

        public abstract void Execute();

        #endregion

        #region Protected Members

        protected ToolBarLoader()
        {
            // Result starts as an empty set so subclasses can call Add without a null check.
            this.Result = new HashSet<MapToolKind>();
        }

        #endregion
    }
}
