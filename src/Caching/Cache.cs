/*
 * A string-keyed store with case-insensitive keys, where each operation except Count runs under
 * one private lock. Get and Remove return default(T) for absent keys. Insert adds only when the
 * key is absent, Update replaces only when it is present, and Set does either. GetValues hands out
 * a list of the values copied under the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evvovik.Caching
{
    public class Cache<T> : ICache<T>
    {
        private readonly object _lock;
        private readonly Dictionary<string, T> _cache;

        public Cache()
        {
            _lock = new object();
            // OrdinalIgnoreCase makes "Key" and "KEY" one entry, so inserting the second returns
            // false.
            _cache = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reads the count without taking the lock.
        /// </summary>
        public int Count => _cache.Count;

        public T Get(string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            lock (_lock)
            {
                // A missing key leaves result at default(T), so a stored default value looks the
                // same as an absent key unless Contains is asked.
                _cache.TryGetValue(key, out var result);
                return result;
            }
        }

        public bool Contains(string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            lock (_lock)
            {
                return _cache.ContainsKey(key);
            }
        }

        public void Set(string key, T value)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            lock (_lock)
            {
                _cache[key] = value;
            }
        }

        public bool Insert(string key, T value)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            lock (_lock)
            {
                if (_cache.ContainsKey(key))
                {
                    return false;
                }

                _cache.Add(key, value);
                return true;
            }
        }

        public bool Update(string key, T value)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            lock (_lock)
            {
                if (_cache.ContainsKey(key))
                {
                    _cache[key] = value;
                    return true;
                }
                return false;
            }
        }

        public T Remove(string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            lock (_lock)
            {
                if (_cache.TryGetValue(key, out var result))
                {
                    _cache.Remove(key);
                }
                // Returns default(T) when the key was not present.
                return result;
            }
        }

        public List<T> GetValues()
        {
            lock (_lock)
            {
                // ToList copies inside the lock, so the returned list does not follow later
                // writes.
                return _cache.Values.ToList();
            }
        }
    }
}
