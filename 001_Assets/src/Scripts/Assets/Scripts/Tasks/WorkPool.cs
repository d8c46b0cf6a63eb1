/*
 * Keeps a registry of work pools by lowercased name and picks a task for an entity by asking the
 * requested pools in turn. Register, unregister and lookup all lowercase the name first, so names
 * match regardless of case. getWork starts one score at positive infinity and passes it by
 * reference to each pool, so every pool sees the value the earlier ones left.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Timber_and_Stone.Tasks
{
    public class WorkPool
    {
        private Dictionary<string, iPool> workPool = new Dictionary<string, iPool>();

        public bool RegisterPool(string name, iPool pool)
        {
            name = name.ToLower();
            // A name that is already registered is refused with false, and the pool stored under
            // it is kept.
            if(workPool.ContainsKey(name))
                return false;

            workPool.Add(name, pool);
            
            return true;
        }

        public bool UnregisterPool(string name)
        {
            name = name.ToLower();
            return workPool.Remove(name);
        }

        public AWorkTask getWork(ALivingEntity entity, params string[] workPools)
        {
            Coordinate entityCoord = entity.coordinate;
            iPool pool;

            float score = float.PositiveInfinity;
            AWorkTask winner = null;
            foreach (string t in workPools) {
                var name = t.ToLower();
                // Requested names with no registered pool are skipped.
                if(!workPool.TryGetValue(name, out pool)) continue;
                AWorkTask task = pool.getWork(entity, ref score);
                // Any later non-null task overwrites the earlier one, so the last pool to return a
                // task wins; with no names or no matches the result is null.
                if(task != null)
                    winner = task;
            }
            
            return winner;
        }

    }
}
