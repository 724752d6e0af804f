/*
 * Wraps storage failures so callers catch one exception type carrying the original message.
 */
using System;

namespace Nexus.Core.Db
{
    public class NexusDbException : Exception
    {
        public NexusDbException(string message): base(message)
        {

        }
    }

}
