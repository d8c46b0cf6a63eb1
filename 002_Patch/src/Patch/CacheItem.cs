/*
 * A plain holder of a key, a value and a last-active time, with no logic.
 */
using System;

namespace UintyEngineGUIPatch
{
    public class CacheItem
    {
        public string Key;
        public string Value;
        public DateTime LastActiveTime;
    }
}
