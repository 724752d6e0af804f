using System;

namespace Nexus.Core.Shared
{
    /// <summary>
    /// Base of every item kept in the user store (INexusDb): its id, the Nexus project it belongs
    /// to, and who created and last changed it, and when.
    /// </summary>
    public abstract class DbEntity
    {
        public Guid Id { get; set; }
        public Guid NexusProjectId { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public Guid? ModifiedBy { get; set; }
        public DateTime? ModifiedOn { get; set; }
    }
}
