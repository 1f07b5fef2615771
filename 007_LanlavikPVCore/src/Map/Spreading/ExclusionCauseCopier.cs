/*
 * Turns spreading units into new exclusion causes for a copy and records which map objects must be
 * duplicated for them. Each unit gives one cause with a new Id and a new MapObjectId, keeping its
 * Name and Comment and taking the farm group and object business kind from the copy settings. Both
 * properties are null until InitializeECFromSpreadingUnit runs, and each call replaces the lists
 * it built before.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Copy;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Map.Spreading
{
    internal class ExclusionCauseCopier
    {
        // Fields
        private List<ExclusionCause> _exclusionCauses;
        private List<Tuple<Guid, Guid>> _mapObjectsTiDuplicate;

        // Properties
        public List<ExclusionCause> ExclusionCauses
        {
            get { return _exclusionCauses; }
        }
        public List<Tuple<Guid, Guid>> MapObjectsToDuplicate
        {
            get { return _mapObjectsTiDuplicate; }
        }

        // Methods
        internal void InitializeECFromSpreadingUnit(List<SpreadingUnit> spreadingUnits, CopyToSettings copyToSettings)
        {
            _exclusionCauses = new List<ExclusionCause>();
            _mapObjectsTiDuplicate = new List<Tuple<Guid, Guid>>();
            foreach(SpreadingUnit su in spreadingUnits)
            {
                var ec = new ExclusionCause();
                ec.Id = Guid.NewGuid();
                ec.MapObjectId = Guid.NewGuid();
                // Item1 is the source unit's map object and Item2 is the new cause's map object,
                // which the map object copy must create.
                _mapObjectsTiDuplicate.Add(new Tuple<Guid, Guid>(su.MapObjectId, ec.MapObjectId));
                ec.Comment = su.Comment;
                ec.FarmGroupId = copyToSettings.DestinationFarmGroupId;
                ec.Name = su.Name;
                ec.ObjectBusinessKindId = copyToSettings.DestinationObjectBusinessKindId;
                // The new cause is not linked back to a source record.
                ec.SourceId = null;
                _exclusionCauses.Add(ec);
            }
        }
    }
}
