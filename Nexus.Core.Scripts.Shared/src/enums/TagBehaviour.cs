namespace Nexus.Core.Scripts.Shared.enums;

/// <summary>
/// ReadOnly is 0, so an unset value behaves as read-only.
/// </summary>
public enum TagBehaviour
{
   ReadOnly = 0,  // Non-editable, locked tag
   UserCode = 1,  // User can add code
}
