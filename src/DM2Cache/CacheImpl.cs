using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace DM2WebLib.DM2Cache
{
    /// <summary>
    /// Process-wide cache of values that expire. One key under each entity, or under none, is a
    /// separate entry; Add replaces, and a missing or expired entry reads as null.
    /// </summary>
    public static class CacheImpl
    {
        public enum CacheEntity { Registry, CvNetworkConnectionOption }

        private static readonly ConcurrentDictionary<Tuple<CacheEntity?, string>, Tuple<object, DateTime>> entries =
            new ConcurrentDictionary<Tuple<CacheEntity?, string>, Tuple<object, DateTime>>();

        public static object Get(string key)
        {
            return Get(key, null);
        }

        public static object Get(string key, CacheEntity entity)
        {
            return Get(key, (CacheEntity?)entity);
        }

        /// <summary>
        /// Kept for dmConf.GetExpirationTimeInSec() seconds.
        /// </summary>
        public static void Add(string key, object value)
        {
            Put(key, value, null, dmConf.GetExpirationTimeInSec());
        }

        /// <summary>
        /// Kept for the entity's CacheExpirationTimeInSecFor_&lt;entity&gt; seconds.
        /// </summary>
        public static void Add(string key, object value, CacheEntity entity)
        {
            Put(key, value, entity, dmConf.GetExpirationTimeForCacheEntityInSec(entity.ToString()));
        }

        public static void AddWithExpiry(string key, object value, CacheEntity entity, int seconds)
        {
            Put(key, value, entity, seconds);
        }

        private static object Get(string key, CacheEntity? entity)
        {
            var entryKey = Tuple.Create(entity, key);
            Tuple<object, DateTime> entry;
            if (entries.TryGetValue(entryKey, out entry))
            {
                if (entry.Item2 > DateTime.UtcNow)
                {
                    return entry.Item1;
                }
                entries.TryRemove(new KeyValuePair<Tuple<CacheEntity?, string>, Tuple<object, DateTime>>(entryKey, entry));
            }
            return null;
        }

        private static void Put(string key, object value, CacheEntity? entity, int seconds)
        {
            entries[Tuple.Create(entity, key)] = Tuple.Create(value, DateTime.UtcNow.AddSeconds(seconds));
        }
    }
}
