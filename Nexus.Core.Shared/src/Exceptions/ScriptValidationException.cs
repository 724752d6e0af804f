/*
 * Exception whose message defaults to "Script is not valid." when none is given.
 */
using System;

namespace Nexus.Core.Shared.Exceptions
{
    public class ScriptValidationException : Exception
    {
        public ScriptValidationException(string message = "Script is not valid.") : base(message)
        {
        }
    }
}
