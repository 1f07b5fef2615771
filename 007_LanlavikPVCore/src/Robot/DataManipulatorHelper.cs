/*
 * Picks a fixed number of entities from a list. One overload first sorts the list in place by a
 * Guid key. Selection then takes the first count items or, when the list is shorter than count,
 * cycles through it making deep copies.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;

namespace Lanlavik.PV.Core.Robot
{
    public static class DataManipulatorHelper
    {
        public static void SortEntities<TEntity>(List<TEntity> sourceEntities, Func<TEntity, Guid> keySelector) where TEntity : class
        {
            if (sourceEntities != null)
            {
                sourceEntities.Sort((a, b) => keySelector.Invoke(a).CompareTo(keySelector.Invoke(b)));
            }
        }

        /// <summary>
        /// The caller's list is sorted in place before selection, so the caller sees it reordered
        /// afterwards.
        /// </summary>
        public static List<TEntity> GetEntities<TEntity>(List<TEntity> sourceEntities, Func<TEntity, Guid> keySelector, int count) where TEntity : class
        {
            SortEntities(sourceEntities, keySelector);
            return GetEntities(sourceEntities, count);
        }

        public static List<TEntity> GetEntities<TEntity>(List<TEntity> sourceEntities, int count) where TEntity : class
        {
            List<TEntity> rslt = new List<TEntity>();
            // An empty source yields an empty list, whatever count is.
            if (sourceEntities.Count > 0)
            {
                if (sourceEntities.Count >= count)
                {
                    // When there are enough items, the result holds the same object references as
                    // the source, not copies.
                    rslt = new List<TEntity>(sourceEntities.GetRange(0, count));
                }
                else
                {
                    // With 3 items and count 5, indices 0, 1, 2, 0, 1 are taken; each is
                    // deep-copied, so the repeated items are distinct objects.
                    for (int i = 0; i < count; i++)
                    {
                        rslt.Add(CloneableManager.DeepCopy(sourceEntities[i % sourceEntities.Count]));
                    }
                }
            }
            return rslt;
        }
    }
}
