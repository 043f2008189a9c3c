/*
 * Holds the interface address entries that Subnet lookups walk; the sequence is stored as given
 * and enumerated again by each lookup.
 */
using System;
using System.Collections.Generic;

namespace Evvovik.Net
{
    public class SubnetContext : ISubnetContext
    {
        public SubnetContext(IEnumerable<ISubnetContextEntry> entries)
        {
            if (entries == null)
            {
                throw new ArgumentNullException(nameof(entries));
            }

            Entries = entries;
        }

        /// <inheritdoc />
        public IEnumerable<ISubnetContextEntry> Entries { get; }
    }
}
