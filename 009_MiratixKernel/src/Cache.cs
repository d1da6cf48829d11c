/*
 * Keeps arbitrary objects under string keys, each with an absolute expiration time, in two
 * dictionaries guarded by one lock. Entries expire lazily: nothing sweeps them. An expired entry
 * is dropped only when GetItem reads it, or when Remove or Clear runs; the indexer and Contains
 * both go through GetItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Miratix.Kernel
{
    public class Cache
    {
        /// <summary>
        /// Objects and Expirations always hold the same keys, and every add, removal and clear
        /// changes both under thisLock.
        /// </summary>
        private readonly Dictionary<String, Object> Objects;
        private readonly Dictionary<String, DateTime> Expirations;
        private readonly Object thisLock = new Object();

        internal Cache()
        {
            Objects = new Dictionary<String, Object>();
            Expirations = new Dictionary<String, DateTime>();
        }

        /// <summary>
        /// The expiration is DateTime.Now plus duration, so 5 minutes added at 10:00 expires at
        /// 10:05. A null value is not stored, and a key that is already present keeps its old value
        /// and expiration.
        /// </summary>
        public void Add(String key, Object value, TimeSpan duration)
        {
            lock (thisLock)
            {
                if (value == null) return;
                if (Objects.ContainsKey(key)) return;

                Objects.Add(key, value);

                DateTime expiration = DateTime.Now.Add(duration);
                Expirations.Add(key, expiration);
            }
        }

        /// <summary>
        /// GetItem compares this expiration against local DateTime.Now, so the caller should pass
        /// it in local time.
        /// </summary>
        public void Add(String key, Object value, DateTime expiration)
        {
            lock (thisLock)
            {
                if (value == null) return;
                if (Objects.ContainsKey(key)) return;

                Objects.Add(key, value);
                Expirations.Add(key, expiration);
            }
        }

        public Object this[String key]
        {
            get
            {
                return GetItem(key);
            }
        }

        public Object GetItem(String key)
        {
            lock (thisLock)
            {
                if (Objects.Keys.Contains(key) && Expirations.Keys.Contains(key))
                {
                    DateTime expiration = Expirations[key];

                    // An entry that is read exactly at its expiration time already counts as
                    // expired and is removed.
                    if (expiration <= DateTime.Now)
                    {
                        Objects.Remove(key);
                        Expirations.Remove(key);
                        return null;
                    }
                    else
                        return Objects[key];
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Removes every key that starts with the given text, so "user:" removes "user:1" and
        /// "user:2", and an empty string removes all keys. The matching keys are gathered first
        /// because a dictionary can't be changed while it is being enumerated.
        /// </summary>
        public void Remove(String key)
        {
            lock (thisLock)
            {
                var removedKeys = new List<String>();

                foreach (var objKey in Objects.Keys)
                {
                    if (objKey.StartsWith(key)) removedKeys.Add(objKey);
                }

                foreach (var removedKey in removedKeys)
                {
                    if (Objects.ContainsKey(removedKey))
                    {
                        Objects.Remove(removedKey);
                        Expirations.Remove(removedKey);
                    }
                }
            }
        }

        public void Clear()
        {
            lock (thisLock)
            {
                Objects.Clear();
                Expirations.Clear();
            }
        }

        /// <summary>
        /// Null values are never stored, so a null from GetItem means the key is missing or has
        /// expired.
        /// </summary>
        public Boolean Contains(String key)
        {
            return GetItem(key) != null;
        }
    }
}
