/*
 * Enumerable collection of INI sections with add, remove, clear and lookup by name.
 */
using System.Collections.Generic;

namespace Evvovik.Configuration.Ini
{
    public interface IIniSections : IEnumerable<IIniSection>
    {
        int Count { get; }

        void Add(IIniSection section);

        bool Remove(IIniSection section);

        void Clear();

        IIniSection TryGetSection(string name);
    }
}
