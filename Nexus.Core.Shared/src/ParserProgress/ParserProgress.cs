/*
 * Plain record that pairs two Guids with a percentage step value and optional info text.
 */
using System;

namespace Nexus.Core.Shared.ParserProgress
{
    public class ParserProgress
    {
        public Guid ParserId { get; set; }
        public Guid ProgressProcessId { get; set; }
        public double PercentageStep { get; set; }
        public string? Info { get; set; }
    }
}
