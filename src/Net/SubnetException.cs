/*
 * Thrown by Subnet when no local interface shares the given address's subnet.
 */
using System;

namespace Evvovik.Net
{
    public class SubnetException : Exception
    {
        public SubnetException(string message)
            : base(message)
        {
        }
    }
}
