using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.Fertilizing.InputFertiDefaultValues;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Deletes fertilization default values through the service, named by region level 2 code in
    /// messages.
    /// </summary>
    public class FertiDefaultValuesDeleteManager : PV.Common.EntityDeleteManager<PV.Common.Fertilizing.FertiDefaultValues, FertiDefaultValuesView, Guid>
    {
        /// <summary>
        /// Null when no service is passed to the constructor; the module's service is then used.
        /// </summary>
        private readonly IFertiDefaultValuesService _iFertiDefaultValuesService;

        /// <summary>
        /// Delete manager for <see cref="PV.Common.Fertilizing.FertiDefaultValues"/> .
        /// </summary>
        public FertiDefaultValuesDeleteManager(UIListModule<PV.Common.Fertilizing.FertiDefaultValues, FertiDefaultValuesView> module, IFertiDefaultValuesService iService = null)
            : base(module)
        {
            // Key path under which the base class looks up its delete messages.
            DeleteMessagesPath = "Core.Fertilizing.FertiDefaultValues";
            _iFertiDefaultValuesService = iService;
        }

        /// <summary>
        /// Gets the name of the view.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <returns>The name.</returns>
        protected override string GetName(FertiDefaultValuesView view)
        {
            // The region level 2 code is the name shown for a view in delete messages.
            return view.RegionLevel2Code;
        }

        /// <summary>
        /// Delete entities based on its view identifiers.
        /// </summary>
        /// <param name="ids">The view identifiers.</param>
        /// <returns></returns>
        protected override BusinessResult DeleteEntities(List<Guid> ids)
        {
            // Without a service from the constructor, the module's service deletes.
            return (_iFertiDefaultValuesService ?? Module.InstanceOf<IFertiDefaultValuesService>()).Delete(ids);
        }
    }
}
