/*
 * String-keyed cache contract with separate add-only (Insert), replace-only (Update) and upsert
 * (Set) writes.
 */
using System.Collections.Generic;

namespace Evvovik.Caching
{
    public interface ICache<T>
    {
        int Count { get; }
        T Get(string key);

        bool Contains(string key);
        void Set(string key, T value);
        bool Insert(string key, T value);
        bool Update(string key, T value);
        T Remove(string key);
        List<T> GetValues();
    }
}
