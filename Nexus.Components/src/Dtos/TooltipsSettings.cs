using System.Collections.Generic;

namespace Nexus.Dtos
{
    /// <summary>
    /// Sent to the page's updateTooltips/removeTooltips scripts: the ids of the elements.
    /// </summary>
    public class TooltipsSettings
    {
        public List<string> Ids { get; set; } = [];
    }
}
