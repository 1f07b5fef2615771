/*
 * Declares batch add, filtered load, batch update and delete by id for namings. Every operation
 * returns its BusinessResult directly, and Load returns the loaded list inside a
 * BusinessResult<List<Naming>>.
 */
namespace Lanlavik.PV.Core.List.Naming
{
    using Lanlavik.Data;
    using Lanlavik.IC.Common.Linq;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.List.Naming;
    using Lanlavik.PV.Common.Map.Representation;
    using Lanlavik.PV.Core.Map.Representation;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.ServiceModel;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>Contract of the service InputNamingService.</summary>
    public interface IInputNamingService
    {
        BusinessResult Add(IEnumerable<Common.List.Naming.Naming> namings);

        BusinessResult<List<Common.List.Naming.Naming>> Load(NamingFilter namingFilter);

        BusinessResult Update(IEnumerable<Common.List.Naming.Naming> namings);

        /// <summary>
        /// Deletion takes only ids, not naming objects.
        /// </summary>
        BusinessResult Delete(List<Guid> deleteNamings);
    }
}
