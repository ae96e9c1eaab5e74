/*
 * Thrown when a protocol cannot encode the requested command.
 */
using System;

namespace ALDEREL.PTZ.Core
{
    class UnsupportedException : Exception
    {
        public UnsupportedException(string reason)
            : base(reason)
        {
        }
    }
}
