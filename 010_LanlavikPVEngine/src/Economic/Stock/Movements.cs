/*
 * Groups movements by supply id into SupplyMovements and delays building their links until a read.
 * Add marks the links as stale, and either Get rebuilds every group's links once before returning.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Economic.Stock
{
    public class Movements
    {
        private Dictionary<Guid, SupplyMovements> _content;

        private bool _needBuildLinks;


        public Movements()
        {
            _content = new Dictionary<Guid, SupplyMovements>();
        }

        /// <summary>
        /// movement.Supply must be non-null; the first movement for a supply creates its group.
        /// </summary>
        public void Add(Movement movement)
        {
            _needBuildLinks = true;
            if (_content.ContainsKey(movement.Supply.Id))
            {
                _content[movement.Supply.Id].Add(movement);
            }
            else
            {
                _content[movement.Supply.Id] = new SupplyMovements();
                _content[movement.Supply.Id].Add(movement);
            }
        }

        public Movement Get(Guid movementId, Guid supplyId, Guid farmId)
        {
            BuildLinks();
            // Throws KeyNotFoundException for an unknown supply, whereas Get(supplyId) returns
            // null.
            return _content[supplyId].Get(movementId, supplyId, farmId);
        }

        public SupplyMovements Get(Guid supplyId)
        {
            BuildLinks();
            _content.TryGetValue(supplyId, out var value);
            return value;
        }

        private void BuildLinks()
        {
            if (!_needBuildLinks)
            {
                return;
            }

            foreach (SupplyMovements supplyMovements in _content.Values)
            {
                supplyMovements.BuildLinks();
            }

            _needBuildLinks = false;
        }
    }
}
