namespace Lanlavik.PV.Core.Map.Secondary
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Lanlavik.ComponentModel;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Map;
    using Lanlavik.PV.Core.UIEntityForm;
    using Lanlavik.Windows.Data;

    /// <summary>
    /// The module of a sheet of external objects (a sheet of kind <see cref="SheetBusinessKindType.ExternalObject"/>): the
    /// objects are the map's alone, no entity of the product stands behind them, so the module loads no data and builds
    /// no view of them; it carries the filter and the map events of its parent module, and the selection of the map
    /// (which can be copied to another sheet).
    /// </summary>
    public class ExternalObjectModule : PVModule<PVMapObject, EntityViewBase<PVMapObject>>
    {
        /// <summary>
        /// Description of the module: one instance per parent module.
        /// </summary>
        public static readonly ObjectDescription<ExternalObjectModule> Description = new ObjectDescription<ExternalObjectModule>(ObjectScope.Private);

        /// <summary>
        /// The ids of the objects selected on the map.
        /// </summary>
        public override List<Guid> GetSelectedIds()
        {
            if (MapEngine == null)
            {
                return new List<Guid>();
            }

            return MapEngine.Content.Selection.Select(item => item.Id).ToList();
        }

        /// <summary>
        /// The objects of the sheet are map objects.
        /// </summary>
        public override Concept GetSelectedConcept()
        {
            return Concept.MapObject;
        }
    }
}
