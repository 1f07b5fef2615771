/*
 * Holds action-support rows in two indexes, one by action id and one by support id, and Add fills
 * both; lookups return the stored list or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Engine.Economic.Margin.Loader
{
    internal class ActionSupports
    {
        private readonly Dictionary<Guid, List<ActionSupport>> _indexAction;
        private readonly Dictionary<Guid, List<ActionSupport>> _indexSupport;
        public ActionSupports()
        {
            _indexAction = new Dictionary<Guid, List<ActionSupport>>();
            _indexSupport = new Dictionary<Guid, List<ActionSupport>>();
        }

        public void Add(ActionSupport toAdd)
        {
            if (!_indexAction.ContainsKey(toAdd.ActionId))
            {
                _indexAction[toAdd.ActionId] = [];
            }

            _indexAction[toAdd.ActionId].Add(toAdd);

            if (!_indexSupport.ContainsKey(toAdd.Support.Id))
            {
                _indexSupport[toAdd.Support.Id] = [];
            }

            _indexSupport[toAdd.Support.Id].Add(toAdd);
        }

        /// <summary>
        /// Removes the action only from the action index, so its rows leave Content and ActionIds
        /// but are still returned by Get(Support).
        /// </summary>
        public void Remove(Guid actionId)
        {
            _indexAction.Remove(actionId);
        }

        internal List<ActionSupport> Get(Guid actionId)
        {
            _indexAction.TryGetValue(actionId, out var result);
            return result;
        }

        /// <summary>
        /// Matches by Support.Id, unlike the other collections here, which key by the Support
        /// instance.
        /// </summary>
        internal List<ActionSupport> Get(Support support)
        {
            _indexSupport.TryGetValue(support.Id, out var result);
            return result;
        }

        /// <summary>
        /// Content and ActionIds both read the action index; ActionIds hands back the dictionary's
        /// live key collection.
        /// </summary>
        public IEnumerable<ActionSupport> Content => _indexAction.Values.SelectMany(item => item);

        public IEnumerable<Guid> ActionIds()
        {
            return _indexAction.Keys;
        }
    }
}
