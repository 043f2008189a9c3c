/*
 * Wraps a dictionary of INI pairs, case-insensitive by default, and passes each key argument
 * through ValidateKey so that keys are trimmed and non-empty before any lookup or write. Add
 * refuses existing keys and Set overwrites. Remove and TryGetValue return null when the key is
 * absent.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Evvovik.Configuration.Ini
{
    public class IniProperties : IIniProperties
    {
        private readonly IDictionary<string, string> _properties;

        public int Count => _properties.Count;

        public IniProperties()
            : this(new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase))
        { }

        /// <summary>
        /// The given dictionary is used directly, not copied, and its comparer decides whether keys
        /// that differ in case are the same.
        /// </summary>
        public IniProperties(IDictionary<string, string> backingStorage)
        {
            if (backingStorage == null)
            {
                throw new ArgumentNullException(nameof(backingStorage));
            }

            _properties = backingStorage;
        }

        public void Add(string key, string value)
        {
            key = ValidateKey(key);
            // Checked first, so a duplicate raises InvalidOperationException naming the key
            // instead of whatever the backing dictionary throws.
            if (_properties.ContainsKey(key))
            {
                throw new InvalidOperationException("Duplicate key: " + key);
            }

            _properties.Add(key, value);
        }

        public void Set(string key, string value)
        {
            key = ValidateKey(key);
            _properties[key] = value;
        }

        public string Remove(string key)
        {
            key = ValidateKey(key);
            if (_properties.TryGetValue(key, out var result))
            {
                _properties.Remove(key);
            }

            return result;
        }

        public void Clear()
        {
            _properties.Clear();
        }

        public string TryGetValue(string key)
        {
            key = ValidateKey(key);
            _properties.TryGetValue(key.Trim(), out var result);
            return result;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return _properties.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Trims and rejects null or blank keys, so " a " and "a" address the same entry.
        /// </summary>
        private string ValidateKey(string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            key = key.Trim();
            if (key.Length == 0)
            {
                throw new ArgumentException("Key cannot be empty.", nameof(key));
            }
            return key;
        }
    }
}
