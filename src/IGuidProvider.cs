/*
 * Supplies Guid values through an interface instead of direct generation.
 */
using System;

namespace Evvovik
{
    public interface IGuidProvider
    {
        Guid Get();
    }
}
