/*
 * An INI section whose name setter trims the value and rejects null or blank names, so a stored
 * name is always trimmed and non-empty. The constructor assigns through that setter, so the rule
 * also holds at creation, and an empty IniProperties is supplied when none is given.
 */
using System;

namespace Evvovik.Configuration.Ini
{
    public class IniSection : IIniSection
    {

        private string _name;

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
                value = value.Trim();
                if (value.Length == 0)
                {
                    throw new ArgumentException("The name cannot be empty.", nameof(value));
                }
                _name = value;
            }
        }

        public IIniProperties Properties { get; }

        public IniSection(string name)
            : this(name, new IniProperties())
        {
        }

        public IniSection(string name, IIniProperties properties)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }
            if (properties == null)
            {
                throw new ArgumentNullException(nameof(properties));
            }

            // Goes through the setter, so a blank name throws ArgumentException here.
            Name = name;
            Properties = properties;
        }
    }
}
