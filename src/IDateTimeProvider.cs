/*
 * Supplies the current time, local or UTC, as an injectable dependency.
 */
using System;

namespace Evvovik
{
    public interface IDateTimeProvider
    {
        DateTime GetLocalTime();

        DateTime GetCurrentUtc();
    }
}
