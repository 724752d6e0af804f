/*
 * Wraps a list of ParserProgress entries; the list may be null.
 */
using System.Collections.Generic;

namespace Nexus.Core.Shared.ParserProgress
{    
    public class ParseJobProgress
    {
        public List<ParserProgress>? Progresses { get; set; }
    }
}
