/*
 * Exception carrying only a message, with no extra data.
 */
using System;

namespace Nexus.Core.Scripts.Shared;

public class ScriptException : Exception
{
   public ScriptException(string message) : base(message)
   {
   }
}
