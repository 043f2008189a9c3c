/*
 * Pairs a top-level property set with a section collection. The shorter constructors fill in an
 * empty IniProperties or IniSections and chain to the two-argument one, which rejects null for
 * either.
 */
using System;

namespace Evvovik.Configuration.Ini
{
    public class IniFile : IIniFile
    {

        /// <summary>
        /// IniParser fills these from the lines read before the first section header.
        /// </summary>
        public IIniProperties Properties { get; }

        public IIniSections Sections { get; }

        public IniFile()
            : this(new IniProperties())
        {
        }
        public IniFile(IIniProperties properties)
            : this(properties, new IniSections())
        {
        }
        public IniFile(IIniSections sections)
            : this(new IniProperties(), sections)
        {
        }

        public IniFile(IIniProperties properties, IIniSections sections)
        {
            if (properties == null)
            {
                throw new ArgumentNullException(nameof(properties));
            }

            if (sections == null)
            {
                throw new ArgumentNullException(nameof(sections));
            }

            Properties = properties;
            Sections = sections;
        }

    }
}
