namespace Evvovik
{
    using System;

    /// <inheritdoc />
    public class GuidProvider : IGuidProvider
    {
        /// <inheritdoc />
        public Guid Get() => Guid.NewGuid();
    }
}
