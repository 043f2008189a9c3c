/*
 * Key and value store for one INI scope, enumerable as pairs, whose TryGetValue returns the value
 * itself.
 */
using System.Collections.Generic;

namespace Evvovik.Configuration.Ini
{
    public interface IIniProperties : IEnumerable<KeyValuePair<string, string>>
    {
        int Count { get; }

        void Add(string key, string value);

        void Set(string key, string value);

        string Remove(string key);

        void Clear();

        string TryGetValue(string key);
    }
}
