/*
 * Collects a supply's movements keyed by movement, supply and farm, merges duplicates on Add, and
 * lazily links them into a chain sorted by date, then by ItemKindOrder. Add only flags the links
 * as stale, and First, Last and Get rebuild them before answering. The date lookups walk the
 * rebuilt chain from either end. A movement fetched before a later Add may carry stale links until
 * one of these members runs again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Engine.Economic.Utility;

namespace Lanlavik.PV.Engine.Economic.Stock
{
    public class SupplyMovements
    {
        #region Internal types

        /// <summary>
        /// Equality and hashing use all three ids, so the same movement id under another supply or
        /// farm is a separate entry.
        /// </summary>
        private struct MovementKey
        {
            #region Fields

            //here is a key identifiant for the dictionnary
            // combine the supplyItem and its UUID
            private readonly Guid _id, _supplyId, _farmId;

            #endregion

            #region Constructor

            public MovementKey(Guid id, Guid supplyId, Guid farmId)
            {
                this._id = id;
                this._supplyId = supplyId;
                this._farmId = farmId;
            }

            public override int GetHashCode()
            {
                return Tuple.Create(this._id, this._supplyId, this._farmId).GetHashCode();
            }

            public override bool Equals(object obj)
            {
                return obj is MovementKey && 
                    this._id.Equals(((MovementKey)obj)._id) && this._farmId.Equals(((MovementKey)obj)._farmId) &&
                    this._supplyId.Equals(((MovementKey)obj)._supplyId);
            }
            #endregion
        }
        #endregion

        #region Attributes

        /// <summary>
        /// Set by every Add and cleared by BuildLinks, so a batch of adds is relinked once.
        /// </summary>
        private bool _needBuildLinks;

        private readonly Dictionary<MovementKey, Movement> _content;

        #endregion

        private Movement _last, _first;

        public int Count { get { return _content.Count; } }

        public Movement Last
        {
            get
            {
                BuildLinks();
                return _last;
            }
        }

        public Movement First
        {
            get
            {
                BuildLinks();
                return _first;
            }
        }

        #region Methods

        public SupplyMovements()
        {
            _content = new Dictionary<MovementKey, Movement>();
        }

        /// <summary>
        /// When the key already exists, the movement is merged into the stored instance and the
        /// passed object is not kept. Example: 10 at price 2 plus 30 at price 4 gives 40 at (20 +
        /// 120) / 40 = 3.5.
        /// </summary>
        public void Add(Movement movement)
        {
            _needBuildLinks = true;
            var movementKey = new MovementKey(movement.Id,movement.Supply.Id, movement.Farm.Id);
            if (_content.ContainsKey(movementKey))
            {
                //if movement already exist, merge quantity and price
                var existingMovement = _content[movementKey];
                var quantity = existingMovement.Quantity + movement.Quantity;
                // The price changes only if either side has one, and a missing price counts as
                // zero. When the quantities cancel to zero, the two prices are simply averaged.
                if (existingMovement.Price.HasValue || movement.Price.HasValue)
                {
                    var price1 = existingMovement.Price ?? decimal.Zero;
                    var price2 = movement.Price ?? decimal.Zero;
                    //calculer la moyenne pondérée
                    if (quantity != decimal.Zero)
                        existingMovement.Price = (price1 * existingMovement.Quantity + movement.Quantity * price2) / quantity;
                    else
                        existingMovement.Price = (price1 + price2) / 2;
                }

                // Assigned after the price because the weighted average needs the old stored
                // quantity.
                existingMovement.Quantity = quantity;
            }
            else
                _content.Add(movementKey, movement);
        }

       
        /// <summary>
        /// Relinks first so the returned node's neighbours are current. The dictionary indexer
        /// throws KeyNotFoundException when no movement has this key.
        /// </summary>
        public Movement Get(Guid movementId, Guid supplyId, Guid farmId)
        {
            BuildLinks();
            return _content[new MovementKey(movementId,supplyId,farmId)];
        }

        /// <summary>
        /// Walks forward from First to the latest movement not dated after date. Returns null when
        /// the collection is empty or the first movement is already later.
        /// </summary>
        public Movement GetLastMovement(DateTime date)
        {
            var cursor = First;
            if (cursor == null || cursor.Date.IsGreaterThan(date))
                return null;

            while (true)
            {
                if (cursor.NextMovement == null || cursor.NextMovement.Date.IsGreaterThan(date))
                    return cursor;

                cursor = cursor.NextMovement;
            }
        }

        /// <summary>
        /// Mirror of GetLastMovement: walks back from Last to the earliest movement not dated
        /// before date.
        /// </summary>
        public Movement GetFirstMovement(DateTime date)
        {
            var cursor = Last;
            if (cursor == null || cursor.Date.IsLessThan(date))
                return null;

            while (true)
            {
                if (cursor.PreviousMovement == null || cursor.PreviousMovement.Date.IsLessThan(date))
                    return cursor;

                cursor = cursor.PreviousMovement;
            }
        }

        /// <summary>
        /// Collects movements in chain order, from the first one on or after beginDate up to the
        /// date part of endDate. The list is empty when nothing falls in that range.
        /// </summary>
        public List<Movement> Interval(DateTime beginDate, DateTime endDate)
        {
            var result = new List<Movement>();
            var cursor = GetFirstMovement(beginDate);
            while (true)
            {
                if (cursor != null && cursor.Date.IsLessThanOrEqualTo(endDate.Date))
                    result.Add(cursor);

                if (cursor == null || cursor.NextMovement == null || cursor.NextMovement.Date.IsGreaterThan(endDate.Date))
                    return result;

                cursor = cursor.NextMovement;
            }
        }
        #endregion


        /// <summary>
        /// Sorts by date and then kind order, and rewires each node's PreviousMovement and its
        /// predecessor's NextMovement. OrderBy is stable, so exact ties keep the dictionary's
        /// enumeration order.
        /// </summary>
        public void BuildLinks()
        {
            if (!_needBuildLinks) return;
            _needBuildLinks = false;
            var orderedMovements = _content.Values.OrderBy(item => item.Date).ThenBy(item => ItemKindOrder.GetOrder(item.ItemKind)).ToList();
            _first = orderedMovements.FirstOrDefault();
            _last = orderedMovements.LastOrDefault();

            Movement previous = null;
            var movements = new SupplyMovements();
            foreach (var movement in orderedMovements)
            {
                movement.PreviousMovement = previous;
                if (previous != null) previous.NextMovement = movement;
                previous = movement;
                movements.Add(movement);
            }
        }
    }
}
