/*
 * Keeps INI sections in a caller-supplied or new list and finds them by name with a string
 * comparer, OrdinalIgnoreCase unless another is given. Add and Remove reject only null, so two
 * sections may share a name. TryGetSection then returns the first match in enumeration order, or
 * null if none matches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Evvovik.Configuration.Ini
{
    public class IniSections : IIniSections
    {
        private readonly ICollection<IIniSection> _sections;
        private readonly StringComparer _comparer;

        public int Count => _sections.Count;

        public IniSections()
            : this(new List<IIniSection>(), StringComparer.OrdinalIgnoreCase)
        {
            // nothing else to do
        }

        public IniSections(ICollection<IIniSection> backingStorage)
            : this(backingStorage, StringComparer.OrdinalIgnoreCase)
        {
            // nothing else to do
        }

        public IniSections(StringComparer comparer)
            : this(new List<IIniSection>(), comparer)
        {
            // nothing else to do
        }

        public IniSections(ICollection<IIniSection> backingStorage, StringComparer comparer)
        {
            if (backingStorage == null)
            {
                throw new ArgumentNullException(nameof(backingStorage));
            }
            _sections = backingStorage;
            _comparer = comparer;
        }

        public void Add(IIniSection section)
        {
            if (section == null)
            {
                throw new ArgumentNullException(nameof(section));
            }
            _sections.Add(section);
        }

        public bool Remove(IIniSection section)
        {
            if (section == null)
            {
                throw new ArgumentNullException(nameof(section));
            }
            // For a List, Remove uses the section's Equals, which IniSection does not override, so
            // only that same instance is removed, not another section with the same name.
            return _sections.Remove(section);
        }

        public void Clear()
        {
            _sections.Clear();
        }

        public IIniSection TryGetSection(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }
            // Trims the query the way IniSection trims its name, so " Db " finds section "db"
            // under the default comparer.
            name = name.Trim();
            if (name.Length == 0)
            {
                throw new ArgumentException("The name cannot be empty.", nameof(name));
            }
            return _sections.FirstOrDefault(s => _comparer.Equals(s.Name, name));
        }

        #region IEnumerable<IIniSection>

        public IEnumerator<IIniSection> GetEnumerator()
        {
            // Hands out the backing collection's enumerator, so for a List, changing the sections
            // during enumeration throws InvalidOperationException.
            return _sections.GetEnumerator();
        }

        #endregion

        #region IEnumerable

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
