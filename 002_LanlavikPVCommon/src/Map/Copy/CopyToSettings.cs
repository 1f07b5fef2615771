using System;
using System.Collections.Generic;
using Lanlavik.IC.Core.Geometries;

namespace Lanlavik.PV.Common.Map.Copy
{
    /// <summary>Settings of a "copy to" of map objects: the source sheet, farms and harvest year, and the destination sheet, business kind, farm or farm group and harvest year.</summary>
    public class CopyToSettings
    {
        public Guid SourceSheetId { get; set; }

        public List<Guid> SourceFarmIds { get; set; } = new List<Guid>();

        public List<Guid> SourceFarmGroupIds { get; set; } = new List<Guid>();

        public Guid SourceHarvestYearId { get; set; }

        public SheetBusinessKindKind SourceSheetBusinessKindKind { get; set; }

        public GeometryType SourceGeometryType { get; set; }

        public Guid DestinationSheetId { get; set; }

        public string DestinationSheetName { get; set; }

        public SheetBusinessKindKind DestinationSheetKindKind { get; set; }

        public Guid DestinationObjectBusinessKindId { get; set; }

        public Guid DestinationFarmId { get; set; }

        /// <summary>Farm group receiving the copy; empty when the copy goes to a farm.</summary>
        public Guid DestinationFarmGroupId { get; set; }

        public Guid DestinationHarvestYearId { get; set; }

        /// <summary>Concept the copy creates (0 when none is chosen).</summary>
        public int DestinationConceptId { get; set; }

        /// <summary>True when the destination sheet must be made active after the copy.</summary>
        public bool IsDestinationSheetNeedToBeActivate { get; set; }

        /// <summary>True when only the traces (geometries) are copied, not the business objects.</summary>
        public bool GenerateTrace { get; set; }

        /// <summary>External variables of the source mapped onto the internal variables of the destination.</summary>
        public List<ExternalVariableMapping> ExternalVarMappings { get; set; }

        /// <summary>A copy of the settings, with lists of its own.</summary>
        public CopyToSettings Clone()
        {
            var clone = (CopyToSettings)MemberwiseClone();
            clone.SourceFarmIds = SourceFarmIds == null ? null : new List<Guid>(SourceFarmIds);
            clone.SourceFarmGroupIds = SourceFarmGroupIds == null ? null : new List<Guid>(SourceFarmGroupIds);
            clone.ExternalVarMappings = ExternalVarMappings == null ? null : new List<ExternalVariableMapping>(ExternalVarMappings);
            return clone;
        }
    }
}
