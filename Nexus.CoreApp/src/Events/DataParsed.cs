/*
 * Event arguments carrying parsed signals keyed by Guid, starting with an empty dictionary.
 */
using System;
using System.Collections.Generic;
using Nexus.Core.Signals.Types;

namespace Nexus.CoreApp.Events
{
    public class DataParsed : EventArgs
    {
        public DataParsed()
        {
            Signals = new Dictionary<Guid, SignalType>();
        }

        public Dictionary<Guid, SignalType> Signals { get; set; }
    }
}
